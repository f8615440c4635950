/*
 * Stores folder, item and sync state for the program in a local SQLite file, through one Database
 * object that owns a single SQLiteConnection. Callers first call Initialize with a path and then
 * Open. The constructor only builds the table descriptions. Open either creates the file and its
 * tables or migrates an existing file through a version chain inside one transaction. Most
 * statements run through ExecuteQuery, ExecuteSingleQuery, ExecuteSingleLineQuery or
 * ExecuteNonQueryCommand, which serialize on the shared Locker monitor, and batch methods wrap
 * per-row methods in a connection transaction. Rows come back from select * and are mapped by
 * column position, and lists of ids become OR conditions split into chunks of about 1500
 * characters.
 */
using Zaltavex.GarviTra;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Parsers;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Zaltavex.OutlookConnectorStorage
{
    using Zaltavex.GarviTra.Other;

    /// <summary>
    /// No statement can run until Initialize has set m_connection. Methods that create a command
    /// before that point hit a null connection.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// Open writes this value into versionjournal when it creates a new file. On the next Open,
        /// ConvertOrUpdateDatabase starts its upgrade chain from the stored value, so a stored 2
        /// runs the steps to 3 and then 4.
        /// </summary>
        const int DatabaseVersion = 2;

        /// <summary>
        /// Type names for DbColumn definitions. Only CreateVersionJournalTable uses these
        /// constants; the other definitions spell the type strings inline.
        /// </summary>
        public class DbTypes
        {
            public const string Integer = "integer";
            public const string NVarchar = "nvarchar";
        }

        /// <summary>
        /// Per-class logging helper used by DoLog and by AddFolderEvent. Most other error paths log
        /// through Logger.Instance instead.
        /// </summary>
        protected Logger.Helper m_log = new Logger.Helper("Database");

        /// <summary>
        /// Only builds the in-memory table descriptions. No file is touched and no connection
        /// exists until Initialize and Open run.
        /// </summary>
        public Database()
        {
            InitializeTables();
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), every call to this method is removed from builds
        /// without the DEBUG symbol, and its arguments are then not even evaluated.
        /// </summary>
        [Conditional("DEBUG")]
        protected void DoDebugLog(string message)
        {
            if (m_log == null)
            {
            }
        }

        /// <summary>
        /// Writes through the per-class helper only while m_log is set. The level is passed through
        /// unchanged.
        /// </summary>
        protected void DoLog(LogLevel level, string message)
        {
            if (m_log != null)
            {
                m_log.WriteLog(level, message);
            }
        }

        /// <summary>
        /// Creates an empty database file. Tables are added afterwards, when Open runs CheckTables
        /// on an opened connection.
        /// </summary>
        private void CreateDatabase(string fullPath)
        {
            DoLog(LogLevel.Debug, string.Format("Creating database: {0}", fullPath));
            SQLiteConnection.CreateFile(fullPath);
        }

        /// <summary>
        /// The full path is inserted as is, so it must already be sanitized; Initialize takes care
        /// of this.
        /// </summary>
        private string GetConnectionString(string fullName)
        {
            DoLog(LogLevel.Debug, string.Format("Getting connection string: {0}", fullName));
            return string.Format("Data Source={0}; UseUTF8Encoding=True", fullName);
        }

        /// <summary>
        /// Strips the Windows extended-length prefix, so \\?\C:\Data becomes C:\Data. Null or empty
        /// input comes back unchanged.
        /// </summary>
        private string SanitizePath(string path)
        {
            // Sanitize our path, remove '\\?\'
            var ret = path;
            if (!string.IsNullOrEmpty(path) && path.StartsWith(@"\\?\"))
            {
                ret = path.Remove(0, 4);
            }
            DoLog(LogLevel.Debug, string.Format("Going to open database at: {0}", ret));
            return ret;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal: it's becomes it''s.
        /// Null stays null, and string.Format renders a null argument as empty text, so '{0}' then
        /// becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows. A SQL
        /// NULL comes back as DBNull.Value, not null. SaveSettingsRow, AddProvisionedSetting and
        /// UpdateVersionJournalTable use the null result as an existence test.
        /// </summary>
        public object ExecuteSingleQuery(string query)
        {
            lock (Locker)
            {
                object ret = null;
                using (var cmd = m_connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader != null)
                        {
                            if (reader.Read())
                            {
                                ret = reader.GetValue(0);
                            }
                            reader.Close();
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Overload with room for 100 columns. Locker is a reentrant monitor, so taking it here and
        /// again in the overload on the same thread does not block.
        /// </summary>
        public object[] ExecuteSingleLineQuery(string query)
        {
            lock (Locker)
            {
                return ExecuteSingleLineQuery(query, 100);
            }
        }

        /// <summary>
        /// Copies the first row into a fresh array of lineSize slots. With no row, the array comes
        /// back with every slot null rather than as null itself. Slots past the column count also
        /// stay null. GetProvisionedSetting relies on SetProvisionFromRow turning such an empty
        /// line into null.
        /// </summary>
        public object[] ExecuteSingleLineQuery(string query, int lineSize)
        {
            lock (Locker)
            {
                var ret = new object[lineSize];
                using (var cmd = m_connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader != null)
                        {
                            if (reader.Read())
                            {
                                reader.GetValues(ret);
                            }
                            reader.Close();
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// This is a lazy iterator. Nothing runs, and Locker is not taken, until the caller's first
        /// MoveNext. From then on the lock, the command and the reader stay held until the loop
        /// ends or the enumerator is disposed, which a foreach that breaks or returns does. The
        /// same object[] of size values is overwritten for every row, so a caller that keeps a row
        /// must copy it before the next iteration. GetValues fills only as many slots as the array
        /// has.
        /// </summary>
        public IEnumerable ExecuteQuery(string query, int values)
        {
            lock (Locker)
            {
                var queryResult = new object[values];

                using (var cmd = m_connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                reader.GetValues(queryResult);
                                yield return queryResult;
                            }
                            reader.Close();
                        }
                    }
                }

                yield break;
            }
        }

        /// <summary>
        /// Runs one statement under Locker and returns the provider's affected-row count.
        /// Exceptions are not caught here, so each caller decides whether a failure is logged,
        /// swallowed or passed on.
        /// </summary>
        public int ExecuteNonQueryCommand(string command)
        {
            lock (Locker)
            {
                var result = 0;
                using (var cmd = m_connection.CreateCommand())
                {
                    cmd.CommandText = command;
                    result = cmd.ExecuteNonQuery();
                }
                return result;
            }
        }

        /// <summary>
        /// Counts matching names in sqlite_master, which lists indexes as well as tables, so
        /// CheckIndex also uses this method to test for an index. The '=' comparison is exact and
        /// case-sensitive.
        /// </summary>
        public bool TableExists(string name)
        {
            var result = false;

            using (var cmd = m_connection.CreateCommand())
            {

                cmd.CommandText =
                string.Format(string.Format("SELECT COUNT(NAME)  FROM sqlite_master  WHERE NAME = '{0}'", name));

                var reader = cmd.ExecuteReader();
                if (reader != null)
                {
                    if (reader.Read())
                    {
                        if (reader.GetInt32(0) > 0)
                        {
                            result = true;
                        }
                    }
                    reader.Close();
                }
            }
            return result;
        }

        public bool ColumnExists(string table, string column)
        {
            var result = false;
            var query = string.Format("PRAGMA table_info({0}) ", table);

            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var name = row[1] as string;
                if (name == column)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Must run before Open. It stores the sanitized full path and creates the connection, but
        /// does not open it.
        /// </summary>
        public void Initialize(string path)
        {
            DoLog(LogLevel.Debug, string.Format("Initializing: {0}", path));
            m_fullPath = SanitizePath(path);
            DoLog(LogLevel.Debug, string.Format("Database location: {0}", m_fullPath));
            m_connection = new SQLiteConnection(GetConnectionString(m_fullPath));
        }

        /// <summary>
        /// Joins the directory and the file name with a backslash, so \\?\C:\Data and store.db give
        /// C:\Data\store.db. The assignments inside the argument list also record m_path
        /// (sanitized) and m_fileName, which the one-argument overload does not set.
        /// </summary>
        public void Initialize(string path, string fileName)
        {
            Initialize(string.Format(("{0}\\{1}"), m_path = SanitizePath(path), m_fileName = fileName));
        }

        /// <summary>
        /// Opens the connection only when it is not already open, so repeated calls do no harm.
        /// Without a connection it does nothing.
        /// </summary>
        private void OpenConnection()
        {
            if (m_connection != null)
            {
                if (m_connection.State != ConnectionState.Open)
                {
                    DoLog(LogLevel.Debug, string.Format("Openning connection"));
                    m_connection.Open();
                }
            }
        }

        /// <summary>
        /// Unlike Close, this calls Close without checking the state first.
        /// </summary>
        private void CloseConnection()
        {
            if (m_connection != null)
            {
                m_connection.Close();
            }
        }

        /// <summary>
        /// Returns true only when the file ends up usable. For a missing file it creates the file,
        /// checks the tables and records DatabaseVersion. If either step fails, it closes the
        /// connection and deletes the half-built file, so the next Open starts over. For an
        /// existing file it runs ConvertOrUpdateDatabase, and on failure it only closes the
        /// connection, leaving the file in place.
        /// </summary>
        public bool Open()
        {
            var result = false;
            DoLog(LogLevel.Debug, string.Format("Opening database"));
            // Create a new connection
            if (!File.Exists(m_fullPath))
            {
                DoLog(LogLevel.Debug, string.Format("Creating database {0}", m_fullPath));
                CreateDatabase(m_fullPath);
                OpenConnection();
                // Create Tables
                if (CheckTables())
                {
                    if (SaveVersionJournalDbVersion(DatabaseVersion.ToString()))
                    {
                        result = true;
                    }
                    else
                    {
                        CloseConnection();
                        File.Delete(m_fullPath);
                    }
                }
                else
                {
                    CloseConnection();
                    File.Delete(m_fullPath);
                }
            }
            else
            {
                OpenConnection();
                result = ConvertOrUpdateDatabase();

                if (!result)
                {
                    CloseConnection();
                }
            }

            return result;
        }

        /// <summary>
        /// Closes and logs only when the connection is not already Closed.
        /// </summary>
        public void Close()
        {
            if (m_connection != null)
            {
                if (m_connection.State != ConnectionState.Closed)
                {
                    DoLog(LogLevel.Debug, string.Format("Closing connection"));
                    m_connection.Close();
                }
            }
        }

        /// <summary>
        /// Uses the class-wide m_maxSQLCondLen as the chunk limit.
        /// </summary>
        private List<string> ListConditionOr(List<string> elements)
        {
            return ListConditionOr(elements, m_maxSQLCondLen);
        }

        /// <summary>
        /// Builds one (itemid=N) term per id. Ids are numbers, so no quoting or escaping is needed.
        /// </summary>
        private List<string> ListConditionItemId(List<long> list)
        {
            var elements = new List<string>();
            foreach (var dbid in list)
            {
                elements.Add(string.Format(" (itemid={0}) ", dbid));
            }
            return ListConditionOr(elements);
        }

        /// <summary>
        /// Entry ids are escaped before quoting. An item with a null EntryID produces (entryid='').
        /// </summary>
        private List<string> ListConditionEntryId(List<Item> list)
        {
            var elements = new List<string>();
            foreach (var item in list)
            {
                elements.Add(string.Format(" (entryid='{0}') ", EscapeSql(item.EntryID)));
            }
            return ListConditionOr(elements);
        }

        /// <summary>
        /// Same terms as the Item overload, built straight from entry id strings.
        /// </summary>
        private List<string> ListConditionEntryId(List<string> list)
        {
            var elements = new List<string>();
            foreach (var entryId in list)
            {
                elements.Add(string.Format(" (entryid='{0}') ", EscapeSql(entryId)));
            }
            return ListConditionOr(elements);
        }

        /// <summary>
        /// A tuple whose ends are equal becomes one equality; any other tuple becomes an inclusive
        /// range. So (5,5) gives (uid=5) and (5,9) gives ((uid&gt;=5) AND (uid&lt;=9)). A tuple
        /// with Item1 above Item2 gives a range that matches nothing.
        /// </summary>
        private List<string> ListConditionUidInterval(List<Tuple<long, long>> interval)
        {
            var elements = new List<string>();
            foreach (var part in interval)
            {
                if (part.Item1 == part.Item2)
                {
                    elements.Add(string.Format(" (uid={0}) ", part.Item1));
                }
                else
                {
                    elements.Add(string.Format(" ((uid>={0}) AND (uid<={1})) ", part.Item1, part.Item2));
                }
            }
            return ListConditionOr(elements);
        }

        /// <summary>
        /// One (uid=N) term per uid. A repeated uid simply repeats its term.
        /// </summary>
        private List<string> ListConditionUid(List<long> uidlist)
        {
            var elements = new List<string>();
            foreach (var uid in uidlist)
            {
                elements.Add(string.Format(" (uid={0}) ", uid));
            }
            return ListConditionOr(elements);
        }

        /// <summary>
        /// Terms compare against the gwid column, the one SetItemFromRow reads into IWId.
        /// </summary>
        private List<string> ListConditionGWId(List<string> gwidlist)
        {
            var elements = new List<string>();
            foreach (var gwid in gwidlist)
            {
                elements.Add(string.Format(" (gwid='{0}') ", EscapeSql(gwid)));
            }
            return ListConditionOr(elements);
        }

        /// <summary>
        /// Maps a select * row from items by position, following the column order of the items
        /// definition: 0 itemid, 2 uid, 3 gwid, 4 entryid, 5 modseq, 6 lastmodificationtime, 7
        /// size, 8 downloaded, 9 flags, 11 contenthash, 14 specialattributes, 15 contentsize, 18
        /// permissions, 19 tags_hash, 20 user_is_creator and 21 submittime. Positions 1, 10, 12,
        /// 13, 16 and 17 are not read; the folder is supplied by the caller instead.
        /// </summary>
        private void SetItemFromRow(Item item, object[] row)
        {
            try
            {
                // building item and folder
                item.DBID = (long)row[0];
                item.Uid = (long)row[2];
                item.IWId = (string)row[3];
                item.EntryID = (string)row[4];
                item.ModSeq = (long)row[5];
                // Times are stored as DateTime ticks, so new DateTime(ticks) turns them back, with
                // Kind Unspecified.
                item.LastModificationTime = new DateTime((long)row[6]);
                item.ExpectedSize = (long)row[7];
                // Any stored value above zero counts as downloaded.
                item.FullyDownloaded = ((long)row[8] > 0) ? true : false;
                item.FlagsNum = (long)row[9];
                item.ContentHash = (string)row[11];
                item.SpecialAttributes = row[14] as string;
                item.ContentSize = (long)row[15];
                item.Permissions = (long)row[18];
                item.DBTagsHash = row[19] as string;
                // A NULL tags_hash becomes an empty string, so callers always get a non-null hash.
                if (item.DBTagsHash == null)
                    item.DBTagsHash = "";

                // NULL reads as false, and any non-zero number reads as true.
                if (row[20] is DBNull)
                    item.UserIsCreator = false;
                else
                    item.UserIsCreator = ((long)row[20] == 0) ? false : true;

                // CreateTime comes from the submittime column. A NULL there is replaced by the
                // current local time, so two reads of the same row can give different values.
                if (row[21] is DBNull)
                    item.CreateTime = DateTime.Now;
                else
                    item.CreateTime = new DateTime((long)row[21]);
            }
            catch (InvalidCastException ex)
            {
                StringBuilder str = new StringBuilder();
                // Logs row values 0 to 20 (21 values) before rethrowing. This lets the failed cast
                // be matched to a stored value, and the bare throw keeps the original stack.
                for (int i = 0, j = 20; i <= j; i++)
                {
                    str.Append(string.Format("'{0}' ", row[i]));
                }
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Rows: {0}", str.ToString()));
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("SetItemFromRow invalid cast exception: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Reads every row of the folder whose counter is above 2 and keeps only uids present in
        /// uidincludeHash. This is the path for uid lists too long for OR chunks. Query errors are
        /// logged, and whatever was collected up to that point is returned.
        /// </summary>
        private Dictionary<long, bool> GetIgnoredHash(Folder folder, Dictionary<long, bool> uidincludeHash)
        {
            var query = string.Format("select * from ignorelist where (folderentryid='{0}') and (counter>2)", EscapeSql(folder.OutlookId));
            var ret = new Dictionary<long, bool>();
            try
            {
                foreach (object[] row in ExecuteQuery(query, 100))
                {
                    // The ignorelist columns are folderentryid, uid and counter, so position 1
                    // holds the uid.
                    var uid = (long)row[1];
                    if (uidincludeHash.ContainsKey(uid))
                    {
                        if (!ret.ContainsKey(uid))
                        {
                            ret.Add(uid, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("GetIgnoredHash", ex);
            }
            return ret;
        }

        /// <summary>
        /// Same filter as the other overload, but narrowed in SQL by a condition chunk such as
        /// (uid=5)or(uid=9). The condition is inserted unescaped, so it must come from the
        /// ListCondition helpers.
        /// </summary>
        private Dictionary<long, bool> GetIgnoredHash(Folder folder, string condition)
        {
            var query = string.Format("select * from ignorelist where (folderentryid='{0}') and ({1}) and (counter>2)", EscapeSql(folder.OutlookId), condition);
            var ret = new Dictionary<long, bool>();
            try
            {
                foreach (object[] row in ExecuteQuery(query, 100))
                {
                    var uid = (long)row[1];
                    if (!ret.ContainsKey(uid))
                    {
                        ret.Add(uid, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("GetIgnoredHash", ex);
            }
            return ret;
        }

        /// <summary>
        /// Shared by the list-based GetItems overloads. Each condition chunk is ANDed with the
        /// folder filter, and each row becomes an Item parented to the given folder. A cast failure
        /// in SetItemFromRow propagates to the caller.
        /// </summary>
        private List<Item> GetItems(Folder folder, string condition)
        {
            var query = string.Format("select * from items where (folderentryid='{0}') and ({1})", EscapeSql(folder.OutlookId), condition);
            var ret = new List<Item>();
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var item = new Item(folder);
                SetItemFromRow(item, row);
                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(1) Constructing item: {0} in {1} ({2})", item.EntryID, folder.OutlookId, folder.Name));
                ret.Add(item);
            }
            return ret;
        }


        /// <summary>
        /// Adds a missing column with ALTER TABLE and reports whether it exists afterwards. The
        /// recheck sits in finally, so it runs even if the ALTER throws. The exception still
        /// propagates in that case, and the recheck's value is then not returned.
        /// </summary>
        private bool CheckColumn(string table, string column, string type)
        {
            var result = true; 
            if (!ColumnExists(table, column))
            {
                try
                {
                    var query = string.Format("ALTER TABLE {0} ADD {1} {2};", table, column, type);
                    ExecuteNonQueryCommand(query);
                }
                finally
                {
                    result = ColumnExists(table, column);
                }
            }
            return result;
        }

        /// <summary>
        /// Soft limit, in characters, for one OR chunk. A chunk is closed only once it passes this
        /// length, so it can overrun by one term. The field is static, so a change applies to every
        /// instance.
        /// </summary>
        protected static int m_maxSQLCondLen = 1500;

        /// <summary>
        /// Joins terms with "or" (the terms carry their own spaces) and starts a new chunk once the
        /// length exceeds max. Example with max 1500 and 11-character terms such as " (uid=123) ":
        /// each further term adds 13 characters, so the first chunk closes after term 116 at 11 +
        /// 115 × 13 = 1506 characters. An empty input gives an empty list, and callers then run no
        /// query at all.
        /// </summary>
        private static List<string> ListConditionOr(List<string> elements, int max)
        {
            var ret = new List<string>();
            var current = new StringBuilder();
            foreach (var element in elements)
            {
                if (current.Length > 0)
                {
                    current.Append("or");
                }
                current.Append(element);
                if (current.Length > max)
                {
                    ret.Add(current.ToString());
                    // Setting Length to 0 empties the builder so it can be reused for the next
                    // chunk.
                    current.Length = 0;
                }
            }
            if (current.Length > 0)
            {
                ret.Add(current.ToString());
            }
            return ret;
        }

        // Ignore list feature
        public Tuple<Folder, int> GetIgnoreListContent(
            string folderEntryId)
        {
            // Counts the ignored uids of one folder. Returns null both when there are none and
            // when any step throws. The Folder half of the pair is null when no folders row
            // matches the id.
            var query = string.Format("select * from ignorelist where (counter>2) and (folderentryid='{0}')", EscapeSql(folderEntryId));
            Tuple<Folder, int> ret = null;
            try
            {
                var folder = GetFolder(folderEntryId);
                var count = 0;
                foreach (object[] row in ExecuteQuery(query, 100))
                {
                    count++;
                }
                if (count > 0)
                {
                    ret = new Tuple<Folder, int>(folder, count);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("GetIgnoreListContent", ex);
            }
            return ret;
        }

        /// <summary>
        /// Groups ignored rows by folder id into (folder, count) pairs. GetFolder runs inside the
        /// open ExecuteQuery loop, and the reentrant Locker lets that nested query proceed on the
        /// same thread. A failure stops the scan and returns the pairs counted so far.
        /// </summary>
        public Dictionary<string, Tuple<Folder, int>> GetIgnoreListContent()
        {
            var query = string.Format("select * from ignorelist where (counter>2)");
            var ret = new Dictionary<string, Tuple<Folder, int>>();
            try
            {
                foreach (object[] row in ExecuteQuery(query, 100))
                {
                    var entryId = row[0] as string;
                    if (!ret.ContainsKey(entryId))
                    {
                        var folder = GetFolder(entryId);
                        ret.Add(entryId, new Tuple<Folder, int>(folder, 0));
                    }
                    ret[entryId].Item2++;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("GetIgnoreListContent", ex);
            }
            return ret;
        }

        /// <summary>
        /// Removes every ignore row of the folder, whatever its counter. Any exception is swallowed
        /// without logging.
        /// </summary>
        public void ClearIgnoreList(string entryId)
        {
            try
            {
                var query = string.Format("DELETE FROM ignorelist WHERE folderentryid='{0}'", EscapeSql(entryId));
                ExecuteNonQueryCommand(query);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Writes all pairs under Locker on the connection while one transaction is open, and
        /// commits them together. A row whose write throws is only logged by SaveSettingsRow and
        /// does not stop the commit.
        /// </summary>
        public void SaveSettingsRows(Dictionary<string, string> settingsCollection)
        {
            lock (Locker)
            {
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var setting in settingsCollection)
                    {
                        SaveSettingsRow(setting.Key, setting.Value);
                    }
                    trans.Commit();
                }
            }
        }

        public void SaveSettingsRow(string key, string value)
        {
            var command = "";

            if (ExecuteSingleQuery(string.Format("SELECT * FROM settings WHERE setting='{0}'", EscapeSql(key))) != null)
            {
                command = string.Format("UPDATE settings SET value=@value WHERE setting='{0}'", EscapeSql(key));
            }
            else
            {
                command = string.Format("INSERT INTO settings (setting, value) VALUES ('{0}', @value)", EscapeSql(key));
            }

            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = command;
                cmd.Parameters.Add(new SQLiteParameter("@value", value));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the lazy ExecuteQuery sequence with two slots, setting and value. The array is
        /// reused for every row, so callers must copy each pair before moving on, and Locker stays
        /// held while they iterate.
        /// </summary>
        public IEnumerable LoadSettingsRows()
        {
            return ExecuteQuery("SELECT * FROM settings", 2);
        }

        /// <summary>
        /// Derives the index name from the table and columns, with commas turned into underscores,
        /// so items with folderentryid,uid gives items_index_folderentryid_uid. As in CheckColumn,
        /// the existence recheck runs in finally, and an exception from CREATE still propagates.
        /// </summary>
        public bool CheckIndex(string table, string columns)
        {
            var index = string.Format("{0}_index_{1}", table, columns);
            index = index.Replace(',', '_');
            var result = true;
            if (!TableExists(index))
            {
                try
                {
                    var query = string.Format("CREATE index {0} on {2} ({1})", index, columns, table);
                    ExecuteNonQueryCommand(query);
                }
                finally
                {
                    result = TableExists(index);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first matching row as an Item, or null. The break disposes the iterator and
        /// releases Locker.
        /// </summary>
        public Item GetItem(Folder folder, long uid)
        {
            Item ret = null;

            var query = string.Format("select * from items where (folderentryid='{0}') and (uid={1})", EscapeSql(folder.OutlookId), uid);
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                ret = new Item(folder);
                SetItemFromRow(ret, row);
                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(2) Constructing item: {0} in {1} ({2})", ret.EntryID, folder.OutlookId, folder.Name));
                break;
            }

            return ret;
        }

        /// <summary>
        /// Looks the item up by gwid inside the folder. Returns the first match, or null.
        /// </summary>
        public Item GetItemByGWId(Folder folder, string gwid)
        {
            Item ret = null;

            var query = string.Format("select * from items where (folderentryid='{0}') and (gwid='{1}')", EscapeSql(folder.OutlookId), EscapeSql(gwid));
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                ret = new Item(folder);
                SetItemFromRow(ret, row);
                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(3) Constructing item: {0} in {1} ({2})", ret.EntryID, folder.OutlookId, folder.Name));
                break;
            }

            return ret;
        }

        /// <summary>
        /// AddItem's insert has no permissions column, so permissions are written by a second
        /// update for each item. Both run inside one transaction, and the result is true only if
        /// every call succeeded. Failures are logged, and the transaction is committed either way.
        /// </summary>
        public bool AddItemAndSetPermissions(List<Item> items)
        {
            lock (Locker)
            {
                var ret = true;
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var item in items)
                    {
                        ret &= AddItem(item);
                        ret &= SetPermissions(item);
                    }
                    trans.Commit();
                }
                return ret;
            }
        }

        /// <summary>
        /// Inserts a new items row and returns false, after logging, if the insert throws.
        /// </summary>
        public bool AddItem(Folder folder, Item item)
        {
            var result = false;

            int downloaded = Convert.ToInt32(item.FullyDownloaded);

            // An item that is not fully downloaded but whose download order is header-only is
            // still stored as downloaded=1.
            if (downloaded == 0 && item.DownloadOrder == ItemPart.PartHeader)
            {
                downloaded = 1;
            }

            // Fixed values: instancekey is empty, localcommit is 0 and remotecommit is 1. unread
            // is the inverse of IsSeen, and submittime holds the InternalDate ticks, which
            // SetItemFromRow later reads back as CreateTime.
            var query = string.Format(
                "insert into items (folderentryid,uid,entryid,gwid,modseq,lastmodificationtime,size,downloaded,flags,instancekey,contenthash,localcommit,remotecommit,specialattributes,contentsize,unread,tags_hash,user_is_creator,submittime) values ('{0}',{1},'{2}','{3}',{4},{5},{6},{7},{8},'{9}','{10}',{11},{12},'{13}',{14},{15},'{16}',{17},{18})",
                EscapeSql(folder.OutlookId), item.Uid, EscapeSql(item.EntryID), EscapeSql(item.IWId), item.ModSeq, item.LastModificationTime.Ticks, item.ExpectedSize, downloaded, item.FlagsNum, "", EscapeSql(item.ContentHash), 0, 1, EscapeSql(item.SpecialAttributes), item.ContentSize, item.IsSeen ? 0 : 1, EscapeSql(item.CreatedTagsHash), item.UserIsCreator ? 1 : 0, item.InternalDate.Ticks);
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Applies SetPermissions to each item inside one transaction. The result is ANDed over all
        /// items.
        /// </summary>
        public bool SetPermissions(List<Item> items)
        {
            lock (Locker)
            {
                var ret = true;
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var item in items)
                    {
                        ret &= SetPermissions(item);
                    }
                    trans.Commit();
                }
                return ret;
            }
        }

        /// <summary>
        /// Updates the row found by the parent folder and the entry id. A missing row is not an
        /// error, so the method still returns true when nothing changed.
        /// </summary>
        public bool SetPermissions(Item item)
        {
            var result = false;
            var query = string.Format("update items set permissions={0} where (folderentryid='{1}') and (entryid='{2}')", item.Permissions, EscapeSql(item.ParentFolder.OutlookId), EscapeSql(item.EntryID));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        public bool AddItem(Item item)
        {
            return AddItem(item.ParentFolder, item);
        }

        /// <summary>
        /// When origEntryId is null, empty or equal to the current id, the row is found by the
        /// current entry id. Otherwise it is found by origEntryId, and the SET clause moves it to
        /// the new id. Here downloaded depends only on the download order: header-only gives 1,
        /// anything else gives 0. An update that matches no row still returns true.
        /// </summary>
        public bool UpdateItem(Folder folder, Item item, string origEntryId)
        {
            var downloaded = (item.DownloadOrder == ItemPart.PartHeader) ? 1 : 0;
            var result = false;
            var query = "";
            if (string.IsNullOrEmpty(origEntryId) || origEntryId == item.EntryID)
            {
                query = string.Format("update items set modseq={0},lastmodificationtime={1},entryid='{2}',downloaded={3}, flags={4}, contenthash='{8}',uid={9}, specialattributes='{10}', contentsize={11}, tags_hash='{12}', user_is_creator={13} where (folderentryid='{5}') and (entryid='{7}')", item.ModSeq, item.LastModificationTime.Ticks, EscapeSql(item.EntryID), downloaded, item.FlagsNum, EscapeSql(folder.OutlookId), item.Uid, EscapeSql(item.EntryID), EscapeSql(item.ContentHash), item.Uid, EscapeSql(item.SpecialAttributes), item.ContentSize, EscapeSql(item.CreatedTagsHash), item.UserIsCreator ? 1 : 0);

            }
            else
            {
                query = string.Format("update items set modseq={0},lastmodificationtime={1},entryid='{2}',downloaded={3}, flags={4}, contenthash='{8}',uid={9}, specialattributes='{10}', contentsize={11}, tags_hash='{12}', user_is_creator={13} where (folderentryid='{5}') and (entryid='{7}')", item.ModSeq, item.LastModificationTime.Ticks, EscapeSql(item.EntryID), downloaded, item.FlagsNum, EscapeSql(folder.OutlookId), item.Uid, EscapeSql(origEntryId), EscapeSql(item.ContentHash), item.Uid, EscapeSql(item.SpecialAttributes), item.ContentSize, EscapeSql(item.CreatedTagsHash), item.UserIsCreator ? 1 : 0);
            }

            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Keeps the current entry id as the lookup key.
        /// </summary>
        public bool UpdateItem(Folder folder, Item item)
        {
            return UpdateItem(folder, item, null);
        }

        /// <summary>
        /// Replaces only the uid of the row found by folder and entry id.
        /// </summary>
        public bool UpdateItemUid(Folder folder, Item item, long uid)
        {
            var result = false;
            var query = string.Format("update items set uid={0} where (folderentryid='{1}') and (entryid='{2}')", uid, EscapeSql(folder.OutlookId), EscapeSql(item.EntryID));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Stores the value in the gwid column, which SetItemFromRow reads back into IWId.
        /// </summary>
        public bool UpdateItemIWId(Folder folder, Item item, string gwid)
        {
            var result = false;
            var query = string.Format("update items set gwid='{0}' where (folderentryid='{1}') and (entryid='{2}')", EscapeSql(gwid), EscapeSql(folder.OutlookId), EscapeSql(item.EntryID));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Stores the new time as ticks, using the item's own parent folder as the key.
        /// </summary>
        public bool UpdateItemLastModificationTime(Item item, DateTime lastMod)
        {
            var result = false;
            var query = string.Format("update items set lastmodificationtime={0} where (folderentryid='{1}') and (entryid='{2}')", lastMod.Ticks, EscapeSql(item.ParentFolder.OutlookId), EscapeSql(item.EntryID));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Uses the item's parent folder. origEntryId locates a row whose entry id has changed.
        /// </summary>
        public bool UpdateItem(Item item, string origEntryId)
        {
            return UpdateItem(item.ParentFolder, item, origEntryId);
        }

        /// <summary>
        /// Uses the item's parent folder and its current entry id.
        /// </summary>
        public bool UpdateItem(Item item)
        {
            return UpdateItem(item.ParentFolder, item, null);
        }

        /// <summary>
        /// Runs the single-item flag update for each item inside one transaction. The result is
        /// ANDed and the commit happens regardless.
        /// </summary>
        public bool UpdateItemFlags(Folder folder, List<Item> items)
        {
            var result = true;
            lock (Locker)
            {
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var item in items)
                    {
                        result &= UpdateItemFlags(folder, item);
                    }
                    trans.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes flags, modification time and tags hash together, so any flag change also
        /// refreshes tags_hash from CreatedTagsHash.
        /// </summary>
        public bool UpdateItemFlags(Folder folder, Item item)
        {
            var result = true;
            var query = string.Format("update items set flags={0}, lastmodificationtime={3}, tags_hash='{4}' where (folderentryid='{1}') and (entryid='{2}')", item.FlagsNum, EscapeSql(folder.OutlookId), EscapeSql(item.EntryID), item.LastModificationTime.Ticks, EscapeSql(item.CreatedTagsHash));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Applies UpdateItemAfterMove to each item in one transaction under Locker.
        /// </summary>
        public bool UpdateItemAfterMove(List<Item> items)
        {
            var result = true;
            lock (Locker)
            {
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var item in items)
                    {
                        result &= UpdateItemAfterMove(item);
                    }
                    trans.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the row by entry id alone, across all folders, and reassigns it to the item's
        /// current parent folder and uid. If several folders hold the same entry id, all of those
        /// rows are moved.
        /// </summary>
        public bool UpdateItemAfterMove(Item item)
        {
            var result = true;
            var query = string.Format("update items set folderentryid='{0}',uid={1} where (entryid='{3}')", EscapeSql(item.ParentFolder.OutlookId), item.Uid, "", EscapeSql(item.EntryID));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Deletes in OR chunks of entry ids inside one transaction. A failing chunk is logged and
        /// sets the result to false, while the other chunks are still committed. An empty list runs
        /// no delete statements.
        /// </summary>
        public bool DeleteItems(Folder folder, List<Item> items)
        {
            lock (Locker)
            {
                var result = true;
                var deleteList = ListConditionEntryId(items);
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var delete in deleteList)
                    {
                        var query = string.Format("delete from items  where (folderentryid='{0}') and ({1})", EscapeSql(folder.OutlookId), delete);
                        try
                        {
                            ExecuteNonQueryCommand(query);
                        }
                        catch (Exception ex)
                        {
                            DoLog(LogLevel.Error, ex.Message);
                            result = false;
                        }
                    }
                    trans.Commit();
                }
                return result;
            }
        }

        /// <summary>
        /// Deletes by itemid across all folders. An empty list returns true without opening a
        /// transaction.
        /// </summary>
        public bool DeleteItems(List<long> deleteList)
        {
            lock (Locker)
            {
                var result = true;
                if (deleteList.Count > 0)
                {
                    var deleteListConditions = ListConditionItemId(deleteList);
                    using (var trans = m_connection.BeginTransaction())
                    {
                        foreach (var delete in deleteListConditions)
                        {
                            var query = string.Format("delete from items where {0}", delete);
                            try
                            {
                                ExecuteNonQueryCommand(query);
                            }
                            catch (Exception ex)
                            {
                                DoLog(LogLevel.Error, ex.Message);
                                result = false;
                            }
                        }
                        trans.Commit();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Sets localcommit=1 on the listed rows, which removes them from what
        /// GetNotLocalCommitedItems returns. An empty list returns true without a transaction.
        /// </summary>
        public bool LocalCommitItems(List<long> commitList)
        {
            lock (Locker)
            {
                bool result = true;
                if (commitList.Count > 0)
                {
                    var commitListConditions = ListConditionItemId(commitList);
                    using (var trans = m_connection.BeginTransaction())
                    {
                        foreach (var commit in commitListConditions)
                        {
                            var query = string.Format("update items set localcommit=1 where {0}", commit);
                            try
                            {
                                ExecuteNonQueryCommand(query);
                            }
                            catch (Exception ex)
                            {
                                DoLog(LogLevel.Error, ex.Message);
                                result = false;
                            }
                        }
                        trans.Commit();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Runs DeleteItem for each item inside one transaction. The result is ANDed over all
        /// items.
        /// </summary>
        public bool DeleteItem(List<Item> items)
        {
            var result = true;
            lock (Locker)
            {
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var item in items)
                    {
                        result &= DeleteItem(item);
                    }
                    trans.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes by entry id in every folder, not only in the item's parent folder.
        /// </summary>
        public bool DeleteItem(Item item)
        {
            var result = false;
            var query = string.Format("delete from items where entryid='{0}'", EscapeSql(item.EntryID));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns the outlook_id of the folder whose full_path is exactly INBOX, or null.
        /// Returning from inside the foreach disposes the iterator and releases Locker.
        /// </summary>
        public string GetInboxId()
        {
            var query = "SELECT outlook_id FROM folders WHERE full_path='INBOX'";
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                return row[0] as string;
            }
            return null;
        }

        /// <summary>
        /// Refuses to add a folder whose non-empty FolderId is already stored. Display paths and
        /// names are passed as parameters, and the other strings are escaped. When
        /// SetAddedFolderAutoSync is on, autosync is stored as 1 whatever the folder says.
        /// </summary>
        public bool AddFolder(Folder folder)
        {
            if (!string.IsNullOrEmpty(folder.FolderId))
            {
                var f_query = string.Format("SELECT folder_id FROM folders where folder_id='{0}'", EscapeSql(folder.FolderId));
                foreach (object[] row in ExecuteQuery(f_query, 100))
                {
                    Logger.Instance.WriteLog( "ERROR: DB folder_id duplicity detected!");
                    return false;
                }
            }

            // The four display values appear in the argument list, but the text has no {4}, {5},
            // {15} or {16}, so they reach SQLite only as parameters.
            var query = string.Format(
                "INSERT INTO folders (folder_id,parent_id,outlook_id,outlook_parent_id,full_path,name,owner,type,is_default,share,rights,uidvalidity,highestmodseq,lastsynctime,autosync,outlook_full_path,outlook_name) \r\n                                  VALUES ('{0}','{1}','{2}','{3}',@displayPath,@displayName,'{6}',{7},{8},'{9}','{10}',{11},{12},{13},{14},@OutlookDisplayPath,@OutlookDisplayName)",
                EscapeSql(folder.FolderId),
                EscapeSql(folder.ParentFolderId),
                EscapeSql(folder.OutlookId),
                EscapeSql(folder.OutlookParentId),
                folder.DisplayPath,
                folder.DisplayName,
                EscapeSql(folder.Owner),
                (int)folder.DefaultFolderType,
                Convert.ToInt16(folder.IsDefault),
                (int)folder.ShareType,
                (int)folder.FolderSessionRights,
                folder.UidValidity,
                folder.HighestModSeq,
                folder.LastSyncTime.Ticks,
                ConnectorSettings.Instance.SetAddedFolderAutoSync ? 1 : Convert.ToInt32(folder.IsAutomaticallySynchronized),
                folder.OutlookDisplayPath,
                folder.OutlookDisplayName
                );

            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Parameters.Add(new SQLiteParameter("@displayPath", folder.DisplayPath));
                cmd.Parameters.Add(new SQLiteParameter("@displayName", folder.DisplayName));
                cmd.Parameters.Add(new SQLiteParameter("@OutlookDisplayPath", folder.OutlookDisplayPath));
                cmd.Parameters.Add(new SQLiteParameter("@OutlookDisplayName", folder.OutlookDisplayName));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the folder's items, its pending events and its ignore list, but keeps the
        /// folders row. Returns false at the first failing delete. DeleteIgnoredHash logs its own
        /// errors and does not change the result.
        /// </summary>
        public bool EmptyFolder(Folder folder)
        {
            {
                var query = string.Format("DELETE FROM items WHERE folderentryid = '{0}'", EscapeSql(folder.OutlookId));
                try
                {
                    ExecuteNonQueryCommand(query);
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }
            {
                var query = string.Format("DELETE FROM itemevents WHERE folderentryid = '{0}'", EscapeSql(folder.OutlookId));
                try
                {
                    ExecuteNonQueryCommand(query);
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }

            DeleteIgnoredHash(folder);

            return true;
        }

        /// <summary>
        /// Deletes the folders row first, then the dependent rows through EmptyFolder. If the first
        /// delete throws, nothing else is removed.
        /// </summary>
        public bool DeleteFolder(Folder folder)
        {
            {
                var query = string.Format("DELETE FROM folders WHERE outlook_id = '{0}'", EscapeSql(folder.OutlookId));
                try
                {
                    ExecuteNonQueryCommand(query);
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }

            return EmptyFolder(folder);
        }

        /// <summary>
        /// Removes folders rows that have no server-side folder_id, whether NULL or empty.
        /// </summary>
        public bool DeleteInvalidFolders()
        {
                var query = string.Format("DELETE FROM folders WHERE folder_id IS NULL OR folder_id = ''");
                try
                {
                    ExecuteNonQueryCommand(query);
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Rewrites the server-side identity and access data of a folder matched by outlook_id. In
        /// SQLite, == means the same as =.
        /// </summary>
        public bool UpdateDefaultFolder(Folder folder)
        {
            var query = string.Format(
                "UPDATE folders SET folder_id='{0}',parent_id='{1}',full_path=@displayPath,name=@displayName,owner='{4}',share={5},rights={6} WHERE outlook_id=='{7}'",
                EscapeSql(folder.FolderId),
                EscapeSql(folder.ParentFolderId),
                folder.DisplayPath,
                folder.DisplayName,
                EscapeSql(folder.Owner),
                (int)folder.ShareType,
                (int)folder.FolderSessionRights,
                EscapeSql(folder.OutlookId)
                );

            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Parameters.Add(new SQLiteParameter("@displayPath", folder.DisplayPath));
                cmd.Parameters.Add(new SQLiteParameter("@displayName", folder.DisplayName));

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// fromServer chooses the key: a rename reported by the server is matched by folder_id, a
        /// local rename by outlook_id. Both forms update the parent ids, the server display path
        /// and name, and the Outlook display path and name together.
        /// </summary>
        public bool RenameFolder(Folder folder, bool fromServer)
        {
            string query;
            if (fromServer)
            {
                query = string.Format(
                    "UPDATE folders SET parent_id='{0}',outlook_parent_id='{1}',full_path=@displayPath,name=@displayName,outlook_full_path=@OutlookDisplayPath,outlook_name=@OutlookDisplayName WHERE folder_id=='{6}'",
                    EscapeSql(folder.ParentFolderId),
                    EscapeSql(folder.OutlookParentId),
                    folder.DisplayPath,
                    folder.DisplayName,
                    folder.OutlookDisplayPath,
                    folder.OutlookDisplayName,
                    EscapeSql(folder.FolderId)
                    );
            }
            else
            {
                query = string.Format(
                    "UPDATE folders SET parent_id='{0}',outlook_parent_id='{1}',full_path=@displayPath,name=@displayName,outlook_full_path=@OutlookDisplayPath,outlook_name=@OutlookDisplayName  WHERE outlook_id=='{6}'",
                    EscapeSql(folder.ParentFolderId),
                    EscapeSql(folder.OutlookParentId),
                    folder.DisplayPath,
                    folder.DisplayName,
                    folder.OutlookDisplayPath,
                    folder.OutlookDisplayName,
                    EscapeSql(folder.OutlookId)
                    );
            }

            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Parameters.Add(new SQLiteParameter("@displayPath", folder.DisplayPath));
                cmd.Parameters.Add(new SQLiteParameter("@displayName", folder.DisplayName));
                cmd.Parameters.Add(new SQLiteParameter("@OutlookDisplayPath", folder.OutlookDisplayPath));
                cmd.Parameters.Add(new SQLiteParameter("@OutlookDisplayName", folder.OutlookDisplayName));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// -x+1 flips a 0/1 flag: 0 gives 1 and 1 gives 0. It toggles cleanly only while the stored
        /// value is 0 or 1.
        /// </summary>
        public bool ChangeNoSelectFolderProperty(Folder folder)
        {
            var query = string.Format("UPDATE folders SET noselect_folder=-noselect_folder+1 WHERE folder_id=='{0}'", EscapeSql(folder.FolderId));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same toggle as ChangeNoSelectFolderProperty, applied to gal_folder.
        /// </summary>
        public bool ChangeGALFolderProperty(Folder folder)
        {
            var query = string.Format("UPDATE folders SET gal_folder=-gal_folder+1 WHERE folder_id=='{0}'", EscapeSql(folder.FolderId));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same toggle, applied to link_folder.
        /// </summary>
        public bool ChangeLinkFolderProperty(Folder folder)
        {
            var query = string.Format("UPDATE folders SET link_folder=-link_folder+1 WHERE folder_id=='{0}'", EscapeSql(folder.FolderId));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same toggle, applied to ab_status.
        /// </summary>
        public bool ChangeFolderABStatus(Folder folder)
        {
            var query = string.Format("UPDATE folders SET ab_status=-ab_status+1 WHERE folder_id=='{0}'", EscapeSql(folder.FolderId));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the session rights as their integer enum value, matched by folder_id.
        /// </summary>
        public bool UpdateFolderAccessRights(Folder folder)
        {
            var query = string.Format("UPDATE folders SET rights={0} WHERE folder_id=='{1}'", (int)folder.FolderSessionRights, EscapeSql(folder.FolderId));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the share type as its integer enum value, matched by folder_id.
        /// </summary>
        public bool UpdateFolderShareType(Folder folder)
        {
            var query = string.Format("UPDATE folders SET share={0} WHERE folder_id=='{1}'", (int)folder.ShareType, EscapeSql(folder.FolderId));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matched by outlook_id, unlike the rights and share updates, which use folder_id.
        /// </summary>
        public bool UpdateFolderUidValidity(Folder folder, long uidValidity)
        {
            var result = false;
            var query = string.Format("UPDATE folders SET uidvalidity={0} WHERE outlook_id=='{1}'", uidValidity, EscapeSql(folder.OutlookId));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Stores the three settings as integers. Booleans become 0 or 1.
        /// </summary>
        public bool UpdateFolderAutoSyncAndSpecialFlags(Folder folder)
        {
            var result = false;
            var query = string.Format("UPDATE folders SET autosync={0},syncallsubfolders={1},specialflags={2} WHERE outlook_id='{3}'", Convert.ToInt32(folder.IsAutomaticallySynchronized), Convert.ToInt32(folder.SyncAllSubFolders), Convert.ToInt32(folder.SpecialFlags), EscapeSql(folder.OutlookId));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sets autosync on every folder except those typed as default calendar, contacts or tasks.
        /// </summary>
        public bool UpdateFoldersAutoSync(Boolean autosync)
        {
            bool result = false;
            var query = string.Format("UPDATE folders SET autosync={0} WHERE type != '{1}' AND type != '{2}' AND type != '{3}'", Convert.ToInt32(autosync), (int)DefaultFolderType.DefaultCalendar, (int)DefaultFolderType.DefaultContacts, (int)DefaultFolderType.DefaultTasks);
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Counts folders outside those three types whose autosync is 0. A count of zero gives
        /// true, so a table with no such folders also reports true. A failing query is logged and
        /// reads as false.
        /// </summary>
        public bool IsAllFoldersAutoSync()
        {
            bool result = false;
            var query = string.Format("SELECT COUNT(*) FROM folders WHERE autosync={0} AND type != '{1}' AND type != '{2}' AND type != '{3}'", 0 , (int)DefaultFolderType.DefaultCalendar, (int)DefaultFolderType.DefaultContacts, (int)DefaultFolderType.DefaultTasks);
            try
            {
                long count = (long)ExecuteSingleQuery(query);
                result = (count == 0) ? true : false;

            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Stores the sync anchor of the folder: highest modseq, last sync time as ticks, and
        /// uidvalidity.
        /// </summary>
        public bool UpdateFolder(Folder folder)
        {
            var result = false;
            var query = string.Format("UPDATE folders SET highestmodseq={0},lastsynctime={1}, uidvalidity={2} WHERE outlook_id='{3}'", folder.HighestModSeq, folder.LastSyncTime.Ticks,folder.UidValidity, EscapeSql(folder.OutlookId));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns null, not an empty dictionary, when any row has an empty name, a name repeats,
        /// or the query throws. A null result therefore means an unusable table, while an empty
        /// dictionary means there are no rows.
        /// </summary>
        public Dictionary<string, Category> GetCategories()
        {
            var ret = new Dictionary<string, Category>();

            var query = "SELECT * FROM categories";
            try
            {
                foreach (object[] row in ExecuteQuery(query, 100))
                {
                    var category = new Category();
                    category.Name = row[0] as string;
                    category.ServerColor = row[1] as string;
                    category.OutlookColor = row[2] as string;
                    if (string.IsNullOrEmpty(category.Name))
                    {
                        Logger.Instance.WriteLog("ERROR: Category sync: DB folder with empty name!");
                        return null;
                    }

                    if (ret.ContainsKey(category.Name))
                    {
                        Logger.Instance.WriteLog("ERROR: Category sync: DB folder name duplicity detected!");
                        return null;
                    }

                    ret.Add(category.Name, category);
                }
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return null;
            }

            return ret;
        }

        public bool AddCategory(Category category)
        {
            var query = "";
            if (category.ServerColor == null)
            {
                query = string.Format
                (
                    "INSERT INTO categories (name,server_color,outlook_color) VALUES (@categoryName,NULL,'{2}')",
                    category.Name,
                    EscapeSql(category.ServerColor),
                    EscapeSql(category.OutlookColor)
                );
            }
            else
            {
                query = string.Format
                (
                    "INSERT INTO categories (name,server_color,outlook_color) VALUES (@categoryName,'{1}','{2}')",
                    category.Name,
                    EscapeSql(category.ServerColor),
                    EscapeSql(category.OutlookColor)
                );
            }

            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Parameters.Add(new SQLiteParameter("@categoryName", category.Name));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes by name, passed as a parameter. The extra format argument has no placeholder in
        /// the text.
        /// </summary>
        public bool DeleteCategory(Category category)
        {
            var query = string.Format
            (
                "DELETE FROM categories WHERE name=@categoryName",
                category.Name
            );

            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Parameters.Add(new SQLiteParameter("@categoryName", category.Name));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A null ServerColor is written here as an empty string, not as NULL as in AddCategory.
        /// </summary>
        public bool UpdateCategory(Category category)
        {
            var query = string.Format
            (
                "UPDATE categories SET server_color='{0}',outlook_color='{1}' WHERE name=@categoryName",
                EscapeSql(category.ServerColor),
                EscapeSql(category.OutlookColor),
                category.Name
            );

            using (var cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Parameters.Add(new SQLiteParameter("@categoryName", category.Name));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the stored TEMPFOLDERID value. On first use it inserts an empty row and returns
        /// an empty string, which gives UpdateTempFolderId's UPDATE a row to change. A stored NULL
        /// comes back as null through the as-cast.
        /// </summary>
        public string GetTempFolderId()
        {
            string query = "SELECT value FROM settings where setting='TEMPFOLDERID'";
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                return row[0] as string;
            }
            query = "INSERT INTO settings (setting,value) VALUES ('TEMPFOLDERID','')";
            try
            {
                  ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Only updates an existing row. If GetTempFolderId has never created the row, zero rows
        /// change and true is still returned.
        /// </summary>
        public bool UpdateTempFolderId(string folderId)
        {
            var query = string.Format("UPDATE settings SET value='{0}' WHERE setting='TEMPFOLDERID'", EscapeSql(folderId));
            try
            {
                ExecuteNonQueryCommand(query);
                return true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Clears items, folders and itemevents. Settings, categories, the ignore list, read
        /// receipts and the other tables keep their rows. Errors propagate to the caller.
        /// </summary>
        public void DeleteDB()
        {
            ExecuteNonQueryCommand("delete from items");
            ExecuteNonQueryCommand("delete from folders");
            ExecuteNonQueryCommand("delete from itemevents");
        }

        /// <summary>
        /// Looks the entry id up in any folder and returns the first row whose folders entry still
        /// exists. Rows belonging to missing folders are skipped.
        /// </summary>
        public Item GetItemGlobal(string entryID)
        {
            var query = string.Format("select * from items where (entryid='{0}')", EscapeSql(entryID));
            Item ret = null;
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var folderId = (string)row[1];
                var folder = GetFolder(folderId);
                if (folder != null)
                {
                    ret = new Item(folder);
                    SetItemFromRow(ret, row);
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(4) Constructing item: {0} in {1} ({2})", ret.EntryID, folder.OutlookId, folder.Name));
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// True when the folder has an ignore row for this uid with counter above 2, which takes
        /// three AddIgnoredEntry calls. Errors are logged and read as not ignored.
        /// </summary>
        public bool ItemIsIgnored(string folderEntryId, long itemUid)
        {
            bool ret = false;
            var query = string.Format("select * from ignorelist where (folderentryid='{0}') and (uid='{1}') and (counter>2)", EscapeSql(folderEntryId), itemUid);
            try
            {
                var res = ExecuteSingleQuery(query);
                ret = (res != null);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("GetIgnoredHash", ex);
            }
            return ret;
        }

        /// <summary>
        /// Returns the first row for this entry id in the given folder, or null.
        /// </summary>
        public Item GetItem(Folder folder, string entryID)
        {
            var query = string.Format("select * from items where (entryid='{0}') and (folderentryid='{1}')", EscapeSql(entryID), EscapeSql(folder.OutlookId));
            Item ret = null;
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                ret = new Item(folder);
                SetItemFromRow(ret, row);
                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(5) Constructing item: {0} in {1} ({2})", ret.EntryID, folder.OutlookId, folder.Name));
                break;
            }
            return ret;
        }

        /// <summary>
        /// Builds the Item with a null parent folder, so members that read ParentFolder, such as
        /// SetPermissions or UpdateItem(Item), cannot be used on it as it is.
        /// </summary>
        public Item GetItem(string folderEntryId, string entryID)
        {
            var query = string.Format("select * from items where (entryid='{0}') and (folderentryid='{1}')", EscapeSql(entryID), EscapeSql(folderEntryId));
            Item ret = null;
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                ret = new Item(null);
                SetItemFromRow(ret, row);
                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(5) Constructing item: {0} in {1}", ret.EntryID, folderEntryId));
                break;
            }
            return ret;
        }

        /// <summary>
        /// Returns entry ids as there is not yet any folder handling here.
        /// </summary>
        public List<string> GetNotDownloadedItems(bool limitSize, int sizeLimit)
        {
            var ret = new List<string>();
            string query;

            // Without a limit every downloaded=0 row is returned. With a limit, rows whose size is
            // above sizeLimit are left out, so a limit of 1000 keeps size 1000 and drops size
            // 1001.
            if (!limitSize)
            {
                query = string.Format("select entryid from items where downloaded=0");
            }
            else
            {
                query = string.Format("select entryid from items where downloaded=0 and size<={0}", sizeLimit);
            }
            
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                ret.Add(row[0] as string);
            }
            return ret;
        }

        /// <summary>
        /// The results are not ordered by folder, so the single cached Folder is replaced whenever
        /// consecutive rows belong to different folders. Rows whose folder no longer exists are
        /// dropped.
        /// </summary>
        public List<Item> GetItemsGlobal(List<string> entryList)
        {
            var ret = new List<Item>();
            var conditions = ListConditionEntryId(entryList);
            Folder folder = null;
            foreach (var condition in conditions)
            {
                var query = string.Format("select * from items where {0}", condition);
                foreach (object[] row in ExecuteQuery(query, 100))
                {
                    var folderId = (string)row[1];
                    if (folder == null || folder.OutlookId != folderId)
                    {
                        folder = GetFolder(folderId);
                    }
                    if (folder != null)
                    {
                        var item = new Item(folder);
                        SetItemFromRow(item, row);
                        Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(6) Constructing item: {0} in {1} ({2})", item.EntryID, folder.OutlookId, folder.Name));
                        ret.Add(item);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Below 1000 uids, the OR chunks are queried. From 1000 up, the whole folder is read once
        /// and filtered in memory. In the large path a duplicate uid makes Add throw, which is
        /// logged and skipped; in the small path it just repeats a term.
        /// </summary>
        public List<Item> GetItems(Folder folder, List<long> uidList)
        {
            var ret = new List<Item>();
            if (uidList.Count < 1000)
            {
                var conditions = ListConditionUid(uidList);
                foreach (var condition in conditions)
                {
                    ret.AddRange(GetItems(folder, condition));
                }
            }
            else
            {
                var uidHash = new Dictionary<long, bool>();
                foreach (var uid in uidList)
                {
                    try
                    {
                        uidHash.Add(uid, true);
                    }
                    catch (Exception ex)
                    {
                        DoLog(LogLevel.Error, ex.Message);
                    }
                }
                ret.AddRange(GetItems(folder, uidHash));
            }
            return ret;
        }

        /// <summary>
        /// Queries the gwid OR chunks one after another and concatenates the results.
        /// </summary>
        public List<Item> GetItems(Folder folder, List<string> gwidList)
        {
            var ret = new List<Item>();
            var conditions = ListConditionGWId(gwidList);
            foreach (var condition in conditions)
            {
                ret.AddRange(GetItems(folder, condition));
            }
            return ret;
        }

        /// <summary>
        /// Queries the uid interval chunks and concatenates the results. An empty interval list
        /// gives an empty result.
        /// </summary>
        public List<Item> GetItems(Folder folder, List<Tuple<long, long>> intervals)
        {
            var ret = new List<Item>();
            var conditions = ListConditionUidInterval(intervals);
            foreach (var condition in conditions)
            {
                ret.AddRange(GetItems(folder, condition));
            }
            return ret;
        }

        /// <summary>
        /// Reads the whole folder and leaves out rows whose entry id is a key of excludeHash. Only
        /// the keys matter.
        /// </summary>
        public List<Item> GetItems(Folder folder, Dictionary<string, bool> excludeHash)
        {
            var query = string.Format("select * from items where (folderentryid='{0}')", EscapeSql(folder.OutlookId));
            var ret = new List<Item>();
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var entryId = (string)row[4];
                if (!excludeHash.ContainsKey(entryId))
                {
                    var item = new Item(folder);
                    SetItemFromRow(item, row);
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(7) Constructing item: {0} in {1}", item.EntryID, folder.OutlookId));
                    ret.Add(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the whole folder and keeps only rows whose uid is a key of uidincludeHash.
        /// </summary>
        public List<Item> GetItems(Folder folder, Dictionary<long, bool> uidincludeHash)
        {
            var query = string.Format("select * from items where (folderentryid='{0}')", EscapeSql(folder.OutlookId));
            var ret = new List<Item>();
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var uid = (long)row[2];
                if (uidincludeHash.ContainsKey(uid))
                {
                    var item = new Item(folder);
                    SetItemFromRow(item, row);
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(8) Constructing item: {0} in {1} ({2})", item.EntryID, folder.OutlookId, folder.Name));
                    ret.Add(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// Keys the result by entry id. Rows with a null or empty entry id are skipped. For a
        /// repeated entry id the first row wins, and the ArgumentException from Add is logged.
        /// </summary>
        public Dictionary<string, Item> GetItems(Folder folder)
        {
            var query = string.Format("select * from items where (folderentryid='{0}')", EscapeSql(folder.OutlookId));
            var ret = new Dictionary<string, Item>();
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var entryId = (string)row[4];
                if (!String.IsNullOrEmpty(entryId))
                {
                    var item = new Item(folder);
                    SetItemFromRow(item, row);
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(9) Constructing item: {0} in {1} ({2})", item.EntryID, folder.OutlookId, folder.Name));
                    try
                    {
                        ret.Add(entryId, item);
                    }
                    catch (Exception ex)
                    {
                        DoLog(LogLevel.Error, ex.Message);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Raises the counter of an existing row, or inserts a new row with counter 1. Readers
        /// treat a counter above 2 as ignored, so the third call for the same uid is the first that
        /// makes it ignored (1, 2, 3). The counter is read from position 2 of the row.
        /// </summary>
        public void AddIgnoredEntry(Folder folder, long uid)
        {
            try
            {
                var select = string.Format("select * from ignorelist where (folderentryid='{0}' and uid={1})", EscapeSql(folder.OutlookId), uid);
                long counter = 0;
                foreach (object[] row in ExecuteQuery(select, 100))
                {
                    counter = (long)row[2];
                    break;
                }
                string query;
                if (counter > 0)
                {
                    counter++;
                    query = string.Format("update ignorelist set counter={2} where (folderentryid='{0}' and uid={1})", EscapeSql(folder.OutlookId), uid, counter);
                }
                else
                {
                    query = string.Format("insert into ignorelist (folderentryid,uid,counter) values('{0}',{1},{2})", EscapeSql(folder.OutlookId), uid, 1);
                }
                try
                {
                    ExecuteNonQueryCommand(query);
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("AddIgnoredEntry", ex);
            }
        }

        /// <summary>
        /// Under 500 uids, queries the OR chunks and merges the results. From 500 up, scans the
        /// folder's ignored rows and filters them by a uid hash. In both paths the keys are unique
        /// and every value is true.
        /// </summary>
        public Dictionary<long, bool> GetIgnoredHash(Folder folder, List<long> uidList)
        {
            Dictionary<long, bool> ret = null;
            if (uidList.Count < 500)
            {
                ret = new Dictionary<long, bool>();
                var conditions = ListConditionUid(uidList);
                foreach (var condition in conditions)
                {
                    var hash = GetIgnoredHash(folder, condition);
                    foreach (var entry in hash)
                    {
                        if (!ret.ContainsKey(entry.Key))
                        {
                            ret.Add(entry.Key, true);
                        }
                    }
                }
            }
            else
            {
                var uidHash = new Dictionary<long, bool>();
                foreach (var uid in uidList)
                {
                    try
                    {
                        uidHash.Add(uid, true);
                    }
                    catch (Exception ex)
                    {
                        DoLog(LogLevel.Error, ex.Message);
                    }
                }
                ret = GetIgnoredHash(folder, uidHash);
            }
            return ret;
        }

        /// <summary>
        /// Removes all ignore rows of the folder. Errors are logged and not passed on.
        /// </summary>
        public void DeleteIgnoredHash(Folder folder)
        {
            var query = string.Format("delete from ignorelist where (folderentryid='{0}')", EscapeSql(folder.OutlookId));
            try
            {
                ExecuteNonQueryCommand(query);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("DeleteIgnoredHash", ex);
            }
        }

        /// <summary>
        /// Ordering by folderentryid groups the rows, so GetFolder runs once per run of rows from
        /// the same folder; rows A, A, B cause two lookups. Rows whose folder is gone are not
        /// returned. Instead their itemid is appended to the caller's deleteList, which must not be
        /// null.
        /// </summary>
        public List<Item> GetNotLocalCommitedItems(List<long> deleteList)
        {
            var ret = new List<Item>();
            var query = "select * from items where localcommit=0 order by folderentryid";
            Folder folder = null;
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var folderId = (string)row[1];
                if (folder == null || folder.OutlookId != folderId)
                {
                    folder = GetFolder(folderId);
                }
                if (folder == null)
                {
                    deleteList.Add((long)row[0]); // if folder not exists mark item to remove
                }
                else
                {
                    var item = new Item(folder);
                    SetItemFromRow(item, row);
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("(10) Constructing item: {0} in {1} ({2})", item.EntryID, folder.OutlookId, folder.Name));
                    ret.Add(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// Resets the folder's stored highestmodseq to 0.
        /// </summary>
        public bool ClearAnchor(Folder folder)
        {
            var result = false;
            var query = string.Format("update folders set highestmodseq=0 where (outlook_id='{0}')", EscapeSql(folder.OutlookId));
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Deletes events up to and including maxEvnId. Passing the maxEventId reported by
        /// GetFolderEvents removes the events that call read, while events with higher ids stay.
        /// </summary>
        public bool ClearFolderEvents(Folder folder, long maxEvnId)
        {
            var result = false;
            var query = string.Format("delete from itemevents where (folderentryid='{0}') and (eventid<={1})", EscapeSql(folder.OutlookId), maxEvnId);
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Each tuple holds folder id, item id, other id and event type, in that order. All of them
        /// are inserted in one transaction, and the result is ANDed.
        /// </summary>
        public bool AddFolderEvent(List<Tuple<string, string, string, int>> events)
        {
            lock (Locker)
            {
                m_log.WriteLog(LogLevel.Debug, "Add folder event engaged");
                bool result = true;
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var evn in events)
                    {
                        result &= AddFolderEvent(evn.Item1, evn.Item2, evn.Item3, evn.Item4);
                        m_log.WriteLog(LogLevel.Debug, "Add folder event to database");
                    }
                    trans.Commit();
                }
                return result;
            }
        }

        /// <summary>
        /// eventtype stores the integer value of the event kind, which GetFolderEvents and
        /// GetDeletedEvents cast back to EventType.
        /// </summary>
        public bool AddFolderEvent(string folderEntryId, string itemEntryId, string otherEntryId, int evnType)
        {
            var result = false;
            var query = string.Format("insert into itemevents (folderentryid,itementryid,otherentryid,eventtype) values('{0}','{1}','{2}',{3})", EscapeSql(folderEntryId), EscapeSql(itemEntryId), EscapeSql(otherEntryId), evnType);
            try
            {
                ExecuteNonQueryCommand(query);
                result = true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Fills in submittime for rows that lack one by matching each row's gwid against IWId in
        /// results. When a row has no match, item is null, and the resulting exception is logged
        /// for that row without stopping the others.
        /// </summary>
        public void UpdateSubmitTimeItems(List<Item> results, Folder folder)
        {
            var select = string.Format("select itemid, gwid from items where folderentryid='{0}' and submittime is NULL", EscapeSql(folder.OutlookId));
            foreach (object[] row in ExecuteQuery(select, 100))
            {
                // DBNull.ToString gives an empty string, so a row with NULL values is looked up
                // with an empty gwid.
                var itemid = row[0].ToString();
                var gwId = row[1].ToString();
                try
                {
                    var item = results.Find(i => i.IWId == gwId);
                    var query = String.Format("update items set submittime = '{0}' where itemid = {1}", item.InternalDate.Ticks, itemid);
                    ExecuteNonQueryCommand(query);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, String.Format("Unable to update item {0}: {1}", itemid, ex.Message));
                }
            }
        }

        /// <summary>
        /// Replays the folder's events in eventid order into the caller's dictionaries, so a later
        /// event can cancel an earlier one. maxEventId ends as the highest id seen, or 0 when there
        /// are no events. The dictionaries are not cleared first, so entries already present take
        /// part in the rules. Returns true whenever the loop completes.
        /// </summary>
        public bool GetFolderEvents(Folder folder, Dictionary<string, bool> addHash, Dictionary<string, bool> changeHash, Dictionary<string, bool> deleteHash, Dictionary<string, bool> copiedInHash, Dictionary<string, string> movedInHash, Dictionary<string, string> movedOutHash, out long maxEventId)
        {
            maxEventId = 0;
            var query = string.Format("select eventid,itementryid,otherentryid,eventtype from itemevents " +
                                      " where folderentryid='{0}' order by eventid", EscapeSql(folder.OutlookId));
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var eventId = (long)row[0];
                var itemEntryId = row[1] as string;
                var otherEntryId = row[2] as string;
                // eventtype comes back as a boxed long and is narrowed to int before the enum
                // cast, because unboxing the long directly to the enum would throw.
                var evnType = (EventType)(int)((long)row[3]);

                if (eventId > maxEventId)
                {
                    maxEventId = eventId;
                }
                switch (evnType)
                {
                    case EventType.itemDeleted:
                        // a delete wins over any earlier copy or move event of the item
                        addHash.Remove(itemEntryId);
                        changeHash.Remove(itemEntryId);
                        copiedInHash.Remove(itemEntryId);
                        movedInHash.Remove(itemEntryId);
                        movedOutHash.Remove(itemEntryId);
                        if (!deleteHash.ContainsKey(itemEntryId))
                        {
                            deleteHash.Add(itemEntryId, true);
                        }
                        break;

                    // A move out cancels earlier add, change and copy entries and records the
                    // target id from otherentryid. Only the first move out of an entry is kept.
                    case EventType.itemMovedOut:
                        addHash.Remove(itemEntryId);
                        changeHash.Remove(itemEntryId);
                        copiedInHash.Remove(itemEntryId);
                        movedInHash.Remove(itemEntryId);
                        if (!movedOutHash.ContainsKey(itemEntryId))
                        {
                            movedOutHash.Add(itemEntryId, otherEntryId);
                        }
                        break;

                    // A detected change is recorded as an add, unless the item is already added or
                    // copied in.
                    case EventType.itemChangeDetected:
                        if ((!addHash.ContainsKey(itemEntryId)) && (!copiedInHash.ContainsKey(itemEntryId)) &&
                            (!addHash.ContainsKey(itemEntryId)))
                        {
                            addHash.Add(itemEntryId, true);
                        }
                        break;

                    // A plain change is recorded only for an item not already added, copied in,
                    // moved in or changed.
                    case EventType.itemChanged:
                        if ((!addHash.ContainsKey(itemEntryId)) && (!copiedInHash.ContainsKey(itemEntryId)) &&
                            (!movedInHash.ContainsKey(itemEntryId)) && (!changeHash.ContainsKey(itemEntryId)))
                        {
                            changeHash.Add(itemEntryId, true);
                        }
                        break;

                    case EventType.itemAdded:
                        if (!addHash.ContainsKey(itemEntryId))
                        {
                            addHash.Add(itemEntryId, true);
                        }
                        break;

                    // A copy-in is skipped for items that are already added or copied in.
                    case EventType.itemCopiedIn:
                        if ((!addHash.ContainsKey(itemEntryId)) && (!copiedInHash.ContainsKey(itemEntryId)))
                        {
                            copiedInHash.Add(itemEntryId, true);
                        }
                        break;
                }
            }

            Logger.Instance.WriteLog("query processing finished");

            return true;
        }

        /// <summary>
        /// Decides which entry ids are gone, across all folders. A delete always counts, while a
        /// move out counts only if no later change-detected event for the same id cancels it.
        /// Example: moved-out A then change-detected A leaves A out, and moved-out B alone puts B
        /// in. Ids already in reallyDeleted make Add throw, which is logged; the existing entry is
        /// kept.
        /// </summary>
        public bool GetDeletedEvents(Dictionary<string, bool> reallyDeleted)
        {
            var query = string.Format("select eventid,itementryid,eventtype from itemevents where ((eventtype={0})Or" +
                                      "(eventtype={1}) or(eventtype={2}))  order by eventid", (int)EventType.itemChangeDetected, (int)EventType.itemDeleted, (int)EventType.itemMovedOut);
            var movedOutHash = new Dictionary<string, bool>();

            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var eventId = (long)row[0];
                var itemEntryId = row[1] as string;
                var evnType = (EventType)(int)((long)row[2]);

                switch (evnType)
                {
                    case EventType.itemMovedOut:
                        try
                        {
                            movedOutHash.Add(itemEntryId, true);
                        }
                        catch (Exception ex)
                        {
                            DoLog(LogLevel.Error, ex.Message);
                        }
                        break;

                    case EventType.itemChangeDetected:
                        if (movedOutHash.ContainsKey(itemEntryId))
                        {
                            movedOutHash.Remove(itemEntryId);
                        }
                        break;

                    case EventType.itemDeleted:
                        // Removing the id here keeps the final loop from trying to add a deleted
                        // id a second time.
                        movedOutHash.Remove(itemEntryId);
                        try
                        {
                            reallyDeleted.Add(itemEntryId, true);
                        }
                        catch (Exception ex)
                        {
                            DoLog(LogLevel.Error, ex.Message);
                        }
                        break;
                }
            }

            foreach (var entry in movedOutHash)
            {
                try
                {
                    reallyDeleted.Add(entry.Key, true);
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.Error, ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// SQLite returns the count as a boxed long, so it is unboxed first and then narrowed to
        /// int.
        /// </summary>
        public int GetItemsCount(Folder folder)
        {
            var query = string.Format("select count(itemid)  from items where (folderentryid='{0}')", EscapeSql(folder.OutlookId));
            return (int)(long)ExecuteSingleQuery(query);
        }

        /// <summary>
        /// Returns 0 if the query yields no row. Convert.ToInt32 handles the boxed long count.
        /// </summary>
        public int GetFolderCount()
        {
            var ret = 0;
            var query = "select count(outlook_id) from folders";
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                ret = Convert.ToInt32(row[0]);
                break;
            }
            return ret;
        }

        /// <summary>
        /// Returns 0 if the query yields no row. Convert.ToInt32 handles the boxed long count.
        /// </summary>
        public int GetSettingsCount()
        {
            var ret = 0;
            var query = "select count(setting) from settings";
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                ret = Convert.ToInt32(row[0]);
                break;
            }
            return ret;
        }

        /// <summary>
        /// Walks up through RawOutlookParentId and returns the highest ancestor still present in
        /// the folders table. A folder with no parent id, or with parent "0", is its own base. Any
        /// exception, including one from GetFolder, yields null.
        /// </summary>
        public Folder GetParentBaseFolder(Folder folder)
        {
            Folder ret = null;
            try
            {
                Dictionary<string, bool> dict = new Dictionary<string, bool>();
                if (!string.IsNullOrEmpty(folder.RawOutlookParentId) && folder.RawOutlookParentId != "0")
                {
                    if (dict.ContainsKey(folder.RawOutlookParentId))
                    {
                        return folder;
                    }
                    else
                    {
                        dict.Add(folder.RawOutlookParentId, true);
                    }
                    var parent = GetFolder(folder.RawOutlookParentId);
                    if (parent == null)
                    {
                        return folder;
                    }
                    return GetParentBaseFolder(parent);
                }
                else
                {
                    return folder;
                }
            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Returns the first row that converts cleanly. A row that SetFolderFromRow rejects is
        /// skipped, and the next one is tried.
        /// </summary>
        public Folder GetFolder(string entryID)
        {
            Folder ret = null;
            var query = string.Format("select * from folders where (outlook_id='{0}')", EscapeSql(entryID));
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var subFolder = new Folder();
                if (SetFolderFromRow(row, subFolder))
                {
                    ret = subFolder;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds a tree under a new root Folder. Folders with no parent id, or parent "0", hang
        /// from the root; the others hang from the folder whose OutlookId equals their parent id. A
        /// folder whose parent is not in the table is left out of the tree. Returns null when
        /// GetFolders does.
        /// </summary>
        public Folder GetFoldersTree()
        {
            Folder folder = null;
            var foldersHash = new Dictionary<string, Folder>();
            var folders = GetFolders();
            if (folders != null)
            {
                folder = new Folder();
                foreach (var f in folders)
                {
                    // With duplicate OutlookIds, the first folder becomes the parent target for
                    // children.
                    if (!foldersHash.ContainsKey(f.OutlookId))
                    {
                        foldersHash.Add(f.OutlookId, f);
                    }
                }
                foreach (var f in folders)
                {
                    if (!string.IsNullOrEmpty(f.RawOutlookParentId) && f.RawOutlookParentId != "0")
                    {
                        Folder parent;
                        if (foldersHash.TryGetValue(f.RawOutlookParentId, out parent))
                        {
                            parent.AddSubfolder(f);
                            f.Parent = parent;
                        }
                    }
                    else
                    {
                        f.Parent = folder;
                        folder.AddSubfolder(f);
                    }
                }
            }
            return folder;
        }

        /// <summary>
        /// One unreadable row makes the whole result null, not a shorter list.
        /// </summary>
        public List<Folder> GetFolders()
        {
            List<Folder> ret = new List<Folder>();
            var query = "select * from folders";
            foreach (object[] row in ExecuteQuery(query, 100))
            {
                var subFolder = new Folder();
                if (SetFolderFromRow(row, subFolder))
                {
                    ret.Add(subFolder);
                }
                else
                {
                    ret = null;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads a select * folders row by position, in the order of the folders definition: 0
        /// folder_id through 21 gal_folder, then 24 noselect_folder. Positions 22 and 23,
        /// is_administered and resync_requested, are read separately by the calendar resync
        /// methods. On any exception it logs and returns false, leaving subFolder partly filled.
        /// </summary>
        public bool SetFolderFromRow(object[] result, Folder subFolder)
        {
            bool ret = false;
            try
            {
                subFolder.FolderId = result[0] as string;
                subFolder.RawFolderParentId = result[1] as string;
                subFolder.OutlookId = result[2] as string;
                subFolder.RawOutlookParentId = result[3] as string;
                subFolder.DisplayPath = result[4] as string;
                subFolder.DisplayName = result[5] as string;
                subFolder.Owner = result[6] as string;
                subFolder.DefaultFolderType = (DefaultFolderType)result[7];
                subFolder.IsDefault = Convert.ToBoolean(result[8]);
                subFolder.ShareType = (ShareType)(int)((long)result[9]);
                subFolder.FolderSessionRights = (SessionRights)(int)((long)result[10]);
                subFolder.UidValidity = (long)result[11];
                subFolder.HighestModSeq = (long)result[12];
                subFolder.LastSyncTime = new DateTime((long)result[13]);
                // A NULL, or any value that is not a boxed int, reads as false for these two flags
                // and as 0 for specialflags.
                subFolder.IsAutomaticallySynchronized = (result[14] as int?).HasValue ? Convert.ToBoolean((int?)result[14]) : false;
                subFolder.SyncAllSubFolders = (result[15] as int?).HasValue ? Convert.ToBoolean((int?)result[15]) : false;
                subFolder.SpecialFlags = (result[16] as int?).HasValue ? (int)(result[16] as int?) : 0;
                // An empty Outlook path or name falls back to the server-side value, while a NULL
                // stays null.
                subFolder.OutlookDisplayPath = ((result[17] as string) == String.Empty) ? subFolder.DisplayPath : (result[17] as string);
                subFolder.OutlookDisplayName = ((result[18] as string) == String.Empty) ? subFolder.DisplayName : (result[18] as string);
                subFolder.ABStatus = Convert.ToBoolean(result[19]);
                subFolder.IsLinkFolder = Convert.ToBoolean(result[20]);
                subFolder.IsGal = Convert.ToBoolean(result[21]);
                subFolder.IsNoSelect = Convert.ToBoolean(result[24]);
                ret = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog("Exception in setfolderfromrow " + subFolder.FolderId + " " + ex.Message + " " + ex.StackTrace);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The text fields are stored as Base64 of their UTF-16 bytes, so they never contain
        /// quotes; "A" is stored as QQA=. A null field makes GetBytes throw, and the error is
        /// logged with nothing inserted.
        /// </summary>
        public void AddReadReceipt(ReadReceipt readReceipt)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("INSERT INTO readreceipts (sender, recipient, emailsubject, subject, text, entryid) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')",
                        Convert.ToBase64String(Encoding.Unicode.GetBytes(readReceipt.Sender)),
                        Convert.ToBase64String(Encoding.Unicode.GetBytes(readReceipt.Recipient)),
                        Convert.ToBase64String(Encoding.Unicode.GetBytes(readReceipt.EmailSubject)),
                        Convert.ToBase64String(Encoding.Unicode.GetBytes(readReceipt.Subject)),
                        Convert.ToBase64String(Encoding.Unicode.GetBytes(readReceipt.Text)),
                        EscapeSql(readReceipt.EntryId)));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to add a read receipt {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Reverses the Base64 and UTF-16 encoding for the first five columns and reads the entry
        /// id at position 5 as is. A row that fails to decode stops the scan, and the receipts read
        /// so far are returned.
        /// </summary>
        public List<ReadReceipt> PendingReadReceipts()
        {
            var ret = new List<ReadReceipt>();

            lock (m_locker)
            {
                try
                {
                    var results = ExecuteQuery("select * from readreceipts", 100);

                    foreach (object[] result in results)
                    {
                        var readReceipt = new ReadReceipt(Encoding.Unicode.GetString(Convert.FromBase64String((string)result[0])),
                                                          Encoding.Unicode.GetString(Convert.FromBase64String((string)result[1])),
                                                          Encoding.Unicode.GetString(Convert.FromBase64String((string)result[2])),
                                                          Encoding.Unicode.GetString(Convert.FromBase64String((string)result[3])),
                                                          Encoding.Unicode.GetString(Convert.FromBase64String((string)result[4])),
                                                          (string)result[5]);
                        ret.Add(readReceipt);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get pending read receipts {0}", ex.Message));
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes every queued receipt with that entry id.
        /// </summary>
        public void RemoveReadReceipt(ReadReceipt readReceipt)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("DELETE FROM readreceipts WHERE entryid='{0}'", EscapeSql(readReceipt.EntryId)));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to remove read receipt from queue {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// True only when the item's readreceipt is 1. With no row the result is null, and unboxing
        /// it throws; that exception is logged and the method returns false.
        /// </summary>
        public bool ReadReceiptSolved(string itemEntryId)
        {
            lock (m_locker)
            {
                var ret = false;
                string query = string.Format("select readreceipt from items where (entryid='{0}')", EscapeSql(itemEntryId));
                try
                {
                    var res = ExecuteSingleQuery(query);
                    ret = ((long)res == 1);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get status of a read receipt {0}", ex.Message));
                }
                return ret;
            }
        }

        /// <summary>
        /// Reads the unread flag that AddItem derived from IsSeen. A missing row is logged and read
        /// as false.
        /// </summary>
        public bool ItemInitiallyUnread(string itemEntryId)
        {
            lock (m_locker)
            {
                var ret = false;
                string query = string.Format("select unread from items where (entryid='{0}')", EscapeSql(itemEntryId));
                try
                {
                    var res = ExecuteSingleQuery(query);
                    ret = ((long)res == 1);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get status of a item seen/unseen {0}", ex.Message));
                }
                return ret;
            }
        }

        /// <summary>
        /// Clears unread only while the read receipt is not marked solved. The nested
        /// ReadReceiptSolved call takes the same reentrant lock again.
        /// </summary>
        public void ItemUnreadStatusSolve(string itemEntryId)
        {
            lock (m_locker)
            {
                if (!ReadReceiptSolved(itemEntryId))
                {
                    try
                    {
                        ExecuteNonQueryCommand(string.Format("UPDATE items SET unread=0 WHERE entryid='{0}'", EscapeSql(itemEntryId)));
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to solve read receipt {0}", ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Sets readreceipt to 1. The check skips the write when the flag is already set.
        /// </summary>
        public void ReadReceiptSolve(string itemEntryId)
        {
            lock (m_locker)
            {
                if (!ReadReceiptSolved(itemEntryId))
                {
                    try
                    {
                        ExecuteNonQueryCommand(string.Format("UPDATE items SET readreceipt=1 WHERE entryid='{0}'", EscapeSql(itemEntryId)));
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to solve read receipt {0}", ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by folder_id (the server id), unlike the folder updates that use outlook_id. A
        /// missing row or a NULL value is logged and read as false.
        /// </summary>
        public bool CalendarResyncIsRequested(string folderId)
        {
            lock (m_locker)
            {
                var ret = false;
                try
                {
                    var res = ExecuteSingleQuery(string.Format("SELECT resync_requested FROM folders WHERE folder_id='{0}'", EscapeSql(folderId)));
                    ret = ((long)res == 1);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get status of calendar resync", ex.Message));
                }
                return ret;
            }
        }

        /// <summary>
        /// Stores 1 or 0 in resync_requested for the folder.
        /// </summary>
        public void CalendarResyncSetResyncRequested(string folderId, bool resyncRequested)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("UPDATE folders SET resync_requested={1} WHERE folder_id='{0}'",
                                                         EscapeSql(folderId), resyncRequested?"1":"0"));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to set isAdministered in calendar resync {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Same read pattern as CalendarResyncIsRequested, but for is_administered.
        /// </summary>
        public bool CalendarResyncIsAdministered(string folderId)
        {
            lock (m_locker)
            {
                var ret = false;
                try
                {
                    var res = ExecuteSingleQuery(string.Format("SELECT is_administered FROM folders WHERE folder_id='{0}'", EscapeSql(folderId)));
                    ret = ((long)res == 1);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get status of calendar resync", ex.Message));
                }
                return ret;
            }
        }

        /// <summary>
        /// Stores 1 or 0 in is_administered for the folder.
        /// </summary>
        public void CalendarResyncSetAdministered(string folderId, bool isAdministered)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("UPDATE folders SET is_administered={1} WHERE folder_id='{0}'",
                                                         EscapeSql(folderId), isAdministered?"1":"0"));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to set isAdministered in calendar resync {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Creates the folder's planning row with planned 0, lastdate '0' and lasterror 0 if none
        /// exists yet. The INSERT goes through ExecuteSingleQuery, which runs it and finds no rows
        /// to return.
        /// </summary>
        public void EstablishSlowSyncPlan(string folderId)
        {
            lock (m_locker)
            {
                try
                {
                    var result = ExecuteSingleQuery(string.Format("SELECT planned FROM slowsyncplanning WHERE folderid='{0}'", EscapeSql(folderId)));
                    if (result == null)
                    {
                        ExecuteSingleQuery(string.Format("INSERT INTO slowsyncplanning (planned,lastdate,lasterror,folderid) VALUES ('0', '0','0','{0}')", EscapeSql(folderId)));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get status of slow sync planning", ex.Message));
                }
            }
        }

        /// <summary>
        /// True only when planned is 1. A missing row is logged and read as false.
        /// </summary>
        public bool SlowSyncIsPlanned(string folderId)
        {
            lock (m_locker)
            {
                var ret = false;
                try
                {
                    var res = ExecuteSingleQuery(string.Format("SELECT planned FROM slowsyncplanning WHERE folderid='{0}'", EscapeSql(folderId)));
                    ret = ((long)res == 1);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get status of slow sync planning", ex.Message));
                }
                return ret;
            }
        }

        /// <summary>
        /// Has an effect only after EstablishSlowSyncPlan has created the row. Updating a missing
        /// row changes nothing.
        /// </summary>
        public void SlowSyncSchedule(string folderId)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("UPDATE slowsyncplanning SET planned=1 WHERE folderid='{0}'", EscapeSql(folderId)));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to schedule slow sync {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Resets planned to 0 for the folder's row.
        /// </summary>
        public void DismissSlowSync(string folderId)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("UPDATE slowsyncplanning SET planned=0 WHERE folderid='{0}'", EscapeSql(folderId)));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to dismiss slow sync {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// lastdate is an nvarchar column, so the stored ticks come back as text and are parsed.
        /// The initial '0' gives new DateTime(0), the same value as DateTime.MinValue. A missing
        /// row or unparsable text also yields MinValue.
        /// </summary>
        public DateTime SlowSyncLastDate(string folderId)
        {
            lock (m_locker)
            {
                var ret = DateTime.MinValue;
                try
                {
                    var res = ExecuteSingleQuery(string.Format("SELECT lastdate FROM slowsyncplanning WHERE folderid='{0}'", EscapeSql(folderId)));
                    ret = new DateTime(long.Parse((string)res));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get last date of slow sync", ex.Message));
                }
                return ret;
            }
        }

        /// <summary>
        /// Stores the current local time as ticks. SQLite keeps the number as text because of the
        /// column's text affinity, which is the form SlowSyncLastDate parses.
        /// </summary>
        public void SlowSyncDateSet(string folderId, DateTime dateTime)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("UPDATE slowsyncplanning SET lastdate={0} WHERE folderid='{1}'", DateTime.Now.Ticks.ToString(), EscapeSql(folderId)));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to set last date of slow sync {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Reads lasterror from whichever planning row comes first, not from a particular folder.
        /// With no rows, the failed unboxing is logged and the result is 0.
        /// </summary>
        public int SlowSyncLastError()
        {
            lock (m_locker)
            {
                var ret = 0;
                string query = string.Format("SELECT lasterror FROM slowsyncplanning");
                try
                {
                    var res = ExecuteSingleQuery(query);
                    ret = (int)(long)res;
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to get last error of slow sync", ex.Message));
                }
                return ret;
            }
        }

        /// <summary>
        /// Writes the error code into every planning row.
        /// </summary>
        public void SlowSyncLastErrorSet(int error)
        {
            lock (m_locker)
            {
                try
                {
                    ExecuteNonQueryCommand(string.Format("UPDATE slowsyncplanning SET lasterror={0}", error));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to set last error of slow sync {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Public static variant with its own limit, building (EntryID='...') terms for filters on
        /// an EntryID column.
        /// </summary>
        public static List<string> ListConditionOLEntryId(List<string> list, int max)
        {
            var elements = new List<string>();
            foreach (var entryId in list)
            {
                elements.Add(string.Format(" (EntryID='{0}') ", entryId));
            }
            return ListConditionOr(elements, max);
        }

        /// <summary>
        /// Upserts every provision inside one transaction and commits once.
        /// </summary>
        public void AddProvisionedSettings(List<Provision> provisions)
        {
            lock (Locker)
            {
                using (var trans = m_connection.BeginTransaction())
                {
                    foreach (var provision in provisions)
                    {
                        AddProvisionedSetting(provision);
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Reads four columns per row. A row with any empty field is added as a null entry rather
        /// than skipped.
        /// </summary>
        public List<Provision> LoadProvisions()
        {
            List<Provision> ret = new List<Provision>();
            lock (Locker)
            {
                foreach (object[] row in ExecuteQuery("select * from provisions", 4))
                {
                    ret.Add(SetProvisionFromRow(row));
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes all provisions rows.
        /// </summary>
        public void ClearProvisions()
        {
            lock (Locker)
            {
                ExecuteNonQueryCommand("delete from provisions");
            }
        }

        /// <summary>
        /// Returns null when no row matches, because the all-null line from ExecuteSingleLineQuery
        /// has no name.
        /// </summary>
        public Provision GetProvisionedSetting(string name)
        {
            Provision ret = null;
            lock (Locker)
            {
                var query = string.Format("select * from provisions where (name='{0}')", EscapeSql(name));
                var row = ExecuteSingleLineQuery(query);
                ret = SetProvisionFromRow(row);
            }
            return ret;
        }

        /// <summary>
        /// Upserts by name. Value, timestamp and mode are URL-encoded and passed as parameters, and
        /// SetProvisionFromRow URL-decodes them, and the name, when reading back. Write errors are
        /// only logged.
        /// </summary>
        public void AddProvisionedSetting(Provision provision)
        {
            lock (Locker)
            {
                var query = "";
                if (ExecuteSingleQuery(string.Format("SELECT * FROM provisions WHERE name='{0}'", EscapeSql(provision.Name))) != null)
                {
                    query = string.Format("UPDATE provisions SET timestamp=@timestamp,mode=@mode,value=@value WHERE name='{0}'", EscapeSql(provision.Name));
                }
                else
                {
                    query = string.Format("INSERT INTO provisions (name, value, timestamp, mode) VALUES ('{0}', @value, @timestamp, @mode)", EscapeSql(provision.Name));
                }

                using (var cmd = m_connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.Parameters.Add(new SQLiteParameter("@value", Conversions.URLEncode(provision.Value)));
                    cmd.Parameters.Add(new SQLiteParameter("@timestamp", Conversions.URLEncode(provision.Timestamp)));
                    cmd.Parameters.Add(new SQLiteParameter("@mode", Conversions.URLEncode(provision.Mode)));
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        DoLog(LogLevel.Error, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Name, value, timestamp and mode must all be non-empty strings; otherwise the result is
        /// null.
        /// </summary>
        private Provision SetProvisionFromRow(object[] row)
        {
            Provision ret = null;
            if (row != null && row.Length >= 3)
            {
                var sName = row[0] as string;
                var sValue = row[1] as string;
                var sTimestamp = row[2] as string;
                var sMode = row[3] as string;
                if (!string.IsNullOrEmpty(sName) && !string.IsNullOrEmpty(sValue) && !string.IsNullOrEmpty(sTimestamp) && !string.IsNullOrEmpty(sMode))
                {
                    ret = new Provision(Conversions.URLDecode(sName), Conversions.URLDecode(sValue), Conversions.URLDecode(sTimestamp),Conversions.URLDecode(sMode));
                }
            }
            return ret;
        }

        #region Table definitions

        /// <summary>
        /// Describes every table the file should have, but runs nothing: CheckTables and the
        /// conversion code later call Check on these descriptions. The column order of items and
        /// folders here matches the positions that SetItemFromRow and SetFolderFromRow read from
        /// select * rows.
        /// </summary>
        void InitializeTables()
        {
            // items table
            m_itemsTable = new DbTable(this, "items");
            m_itemsTable.AddColumn(new DbColumn("itemid",
                "integer", false, true, true));
            m_itemsTable.AddColumn(new DbColumn("folderentryid",
                "nvarchar", true, false, false));
            m_itemsTable.AddColumn(new DbColumn("uid",
                "integer", true, false, false));
            m_itemsTable.AddColumn(new DbColumn("gwid",
                "nvarchar", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("entryid",
                "nvarchar", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("modseq",
                "integer", true, false, false));
            m_itemsTable.AddColumn(new DbColumn("lastmodificationtime",
                "integer", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("size",
                "integer", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("downloaded",
                "integer", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("flags",
                "integer", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("instancekey",
                "nvarchar", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("contenthash",
                "nvarchar", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("localcommit",
                "integer", true, false, false, "0"));
            m_itemsTable.AddColumn(new DbColumn("remotecommit",
                "integer", true, false, false, "0"));
            m_itemsTable.AddColumn(new DbColumn("specialattributes",
                "nvarchar", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("contentsize",
                "integer", true, false, false, "0"));
            m_itemsTable.AddColumn(new DbColumn("readreceipt",
                "integer", false, false, false, "0"));
            m_itemsTable.AddColumn(new DbColumn("unread",
                "integer", false, false, false, "0"));
            m_itemsTable.AddColumn(new DbColumn("permissions",
                "integer", false, false, false, "0"));
            m_itemsTable.AddColumn(new DbColumn("tags_hash",
                "nvarchar", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("user_is_creator",
                "integer", false, false, false));
            m_itemsTable.AddColumn(new DbColumn("submittime",
                "integer", false, false, false));

            // These indexes back the lookups used above: by entry id alone, by folder with entry
            // id or uid, by uid, by gwid and by localcommit.
            m_itemsTable.AddIndex("entryid");
            m_itemsTable.AddIndex("folderentryid,entryid");
            m_itemsTable.AddIndex("folderentryid,uid");
            m_itemsTable.AddIndex("uid");
            m_itemsTable.AddIndex("gwid");
            m_itemsTable.AddIndex("localcommit");

            // folders table
            m_foldersTable = new DbTable(this, "folders");
            m_foldersTable.AddColumn(new DbColumn("folder_id", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("parent_id", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("outlook_id", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("outlook_parent_id", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("full_path", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("name", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("owner", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("type", "int", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("is_default", "int", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("share", "integer", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("rights", "integer", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("uidvalidity", "integer", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("highestmodseq", "integer", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("lastsynctime", "integer", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("autosync", "int", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("syncallsubfolders", "int", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("specialflags", "int", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("outlook_full_path", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("outlook_name", "nvarchar", false, false, false));
            m_foldersTable.AddColumn(new DbColumn("ab_status", "int", true, false, false,"0"));
            m_foldersTable.AddColumn(new DbColumn("link_folder", "int", true, false, false,"0"));
            m_foldersTable.AddColumn(new DbColumn("gal_folder", "int", true, false, false,"0"));
            m_foldersTable.AddColumn(new DbColumn("is_administered", "integer", false, false, false, "0"));
            m_foldersTable.AddColumn(new DbColumn("resync_requested", "integer", false, false, false, "0"));
            m_foldersTable.AddColumn(new DbColumn("noselect_folder", "int", true, false, false, "0"));

            // categories table
            m_categoriesTable = new DbTable(this, "categories");
            m_categoriesTable.AddColumn(new DbColumn("name", "nvarchar", false, false, false));
            m_categoriesTable.AddColumn(new DbColumn("server_color", "nvarchar", false, false, false));
            m_categoriesTable.AddColumn(new DbColumn("outlook_color", "nvarchar", false, false, false));

            // settings table
            m_settingsTable = new DbTable(this, "settings");
            m_settingsTable.AddColumn(new DbColumn("setting", "nvarchar", false, false, false));
            m_settingsTable.AddColumn(new DbColumn("value", "nvarchar", false, false, false));

            // item events table
            m_itemeventsTable = new DbTable(this, "itemevents");
            m_itemeventsTable.AddColumn(new DbColumn("eventid",
                "INTEGER", false, true, true));
            m_itemeventsTable.AddColumn(new DbColumn("folderentryid",
                "nvarchar", false, false, false));
            m_itemeventsTable.AddColumn(new DbColumn("itementryid",
                "nvarchar", false, false, false));
            m_itemeventsTable.AddColumn(new DbColumn("otherentryid",
                "nvarchar", false, false, false));
            m_itemeventsTable.AddColumn(new DbColumn("eventtype",
                "integer", true, false, false, "0"));
            m_itemeventsTable.AddIndex("folderentryid");
            m_itemeventsTable.AddIndex("itementryid");
            m_itemeventsTable.AddIndex("eventid");

            // set of items that caused hash conflicts
            m_ignorelistTable = new DbTable(this, "ignorelist");
            m_ignorelistTable.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
            m_ignorelistTable.AddColumn(new DbColumn("uid", "integer", true, false, false));
            m_ignorelistTable.AddColumn(new DbColumn("counter", "integer", true, false, false));

            // read receipts
            m_readReceipts = new DbTable(this, "readreceipts");
            m_readReceipts.AddColumn(new DbColumn("sender", "nvarchar", true, false, false));
            m_readReceipts.AddColumn(new DbColumn("recipient", "nvarchar", true, false, false));
            m_readReceipts.AddColumn(new DbColumn("emailsubject", "nvarchar", true, false, false));
            m_readReceipts.AddColumn(new DbColumn("subject", "nvarchar", true, false, false));
            m_readReceipts.AddColumn(new DbColumn("text", "nvarchar", true, false, false));
            m_readReceipts.AddColumn(new DbColumn("entryid", "nvarchar", true, false, false));            
            
            // This index belongs to m_ignorelistTable, even though it is added after the
            // readreceipts columns.
            m_ignorelistTable.AddIndex("folderentryid,uid");

            // version journal
            m_versionTable = new DbTable(this, "versionjournal");
            m_versionTable.AddColumn(new DbColumn("key", "nvarchar", false, false, false));
            m_versionTable.AddColumn(new DbColumn("value", "nvarchar", false, false, false));

            // slow sync planning
            m_slowSyncPlanning = new DbTable(this, "slowsyncplanning");
            m_slowSyncPlanning.AddColumn(new DbColumn("planned", "integer", false, false, false, "0"));
            m_slowSyncPlanning.AddColumn(new DbColumn("lastdate", "nvarchar", false, false, false));
            m_slowSyncPlanning.AddColumn(new DbColumn("lasterror", "integer", false, false, false, "0"));
            m_slowSyncPlanning.AddColumn(new DbColumn("folderid", "nvarchar", false, false, false));

            // updates
            m_updates = new DbTable(this, "updates");
            m_updates.AddColumn(new DbColumn("version", "nvarchar", false, false, false));
            m_updates.AddColumn(new DbColumn("url", "nvarchar", false, false, false));
            m_updates.AddColumn(new DbColumn("path", "nvarchar", false, false, false));
            m_updates.AddColumn(new DbColumn("state", "integer", false, false, false,"0"));

            // Provisions
            m_provisions = new DbTable(this, "provisions");
            m_provisions.AddColumn(new DbColumn("name", "nvarchar", false, false, false));
            m_provisions.AddColumn(new DbColumn("value", "nvarchar", false, false, false));
            m_provisions.AddColumn(new DbColumn("timestamp", "nvarchar", false, false, false));
            m_provisions.AddColumn(new DbColumn("mode", "nvarchar", false, false, false));
        }

        #endregion

        #region Member variables

        /// <summary>
        /// The single connection shared by every method. Initialize creates it and Open opens it.
        /// </summary>
        protected SQLiteConnection m_connection;
        protected string m_path;
        protected string m_fullPath;
        protected string m_fileName;
        protected DbTable m_itemsTable;
        protected DbTable m_foldersTable;
        protected DbTable m_categoriesTable;
        protected DbTable m_settingsTable;
        protected DbTable m_itemeventsTable;
        protected DbTable m_ignorelistTable;
        protected DbTable m_readReceipts;
        protected DbTable m_slowSyncPlanning;
        protected DbTable m_versionTable;
        protected DbTable m_updates;
        protected DbTable m_provisions;

        /// <summary>
        /// Monitor that guards use of the connection. The read-receipt, resync and slow-sync
        /// methods take it directly and the rest take it through Locker, so both paths serialize on
        /// the same object.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Exposes the monitor to derived classes so their statements can join the same
        /// serialization.
        /// </summary>
        protected object Locker
        {
            get { return m_locker; }
        }

        #endregion

        #region Tables check

        /// <summary>
        /// Checks the table descriptions in a fixed order and stops at the first one that returns
        /// false. The tables after it are then not checked.
        /// </summary>
        private bool CheckTables()
        {
            var result = m_foldersTable.Check();
            if (result)
            {
                result = m_itemsTable.Check();
            }
            if (result)
            {
                result = m_categoriesTable.Check();
            }
            if (result)
            {
                result = m_settingsTable.Check();
            }
            if (result)
            {
                result = m_itemeventsTable.Check();
            }
            if (result)
            {
                result = m_ignorelistTable.Check();
            }
            if (result)
            {
                result = m_readReceipts.Check();
            }
            if (result)
            {
                result = m_versionTable.Check();
            }
            if (result)
            {
                result = m_slowSyncPlanning.Check();
            }
            if (result)
            {
                result = m_updates.Check();
            }
            if (result)
            {
                result = m_provisions.Check();
            }
            return result;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Reads the stored version and walks the goto case chain from there up to "4", all inside
        /// one BEGIN TRANSACTION. It commits on success and rolls back otherwise, and the version
        /// bumps are rolled back too. Example: a stored "1" runs the steps to 2, 3 and 4, saving
        /// each number, and then runs CheckTables. A missing versionjournal counts as "0", and a
        /// null or unknown version makes the result false.
        /// </summary>
        public bool ConvertOrUpdateDatabase()
        {
            var result = true;
            string version = null;
            DoLog(LogLevel.Info, "Checking database update and conversion");

            // Determining version
            {
                if (!TableExists("versionjournal"))
                {
                    DoLog(LogLevel.Info, "No versionjournal table found, defaulting version to 0");
                    version = 0.ToString();
                }
                else // The versionjournal table exist, so version is read from it
                {
                    DoLog(LogLevel.Info, string.Format("Attempting to read database version"));
                    version = GetVersionJournalDbVersion();
                    DoLog(LogLevel.Info, string.Format("Database version: {0}", version));
                }
            }

            try
            {
                DoLog(LogLevel.Info, string.Format("Beginning database transaction"));
                // BEGIN is issued as plain SQL on the shared connection, so the checks, renames
                // and copies that follow all belong to this one transaction.
                BeginTransaction();
                    switch (version)
                    {
                        case "0": // initial version without version journal
                            // Creates version journal!
                            DoLog(LogLevel.Info, string.Format("Version 0: converting 0 to 1"));

                            // CreateVersionJournalTable also replaces m_versionTable with a fresh
                            // description.
                            result &= CreateVersionJournalTable();

                            // Tables are created according to version 0, they are missing
                            // not null requirement
                            // and item size is read as 32 bit integer.
                            DoLog(LogLevel.Info, string.Format("Upgrading ancient tables"));
                            result &= UpgradeTablesToVersion0();
                            if (result)
                            {
                                DoLog(LogLevel.Info, string.Format("Table versionjournal created"));
                                result &= ConversionIntegerFix();
                            }
                            else
                            {
                                DoLog(LogLevel.Info, string.Format("Unable to create table versionjournal"));
                            }

                            if (result)
                            {
                                DoLog(LogLevel.Info, string.Format("Continue in conversion chain, jumping to 1 branch"));
                            }
                            else
                            {
                                DoLog(LogLevel.Info, string.Format("Conversion failed"));
                                break;
                            }
                            
                            // goto case moves straight into the next upgrade step, so one call can
                            // climb several versions.
                            goto case "1";
                        case "1": // version where item size was set to 32 bit integer
                            DoLog(LogLevel.Info, string.Format("Version 1: converting 1 to 2"));
                            result &= UpgradeTablesToVersion1();
                            if (result)
                            {
                                DoLog(LogLevel.Info, string.Format("Continue in conversion chain, jumping to 2 branch"));
                                // The saved number survives only if the commit below happens.
                                SaveVersionJournalDbVersion("2");
                            }
                            else
                            {
                                DoLog(LogLevel.Info, string.Format("Conversion failed"));
                                break;
                            }
                            
                            goto case "2";
                        case "2": // version with 64 bit size field
                            DoLog(LogLevel.Info, string.Format("Version 2: converting 2 to 3"));
                            result &= UpgradeTablesToVersion2();
                            if (result)
                            {
                                DoLog(LogLevel.Info, string.Format("Continue in conversion chain, jumping to 3 branch"));
                                SaveVersionJournalDbVersion("3");
                            }
                            else
                            {
                                DoLog(LogLevel.Info, string.Format("Conversion failed"));
                                break;
                            }

                            goto case "3";
                            
                        case "3":
                            DoLog(LogLevel.Info, string.Format("Version 3: converting 3 to 4"));
                            result &= UpgradeTablesToVersion3();
                            if (result)
                            {
                                DoLog(LogLevel.Info, string.Format("Continue in conversion chain, jumping to 4 branch"));
                                SaveVersionJournalDbVersion("4");
                            }
                            else
                            {
                                DoLog(LogLevel.Info, string.Format("Conversion failed"));
                                break;
                            }

                            goto case "4";
                            
                        case "4":
                            DoLog(LogLevel.Info, string.Format("Version 4: no conversion required"));
                            DoLog(LogLevel.Info, string.Format("Conversion chain ended."));
                            // Up to date, but table could be added in 12.0 update
                            result = CheckTables();
                            break;
                            
                        // Covers null, from a journal that cannot be read, and any value outside
                        // "0" to "4".
                        default:
                            DoLog(LogLevel.Info, string.Format("Invalid version detected"));
                            result = false;
                            break;
                    }
            }
            catch (Exception e)
            {
                // Exceptions from any step are logged at Info level and lead to the rollback
                // below.
                DoLog(LogLevel.Info, string.Format("Converting database failed: {0}", e.Message));
                result = false;
            }

            if (result)
            {
                DoLog(LogLevel.Info, string.Format("Commit transaction"));
                CommitTransaction();
            }
            else
            {
                DoLog(LogLevel.Info, string.Format("Rollback transaction"));
                RollbackTransaction();
            }

            DoLog(LogLevel.Info, string.Format("Conversion procedure terminating with result: {0}", result));
            return result;
        }

        /// <summary>
        /// The version 3 items description adds user_is_creator to the version 2 list. Success is
        /// whatever items.Check returns.
        /// </summary>
        private bool UpgradeTablesToVersion3()
        {
            var result = true;
            var items = new DbTable(this, "items");
            items.AddColumn(new DbColumn("itemid", "integer", false, true, true));
            items.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
            items.AddColumn(new DbColumn("uid", "integer", true, false, false));
            items.AddColumn(new DbColumn("gwid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("entryid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("modseq", "integer", true, false, false));
            items.AddColumn(new DbColumn("lastmodificationtime", "integer", false, false, false));
            items.AddColumn(new DbColumn("size", "integer", false, false, false));
            items.AddColumn(new DbColumn("downloaded", "integer", false, false, false));
            items.AddColumn(new DbColumn("flags", "integer", false, false, false));
            items.AddColumn(new DbColumn("instancekey", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contenthash", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("localcommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("remotecommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("specialattributes", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contentsize", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("readreceipt", "integer", false, false, false, "0"));
            items.AddColumn(new DbColumn("unread", "integer", false, false, false, "0"));
            items.AddColumn(new DbColumn("permissions", "integer", false, false, false, "0"));
            items.AddColumn(new DbColumn("tags_hash", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("user_is_creator", "integer", false, false, false));

            result &= items.Check();
            return result;
        }

        /// <summary>
        /// The version 2 items description adds tags_hash to the version 1 list. Success is
        /// whatever items.Check returns.
        /// </summary>
        private bool UpgradeTablesToVersion2()
        {
            var result = true;
            var items = new DbTable(this, "items");

            items.AddColumn(new DbColumn("itemid", "integer", false, true, true));
            items.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
            items.AddColumn(new DbColumn("uid", "integer", true, false, false));
            items.AddColumn(new DbColumn("gwid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("entryid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("modseq", "integer", true, false, false));
            items.AddColumn(new DbColumn("lastmodificationtime", "integer", false, false, false));
            items.AddColumn(new DbColumn("size", "integer", false, false, false));
            items.AddColumn(new DbColumn("downloaded", "integer", false, false, false));
            items.AddColumn(new DbColumn("flags", "integer", false, false, false));
            items.AddColumn(new DbColumn("instancekey", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contenthash", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("localcommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("remotecommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("specialattributes", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contentsize", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("readreceipt", "integer", false, false, false, "0"));
            items.AddColumn(new DbColumn("unread", "integer", false, false, false, "0"));
            items.AddColumn(new DbColumn("permissions", "integer", false, false, false, "0"));
            items.AddColumn(new DbColumn("tags_hash", "nvarchar", false, false, false));

            result &= items.Check();
            return result;
        }

        /// <summary>
        /// Rebuilds items. The current table is renamed to itemsTemporary, a fresh items table is
        /// created from this description, the rows are copied column by column, and the temporary
        /// table is dropped only if the row counts match. If the rename did not produce
        /// itemsTemporary, nothing else runs and the result is false.
        /// </summary>
        private bool UpgradeTablesToVersion1()
        {
            var result = true;
            var oldTableItemsName = "items";
            var newTableItemsName = "itemsTemporary";

            RenameTable(oldTableItemsName, newTableItemsName);
            
            result &= TableExists(newTableItemsName);

            if (result)
            {
                var items = new DbTable(this, oldTableItemsName);
                items.AddColumn(new DbColumn("itemid", "integer", false, true, true));
                items.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
                items.AddColumn(new DbColumn("uid", "integer", true, false, false));
                items.AddColumn(new DbColumn("gwid", "nvarchar", false, false, false));
                items.AddColumn(new DbColumn("entryid", "nvarchar", false, false, false));
                items.AddColumn(new DbColumn("modseq", "integer", true, false, false));
                items.AddColumn(new DbColumn("lastmodificationtime", "integer", false, false, false));
                items.AddColumn(new DbColumn("size", "integer", false, false, false));
                items.AddColumn(new DbColumn("downloaded", "integer", false, false, false));
                items.AddColumn(new DbColumn("flags", "integer", false, false, false));
                items.AddColumn(new DbColumn("instancekey", "nvarchar", false, false, false));
                items.AddColumn(new DbColumn("contenthash", "nvarchar", false, false, false));
                items.AddColumn(new DbColumn("localcommit", "integer", true, false, false, "0"));
                items.AddColumn(new DbColumn("remotecommit", "integer", true, false, false, "0"));
                items.AddColumn(new DbColumn("specialattributes", "nvarchar", false, false, false));
                items.AddColumn(new DbColumn("contentsize", "integer", true, false, false, "0"));
                items.AddColumn(new DbColumn("readreceipt", "integer", false, false, false, "0"));
                items.AddColumn(new DbColumn("unread", "integer", false, false, false, "0"));
                items.AddColumn(new DbColumn("permissions", "integer", false, false, false, "0"));
                
                result &= items.Check();

                // Copy values to the new table
                if (result)
                {
                    // Columns formerly existed 32 bit integer, now being 64 bit integer
                    // Creating strings of table columns
                    var parameterBuilder = new StringBuilder();
                    var dbcolumns = items.Columns;
                    // len is Count - 1, so the last column, permissions, is not part of the copy.
                    // With 19 columns, the list runs from itemid to unread: 18 names.
                    var len = dbcolumns.Count - 1;
                    for (var i = 0; i < len; i++)
                    {
                        parameterBuilder.Append(dbcolumns[i].Name);
                        // Puts a comma between names, with none after the last one.
                        if (i < len - 1)
                        {
                            parameterBuilder.Append(",");
                        }
                    }
                    
                    var parameterString = parameterBuilder.ToString();
                    
                    DoLog(LogLevel.Info, string.Format("Moving particular values: {0}", parameterString));
                    CopyParticularValuesTables(newTableItemsName, oldTableItemsName, parameterString);

                    result &= TablesAreEqualInCounts(oldTableItemsName, newTableItemsName);
                    
                    // Dropping temporary tables
                    if (result)
                    {
                        DropTable(newTableItemsName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Describes items and ignorelist with int64 types and the usual indexes. ignorelist is
        /// checked only when items succeeded.
        /// </summary>
        private bool UpgradeTablesToVersion0()
        {
            // Table items
            var result = true;
            var items = new DbTable(this, "items");
            items.AddColumn(new DbColumn("itemid", "INTEGER", false, true, true));
            items.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
            items.AddColumn(new DbColumn("uid", "int64", true, false, false));
            items.AddColumn(new DbColumn("gwid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("entryid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("modseq", "int64", true, false, false));
            items.AddColumn(new DbColumn("lastmodificationtime", "integer", false, false, false));
            items.AddColumn(new DbColumn("size", "int64", false, false, false));
            items.AddColumn(new DbColumn("downloaded", "integer", false, false, false));
            items.AddColumn(new DbColumn("flags", "int64", false, false, false));
            items.AddColumn(new DbColumn("instancekey", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contenthash", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("localcommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("remotecommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("specialattributes", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contentsize", "int64", true, false, false, "0"));
            items.AddIndex("entryid");
            items.AddIndex("folderentryid,entryid");
            items.AddIndex("folderentryid,uid");
            items.AddIndex("uid");
            items.AddIndex("gwid");
            items.AddIndex("localcommit");
            result &= items.Check();
            if (result)
            {
                // Table ignorelist
                var ignorelist = new DbTable(this, "ignorelist");
                ignorelist.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
                ignorelist.AddColumn(new DbColumn("uid", "int64", true, false, false));
                ignorelist.AddColumn(new DbColumn("counter", "int64", true, false, false));
                ignorelist.AddIndex("folderentryid,uid");
                result &= ignorelist.Check();
            }
            return result;
        }

        /// <summary>
        /// Same shape as UpgradeTablesToVersion0, but with integer types and size as int.
        /// ConversionIntegerFix creates the tables from this description after renaming the old
        /// ones away.
        /// </summary>
        private bool UpgradeTablesToVersion0Corrected()
        {
            // Table items
            var result = true;
            var items = new DbTable(this, "items");
            items.AddColumn(new DbColumn("itemid", "integer", false, true, true));
            items.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
            items.AddColumn(new DbColumn("uid", "integer", true, false, false));
            items.AddColumn(new DbColumn("gwid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("entryid", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("modseq", "integer", true, false, false));
            items.AddColumn(new DbColumn("lastmodificationtime", "integer", false, false, false));
            items.AddColumn(new DbColumn("size", "int", false, false, false));
            items.AddColumn(new DbColumn("downloaded", "integer", false, false, false));
            items.AddColumn(new DbColumn("flags", "integer", false, false, false));
            items.AddColumn(new DbColumn("instancekey", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contenthash", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("localcommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("remotecommit", "integer", true, false, false, "0"));
            items.AddColumn(new DbColumn("specialattributes", "nvarchar", false, false, false));
            items.AddColumn(new DbColumn("contentsize", "integer", true, false, false, "0"));
            items.AddIndex("entryid");
            items.AddIndex("folderentryid,entryid");
            items.AddIndex("folderentryid,uid");
            items.AddIndex("uid");
            items.AddIndex("gwid");
            items.AddIndex("localcommit");
            result &= items.Check();
            if (result)
            {
                // Table ignorelist
                var ignorelist = new DbTable(this, "ignorelist");
                ignorelist.AddColumn(new DbColumn("folderentryid", "nvarchar", true, false, false));
                ignorelist.AddColumn(new DbColumn("uid", "integer", true, false, false));
                ignorelist.AddColumn(new DbColumn("counter", "integer", true, false, false));
                ignorelist.AddIndex("folderentryid,uid");
                result &= ignorelist.Check();
            }
            return result;
        }

        /// <summary>
        /// Renames items and ignorelist to their IntegerFix names, recreates both from
        /// UpgradeTablesToVersion0Corrected, and copies the rows back. It then compares the counts,
        /// drops the renamed copies and records version "1". A missing source table throws
        /// InvalidDataException, which the catch turns into false.
        /// </summary>
        private bool ConversionIntegerFix()
        {
            var result = true;
            DoLog(LogLevel.Info, string.Format("Converting tables because of the integer fix"));
            try
            {
                //
                // Moving tables
                //
                var oldTableItemsName = "items";
                var newTableItemsName = "itemsIntegerFix";
                var oldTableIgnorelistName = "ignorelist";
                var newTableIgnorelistName = "ignorelistIntegerFix";

                if (TableExists(oldTableItemsName))
                {
                    DoLog(LogLevel.Info, string.Format("Renaming table {0} to {1}", oldTableItemsName, newTableItemsName));
                    RenameTable(oldTableItemsName, newTableItemsName);
                }
                else
                {
                    throw new InvalidDataException(string.Format("Mandatory table {0} is missing", oldTableItemsName));
                }
                if (TableExists(oldTableIgnorelistName))
                {
                    DoLog(LogLevel.Info, string.Format("Renaming table {0} to {1}", oldTableIgnorelistName, newTableIgnorelistName));
                    RenameTable(oldTableIgnorelistName, newTableIgnorelistName);
                }
                else
                {
                    throw new InvalidDataException(string.Format("Mandatory table {0} is missing", oldTableIgnorelistName));
                }

                DoLog(LogLevel.Info, string.Format("Verifying success of previous operations"));
                if (TableExists(newTableItemsName) &&
                    (!TableExists(oldTableItemsName)) &&
                    TableExists(newTableIgnorelistName) &&
                    (!TableExists(oldTableItemsName))
                    )
                {
                    DoLog(LogLevel.Info, string.Format("Creating tables based on new prescription"));
                    result &= UpgradeTablesToVersion0Corrected();
                    if (result && TableExists(oldTableIgnorelistName) && TableExists(oldTableItemsName))
                    {
                        DoLog(LogLevel.Info, string.Format("Copy ignorelist table"));
                        // INSERT ... SELECT * copies by position, so the new tables must have the
                        // same number and order of columns as the renamed ones.
                        CopyTables(newTableIgnorelistName, oldTableIgnorelistName);

                        DoLog(LogLevel.Info, string.Format("Copy items table"));
                        CopyTables(newTableItemsName, oldTableItemsName);

                        DoLog(LogLevel.Info, string.Format("Checking equality"));
                        result &= TablesAreEqualInCounts(newTableIgnorelistName, oldTableIgnorelistName);
                        result &= TablesAreEqualInCounts(newTableItemsName, oldTableItemsName);

                        if (result)
                        {
                            DoLog(LogLevel.Info, string.Format("Dropping tables"));
                            DropTable(newTableIgnorelistName);
                            DropTable(newTableItemsName);
                            // The drops are confirmed through TableExists before the version is
                            // saved.
                            if (!TableExists(newTableIgnorelistName) && !TableExists(newTableItemsName))
                            {
                                DoLog(LogLevel.Info, string.Format("Saving journal database version"));
                                SaveVersionJournalDbVersion("1");
                            }
                            else
                            {
                                DoLog(LogLevel.Info, string.Format("Conversion failed because drop of tables failed"));
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    DoLog(LogLevel.Info, string.Format("Conversion failed because tables that shall not exist do exist and tables that shall exist do not exist"));
                    result = false;
                }
            }
            catch (Exception e)
            {
                DoLog(LogLevel.Info, string.Format("Conversion failed because {0}", e.Message));
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Issues BEGIN through the same locked helper as any other statement.
        /// ConvertOrUpdateDatabase pairs it with CommitTransaction or RollbackTransaction.
        /// </summary>
        private void BeginTransaction()
        {
            ExecuteNonQueryCommand("BEGIN TRANSACTION");
        }

        private void CommitTransaction()
        {
            ExecuteNonQueryCommand("COMMIT");
        }

        /// <summary>
        /// Rollback errors are logged, not thrown, so a failed conversion still reaches Open with
        /// false.
        /// </summary>
        private void RollbackTransaction()
        {
            try
            {
                ExecuteNonQueryCommand("ROLLBACK");
            }
            catch (Exception exception)
            {
                DoLog(LogLevel.Info, string.Format("Rollback failed because: {0}", exception.Message));
            }
        }

        private void DropTable(string tableName)
        {
            DoLog(LogLevel.Info, string.Format("Drop table {0}", tableName));
            ExecuteNonQueryCommand(string.Format("DROP TABLE '{0}'", tableName));
        }

        /// <summary>
        /// Used as the success gate after each copy. A false result keeps the temporary table and
        /// fails the step.
        /// </summary>
        private bool TablesAreEqualInCounts(string tableOne, string tableTwo)
        {
            DoLog(LogLevel.Info, string.Format("Checking table equality of {0} and {1}", tableOne, tableTwo));
            var countOne = ExecuteNonQueryCommand(string.Format("SELECT COUNT(*) FROM '{0}'", tableOne));
            var countTwo = ExecuteNonQueryCommand(string.Format("SELECT COUNT(*) FROM '{0}'", tableTwo));
            DoLog(LogLevel.Info, string.Format("Found: {0}:{1} and {2}:{3}", tableOne, countOne, tableTwo, countTwo));
            return countOne == countTwo;
        }

        /// <summary>
        /// Renames the table with ALTER TABLE ... RENAME TO.
        /// </summary>
        private void RenameTable(string oldname, string newname)
        {
            DoLog(LogLevel.Info, string.Format("Rename table {0} to {1}", oldname, newname));
            ExecuteNonQueryCommand(string.Format("ALTER TABLE '{0}' RENAME TO '{1}'", oldname, newname));
        }

        /// <summary>
        /// Appends every row of the source table to the target table, matching columns by position.
        /// </summary>
        private void CopyTables(string sourceTable, string targetTable)
        {
            DoLog(LogLevel.Info, string.Format("Copy table {0} to {1}", sourceTable, targetTable));
            ExecuteNonQueryCommand(string.Format("INSERT INTO '{0}' SELECT * FROM '{1}'", targetTable, sourceTable));
        }

        /// <summary>
        /// The same column list names both the insert targets and the selected source columns, so
        /// each value lands in the column of the same name.
        /// </summary>
        private void CopyParticularValuesTables(string sourceTable, string targetTable, string particularValues)
        {
            DoLog(LogLevel.Info, string.Format("Copy table {0} to {1}", sourceTable, targetTable));
            ExecuteNonQueryCommand(string.Format("INSERT INTO '{0}' ({2}) SELECT {2} FROM '{1}'", targetTable, sourceTable, particularValues));
        }

        /// <summary>
        /// Replaces m_versionTable with a fresh key/value description and checks it.
        /// </summary>
        private bool CreateVersionJournalTable()
        {
            DoLog(LogLevel.Info, "Creating version journal table.");
                    
            m_versionTable = new DbTable(this, "versionjournal");
            m_versionTable.AddColumn(new DbColumn("key", DbTypes.NVarchar, false, false, false));
            m_versionTable.AddColumn(new DbColumn("value", DbTypes.NVarchar, false, false, false));
            return m_versionTable.Check();
        }

        /// <summary>
        /// Returns the value stored under key 'version', or null when the table or row is missing,
        /// the value is not text, or the query throws.
        /// </summary>
        private string GetVersionJournalDbVersion()
        {
            string result = null;
            try
            {
                if (TableExists("versionjournal"))
                {
                    result = ExecuteSingleQuery("SELECT value FROM versionjournal WHERE key='version'") as string;
                }
            }
            catch (Exception e)
            {
                DoLog(LogLevel.Info, string.Format("Getting version failed, because: {0}", e.Message));
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Turns any exception from the upsert into false.
        /// </summary>
        private bool SaveVersionJournalDbVersion(string version)
        {
            var result = true;
            DoLog(LogLevel.Info, string.Format("Saving version {0}", version));
            try
            {
                UpdateVersionJournalTable("version", version);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Upserts by key: UPDATE when a row already exists, INSERT otherwise.
        /// </summary>
        private void UpdateVersionJournalTable(string key, string value)
        {
            if (ExecuteSingleQuery(string.Format("SELECT * FROM versionjournal WHERE key='{0}'", key)) != null)
            {
                ExecuteNonQueryCommand(string.Format("UPDATE versionjournal SET value='{0}' WHERE key='{1}'", value, key));
            }
            else
            {
                ExecuteNonQueryCommand(string.Format("INSERT INTO versionjournal (key, value) VALUES ('{0}', '{1}')", key, value));
            }
        }

        #endregion Conversion
    }
}
