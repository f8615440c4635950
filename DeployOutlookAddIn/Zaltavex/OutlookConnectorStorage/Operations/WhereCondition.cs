/*
 * Implements IWhereCondition with only an empty constructor and no members of its own.
 */
using Zaltavex.OutlookConnectorStorage.Operations.Base;

namespace Zaltavex.OutlookConnectorStorage.Operations {
	public class WhereCondition :Zaltavex.OutlookConnectorStorage.Operations.Base.IWhereCondition {

		public WhereCondition() {
		}
	}
}
