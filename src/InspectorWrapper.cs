using System;
using System.Reflection;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace secOutlook
{
    /// <summary>
    /// This abstract class is the base for a collection of wrapper classes that provide methods and event handling for the 
    /// different MAPI "IPM" item types.  That is, while the basic concept of event handlers and "magic methods", such as
    /// ItemLoad, remain the same, the types of input and error handling may vary by the IPM class.
    /// </summary>
    abstract partial class InspectorWrapper
    {
        public event InspectorWrapperClosedEventHandler Closed;

        /// <summary>
        /// A null inspector leaves Inspector unset, subscribes to no events and skips Initialize.
        /// Id is still assigned.
        /// </summary>
        public InspectorWrapper(Outlook.Inspector inspector)
        {
            this.Id = Guid.NewGuid();

            if (inspector != null)
            {
                this.Inspector = inspector;

                // Cast Inspector to an InspectorEvents_Event object to take advantage 
                // of automatic event sinking.
                Outlook.InspectorEvents_Event eventsWrapper = Inspector as Outlook.InspectorEvents_Event;

                // Activate, Close and Deactivate go through the eventsWrapper_ handlers. The other
                // events bind straight to the virtuals that subclasses override.
                eventsWrapper.Activate +=
                    new Outlook.InspectorEvents_ActivateEventHandler(eventsWrapper_Activate);
                eventsWrapper.BeforeMaximize +=
                    new Outlook.InspectorEvents_BeforeMaximizeEventHandler(BeforeMaximize);
                eventsWrapper.BeforeMinimize +=
                    new Outlook.InspectorEvents_BeforeMinimizeEventHandler(BeforeMinimize);
                eventsWrapper.BeforeMove +=
                    new Outlook.InspectorEvents_BeforeMoveEventHandler(BeforeMove);
                eventsWrapper.BeforeSize +=
                    new Outlook.InspectorEvents_BeforeSizeEventHandler(BeforeSize);
                eventsWrapper.Close +=
                    new Outlook.InspectorEvents_CloseEventHandler(eventsWrapper_Close);
                eventsWrapper.Deactivate +=
                    new Outlook.InspectorEvents_DeactivateEventHandler(eventsWrapper_Deactivate);
                eventsWrapper.PageChange +=
                    new Outlook.InspectorEvents_PageChangeEventHandler(PageChange);

                // Runs inside the base constructor after wiring, so an override executes before
                // the derived constructor body has run.
                Initialize();
            }
        }

        public Guid Id { get; private set; }

        public Outlook.Inspector Inspector { get; private set; }

        protected virtual void Initialize()
        {
        }

        protected virtual void PageChange(ref string ActivePageName)
        {
        }

        protected virtual void BeforeSize(ref bool Cancel)
        {
        }

        protected virtual void BeforeMove(ref bool Cancel)
        {
        }

        protected virtual void BeforeMinimize(ref bool Cancel)
        {
        }

        protected virtual void BeforeMaximize(ref bool Cancel)
        {
        }

        protected virtual void Deactivate()
        {
        }

        protected virtual void Activate()
        {
        }

        protected virtual void Close()
        {
        }

        /***********************************************************************/

        /// <summary>
        /// This static method evaluates the inspector's object to determine the "item type" that is being displayed and
        /// then creates a specific instance of an "InspectorWrapper" class, based on that item type. 
        /// </summary>
        public static InspectorWrapper GetWrapperFor(Outlook.Inspector inspector)
        {
            // MessageClass is read by late binding because CurrentItem is an untyped COM object
            // whose concrete item type varies.
            string value = (string)inspector.CurrentItem.GetType().InvokeMember("MessageClass", BindingFlags.GetProperty, null, inspector.CurrentItem, null);
            // Only exact matches are handled here. A custom class such as "IPM.Note.Something"
            // matches no case.
            switch (value)
            {
                case "IPM.Contact":
                    return new ContactItemWrapper(inspector);
                case "IPM.Journal":
                    return new JournalItemWrapper(inspector);
                case "IPM.Note":
                    return new MailItemWrapper(inspector);
                case "IPM.Post":
                    return new PostItemWrapper(inspector);
                case "IPM.Task":
                    return new TaskItemWrapper(inspector);
            }

            // Checked after the exact cases, so a plain "IPM.Contact" never reaches this prefix
            // test.
            if (value.StartsWith("IPM.Contact.X4U"))
            {
                return new X4UContactItemWrapper(inspector);
            }

            // Appointments are recognised by interface type rather than by message class.
            if (inspector.CurrentItem is Outlook.AppointmentItem)
                return new AppointmentItemWrapper(inspector);

            // do nothing if no wrapper for item type has been implemented
            return null;
        }
    }
}
