using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    //--------------------------------------------------------------------------
    //! Class for UNSUBSCRIBE command.
    //--------------------------------------------------------------------------
    public class CmdUnsubscribe : CmdSubscriptionBase
    {
        //----------------------------------------------------------------------
        //! Constructor.
        //!
        //! \param[in] subscription 
        //----------------------------------------------------------------------
        public CmdUnsubscribe(Subscription subscription) : base(subscription, "UNSUBSCRIBE")
        {
        }
    }
}
