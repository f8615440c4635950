/*
 * Outlook versions numbered from Unsupported = 0 to Future = 6, so an unset value is Unsupported;
 * the upper-case names are aliases.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum OutlookVersion
    {
        Unsupported,
        Outlook2007,
        Outlook2010,
        Outlook2013,
        Outlook2016,
        Outlook2019,
        Future,

        OUTLOOK_VERSION_UNKNOWN = Unsupported,
        OUTLOOK_VERSION_2007 = Outlook2007,
        OUTLOOK_VERSION_2010 = Outlook2010,
        OUTLOOK_VERSION_2013 = Outlook2013,
        OUTLOOK_VERSION_2016 = Outlook2016,
        OUTLOOK_VERSION_NEWER = Future
    }
}
