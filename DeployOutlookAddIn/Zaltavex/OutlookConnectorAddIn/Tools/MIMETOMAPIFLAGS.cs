namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// Conversion flags of IConverterSession.MIMEToMAPI (CCSF_*).
    /// </summary>
    [System.Flags]
    public enum MIMETOMAPIFLAGS
    {
        /// <summary>
        /// No options, so MIMEToMAPI is always called without conversion flags.
        /// </summary>
        CCSF_NONE = 0
    }
}
