/*
 * An immutable record of a read receipt: sender, recipient, the original email subject, the
 * receipt's own subject and text, and an entry id, all set once.
 */
namespace Zaltavex.OutlookConnectorDefs.Objects
{
    public class ReadReceipt
    {
        public string Sender
        {
            get;
            private set;
        }
        public string Recipient
        {
            get;
            private set;
        }
        public string EmailSubject
        {
            get;
            private set;
        }
        public string Text
        {
            get;
            private set;
        }
        public string Subject
        {
            get;
            private set;
        }
        public string EntryId
        {
            get;
            private set;
        }

        /// <summary>
        /// subject comes before text in the parameter list, the reverse of the property order, so
        /// callers passing arguments by position must follow this signature.
        /// </summary>
        public ReadReceipt(string sender, string recipient, string emailSubject, string subject, string text, string entryId)
        {
            Sender = sender;
            Recipient = recipient;
            EmailSubject = emailSubject;
            Text = text;
            Subject = subject;
            EntryId = entryId;
        }
    }
}
