/*
 * Request for one synced folder whose hash key is "1_" plus the folder's OutlookId; the "1_"
 * prefix keeps folder keys distinct from item keys, which start with "2_".
 */
using Zaltavex.OutlookConnectorCore.OutlookRequests.Base;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCore.OutlookRequests
{
    public class FolderOperation : OutlookRequestBase
    {
        #region Public properties

        public long HighestModSeq { get; private set; }

        public Folder SyncedFolder { get; private set; }

        #endregion Public properties

        #region Public methods

        public override string GetHashKey()
        {
            // Without a folder, every such request yields the same key, "1_NULL".
            if (SyncedFolder == null)
                return "1_NULL";
            return "1_" + SyncedFolder.OutlookId;
        }
        #endregion Public methods

    }
}
