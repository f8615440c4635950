/*
 * Lists the kinds of failure an IMAP client reports, plus NoError.
 */
namespace Zaltavex.OutlookConnectorCommunication.Imap
{
    public enum ImapClientErrorType
    {
        NoError,
        UnableToConnect,
        UnableToAuthenticate,
        WrongServer,
        ItemError,
        GenericError
    }
}
