namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ImapAuthentication
    {
        GssApi = 0,
        CramMd5 = 1,
        Plain = 2
    }
}
