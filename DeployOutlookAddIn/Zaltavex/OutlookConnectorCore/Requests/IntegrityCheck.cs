/*
 * Wraps an ExpirableItem for an integrity check; keying by its EntryId allows one pending check
 * per entry.
 */
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorCore.Requests.Base;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class IntegrityCheck : RequestBase
    {
        private ExpirableItem m_expirableItem;

        public ExpirableItem Item
        {
            get
            {
               return m_expirableItem;
            }
        }

        public IntegrityCheck(ExpirableItem expirableItem)
            : base()
        {
            m_expirableItem = expirableItem;
        }

        public override string GetHashKey()
        {
            // Throws if the constructor was given a null item.
            return string.Format("42321_{0}", m_expirableItem.EntryId);
        }
    }
}
