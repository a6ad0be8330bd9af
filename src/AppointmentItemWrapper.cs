/*
 * Passes an appointment inspector to the InspectorWrapper base and exposes the appointment as
 * Item. The open and write handlers have empty bodies.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace secOutlook
{
    internal class AppointmentItemWrapper : InspectorWrapper 
    {
        public Outlook.AppointmentItem Item
        {
            get;
            private set;
        }

        public AppointmentItemWrapper(Outlook.Inspector inspector)
            : base(inspector)
        {
        }

        private void Item_Open(ref bool Cancel)
        {
        }

        private void Item_Write(ref bool Cancel)
        {
        }
    }
}
