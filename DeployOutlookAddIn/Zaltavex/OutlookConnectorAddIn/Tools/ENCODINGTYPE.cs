namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// Body encodings of IConverterSession.SetEncoding (mimeole.h).
    /// </summary>
    public enum ENCODINGTYPE
    {
        /// <summary>
        /// Set by ImportMAPItoMIME before conversion, so the MIME body parts come out
        /// base64-encoded.
        /// </summary>
        IET_BASE64 = 1
    }
}
