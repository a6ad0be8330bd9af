using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace secOutlook
{
    /// <summary>
    /// The add-in: it loads the hook, checks the licence and wraps every inspector by item type.
    /// </summary>
    public partial class ThisAddIn
    {
        public static string m_stringProductName = "secOutlook";

        /// <summary>
        /// Folder of the add-in assembly; the hook DLL and the licence files live there.
        /// </summary>
        public string m_stringSecOutlookDirectory;
        public secOutlookHookWin32API m_secOutlookHookWin32API;
        /// <summary>
        /// True while the licence state is Valid or Trial.
        /// </summary>
        public bool m_boolSecOutlookLicenseStateIsValid = false;
        /// <summary>
        /// Read at startup from the DWORD "SuppressSameDomain" (1 = on) under the add-in's key.
        /// </summary>
        public bool m_boolSuppressSameDomain = false;
        /// <summary>
        /// Files the hook saw opened, keyed by whole milliseconds since 1970-01-01 in local time.
        /// </summary>
        public SortedList<long, string> m_SortedListOpenedFiles = new SortedList<long, string>();

        private Outlook.Inspectors m_Inspectors;
        private Dictionary<Guid, InspectorWrapper> m_DictionaryInspectorWrappers = new Dictionary<Guid, InspectorWrapper>();

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            m_stringSecOutlookDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            m_secOutlookHookWin32API = new secOutlookHookWin32API();

            RegistryKey regOrgSoftware = Registry.CurrentUser.OpenSubKey("Software\\LanroTia.secOutlook");
            if (regOrgSoftware != null)
            {
                m_boolSuppressSameDomain = 1.Equals(regOrgSoftware.GetValue("SuppressSameDomain"));
                regOrgSoftware.Close();
            }

            SetupSecOutlook(true, true);

            m_Inspectors = Application.Inspectors;
            foreach (Outlook.Inspector inspector in m_Inspectors)
            {
                Inspectors_NewInspector(inspector);
            }
            m_Inspectors.NewInspector += new Outlook.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            m_Inspectors.NewInspector -= new Outlook.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
            m_secOutlookHookWin32API._secRMMOutlook_Uninitialize();
            m_secOutlookHookWin32API.Dispose();
        }

        /// <summary>
        /// Loads and creates the hook when the DLL is not loaded, and checks the licence when its
        /// state is not valid; the licence state is written to the event log.
        /// </summary>
        public void SetupSecOutlook(bool boolDllNotLoaded_in, bool boolLicenseInvalid_in)
        {
            if (boolDllNotLoaded_in)
            {
                m_secOutlookHookWin32API._secRMMOutlook_Initialize();
                m_secOutlookHookWin32API._secRMMOutlook_CreateHook();
            }

            if (boolLicenseInvalid_in)
            {
                secOutlookLicensing.enumLicenseState eLicenseState = new secOutlookLicensing(m_stringSecOutlookDirectory, m_stringProductName).GetLicenseState();
                m_boolSecOutlookLicenseStateIsValid = (eLicenseState == secOutlookLicensing.enumLicenseState.Valid) ||
                    (eLicenseState == secOutlookLicensing.enumLicenseState.Trial);
                secOutlookEventLog.WriteToEventLog(secOutlookEventLog.m_stringEventLogName, secOutlookEventLog.m_stringEventSourceName,
                    secOutlookLicensing.m_stringEventTextPrefix + eLicenseState,
                    m_boolSecOutlookLicenseStateIsValid ? EventLogEntryType.Information : EventLogEntryType.Warning, 200);
            }
        }

        /// <summary>
        /// Keeps the first file seen at each time; SortedList.Add throws on a time already there.
        /// </summary>
        public void AddToSortedListOpenedFiles(long longTime_in, string stringPath_in)
        {
            if (!m_SortedListOpenedFiles.ContainsKey(longTime_in))
            {
                m_SortedListOpenedFiles.Add(longTime_in, stringPath_in);
            }
        }

        public void ClearSortedListOpenedFiles()
        {
            m_SortedListOpenedFiles.Clear();
        }

        private void Inspectors_NewInspector(Outlook.Inspector inspector)
        {
            InspectorWrapper wrapper = InspectorWrapper.GetWrapperFor(inspector);
            if (wrapper != null)
            {
                wrapper.Closed += new InspectorWrapperClosedEventHandler(wrapper_Closed);
                m_DictionaryInspectorWrappers[wrapper.Id] = wrapper;
            }
        }

        private void wrapper_Closed(Guid id)
        {
            m_DictionaryInspectorWrappers.Remove(id);
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
        
        #endregion
    }
}
