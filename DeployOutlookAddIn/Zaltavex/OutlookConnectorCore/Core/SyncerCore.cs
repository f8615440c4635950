/*
 * Runs the connector's local synchronization engine. Before Initialize, one of the database setup
 * methods opens a per-profile database stored beside the PST and loads ConnectorSettings from it.
 * Initialize then creates the request queues, two IMAP clients, the folder and item synchronizers,
 * the sync timers, the local POP3 and SMTP servers and two worker threads. Timers, the local
 * servers and mailbox events put requests into a RequestQueue, which one worker drains and
 * dispatches to the sync, copy, unsubscribe, ignore-list, integrity and threshold handlers. A
 * folder-based queue, handed to ItemSync, feeds the second worker, which writes synced items into
 * the mailbox and the database. Going offline closes the request queue and stops the IMAP clients,
 * and ShutDown followed by Dispose tears everything down.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCommunication.PopServer;
using Zaltavex.OutlookConnectorCommunication.SmtpServer;
using Zaltavex.OutlookConnectorCommunication.Updates;
using Zaltavex.OutlookConnectorCore.Core.FastDatabase;
using Zaltavex.OutlookConnectorCore.Core.Items;
using Zaltavex.OutlookConnectorCore.Core.Operations;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Notifications;
using Zaltavex.OutlookConnectorCore.Provisions;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorStorage.Settings;
using Redemption;
using Setup.Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Zaltavex.OutlookConnectorCore.Core
{
    /// <summary>
    /// Worker threads are registered through the base class's AddWorkerThreadHandlers, and both
    /// worker loops run until the base class's m_abort flag is set. The base Stop is called during
    /// ShutDown.
    /// </summary>
    public class SyncerCore : MultiThreadBase, IDisposable
    {
        #region FolderCache
        /// <summary>
        /// Short-lived cache of database folders, used by the move, copy and file permission checks
        /// so that repeated checks within one second do not each query the database.
        /// </summary>
        public class FolderCache
        {
            #region Variables

            /// <summary>
            /// Db
            /// </summary>
            private Database m_database;

            /// <summary>
            /// Hash of folders
            /// </summary>
            private Dictionary<string, Zaltavex.GarviTra.Other.Tuple<DateTime, Folder>> m_hash;

            /// <summary>
            /// Expiration duration
            /// </summary>
            private const int m_expiration = 1000; //miliseconds

            /// <summary>
            /// Locker
            /// </summary>
            private object m_locker = new object();

            #endregion

            #region Constructors

            /// <summary>
            /// Constructor
            /// </summary>
            public FolderCache(Database database)
            {
                m_database = database;
                // Maps a folder entry id to a pair of the time the entry was stored and the folder
                // loaded at that time.
                m_hash = new Dictionary<string, Zaltavex.GarviTra.Other.Tuple<DateTime, Folder>>();
            }

            #endregion

            #region Methods

            /// <summary>
            /// Clears the cache
            /// </summary>
            public void Clear()
            {
                // Clear and Get share one locker, so a Clear never runs while a lookup is reading
                // or refreshing an entry.
                lock(m_locker)
                {
                    m_hash.Clear();
                }
            }

            /// <summary>
            /// Gets folder from cache
            /// </summary>
            /// <returns></returns>
            public Folder Get(string entryId)
            {
                Folder folder = null;
                lock(m_locker)
                {
                    Zaltavex.GarviTra.Other.Tuple<DateTime, Folder> info = null;
                    // A cached entry is looked up first, but it is used only if it is still fresh.
                    if(m_hash.TryGetValue(entryId, out info))
                    {
                        // An entry is fresh for 1000 ms after it was stored. For example, an entry
                        // stored at 12:00:00.000 is returned by calls up to 12:00:00.999, and the
                        // next call after that reloads the folder from the database.
                        if(info.Item1.AddMilliseconds(m_expiration) > DateTime.Now)
                        {
                            folder = info.Item2;
                        }
                    }
                 
                    bool updateTime = false;
                    if(folder == null)
                    {
                        // The database is queried while the lock is still held, so concurrent
                        // callers of Get wait for this load instead of querying in parallel.
                        folder = m_database.GetFolder(entryId);
                        updateTime = true;
                    }
                
                    // The cache is updated only when the database returned a folder. When it
                    // returns null, an expired entry stays as it was and null is returned, so the
                    // next call queries the database again.
                    if(folder != null && updateTime)
                    {
                        // info is non-null only when an expired entry exists. That tuple is
                        // refreshed in place, because Dictionary.Add would throw on a key that is
                        // already present.
                        if(info == null)
                        {
                            info = new Zaltavex.GarviTra.Other.Tuple<DateTime, Folder>(DateTime.Now, folder);
                            m_hash.Add(entryId, info);
                        }
                        else
                        {
                            info.Item1 = DateTime.Now;
                            info.Item2 = folder;
                        }
                    }
                }
            
                return folder;
            }

            #endregion
        }
        #endregion

        #region Enums
        /// <summary>
        /// Selects which item-sync timer scheme SwitchSyncTimer keeps running.
        /// </summary>
        public enum TimerType
        {
            Outlook,
            Sync,

            /// <summary>
            /// ItemSync and FolderSync are aliases that share the values of Outlook and Sync, so
            /// switch cases on Outlook and Sync also match them.
            /// </summary>
            ItemSync = Outlook,
            FolderSync = Sync
        }
        #endregion

        #region Variables
        /// <summary>
        /// Logger
        /// </summary>
        private Logger.Helper m_log = new Logger.Helper("SyncerCore");

        /// <summary>
        /// Timer for priority syncing
        /// </summary>
        private System.Timers.Timer m_syncPriorityTimer;

        /// <summary>
        /// Timer for standard syncing
        /// </summary>
        private System.Timers.Timer m_syncStandardTimer;

        /// <summary>
        /// Timer for folder syncing
        /// </summary>
        private System.Timers.Timer m_folderSyncTimer;

        /// <summary>
        /// Request queue - napr user zadal odeslat email
        /// </summary>
        private RequestQueue m_requestQueue;

        /// <summary>
        /// Request queue - zprava pro kontroler outlooku
        /// </summary>
        private FolderBasedQueue<IRequest> m_outlookRequestQueue;

        /// <summary>
        /// Actual status of the connector
        /// </summary>
        private ConnectorStatus m_connectorStatus = ConnectorStatus.Online;

        /// <summary>
        /// POP3 account
        /// </summary>
        private RDOPOP3Account m_pop3Account;

        /// <summary>
        /// Dictionary containing folder syncronization times
        /// </summary>
        private Dictionary<string, DateTime> m_itemSyncTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// List of tasks
        /// </summary>
        private List<ITask> m_tasks = new List<ITask>();

        /// <summary>
        /// Signals a new request
        /// </summary>
        private AutoResetEvent m_waitForRequest;

        /// <summary>
        /// Signals a new outlook request
        /// </summary>
        private AutoResetEvent m_waitForOutlookRequest;

        /// <summary>
        /// Max wait for a request in ms
        /// </summary>
        private int m_maxWaitForRequest = 1000;

        /// <summary>
        /// Max wait for an outlook request in ms
        /// </summary>
        private int m_maxWaitForOutlookRequest = 1000;

        /// <summary>
        /// Item manager
        /// </summary>
        private ItemManager m_itemManager;

        /// <summary>
        /// Outlook sync client
        /// </summary>
        private ImapClient m_syncIMAPClient;

        /// <summary>
        /// Outlook async client
        /// </summary>
        private ImapClient m_asyncIMAPClient;

        /// <summary>
        /// Folder manager
        /// </summary>
        private FolderManager m_folderManager;

        /// <summary>
        /// Read receipts sender
        /// </summary>
        private ReadReceiptsSender m_readReceiptsSender;

        /// <summary>
        /// Used to check timestamps of folders
        /// </summary>
        private FolderSync m_folderSync;

        /// <summary>
        /// Database
        /// </summary>
        private Database m_database;

        /// <summary>
        /// Item synchronization
        /// </summary>
        private ItemSync m_itemSync;
        /// <summary>
        /// Loader from the provider (outlook, thunderbird)
        /// </summary>
        private ILoader m_loader;

        /// <summary>
        /// Disposed
        /// </summary>
        private bool m_isDisposed;

        /// <summary>
        /// Locker
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Server request control for password change wizzard till successfull password change operation
        /// </summary>
        private bool m_serverRequestPassChangeFirstControl = true;

        /// <summary>
        /// Folder cache
        /// </summary>
        private FolderCache m_folderCache;

        /// <summary>
        /// Timer type
        /// </summary>
        private TimerType? m_currentTimerType;

        /// <summary>
        /// SubscribeContactOperation
        /// </summary>
        private SubscribeContact m_subscribeContactOperation;

        /// <summary>
        /// Created in InitializeSync together with the folder and item synchronizers.
        /// </summary>
        private SignatureSync m_signatureSync;

        #endregion

        #region Properties
        /// <summary>
        /// One lock object guards the connector status, the per-folder item sync times and the
        /// timer switching in SwitchSyncTimer.
        /// </summary>
        protected object Locker
        {
            get
            {
                return m_locker;
            }
        }

        /// <summary>
        /// Registered connector status
        /// </summary>
        public ConnectorStatus CurrentConnectorStatus
        {
            get
            {
                // The status is read and written under Locker, because the worker threads and
                // callers outside this class can reach it at the same time.
                lock (Locker)
                {
                    return m_connectorStatus;
                }
            }
            set
            {
                lock (Locker)
                {
                    m_connectorStatus = value;
                }
            }
        }
        #endregion

        #region Constructor, Destructor and Dispose
        /// <summary>
        /// Only names the base thread container. Every member stays null until a database setup
        /// method and Initialize have run.
        /// </summary>
        public SyncerCore() : base("SyncerCore")
        {
        }

        #endregion

        /// <summary>
        /// Returns true is the folder synchronization is still running
        /// </summary>
        public bool FolderSyncIsRunning()
        {
            // m_folderSync is created in InitializeSync, so this check needs Initialize to have
            // been called first.
            return m_folderSync.IsRunning;
        }

        /// <summary>
        /// Gets folder last item sync time
        /// </summary>
        public DateTime GetFolderLastItemSyncTime(string entryId)
        {
            lock(Locker)
            {
                DateTime time = new DateTime(1900, 1, 1);
                // When the key is missing, TryGetValue resets time to default(DateTime), so
                // DateTime.MinValue is both stored for the folder and returned. A folder that was
                // never synced therefore reads as older than any real sync time.
                if(!m_itemSyncTimes.TryGetValue(entryId, out time))
                {
                    m_itemSyncTimes.Add(entryId, time);
                }

                return time;
            }
        }

        /// <summary>
        /// Sets folder last item sync time
        /// </summary>
        public void SetFolderLastItemSyncTime(string entryId, DateTime time)
        {
            lock(Locker)
            {
                // Inserts or overwrites, so a folder's time can be set whether or not
                // GetFolderLastItemSyncTime has seen it before.
                if(!m_itemSyncTimes.ContainsKey(entryId))
                {
                    m_itemSyncTimes.Add(entryId, time);
                }
                else
                {
                    m_itemSyncTimes[entryId] = time;
                }
            }
        }

        #region Public methods
        /// <summary>
        /// Initializes the database
        /// </summary>
        public bool InitializeAndOpenDatabase(string path)
        {
            // Each call creates a new Database and returns the result of Open. m_database keeps
            // the new instance even when Open reports failure.
            m_database = new Database();
            m_database.Initialize(path);
            return m_database.Open();
        }

        /// <summary>
        /// Resets POP3 port
        /// </summary>
        public void ResetPop3Port()
        {
            // A stored port of 0 means no port has been chosen yet, so the default 5110 is written
            // back into the settings before the account is compared with it.
            if(ConnectorSettings.Instance.Pop3Port == 0)
            {
                ConnectorSettings.Instance.Pop3Port = 5110;
            }

            // The account is rewritten only when its port differs from the settings. When they
            // match, nothing is saved.
            int port = m_pop3Account.POP3_Port;
            if(port != ConnectorSettings.Instance.Pop3Port)
            {
                // The new port and the remember-password flag are saved first, and the POP3
                // password is assigned only after Save.
                m_pop3Account.POP3_Port = ConnectorSettings.Instance.Pop3Port;
				m_pop3Account.POP3_RememberPassword = true;
				m_pop3Account.Save();
                m_pop3Account.POP3_Password = "AnyPassword";
            }
        }
        
        /// <summary>
        /// Resets SMTP port
        /// </summary>
        public void ResetSmtpPort()
        {
            // A stored SMTP port of 0 is replaced by the default 5025, the same port
            // InitializeSmtpServer later gives the local SMTP server.
            if(ConnectorSettings.Instance.SmtpPort == 0)
            {
                ConnectorSettings.Instance.SmtpPort = 5025;
            }

            // Only an account whose SMTP server is the loopback address is touched, so an account
            // that sends through another host keeps its own port.
            if(m_pop3Account.SMTP_Server == "127.0.0.1")
            {
                int port = m_pop3Account.SMTP_Port;
                if(port != ConnectorSettings.Instance.SmtpPort)
                {
                    m_pop3Account.SMTP_Port = ConnectorSettings.Instance.SmtpPort;
                    m_pop3Account.POP3_RememberPassword = true;
                    m_pop3Account.Save();
                    m_pop3Account.POP3_Password = "AnyPassword";
                }
            }
        }

        /// <summary>
        /// Parse profile wizard profile file
        /// </summary>
        /// <param name="configFile"></param>
        private void ParseProfileFile(string configFile, out string outPassword)
        {
            // Reads a wizard profile file with one "Key:Value" pair per line and copies the values
            // it recognizes into ConnectorSettings. It returns the decrypted outgoing password
            // through outPassword, which stays null when the file has no OutPassword line.
            outPassword = null;
            using(System.IO.StreamReader sr = System.IO.File.OpenText(configFile))
            {
                string s = "";
                while((s = sr.ReadLine()) != null)
                {
                    // Splits on every colon and reads only part[1], so a value that itself
                    // contains a colon keeps only the text before its first colon. Keys that are
                    // not recognized are ignored.
                    string[] part = s.Split(new char[] {':'});
                    if(part[0].Equals("UseSSO"))
                    {
                        // "1" turns single sign-on on, and any other value turns it off.
                        ConnectorSettings.Instance.UseSso = part[1] == "1";
                    }

                    if(part[0].Equals("Lang"))
                    {
                        ConnectorSettings.Instance.Language = part[1];
                    }

                    if(part[0].Equals("InUsername"))
                    {
                        ConnectorSettings.Instance.Username = part[1];
                    }

                    if(part[0].Equals("InPassword"))
                    {
                        // The incoming password is decrypted and given to NewProfilePassword. The
                        // outgoing password is not stored in settings and goes back to the caller
                        // instead.
                        ConnectorSettings.Instance.NewProfilePassword(Setup.Core.DataResponder.DecryptPassword(part[1]));
                    }

                    if(part[0].Equals("OutPassword"))
                    {
                        outPassword = Setup.Core.DataResponder.DecryptPassword(part[1]);
                    }

                    if(part[0].Equals("InHostname"))
                    {
                        ConnectorSettings.Instance.Hostname = part[1];
                    }

                    if(part[0].Equals("EmailAddress"))
                    {
                        ConnectorSettings.Instance.Email = part[1];
                    }

                    if(part[0].Equals("DisplayName"))
                    {
                        ConnectorSettings.Instance.DisplayName = part[1];
                    }

                    // The same port variable serves all four numeric keys. When a value does not
                    // parse as an integer, the setting keeps its previous value.
                    int port = 0;
                    if(part[0].Equals("InPort"))
                    {
                        if(int.TryParse(part[1], out port))
                        {
                            ConnectorSettings.Instance.Port = port;
                        }
                    }

                    if(part[0].Equals("ServerSmtpPort"))
                    {
                        if(int.TryParse(part[1], out port))
                        {
                            ConnectorSettings.Instance.ServerSmtpPort = port;
                        }
                    }

                    if(part[0].Equals("Pop3Port"))
                    {
                        if(int.TryParse(part[1], out port))
                        {
                            ConnectorSettings.Instance.Pop3Port = port;
                        }
                    }

                    if(part[0].Equals("SmtpPort"))
                    {
                        if(int.TryParse(part[1], out port))
                        {
                            ConnectorSettings.Instance.SmtpPort = port;
                        }
                    }

                    if(part[0].Equals("LineSecurityLevel"))
                    {
                        // Only "plain", "starttls" and "tls" map to a security level. Any other
                        // text leaves the current level unchanged.
                        switch(part[1])
                        {
                            case "plain":
                                ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
                                break;
                            case "starttls":
                                ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.StartTls;
                                break;
                            case "tls":
                                ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.Tls;
                                break;
                        }
                    }

                    if(part[0].Equals("SmtpLineSecurityLevel"))
                    {
                        switch(part[1])
                        {
                            case "plain":
                                ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
                                break;
                            case "starttls":
                                ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.StartTls;
                                break;
                            case "tls":
                                ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Tls;
                                break;
                        }
                    }

                    if(part[0].Equals("GroupwareOnly"))
                    {
                        ConnectorSettings.Instance.GroupwareOnly = part[1] == "1";
                    }
                }

                // Close is called explicitly even though the using block also disposes the reader
                // when it ends.
                sr.Close();
            }
        }

        /// <summary>
        /// Create database and settings table (new profile)
        /// </summary>
        /// <param name="pop3Account"></param>
        /// <returns></returns>
        public string CreateDatabaseAndSettings(RDOPOP3Account pop3Account)
        {
            // The database path is the PST path with its extension replaced by "ocsql.db". The
            // path is returned even when the database fails to open, and in that case settings,
            // the driver and the folder cache stay untouched.
            string path = System.IO.Path.ChangeExtension(OutlookAccess.GetPSTPath(), "ocsql.db");
            m_pop3Account = pop3Account;
            if(InitializeAndOpenDatabase(path))
            {
                // Settings must be bound to the database and the account before Load reads them.
                // The synchronization driver and folder cache are then built on the same database,
                // and Update runs last, once everything is loaded.
                ConnectorSettings.Instance.Initialize(m_database, m_pop3Account);
                ConnectorSettings.Instance.Load();
                SynchronizationDriver.Instance.Initialize(m_database);
                m_folderCache = new FolderCache(m_database);
                ConnectorSettings.Instance.Update();
            }

            return path;
        }

		/// <summary>
		/// Gets profile name
		/// </summary>
		/// <returns></returns>
		public string GetProfileName()
	    {
			// Reads the profile name from the current session held by RdoSessionManager.
			return RdoSessionManager.Instance.GetSession().ProfileName;
	    }
        
        /// <summary>
        /// Changes SMTP password
        /// </summary>
        public bool ChangeSmtpPassword(string newPassword)
        {
            // Returns true only when an account is set and the assignment did not throw. Any
            // exception is logged and the method returns false.
            bool result = false;
            try
            {
                if(m_pop3Account != null)
                {
                    m_pop3Account.SMTP_Password = newPassword;
                    result = true;
                }
            } catch(Exception e)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to change SMTP password: {0}", e.Message));    
            }

            return result;
        }

        /// <summary>
        /// Sanitizes path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string SanitizePath(string path)
        {
            string sanitized = path;
            // Turns an extended-length UNC path back into a normal UNC path. For example,
            // \\?\UNC\host\share\a.pst loses the six characters after the first two, "?\UNC\", and
            // becomes \\host\share\a.pst. Every other path is returned unchanged and only logged.
            if(!string.IsNullOrEmpty(path) && path.StartsWith(@"\\?\UNC\"))
            {
                sanitized = path.Remove(2, 6);
            }

            DoLog(LogLevel.Info, string.Format("Going to open database at: {0}", sanitized));
            return sanitized;
        }

        /// <summary>
        /// Initializes database and settings
        /// </summary>
        /// <param name="pop3Account"></param>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public bool InitializeDatabaseAndSettings(RDOPOP3Account pop3Account, out string databasePath)
        {
            // Chooses between three cases. A pending wizard profile file means a freshly installed
            // profile. An existing ocsql.db means a known profile. With neither, the result is
            // true, no database is opened and m_database stays as it was. The result is false when
            // the install location is empty or anything throws.
            bool result = false;
            string pstPath = SanitizePath(OutlookAccess.GetPSTPath(true));
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Outlook says: 'My PST location is {0}'", pstPath));
            databasePath = SanitizePath(System.IO.Path.ChangeExtension(pstPath, "ocsql.db"));
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Looking for ocsql.db at {0}, exists: {1}", databasePath, System.IO.File.Exists(databasePath)));

            m_pop3Account = pop3Account;

           
            try
            {
                string profileName = GetProfileName();

                // The wizard profile file lives under the install location, so without one no case
                // can be decided and the method returns false.
                if(!string.IsNullOrEmpty(ConnectorSettings.Instance.InstallLocation))
                {
                    // For example, install location C:\App with profile "Work" gives
                    // C:\App\Profiles\Work.zaltavexosp.
                    string tempProfileFile = string.Format("{0}\\Profiles\\{1}.zaltavexosp", ConnectorSettings.Instance.InstallLocation, profileName); 

                    if(System.IO.File.Exists(tempProfileFile))
                    {
                        //toto je novy profil po instalaci
                        result = InitializeAndOpenDatabase(databasePath);
                        if(result)
                        {
                            // Settings are loaded from the new database before the profile file is
                            // parsed, so values from the file overwrite whatever Load produced.
                            // Save afterwards persists them.
                            ConnectorSettings.Instance.Initialize(m_database, m_pop3Account);
                            ConnectorSettings.Instance.Load();
                            SynchronizationDriver.Instance.Initialize(m_database);
                            m_folderCache = new FolderCache(m_database);

                            string password;
                            ParseProfileFile(tempProfileFile, out password);
                            // smtp password na prvni spusteni
                            try
                            {
                                // The outgoing password parsed from the file becomes the account's
                                // SMTP password. A failure here is logged and does not stop the
                                // rest of the setup.
                                m_pop3Account.SMTP_Password = password;
                                // Processes pending Windows messages right after the password
                                // assignment.
                                System.Windows.Forms.Application.DoEvents();
                            } catch(Exception except)
                            {
                                Logger.Instance.WriteException("Unable to save SMTP password", except);
                            }

                            SetDefaultPop3Password();

                            ConnectorSettings.Instance.Save();
                            ConnectorSettings.Instance.Update();
                            Logger.Instance.Enabled = true;
                            // The profile file is deleted once it has been applied, so later
                            // starts take the existing-database case instead.
                            System.IO.File.Delete(tempProfileFile);
                        }
                    } else if(System.IO.File.Exists(databasePath))
                    {
                        //existing profile
                        result = InitializeAndOpenDatabase(databasePath);
                        if(result)
                        {
                            // Same setup order as for a new profile, but without parsing a profile
                            // file or saving settings.
                            ConnectorSettings.Instance.Initialize(m_database, m_pop3Account);
                            ConnectorSettings.Instance.Load();
                            SynchronizationDriver.Instance.Initialize(m_database);
                            m_folderCache = new FolderCache(m_database);
                            ConnectorSettings.Instance.Update();
                            SetDefaultPop3Password();
                        }
                    } else
                    {
                        //nova db/profil nastaveni pouzito v PrepareNewProfile pop3 je defaultni pouzivatel = connector se definuje v PrepareNewProfile
                        result = true;
                    }
                } else
                {
                    Logger.Instance.WriteLog(string.Format("Unable to get install location, it's empty"));
                }
            } catch(Exception e)
            {
                Logger.Instance.WriteLog(string.Format("Unable to get install location: {0}\n{1}", e.Message, e.StackTrace));
            }

            // true also covers the case where neither file exists. The caller then has to prepare
            // the database through another path, such as CreateDatabaseAndSettings.
            return result;
        }

        /// <summary>
        /// Default POP3 password
        /// </summary>
        private void SetDefaultPop3Password()
        {
            try
            {
                // Only an account whose POP3 user name is "Connector" is changed. It gets
                // remember-password, a Save, and then the fixed password assigned after the save.
                if(m_pop3Account.POP3_UserName == "Connector")
                {
                    m_pop3Account.POP3_RememberPassword = true;
                    m_pop3Account.Save();
                    m_pop3Account.POP3_Password = "AnyPassword";
                }
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("Unable to save POP3 password", e);
            }
        }
        
        /// <summary>
        /// Starts imap clients
        /// </summary>
        private void StartImapClients()
        {
            // The async client is started before the sync client.
            m_asyncIMAPClient.Start();
            m_syncIMAPClient.Start();
        }

        /// <summary>
        /// Stops imap clients
        /// </summary>
        private void StopImapClients()
        {
            // Stops the sync and async IMAP clients. It is called when going offline, when
            // Initialize finds the session offline, and from ShutDown.
            if(m_asyncIMAPClient != null)
            {
                m_syncIMAPClient.Stop();
            }

            if(m_asyncIMAPClient != null)
            {
                m_asyncIMAPClient.Stop();
            }
        }

        /// <summary>
        /// Initializes POP3 server
        /// </summary>
        private void InitializePop3Server()
        {
            Pop3Server.Instance.Port = ConnectorSettings.Instance.Pop3Port;
            // The port is set before Start, and the handler is attached afterwards. Each
            // SyncRequest from the server queues a priority item sync.
            Pop3Server.Instance.Start();
            Pop3Server.Instance.SyncRequest += OnInstanceSyncRequest;
        }

        /// <summary>
        /// Initializes SMTP server
        /// </summary>
        private void InitializeSmtpServer()
        {
            SmtpServer.Instance.Port = ConnectorSettings.Instance.SmtpPort;
            // ServerPort is the remote SMTP port from settings, while Port is the local listening
            // port that ResetSmtpPort writes into the account.
            SmtpServer.Instance.ServerPort = ConnectorSettings.Instance.ServerSmtpPort;
            SmtpServer.Instance.Start();
            SmtpServer.Instance.SyncRequest += OnInstanceSyncRequest;
        }

        /// <summary>
        /// Initializes syncing
        /// </summary>
        private void InitializeSync()
        {
            // The synchronizers capture the database, IMAP clients, loader, managers and the
            // Outlook request queue as they are at this moment, so those must already be created,
            // as Initialize ensures.
            m_folderSync = new FolderSync(m_database, m_syncIMAPClient, m_loader, ConnectorSettings.Instance.ServerWins);
            m_itemSync = new ItemSync(this, m_loader, m_database, m_folderManager, m_syncIMAPClient, m_asyncIMAPClient, m_outlookRequestQueue, m_itemManager);
            m_signatureSync = new SignatureSync();

            // start synchronization timers
            if(ConnectorSettings.Instance.UseOutlookSyncTime)
            {
                // UseOutlookSyncTime picks the Outlook scheme, and otherwise the interval timers
                // from settings are started.
                SwitchSyncTimer(TimerType.Outlook);
            }
            else
            {
                SwitchSyncTimer(TimerType.Sync);
            }

            // start folder syncing timer
            StartFolderSyncTimer();
        }

        public void SwitchSyncTimer(TimerType type)
        {
            lock(Locker)
            {
                // After the first call, a switch happens only when the requested type differs from
                // the current one. For example, Sync requested while Sync is active does nothing,
                // and Outlook requested while Sync is active stops the interval timers and records
                // Outlook.
                if(m_currentTimerType.HasValue)
                {
                    switch(type)
                    {
                        case TimerType.Outlook:
                            if(m_currentTimerType.Value == TimerType.Sync)
                            {
                                StopSyncTimer();
                                StartOutlookSyncTimer();
                                m_currentTimerType = TimerType.Outlook;
                            }
                            break;
                        case TimerType.Sync:
                            if(m_currentTimerType.Value == TimerType.Outlook)
                            {
                                StopUseOutlookSyncTimer();
                                StartSyncTimer();
                                m_currentTimerType = TimerType.Sync;
                            }
                            break;
                    }
                }
                else
                {
                    // On the first call nothing is running yet, so the requested scheme is simply
                    // started and recorded.
                    switch(type)
                    {
                        case TimerType.Outlook:
                            StartOutlookSyncTimer();
                            m_currentTimerType = TimerType.Outlook;
                            break;
                        case TimerType.Sync:
                            StartSyncTimer();
                            m_currentTimerType = TimerType.Sync;
                            break;
                    }
                }
            }
        }

        #region You can't use these

        private void StartOutlookSyncTimer()
        {
        }

        private void StopUseOutlookSyncTimer()
        {
        }

        #endregion

        private void StartSyncTimer()
        {
            // Each timer is created only if it does not exist yet, so calling StartSyncTimer twice
            // does not add a second Elapsed handler.
            if(m_syncPriorityTimer == null)
            {
                m_syncPriorityTimer = new System.Timers.Timer();
                m_syncPriorityTimer.Elapsed += OnSyncPriorityTimerElapsed;
                m_syncPriorityTimer.Enabled = true;
                // Settings hold minutes, and the timer needs milliseconds. For example, a priority
                // interval of 5 gives 5*60*1000 = 300000 ms.
                m_syncPriorityTimer.Interval = ConnectorSettings.Instance.SynchronizePrioritySyncInterval*60*1000;
            }

            if(m_syncStandardTimer == null)
            {
                m_syncStandardTimer = new System.Timers.Timer();
                m_syncStandardTimer.Elapsed += OnSyncStandardTimerElapsed;
                m_syncStandardTimer.Enabled = true;
                m_syncStandardTimer.Interval = ConnectorSettings.Instance.SynchronizeStandardSyncInterval*60*1000;
            }
        }

        private void StopSyncTimer()
        {
            // Each timer is detached, disposed and set to null, so a later StartSyncTimer builds
            // fresh timers. RefreshSettings depends on these fields not being null.
            if(m_syncPriorityTimer != null)
            {
                m_syncPriorityTimer.Elapsed -= OnSyncPriorityTimerElapsed;
                m_syncPriorityTimer.Dispose();
                m_syncPriorityTimer = null;
            }

            if(m_syncStandardTimer != null)
            {
                m_syncStandardTimer.Elapsed -= OnSyncStandardTimerElapsed;
                m_syncStandardTimer.Dispose();
                m_syncStandardTimer = null;
            }
        }
        
        private void StartFolderSyncTimer()
        {
            // An existing folder timer is torn down first, so restarting never leaves two timers
            // queuing folder syncs.
            if(m_folderSyncTimer != null)
            {
                StopFolderSyncTimer();
            }

            m_folderSyncTimer = new System.Timers.Timer();
            m_folderSyncTimer.Elapsed += OnFolderSyncTimerElapsed;
            m_folderSyncTimer.Enabled = true;
            // Settings hold minutes. For example, 30 gives 30*60*1000 = 1800000 ms between
            // FolderSynchronization requests.
            m_folderSyncTimer.Interval = ConnectorSettings.Instance.SynchronizeFolderStructureInterval*60*1000;
        }

        private void StopFolderSyncTimer()
        {
            if(m_folderSyncTimer != null)
            {
                // Stops the timer before detaching the handler and disposing it.
                m_folderSyncTimer.Stop();
                m_folderSyncTimer.Elapsed -= OnFolderSyncTimerElapsed;
                m_folderSyncTimer.Dispose();
                m_folderSyncTimer = null;
            }
        }

        /// <summary>
        /// Creates queues
        /// </summary>
        private void CreateQueues()
        {
            // Both events start unsignaled. Each Set wakes one waiting worker and then resets
            // itself.
            m_waitForRequest = new AutoResetEvent(false);
            m_waitForOutlookRequest = new AutoResetEvent(false);

            // create queues
            m_requestQueue = new RequestQueue();
            // The queues signal new work through these handlers, which set the matching event so
            // an idle worker wakes without waiting for its timeout.
            m_requestQueue.NewItemAdded += OnRequestQueueNewItemAdded;

            m_outlookRequestQueue = new FolderBasedQueue<IRequest>();
            m_outlookRequestQueue.NewItemAdded += OnOutlookRequestQueueNewItemAdded;
        }

        /// <summary>
        /// Destroys queues
        /// </summary>
        private void DestroyQueues()
        {
            // Closes the request queue, seals the Outlook queue and detaches both handlers.
            // Dispose calls it after the IMAP clients are released.
            if(m_requestQueue != null)
            {
                m_requestQueue.Close();
                m_requestQueue.NewItemAdded -= OnRequestQueueNewItemAdded;
            }

            if(m_outlookRequestQueue != null)
            {
                m_outlookRequestQueue.Seal();
                m_outlookRequestQueue.NewItemAdded -= OnOutlookRequestQueueNewItemAdded;
            }
        }

        /// <summary>
        /// Outlook requests have been added
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnOutlookRequestQueueNewItemAdded(object sender, EventArgs args)
        {
            // Wakes DoOutlookController when it is waiting on an empty queue.
            m_waitForOutlookRequest.Set();
        }

        /// <summary>
        /// Requests have been added
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnRequestQueueNewItemAdded(object sender, EventArgs args)
        {
            // Wakes DoIncomingRequestProcessor when it is waiting on an empty or closed queue.
            m_waitForRequest.Set();
        }

        /// <summary>
        /// Initializes core services
        /// </summary>
        /// <param name="loader"></param>
        /// <param name="folderManager"></param>
        /// <param name="itemManager"></param>
        public void Initialize(ILoader loader, FolderManager folderManager, ItemManager itemManager)
        {
            // The loader, managers, queues and IMAP clients are assigned first because
            // OfflineStateChange, called just below, uses m_loader, m_requestQueue and both
            // clients.
            m_loader = loader;
            m_folderManager = folderManager;
            m_itemManager = itemManager;
            // Items reported as expired by the item manager become IntegrityCheck requests.
            m_itemManager.ItemExpired += OnItemIntegrityCheckFailed;
            CreateQueues();

            m_asyncIMAPClient = new ImapClient(ImapClient.ClientMode.Async);
            m_syncIMAPClient = new ImapClient(ImapClient.ClientMode.Sync);

            bool isOffline;

            try
            {
                // OfflineStateChange already opens or closes the queue and starts or stops the
                // clients to match the session. The branch below applies the same offline flag
                // once more.
                isOffline = RdoSessionManager.Instance.GetSession().Offline;
                OfflineStateChange();
            } catch(Exception e)
            {
                DoLog(LogLevel.Error, e.Message);
                // If the session cannot be read, the connector proceeds as online.
                isOffline = false;
            }

            if(!isOffline)
            {
                StartImapClients();
                m_requestQueue.Open();
            } else
            {
                StopImapClients();
                m_requestQueue.Close();
            }

            // The read receipt sender uses the database opened by the earlier setup call.
            m_readReceiptsSender = new ReadReceiptsSender(m_database, m_loader);

            InitializeSync();

            //create worker threads
            AddWorkerThreadHandlers("INCREQ_PROC", DoIncomingRequestProcessor);
            // Registers the two worker loops: one for incoming requests and one that applies
            // results to the mailbox.
            AddWorkerThreadHandlers("OU_CONTROLL", DoOutlookController);

            //nastartuj POP3 server
            InitializePop3Server();

            //nastartuj SMTP server
            InitializeSmtpServer();

            // Provisions are bound to this core and the database in every case, but they are
            // started only when online. OfflineStateChange starts and stops them later.
            ProvisionsManager.Instance.Initialize(this, m_database);
            if(!isOffline)
            {
                ProvisionsManager.Instance.Start();
            }
        }

        /// <summary>
        /// Called when it was detected some item integrity check in outlook failed
        /// </summary>
        private void OnItemIntegrityCheckFailed(object sender, ItemIntegrityCheckEventArgs e)
        {
            // Routed through the normal request queue, so the check runs on the incoming request
            // worker.
            EnqueueRequest(new IntegrityCheck(e.Item));
        }

        /// <summary>
        /// Refreshes the timer interval. This is called, if settings of the connector have been changed
        /// </summary>
        public void RefreshSettings()
        {
            // With the Outlook scheme selected, nothing is changed. Otherwise the three intervals
            // are compared with settings and rewritten only when they differ, which assumes all
            // three timers exist. For example, a standard interval changed to 10 gives 600000 ms.
            if(!ConnectorSettings.Instance.UseOutlookSyncTime)
            {
                if(ConnectorSettings.Instance.SynchronizePrioritySyncInterval*60*1000 != m_syncPriorityTimer.Interval)
                {
                    m_syncPriorityTimer.Interval = ConnectorSettings.Instance.SynchronizePrioritySyncInterval*60*1000;
                }

                if(ConnectorSettings.Instance.SynchronizeStandardSyncInterval*60*1000 != m_syncStandardTimer.Interval)
                {
                    m_syncStandardTimer.Interval = ConnectorSettings.Instance.SynchronizeStandardSyncInterval*60*1000;
                }

                if(ConnectorSettings.Instance.SynchronizeFolderStructureInterval*60*1000 != m_folderSyncTimer.Interval)
                {
                    m_folderSyncTimer.Interval = ConnectorSettings.Instance.SynchronizeFolderStructureInterval*60*1000;
                }
            }
        }

        /// <summary>
        /// Returns the loader
        /// </summary>
        /// <returns></returns>
        public ILoader GetLoader()
        {
            return m_loader;
        }

        /// <summary>
        /// Returns the database
        /// </summary>
        /// <returns></returns>
        public Database GetDatabase()
        {
            return m_database;
        }

        /// <summary>
        /// Returns the read receipts sender
        /// </summary>
        /// <returns></returns>
        public ReadReceiptsSender GetReadReceiptSender()
        {
            return m_readReceiptsSender;
        }

        /// <summary>
        /// Destroy database
        /// </summary>
        public void DestroyDatabase()
        {
            // Closes the database and drops the reference, so later calls that use m_database find
            // null.
            if(m_database != null)
            {
                m_database.Close();
                m_database = null;
            }
        }

        /// <summary>
        /// Deletes the database file
        /// </summary>
        public void DeleteDB()
        {
            // The database is opened before its file is deleted, and m_database must be non-null
            // for this call.
            m_database.Open();
            m_database.DeleteDB();
        }

        public void ShutDown()
        {
            // The abort flag is set first, so both worker loops leave at their next check.
            // ReleaseQueues then wakes them from any wait.
            m_abort = true;

            ProvisionsManager.Instance.Stop();
            ProvisionsManager.Instance.Destroy();

            // Closing the queues and setting both events releases workers blocked in WaitOne, so
            // they see the abort flag within one loop pass.
            ReleaseQueues();
            StopFolderSyncTimer();

            DoLog(LogLevel.Info, "Stop folder sync");

            if(m_folderSync != null)
            {
                m_folderSync.Stop();
            }

            // Interval timers are removed before item sync stops, so an Elapsed event firing late
            // does not queue new work against a stopped synchronizer.
            StopSyncTimer();

            DoLog(LogLevel.Info, "Stop item sync");
            if(m_itemSync != null)
            {
                m_itemSync.Stop();
            }

            DoLog(LogLevel.Info, "Stop master core");
            // Stops the worker threads managed by the base class.
            Stop();

            DoLog(LogLevel.Info, "Destroying IMAP clients");
            StopImapClients();

            // stop POP3 server
            DoLog(LogLevel.Info, "Stop POP3 server");
            // Each server's handler is detached before the server stops.
            Pop3Server.Instance.SyncRequest -= OnInstanceSyncRequest;
            Pop3Server.Instance.Stop();

            // stop SMTP server
            DoLog(LogLevel.Info, "Stop SMTP server");
            SmtpServer.Instance.SyncRequest -= OnInstanceSyncRequest;
            SmtpServer.Instance.Stop();

            if(m_itemManager != null)
            {
                // Detached last, so expiry notifications arriving during shutdown still find a
                // live queue.
                m_itemManager.ItemExpired -= OnItemIntegrityCheckFailed;
            }
        }

        /// <summary>
        /// Returns true if it's possible to move/copy of the selected folder
        /// </summary>
        public bool CanPerformFolderMove(string sourceEntry, string targetEntry)
        {
            // A source folder that is unknown to the database allows the move. A known one must
            // allow deletion and must not be shared by or with the user. For example, a SharedWith
            // folder with CanDeleteFolder true is still refused.
            Folder source = m_folderCache.Get(sourceEntry);
            if(source != null && !source.CanDeleteFolder)
            {
                return false;
            }

            if(source != null)
            {
                if(source.ShareType == ShareType.SharedByMe || source.ShareType == ShareType.SharedWith)
                {
                    return false;
                }
            }

            // An empty target means only the source is checked. An unknown target allows the move.
            if(!string.IsNullOrEmpty(targetEntry))
            {
                Folder target = m_folderCache.Get(targetEntry);
                if(target != null && !target.CanAddFolder)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true if it's possible to move/copy of the selected item
        /// </summary>
        public bool CanPerformItemMove(string sourceEntry, string targetEntry, bool userIsCreator)
        {
            Folder source = m_folderCache.Get(sourceEntry);
            // The creator of an item may move it even when the folder forbids deleting items.
            // Unknown folders do not block the move.
            if(source != null && !source.CanDeleteItem && !userIsCreator)
            {
                return false;
            }

            if(!string.IsNullOrEmpty(targetEntry))
            {
                Folder target = m_folderCache.Get(targetEntry);
                if(target != null && !target.CanAddItem)
                {
                    return false;
                }
            }

            return true;
        }

        public bool CanAddFile(string entry)
        {
            // Files may be added only to a folder the database knows whose default type is
            // Shortcut.
            Folder target = m_folderCache.Get(entry);
            if(target == null)
            {
                return false;
            }

            return target.DefaultFolderType == DefaultFolderType.Shortcut;
        }

        public bool ItemsFullyDownloaded(List<string> selectedIds)
        {
            // An empty selection counts as fully downloaded without a database query.
            if(selectedIds.Count == 0)
            {
                return true;
            }

            // Returns false on the first item that is not fully downloaded. Only the items the
            // database returns are checked.
            List<Item> items = m_database.GetItemsGlobal(selectedIds);
            foreach(Item item in items)
            {
                if(!item.FullyDownloaded)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Enqueues the request
        /// </summary>
        public void EnqueueRequest(IRequest request)
        {
            // Adds a normal request to the queue drained by DoIncomingRequestProcessor.
            m_requestQueue.Enqueue(request);
        }

        /// <summary>
        /// Enqueues a priority request
        /// </summary>
        /// <param name="request"></param>
        public void EnqueuePriorityRequest(IRequest request)
        {
            // Adds a request through the queue's priority path.
            m_requestQueue.EnqueuePriority(request);
        }

        /// <summary>
        /// Gets a folder from entry id
        /// </summary>
        /// <param name="entryId">entry id of a folder</param>
        /// <returns>folder</returns>
        public Folder GetFolderFromEntryId(string entryId)
        {
            // Reads the database directly, bypassing FolderCache, so the result is never up to a
            // second old.
            return m_database.GetFolder(entryId);
        }

        /// <summary>
        /// Gets number of settings stored in database
        /// </summary>
        /// <returns></returns>
        public int GetSettingsCount()
        {
            // With no database open, the count is 0, so SettingsIsEmpty reports true.
            if(m_database != null)
            {
                return m_database.GetSettingsCount();
            }

            return 0;
        }

        /// <summary>
        /// Returns true if the settings table is empty - default settings are not saved
        /// </summary>
        /// <returns></returns>
        public bool SettingsIsEmpty()
        {
            return GetSettingsCount() == 0;
        }

        /// <summary>
        /// Sets the folder to outlook queue - folder the connector is currently working with, open in outlook
        /// </summary>
        /// <param name="folderEntryId"></param>
        public void SetFolder(string folderEntryId)
        {
            // The folder currently worked with is passed to the Outlook queue and to both IMAP
            // clients.
            m_outlookRequestQueue.SetFolder(folderEntryId);
            m_asyncIMAPClient.SetFolder(folderEntryId);
            m_syncIMAPClient.SetFolder(folderEntryId);
        }
        #endregion
        #region Protected methods
        public void ThreadPoolOperator(Action action)
        {
            // Despite the name, each call starts a new dedicated background thread through
            // RunThread rather than using the thread pool.
            RunThread(new Thread(() => { action(); }));
        }

        public void ThreadPoolOperator(Action<object> action, object input)
        {
            // When input is null, RunThread starts the thread without an argument, and the action
            // then receives null.
            RunThread(new Thread(s => { action(s); }), input);
        }

        /// <summary>
        /// Outlook controller for add/update actions
        /// </summary>
        protected void DoOutlookController()
        {
            // Reads the session state once at thread start, so status, queue and clients match the
            // session before any work is taken.
            OfflineStateChange();

            while(!m_abort)
            {
                try
                {
                    // Takes work only while the queue has items and is not sealed. A sealed queue,
                    // as after ShutDown, sends the loop into the bounded wait until m_abort stops
                    // it.
                    if(!m_outlookRequestQueue.IsEmpty && !m_outlookRequestQueue.IsSealed)
                    {
                        IRequest request = m_outlookRequestQueue.Dequeue();
                        if(request != null)
                        {
                            DispatchOutlookRequest(request);
                            // Pauses for ProcessingSleep after each applied batch.
                            Thread.Sleep(ConnectorSettings.Instance.ProcessingSleep);
                        }
                    } else
                    {
                        // Waits at most m_maxWaitForOutlookRequest (1000 ms), so the loop checks
                        // m_abort at least once a second even when no event arrives.
                        m_waitForOutlookRequest.WaitOne(m_maxWaitForOutlookRequest);
                    }
                } catch(System.Exception e)
                {
                    // Errors are logged and shown through the loader, and the loop continues with
                    // the next request. CallOutlookControllerAction rethrows its errors to land
                    // here.
                    Logger.Instance.WriteLog(string.Format("EXCEPTION  DoOutlookController {0} {1}", e.Message, e.StackTrace));

                    m_loader.DisplayError(e.Message, e.StackTrace);
                }
            }

            Logger.Instance.WriteLog(string.Format("DoOutlookController abort {0}", m_abort));

            if(m_abort)
            {
                Logger.Instance.WriteLog(string.Format("DoOutlookController terminated"));
            }
        }

        /// <summary>
        /// Requests processing
        /// </summary>
        protected void DoIncomingRequestProcessor()
        {
            // Before serving requests, runs the database consistency check and then the
            // initial-run check. If the initial-run check fails, a message is shown and the worker
            // ends, so no request is processed for the rest of the session.
            try
            {
                Logger.Instance.WriteLog(string.Format("Checking DB consistency"));
                CheckDBConsistence();

                Logger.Instance.WriteLog(string.Format("Checking initial run"));
                if(CheckInitialRun() == false)
                {
                    Logger.Instance.WriteLog(string.Format("Checking initial run failed"));
                    m_loader.ShowMessageBox("Critical error", "Sync is terminating");
                    return;
                }

                Logger.Instance.WriteLog(string.Format("Starting INC_REQ thread"));
                while(!m_abort)
                {
                    try
                    {
                        // Requests are taken only while the queue is open. Offline, the queue is
                        // closed and the thread only waits.
                        if(!m_requestQueue.IsEmpty && m_requestQueue.IsOpened)
                        {
                            // While the flag is set, each dequeue is preceded by a check for an
                            // expired server password. The first time one is found, the change
                            // dialog opens and the flag is cleared, so the dialog appears once per
                            // session.
                            if(m_serverRequestPassChangeFirstControl)
                            {
                                if(!ConnectorSettings.Instance.IsServerPasswordExpirationDisabled)
                                {
                                    if(m_syncIMAPClient.IsPasswordExpired)
                                    {
                                        Thread.Sleep(500);
                                        ServiceProvider.Instance.GuiProvider.ChangePasswordExpired();
                                        m_serverRequestPassChangeFirstControl = false;
                                    }
                                }
                            }

                            // Requests are dispatched one at a time on this thread, so the
                            // handlers they reach never run concurrently with each other.
                            IRequest request = m_requestQueue.Dequeue();
                            if(request != null)
                            {
                                Logger.Instance.WriteLog(LogLevel.Info, "Dispatching request");
                                DispatchRequest(request);
                            }
                        } else
                        {
                            // Bounded wait, so the loop checks m_abort at least once every 1000
                            // ms.
                            m_waitForRequest.WaitOne(m_maxWaitForRequest);
                        }
                    } catch(ThreadAbortException)
                    {
                        // An abort raised inside the loop is logged, and the loop then goes back
                        // to its m_abort check.
                        Logger.Instance.WriteLog("Incoming queue is being aborted");
                    } catch(System.Exception e)
                    {
                        // Errors raised after shutdown has begun are not shown to the user.
                        if(!m_abort)
                        {
                            Logger.Instance.WriteLog(string.Format("EXCEPTION  DoIncomingRequestProcessor {0} {1}", e.Message, e.StackTrace));
                            m_loader.DisplayError(e.Message, e.StackTrace);
                        }
                    }
                }
            }
            catch(ThreadAbortException)
            {
                Logger.Instance.WriteLog("Incoming queue is being aborted");
            }
            catch(System.Exception e)
            {
                // Also covers failures in the consistency and initial-run checks. These end the
                // worker, because they happen outside the loop.
                if(!m_abort)
                {
                    Logger.Instance.WriteLog(string.Format("EXCEPTION  DoIncomingRequestProcessor {0} {1}", e.Message, e.StackTrace));
                    m_loader.DisplayError(e.Message, e.StackTrace);
                }
            }

            Logger.Instance.WriteLog(string.Format("DoIncomingRequestProcessor abort {0}", m_abort));

            if(m_abort)
            {
                Logger.Instance.WriteLog(string.Format("DoIncomingRequestProcessor terminated"));
            }
        }
        #endregion
        #region Private methods
        private void RunThread(Thread thread)
        {
            RunThread(thread, null);
        }

        private void RunThread(Thread thread, object inputArgs)
        {
            // The apartment state has to be set before Start. The thread is a background thread,
            // so it does not keep the process alive when the add-in closes.
            thread.SetApartmentState(ApartmentState.MTA);
            thread.IsBackground = true;
            thread.Name = "Batch operator";
            if(inputArgs == null)
            {
                thread.Start();
            } else
            {
                thread.Start(inputArgs);
            }
        }

        /// <summary>
        /// Release queue
        /// </summary>
        private void ReleaseQueues()
        {
            // Closes and seals the queues and signals both events, waking blocked workers without
            // unsubscribing anything. DestroyQueues does the unsubscribing.
            if(m_requestQueue != null)
            {
                m_requestQueue.Close();
            }

            if(m_waitForRequest != null)
            {
                m_waitForRequest.Set();
            }

            if(m_outlookRequestQueue != null)
            {
                m_outlookRequestQueue.Seal();
            }

            if(m_waitForOutlookRequest != null)
            {
                m_waitForOutlookRequest.Set();
            }
        }

        /// <summary>
        /// Called when the account status has been changed - offline/online
        /// </summary>
        public void OfflineStateChange()
        {
            // Called at Initialize, at DoOutlookController start and on session state changes. It
            // reads the session's offline flag and either winds down network work or restarts it.
            try
            {
                DoLog(LogLevel.Info, "Changing status - offline/online");
                // The status is written directly to the field here, not through the locked
                // CurrentConnectorStatus setter.
                m_connectorStatus = RdoSessionManager.Instance.GetSession().Offline ? ConnectorStatus.Offline : ConnectorStatus.Online;

                if(m_connectorStatus == ConnectorStatus.Offline)
                {
                    DoLog(LogLevel.Info, "Changing status - showing dialog");
                    // The going-offline dialog stays visible while the queue closes and the IMAP
                    // clients stop, and it is hidden afterwards.
                    m_loader.ShowGoingOffline();

                    DoLog(LogLevel.Info, "Changing status - closing queue");
                    m_requestQueue.Close();

                    DoLog(LogLevel.Info, "Changing status - destroying imap clients");
                    StopImapClients();

                    DoLog(LogLevel.Info, "Changing status - hiding dialog");
                    m_loader.HideGoingOffline();

                    DoLog(LogLevel.Info, "Changing status - suspending updates");
                    UpdateManager.Instance.Suspend();

                    DoLog(LogLevel.Info, "Changing status - suspending provisions");
                    ProvisionsManager.Instance.Stop();

                    m_loader.GoToOffline();
                } else
                {
                    // Coming back online runs the offline steps in reverse: clients, queue,
                    // updates, provisions.
                    m_loader.GoFromOffline();

                    DoLog(LogLevel.Info, "Changing status - creating imap clients");
                    StartImapClients();

                    DoLog(LogLevel.Info, "Changing status - opening queue");
                    m_requestQueue.Open();

                    DoLog(LogLevel.Info, "Changing status - resuming updates");
                    UpdateManager.Instance.Resume();

                    DoLog(LogLevel.Info, "Changing status - resuming provisions");
                    ProvisionsManager.Instance.Start();

                    // A folder sync is queued after reconnecting, so changes made while offline
                    // are picked up.
                    EnqueueRequest(new FolderSynchronization());
                }
            } catch(Exception e)
            {
                DoLog(LogLevel.Error, e.Message);
            }
        }

        private void OnSyncPriorityTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Priority timer tick: queues a priority item sync.
            EnqueueRequest(new ItemSynchronization(ItemSynchronization.SyncType.Priority));
        }

        private void OnSyncStandardTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Standard timer tick: queues a standard item sync.
            EnqueueRequest(new ItemSynchronization(ItemSynchronization.SyncType.Standard));
        }

        /// <summary>
        /// Called when SMTP/POP3 server processes had been finished and new items are present on the server
        /// </summary>
        private void OnInstanceSyncRequest(object sender, EventArgs e)
        {
            // Queues a priority item sync whenever the local POP3 or SMTP server reports new items
            // on the server.
            EnqueueRequest(new ItemSynchronization(ItemSynchronization.SyncType.Priority));
        }

        /// <summary>
        /// Called whenever the folder sync timer elapsed
        /// </summary>
        private void OnFolderSyncTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Folder timer tick: queues a folder structure sync.
            EnqueueRequest(new FolderSynchronization());
        }

        /// <summary>
        /// Dispatches the request
        /// </summary>
        private void DispatchRequest(IRequest request)
        {
            // Picks the handler by the request's runtime type. A request of any other type is
            // dropped without logging.
            if(request is FolderSynchronization)
            {
                CallFolderSynchronization();
            } else if(request is ItemSynchronization)
            {
                CallItemSynchronization((ItemSynchronization) request);
            } else if(request is PropertySynchronization)
            {
                CallPropertySynchronization((PropertySynchronization) request);
            } else if(request is ItemCopy)
            {
                CallItemCopy((ItemCopy) request);
            } else if(request is HandleEvent)
            {
                // CallHandleEvent may pull other requests out of the queue while batching events.
                // Those are dispatched here right away, before anything still in the queue.
                List<IRequest> leftRequests = CallHandleEvent((HandleEvent)request);
                foreach(var leftRequest in leftRequests)
                {
                    this.DispatchRequest(leftRequest);
                }
            } else if(request is Unsubscribe)
            {
                CallUnsubscribe((Unsubscribe) request);
            } else if(request is ClearIgnoreList)
            {
                CallClearIgnoreList((ClearIgnoreList) request);
            } else if(request is IntegrityCheck)
            {
                CallIntegrityCheck((IntegrityCheck) request);
            } else if(request is ApplyThreshold)
            {
                CallApplyThreshold((ApplyThreshold) request);
            }
        }

        /// <summary>
        /// Dispatches the request
        /// </summary>
        private void DispatchOutlookRequest(IRequest request)
        {
            // Only OutlookControllerAction requests are acted on, and any other type is ignored.
            if(request is OutlookControllerAction)
            {
                CallOutlookControllerAction((OutlookControllerAction) request);
            }
        }

        /// <summary>
        /// Processes reason of Outlook fail when synchronizing items
        /// </summary>
        private void ProcessReason(Item item)
        {
            // A failed item in Sent Items that already exists on the server is deleted through
            // item sync.
            if(item.CurrentItemState == ItemState.Failure)
            {
                if(item.ParentFolder != null && item.ParentFolder.DefaultFolderType == DefaultFolderType.SentItems)
                { 
                    if(item.FailReason == ItemFailReason.ItemAlreadyExists)
                    {
                        Logger.Instance.WriteLog(LogLevel.Info, string.Format("Item {0} deleted, UID: {1}, because it already exists on the server", item.EntryID, item.Uid));
                        this.m_itemSync.DeleteItem(item);
                    }
                }
            }
        }

        private void CallOutlookControllerAction(OutlookControllerAction action)
        {
            try
            {
                // RemoteAdd and RemoteUpdate record server uploads. The default case writes
                // downloaded items into the mailbox.
                switch(action.AType)
                {
                    case OutlookControllerAction.ActionType.RemoteAdd:
                        {
                            foreach(Item item in action.SyncedItems)
                            {
                                if(item.CurrentItemState == ItemState.Failure)
                                {
                                    // A failed upload is reported to item sync and checked for the
                                    // Sent Items duplicate case.
                                    m_itemSync.ItemFailed(item, Items.Enums.ItemSyncTaskFailureCode.ItemAppendFailed);
                                    ProcessReason(item);
                                }
                                else
                                {
                                    // Only items that received a server UID (greater than 0) are
                                    // written to the database, but every successful item is marked
                                    // completed.
                                    if(item.Uid > 0)
                                    {
                                        m_database.AddItem(item);
                                    }

                                    m_itemSync.ItemCompleted(item);
                                }
                            }
                        }
                        break;
                    case OutlookControllerAction.ActionType.RemoteUpdate:
                        {
                            foreach(Item item in action.SyncedItems)
                            {
                                if(item.CurrentItemState == ItemState.Failure)
                                {
                                    m_itemSync.ItemFailed(item, Items.Enums.ItemSyncTaskFailureCode.ItemAppendUpdateFailed);
                                }
                                else
                                {
                                    if(item.Uid > 0)
                                    {
                                        m_database.UpdateItem(item);
                                    }

                                    m_itemSync.ItemCompleted(item);
                                }
                            }
                        }
                        break;
                    default:
                        {
                            Logger.Instance.WriteLog(string.Format("REQUEST to add items: {0}", action.SyncedItems.Count));

                            foreach(Item item in action.SyncedItems)
                            {
                                // An item with no entry id is new to the mailbox. Otherwise it
                                // replaces an existing item, whose previous entry id is kept for
                                // the database update.
                                bool isNew = string.IsNullOrEmpty(item.EntryID);
                                string prevEntryId = item.EntryID;

                                if(item.CurrentItemState == ItemState.Failure)
                                {
                                    Logger.Instance.WriteLog("Outlook controller action - processing Failure");
                                    // Failures are mapped to a sync failure code and the item is
                                    // skipped. Any reason other than too large or already deleted
                                    // counts as a download failure.
                                    switch(item.FailReason)
                                    {
                                        case ItemFailReason.MessageTooLarge:
                                            m_itemSync.ItemFailed(item, Items.Enums.ItemSyncTaskFailureCode.MessageTooLarge);
                                            break;
                                        case ItemFailReason.MessageAlreadyDeleted:
                                            m_itemSync.ItemFailed(item, Items.Enums.ItemSyncTaskFailureCode.MessageAlreadyDeleted);
                                            break;
                                        default:
                                            m_itemSync.ItemFailed(item, Items.Enums.ItemSyncTaskFailureCode.ItemDownloadFailed);
                                            break;
                                    }

                                    continue;
                                }

                                Logger.Instance.WriteLog(string.Format("Outlook controller action default 0 (start) {0}", item.Uid));
                                if(!isNew)
                                {
                                    // Before an existing item is rewritten, its entry id is pushed
                                    // onto the ignore list. CallHandleEvents then skips the change
                                    // events the write causes, except deletes.
                                    m_itemManager.PushIgnoredEntryId(new ExpirableItem(item));
                                }

                                // A true result means the item was written to the mailbox. On
                                // false, the UID is recorded as ignored for the folder and the
                                // failure is reported.
                                if(m_itemManager.AddItem(item))
                                {
                                    Logger.Instance.WriteLog(string.Format("Outlook controller action default 1 (adding item) {0}", item.Uid));
                                    Logger.Instance.WriteLog(LogLevel.Info, string.Format("Adding item {0}, {1} in folder {2}", item.EntryID, item.Uid, item.ParentFolder.FullPath));

                                    if(isNew)
                                    {
                                        // New items go through a batched fast insert that also
                                        // sets permissions. Existing items are updated under their
                                        // previous entry id.
                                        FastAddItemAndSetPermissions fastAddOperation = new FastAddItemAndSetPermissions(m_database, 10);
                                        fastAddOperation.FastAdd(item);
                                    } else
                                    {
                                        m_database.UpdateItem(item, prevEntryId);
                                    }

                                    Logger.Instance.WriteLog(string.Format("Outlook controller action default 2 (item added) {0}", item.Uid));
                                    m_itemSync.ItemCompleted(item);
                                }
                                else
                                {
                                    m_database.AddIgnoredEntry(item.ParentFolder, item.Uid);
                                    NotificationCenter.Instance.ItemIgnored(item.ParentFolder);
                                    Logger.Instance.WriteLog(string.Format("Outlook controller action default 2 (item failed, ignoring) {0}", item.Uid));
                                    m_itemSync.ItemFailed(item, Items.Enums.ItemSyncTaskFailureCode.AddingItemToOutlookFailed);
                                }

                                Logger.Instance.WriteLog(string.Format("Outlook controller action default 3 (end) {0}", item.Uid));
                            }
                        }
                        break;
                }
            } catch(Exception ex)
            {
                DoLog(LogLevel.Error, string.Format("Exception in CallOutlookControllerAction {0}", ex.Message));
                // Rethrown after logging, so DoOutlookController also logs it and shows it to the
                // user.
                throw;
            } finally
            {
                // Every item in the action is cleaned whether it succeeded, failed or threw.
                foreach(Item item in action.SyncedItems)
                {
                    item.Clean();
                }
            }
        }

        /// <summary>
        /// Calls the folder synchronization
        /// </summary>
        private void CallFolderSynchronization()
        {
            Logger.Instance.WriteLog(string.Format("Folder sync call"));
            // Starts folder sync on the incoming request worker.
            m_folderSync.Start();
        }

        /// <summary>
        /// Calls the threshold application
        /// </summary>
        private void CallApplyThreshold(ApplyThreshold threshold)
        {
            try
            {
                // The Custom threshold setting applies the threshold to all items.
                // MessageSyncThreshold supplies the limit passed to the database query.
                bool applyThresholdForAll = ConnectorSettings.Instance.DownloadThresholdSettings == ConnectorSettings.ThresholdSettings.Custom;
                int downloadThreshold = ConnectorSettings.Instance.MessageSyncThreshold;

                // Collects the outlook ids the database reports as not downloaded under these
                // settings.
                List<string> notDownloadedOutlookIds = m_database.GetNotDownloadedItems(applyThresholdForAll, downloadThreshold);

                if(notDownloadedOutlookIds.Count > 0)
                {
                    NotificationCenter.Instance.AddNotificationLog(new NotificationLog(Setup.Core.Tools.SafeStringFormat(Localizer.Instance.GetText("NOTIFICATION_INFO_APPLY_THRESHOLD"), notDownloadedOutlookIds.Count), null, NotificationLog.NotificationTypes.Information));

                    foreach(string outlookId in notDownloadedOutlookIds)
                    {
                        // Each matching item gets a forced property sync, queued behind the
                        // requests already waiting. For example, 3 ids give a notification with
                        // the count 3 and three requests.
                        this.EnqueueRequest(new PropertySynchronization(outlookId, true));
                    }
                }
                else
                {
                    NotificationCenter.Instance.AddNotificationLog(new NotificationLog(Localizer.Instance.GetText("NOTIFICATION_INFO_APPLY_THRESHOLD_NONE"), null, NotificationLog.NotificationTypes.Information));
                }
            }
            catch(Exception e)
            {
                Logger.Instance.WriteException("Unable to apply threshold", e);
            }
        }

        /// <summary>
        /// Calls integrity check operation
        /// </summary>
        /// <param name="request"></param>
        private void CallIntegrityCheck(IntegrityCheck request)
        {
            try
            {
                // Compares an item whose cached state expired with the live mail and queues
                // HandleEvent requests for whatever differs. A missing mail is queued as a delete.
                bool repairNeeded = false;

                Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] triggered"));
                ExpirableItem item = request.Item;
                RDOMail mail = m_itemManager.GetMessageFromID(item.EntryId);
                if(mail != null)
                {
                    Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] Step 0"));
                    // The parent id and current flags are read before the COM object for the mail
                    // is released.
                    string parentFolder = ((RDOFolder) mail.Parent).EntryID;
                    long newFlags = m_itemManager.GetItemFlag(mail);
                    if(mail != null && Marshal.IsComObject(mail))
                    {
                        Marshal.ReleaseComObject(mail);
                    }

                    if(item.Flags != newFlags)
                    {
                        Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] Step 1"));
                        // Both branches give the mail's current parent, so the change event is
                        // always filed under the folder the mail is now in.
                        string folderEntryId = item.ParentFolderId != parentFolder ? parentFolder : item.ParentFolderId;
                        EnqueueRequest(new HandleEvent(EventType.ItemChange, folderEntryId, item.EntryId, ""));
                        Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] Flags of {0} changed from {1} to {2}, folder {3}", item.Uid, item.Flags, newFlags, folderEntryId));
                        repairNeeded = true;
                    }

                    if(item.ParentFolderId != parentFolder)
                    {
                        Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] Step 2"));
                        // The move event is filed under the stored folder, so it is handled with
                        // the folder the item was known in.
                        EnqueueRequest(new HandleEvent(EventType.ItemMove, item.ParentFolderId, item.EntryId, ""));
                        Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] Folder of {0} changed from {1} to {2}", item.Uid, item.ParentFolderId, parentFolder));
                        repairNeeded = true;
                    }
                }
                else
                {
                    Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] Step 3"));
                    // The mail no longer exists, so a delete event is queued against the stored
                    // folder.
                    EnqueueRequest(new HandleEvent(EventType.ItemDelete, item.ParentFolderId, item.EntryId, ""));
                    Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] Mail was not found: {0}", item.EntryId));
                }

                if(!repairNeeded)
                {
                    Logger.Instance.WriteLog(LogLevel.Info, string.Format("[INTEGRITY CHECK] All is allright"));
                }
            }
            catch(Exception e)
            {
                // Any failure during the check is logged at Info level and the request is dropped.
                Logger.Instance.WriteLog(LogLevel.Info, string.Format("Unable to find expired object: {0}", e.Message));
            }
        }

        /// <summary>
        /// Calls clear ignore list
        /// </summary>
        /// <param name="request"></param>
        private void CallClearIgnoreList(ClearIgnoreList request)
        {
            // Clears the folder's ignored entries and sets HighestModSeq to 0 and LastSyncTime to
            // DateTime.MinValue before saving the folder, so its stored sync markers restart from
            // zero.
            if(request.PopupFolder != null)
            {
                string outlookId = request.PopupFolder.OutlookId;
                Logger.Instance.WriteLog(string.Format("Clearing ignore list {0}", outlookId));
                m_database.ClearIgnoreList(outlookId);
                NotificationCenter.Instance.IgnoreListDeleted(outlookId);
                request.PopupFolder.HighestModSeq = 0;
                request.PopupFolder.LastSyncTime = DateTime.MinValue;
                m_database.UpdateFolder(request.PopupFolder);
            } else
            {
                Logger.Instance.WriteLog(string.Format("Clearing ignore list failed, because popup folder is null"));
            }
        }

        /// <summary>
        /// Calls item synchronization
        /// </summary>
        private void CallItemSynchronization(ItemSynchronization itemSync)
        {
            // Specified syncs the given folder unconditionally. SpecifiedIfSubscribed syncs only
            // an auto-synchronized folder, or a GAL folder when GAL sync is enabled. An unknown or
            // empty entry id does nothing.
            if(itemSync.FolderSyncType == ItemSynchronization.SyncType.Specified || itemSync.FolderSyncType == ItemSynchronization.SyncType.SpecifiedIfSubscribed)
            {
                if(!string.IsNullOrEmpty(itemSync.EntryID))
                {
                    Folder folder = m_database.GetFolder(itemSync.EntryID);
                    if(folder != null)
                    {
                        // && binds tighter than ||, so the GAL test is one alternative on its own:
                        // IsGal together with SynchronizeGals.
                        if(folder.IsAutomaticallySynchronized || itemSync.FolderSyncType == ItemSynchronization.SyncType.Specified || folder.IsGal && ConnectorSettings.Instance.SynchronizeGals)
                        {
                            m_itemSync.SyncItems(folder, itemSync.FullResync ? ItemSync.SynchronizationType.FullSync : ItemSync.SynchronizationType.NormalSync);
                            return;
                        }
                    }
                }
            } else
            {
                // The remaining types sync groups of folders. Read receipts are sent after these
                // group syncs, and only while online.
                switch(itemSync.FolderSyncType)
                {
                    case ItemSynchronization.SyncType.AllSubscribed:
                    {
                        m_itemSync.SyncItems();
                        break;
                    }
                    case ItemSynchronization.SyncType.Priority:
                    {
                        m_itemSync.SyncItems(ItemSync.SynchronizeItemsKind.PrioritySync);
                        break;
                    }
                    case ItemSynchronization.SyncType.Standard:
                    {
                        m_itemSync.SyncItems(ItemSync.SynchronizeItemsKind.StandardSync);
                        break;
                    }
                }

                if(ConnectorSettings.Instance.ReadReceiptHandle && m_connectorStatus == ConnectorStatus.Online)
                {
                    m_readReceiptsSender.Send();
                }
            }
        }

        /// <summary>
        /// Calls property synchronization
        /// </summary>
        private void CallPropertySynchronization(PropertySynchronization propertySync)
        {
            // Syncs a single item by entry id, with Force passed through. An empty id is ignored.
            if(!string.IsNullOrEmpty(propertySync.EntryID))
            {
                m_itemSync.SyncItem(propertySync.EntryID, propertySync.Force);
            }
        }

        /// <summary>
        /// Calls item copy
        /// </summary>
        private void CallItemCopy(ItemCopy itemCopy)
        {
            // Passes the target folder, the items and the move flag straight to item sync.
            m_itemSync.HandleItemCopy(itemCopy.TargetFolderID, itemCopy.Items, itemCopy.Move);
        }

        /// <summary>
        /// Calls unsubscribe
        /// </summary>
        /// <param name="unsubscribe"></param>
        private void CallUnsubscribe(Unsubscribe unsubscribe)
        {
            // The operation runs on its own, and completion is reported through
            // OperationCompleted.
            m_subscribeContactOperation = new SubscribeContact(new List<Subscription> {unsubscribe.Subscription}, true, false);
            m_subscribeContactOperation.OperationCompleted += OnSubscribeContactOperationCompleted;
            m_subscribeContactOperation.Start();
        }

        /// <summary>
        /// SubScribe contact opreaiton has been completed
        /// </summary>
        private void OnSubscribeContactOperationCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            // The handler is detached first, so it runs once for this operation. The field is
            // read, so this assumes no newer unsubscribe has replaced it yet.
            m_subscribeContactOperation.OperationCompleted -= OnSubscribeContactOperationCompleted;

            // we only do folder sync if the operation was successfull - else we don't need anything to worry
            if(m_subscribeContactOperation.IsValid)
            {
                // Queued straight into m_requestQueue, the same queue that EnqueueRequest uses.
                m_requestQueue.Enqueue(new FolderSynchronization());
            }
        }

        private List<IRequest> CallHandleEvent(HandleEvent handleEvent)
        {
            // Groups this event with up to 20 requests taken from the queue, keyed by folder entry
            // id, so each folder's events are handled in one batch. For example, events for
            // folders A, B, A give two batches: A with two events and B with one.
            Dictionary<string, List<HandleEvent>> eventsPerFolder = new Dictionary<string, List<HandleEvent>>();
            eventsPerFolder.Add(handleEvent.FolderEntryID, new List<HandleEvent>{handleEvent});

            int countEvents = 0;
            List<IRequest> leftRequests = new List<IRequest>();
            // The 20-request limit counts every dequeued request, HandleEvent or not.
            while(countEvents < 20 && !m_requestQueue.IsEmpty)
            {
                IRequest eventReq = m_requestQueue.Dequeue();
                if(eventReq is HandleEvent)
                {
                    var he = (HandleEvent)eventReq;
                    var feId = he.FolderEntryID;
                    List<HandleEvent> folderEvents;
                    if(eventsPerFolder.TryGetValue(feId, out folderEvents))
                    {
                        folderEvents.Add(he);
                    }
                    else
                    {
                        folderEvents = new List<HandleEvent>();
                        folderEvents.Add(he);
                        eventsPerFolder.Add(feId, folderEvents);
                    }
                }
                else
                {
                    // Requests that are not events are returned for the caller to dispatch, not
                    // put back into the queue.
                    leftRequests.Add(eventReq);
                }

                ++countEvents;
            }

            foreach(var kv in eventsPerFolder)
            {
                CallHandleEvents(kv.Key, kv.Value);
            }

            return leftRequests;
        }

        private void CallHandleEvents(string folderEntryId, List<HandleEvent> handleEvents)
        {
            Logger.Instance.WriteLog(LogLevel.Info, "[Request] Handling events");
            List<string> evOutlookId = new List<string>();
            List<string> evEntryId = new List<string>();
            List<string> foldersToSync = new List<string>();

            // Batches event rows for the database and writes them at Flush.
            FastAddHandleEvent fastAdd = new FastAddHandleEvent(m_database, 10);

            foreach(HandleEvent evt in handleEvents)
            {
                RDOMail mail = null;
                RDOUserProperties userProperties = null;
                RDOUserProperty propDownloaded = null;
                RDOUserProperty propOrigEntry = null;

                // Events on ignored entry ids are dropped, except deletes.
                if(m_itemManager.IsIgnoredEntryId(evt.ItemEntryID) && evt.EvnType != EventType.ItemDelete)
                {
                    Logger.Instance.WriteLog("Skipping handling " + evt.FolderEntryID + " HandleEvent = " + evt.ItemEntryID);
                    continue;
                }

                // With SynchronizeImmediately on, each folder is queued for one sync after the
                // batch, however many events it had.
                if(ConnectorSettings.Instance.SynchronizeImmediately && !foldersToSync.Contains(evt.FolderEntryID))
                {
                    foldersToSync.Add(evt.FolderEntryID);
                }

                Logger.Instance.WriteLog(string.Format("Handling event in folder {0}, item {1}, type {2}", evt.FolderEntryID, evt.ItemEntryID, evt.EvnType));

                fastAdd.Add(new Zaltavex.GarviTra.Other.Tuple<string, string, string, int>(evt.FolderEntryID, evt.ItemEntryID, evt.OtherEntryId, (int)evt.EvnType));
                // For adds and copies, the mail's "origEntryId" user property identifies a copy of
                // an item already replicated under another entry id.
                if(evt.EvnType == EventType.ItemCopy || evt.EvnType == EventType.ItemAdd)
                {
                    mail = m_itemManager.GetMessageFromID(evt.ItemEntryID);
                    if(mail != null)
                    {
                        userProperties = mail.UserProperties;
                        propDownloaded = userProperties.Find("fullyDownloaded");
                        propOrigEntry = userProperties.Find("origEntryId");

                        // server already replicated this item but with the different entryid
                        if(propDownloaded != null && propOrigEntry != null)
                        {
                            bool fullyDownloaded = (bool)propDownloaded.Value;
                            string origEntry = (string)propOrigEntry.Value;
                            if(origEntry != mail.EntryID)
                            { 
                                Item item = m_database.GetItemGlobal(mail.EntryID);
                                // Only when the database has no record of the new entry id, and
                                // the mail is still in this batch's folder, is the old id paired
                                // with the new one for HandleItemCopy.
                                if(item == null)
                                {
                                    // Holds the shared cleanup lock while the mail's parent folder
                                    // is read and the pair is recorded.
                                    lock(SynchronizedCleanup.Instance.Locker)
                                    {
                                        RDOFolder folder = mail.Parent as RDOFolder;
                                        if(folder != null)
                                        {
                                            if(folder.EntryID != folderEntryId)
                                            {
                                                Logger.Instance.WriteLog("Skipping event");
                                                continue;
                                            }
                                            evOutlookId.Add(origEntry);
                                            evEntryId.Add(mail.EntryID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The COM references taken in this pass are released before the next event.
                if(propOrigEntry != null && Marshal.IsComObject(propOrigEntry))
                {
                    Marshal.ReleaseComObject(propOrigEntry);
                    propOrigEntry = null;
                }

                if(propDownloaded != null && Marshal.IsComObject(propDownloaded))
                {
                    Marshal.ReleaseComObject(propDownloaded);
                    propDownloaded = null;
                }

                if(userProperties != null && Marshal.IsComObject(userProperties))
                {
                    Marshal.ReleaseComObject(userProperties);
                    userProperties = null;
                }

                if(mail != null && Marshal.IsComObject(mail))
                {
                    Marshal.ReleaseComObject(mail);
                    mail = null;
                }
            }

            // Writes the batched event rows before copies are handled and folder syncs are queued.
            fastAdd.Flush();

            // The two lists are index-aligned: each original entry id sits at the same position as
            // its new entry id.
            if(evOutlookId.Count > 0)
            {
                m_itemSync.HandleItemCopy(folderEntryId, evOutlookId, evEntryId);
            }

            foreach(string entryId in foldersToSync)
            {
                // Queued as SpecifiedIfSubscribed, so only folders that qualify under
                // CallItemSynchronization are actually synced.
                EnqueueRequest(new ItemSynchronization(entryId, ItemSynchronization.SyncType.SpecifiedIfSubscribed));
            }
        }

        /// <summary>
        /// Check initial run
        /// </summary>
        private bool CheckInitialRun()
        {
            // An empty settings table means a fresh profile, which needs no check.
            if(m_database.GetSettingsCount() == 0)
            {
                //fresh start
                return true;
            } else
            {
                //the database is already presented
                bool forceDelete = false;
                // An invalid database leads to a question to the user. OK forces a reset, and any
                // other answer returns false, which stops the request worker.
                if(m_folderSync.DBValidityCheck() == false)
                {
                    //zobraz otazku ci sa mam resetovat
                    DialogResult result = m_loader.AskQuestion(Localizer.Instance.GetText("INVALID_DB_DELETE_CAPTION"), Localizer.Instance.GetText("INVALID_DB_DELETE_QUESTION"));
                    Logger.Instance.WriteLog("invalidDBquestion");
                    if(result == DialogResult.OK)
                    {
                        forceDelete = true;
                    } else
                    {
                        return false;
                    }
                }

                //the folder structure is empty or invalid
                if((m_database.GetFolderCount() == 0) | forceDelete)
                {
                    //zobraz hlasku komunikator sa musi resetovat
                    if(forceDelete == false && m_itemManager.GetTotalItemsCount() > 0)
                    {
                        // With no folders and no reset forced, the user is asked only if the
                        // mailbox already has items. OK turns this into a forced reset.
                        DialogResult result = m_loader.AskQuestion(Localizer.Instance.GetText("INITIAL_DELETE_EVERYTHING_CAPTION"), Localizer.Instance.GetText("INITIAL_DELETE_EVERYTHING_QUESTION"));
                        forceDelete = result == DialogResult.OK;
                        Logger.Instance.WriteLog("initialquestion");
                    }

                    try
                    {
                        // The default store is renamed "DisplayName <Email>". A failure is logged
                        // and the setup continues.
                        RdoSessionManager.Instance.GetSession().Stores.DefaultStore.Name = string.Format("{0} <{1}>", ConnectorSettings.Instance.DisplayName, ConnectorSettings.Instance.Email);
                    } catch(Exception e)
                    {
                        DoLog(LogLevel.Error, string.Format("Unable to obtain default store {0}",e.Message));
                    }

                    Logger.Instance.WriteLog("sleeping 1 seconds");
                    Thread.Sleep(1000);
                    // Runs the folder sync here, on the request worker, deleting existing content
                    // when a reset was forced.
                    m_folderSync.Start(forceDelete);
                    
                    List<Folder> folders = m_database.GetFolders();
                    if(folders != null)
                    {
                        foreach(Folder folder in folders)
                        {
                            if(folder.IsDefault)
                            {
                                // Default folders of these seven types are set to synchronize
                                // automatically and saved.
                                if(
                                    folder.DefaultFolderType == DefaultFolderType.Calendar ||
                                    folder.DefaultFolderType == DefaultFolderType.Contact ||
                                    folder.DefaultFolderType == DefaultFolderType.SentItems ||
                                    folder.DefaultFolderType == DefaultFolderType.Shortcut ||
                                    folder.DefaultFolderType == DefaultFolderType.Drafts ||
                                    folder.DefaultFolderType == DefaultFolderType.Notes ||
                                    folder.DefaultFolderType == DefaultFolderType.Journal)
                                {
                                    folder.IsAutomaticallySynchronized = true;
                                    m_database.UpdateFolderAutoSyncAndSpecialFlags(folder);
                                }
                            }
                        }
                        // After the folders are marked, a priority item sync runs directly. A null
                        // folder list returns false instead.
                        m_itemSync.SyncItems(ItemSync.SynchronizeItemsKind.PrioritySync);
                    } else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Logs something
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        private void DoLog(LogLevel level, string message)
        {
            // Writes through the class logger, and does nothing when that logger is null.
            if(m_log != null)
            {
                m_log.WriteLog(level, message);
            }
        }

        /// <summary>
        /// Checks an item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="deleteList"></param>
        /// <param name="commitList"></param>
        /// <param name="problematicFolders"></param>
        /// <param name="reallyDeleted"></param>
        private void CheckItem(Item item, List<long> deleteList, List<long> commitList, Dictionary<string, Folder> problematicFolders, Dictionary<string, bool> reallyDeleted)
        {
            // A mail that still exists locally is committed.
            if(m_itemManager.GetMessageFromID(item.EntryID) != null)
            {
                commitList.Add(item.DBID);
            } else
            { 
                // A mail that is missing and has no recorded delete event is treated as
                // unexpectedly lost. One with a recorded delete is committed.
                if(!reallyDeleted.ContainsKey(item.EntryID))
                {
                    // With SkipTrashFolderCheck on, items missing from Deleted Items are committed
                    // and a delete event is recorded, instead of marking the folder.
                    if(ConnectorSettings.Instance.SkipTrashFolderCheck && item.ParentFolder.DefaultFolderType == DefaultFolderType.Deleted)
                    {
                        commitList.Add(item.DBID);
                        m_database.AddFolderEvent(item.ParentFolder.OutlookId, item.EntryID, string.Empty, (int)EventType.ItemDelete);
                    }
                    else
                    {
                        // Each affected folder is recorded once, and the item is queued for
                        // deletion from the database.
                        if(!problematicFolders.ContainsKey(item.ParentFolder.OutlookId))
                        { 
                            problematicFolders.Add(item.ParentFolder.OutlookId, item.ParentFolder);
                        }
                        deleteList.Add(item.DBID);
                    }
                } else
                {
                    commitList.Add(item.DBID);
                }
            }
        }

        /// <summary>
        /// Checks database consistence
        /// </summary>
        private void CheckDBConsistence()
        {
            // Collects database ids to delete and to mark as locally committed, then applies both
            // lists in bulk after every item has been checked.
            List<long> deleteList = new List<long>();
            List<long> commitList = new List<long>();

            // It may happen that record in folder events table - EventType.ItemDelete is followed by EventType.ItemAdd. 
            // In that case it is necessary to check whether item has been really deleted or not.
            Dictionary<string, bool> reallyDeleted = new Dictionary<string, bool>();

            IProgress progress = null;
            // The progress window is shown unless DoNotShowProgress is set.
            if(!ConnectorSettings.Instance.DoNotShowProgress)
            {
                progress = ServiceProvider.Instance.GuiProvider.AddProgress();
            }

            // On abort, the check stops before it touches the database.
            if(m_abort)
            {
                return;
            }

            if(progress != null)
            {
                progress.ReportProgress(Localizer.Instance.GetText("DBCONSISTENCE_CAPTION"));
                progress.SetCaption(Localizer.Instance.GetText("DBCONSISTENCE_CACHING_EVENTS"));
            }

            // Delete events are cached first, so CheckItem can tell recorded deletes from missing
            // items.
            try
            {
                // Cache deleted events
                m_database.GetDeletedEvents(reallyDeleted);

                if(progress != null)
                {
                    progress.SetCaption(Localizer.Instance.GetText("DBCONSISTENCE_CACHING_ITEMS"));
                }

                // Cache local commited
                List<Item> items = m_database.GetNotLocalCommitedItems(deleteList);

                if(progress != null)
                {
                    progress.SetCaption(Localizer.Instance.GetText("DBCONSISTENCE_OPTIMIZING_ITEMS"));
                }

                // Order by folder
                Dictionary<string, List<Item>> foldersWithItemsForCheck = new Dictionary<string, List<Item>>();
                // Items are grouped by parent folder, so each mailbox folder is opened once.
                foreach(Item item in items)
                {
                    List<Item> folderItems;
                    if(foldersWithItemsForCheck.TryGetValue(item.ParentFolder.OutlookId, out folderItems))
                    {
                        folderItems.Add(item);
                    }
                    else
                    {
                        folderItems = new List<Item>();
                        foldersWithItemsForCheck.Add(item.ParentFolder.OutlookId, folderItems);
                        folderItems.Add(item);
                    }
                }

                if(progress != null)
                {
                    progress.SetCaption(Localizer.Instance.GetText("DBCONSISTENCE_CHECKING_ITEMS"));
                }

                Dictionary<string, Folder> problematicFolders = new Dictionary<string, Folder>();

                // Check items
                int count = 0;
                foreach(KeyValuePair<string, List<Item>> itemsInFolder in foldersWithItemsForCheck)
                {
                    // A folder that can no longer be opened is skipped, and its items are left for
                    // a later run.
                    RDOFolder folder = FolderManager.GetFolderFromID(itemsInFolder.Key);

                    if(folder != null)
                    {
                        Dictionary<string, Zaltavex.GarviTra.Other.Tuple<bool, DateTime, DateTime>> existingItemsHash = null;

                        // The hashing is O(N log N), so for small number of items it's less expensive to call this for 
                        // each item - linear complexity with table.Find overhead
                        if(folder.Items.Count < 100 * itemsInFolder.Value.Count)
                        {
                            if(progress != null)
                            {
                                progress.SetCaption(Localizer.Instance.GetText(string.Format("DBCONSISTENCE_LISTING_EXISTING_ITEMS", folder.Name)));
                            }

                            // A folder hash is built when the folder holds fewer than 100 items
                            // per checked item. For example, 5000 items and 60 checks hash (5000 <
                            // 6000), but 5000 items and 10 checks look up each item alone.
                            existingItemsHash = m_itemManager.GetHashOfExistingItems(folder);
                        }

                        foreach(Item item in itemsInFolder.Value)
                        {
                            // An item found in the hash is committed directly. Otherwise CheckItem
                            // looks the mail up by entry id.
                            if(existingItemsHash != null)
                            {
                                if(!existingItemsHash.ContainsKey(item.EntryID))
                                {
                                    CheckItem(item, deleteList, commitList, problematicFolders, reallyDeleted);
                                }
                                else
                                {
                                    commitList.Add(item.DBID);
                                }
                            }
                            else
                            {
                                CheckItem(item, deleteList, commitList, problematicFolders, reallyDeleted);
                            }

                            // The caption is refreshed every 10 items: at counts 0, 10, 20 and so
                            // on.
                            if(count%10 == 0)
                            {
                                if(progress != null)
                                {
                                    progress.SetCaption(string.Format(Localizer.Instance.GetText("DBCONSISTENCE_CHECKING_ITEM"), count, items.Count));
                                }
                            }

                            ++count;
                        } // foreach item

                        // The COM folder is released after all its items are checked.
                        if(folder != null && Marshal.IsComObject(folder))
                        {
                            Marshal.ReleaseComObject(folder);
                            folder = null;
                        }
                    } 
                }

                if(progress != null)
                {
                    progress.SetCaption(Localizer.Instance.GetText("DBCONSISTENCE_DELETING_ITEMS"));
                }

                // Delete items
                m_database.DeleteItems(deleteList);

                if(progress != null)
                {
                    progress.SetCaption(Localizer.Instance.GetText("DBCONSISTENCE_UPDATING_ITEMS"));
                }

                // Deletions are applied before commits.
                m_database.LocalCommitItems(commitList);

                // Now sync
                if(progress != null)
                {
                    progress.SetCaption(Localizer.Instance.GetText("RESETING_SYNC_FLAGS"));
                }

                // Instead of removing items, the sync anchor of each affected folder is cleared,
                // so the next sync reconciles it.
                foreach(KeyValuePair<string, Folder> fol in problematicFolders)
                {
                    // just update the folder, outlook will restore the items and uids
                    // so we don't need to remove these items from the database
                    // the right approach is to update anchor - so that a sync will fix the problem                 
                    m_database.ClearAnchor(fol.Value);
                }
            } catch(Exception e)
            {
                // An error stops the remaining steps, but the progress window is still removed and
                // the notification still posted.
                Logger.Instance.WriteLog("Exception during Db consistence check " + e.Message + e.StackTrace);
            }

            if(progress != null)
            {
                progress.RemoveAndDestroyImmediately();
            }

            // A completion notification is posted after every run that gets past the abort check.
            NotificationCenter.Instance.AddNotificationLog(new NotificationLog(Localizer.Instance.GetText("NOTIFICATION_INFO_DATABASE_CHECK"), null, NotificationLog.NotificationTypes.Information));
        }
        #endregion

        public void Dispose()
        {
            // No finalizer is shown, so all cleanup happens in the disposing branch.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return after the first, guarded by m_isDisposed.
            if(!m_isDisposed)
            {
                if(disposing)
                {
                    if(m_syncIMAPClient != null)
                    {
                        m_syncIMAPClient.Dispose();
                        m_syncIMAPClient = null;
                    }

                    if(m_asyncIMAPClient != null)
                    {
                        m_asyncIMAPClient.Dispose();
                        m_asyncIMAPClient = null;
                    }

                    // Queues are destroyed after both IMAP clients have been disposed.
                    DestroyQueues();
                }

                m_isDisposed = true;
            }
        }
    }
}
