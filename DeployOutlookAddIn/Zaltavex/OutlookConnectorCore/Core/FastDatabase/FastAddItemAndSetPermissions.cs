/*
 * Buffers Item objects and passes each batch to Database.AddItemAndSetPermissions when
 * FastDatabaseBase reaches its threshold, is flushed or receives a FastAdd.
 */
using System.Windows.Forms;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core.FastDatabase
{
    public class FastAddItemAndSetPermissions : FastDatabaseBase<Item>
    {
        public FastAddItemAndSetPermissions(Database database, int threshold)
            : base(database, threshold)
        {
        }

        protected override bool PerformDatabaseOperation()
        {
            return (m_database.AddItemAndSetPermissions(m_items));
        }
    }
}
