/*
 * Share kinds numbered Personal = 0 to ProtocolHandler = 5; aliases share these values, so None
 * equals Personal rather than marking a missing share.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ShareType
    {
        Personal,
        Public,
        Shared,
        Archive,
        SharedByMe,
        ProtocolHandler,

        None = Personal,
        Own = Personal,
        Zaltavex = Personal,
        ReceivedShare = Shared,
        SharedByZaltavex = Shared,
        SharedByOutlook = Shared,
        SHARED_FROM = Shared,
        Subscribe = Shared,
        Subscribed = Shared,
        SharedWith = SharedByMe,
        SHARED_TO = SharedByMe
    }
}
