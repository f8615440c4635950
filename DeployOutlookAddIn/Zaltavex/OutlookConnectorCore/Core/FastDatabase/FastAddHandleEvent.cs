/*
 * Batches tuples of three strings and an int, and writes each batch through
 * Database.AddFolderEvent whenever FastDatabaseBase flushes its buffer.
 */
using Zaltavex.GarviTra.Other;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core.FastDatabase
{
    public class FastAddHandleEvent : FastDatabaseBase<Tuple<string, string, string, int>>
    {
        public FastAddHandleEvent(Database database, int threshold)
            : base(database, threshold)
        {
        }

        protected override bool PerformDatabaseOperation()
        {
            return (m_database.AddFolderEvent(m_items));
        }
    }
}
