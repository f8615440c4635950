namespace DeployOutlookAddIn.Enums
{
    /// <summary>
    /// Represents comparison results.
    /// </summary>
    public enum CompareVersionsResult
    {
        /// <summary>
        /// Client is up-to-date.
        /// </summary>
        NothingAvailable,

        /// <summary>
        /// New version is available.
        /// </summary>
        NewAvailable,

        /// <summary>
        /// Server has not responded.
        /// </summary>
        ServerNotResponded
    }
}
