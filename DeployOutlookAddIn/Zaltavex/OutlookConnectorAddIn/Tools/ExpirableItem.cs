using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// Records an item the connector has just written to Outlook, so that the Outlook event it causes is ignored.
    /// When the record expires, the item is checked again (flags and parent folder).
    /// </summary>
    public class ExpirableItem
    {
        public string EntryId
        {
            get;
            private set;
        }

        public string ParentFolderId
        {
            get;
            private set;
        }

        public long Flags
        {
            get;
            private set;
        }

        public long Uid
        {
            get;
            private set;
        }

        /// <summary>
        /// The parent id is null when the item has no parent folder.
        /// </summary>
        public ExpirableItem(Item item)
            : this(item, item.ParentFolder != null ? item.ParentFolder.OutlookId : null)
        {
        }

        public ExpirableItem(Item item, string parentFolderId)
        {
            // Flags, parent folder and Uid are copied now, so later changes to the item do not
            // alter this record.
            EntryId = item.EntryID;
            ParentFolderId = parentFolderId;
            Flags = item.FlagsNum;
            Uid = item.Uid;
        }
    }
}
