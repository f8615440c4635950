/*
 * A request with a constant key, so the queue holds at most one until it is dequeued.
 */
using Zaltavex.OutlookConnectorCore.Requests.Base;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class FolderSynchronization : RequestBase
    {
        public override string GetHashKey()
        {
            return "3_NULL";
        }
    }
}
