/*
 * Codes for why an item sync task failed, with zero meaning no error.
 */
namespace Zaltavex.OutlookConnectorCore.Core.Items.Enums
{
    public enum ItemSyncTaskFailureCode
    {
        /// <summary>
        /// Zero is the enum's default value, so a code that was never set reads as NoError.
        /// </summary>
        NoError = 0,
        GetLocalChangesList = 1,
        GetRemoteChangesList = 2,
        UserSkipped = 3,
        LocalDeleteItems = 4,
        RemoteFlagsChange = 5,
        RemoteDeleteItems = 6,
        ItemAppendFailed = 7,
        ItemAppendUpdateFailed = 8,
        ItemDownloadFailed = 9,
        AddingItemToOutlookFailed = 10,    
        MessageTooLarge = 11,
        MessageAlreadyDeleted = 12
    }
}
