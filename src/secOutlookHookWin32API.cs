/*
 * Loads a native library from the add-in directory at run time and exposes its seven exports as
 * managed methods. Only _secRMMOutlook_Initialize loads the library; while it is not loaded, the
 * other calls skip the native side and return -1 or null. Exceptions from the native calls are
 * shown in a message box rather than thrown. Enable and disable share a reference count, so
 * several mail wrappers can hold the hook at once, and only the last release disables it and
 * clears the add-in's opened-file list. _secRMMOutlook_GetFiles reads the hook's report and adds
 * each timed path to that list.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace secOutlook
{
    public class secOutlookHookWin32API : IDisposable
    {
        #region Data
        /// <summary>
        /// Export addresses from GetProcAddress; they are used only to build the delegates below.
        /// </summary>
        private IntPtr m_IntPtrAddressOfsecRMMOutlook_Initialize = IntPtr.Zero;
        private IntPtr m_IntPtrAddressOfsecRMMOutlook_Uninitialize = IntPtr.Zero;
        private IntPtr m_IntPtrAddressOfsecRMMOutlook_CreateHook = IntPtr.Zero;
        private IntPtr m_IntPtrAddressOfsecRMMOutlook_EnableHook = IntPtr.Zero;
        private IntPtr m_IntPtrAddressOfsecRMMOutlook_GetFilesStart = IntPtr.Zero;
        private IntPtr m_IntPtrAddressOfsecRMMOutlook_GetFilesFinish = IntPtr.Zero;
        private IntPtr m_IntPtrAddressOfsecRMMOutlook_DisableHook = IntPtr.Zero;
        /// <summary>
        /// Library handle; nonzero once loading has succeeded, and it is what Dispose frees.
        /// </summary>
        private IntPtr m_IntPtrDllHandle = IntPtr.Zero;

        /// <summary>
        /// Callable delegates built from the export addresses; they are valid only while
        /// m_boolDllIsLoaded is true.
        /// </summary>
        private secRMMOutlook_Initialize m_psecRMMOutlook_Initialize;
        private secRMMOutlook_Uninitialize m_psecRMMOutlook_Uninitialize;
        private secRMMOutlook_CreateHook m_psecRMMOutlook_CreateHook;
        private secRMMOutlook_EnableHook m_psecRMMOutlook_EnableHook;
        private secRMMOutlook_GetFilesStart m_psecRMMOutlook_GetFilesStart;
        private secRMMOutlook_GetFilesFinish m_psecRMMOutlook_GetFilesFinish;
        private secRMMOutlook_DisableHook m_psecRMMOutlook_DisableHook;

        private bool m_boolDllIsLoaded = false;
        /// <summary>
        /// Its value comes only from the backing field, which DynamicallyLoadDll alone sets; the
        /// private setter ignores assignments.
        /// </summary>
        public bool boolDllIsLoaded
        {
            get { return m_boolDllIsLoaded; }
            private set { }
        }
        /// <summary>
        /// Number of enable calls not yet matched by a disable, changed through Interlocked.
        /// </summary>
        private int m_intReferenceCount = 0;
        #endregion

        #region Api Methods
        /// <summary>
        /// Loads the library on first use and then calls its initializer. Returns the native
        /// result, or -1 when loading fails or the call throws.
        /// </summary>
        public int _secRMMOutlook_Initialize()
        {
            int intErrorOut = -1;
            if (!m_boolDllIsLoaded)
            {
                DynamicallyLoadDll();
            }

            if (m_boolDllIsLoaded)
            {
                try
                {                
                    intErrorOut = m_psecRMMOutlook_Initialize();
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }

            return intErrorOut;
        }

        /// <summary>
        /// Returns the native result, or -1 when the library is not loaded or the call throws.
        /// </summary>
        public int _secRMMOutlook_CreateHook()
        {
            int intErrorOut = -1;
            if (m_boolDllIsLoaded)
            {
                try
                {
                    intErrorOut = m_psecRMMOutlook_CreateHook();
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }

            return intErrorOut;
        }

        public int _secRMMOutlook_EnableHook()
        {
            int intErrorOut = -1;
            if (m_boolDllIsLoaded)
            {
                try
                {
                    intErrorOut = m_psecRMMOutlook_EnableHook();
                    // The count rises only after the native call returns without throwing, so a
                    // failed enable takes no reference.
                    Interlocked.Increment(ref m_intReferenceCount);
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }

            return intErrorOut;
        }

        /// <summary>
        /// Reads the hook's report of opened files, adds each valid entry to the add-in's sorted
        /// opened-file list, and returns the raw text.
        /// </summary>
        public String _secRMMOutlook_GetFiles()
        {            
            // PtrToStringAuto copies the native text into a managed string, so the result stays
            // valid after Finish runs.
            String stringAttachments = _secRMMOutlook_GetFilesStart();
            _secRMMOutlook_GetFilesFinish();

            // Start gives null when the DLL is not loaded, the native call fails or returns no string.
            foreach (String stringLine in (stringAttachments ?? String.Empty).Split(';'))
            {
                // An entry such as "12345~C:\Docs\a.docx" adds key 12345 with that path. Entries
                // with no '~' or more than one, a non-numeric time, or an empty path are skipped.
                String[] stringLineArray = stringLine.Split('~');
                if (stringLineArray.Length == 2)
                {
                    long longTime = 0;
                    if (long.TryParse(stringLineArray[0], out longTime) && stringLineArray[1].Length != 0)
                    {
                        Globals.ThisAddIn.AddToSortedListOpenedFiles(longTime, stringLineArray[1]);
                    }
                }
            }

            return stringAttachments;
        }

        /// <summary>
        /// PtrToStringAuto gives null for a zero pointer, and the exception path leaves null too.
        /// </summary>
        private String _secRMMOutlook_GetFilesStart()
        {
            String stringAttachments = null;

            if (m_boolDllIsLoaded)
            {
                try
                {
                    IntPtr Result = m_psecRMMOutlook_GetFilesStart();
                    stringAttachments = Marshal.PtrToStringAuto(Result);
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }

            return stringAttachments;
        }

        /// <summary>
        /// Does nothing while the library is not loaded, and errors are only shown.
        /// </summary>
        private void _secRMMOutlook_GetFilesFinish()
        {
            if (m_boolDllIsLoaded)
            {
                try
                {
                    m_psecRMMOutlook_GetFilesFinish();
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// With two wrappers enabled, the count is 2: the first release drops it to 1 and returns
        /// -1 without a native call; the second reaches 0, disables the hook and clears the
        /// opened-file list.
        /// </summary>
        public int _secRMMOutlook_DisableHook()
        {
            int intErrorOut = -1;
            if (m_boolDllIsLoaded)
            {
                try
                {
                    if (Interlocked.Decrement(ref m_intReferenceCount) == 0)
                    {
                        intErrorOut = m_psecRMMOutlook_DisableHook();
                        Globals.ThisAddIn.ClearSortedListOpenedFiles();
                    }
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }
            return intErrorOut;
        }

        /// <summary>
        /// Returns the native result or -1. It leaves the reference count and the library handle
        /// unchanged.
        /// </summary>
        public int _secRMMOutlook_Uninitialize()
        {
            int intErrorOut = -1;
            if (m_boolDllIsLoaded)
            {
                try
                {
                    intErrorOut = m_psecRMMOutlook_Uninitialize();
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }

            return intErrorOut;
        }
        #endregion

        #region Dynamically load dll
        /// <summary>
        /// The file name is joined to the add-in's directory with a backslash when loading.
        /// </summary>
        private static string m_DllName = "secOutlook2.dll";
        private static string m_stringsecRMMOutlook_InitializeFunctionName = "secRMMOutlook_Initialize";
        private static string m_stringsecRMMOutlook_UninitializeFunctionName = "secRMMOutlook_Uninitialize";
        private static string m_stringsecRMMOutlook_CreateHookFunctionName = "secRMMOutlook_CreateHook";
        private static string m_stringsecRMMOutlook_EnableHookFunctionName = "secRMMOutlook_EnableHook";
        private static string m_stringsecRMMOutlook_GetFilesStartFunctionName = "secRMMOutlook_GetFilesStart";
        private static string m_stringsecRMMOutlook_GetFilesFinishFunctionName = "secRMMOutlook_GetFilesFinish";
        private static string m_stringsecRMMOutlook_DisableHookFunctionName = "secRMMOutlook_DisableHook";
        #endregion

        #region DLL delegates
        /// <summary>
        /// Cdecl must match how the exports are declared natively; a mismatched convention would
        /// leave the stack unbalanced after each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int secRMMOutlook_CreateHook();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int secRMMOutlook_DisableHook();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int secRMMOutlook_EnableHook();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void secRMMOutlook_GetFilesFinish();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr secRMMOutlook_GetFilesStart();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int secRMMOutlook_Initialize();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int secRMMOutlook_Uninitialize();
        #endregion

        /// <summary>
        /// Loads the library and binds every export. A nonzero handle skips the whole load on later
        /// calls, so it is attempted at most once per successful LoadLibrary. Returns the loaded
        /// flag.
        /// </summary>
        bool DynamicallyLoadDll()
        {
            if (m_IntPtrDllHandle == IntPtr.Zero)
            {
                try
                {
                    String stringDllPath = Globals.ThisAddIn.m_stringSecOutlookDirectory + "\\" + m_DllName;

                    //** load the library
                    m_IntPtrDllHandle = DynamicDllLoad.LoadLibrary(stringDllPath);
                    // A zero handle means the library could not be loaded; the flag stays false
                    // and the error box below is shown.
                    if (m_IntPtrDllHandle != IntPtr.Zero)
                    {
                        //** load Initialize
                        m_IntPtrAddressOfsecRMMOutlook_Initialize = DynamicDllLoad.GetProcAddress(m_IntPtrDllHandle, m_stringsecRMMOutlook_InitializeFunctionName);
                        // GetDelegateForFunctionPointer throws ArgumentNullException for a zero
                        // address, so a missing export ends in the catch with the flag still
                        // false.
                        m_psecRMMOutlook_Initialize = (secRMMOutlook_Initialize)Marshal.GetDelegateForFunctionPointer(m_IntPtrAddressOfsecRMMOutlook_Initialize, typeof(secRMMOutlook_Initialize));

                        //** load CreateHook
                        m_IntPtrAddressOfsecRMMOutlook_CreateHook = DynamicDllLoad.GetProcAddress(m_IntPtrDllHandle, m_stringsecRMMOutlook_CreateHookFunctionName);
                        m_psecRMMOutlook_CreateHook = (secRMMOutlook_CreateHook)Marshal.GetDelegateForFunctionPointer(m_IntPtrAddressOfsecRMMOutlook_CreateHook, typeof(secRMMOutlook_CreateHook));

                        //** load EnableHook
                        m_IntPtrAddressOfsecRMMOutlook_EnableHook = DynamicDllLoad.GetProcAddress(m_IntPtrDllHandle, m_stringsecRMMOutlook_EnableHookFunctionName);
                        m_psecRMMOutlook_EnableHook = (secRMMOutlook_EnableHook)Marshal.GetDelegateForFunctionPointer(m_IntPtrAddressOfsecRMMOutlook_EnableHook, typeof(secRMMOutlook_EnableHook));

                        m_IntPtrAddressOfsecRMMOutlook_GetFilesStart = DynamicDllLoad.GetProcAddress(m_IntPtrDllHandle, m_stringsecRMMOutlook_GetFilesStartFunctionName);
                        m_psecRMMOutlook_GetFilesStart = (secRMMOutlook_GetFilesStart)Marshal.GetDelegateForFunctionPointer(m_IntPtrAddressOfsecRMMOutlook_GetFilesStart, typeof(secRMMOutlook_GetFilesStart));
                      
                        m_IntPtrAddressOfsecRMMOutlook_GetFilesFinish = DynamicDllLoad.GetProcAddress(m_IntPtrDllHandle, m_stringsecRMMOutlook_GetFilesFinishFunctionName);
                        m_psecRMMOutlook_GetFilesFinish = (secRMMOutlook_GetFilesFinish)Marshal.GetDelegateForFunctionPointer(m_IntPtrAddressOfsecRMMOutlook_GetFilesFinish, typeof(secRMMOutlook_GetFilesFinish));

                        m_IntPtrAddressOfsecRMMOutlook_DisableHook = DynamicDllLoad.GetProcAddress(m_IntPtrDllHandle, m_stringsecRMMOutlook_DisableHookFunctionName);
                        m_psecRMMOutlook_DisableHook = (secRMMOutlook_DisableHook)Marshal.GetDelegateForFunctionPointer(m_IntPtrAddressOfsecRMMOutlook_DisableHook, typeof(secRMMOutlook_DisableHook));

                        m_IntPtrAddressOfsecRMMOutlook_Uninitialize = DynamicDllLoad.GetProcAddress(m_IntPtrDllHandle, m_stringsecRMMOutlook_UninitializeFunctionName);
                        m_psecRMMOutlook_Uninitialize = (secRMMOutlook_Uninitialize)Marshal.GetDelegateForFunctionPointer(m_IntPtrAddressOfsecRMMOutlook_Uninitialize, typeof(secRMMOutlook_Uninitialize));
                        // Set only after all seven delegates are bound, so callers never see a
                        // partly bound set.
                        m_boolDllIsLoaded = true;
                    }
                }
                catch (Exception e)
                {
                    if ((e.Message != null) && (e.Message.Length != 0))
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }
            }

            // Shown on every call that ends unloaded, in addition to any exception message already
            // shown.
            if (!m_boolDllIsLoaded)
            {
                System.Windows.Forms.MessageBox.Show("secOutlook could not initialize properly.\nEMail attachments will be disabled",
                    ThisAddIn.m_stringProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
             
            return m_boolDllIsLoaded;
        }

        #region Cleanup
        /// <summary>
        /// Frees the library and skips the finalizer, since the work it would do is already done.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the library if Dispose was never called.
        /// </summary>
        ~secOutlookHookWin32API()
        {
            Dispose(false);
        }

        /// <summary>
        /// Frees the library whether called from Dispose or from the finalizer, since the handle is
        /// an unmanaged resource either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_IntPtrDllHandle != IntPtr.Zero)
            {
                DynamicDllLoad.FreeLibrary(m_IntPtrDllHandle);
            }
        }
        #endregion
    }
}
