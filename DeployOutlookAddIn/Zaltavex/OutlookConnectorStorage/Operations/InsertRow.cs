/*
 * Builds the text of an SQL INSERT statement from a table name and tuples, writing column names
 * and values in the same order.
 */
using System;
using System.Text;

using Zaltavex.OutlookConnectorStorage.Operations.Base;


namespace Zaltavex.OutlookConnectorStorage.Operations {
	public class InsertRow {
		string m_tableName;
		IDatabaseTuple[] m_tuples;

		public InsertRow(string tableName, params IDatabaseTuple[] tuples) {
			this.m_tableName = tableName;
			this.m_tuples = tuples;
		}

		public override string ToString () {
			StringBuilder cols = new StringBuilder();
			StringBuilder values = new StringBuilder();

			for ( int i = 0; i < m_tuples.Length; i++ ) {
				IDatabaseTuple tuple = m_tuples[i];

				cols.Append( tuple.Name );
				string value = Convert.ToString( tuple.Value );
				if ( tuple.IsParenthesised ) {
					// Quotes inside quoted values are doubled, e.g. O'Neil becomes 'O''Neil';
					// unquoted values go into the SQL text exactly as they are.
					value = value.Replace( "'", "''" );
				}
				values.Append( string.Format( "{0}{1}{0}", tuple.IsParenthesised ? "'" : string.Empty, value ) );

				// Separator only between items, so with tuples a=1 and b='x' the result is INSERT
				// INTO t (a, b) VALUES (1, 'x'); no tuples give empty parentheses.
				if ( ( i + 1 ) < m_tuples.Length ) {
					cols.Append( ", " );
					values.Append( ", " );
				}
			}

			return string.Format( "INSERT INTO {0} ({1}) VALUES ({2})", m_tableName, cols.ToString(), values.ToString() );
		}
	}
	}
