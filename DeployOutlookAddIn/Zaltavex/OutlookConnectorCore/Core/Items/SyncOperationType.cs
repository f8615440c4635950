namespace Zaltavex.OutlookConnectorCore.Core.Items
{
    /// <summary>
    /// Specify type of sync operation on item. Go from remote to local or backwards
    /// </summary>
    public enum SyncOperationType
    {
        /// <summary>
        /// Fetch is zero, so an unset value reads as Fetch.
        /// </summary>
        Fetch,
        Append,
    }
}
