/*
 * Buffers Item objects and passes each batch to Database.UpdateItemAfterMove whenever
 * FastDatabaseBase flushes.
 */
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core.FastDatabase
{
    public class FastUpdateItemAfterMove : FastDatabaseBase<Item>
    {
        public FastUpdateItemAfterMove(Database database, int threshold)
            : base(database, threshold)
        {
        }

        protected override bool PerformDatabaseOperation()
        {
            return (m_database.UpdateItemAfterMove(m_items));
        }
    }
}
