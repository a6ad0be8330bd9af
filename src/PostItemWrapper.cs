/*
 * Passes a post inspector to the InspectorWrapper base and exposes the post as Item. The write and
 * open handlers have empty bodies.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace secOutlook
{
    internal class PostItemWrapper : InspectorWrapper 
    {
        public PostItemWrapper(Outlook.Inspector inspector)
            : base(inspector)
        {
        }

        public Outlook.PostItem Item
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
