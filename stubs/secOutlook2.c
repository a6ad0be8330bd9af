/* Stand-in for secOutlook2.dll, the maker's native file-open hook, which cannot be had here.
 * Preloaded (LD_PRELOAD) it interposes open, open64 and openat; while enabled it records each file
 * the process opens for reading as "time~path", the time in whole milliseconds since 1970-01-01 in
 * local time. GetFilesStart hands out the records since its last call as "time~path;time~path". */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int enabled;
static char *records;
static size_t records_length;
static char *handed_out;
/* A file that the recording itself opens (the time zone) is not recorded. */
static __thread int recording;

static void record(int dirfd, const char *path, int flags)
{
    if (!enabled || recording || path == NULL || (flags & O_ACCMODE) == O_WRONLY)
        return;
    recording = 1;
    char dir[4096] = "", item[8300];
    if (path[0] != '/') {
        if (dirfd == AT_FDCWD) {
            if (getcwd(dir, sizeof dir) == NULL)
                dir[0] = '\0';
        } else {
            char link[64];
            snprintf(link, sizeof link, "/proc/self/fd/%d", dirfd);
            ssize_t n = readlink(link, dir, sizeof dir - 1);
            dir[n < 0 ? 0 : n] = '\0';
        }
        strcat(dir, "/");
    }
    struct timeval now;
    struct tm local;
    gettimeofday(&now, NULL);
    localtime_r(&now.tv_sec, &local);
    long long ms = ((long long)now.tv_sec + local.tm_gmtoff) * 1000 + now.tv_usec / 1000;

    pthread_mutex_lock(&lock);
    int n = snprintf(item, sizeof item, "%s%lld~%s%s", records_length ? ";" : "", ms, dir, path);
    char *grown = realloc(records, records_length + n + 1);
    if (grown != NULL) {
        records = grown;
        memcpy(records + records_length, item, n + 1);
        records_length += n;
    }
    pthread_mutex_unlock(&lock);
    recording = 0;
}

/* Reads the mode argument that open takes with O_CREAT or O_TMPFILE. */
#define MODE_ARGUMENT(flags) \
    mode_t mode = 0; \
    if ((flags) & (O_CREAT | O_TMPFILE)) { va_list args; va_start(args, flags); mode = va_arg(args, mode_t); va_end(args); }

int open(const char *path, int flags, ...)
{
    static int (*real)(const char *, int, ...);
    MODE_ARGUMENT(flags)
    record(AT_FDCWD, path, flags);
    if (real == NULL)
        real = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open");
    return real(path, flags, mode);
}

int open64(const char *path, int flags, ...)
{
    static int (*real)(const char *, int, ...);
    MODE_ARGUMENT(flags)
    record(AT_FDCWD, path, flags);
    if (real == NULL)
        real = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open64");
    return real(path, flags, mode);
}

int openat(int dirfd, const char *path, int flags, ...)
{
    static int (*real)(int, const char *, int, ...);
    MODE_ARGUMENT(flags)
    record(dirfd, path, flags);
    if (real == NULL)
        real = (int (*)(int, const char *, int, ...))dlsym(RTLD_NEXT, "openat");
    return real(dirfd, path, flags, mode);
}

int secRMMOutlook_Initialize(void) { return 0; }
int secRMMOutlook_CreateHook(void) { return 0; }
int secRMMOutlook_Uninitialize(void) { return 0; }

int secRMMOutlook_EnableHook(void)
{
    enabled = 1;
    return 0;
}

int secRMMOutlook_DisableHook(void)
{
    enabled = 0;
    return 0;
}

char *secRMMOutlook_GetFilesStart(void)
{
    pthread_mutex_lock(&lock);
    handed_out = records != NULL ? records : strdup("");
    records = NULL;
    records_length = 0;
    pthread_mutex_unlock(&lock);
    return handed_out;
}

void secRMMOutlook_GetFilesFinish(void)
{
    free(handed_out);
    handed_out = NULL;
}
