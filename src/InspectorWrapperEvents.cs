/*
 * Forwards the inspector's Activate, Deactivate and Close events to the wrapper; on Close the
 * wrapper's own Close runs first, then the eight inspector handlers are detached and Closed
 * carries the wrapper's Id to its owner.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace secOutlook
{
    /// <summary>
    /// Raised when a wrapped inspector closes, so that the add-in can release the wrapper.
    /// </summary>
    delegate void InspectorWrapperClosedEventHandler(Guid id);

    abstract partial class InspectorWrapper
    {
        void eventsWrapper_Activate()
        {
            Activate();
        }

        void eventsWrapper_Deactivate()
        {
            Deactivate();
        }

        /// <summary>
        /// Lets the item wrapper clean up, stops listening to the inspector and raises Closed.
        /// </summary>
        void eventsWrapper_Close()
        {
            Close();

            // The inspector has both a Close method and a Close event, so the events are reached
            // through InspectorEvents_Event.
            Outlook.InspectorEvents_Event eventsWrapper = Inspector as Outlook.InspectorEvents_Event;
            // A fresh delegate removes the one added earlier, since delegates with the same target
            // and method are equal.
            eventsWrapper.Activate -= new Outlook.InspectorEvents_ActivateEventHandler(eventsWrapper_Activate);
            eventsWrapper.BeforeMaximize -= new Outlook.InspectorEvents_BeforeMaximizeEventHandler(BeforeMaximize);
            eventsWrapper.BeforeMinimize -= new Outlook.InspectorEvents_BeforeMinimizeEventHandler(BeforeMinimize);
            eventsWrapper.BeforeMove -= new Outlook.InspectorEvents_BeforeMoveEventHandler(BeforeMove);
            eventsWrapper.BeforeSize -= new Outlook.InspectorEvents_BeforeSizeEventHandler(BeforeSize);
            eventsWrapper.Close -= new Outlook.InspectorEvents_CloseEventHandler(eventsWrapper_Close);
            eventsWrapper.Deactivate -= new Outlook.InspectorEvents_DeactivateEventHandler(eventsWrapper_Deactivate);
            eventsWrapper.PageChange -= new Outlook.InspectorEvents_PageChangeEventHandler(PageChange);

            // ThisAddIn subscribes here to drop the wrapper from its dictionary by Id.
            if (Closed != null)
            {
                Closed(Id);
            }
        }
    }
}
