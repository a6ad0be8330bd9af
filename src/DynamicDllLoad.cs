using System;
using System.Runtime.InteropServices;

namespace secOutlook
{
    /// <summary>
    /// The Windows loader calls that secOutlookHookWin32API uses to load the hook DLL at runtime.
    /// </summary>
    static class DynamicDllLoad
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
