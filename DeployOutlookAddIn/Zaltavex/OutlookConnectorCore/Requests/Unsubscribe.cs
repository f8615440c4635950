/*
 * Requests removal of a subscription, keyed by its Email so only one is pending per address; a
 * null Subscription makes GetHashKey throw.
 */
using Zaltavex.OutlookConnectorCore.Requests.Base;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class Unsubscribe : RequestBase
    {
        public Subscription Subscription { get; private set; }

        public Unsubscribe(Subscription subscription)
        {
            Subscription = subscription;
        }

        public override string GetHashKey()
        {
            return "18_" + Subscription.Email;
        }
    }
}
