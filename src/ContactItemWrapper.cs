using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace secOutlook
{
    /// <summary>
	/// This inspector wrapper has the same format and purpose as the one created for MailItem IPM type.  In this instance
	/// however, the wrapper is handling the events and methods associated with the Contact IPM type.
	/// </summary>
    class ContactItemWrapper : InspectorWrapper
    {
        /// <summary>
        /// The inherited base constructor wires this wrapper to the inspector's events, so the
        /// BeforeSize override below is active as soon as the object exists.
        /// </summary>
        public ContactItemWrapper(Outlook.Inspector inspector)
            : base(inspector)
        {
        }

        public Outlook.ContactItem Item { get; private set; }

        /// <summary>
        /// This particular event gets triggered when the item is saved.  The stub has just been left here for reference
        /// should future project needs require a "save" based evaluation.
        /// </summary>
        private void Item_Write(ref bool Cancel)
        {
        }

        /// <summary>
        /// This particular event gets triggered when a previous saved item is opened for viewing.  The stub has just been
        /// left here for reference should future project needs require an "open" based evaluation.
        /// </summary>
        private void Item_Open(ref bool Cancel)
        {
        }

        /// <summary>
        /// This particular event gets triggered before the Contact item pops-up.  By setting the Cancel variable to
        /// true, the wrapper effectively cancels the display of the Contact Window (ie: Contact has been suppressed).  
        /// Needless to say this is advantages in a
        /// security sense should administrators need to discourage non-standard format inspectors from loading.
        /// </summary>
        protected override void BeforeSize(ref bool Cancel)
        {
            // Every BeforeSize is cancelled. This applies to all contact inspectors, including the
            // X4U contact classes that inherit this override.
            Cancel = true;
        }
    }
}
