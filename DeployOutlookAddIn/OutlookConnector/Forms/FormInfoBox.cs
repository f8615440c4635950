namespace OutlookConnector.Forms
{
    /// <summary>
    /// Information box of the add-in: a caption, a message and an OK button.
    /// </summary>
    public class FormInfoBox : FormAskQuestion
    {
        /// <summary>
        /// Passes okOnly, so there is one OK button and an information icon, and Escape also
        /// returns OK.
        /// </summary>
        public FormInfoBox(string caption, string message)
            : base(caption, message, true)
        {
        }
    }
}
