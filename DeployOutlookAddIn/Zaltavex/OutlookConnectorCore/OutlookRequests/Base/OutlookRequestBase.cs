/*
 * Abstract base for Outlook requests; each subclass supplies a hash key for its target.
 */
using Zaltavex.OutlookConnectorDefs.Interfaces;

namespace Zaltavex.OutlookConnectorCore.OutlookRequests.Base
{
    public abstract class OutlookRequestBase : IRequest
    {
        #region Public methods
        public abstract string GetHashKey();

        #endregion Public methods
    }
}
