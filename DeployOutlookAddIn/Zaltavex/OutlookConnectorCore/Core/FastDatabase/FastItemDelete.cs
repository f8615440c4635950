/*
 * Buffers Item objects and deletes each batch through Database.DeleteItem when FastDatabaseBase
 * flushes, either at the threshold, on Flush or on FastAdd.
 */
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core.FastDatabase
{
    public class FastItemDelete : FastDatabaseBase<Item>
    {
        public FastItemDelete(Database database, int threshold)
            : base(database, threshold)
        {
        }

        protected override bool PerformDatabaseOperation()
        {
            return (m_database.DeleteItem(m_items));
        }
    }
}
