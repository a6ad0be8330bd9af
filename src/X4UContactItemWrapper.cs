/*
 * A contact wrapper chosen for X4U contact message classes; it inherits all contact behaviour.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace secOutlook
{
    class X4UContactItemWrapper : ContactItemWrapper
    {
        public X4UContactItemWrapper(Outlook.Inspector inspector)
            : base(inspector)
        {
        }
    }
}
