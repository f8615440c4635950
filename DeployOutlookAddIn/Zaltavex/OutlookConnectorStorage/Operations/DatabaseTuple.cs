/*
 * Holds one column name and string value for IDatabaseTuple, with properties set only by the
 * constructors. The two-argument constructor passes true for isParenthesised, so the value is
 * written in single quotes unless a caller passes false.
 */
using System.Data.Odbc;

using Zaltavex.OutlookConnectorStorage.Operations.Base;

namespace Zaltavex.OutlookConnectorStorage.Operations {
	public class DatabaseTuple : Zaltavex.OutlookConnectorStorage.Operations.Base.IDatabaseTuple {
		public DatabaseTuple(string name, string value) : this(name, value, true) { }

		public DatabaseTuple(string name, string value, bool isParenthesised) {
			this.Name = name;
			this.Value = value;
			this.IsParenthesised = isParenthesised;
		}

		public bool IsParenthesised {
			get;
			private set;
		}

		public string Name {
			get;
			private set;
		}

		/// <summary>
		/// Typed as object to match the interface, although both constructors only store strings.
		/// </summary>
		public object Value {
			get;
			private set;
		}
	}
}
