/*
 * Column name, its value, and whether SQL text quotes that value.
 */
using System.Data.Odbc;

namespace Zaltavex.OutlookConnectorStorage.Operations.Base {
  public interface IDatabaseTuple {
    string Name { get; }
    object Value { get; }
    bool IsParenthesised { get; }
  }

}
