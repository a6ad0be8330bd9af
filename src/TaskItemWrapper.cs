/*
 * Passes a task inspector to the InspectorWrapper base and exposes the task as Item. The write and
 * open handlers have empty bodies.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace secOutlook
{
    internal class TaskItemWrapper : InspectorWrapper 
    {
        public TaskItemWrapper(Outlook.Inspector inspector)
            : base(inspector)
        {
        }

        public Outlook.TaskItem Item
        {
            get;
            private set;
        }

        private void Item_Write(ref bool Cancel)
        {
        }

        private void Item_Open(ref bool Cancel)
        {
        }
    }
}
