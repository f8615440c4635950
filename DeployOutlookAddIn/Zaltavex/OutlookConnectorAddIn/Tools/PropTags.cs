namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// MAPI property tags.
    /// </summary>
    public enum PropTags : uint
    {
        /// <summary>
        /// The high 16 bits hold the property id and the low 16 bits the type; 0x001F is a Unicode
        /// string.
        /// </summary>
        PR_RECEIVED_BY_EMAIL_ADDRESS_W = 0x0076001F
    }
}
