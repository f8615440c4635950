namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// Save formats of IConverterSession.SetSaveFormat (mimeole.h).
    /// </summary>
    public enum MIMESAVETYPE
    {
        /// <summary>
        /// Makes MAPIToMIMEStm produce RFC 822 text, which GetItem returns.
        /// </summary>
        SAVE_RFC822 = 0
    }
}
