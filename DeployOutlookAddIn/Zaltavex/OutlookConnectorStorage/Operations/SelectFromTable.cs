/*
 * Declares SelectFromTable with only an empty constructor and no other members.
 */
using Zaltavex.OutlookConnectorStorage.Operations.Base;

namespace Zaltavex.OutlookConnectorStorage.Operations {
	public class SelectFromTable {

		public SelectFromTable() {
		}
	}
}
