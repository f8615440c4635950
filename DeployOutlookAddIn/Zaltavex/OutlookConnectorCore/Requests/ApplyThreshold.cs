/*
 * A data-free request whose queue key contains the current tick count, so requests made at
 * different ticks are not merged.
 */
using System;
using Zaltavex.OutlookConnectorCore.Requests.Base;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class ApplyThreshold : RequestBase
    {
        public ApplyThreshold()
            : base()
        {
        }

        public override string GetHashKey()
        {
            return string.Format("99879734_{0}", DateTime.Now.Ticks);
        }
    }
}
