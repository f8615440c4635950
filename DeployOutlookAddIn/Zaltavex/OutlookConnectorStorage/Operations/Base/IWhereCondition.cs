/*
 * Declares the empty interface IWhereCondition; implementers gain no required members.
 */
namespace Zaltavex.OutlookConnectorStorage.Operations.Base {
  public interface IWhereCondition {
  }

}
