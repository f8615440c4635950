/*
 * IMAP authentication methods with values 0 to 2; the later names are aliases.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ImapAuthentication
    {
        GssApi = 0,
        CramMd5 = 1,
        Plain = 2,

        Sso = GssApi,
        Cram = CramMd5,
        CRAMMD5 = CramMd5,
        UsernamePasswordLogin = Plain
    }
}
