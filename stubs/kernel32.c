/* Stand-in for the Windows loader functions of kernel32.dll that secOutlook's DynamicDllLoad imports.
 * secOutlook.dll.config maps kernel32.dll to this library under Mono. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

/* The add-in builds paths with "\\", which dlopen does not turn into "/" itself. */
void *LoadLibrary(const char *path)
{
    char *unix_path = strdup(path);
    for (char *c = unix_path; *c; c++)
        if (*c == '\\')
            *c = '/';
    void *handle = dlopen(unix_path, RTLD_NOW);
    free(unix_path);
    return handle;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
