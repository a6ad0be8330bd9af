// Stand-in for Outlook (Microsoft.Office.Interop.Outlook) and the VSTO runtime (Microsoft.Office.Tools,
// Microsoft.VisualStudio.Tools.Applications.Runtime), host programs that no registry serves here. It
// holds only the members that secOutlook, the example host and the tests call, with Outlook's plain
// behaviour: inspectors, items and their events, attachments copied to Outlook's temp folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_ActivateEventHandler();
    public delegate void InspectorEvents_BeforeMaximizeEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_BeforeMinimizeEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_BeforeMoveEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_BeforeSizeEventHandler(ref bool Cancel);
    public delegate void InspectorEvents_CloseEventHandler();
    public delegate void InspectorEvents_DeactivateEventHandler();
    public delegate void InspectorEvents_PageChangeEventHandler(ref string ActivePageName);
    public delegate void ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_AttachmentRemoveEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);

    public class Application
    {
        public Application()
        {
            Session = new NameSpace();
            Inspectors = new Inspectors();
        }

        public NameSpace Session { get; private set; }

        public Inspectors Inspectors { get; private set; }
    }

    public class NameSpace
    {
        public NameSpace()
        {
            Accounts = new Accounts();
        }

        public Recipient CurrentUser { get; set; }

        public Accounts Accounts { get; private set; }
    }

    public class Recipient
    {
        public Recipient(string Address)
        {
            this.Address = Address;
            AddressEntry = new AddressEntry { Address = Address };
        }

        public string Address { get; private set; }

        public AddressEntry AddressEntry { get; private set; }
    }

    public class AddressEntry
    {
        public string Address { get; set; }
    }

    public class Accounts : List<Account>
    {
    }

    public class Account
    {
        public Recipient CurrentUser { get; set; }

        public string SmtpAddress { get; set; }
    }

    public class Inspectors : IEnumerable
    {
        private readonly List<Inspector> m_ListInspectors = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>
        /// Opens an inspector on the item and raises NewInspector; the window shows on Display.
        /// </summary>
        public Inspector Add(object Item)
        {
            Inspector inspector = new Inspector(this, Item);
            m_ListInspectors.Add(inspector);
            if (NewInspector != null)
            {
                NewInspector(inspector);
            }
            return inspector;
        }

        internal void Remove(Inspector inspector)
        {
            m_ListInspectors.Remove(inspector);
        }

        public IEnumerator GetEnumerator()
        {
            return m_ListInspectors.ToArray().GetEnumerator();
        }
    }

    public interface InspectorEvents_Event
    {
        event InspectorEvents_ActivateEventHandler Activate;
        event InspectorEvents_BeforeMaximizeEventHandler BeforeMaximize;
        event InspectorEvents_BeforeMinimizeEventHandler BeforeMinimize;
        event InspectorEvents_BeforeMoveEventHandler BeforeMove;
        event InspectorEvents_BeforeSizeEventHandler BeforeSize;
        event InspectorEvents_CloseEventHandler Close;
        event InspectorEvents_DeactivateEventHandler Deactivate;
        event InspectorEvents_PageChangeEventHandler PageChange;
    }

    public class Inspector : InspectorEvents_Event
    {
        private readonly Inspectors m_Inspectors;
        private InspectorEvents_CloseEventHandler m_CloseEventHandler;

        internal Inspector(Inspectors inspectors, object item)
        {
            m_Inspectors = inspectors;
            CurrentItem = item;
        }

        public object CurrentItem { get; private set; }

        public event InspectorEvents_ActivateEventHandler Activate;
        public event InspectorEvents_BeforeMaximizeEventHandler BeforeMaximize;
        public event InspectorEvents_BeforeMinimizeEventHandler BeforeMinimize;
        public event InspectorEvents_BeforeMoveEventHandler BeforeMove;
        public event InspectorEvents_BeforeSizeEventHandler BeforeSize;
        public event InspectorEvents_DeactivateEventHandler Deactivate;
        public event InspectorEvents_PageChangeEventHandler PageChange;

        event InspectorEvents_CloseEventHandler InspectorEvents_Event.Close
        {
            add { m_CloseEventHandler += value; }
            remove { m_CloseEventHandler -= value; }
        }

        /// <summary>
        /// Raises BeforeSize; unless a handler cancels it the window is shown (Activate). Returns
        /// whether it is shown.
        /// </summary>
        public bool Display()
        {
            // Outlook's Inspector.Display takes an optional Modal argument and returns nothing,
            // and BeforeSize fires there only when the window is resized; this stub raises
            // BeforeSize on Display, lets a handler's Cancel keep the window from showing, and
            // returns whether it was shown.
            bool boolCancel = false;
            if (BeforeSize != null)
            {
                BeforeSize(ref boolCancel);
            }
            if (!boolCancel && Activate != null)
            {
                Activate();
            }
            return !boolCancel;
        }

        public void Close()
        {
            // Outlook's Inspector.Close takes a SaveMode argument; this stub takes none, raises
            // Close and drops the inspector from its collection.
            if (m_CloseEventHandler != null)
            {
                m_CloseEventHandler();
            }
            m_Inspectors.Remove(this);
        }
    }

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler BeforeAttachmentWriteToTempFile;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
        event ItemEvents_10_SendEventHandler Send;
    }

    public class MailItem : ItemEvents_10_Event
    {
        private ItemEvents_10_SendEventHandler m_SendEventHandler;

        public MailItem()
        {
            To = CC = BCC = Subject = HTMLBody = "";
            Attachments = new Attachments(this);
        }

        /// <summary>
        /// MessageClass can be read and written in Outlook; here it is fixed at IPM.Note, as it is
        /// on the journal, post, task and appointment items below.
        /// </summary>
        public string MessageClass { get { return "IPM.Note"; } }

        public string To { get; set; }

        public string CC { get; set; }

        public string BCC { get; set; }

        public string Subject { get; set; }

        public string HTMLBody { get; set; }

        public Attachments Attachments { get; private set; }

        public event ItemEvents_10_BeforeAttachmentWriteToTempFileEventHandler BeforeAttachmentWriteToTempFile;
        public event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        public event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send
        {
            add { m_SendEventHandler += value; }
            remove { m_SendEventHandler -= value; }
        }

        /// <summary>
        /// Raises Send. Returns whether the mail went, that is, no handler cancelled it.
        /// </summary>
        public bool Send()
        {
            // MailItem.Send returns nothing in Outlook; this stub returns false when a Send
            // handler set Cancel and true otherwise.
            bool boolCancel = false;
            if (m_SendEventHandler != null)
            {
                m_SendEventHandler(ref boolCancel);
            }
            return !boolCancel;
        }

        internal void RaiseBeforeAttachmentWriteToTempFile(Attachment attachment)
        {
            // Outlook skips writing the temp file when a handler sets Cancel; this stub ignores
            // Cancel, so Add copies the file anyway.
            bool boolCancel = false;
            if (BeforeAttachmentWriteToTempFile != null)
            {
                BeforeAttachmentWriteToTempFile(attachment, ref boolCancel);
            }
        }

        internal void RaiseAttachmentAdd(Attachment attachment)
        {
            if (AttachmentAdd != null)
            {
                AttachmentAdd(attachment);
            }
        }

        internal void RaiseAttachmentRemove(Attachment attachment)
        {
            if (AttachmentRemove != null)
            {
                AttachmentRemove(attachment);
            }
        }
    }

    public class Attachments : IEnumerable
    {
        /// <summary>
        /// Outlook's one temp folder for the copies of attached files.
        /// </summary>
        private static readonly string m_stringTempFolder = Path.Combine(Path.GetTempPath(), "Content.Outlook");
        private readonly MailItem m_MailItem;
        private readonly List<Attachment> m_ListAttachments = new List<Attachment>();

        internal Attachments(MailItem mailItem)
        {
            m_MailItem = mailItem;
        }

        public int Count { get { return m_ListAttachments.Count; } }

        /// <summary>
        /// Attaches a file as Outlook does: BeforeAttachmentWriteToTempFile, then (2 ms later, so the
        /// add-in's whole-millisecond cutoff lies before it) the source is read and its copy written to
        /// the temp folder, " (2)", " (3)"... before the extension when the name is taken, then
        /// AttachmentAdd.
        /// </summary>
        public Attachment Add(string Source)
        {
            // Outlook's Attachments.Add also takes Type, Position and DisplayName; this stub takes
            // only the source path.
            Attachment attachment = new Attachment(Path.GetFileName(Source));
            m_MailItem.RaiseBeforeAttachmentWriteToTempFile(attachment);
            Thread.Sleep(2);
            byte[] byteData = File.ReadAllBytes(Source);

            Directory.CreateDirectory(m_stringTempFolder);
            string stringCopy = Path.Combine(m_stringTempFolder, attachment.FileName);
            for (int i = 2; File.Exists(stringCopy); i++)
            {
                stringCopy = Path.Combine(m_stringTempFolder, Path.GetFileNameWithoutExtension(attachment.FileName) +
                    " (" + i + ")" + Path.GetExtension(attachment.FileName));
            }
            File.WriteAllBytes(stringCopy, byteData);
            attachment.m_stringTemporaryFilePath = stringCopy;

            m_ListAttachments.Add(attachment);
            m_MailItem.RaiseAttachmentAdd(attachment);
            return attachment;
        }

        /// <summary>
        /// Removes the attachment at a 1-based index, as Outlook counts, and raises AttachmentRemove.
        /// </summary>
        public void Remove(int Index)
        {
            Attachment attachment = m_ListAttachments[Index - 1];
            m_ListAttachments.RemoveAt(Index - 1);
            m_MailItem.RaiseAttachmentRemove(attachment);
        }

        public IEnumerator GetEnumerator()
        {
            return m_ListAttachments.ToArray().GetEnumerator();
        }
    }

    public class Attachment
    {
        internal string m_stringTemporaryFilePath;

        internal Attachment(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public string GetTemporaryFilePath()
        {
            return m_stringTemporaryFilePath;
        }
    }

    public class ContactItem
    {
        public ContactItem()
        {
            MessageClass = "IPM.Contact";
        }

        public string MessageClass { get; set; }
    }

    public class JournalItem
    {
        public string MessageClass { get { return "IPM.Journal"; } }
    }

    public class PostItem
    {
        public string MessageClass { get { return "IPM.Post"; } }
    }

    public class TaskItem
    {
        public string MessageClass { get { return "IPM.Task"; } }
    }

    public class AppointmentItem
    {
        public string MessageClass { get { return "IPM.Appointment"; } }
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        /// <summary>
        /// Office's MsoTriState also has msoCTrue, msoTriStateToggle and msoTriStateMixed; this
        /// stub keeps only these two.
        /// </summary>
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        Ribbon.RibbonFactory GetRibbonFactory();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    using Microsoft.VisualStudio.Tools.Applications.Runtime;

    public interface Factory : Microsoft.Office.Tools.Factory
    {
    }

    public interface IFormRegion
    {
    }

    public abstract class FormRegionCollectionBase
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list)
        {
        }
    }

    /// <summary>
    /// The add-in's base: the host calls it through IEntryPoint, its items come from the host's
    /// IServiceProvider.
    /// </summary>
    public abstract class OutlookAddInBase : IEntryPoint
    {
        private readonly IServiceProvider m_ServiceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            m_ServiceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
        }

        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)m_ServiceProvider.GetService(type);
        }

        public IList<IFormRegion> GetFormRegions()
        {
            return new List<IFormRegion>();
        }

        void IEntryPoint.Initialize()
        {
            Initialize();
        }

        void IEntryPoint.FinishInitialization()
        {
            FinishInitialization();
        }

        void IEntryPoint.OnShutdown()
        {
            OnShutdown();
        }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>
    /// Marks the class that the host creates and starts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }

    /// <summary>
    /// How the host starts and stops the add-in.
    /// </summary>
    public interface IEntryPoint
    {
        void Initialize();
        void FinishInitialization();
        void OnShutdown();
    }
}
