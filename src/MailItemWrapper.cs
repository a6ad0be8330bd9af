/*
 * Audits the attachments of outgoing mail for one Outlook inspector. Initialize subscribes to the
 * item's events. The first attachment write to a temp file turns on the shared native hook, and
 * each added attachment caches its temp path by file name. Close unhooks the events and releases
 * the hook. On Send, each cached name is matched against files the hook reports as opened after
 * that first write, which gives its source path, and this repeats until every name resolves or the
 * user gives up. The resolved paths with size and write time, plus embedded and forwarded files,
 * are logged with the sender and recipients. A send is cancelled when the DLL is not loaded or the
 * license state is invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Threading;
using System.Windows.Forms;
using System.Security.Principal;

namespace secOutlook
{
    internal class MailItemWrapper : InspectorWrapper
    {
        /// <summary>
        /// Prefix that DetermineIfCancelRequired looks for at the start of the subject.
        /// </summary>
        private static String m_stringForwardPrefix = "FW:";

        /// <summary>
        /// Maps an attachment file name to its resolved source path. It is created on the first
        /// send that gets past the domain check and lives as long as the wrapper, so a later send
        /// reuses names already resolved.
        /// </summary>
        Dictionary<String, String> m_DictionaryOfAttachments = null;
        /// <summary>
        /// Maps an attachment file name to the temp path Outlook gave it, for attachments added in
        /// this inspector and not yet resolved. Entries leave when the attachment is removed or
        /// when Send resolves them.
        /// </summary>
        Dictionary<String, String> m_DictionaryCacheAttachments = new Dictionary<String, String>();
        /// <summary>
        /// True while this wrapper holds one reference on the shared hook. It makes each wrapper
        /// enable at most once and disable only what it enabled.
        /// </summary>
        bool m_boolCalledEnableHook = false;
        /// <summary>
        /// Milliseconds since 1970 at the first temp-file write. It starts at
        /// DateTime.MaxValue.Ticks, which no opened-file key exceeds, so ProcessAttachment finds no
        /// candidates until the hook has been enabled.
        /// </summary>
        long m_longDateTimeFirstAttachmentCall = DateTime.MaxValue.Ticks;

        public MailItemWrapper(Outlook.Inspector inspector)
            : base(inspector)
        {
        }

        public Outlook.MailItem Item
        {
            get;
            private set;
        }

        /// <summary>
        /// The cast assumes the inspector shows a MailItem and throws for any other item type.
        /// </summary>
        protected override void Initialize()
        {
            Item = (Outlook.MailItem)Inspector.CurrentItem;
            // Events go through ItemEvents_10_Event because MailItem also has a Send method, which
            // hides the Send event of the same name on the item type itself.
            Outlook.ItemEvents_10_Event itemEvents = (Outlook.ItemEvents_10_Event)Item;
            itemEvents.BeforeAttachmentWriteToTempFile += new Outlook.ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler(Item_BeforeAttachmentWriteToTempFileEventHandler);
            itemEvents.AttachmentAdd += new Outlook.ItemEvents_10_AttachmentAddEventHandler(Item_AttachmentAdd);
            itemEvents.AttachmentRemove += new Outlook.ItemEvents_10_AttachmentRemoveEventHandler(Item_AttachmentRemove);
            itemEvents.Send += new Outlook.ItemEvents_10_SendEventHandler(Item_Send);
        }

        /// <summary>
        /// Stops listening to the item and releases the hook enable that this wrapper made.
        /// </summary>
        protected override void Close()
        {
            // Removal with new delegate instances works because delegates compare by target and
            // method, so these match the handlers added in Initialize.
            Outlook.ItemEvents_10_Event itemEvents = (Outlook.ItemEvents_10_Event)Item;
            itemEvents.BeforeAttachmentWriteToTempFile -= new Outlook.ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler(Item_BeforeAttachmentWriteToTempFileEventHandler);
            itemEvents.AttachmentAdd -= new Outlook.ItemEvents_10_AttachmentAddEventHandler(Item_AttachmentAdd);
            itemEvents.AttachmentRemove -= new Outlook.ItemEvents_10_AttachmentRemoveEventHandler(Item_AttachmentRemove);
            itemEvents.Send -= new Outlook.ItemEvents_10_SendEventHandler(Item_Send);

            // Releases only the reference this wrapper took, keeping the shared count in the hook
            // class balanced across several open inspectors.
            if (m_boolCalledEnableHook)
            {
                Globals.ThisAddIn.m_secOutlookHookWin32API._secRMMOutlook_DisableHook();
                m_boolCalledEnableHook = false;
            }
        }

        /// <summary>
        /// Runs before Outlook writes an attachment to a temp file. Only the first call per wrapper
        /// enables the hook and stamps the time from the local clock; later calls do nothing.
        /// </summary>
        private void Item_BeforeAttachmentWriteToTempFileEventHandler(object Item, ref bool Cancel)
        {
            if (!m_boolCalledEnableHook)
            {
                Globals.ThisAddIn.m_secOutlookHookWin32API._secRMMOutlook_EnableHook();
                m_boolCalledEnableHook = true;

                //Convert DateTime to Long:
                System.TimeSpan TimeSpanSince1970 = System.DateTime.Now - new System.DateTime(1970, 1, 1);
                m_longDateTimeFirstAttachmentCall = System.Convert.ToInt64( TimeSpanSince1970.TotalMilliseconds);
            }
        }

        private void Item_AttachmentAdd(Object Item_in)
        {
            // Duplicate file names keep the first temp path; GetTemporaryFilePath gives the temp
            // copy whose name ProcessAttachment matches against opened files.
            Outlook.Attachment _attachment = (Outlook.Attachment)Item_in;
            if (m_DictionaryCacheAttachments == null)
            {
                m_DictionaryCacheAttachments = new Dictionary<String, string>();
            }

            if (!m_DictionaryCacheAttachments.ContainsKey(_attachment.FileName))
            {
                m_DictionaryCacheAttachments.Add(_attachment.FileName, _attachment.GetTemporaryFilePath());
            }
        }

        private void Item_AttachmentRemove(Object Item_in)
        {
            // A name that was already resolved on an earlier send is gone from the cache, so
            // removing it again changes nothing.
            Outlook.Attachment _attachment = (Outlook.Attachment) Item_in;
            if (m_DictionaryCacheAttachments.ContainsKey(_attachment.FileName))
            {
                m_DictionaryCacheAttachments.Remove(_attachment.FileName);
            }
        }

        /// <summary>
        /// boolCancel gathers every reason to block the send, and Cancel is set only once, at the
        /// end, together with the error message.
        /// </summary>
        private void Item_Send(ref bool Cancel)
        {
            bool boolCancel = false;
            // Mail with no attachments and nothing pending skips every check and is neither logged
            // nor cancelled.
            if (Item.Attachments.Count != 0 || m_DictionaryCacheAttachments.Count != 0)
            {
                // Passes whether the DLL is not loaded and whether the license is invalid; both
                // flags are read again afterwards rather than cached from before this call.
                Globals.ThisAddIn.SetupSecOutlook(Globals.ThisAddIn.m_secOutlookHookWin32API.boolDllIsLoaded == false, Globals.ThisAddIn.m_boolSecOutlookLicenseStateIsValid == false);

                if (Globals.ThisAddIn.m_secOutlookHookWin32API.boolDllIsLoaded)
                {
                    String stringSenderEmail = GetCurrentUserEmail();
                    String stringRecipients = Item.To;
                    String stringCc = Item.CC;
                    String stringBcc = Item.BCC;

                    bool boolSameDomain = false;
                    // Same-domain mail is neither waited on nor logged, and only when the add-in's
                    // suppression flag is set.
                    if (Globals.ThisAddIn.m_boolSuppressSameDomain)
                    {
                        boolSameDomain = IsSameDomain(stringSenderEmail, stringRecipients, stringCc, stringBcc);
                    }

                    if (!boolSameDomain)
                    {

                        // The logged sender is the Windows account name, followed by the SMTP
                        // address in parentheses when one was found.
                        String stringSender = WindowsIdentity.GetCurrent().Name;

                        if (stringSenderEmail != null)
                        {
                            stringSender += " (";
                            stringSender += stringSenderEmail;
                            stringSender += ")";
                        }
                        String stringSubject = Item.Subject;

                        StringBuilder StringBuilderAttachments = new StringBuilder();

                        if (m_DictionaryOfAttachments == null)
                        {
                            m_DictionaryOfAttachments = new Dictionary<String, String>();
                        }

                        // The wait timeout is measured from this moment for the whole loop, not
                        // from each prompt.
                        DateTime DateTimeStartLooping = DateTime.Now;
                        Dictionary<String, int> DictionaryNotFoundAttachments = new Dictionary<string, int>();
                        int intLoopWarningTimeoutInSeconds = 20;
                        DialogResult DialogResult_Out;
                        // Each pass refreshes the opened-file list through the hook and then tries
                        // every pending name. With no prompt before the timeout, passes run back
                        // to back.
                        while (m_DictionaryCacheAttachments.Count != 0)
                        {
                            Globals.ThisAddIn.m_secOutlookHookWin32API._secRMMOutlook_GetFiles();

                            // Keys are copied first because entries are removed inside the loop,
                            // and changing a dictionary while enumerating its Keys throws
                            // InvalidOperationException.
                            String[] stringAttachmentsArray = new String[m_DictionaryCacheAttachments.Count];
                            m_DictionaryCacheAttachments.Keys.CopyTo(stringAttachmentsArray, 0);

                            foreach (String stringKey in stringAttachmentsArray)
                            {
                                bool boolProcessed = ProcessAttachment(stringKey);
                                if (boolProcessed)
                                {
                                    m_DictionaryCacheAttachments.Remove(stringKey);
                                    // A name that resolves leaves the not-found set, so the prompt
                                    // lists only names still pending.
                                    if (DictionaryNotFoundAttachments.ContainsKey(stringKey))
                                    {
                                        DictionaryNotFoundAttachments.Remove(stringKey);
                                    }
                                }
                                else
                                {
                                    if (!DictionaryNotFoundAttachments.ContainsKey(stringKey))
                                    {
                                        DictionaryNotFoundAttachments[stringKey] = 0;
                                    }
                                    DictionaryNotFoundAttachments[stringKey]++;
                                }
                            }

                            if (m_DictionaryCacheAttachments.Count != 0)
                            {
                                // Returns None before the timeout, so the loop just continues.
                                // With the default of 20 seconds, the first prompt comes once 20
                                // seconds have passed since the start; Yes raises the limit to 40,
                                // so the next prompt comes at 40 seconds from the start.
                                DialogResult_Out = HandleUnexpectedState(DateTimeStartLooping, DictionaryNotFoundAttachments, intLoopWarningTimeoutInSeconds);
                                //Cancel the send
                                if (DialogResult_Out == DialogResult.No)
                                {
                                    boolCancel = true;
                                    break;
                                }
                                if (DialogResult_Out == DialogResult.Yes)
                                {
                                    intLoopWarningTimeoutInSeconds += 20;
                                }
                            }
                        }

                        // The output walks the item's own attachments rather than the cache, so
                        // attachments that never passed through AttachmentAdd in this inspector
                        // are listed as well.
                        foreach (Outlook.Attachment attachmentLoop in Item.Attachments)
                        {
                            string stringAttachmentFileName = attachmentLoop.FileName;
                            string stringAttachmentCompletePath = null;
                            if (m_DictionaryOfAttachments.TryGetValue(stringAttachmentFileName, out stringAttachmentCompletePath))
                            {
                                StringBuilderAttachments.Append(stringAttachmentCompletePath);
                                AddFileInfoToOutput(stringAttachmentFileName, stringAttachmentCompletePath, StringBuilderAttachments);
                            }
                            else
                            {
                                StringBuilderAttachments.Append(attachmentLoop.FileName);
                                // Without a resolved path, an attachment is called embedded when
                                // the HTML body refers to it as "cid:" plus its file name,
                                // ignoring case, and forwarded otherwise.
                                if (Item.HTMLBody.ToLower().Contains("cid:" + attachmentLoop.FileName.ToLower()))
                                {
                                    StringBuilderAttachments.Append(" (embedded in email)");
                                }
                                else
                                {
                                    StringBuilderAttachments.Append(" (forwarded file)");
                                }
                                StringBuilderAttachments.Append("\n");
                            }
                        }

                        // Logging happens only after the wait loop ends. A send cancelled by the
                        // user in that loop is still logged with the attachments resolved so far.
                        LogEmailSendEventToEventLog(stringSender, stringRecipients, stringCc, stringBcc, stringSubject, StringBuilderAttachments.ToString());
                    }
                }
                else
                {
                    // The DLL is still not loaded after setup, so attachments cannot be traced and
                    // the send is blocked.
                    boolCancel = true;
                }

                // This check comes after logging, so a send with an invalid license is logged and
                // then cancelled.
                if (!boolCancel && !Globals.ThisAddIn.m_boolSecOutlookLicenseStateIsValid)
                {
                    boolCancel = true;
                }
            }

            if (boolCancel)
            {
                String stringMessage = "Send failed due to attachments\nPlease remove the attachments before sending.";
                if (!Globals.ThisAddIn.m_boolSecOutlookLicenseStateIsValid)
                {
                    stringMessage += "\nInvalid license state.";
                }

                System.Windows.Forms.MessageBox.Show(stringMessage, ThisAddIn.m_stringProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Cancel = true;
            }
        }

        /// <summary>
        /// Returns None until more than the given seconds have passed since the loop started; after
        /// that it shows a Yes/No prompt listing each pending name on its own line and returns the
        /// user's choice.
        /// </summary>
        private DialogResult HandleUnexpectedState(DateTime DateTimeStartLooping_in, Dictionary<String, int> DictionaryNotFoundAttachments_in, int intLoopWarningTimeoutInSeconds_in)
        {
            DialogResult DialogResult_Out = DialogResult.None;
            //Timeout - inform the user what the problem is:
            if ((DateTime.Now - DateTimeStartLooping_in).TotalSeconds > intLoopWarningTimeoutInSeconds_in)
            {
                string stringAttachmentsNotFound = "";
                foreach (String stringKey in DictionaryNotFoundAttachments_in.Keys)
                {
                    stringAttachmentsNotFound += (stringKey + "\n");
                }

                DialogResult_Out = System.Windows.Forms.MessageBox.Show("Sending this email is delayed because of processing the attachments:\n" +
                    stringAttachmentsNotFound + "\n" + "Do you wish to continue to wait for processing to complete?",
                    ThisAddIn.m_stringProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            }

            return DialogResult_Out;
        }

        /// <summary>
        /// Resolves one cached name to a source path by comparing its temp path with the
        /// opened-file list filled by the hook. Returns false when no match is found yet or on an
        /// error, which is shown in a message box.
        /// </summary>
        private bool ProcessAttachment(String stringAttachmentFileName_in)
        {
            bool boolProcessedSuccess = false;
            try
            {
                if (m_DictionaryCacheAttachments.ContainsKey(stringAttachmentFileName_in))
                {
                    string stringAttachmentCompletePath = m_DictionaryCacheAttachments[stringAttachmentFileName_in];

                    string _path = System.IO.Path.GetDirectoryName(stringAttachmentCompletePath);
                    string _nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(stringAttachmentCompletePath);
                    string _ext = System.IO.Path.GetExtension(stringAttachmentCompletePath);
                    int intFilePathIndex = -1;

                    // The list is sorted by key in ascending order, so walking it backwards checks
                    // the most recently opened files first.
                    System.Collections.Generic.SortedList<long, string> SortedListOpenedFiles = Globals.ThisAddIn.m_SortedListOpenedFiles;
                    for (int i = SortedListOpenedFiles.Count - 1; i >= 0; i--)
                    {
                        // Only files opened after this wrapper's first temp-file write are
                        // candidates.
                        if (SortedListOpenedFiles.Keys[i] > m_longDateTimeFirstAttachmentCall)
                        {
                            string _opened_nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(SortedListOpenedFiles.Values[i]);
                            string _opened_ext = System.IO.Path.GetExtension(SortedListOpenedFiles.Values[i]);
                            string _opened_path = System.IO.Path.GetDirectoryName(SortedListOpenedFiles.Values[i]);

                            if (_opened_ext.Equals(_ext, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (_opened_nameWithoutExt.Equals(_nameWithoutExt, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // A different directory is required so that the temp copy
                                    // itself, which has the same name and extension, does not
                                    // count as its own source.
                                    if (!_opened_path.Equals(_path, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        intFilePathIndex = i;
                                    }
                                }
                                else if (_nameWithoutExt.EndsWith(")"))
                                {
                                    // Outlook-style copy numbers are removed before comparing: a
                                    // temp name "report (2).docx" becomes "report", which matches
                                    // an opened "D:\Docs\report.docx". Every space followed by a
                                    // bracketed number is removed, not only a trailing one.
                                    string _nameWithoutCopyNumber = System.Text.RegularExpressions.Regex.Replace(
                                        _nameWithoutExt, @"\s\(\d+\)", string.Empty);
                                    if (_opened_nameWithoutExt.Equals(_nameWithoutCopyNumber, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        if (!_opened_path.Equals(_path, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            intFilePathIndex = i;
                                        }
                                    }
                                }
                            }

                            // The loop stops at the first match, which is the newest qualifying
                            // open.
                            if (intFilePathIndex != -1)
                            {
                                break;
                            }
                        }
                    }

                    if (intFilePathIndex != -1)
                    {
                        // A name resolved before (removed and attached again) takes the new path.
                        m_DictionaryOfAttachments[stringAttachmentFileName_in] = SortedListOpenedFiles.Values[intFilePathIndex];
                        boolProcessedSuccess = true;
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error processing " + stringAttachmentFileName_in + ". Error=" + e.Message);
            }

            return boolProcessedSuccess;
        }

        /// <summary>
        /// Appends ", Size: n, LastWriteTime: t" and a newline after the path already written, for
        /// example "D:\Docs\a.docx, Size: 2048, LastWriteTime: …". When neither file can be read,
        /// both values are "?".
        /// </summary>
        private void AddFileInfoToOutput(String stringAttachmentFileName_in, String stringAttachmentCompletePath_in, StringBuilder StringBuilderAttachments_in)
        {
            long longFileLength = 0;
            DateTime DateTimeLastWriteTime = DateTime.Now;
            if (GetAttachedFileInfo(stringAttachmentFileName_in, stringAttachmentCompletePath_in,
                    out longFileLength, out DateTimeLastWriteTime))
            {
                StringBuilderAttachments_in.Append(", Size: ");
                StringBuilderAttachments_in.Append(longFileLength);
                StringBuilderAttachments_in.Append(", LastWriteTime: ");
                StringBuilderAttachments_in.Append(DateTimeLastWriteTime);
            }
            else
            {
                StringBuilderAttachments_in.Append(", Size: ");
                StringBuilderAttachments_in.Append("?");
                StringBuilderAttachments_in.Append(", LastWriteTime: ");
                StringBuilderAttachments_in.Append("?");
            }

            StringBuilderAttachments_in.Append("\n");
        }

        /// <summary>
        /// Reads the size and write time from the source path. If that fails, it tries the cached
        /// temp path. Returns false when both fail, leaving 0 and MinValue.
        /// </summary>
        private bool GetAttachedFileInfo(String stringAttachmentFileName_in, String stringAttachmentCompletePath_in,
            out long longFileLength_out, out DateTime DateTimeLastWriteTime_out)
        {
            bool boolFileInfoRead = false;
            System.IO.FileInfo FileInfo = new System.IO.FileInfo(stringAttachmentCompletePath_in);
            longFileLength_out = 0;
            DateTimeLastWriteTime_out = DateTime.MinValue;
            try
            {
                longFileLength_out = FileInfo.Length;
                DateTimeLastWriteTime_out = FileInfo.LastWriteTime;
                boolFileInfoRead = true;
            }
            catch (Exception)
            {

            }
            if (!boolFileInfoRead)
            {
                try
                {
                    // Only names still in the cache have a temp path to fall back to; a name is
                    // removed from the cache when Send resolves it.
                    if (m_DictionaryCacheAttachments.ContainsKey(stringAttachmentFileName_in))
                    {
                        String stringPath = m_DictionaryCacheAttachments[stringAttachmentFileName_in];
                        System.IO.FileInfo FileInfoTemp = new System.IO.FileInfo(stringPath);
                        longFileLength_out = FileInfoTemp.Length;
                        DateTimeLastWriteTime_out = FileInfoTemp.LastWriteTime;
                        boolFileInfoRead = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return boolFileInfoRead;
        }

        /// <summary>
        /// Writes one Information entry with event id 100. The first placeholder is the log's fixed
        /// prefix, and errors are shown in a message box without affecting the send.
        /// </summary>
        private void LogEmailSendEventToEventLog(String stringFrom_in, String stringTo_in, String stringCC_in, String stringBCC_in, String stringSubject_in, String stringAttachments_in)
        {
            try
            {
                string stringMessage = "{0}" + "\nFrom: {1}" + "\nTo: {2}" + "\nCc: {3}" + "\nBcc: {4}" +
                    "\nSubject: {5}" + "\nAttachments:\n{6}";

                String stringEventText = String.Format(stringMessage, secOutlookEventLog.m_stringEventTextPrefix,
                    stringFrom_in, stringTo_in, stringCC_in, stringBCC_in, stringSubject_in, stringAttachments_in);
                secOutlookEventLog.WriteToEventLog(secOutlookEventLog.m_stringEventLogName, secOutlookEventLog.m_stringEventSourceName,
                    stringEventText, System.Diagnostics.EventLogEntryType.Information, 100);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns true when the subject does not start with "FW:" ignoring case; "Fw: plan" gives
        /// false and "Plan" gives true.
        /// </summary>
        private bool DetermineIfCancelRequired()
        {
            bool boolCancel = false;
            if (!Item.Subject.StartsWith(m_stringForwardPrefix, StringComparison.CurrentCultureIgnoreCase))
            {
                boolCancel = true;
            }
            return boolCancel;
        }

        /// <summary>
        /// True unless some To, Cc or Bcc domain differs from the sender's, ignoring case. A sender
        /// address that does not yield exactly one domain returns false.
        /// </summary>
        private bool IsSameDomain(String stringFromEmail_in, String stringTo_in, String stringCC_in, String stringBCC_in)
        {
            List<String> List_Sender = GetEmailWithoutUserName(stringFromEmail_in);
            bool boolSameDomain = false;

            // A sender with no domain or several domains returns false, so the mail is waited on
            // and logged.
            if (List_Sender.Count == 1)
            {
                List<String> List_Recipients = GetEmailWithoutUserName(stringTo_in);

                boolSameDomain = IsSameDomainAsSender(List_Sender, List_Recipients);
                if (boolSameDomain)
                {
                    List_Recipients = GetEmailWithoutUserName(stringCC_in);

                    boolSameDomain = IsSameDomainAsSender(List_Sender, List_Recipients);
                    if (boolSameDomain)
                    {
                        List_Recipients = GetEmailWithoutUserName(stringBCC_in);

                        boolSameDomain = IsSameDomainAsSender(List_Sender, List_Recipients);
                    }
                }
            }

            return boolSameDomain;
        }

        //Splits up a string of form "blah1@company1.com; blah12@company2.com" to list of {company1.com, company2.com}
        //An entry that is not an address, such as a display name, stays whole, so it matches no domain.
        private List<String> GetEmailWithoutUserName(String stringEmailList_in)
        {
            List<String> List_Out = new List<string>();
            if (stringEmailList_in != null)
            {
                foreach (String stringEmail in stringEmailList_in.Split(';'))
                {
                    String[] stringDomainArray = stringEmail.Split('@');
                    String stringDomain = (stringDomainArray.Length == 2) ? stringDomainArray[1] : stringEmail.Trim();
                    // Empty entries from stray separators are dropped. Duplicates are compared by
                    // case, so "X.com" and "x.com" both stay, which is harmless because the later
                    // comparison ignores case.
                    if ((stringDomain.Length != 0) && !List_Out.Contains(stringDomain))
                    {
                        List_Out.Add(stringDomain);
                    }
                }
            }
            return List_Out;
        }

        /// <summary>
        /// True when every recipient domain equals each sender domain. An empty recipient list
        /// gives true.
        /// </summary>
        private bool IsSameDomainAsSender(List<string> List_Sender_in, List<string> List_Recipients_in)
        {
            bool boolSameDomain = true;

            for (int i = 0; i < List_Sender_in.Count; i++)
            {
                for (int j = 0; j < List_Recipients_in.Count; j++)
                {
                    // After a mismatch, the break leaves only the inner loop; the flag stays false
                    // for the rest of the outer loop.
                    if (!List_Sender_in[i].Equals(List_Recipients_in[j], StringComparison.CurrentCultureIgnoreCase))
                    {
                        boolSameDomain = false;
                        break;
                    }
                }
            }

            return boolSameDomain;
        }

        /// <summary>
        /// Returns the SMTP address of the first account whose user address equals the session
        /// user's address, or null when no account matches. With null, the sender is logged without
        /// an address and IsSameDomain returns false.
        /// </summary>
        private string GetCurrentUserEmail()
        {
            string stringOut = null;
            // Obtain the AddressEntry object that identifies 
            // the current outlook user.
            Outlook.AddressEntry currentUser =
                Globals.ThisAddIn.Application.Session.CurrentUser.AddressEntry;

            foreach (Outlook.Account account in Globals.ThisAddIn.Application.Session.Accounts)
            {
                if (account.CurrentUser.Address == currentUser.Address)
                {
                    stringOut = account.SmtpAddress;
                    break;
                }
            }

            return stringOut;
        }

        private void Item_Write(ref bool Cancel)
        {

        }

        private void Item_Open(ref bool Cancel)
        {

        }
    }
}
