/*
 * Base for queued requests; each subclass supplies the key RequestQueue uses to drop duplicates.
 */
using Zaltavex.OutlookConnectorDefs.Interfaces;

namespace Zaltavex.OutlookConnectorCore.Requests.Base
{
    public abstract class RequestBase : IRequest
    {
        public abstract string GetHashKey();
    }
}
