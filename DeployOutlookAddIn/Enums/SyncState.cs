namespace DeployOutlookAddIn.Enums
{
    /// <summary>
    /// Represents synchronization state.
    /// </summary>
    public enum SyncState
    {
        /// <summary>
        /// Nothing happening.
        /// </summary>
        Idle,

        /// <summary>
        /// Unable to connect to the service.
        /// </summary>
        NoConnection,

        /// <summary>
        /// Synchronization is in progress.
        /// </summary>
        SyncInProgress,

        /// <summary>
        /// Offline mode is on.
        /// </summary>
        Offline
    }
}
