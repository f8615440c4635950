/*
 * Request for one synced item, keyed by "2_" plus the item's EntryID; the prefix keeps item keys
 * apart from folder keys.
 */
using Zaltavex.OutlookConnectorCore.OutlookRequests.Base;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCore.OutlookRequests
{
    public class ItemOperation : OutlookRequestBase
    {
        #region Public properties

        public Item SyncedItem { get; private set; }

        #endregion Public properties

        #region Public methods
        public override string GetHashKey()
        {
            // All requests without an item share the key "2_NULL".
            if (SyncedItem == null)
                return "2_NULL";
            return "2_" + SyncedItem.EntryID;
        }

        #endregion Public methods
    }
}
