using System;
using System.Collections	.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;

using Zaltavex.GarviTra.Log;
using Setup.Core;


namespace Zaltavex.OutlookConnectorStorage.Storage {
	public class DbColumn {
		string m_name;
		string m_type;
		string m_default;
		bool m_notnull;
		bool m_primary;
		bool m_autoincrement;

		public string Name {
			get {
				return m_name;
			}
		}

		public DbColumn ( string name, string type, bool notnull, bool primary, bool autoincrement ) :
			this ( name, type, notnull, primary, autoincrement, null ) {
		}

		public DbColumn ( string name, string type, bool notnull, bool primary, bool autoincrement, string defaultValue ) {
			m_name = name;
			m_type = type;
			m_notnull = notnull;
			m_primary = primary;
			m_autoincrement = autoincrement;
			m_default = defaultValue;
		}

		/// <summary>
		/// Example: id, integer, notnull, primary, autoincrement gives "id integer not null PRIMARY
		/// KEY AUTOINCREMENT"; a default value is copied in as written, so text defaults need their
		/// own quotes.
		/// </summary>
		public String GetCreateStatement() {
			String ret = String.Format( "{0} {1}", m_name, m_type );
			if ( m_notnull ) {
				ret += " not null";
			}
			if ( m_default != null ) {
				ret += " default " + m_default;
			}
			if ( m_primary ) {
				ret += " PRIMARY KEY";
			}
			if ( m_autoincrement ) {
				ret += " AUTOINCREMENT";
			}
			return ret;
		}

		/// <summary>
		/// Names and types match case-insensitively, and int and integer count as the same, so
		/// ("ID","INT") matches a column declared id integer.
		/// </summary>
		public bool IsEqualTo( String name, String type ) {
			const String integer = "integer";
			const String i = "int";

			String ltype = type.ToLowerInvariant();
			String mtype = m_type.ToLowerInvariant();

			return name.ToLowerInvariant() == m_name.ToLowerInvariant() &&
				(ltype == mtype || (ltype == i && mtype == integer) || (ltype == integer && mtype == i));
		}
	}

	public class DbTable {
		Database m_database;
		string m_name;
		List<DbColumn> m_columns;
		List<string> m_indexes;

		public List<DbColumn> Columns {
			get {
				return this.m_columns;
			}
		}

		public DbTable( Database database, string name ) {
			this.m_database = database;
			this.m_name = name;
			this.m_columns = new List<DbColumn>( );
			this.m_indexes = new List<string>( );
		}

		public void AddColumn( DbColumn column ) {
			this.m_columns.Add( column );
		}

		/// <summary>
		/// The columns text is stored as given and later passed unchanged to Database.CheckIndex.
		/// </summary>
		public void AddIndex( String columns ) {
			this.m_indexes.Add( columns );
		}

		/// <summary>
		/// Produces only the column list; indexes are not part of this statement and are checked in
		/// Check.
		/// </summary>
		public string GetCreateStatement() {
			StringBuilder sb = new StringBuilder();
			sb.Append( String.Format( "CREATE TABLE {0} (", this.m_name ) );
			sb.Append( "\r\n" );

			bool isFirst = true;

			foreach ( DbColumn column in this.m_columns ) {
				if ( isFirst == false ) {
					sb.Append( ",\r\n" );
				}

				sb.Append( column.GetCreateStatement() );
				isFirst = false;
			}
			sb.Append( ");" );

			return sb.ToString();
		}

		public bool Check() {
			return Check( true );
		}

		/// <summary>
		/// The flag allows one round of adding columns followed by a single re-check that adds
		/// nothing more.
		/// </summary>
		private bool Check ( bool doSecondCheck ) {
			bool exists = true;
			if( !this.m_database.TableExists( this.m_name ) ) {
				// Without a catch, an exception from CREATE still leaves Check after the finally
				// block runs.
				try {
					this.m_database.ExecuteNonQueryCommand( GetCreateStatement() );
				} finally {
					exists = this.m_database.TableExists( this.m_name );
				}
			}

			if ( !exists ) {
				Logger.Instance.WriteLog( string.Format( "problems with creation of table {0}", m_name ) );
				return false;
			}

			string commandString = String.Format( "PRAGMA table_info({0}) ", this.m_name );

			int index = 0;
			foreach ( object[] columns in this.m_database.ExecuteQuery( commandString, 100 ) ) {
				string name = columns[1] as string;
				string type = columns[2] as string;

				// Database columns beyond the defined list are ignored.
				if ( index >= this.m_columns.Count ) {
					break;
				}

				// Any difference in name or type at a position fails at once, and nothing is
				// altered.
				if ( !this.m_columns[index].IsEqualTo( name, type ) ) {
					Logger.Instance.WriteLog( string.Format( "Db consistence problem, table {0}, column {1}, found:{2}, expected:{3}", m_name, index, name + "->" + type, m_columns[index].GetCreateStatement() ) );
					return false;
				}
				index++;
			} 
			
			// Example: 5 columns defined, table has 3; columns 4 and 5 are added, then the
			// re-check sees 5. Adding stops at the first failed ALTER, and the re-check then
			// reports the shortfall.
			if ( index < m_columns.Count & doSecondCheck ) {
				for( ; index < m_columns.Count; index++ ) {
					try {
						string altering = string.Format( "ALTER TABLE {0} ADD {1};", m_name, m_columns[index].GetCreateStatement() );
						m_database.ExecuteNonQueryCommand( altering );
					} catch {
						break;
					}
				} 
				
				exists = Check( false );
			} else {
				// On the re-check, or when nothing was missing, the table passes only if every
				// defined column was matched.
				exists = ( index >= m_columns.Count ); 
				if( !exists ) {
					Logger.Instance.WriteLog( string.Format( "Db consistence not valid, table:{0}, existing columns:{1}, expected colmns:{2} ", m_name, index, m_columns.Count ) );
				}
			}

			if ( !exists ) {
				return false;
			}

			// There is no break, so every index is checked even after one fails.
			foreach ( string columns in m_indexes ) {
				if ( !m_database.CheckIndex( m_name, columns ) ) {
					exists = false;
				}
			}

			return exists;
		}
	}
}
