namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum OutlookVersion
    {
        Unsupported,
        Outlook2007,
        Outlook2010,
        Outlook2013,
        Outlook2016,
        Future
    }
}
