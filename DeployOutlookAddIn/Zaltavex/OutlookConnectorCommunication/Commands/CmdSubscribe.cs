using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    //--------------------------------------------------------------------------
    //! Class for SUBSCRIBE command.
    //--------------------------------------------------------------------------
    public class CmdSubscribe : CmdSubscriptionBase
    {
        //----------------------------------------------------------------------
        //! Constructor.
        //!
        //! \param[in] subscription 
        //----------------------------------------------------------------------
        public CmdSubscribe(Subscription subscription) : base(subscription, "SUBSCRIBE")
        {
        }
    }
}
