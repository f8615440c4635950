/*
 * Stages of an item sync job, with fixed values running from Initial at 0 to Finished at 10.
 */
using Zaltavex.OutlookConnectorCore.Core.Items.Enums;

namespace Zaltavex.OutlookConnectorCore.Core.Items
{
    public enum SyncStatus
    {
        Initial = 0,              //Sync job created
        RemoteChanges = 1,
        LocalChanges = 2,
        RemoteFlagChanges = 3,
        LocalFlagChanges = 4,
        RemoteDelete = 5,
        LocalCopied = 6,
        LocalMove = 7,
        LocalDelete = 8,
        AsyncRequests = 9,   
        Finished = 10
    }
}
