/*
 * Tests the secOutlook add-in through the example host. One fixture sets the SuppressSameDomain
 * registry value, opens a task window and starts the add-in once for the whole class, keeping the
 * event log entries written during that start. Each test builds mails through the host and sends
 * them while a timer answers any message box. It then checks the event log entries and box texts
 * added during the send. Registry values a test changes are saved first and put back afterwards,
 * because every test shares the one add-in and its state. One test starts a second host in its own
 * AppDomain whose base folder lacks secOutlook2.dll.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookHost;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace secOutlook.Tests
{
    /// <summary>
    /// One add-in for all tests, started by the example host as Outlook would start it, with the
    /// SuppressSameDomain setting on and a task window already open.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        /// <summary>
        /// Current-user registry key that the fixture and the tests read and write; the tests use
        /// its "Installed" and "SuppressSameDomain" values.
        /// </summary>
        public const string KeyName = "Software\\LanroTia.secOutlook";
        public readonly Host Host = new Host("me@corp.example");
        public readonly List<string> StartEntries;
        /// <summary>
        /// Value before the fixture changed it, or null when there was none, so Dispose can leave
        /// the key as it found it.
        /// </summary>
        private readonly object m_oldSuppressSameDomain;

        public AddInFixture()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                m_oldSuppressSameDomain = key.GetValue("SuppressSameDomain");
                // Written before Host.Start so the add-in sees the setting on at start; the start
                // test asserts m_boolSuppressSameDomain is true.
                key.SetValue("SuppressSameDomain", 1, RegistryValueKind.DWord);
            }
            // Opened before the start so the start test can check that inspectors already open get
            // wrapped.
            Host.Application.Inspectors.Add(new Outlook.TaskItem()).Display();
            // The add-in starts only once per class, so the entries from that start are kept here;
            // the start test looks for the trial licensing entry among them.
            StartEntries = AddInTests.NewEntries(() => Host.Start());
        }

        public void Dispose()
        {
            // The add-in is shut down before the registry value it read at start is restored.
            Host.AddIn.OnShutdown();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                // Null means the value did not exist before the fixture, so it is deleted rather
                // than written back.
                if (m_oldSuppressSameDomain == null)
                    key.DeleteValue("SuppressSameDomain");
                else
                    key.SetValue("SuppressSameDomain", m_oldSuppressSameDomain, RegistryValueKind.DWord);
            }
        }
    }

    /// <summary>
    /// xUnit shares one AddInFixture across this class but builds a new AddInTests per test, so
    /// each test gets fresh folders while the host and add-in carry over.
    /// </summary>
    public class AddInTests : IClassFixture<AddInFixture>
    {
        private readonly Host m_Host;
        /// <summary>
        /// Two folders let one mail carry files from different directories; the audit entry names
        /// each full source path.
        /// </summary>
        private readonly string m_stringDir1 = NewFolder();
        private readonly string m_stringDir2 = NewFolder();

        public AddInTests(AddInFixture fixture)
        {
            m_Host = fixture.Host;
            StartEntries = fixture.StartEntries;
        }

        private List<string> StartEntries { get; set; }

        private static string NewFolder()
        {
            // The "N" format gives a GUID without hyphens, so each call makes a new folder under
            // the temp path.
            string stringDir = Path.Combine(Path.GetTempPath(), "secOutlookTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stringDir);
            return stringDir;
        }

        private static string NewFile(string stringDir, string stringName, string stringText)
        {
            string stringPath = Path.Combine(stringDir, stringName);
            File.WriteAllText(stringPath, stringText);
            return stringPath;
        }

        /// <summary>
        /// The texts of the entries that the action writes to the event log "secOutlook".
        /// </summary>
        public static List<string> NewEntries(Action action)
        {
            // New entries are those past the count taken before the action; with 12 entries before
            // and 14 after, the last 2 are returned.
            int intBefore = Entries().Count;
            action();
            return Entries().Skip(intBefore).ToList();
        }

        private static List<string> Entries()
        {
            // A log that does not exist yet counts as empty, so the first run before anything is
            // logged still works.
            if (!EventLog.Exists("secOutlook"))
            {
                return new List<string>();
            }
            using (EventLog eventLog = new EventLog("secOutlook", "."))
            {
                // Sorting by Index keeps writing order, which the Skip in NewEntries needs; only
                // the first replacement string of each entry is used as its text.
                return eventLog.Entries.Cast<EventLogEntry>().OrderBy(entry => entry.Index).Select(entry => entry.ReplacementStrings[0]).ToList();
            }
        }

        /// <summary>
        /// Runs the action while a timer answers every message box with the given button, and
        /// returns the texts of the boxes.
        /// </summary>
        private static List<string> Answering(DialogResult answer, Action action)
        {
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks through the message loop that a modal box runs, so it
            // can answer boxes that block the action; it ticks every 100 ms.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a copy because answering a form closes it and changes OpenForms
                    // during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // A form with a private msgbox_text field gives that text; any other form
                        // gives its caption.
                        FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(field == null ? form.Text : (string)field.GetValue(form));
                        // Every open form is answered with the same result, which closes a modal
                        // form.
                        form.DialogResult = answer;
                    }
                };
                // Started before the action so boxes it shows get answered; leaving the using
                // block disposes the timer and stops further ticks.
                timer.Start();
                action();
            }
            return texts;
        }

        private Outlook.Inspector NewMail(string stringTo, params string[] attach)
        {
            // Files are added to the open mail afterwards instead of passed to Host.NewMail, whose
            // files the forwarding test expects to be logged as forwarded.
            Outlook.Inspector inspector = m_Host.NewMail(stringTo, "", "", "test", "", new string[0]);
            foreach (string stringPath in attach)
            {
                ((Outlook.MailItem)inspector.CurrentItem).Attachments.Add(stringPath);
            }
            return inspector;
        }

        [Fact]
        public void Start_LoadsHookStartsTrialAndWrapsOpenInspectors()
        {
            // After the fixture's start the add-in should have loaded the hook DLL, hold a valid
            // trial license, have written "Installed", have read SuppressSameDomain and have
            // wrapped the task window opened before the start.
            ThisAddIn addIn = Globals.ThisAddIn;
            Assert.True(addIn.m_secOutlookHookWin32API.boolDllIsLoaded);
            Assert.True(addIn.m_boolSecOutlookLicenseStateIsValid);
            Assert.Contains("secOutlook Licensing: Trial", StartEntries);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInFixture.KeyName))
            {
                Assert.NotNull(key.GetValue("Installed"));
            }
            Assert.True(addIn.m_boolSuppressSameDomain);
            Assert.Contains(WrappersOf(addIn), wrapper => wrapper is TaskItemWrapper);
        }

        private static List<InspectorWrapper> WrappersOf(ThisAddIn addIn)
        {
            // The add-in's private dictionary of wrappers, keyed by Guid, is read by reflection so
            // tests can count wrappers.
            FieldInfo field = typeof(ThisAddIn).GetField("m_DictionaryInspectorWrappers", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((Dictionary<Guid, InspectorWrapper>)field.GetValue(addIn)).Values.ToList();
        }

        [Fact]
        public void Start_WithoutHookDllWarnsAndCancelsOnlySendsWithAttachments()
        {
            // All files of the test folder except secOutlook2.dll are copied to a new base folder,
            // so the add-in in that domain starts without the hook while this domain's add-in
            // keeps it.
            string stringBase = NewFolder();
            foreach (string stringFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (Path.GetFileName(stringFile) != "secOutlook2.dll")
                {
                    File.Copy(stringFile, Path.Combine(stringBase, Path.GetFileName(stringFile)));
                }
            }
            AppDomain domain = AppDomain.CreateDomain("without hook DLL", null, new AppDomainSetup { ApplicationBase = stringBase });
            // Values cross the domain boundary only through SetData and GetData: the attachment
            // path goes in, a string array comes back.
            domain.SetData("file", NewFile(m_stringDir1, "secret.txt", "secret"));
            // DoCallBack takes a static method, so the callback gets its input and hands back its
            // result through domain data.
            domain.DoCallBack(StartAndSendWithoutHookDll);
            string[] result = (string[])domain.GetData("result");
            AppDomain.Unload(domain);

            // The start warns, the mail with an attachment is not sent and its last box reports
            // the failed send, the mail without it goes with no box, and fetching the hook's files
            // gives null.
            Assert.StartsWith("secOutlook could not initialize properly.", result[0]);
            Assert.Equal("False", result[1]);
            Assert.StartsWith("Send failed due to attachments\n", result[2]);
            Assert.Equal("True", result[3]);
            Assert.Equal("True", result[4]);
        }

        /// <summary>
        /// In its own AppDomain: the start's first message, whether a mail with an attachment went,
        /// the last message of that send, whether the mail went once the attachment was removed, and
        /// whether fetching the hook's files gives nothing.
        /// </summary>
        private static void StartAndSendWithoutHookDll()
        {
            Host host = new Host("me@corp.example");
            // OK answers the warning box the start shows.
            List<string> texts = Answering(DialogResult.OK, host.Start);
            Outlook.Inspector inspector = host.NewMail("b@other.example", "", "", "plans", "", new string[0]);
            Outlook.MailItem mail = (Outlook.MailItem)inspector.CurrentItem;
            mail.Attachments.Add((string)AppDomain.CurrentDomain.GetData("file"));
            // Starts true so that reading False afterwards proves Send returned false.
            bool boolSentWithAttachment = true;
            // Only the last box of this send is kept, so texts[0] stays the start's first message.
            texts.Add(Answering(DialogResult.OK, () => boolSentWithAttachment = mail.Send()).LastOrDefault());
            Host.Remove(mail, "secret.txt");
            bool boolSentWithout = false;
            List<string> textsWithout = Answering(DialogResult.OK, () => boolSentWithout = mail.Send());
            // The fourth value is true only when the send went and showed no box at all.
            AppDomain.CurrentDomain.SetData("result", new[] { texts[0], boolSentWithAttachment.ToString(), texts[texts.Count - 1], (boolSentWithout && textsWithout.Count == 0).ToString(),
                (Globals.ThisAddIn.m_secOutlookHookWin32API._secRMMOutlook_GetFiles() == null).ToString() });
        }

        [Fact]
        public void Inspectors_ContactsAreNotShownOthersAreAndClosingReleasesWrappers()
        {
            // Baseline count, since the fixture's task window and earlier tests may still hold
            // wrappers.
            int intWrappers = WrappersOf(Globals.ThisAddIn).Count;
            // Host.Open reports whether the item was shown; both contact classes are expected not
            // to be.
            Assert.False(m_Host.Open("IPM.Contact"));
            Assert.False(m_Host.Open("IPM.Contact.X4U.Card"));
            foreach (string stringClass in new[] { "IPM.Note", "IPM.Journal", "IPM.Post", "IPM.Task", "IPM.Appointment" })
            {
                Assert.True(m_Host.Open(stringClass), stringClass);
            }
            // Count unchanged after all the opens, so none of them leaves a wrapper behind.
            Assert.Equal(intWrappers, WrappersOf(Globals.ThisAddIn).Count);

            // An inspector added straight to the collection adds one wrapper, and closing it
            // removes that wrapper again.
            Outlook.Inspector inspector = m_Host.Application.Inspectors.Add(new Outlook.PostItem());
            Assert.Equal(intWrappers + 1, WrappersOf(Globals.ThisAddIn).Count);
            inspector.Close();
            Assert.Equal(intWrappers, WrappersOf(Globals.ThisAddIn).Count);
        }

        [Fact]
        public void Send_WritesOneAuditEntryWithEachSourceFile()
        {
            // File.WriteAllText writes UTF-8 without a BOM, so "quarterly" is 9 bytes and
            // "a,b\n1,2\n" is 8, matching the sizes asserted below.
            string stringReport = NewFile(m_stringDir1, "report.txt", "quarterly");
            string stringData = NewFile(m_stringDir2, "Data.csv", "a,b\n1,2\n");
            // One recipient is outside corp.example, so SuppressSameDomain does not hold back the
            // entry.
            Outlook.Inspector inspector = m_Host.NewMail("a@corp.example; b@other.example", "c@corp.example", "d@corp.example", "Q3", "", new string[0]);
            Outlook.MailItem mail = (Outlook.MailItem)inspector.CurrentItem;
            mail.Attachments.Add(stringReport);
            mail.Attachments.Add(stringData);

            bool boolSent = false;
            List<string> entries = NewEntries(() => boolSent = mail.Send());

            Assert.True(boolSent);
            string stringEntry = Assert.Single(entries);
            // Header format: the Windows user with the sender address in brackets, then To, Cc,
            // Bcc and Subject on their own lines; each attachment line gives full path, size and
            // last write time.
            Assert.StartsWith("EMail Attachment Security Audit: \nFrom: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name + " (me@corp.example)" +
                "\nTo: a@corp.example; b@other.example\nCc: c@corp.example\nBcc: d@corp.example\nSubject: Q3\nAttachments:\n", stringEntry);
            Assert.Contains(stringReport + ", Size: 9, LastWriteTime: " + File.GetLastWriteTime(stringReport) + "\n", stringEntry);
            Assert.Contains(stringData + ", Size: 8, LastWriteTime: " + File.GetLastWriteTime(stringData) + "\n", stringEntry);

            inspector.Close();
            // Closing the mail should leave the add-in's list of opened files empty.
            Assert.Empty(Globals.ThisAddIn.m_SortedListOpenedFiles);
        }

        [Fact]
        public void Send_TagsForwardedAndEmbeddedAttachments()
        {
            string stringForwarded = NewFile(m_stringDir1, "minutes.txt", "old");
            string stringEmbedded = NewFile(m_stringDir1, "Logo.PNG", "png");
            // The body refers to Logo.PNG by cid, so it should be tagged as embedded; agenda.txt
            // is removed before the send and must not appear.
            Outlook.Inspector inspector = m_Host.NewMail("b@other.example", "", "", "FW: minutes", "<img src=\"cid:Logo.PNG\">", new[] { stringForwarded, stringEmbedded, NewFile(m_stringDir1, "agenda.txt", "x") });
            Host.Remove((Outlook.MailItem)inspector.CurrentItem, "agenda.txt");

            // Assert.Single also checks that the send writes exactly one entry.
            string stringEntry = Assert.Single(NewEntries(() => Assert.True(((Outlook.MailItem)inspector.CurrentItem).Send())));

            Assert.Contains("\nminutes.txt (forwarded file)\n", stringEntry);
            Assert.Contains("\nLogo.PNG (embedded in email)\n", stringEntry);
            Assert.DoesNotContain("agenda.txt", stringEntry);
            inspector.Close();
        }

        [Fact]
        public void Send_SameDomainRecipientsWriteNoEntryOthersDo()
        {
            string stringReport = NewFile(m_stringDir1, "plan.txt", "plan");
            // Both recipients are in corp.example though the case differs, and no entry is
            // expected, so the domain match must ignore case.
            Outlook.Inspector inspector = NewMail("a@corp.example; b@CORP.example", stringReport);
            Assert.Empty(NewEntries(() => Assert.True(((Outlook.MailItem)inspector.CurrentItem).Send())));
            inspector.Close();

            // A recipient outside the domain, one given by display name, or a sender without an
            // account: an entry.
            foreach (string stringTo in new[] { "a@corp.example; b@other.example", "a@corp.example; John Smith", "a@corp.example" })
            {
                // Accounts are saved; the lone-recipient case clears them so the sender has none,
                // and the finally block puts them back even if the assert fails.
                Outlook.Account[] accounts = m_Host.Application.Session.Accounts.ToArray();
                if (stringTo == "a@corp.example")
                    m_Host.Application.Session.Accounts.Clear();
                inspector = NewMail(stringTo, stringReport);
                try
                {
                    Assert.Single(NewEntries(() => Assert.True(((Outlook.MailItem)inspector.CurrentItem).Send())));
                }
                finally
                {
                    m_Host.Application.Session.Accounts.Clear();
                    m_Host.Application.Session.Accounts.AddRange(accounts);
                }
                inspector.Close();
            }
        }

        [Fact]
        public void Send_ExpiredTrialIsLoggedThenCancelledButMailWithoutAttachmentsGoes()
        {
            object oldInstalled;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInFixture.KeyName, true))
            {
                oldInstalled = key.GetValue("Installed");
                // An install date 15 days back, which the test expects to end the trial.
                key.SetValue("Installed", DateTime.Now.AddDays(-15).Ticks);
            }
            try
            {
                // Setup is run again so the add-in reads the changed value.
                Globals.ThisAddIn.SetupSecOutlook(false, true);
                Assert.False(Globals.ThisAddIn.m_boolSecOutlookLicenseStateIsValid);
                Outlook.Inspector inspector = NewMail("b@other.example", NewFile(m_stringDir1, "contract.txt", "terms"));
                bool boolSent = true;
                List<string> entries = null;
                // NewEntries runs inside Answering so boxes during the send are answered and its
                // entries caught: the license state first, then the audit entry.
                List<string> texts = Answering(DialogResult.OK, () => entries = NewEntries(() => boolSent = ((Outlook.MailItem)inspector.CurrentItem).Send()));
                inspector.Close();

                Assert.False(boolSent);
                Assert.Equal("secOutlook Licensing: NotInstalled", entries[0]);
                Assert.Contains("contract.txt, Size: 5", entries[1]);
                Assert.Contains(texts, text => text.StartsWith("Send failed due to attachments") && text.EndsWith("\nInvalid license state."));

                inspector = NewMail("b@other.example");
                // A mail without attachments still goes, with no box, while the license is
                // invalid.
                Assert.Empty(Answering(DialogResult.OK, () => Assert.True(((Outlook.MailItem)inspector.CurrentItem).Send())));
                inspector.Close();
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInFixture.KeyName, true))
                {
                    // Restored and set up again so later tests get a valid license, which is
                    // asserted after the finally block.
                    key.SetValue("Installed", oldInstalled);
                }
                Globals.ThisAddIn.SetupSecOutlook(false, true);
            }
            Assert.True(Globals.ThisAddIn.m_boolSecOutlookLicenseStateIsValid);
        }

        /// <summary>
        /// A copy in Outlook's own temp folder, as when an attachment is dragged from another mail.
        /// </summary>
        private string OutlookTempCopy(string stringName)
        {
            // A file attached to a new mail item and read back from its temporary path; the GUID
            // in each name keeps every test's copy distinct.
            return new Outlook.MailItem().Attachments.Add(NewFile(m_stringDir2, stringName, "copy")).GetTemporaryFilePath();
        }

        [Fact]
        public void Send_UnresolvedAttachmentPromptsAfterTheWaitAndNoCancels()
        {
            string stringReport = NewFile(m_stringDir1, "budget.txt", "budget");
            string stringCopy = OutlookTempCopy("draft" + Guid.NewGuid().ToString("N") + ".txt");
            Outlook.Inspector inspector = NewMail("b@other.example", stringReport, stringCopy);
            Outlook.MailItem mail = (Outlook.MailItem)inspector.CurrentItem;

            bool boolSent = true;
            Stopwatch stopwatch = Stopwatch.StartNew();
            // No answers the delay prompt and so cancels the send.
            List<string> texts = Answering(DialogResult.No, () => boolSent = mail.Send());

            Assert.False(boolSent);
            // The prompt is expected only after a wait, taking 20 to 60 seconds in all.
            Assert.InRange(stopwatch.Elapsed.TotalSeconds, 20, 60);
            // The first box names the temp copy, the attachment whose source could not be
            // resolved.
            Assert.StartsWith("Sending this email is delayed because of processing the attachments:\n" + Path.GetFileName(stringCopy) + "\n", texts[0]);
            Assert.Contains(texts, text => text.StartsWith("Send failed due to attachments"));

            // After the cancelled send the user removes both and attaches the report again.
            Host.Remove(mail, Path.GetFileName(stringCopy));
            // With the copy gone and the report attached again, the send goes with one entry and
            // no box.
            Host.Remove(mail, "budget.txt");
            mail.Attachments.Add(stringReport);
            List<string> entries = null;
            Assert.Empty(Answering(DialogResult.No, () => entries = NewEntries(() => boolSent = mail.Send())));
            Assert.True(boolSent);
            Assert.Contains("\n" + stringReport + ", Size: 6", Assert.Single(entries));
            inspector.Close();
        }

        [Fact]
        public void Send_RemovedAttachmentDoesNotHoldTheSend()
        {
            Outlook.Inspector inspector = NewMail("b@other.example", OutlookTempCopy("note" + Guid.NewGuid().ToString("N") + ".txt"));
            Outlook.MailItem mail = (Outlook.MailItem)inspector.CurrentItem;
            // Removing the only attachment before sending means nothing is left to wait for; a No
            // answer would cancel, so no box and a true result show nothing held the send.
            Host.Remove(mail, ((Outlook.Attachment)mail.Attachments.Cast<object>().Single()).FileName);

            bool boolSent = false;
            Assert.Empty(Answering(DialogResult.No, () => boolSent = mail.Send()));
            Assert.True(boolSent);
            inspector.Close();
        }
    }
}
