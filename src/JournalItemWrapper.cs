using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace secOutlook
{
    /// <summary>
	/// This inspector wrapper has the same format and purpose as the one created for MailItem IPM type.  In this instance
	/// however, the wrapper is handling the events and methods associated with the Journal IPM type.
	/// </summary>
    class JournalItemWrapper : InspectorWrapper
    {
        /// <summary>
        /// Adds no handlers of its own. Only the base-class event wiring applies, and every
        /// inspector virtual keeps its empty default. GetWrapperFor picks this class for an exact
        /// "IPM.Journal" message class.
        /// </summary>
        public JournalItemWrapper(Outlook.Inspector inspector)
            : base(inspector)
        {
        }

        public Outlook.JournalItem Item { get; private set; }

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
    }
}
