using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Does Outlook's and VSTO's part for secOutlook: it creates the Outlook stand-in, starts the
    /// add-in as VSTO does, then acts as the user.
    /// </summary>
    public class Host : Microsoft.Office.Tools.Outlook.Factory, IServiceProvider
    {
        public Outlook.Application Application = new Outlook.Application();
        public IEntryPoint AddIn;

        /// <summary>
        /// The current user, and one account with the SMTP address when one is given.
        /// </summary>
        public Host(string stringFrom_in)
        {
            Application.Session.CurrentUser = new Outlook.Recipient(Environment.UserName);
            if (stringFrom_in != null)
            {
                Application.Session.Accounts.Add(new Outlook.Account { CurrentUser = Application.Session.CurrentUser, SmtpAddress = stringFrom_in });
            }
        }

        public RibbonFactory GetRibbonFactory()
        {
            return null;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Outlook.Application) ? Application : null;
        }

        /// <summary>
        /// Creates the class of secOutlook.dll marked [StartupObject] and starts it.
        /// </summary>
        public void Start()
        {
            Type type = Assembly.Load("secOutlook").GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            AddIn = (IEntryPoint)Activator.CreateInstance(type, this, this);
            AddIn.Initialize();
            AddIn.FinishInitialization();
        }

        /// <summary>
        /// Opens an item of the class in an inspector, displays and closes it; true when it was shown.
        /// </summary>
        public bool Open(string stringMessageClass_in)
        {
            object item;
            if (stringMessageClass_in.StartsWith("IPM.Contact"))
                item = new Outlook.ContactItem { MessageClass = stringMessageClass_in };
            else if (stringMessageClass_in == "IPM.Journal")
                item = new Outlook.JournalItem();
            else if (stringMessageClass_in == "IPM.Post")
                item = new Outlook.PostItem();
            else if (stringMessageClass_in == "IPM.Task")
                item = new Outlook.TaskItem();
            else if (stringMessageClass_in == "IPM.Appointment")
                item = new Outlook.AppointmentItem();
            else if (stringMessageClass_in == "IPM.Note")
                item = new Outlook.MailItem();
            else
                throw new ArgumentException("unknown item class " + stringMessageClass_in);

            Outlook.Inspector inspector = Application.Inspectors.Add(item);
            bool boolShown = inspector.Display();
            inspector.Close();
            return boolShown;
        }

        /// <summary>
        /// A new mail with these fields and the forwarded files it already has, displayed in its
        /// inspector.
        /// </summary>
        public Outlook.Inspector NewMail(string stringTo_in, string stringCc_in, string stringBcc_in, string stringSubject_in, string stringBody_in, IEnumerable<string> forwarded_in)
        {
            Outlook.MailItem mail = new Outlook.MailItem { To = stringTo_in ?? "", CC = stringCc_in ?? "", BCC = stringBcc_in ?? "", Subject = stringSubject_in ?? "", HTMLBody = stringBody_in ?? "" };
            foreach (string stringPath in forwarded_in)
            {
                mail.Attachments.Add(stringPath);
            }
            Outlook.Inspector inspector = Application.Inspectors.Add(mail);
            inspector.Display();
            return inspector;
        }

        /// <summary>
        /// Removes the attachment with this file name.
        /// </summary>
        public static void Remove(Outlook.MailItem mail_in, string stringFileName_in)
        {
            int i = 1;
            foreach (Outlook.Attachment attachment in mail_in.Attachments)
            {
                if (attachment.FileName == stringFileName_in)
                {
                    mail_in.Attachments.Remove(i);
                    return;
                }
                i++;
            }
        }

        /// <summary>
        /// OutlookHost.exe [--from A] [--open CLASS]... [--to A] [--cc A] [--bcc A] [--subject S]
        /// [--body HTML] [--forwarded PATH]... [--attach PATH]... [--remove NAME]...
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            Dictionary<string, List<string>> options = new Dictionary<string, List<string>>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!args[i].StartsWith("--"))
                {
                    Console.Error.WriteLine("usage: OutlookHost.exe [--from A] [--open CLASS]... [--to A] [--cc A] [--bcc A] [--subject S] [--body HTML] [--forwarded PATH]... [--attach PATH]... [--remove NAME]...");
                    return 2;
                }
                if (!options.ContainsKey(args[i]))
                {
                    options[args[i]] = new List<string>();
                }
                options[args[i]].Add(args[i + 1]);
            }
            Func<string, List<string>> all = name => options.ContainsKey(name) ? options[name] : new List<string>();
            Func<string, string> one = name => all(name).LastOrDefault();

            Host host = new Host(one("--from"));
            host.Start();

            foreach (string stringMessageClass in all("--open"))
            {
                Console.WriteLine(stringMessageClass + ": " + (host.Open(stringMessageClass) ? "shown" : "not shown"));
            }

            if (options.Keys.Any(name => name != "--from" && name != "--open"))
            {
                Outlook.Inspector inspector = host.NewMail(one("--to"), one("--cc"), one("--bcc"), one("--subject"), one("--body"), all("--forwarded"));
                Outlook.MailItem mail = (Outlook.MailItem)inspector.CurrentItem;
                foreach (string stringPath in all("--attach"))
                {
                    mail.Attachments.Add(stringPath);
                }
                foreach (string stringFileName in all("--remove"))
                {
                    Remove(mail, stringFileName);
                }
                Console.WriteLine("mail: " + (mail.Send() ? "sent" : "not sent"));
                inspector.Close();
            }

            host.AddIn.OnShutdown();
            return 0;
        }
    }
}
