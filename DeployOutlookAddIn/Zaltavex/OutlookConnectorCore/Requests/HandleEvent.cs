using Zaltavex.OutlookConnectorCore.Requests.Base;
using Zaltavex.OutlookConnectorDefs.Enums;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class HandleEvent: RequestBase
    {
        /// <summary>
        /// EventType for reason why event was fired
        /// </summary>
        public EventType EvnType { get; private set; }

        /// <summary>
        /// EntryID of folder where event occured
        /// </summary>
        public string FolderEntryID { get; private set; }

        /// <summary>
        /// ItemID of item that cused the event (if any)
        /// </summary>
        public string ItemEntryID { get; private set; }

        /// <summary>
        /// OtherEntryId... (move/copy)
        /// </summary>
        public string OtherEntryId { get; private set; }

        public HandleEvent(EventType evnType, string folderEntryID, string itemEntryID, string originalFolderEntryId)
            : base()
        {
            EvnType = evnType;
            FolderEntryID = folderEntryID;
            ItemEntryID = itemEntryID;
            OtherEntryId = originalFolderEntryId;
        }

        /// <summary>
        /// All four values form the key, so two events are duplicates only if type, folder, item
        /// and other id all match. string.Format writes null ids as empty text.
        /// </summary>
        public override string GetHashKey()
        {
            return string.Format("4_{0}_{1}_{2}_{3}", EvnType, FolderEntryID, ItemEntryID, OtherEntryId);
        }
    }
}
