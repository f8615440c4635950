/*
 * Buffers Item objects and passes each batch, together with the Folder given at construction, to
 * Database.UpdateItemFlags when FastDatabaseBase flushes.
 */
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core.FastDatabase
{
    public class FastItemUpdateFlags : FastDatabaseBase<Item>
    {
        private Folder m_folder;

        public FastItemUpdateFlags(Database database, int threshold, Folder folder)
            : base(database, threshold)
        {
            m_folder = folder;
        }

        protected override bool PerformDatabaseOperation()
        {
            return (m_database.UpdateItemFlags(m_folder, m_items));
        }
    }
}
