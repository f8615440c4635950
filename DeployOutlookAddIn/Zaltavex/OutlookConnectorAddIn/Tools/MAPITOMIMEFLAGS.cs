namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// Conversion flags of IConverterSession.MAPIToMIMEStm (CCSF_*).
    /// </summary>
    [System.Flags]
    public enum MAPITOMIMEFLAGS
    {
        /// <summary>
        /// No options, so MAPIToMIMEStm runs with the session's encoding and save format only.
        /// </summary>
        CCSF_NONE = 0
    }
}
