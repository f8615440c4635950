/*
 * Runs an IMAP session for the connector over one TCP connection, either on the calling thread or,
 * in asynchronous mode, from two worker threads. Each public operation wraps a command object and
 * passes it to ProcessCommand. ProcessCommand loops over SessionState: it connects, reads
 * capabilities, may negotiate TLS, authenticates, checks the server version and password expiry,
 * and selects the command's folder. Only then does it call ExecuteCommand, which steps the
 * command's own wire-level states through the stream operator and response buffer. Session state,
 * the selected folder and the tag counter persist between calls, so each call resumes from where
 * the previous one left the session. In asynchronous mode a request thread turns requests into
 * fetch and append commands queued per folder, and a command thread drains the standard and
 * priority queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.IO;

using Zaltavex.OutlookConnectorCommunication.Utils;
using ZaltaVex.OutlookConnectorTools.Version;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorCommunication.Core.Base;
using Zaltavex.OutlookConnectorCommunication.Commands;
using Zaltavex.OutlookConnectorCommunication.Core;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorCommunication.Requests;
using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using Zaltavex.OutlookConnectorCommunication.Requests.Batches;
using Zaltavex.OutlookConnectorCommunication.RequestResults;
using Zaltavex.OutlookConnectorDefs.Exceptions;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCommunication.Imap
{
    using Zaltavex.GarviTra.Other;

    /// <summary>
    /// NetworkClient for imap protocol.
    /// </summary>
    public class ImapClient : ImapUnitBase, IDisposable
    {
        #region Statuses & State Machine

        /// <summary>
        /// Communication mode of the client.
        /// </summary>
        public enum ClientMode
        {
            /// <summary>
            /// All commands are sent synchronously. Every thread blocks until the command execution is completed.
            /// </summary>
            Synchronous,
            /// <summary>
            /// Commands are created and added to the inner queue. Client is running in the background all the time.
            /// </summary>
            Asynchronous,

            /// <summary>
            /// These aliases share the values of the two real modes. A client built with Sync,
            /// SyncItems or TemporaryOpen therefore compares equal to Synchronous in every check
            /// below, and Async to Asynchronous; none of them has behaviour of its own.
            /// </summary>
            Sync = Synchronous,
            Async = Asynchronous,
            SyncItems = Synchronous,
            TemporaryOpen = Synchronous
        }

        /// <summary>
        /// States of the session
        /// </summary>
        public enum SessionState
        {
            /// <summary>
            /// Client is offline.
            /// </summary>
            Offline,
            /// <summary>
            /// Client is online, not greeted by the server yet.
            /// </summary>
            Online,
            /// <summary>
            /// Connection to the server failed.
            /// </summary>
            ConnFailed,
            /// <summary>
            /// Not TLS/SSL channel was established.
            /// </summary>
            Unsecured,
            /// <summary>
            /// TLS/SSL was negotiated, channel is secured.
            /// </summary>
            Secured,
            /// <summary>
            /// Capabilities have been read.
            /// </summary>
            CapabilityDone,
            /// <summary>
            /// Reading capabilities failed.
            /// </summary>
            CapabilityFailed,
            /// <summary>
            /// Connection is ready for authentication.
            /// </summary>
            ReadyForAuthentication,
            /// <summary>
            /// Connection is authenticated.
            /// </summary>
            Authenticated,
            /// <summary>
            /// Private busy for editing someone's free busy was turned on.
            /// </summary>
            PrivateBusyEnabled,
            /// <summary>
            /// Authentication failed.
            /// </summary>
            AuthFailed,
            /// <summary>
            /// Authentication was turned off.
            /// </summary>
            AuthRefused,
            /// <summary>
            /// Handshake and/or password verifications revealed that we are talking the wrong server of wrong protocol version.
            /// </summary>
            WrongServer,
            /// <summary>
            /// Handshake with groupware server for Outlook connector failed. Maybe running with expired password.
            /// </summary>
            UnableToReachGroupware,
            /// <summary>
            /// Session is authenticated, folder is not selected.
            /// </summary>
            Unselected,
            /// <summary>
            /// Folder is selected.
            /// </summary>
            Selected,
            /// <summary>
            /// Selection of selected folder has been failed
            /// </summary>
            SelectFailed,
            /// <summary>
            /// Unable to secure line, channel, maybe not TLS/SSL capable.
            /// </summary>
            PermanentError,
            /// <summary>
            /// Password is expired.
            /// </summary>
            PasswordExpired,
            /// <summary>
            /// End/close session.
            /// </summary>
            Disconnect
        }

        /// <summary>
        /// To handle authentication with distinction on network errors. Authenticated folder cotains extra data which yet may be empty.
        /// </summary>
        enum AuthState
        {
            /// <summary>
            /// Authentication has been established.
            /// </summary>
            Authenticated,
            /// <summary>
            /// Authentication has failed.
            /// </summary>
            NotAuthenticated,
            /// <summary>
            /// Network error occured.
            /// </summary>
            NetworkError
        }

        /// <summary>
        /// Network status of the client.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Client communicates over the network.
            /// </summary>
            Online,
            /// <summary>
            /// Client does not communicate over the network.
            /// </summary>
            Offline
        }

        /// <summary>
        /// Result of the command execution
        /// </summary>
        public enum CommandExecutionResult
        {
            /// <summary>
            /// Result yielded as a success.
            /// </summary>
            Passed,
            /// <summary>
            /// Command execution has an error.
            /// </summary>
            Error,
            /// <summary>
            /// Network communication error.
            /// </summary>
            NetworkError
        }

        /// <summary>
        /// to handle types of command processing. "Classic" has been widely used. "DirectNonAuthenticated" and "DirectAuthenticated" are for special cases.
        /// </summary>
        enum ProcessCommandType
        {
            /// <summary>
            /// Classic runs the full setup after login (private busy, server version check,
            /// password-expiry check) and then folder selection.
            /// </summary>
            Classic,
            DirectNotAuthenticated,
            /// <summary>
            /// DirectAuthenticated jumps from Authenticated straight to Selected, skipping the
            /// version, password and folder steps. It only takes this shortcut while the session is
            /// at Authenticated; a session already past that point sends the command through the
            /// usual Unselected step.
            /// </summary>
            DirectAuthenticated
        }
        #endregion

        /// <summary>
        /// Result of "select folder" command execution
        /// </summary>
        public class SelectFolderResult
        {
            /// <summary>
            /// Information that gathered during the command execition.
            /// </summary>
            public Zaltavex.OutlookConnectorObjects.Objects.Folder GatheredInformation
            {
                get;
                private set;
            }

            /// <summary>
            /// Creates result object containing folder.
            /// </summary>
            /// <param name="folder"></param>
            public SelectFolderResult(Folder folder)
            {
                // Holds the folder filled in by the SELECT command, or an empty Folder when Select
                // decided no round trip was needed.
                this.GatheredInformation = folder;
            }
        }

        #region Properties

        /// <summary>
        /// TCP stream based client.
        /// </summary>
        private TcpClient m_tcpClient;
        /// <summary>
        /// To wait until the new Request occurs.
        /// </summary>
        private AutoResetEvent m_waitForRequests;
        /// <summary>
        /// To wait until the new command occurs.
        /// </summary>
        private AutoResetEvent m_waitForCommands;
        /// <summary>
        /// To wait until the received data is read.
        /// </summary>
        private AutoResetEvent m_waitSynchronously = new AutoResetEvent(false);
        /// <summary>
        /// Queue for client requests.
        /// </summary>
        private ThreadSafeQueue<ImapRequest> m_requestQueue = new ThreadSafeQueue<ImapRequest>();
        /// <summary>
        /// Queue for client commands.
        /// </summary>
        /// 
        private FolderBasedQueue<ImapCommand> m_imapCommandsStandardQueue = new FolderBasedQueue<ImapCommand>();
        /// <summary>
        /// Bigger priority commands, which have lower priority than background commands
        /// </summary>
        private FolderBasedQueue<ImapCommand> m_imapCommandsPriorityQueue = new FolderBasedQueue<ImapCommand>();

        /// <summary>
        /// bounded validated messages that have not been read by client yet. This queue is per command.
        /// </summary>
        private Queue<string> m_currentMessages;
        /// <summary>
        /// Logger instance.
        /// </summary>
        private Logger.Helper m_log = new Logger.Helper("IMAP");

        /// <summary>
        /// Handle of the error event.
        /// </summary>
        private ErrorOccuredHandler m_errorOccured;

        /// <summary>
        /// Thread synchronization handler.
        /// </summary>
        private readonly object m_handlerLocker = new object();

        /// <summary>
        /// Buffer to consolidate the data, bounded at the end with CRLF.
        /// </summary>
        private StringBuilder m_receivingBuffer;
        /// <summary>
        /// Responsible for the low level network communication.
        /// </summary>
        private StreamOperator m_streamOperator;

        /// <summary>
        /// Set and cleared under Locker by Start and Stop. It only keeps Start from running its
        /// setup twice; the worker loops watch m_abort instead.
        /// </summary>
        private volatile bool m_started;
        /// <summary>
        /// Current state of the session.
        /// </summary>
        private SessionState m_sessionState;
        /// <summary>
        /// Supplies ExecuteCommand with CRLF-terminated lines and literal byte blocks.
        /// RespawnDataSources builds a new one on every connect, so anything buffered from an
        /// earlier connection is dropped with it.
        /// </summary>
        private ResponseBuffer m_responseBuffer;

        /// <summary>
        /// Status of the client.
        /// </summary>
        private Status m_networkStatus;

        /// <summary>
        /// Current mode of the client. Everything is done in the controlled one.
        /// </summary>
        private ClientMode m_clientMode;

        /// <summary>
        /// Becomes true only when VerifyPasswordExpired sees the server report the password
        /// disabled; nothing in this class sets it back to false.
        /// </summary>
        public bool IsPasswordExpired
        {
            get
            {
                return m_isPasswordExpired;
            }
        }

        public ClientMode CurrentClientMode
        {
            get 
            { 
                return m_clientMode; 
            }
        }

        /// <summary>
        /// Starts as Online, the enum's first value, so ProcessCommand works even on a client that
        /// was never started. Stop switches it to Offline, after which ProcessCommand returns Error
        /// without touching the network.
        /// </summary>
        public Status NetworkStatus
        {
            get { return m_networkStatus; }
        }

        /// <summary>
        /// Tag in command prefix is unique per client.
        /// </summary>
        internal string GetCommandTag
        {
            get
            {
                // Pre-increments the counter, so the first tag is C0000001 and the tenth is
                // C000000A; X7 pads to seven uppercase hex digits. Every read of this property
                // uses up one number.
                return string.Format("C{0}",(++m_commandTag).ToString("X7")); //8 alfanumerics
            }
        }

        /// <summary>
        /// Whether the tcp client is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Mirrors TcpClient.Connected, which reflects the socket state as of the last I/O
                // operation rather than probing the server.
                return this.m_tcpClient.Connected;
            }
        }

        /// <summary>
        /// Triggered when error occurs.
        /// </summary>
        public event ErrorOccuredHandler ErrorOccured
        {
            add
            {
                // The lock keeps the combine atomic against other subscribers and against
                // OnErrorOccured copying the delegate.
                lock (m_handlerLocker)
                {
                    m_errorOccured += value;
                }
            }
            remove
            {
                lock (m_handlerLocker)
                {
                    m_errorOccured -= value;
                }
            }
        }

        /// <summary>
        /// Current command being executed.
        /// </summary>
        private ImapCommand m_currentCommand;

        /// <summary>
        /// Current selected folder in the session currently selected. This is used to avoid selection of same folders.
        /// </summary>
        private Folder m_currentSelectedFolder;

        /// <summary>
        /// Specifies whether deconstructor is invoked.
        /// </summary>
        private bool m_isDisposed;

        /// <summary>
        /// Timer to wake idle anyway.
        /// </summary>
        private Timer m_idleTimer;

        /// <summary>
        /// Session tag of the client.
        /// </summary>
        private int m_commandTag;

        /// <summary>
        /// Hostname before change in the settings.
        /// </summary>
        private string m_originalHostname;
        /// <summary>
        /// Port before change in the settings.
        /// </summary>
        private int m_originalPort;

        /// <summary>
        /// How many attempts to execute command.
        /// </summary>
        private const int m_maxAttempts = 1;

        /// <summary>
        /// Upper bound in milliseconds for each wait in the worker loops. Even without a queue
        /// signal, each loop wakes this often to recheck m_abort and its queue.
        /// </summary>
        private const int m_maxWaitTime = 1000;
        
        /// <summary>
        /// Specify maximal waiting time for termination of the master threads.
        /// </summary>
        private const int m_maxAbortTime = 500;

        /// <summary>
        /// Reference versions for CheckServerVersion. The minimal pair applies to servers reporting
        /// a 10.3 version or a 1003 protocol, and the expected pair to all others. The same
        /// constants appear in the wrong-server message.
        /// </summary>
        private const string m_expectedVersion = "10.4.0 (2011-08-19)";
        private const string m_minimalVersion = "10.3.3";
        /// <summary>
        /// The m_compared fields hold whichever pair CheckServerVersion chose; the m_found fields
        /// hold what the server reported.
        /// </summary>
        private string m_comparedVersion;
        private string m_foundVersion;
        
        /// <summary>
        /// Protocol versions are compared as plain strings. This orders them numerically only while
        /// both sides have the same number of digits, as these six-digit values do.
        /// </summary>
        private const string m_expectedProtocolVersion = "100400";
        private const string m_minimalProtocolVersion = "100303";
        private string m_comparedProtocolVersion;
        private string m_foundProtocolVersion;

        private bool m_isPasswordExpired;
        #endregion

        #region Construction

        /// <summary>
        /// Creates imap client in the <see cref="ClientMode.Synchronous">synchronous mode</see>.
        /// </summary>
        public ImapClient()
            : this(ClientMode.Synchronous)
        {
           
        }
        /// <summary>
        /// Creates imap client.
        /// </summary>
        /// <param name="clientMode"><see cref="ClientMode.Synchronous">Synchrounous</see> or <see cref="ClientMode.Asynchronous">asynchronous</see>.</param>
        public ImapClient(ClientMode clientMode)
        {
            // Both events start unsignalled. An AutoResetEvent releases one waiting worker per Set
            // and then resets itself.
            this.m_waitForRequests = new AutoResetEvent(false);
            this.m_waitForCommands = new AutoResetEvent(false);
            this.m_currentMessages = new Queue<string>();
            this.m_receivingBuffer = new StringBuilder();
            this.m_clientMode = clientMode;
            // Only asynchronous clients get the idle timer, queue notifications and worker
            // threads. A synchronous client does all its work on the caller's thread.
            if (clientMode == ClientMode.Asynchronous)
            {
                // The due time is Infinite, so the timer is created disarmed. The five-minute
                // period only takes effect once Change arms it; its callback is Idle.
                this.m_idleTimer = new Timer(this.Idle, null, Timeout.Infinite, 300000 /* 5 min */);
                // to notify each request
                this.m_requestQueue.NewItemAdded += new QueueEventDelegate(OnNewItemAdded);

                // Both command queues share one handler, so an enqueue on either queue wakes the
                // command worker.
                this.m_imapCommandsPriorityQueue.NewItemAdded += new FolderQueueEventDelegate(OnNewCommandAdded);
                this.m_imapCommandsStandardQueue.NewItemAdded += new FolderQueueEventDelegate(OnNewCommandAdded);


                // Registers the command loop and the request loop as worker handlers with the base
                // class. Start calls base.Start only in asynchronous mode.
                this.AddWorkerThreadHandlers("IMAP_ASYNC", new DoWorkerThreadHandler(this.DoImapCommandsStandardQueue));
                this.AddWorkerThreadHandlers("IMAP_REQ", new DoWorkerThreadHandler(this.DoRequestWorkerThread));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// <see cref="LifeCycleUnitBase.Stop()"/>
        /// </summary>
        public override void Stop()
        {
            /// base stop works with semaphore, and before invoking this method all objects are destroyed. Temporary solution.
            lock (this.Locker)
            {
                // Cleared first so that a later Start runs its setup again.
                this.m_started = false;

                // With the state at Offline and no selected folder, the next ProcessCommand
                // reconnects and reselects from scratch. Status Offline makes any running
                // ProcessCommand loop exit at its next check.
                this.m_sessionState = SessionState.Offline;
                this.m_networkStatus = Status.Offline;
                this.m_currentSelectedFolder = null;

                try
                {
                    // The queues are sealed before the abort flag is raised and the workers are
                    // woken.
                    if (this.m_clientMode == ClientMode.Asynchronous)
                    {
                        if (this.m_imapCommandsPriorityQueue != null)
                        {
                            this.m_imapCommandsPriorityQueue.Seal();
                        }

                        if (this.m_imapCommandsStandardQueue != null)
                        {
                            this.m_imapCommandsStandardQueue.Seal();
                        }
                    }
                    this.m_abort = true;
                    // Setting both events wakes workers blocked in WaitOne immediately, instead of
                    // after up to m_maxWaitTime, so they see m_abort promptly.
                    this.m_waitForCommands.Set();
                    this.m_waitForRequests.Set();
                    
                    if (this.m_tcpClient != null)
                    {
                        // Closing the socket makes a worker blocked in a network read fail.
                        // ExecuteCommand turns that failure into NetworkError.
                        this.m_tcpClient.Close();
                    }
                    if (this.m_clientMode == ClientMode.Asynchronous && this.m_workerThreads != null)
                    {
                        foreach (Thread thrd in m_workerThreads)
                        {
                            // Each thread is joined in 500 ms slices. Whenever a thread is found
                            // blocked in a wait, sleep or join it is interrupted, which throws
                            // ThreadInterruptedException inside it. The loop repeats until the
                            // thread has ended.
                            while (thrd.IsAlive)
                            {
                                thrd.Join(m_maxAbortTime);
                                if (thrd.ThreadState == ThreadState.WaitSleepJoin)
                                {
                                    thrd.Interrupt();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("Unable to stop imap client", ex);
                }
            }
        }

        

        /// <summary>
        /// <see cref="LifeCycleUnitBase.Start()"/>
        /// </summary>
        public override void Start()
        {
            // prevent pseudo-threaded behavior on multiple invocations
            lock (this.Locker)
            {
                // The guard makes repeated Start calls no-ops until Stop clears m_started.
                if (!this.m_started)
                {
                    this.m_started = true;
                    this.m_abort = false;
                    this.m_networkStatus = Status.Online;
                    if (this.m_clientMode == ClientMode.Asynchronous)
                    {
                        // Fresh empty queues replace the ones used before Stop, so anything still
                        // queued in those is discarded.
                        this.m_imapCommandsStandardQueue = new FolderBasedQueue<ImapCommand>();
                        this.m_imapCommandsPriorityQueue = new FolderBasedQueue<ImapCommand>();
                        base.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the folder as priory, to download its content as soon as possible.
        /// </summary>
        /// <param name="entryId"></param>
        public void SetFolder(string entryId)
        {
            // Both queues are told, since commands for one folder may sit in either queue.
            if (this.m_imapCommandsPriorityQueue != null)
            {
                m_imapCommandsPriorityQueue.SetFolder(entryId);
            }
            if (this.m_imapCommandsStandardQueue != null)
            {
                m_imapCommandsStandardQueue.SetFolder(entryId);
            }
        }

        /// <summary>
        /// Add items get/add requests. 
        /// </summary>
        /// <param name="request"></param>
        public void AddRequest(ImapRequest request)
        {
            // Only an asynchronous client runs a request worker. In synchronous mode, and in every
            // alias of it, nothing would ever dequeue the request, so it is rejected here.
            if (this.m_clientMode == ClientMode.Synchronous)
            {
                throw new InvalidOperationException("Invalid client mode");
            }

            if (request is AddItems)
            {
                Zaltavex.GarviTra.Log.Logger.Instance.WriteLog(string.Format("Adding async imap upload Request"));
            }
            else if (request is GetItems)
            {
                Zaltavex.GarviTra.Log.Logger.Instance.WriteLog(string.Format("Adding async imap download Request"));
            }

            // Enqueue raises NewItemAdded, whose handler sets m_waitForRequests and wakes
            // DoRequestWorkerThread.
            this.m_requestQueue.Enqueue(request);
        }

        /// <summary>
        /// Selects required folder of the user.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns>gather information object</returns>
        public SelectFolderResult SelectWithStatus(Folder folder)
        {
            // Always forces a SELECT round trip, so the result carries the folder information the
            // server returned.
            return this.Select(folder, true);
        }

        public FetchFastResult FetchFast(Folder folder, long modSeq, long fullDownload, Zaltavex.OutlookConnectorDefs.Interfaces.Core.IProgress progress, string progresPattern)
        {
            // The command runs through the full session state machine. Its FetchResult is returned
            // whatever the execution result was.
            CmdFetchFast command = new CmdFetchFast(folder, modSeq, fullDownload, progress, progresPattern);
            this.ProcessCommand(command);

            return command.FetchResult;
        }

        public Item GetItemFlags(Folder folder, long uid)
        {
            // Fetches one item by UID and returns the first entry of the command's result list, or
            // null when that list is empty.
            Item res = null;
            CmdUid command = new CmdUid(folder, uid);
            this.ProcessCommand(command);

            if (command.UidResult.Count > 0)
            {
                res = command.UidResult[0];
            }

            return res;
        }

        public void CopyIn(Folder folder, List<Item> items, bool move, Dictionary<OutlookConnectorObjects.Objects.Item, long> okItems)
        {
            // Groups the items by the Outlook id of their current parent folder so that one COPY
            // is sent per source folder. For example, three items from folders A, A and B produce
            // two commands.
            Dictionary<string, List<OutlookConnectorObjects.Objects.Item>> itemsbyFolder = new Dictionary<string, List<OutlookConnectorObjects.Objects.Item>>();

            foreach (OutlookConnectorObjects.Objects.Item item in items)
            {
                List<OutlookConnectorObjects.Objects.Item> folderItems = null;

                if (!itemsbyFolder.TryGetValue(item.ParentFolder.OutlookId, out folderItems))
                {
                    folderItems = new List<OutlookConnectorObjects.Objects.Item>();
                    itemsbyFolder.Add(item.ParentFolder.OutlookId, folderItems);
                }

                folderItems.Add(item);
            }

            foreach (KeyValuePair<string, List<OutlookConnectorObjects.Objects.Item>> kvp in itemsbyFolder)
            {
                if (kvp.Value.Count == 0)
                {
                    continue;
                }

                Folder parent = kvp.Value[0].ParentFolder;

                // A group whose source folder differs from the target in being groupware or not is
                // skipped, with no error and no entry in okItems from this method.
                if (parent.IsGroupware != folder.IsGroupware)
                {
                    continue;
                }

                // A move into the folder the items already sit in is skipped; a copy into that
                // same folder is still sent.
                if (move && parent.OutlookId == folder.OutlookId)
                {
                    continue;
                }

                // The same okItems dictionary is passed to every command, so all source folders
                // share the caller's one dictionary.
                CmdCopy command = new CmdCopy(parent, folder, kvp.Value, move, okItems);
                this.ProcessCommand(command);
            }
        }

        public void CopyOut(Folder folder, List<Tuple<Item, Folder>> items, bool move, Dictionary<OutlookConnectorObjects.Objects.Item, long> okItems)
        {
            // Mirrors CopyIn with the source fixed. Items are grouped by the FullPath of their
            // target, each group keeping the first Folder object seen for that path, which gives
            // one COPY per target folder.
            Dictionary<string, Tuple<Folder, List<OutlookConnectorObjects.Objects.Item>>> itemsbyFolder = new Dictionary<string, Tuple<Folder, List<OutlookConnectorObjects.Objects.Item>>>();
            Tuple<Folder, List<OutlookConnectorObjects.Objects.Item>> targetFolderItems = null;

            foreach (Tuple<OutlookConnectorObjects.Objects.Item, Folder> itemAndTarget in items)
            {
                if (!itemsbyFolder.TryGetValue(itemAndTarget.Item2.FullPath, out targetFolderItems))
                {
                    targetFolderItems = new Tuple<Folder, List<OutlookConnectorObjects.Objects.Item>>(itemAndTarget.Item2, new List<OutlookConnectorObjects.Objects.Item>());
                    itemsbyFolder.Add(itemAndTarget.Item2.FullPath, targetFolderItems);
                }

                targetFolderItems.Item2.Add(itemAndTarget.Item1);
            }

            foreach (KeyValuePair<string, Tuple<Folder, List<OutlookConnectorObjects.Objects.Item>>> kvp in itemsbyFolder)
            {
                // Targets on the other side of the groupware split from the source are skipped.
                if (folder.IsGroupware != kvp.Value.Item1.IsGroupware)
                {
                    continue;
                }

                CmdCopy command = new CmdCopy(folder, kvp.Value.Item1, kvp.Value.Item2, move, okItems);
                this.ProcessCommand(command);
            }
        }

        /// <summary>
        /// Moves items to deleted items.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool DeleteItems(Folder folder, List<Item> items)
        {
            bool completed = false;

            //First store... then expunge
            CmdStore store = new CmdStore(Item.Flags.Deleted, items, CmdStore.StoreType.Add, folder);
            // Marks every item with the Deleted flag in a single STORE; EXPUNGE follows only if
            // that STORE succeeded.
            this.ProcessCommand(store);

            completed = store.StoreResult;


            if (completed)
            {
                // CmdExpunge is built without a folder, so it acts on whatever folder the
                // preceding STORE left selected. Its outcome is not checked, and the return value
                // reflects the STORE alone.
                CmdExpunge expunge = new CmdExpunge();

                this.ProcessCommand(expunge);
            }

            return completed;
        }


        /// <summary>
        /// Gets acl rights of specified folder.
        /// </summary>
        /// <param name="folder">The folder to get permissions of.</param>
        /// <param name="isInheritted">True if permissions are inherited!</param>
        /// <returns>The permissions of a folder.</returns>
        public List<UserPermissions> FetchAcl(Folder folder, out bool isInheritted)
        {
            // Null comes back, with isInheritted left false, whenever the command does not pass.
            List<UserPermissions> userPermissions = null;

            isInheritted = false;

            CmdGetAcl command = new CmdGetAcl(folder);
            if (this.ProcessCommand(command) == CommandExecutionResult.Passed)
            {
                userPermissions = command.UserPermissions;
                isInheritted = command.IsInheritted;
            }

            return userPermissions;
        }

        /// <summary>
        /// Calls the specified contact.
        /// </summary>
        /// <param name="number">Phone number.</param>
        /// <param name="address">Called address (user@domain).</param>
        /// <returns>True on sucess.</returns>
        public bool CallContact(string number, string address)
        {
            CmdXZaltavexDial command = new CmdXZaltavexDial(number, address);
            // True only for Passed. Error and NetworkError both come back as false here and in the
            // similar wrappers below, so callers cannot tell a refusal from a lost connection.
            return (this.ProcessCommand(command) == CommandExecutionResult.Passed);
        }

        /// <summary>
        /// Deletes the specified user's acl from the folder.
        /// </summary>
        /// <param name="folder">The folder to delete the acl of.</param>
        /// <param name="user">The user of the acl.</param>
        /// <returns>True on success.</returns>
        public bool DeleteAcl(string folder, string user)
        {
            CmdDeleteAcl command = new CmdDeleteAcl(folder, user);
            return (this.ProcessCommand(command) == CommandExecutionResult.Passed);
        }

        /// <summary>
        /// Sets acls on the specified user and folder.
        /// </summary>
        /// <param name="folder">The folder to set the user's acls on.</param>
        /// <param name="user">The user to set the acls on.</param>
        /// <param name="acls">The acl value.</param>
        /// <returns>True on success.</returns>
        public bool SetAcl(string folder, string user, string acls)
        {
            CmdSetAcl command = new CmdSetAcl(folder, user, acls);
            return (this.ProcessCommand(command) == CommandExecutionResult.Passed);
        }

        /// <summary>
        /// Sends unsubscribe command to the server for the passed subscription.
        /// </summary>
        /// <param name="subscription">Subscription to unsubscribe.</param>
        /// <returns>True on success.</returns>
        public bool Unsubscribe(Subscription subscription)
        {
            return (this.ProcessCommand(new CmdUnsubscribe(subscription)) == CommandExecutionResult.Passed);
        }

        /// <summary>
        /// Sends subscribe command to the server for the passed subscription.
        /// </summary>
        /// <param name="subscription">Subscription to subscribe.</param>
        /// <returns>True on success.</returns>
        public bool Subscribe(Subscription subscription)
        {
            return (this.ProcessCommand(new CmdSubscribe(subscription)) == CommandExecutionResult.Passed);
        }

        /// <summary>
        /// Changes server password.
        /// </summary>
        /// <param name="oldPassword">Old password.</param>
        /// <param name="newPassword">New password.</param>
        /// <returns>True on success.</returns>
        public bool ChangePassword(string oldPassword, string newPassword)
        {
            // DirectAuthenticated lets a session that has just logged in send the change without
            // the version and password-expiry steps. It therefore also avoids the expiry check,
            // which would otherwise end the call in the Disconnect state.
            return (this.ProcessCommand(new CmdChangePassword(oldPassword, newPassword), false, ProcessCommandType.DirectAuthenticated) == CommandExecutionResult.Passed);
        }

        /// <summary>
        /// Gets list of suggested contacts.
        /// </summary>
        /// <returns>List of suggested contacts.</returns>
        public List<UserPermissions> GetSuggestedContacts()
        {
            // Null signals failure; a passed command returns whatever list it parsed.
            List<UserPermissions> contacts = null;

            CmdSuggestedContacts command = new CmdSuggestedContacts();
            if (this.ProcessCommand(command) == CommandExecutionResult.Passed)
            {
                contacts = command.SuggestedContacts;
            }

            return contacts;
        }

        /// <summary>
        /// Gets list of subscribed contacts.
        /// </summary>
        /// <returns>List of subscribed contacts.</returns>
        public List<UserPermissions> GetSubscribedContacts()
        {
            List<UserPermissions> contacts = null;

            CmdSubscribedContacts command = new CmdSubscribedContacts();
            if (this.ProcessCommand(command) == CommandExecutionResult.Passed)
            {
                contacts = command.SubscribedContacts;
            }

            return contacts;
        } 

        public bool SetFlags(Folder folder, List<Tuple<Item, Item.Flags>> items)
        {
            // res starts true and is ANDed with every STORE result. One failed STORE makes the
            // whole call false, while all the other STOREs are still sent.
            bool res = true;
            Dictionary<Item.Flags, List<Item>> toSet = new Dictionary<Item.Flags, List<Item>>();
            Dictionary<Item.Flags, List<Item>> toReset = new Dictionary<Item.Flags, List<Item>>();

            foreach (Tuple<Item, Item.Flags> tf in items)
            {
                Item item = tf.Item1;
                Item.Flags original = item.RawFlags;
                Item.Flags flags = tf.Item2;

                // Each enum value is tested on its own. A flag present in the wanted value but not
                // in RawFlags goes to toSet, and the reverse goes to toReset. Example: RawFlags
                // Seen and wanted Seen|Flagged put the item under Flagged in toSet only. A zero
                // value, if the enum has one, never passes either test.
                foreach (Item.Flags f in Enum.GetValues(typeof(Item.Flags)))
                {
                    List<Item> flagItems;
                    if ((flags & f) != 0 && (original & f) == 0)
                    {
                        if (!toSet.TryGetValue(f, out flagItems))
                        {
                            flagItems = new List<Item>();
                            toSet.Add(f, flagItems);
                        }

                        flagItems.Add(item);
                    }
                    if ((flags & f) == 0 && (original & f) != 0)
                    {
                        if (!toReset.TryGetValue(f, out flagItems))
                        {
                            flagItems = new List<Item>();
                            toReset.Add(f, flagItems);
                        }

                        flagItems.Add(item);
                    }
                }

                // check hash!
                if (item.CreatedTagsHash != item.DBTagsHash)
                {
                    // correct one to add/remove tags
                    Item serverItem = this.GetItemFlags(folder, item.Uid);

                    // Reached when the two tag hashes differ. The server copy fetched by UID has
                    // its RawFlags zeroed, then its non-empty ServerTags are removed and the local
                    // item's non-empty ServerTags are added, each in its own STORE.
                    if (serverItem != null)
                    {
                        serverItem.RawFlags = 0;

                        if (!string.IsNullOrEmpty(serverItem.ServerTags))
                        {
                            CmdStore store = new CmdStore(serverItem, CmdStore.StoreType.Remove, folder);
                            this.ProcessCommand(store);
                            res &= store.StoreResult;
                        }
                        if (!string.IsNullOrEmpty(item.ServerTags))
                        {
                            CmdStore store = new CmdStore(item, CmdStore.StoreType.Add, folder);
                            this.ProcessCommand(store);
                            res &= store.StoreResult;
                        }
                    }
                    else
                    {
                        // No server copy was found for the UID, so the tags are left untouched and
                        // the call reports failure.
                        res = false;
                    }
                }
            }

            // Flag changes are sent only after every item has been examined, as one STORE per flag
            // and direction. Ten items gaining Seen therefore become a single STORE.
            foreach (KeyValuePair<Item.Flags, List<Item>> kvp in toSet)
            {
                CmdStore store = new CmdStore(kvp.Key, kvp.Value, CmdStore.StoreType.Add, folder);
                this.ProcessCommand(store);
                res &= store.StoreResult;
            }

            foreach (KeyValuePair<Item.Flags, List<Item>> kvp in toReset)
            {
                CmdStore store = new CmdStore(kvp.Key, kvp.Value, CmdStore.StoreType.Remove, folder);
                this.ProcessCommand(store);
                res &= store.StoreResult;
            }

            return res;
        }

        /// <summary>
        /// Make a list commmand to get the whole tree.
        /// </summary>
        /// <returns></returns>
        public GetFoldersResult GetFolders()
        {
            // Reference "" with pattern * asks the server for the whole mailbox hierarchy. Null is
            // returned on failure.
            GetFoldersResult result = null;

            CmdXList command = new CmdXList("", "*");
            if (this.ProcessCommand(command) == CommandExecutionResult.Passed)
            {
                result = new GetFoldersResult(command.RootFolder);
            }

            return result;
        }

        /// <summary>
        /// Rename folder.
        /// </summary>
        /// <param name="folder">Folder to rename.</param>
        /// <param name="newFolderPath">New folder path.</param>
        /// <returns></returns>
        public Zaltavex.OutlookConnectorDefs.Enums.CallResult RenameFolder(Folder folder, string newFolderPath)
        {
            CallResult result = CallResult.Failed;
            CmdRename command = new CmdRename(folder, newFolderPath);

            // The folder object's FullPath changes only after the server accepts the rename, so a
            // failure leaves it on the old path.
            if (this.ProcessCommand(command) == CommandExecutionResult.Passed)
            {
                folder.FullPath = newFolderPath;
                result = CallResult.Succeeded;
            }

            return result;
        }

        public Zaltavex.OutlookConnectorDefs.Enums.CallResult GetMyRights(Folder folder, out SessionRights rights)
        {
            CallResult result = CallResult.Failed;

            // rights is set to none up front so the out value is defined even when the command
            // fails.
            rights = SessionRights.iaclNone;

            CmdMyRights command = new CmdMyRights(folder);
            if (this.ProcessCommand(command) == CommandExecutionResult.Passed)
            {
                rights = command.Rights;
                result = CallResult.Succeeded;
            }

            return result;
        }


        public Zaltavex.OutlookConnectorDefs.Enums.CallResult DeleteFolder(Folder folder)
        {
            CallResult result = CallResult.Succeeded;

            // Every outcome other than Passed, a lost connection included, is reported as
            // CannotDeleteFolder.
            if (this.ProcessCommand(new CmdDelete(folder)) != CommandExecutionResult.Passed)
            {
                result = CallResult.CannotDeleteFolder;
            }

            return result;
        }

        /// <summary>
        /// Gets tag colors.
        /// </summary>
        public CallResult GetTagColors(ref List<TagColor> tagColors)
        {
            CallResult result = CallResult.Succeeded;

            CmdGetMetadata cmd;
            // tagColors is overwritten only on success; on failure the caller's list is left as it
            // was passed in.
            if (this.ProcessCommand(cmd = new CmdGetMetadata()) != CommandExecutionResult.Passed)
            {
                result = CallResult.CannotGetTagColors;
            }
            else
            {
                tagColors = cmd.TagColors;
            }

            return result;
        }

        /// <summary>
        /// Sets tag colors.
        /// </summary>
        public CallResult SetTagColors(List<TagColor> tagColors)
        {
            CallResult result = CallResult.Succeeded;

            if (this.ProcessCommand(new CmdSetMetadata(tagColors)) != CommandExecutionResult.Passed)
            {
                result = CallResult.CannotSetTagColors;
            }

            return result;
        }

        /// <summary>
        /// Set tag color.
        /// </summary>
        /// <param name="tagColor">Tag color to set.</param>
        /// <returns>
        /// Call result.
        /// </returns>
        public CallResult SetTagColors(TagColor tagColor)
        {
            // Sends the single color as a one-element list through the same metadata command as
            // the list overload.
            return SetTagColors(new List<TagColor>()
            {
                tagColor
            });
        }

        /// <summary>
        /// Selects required folder of the user.
        /// </summary>
        /// <param name="folder">Folder to select</param>
        /// <param name="force">Shall select be even if folder is already selected</param>
        /// <returns>gather information object</returns>
        public SelectFolderResult Select(Folder folder, bool force)
        {
            SelectFolderResult result = null;

            CmdSelect command = new CmdSelect(folder.FullPath);
            // SELECT is sent when forced, when nothing is selected yet, or when the last selected
            // folder has a different FullPath. Otherwise no command is sent, and the result wraps
            // an empty Folder rather than this folder's details.
            if (force || this.m_currentSelectedFolder == null || this.m_currentSelectedFolder.FullPath != folder.FullPath)
            {
                // CmdSelect goes through the state machine as the command itself, with forceSelect
                // false. On failure result stays null.
                if (ProcessCommand(command, false) == CommandExecutionResult.Passed)
                {
                    result = new SelectFolderResult(command.SelectInfo);
                    this.m_currentSelectedFolder = folder;
                }
            }
            else
            {
                result = new SelectFolderResult(new Folder());
            }

            return result;
        }


        /// <summary>
        /// Sets the folder as default folder (as folder of outlook default item).
        /// </summary>
        /// <param name="folder">Folder to set as default.</param>
        /// <returns>CallResult.Succeeded of success.</returns>
        public CallResult SetDefault(Folder folder)
        {
            CallResult result = CallResult.Succeeded;

            if (this.ProcessCommand(new CmdSetDefault(folder)) != CommandExecutionResult.Passed)
            {
                result = CallResult.Failed;
            }

            return result;
        }

        /// <summary>
        /// Creates new folder on the server.
        /// </summary>
        /// <param name="folder">Folder template with name.</param>
        /// <returns>CallResult.Succeeded on success.</returns>
        public CallResult CreateFolder(Folder folder)
        {
            CallResult result = CallResult.Succeeded;

            // After CREATE, a second metadata command fetches the server-side folder id. If the
            // folder is created but its id cannot be read, the call returns
            // CannotGetFolderMetadata rather than a creation failure, and FolderId is left as it
            // was.
            if (this.ProcessCommand(new CmdCreate(folder)) == CommandExecutionResult.Passed)
            {
                // retireve new folder-id from server

                CmdGetMetadata cmd;
                if (this.ProcessCommand(cmd = new CmdGetMetadata(folder.FullPath)) == CommandExecutionResult.Passed)
                {
                    folder.FolderId = cmd.FolderId;
                }
                else
                {
                    result = CallResult.CannotGetFolderMetadata;
                }
            }
            else
            {
                result = CallResult.CannotCreateFolder;
            }

            return result;
        }

        /// <summary>
        /// Raises the error occured event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnErrorOccured(ImapErrorEventArgs e)
        {
            // The delegate is copied under the lock and invoked outside it. A handler that
            // subscribes or unsubscribes therefore does not wait on m_handlerLocker, and a
            // concurrent remove cannot empty the field between the null check and the call.
            ErrorOccuredHandler handler;
            lock (this.m_handlerLocker)
            {
                handler = this.m_errorOccured;
            }
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The queue callbacks only signal; the worker loops do the dequeuing.
        /// </summary>
        private void OnNewItemAdded(object sender, EventArgs args)
        {
            this.m_waitForRequests.Set();
        }
        private void OnNewCommandAdded(object sender, EventArgs args)
        {
            this.m_waitForCommands.Set();
        }

        /// <summary>
        /// Send simple NOOP command to the server.
        /// </summary>
        /// <param name="stateInfo"></param>
        public void Idle(object stateInfo)
        {
            // Calls ExecuteCommand directly, bypassing ProcessCommand, so NOOP goes out on
            // whatever connection exists, without reconnecting and without changing the session
            // state.
            this.ExecuteCommand(new CmdNoop());
        }

        private void ProceedRequest(ImapRequest request)
        {
            // GetPriorityItems is tested before GetItems, so it goes through its own branch even
            // where it would also pass the GetItems test. A request of any other type is dropped
            // without notice.
            if (request is GetPriorityItems)
            {
                this.ProceedGetPriorityItemsRequest(request);
                return;
            }

            if (request is GetItems)
            {
                this.ProceedGetItemsRequest(request);
                return;
            }

            if (request is AddItems)
            {
                this.ProceedAddItemsRequest(request);
                return;
            }
        }

        /// <summary>
        /// Creates batches of items and add CmdMultiFetch commands of this items to the imap-commands-queue
        /// </summary>
        /// <param name="batches"></param>
        /// <param name="parentRequest"></param>
        private void AddBatchesToQueue(List<ItemBatch> batches, ImapRequest parentRequest)
        {
            foreach (ItemBatch batch in batches)
            {
                // A batch that downloads everything, or holds more than one item, becomes a
                // CmdMultiFetch. A single item with a partial download order becomes a
                // CmdFetchItem, and an empty batch with a partial order produces no command.
                // Example: one item with order All still gives a CmdMultiFetch.
                if (batch.DownloadOrder == ItemPart.All || batch.Count > 1)
                {
                    // Commands are queued under the Outlook id of the batch's parent folder, the
                    // same key SetFolder takes. ParentRequest lets ReportSuccess report the batch
                    // back once it finishes.
                    this.m_imapCommandsStandardQueue.Enqueue(batch.ParentFolder.OutlookId,
                                                             new CmdMultiFetch(batch)
                                                                 {
                                                                     ParentRequest = parentRequest
                                                                 });
                }
                else if (batch.Count == 1)
                {
                    this.m_imapCommandsStandardQueue.Enqueue(batch.ParentFolder.OutlookId,
                                                             new CmdFetchItem(batch)
                                                                 {
                                                                     ParentRequest = parentRequest
                                                                 });
                }
            }
        }

        /// <summary>
        /// Applies the same batch-to-command mapping as AddBatchesToQueue, but into the priority
        /// queue, which the command worker drains after every standard command.
        /// </summary>
        private void AddBatchesToPriorityQueue(List<ItemBatch> batches, ImapRequest parentRequest)
        {
            foreach (ItemBatch batch in batches)
            {
                if (batch.DownloadOrder == ItemPart.All || batch.Count > 1)
                {
                    this.m_imapCommandsPriorityQueue.Enqueue(batch.ParentFolder.OutlookId,
                                                             new CmdMultiFetch(batch)
                                                                 {
                                                                     ParentRequest = parentRequest
                                                                 });
                }
                else if (batch.Count == 1)
                {
                    this.m_imapCommandsPriorityQueue.Enqueue(batch.ParentFolder.OutlookId,
                                                             new CmdFetchItem(batch)
                                                                 {
                                                                     ParentRequest = parentRequest
                                                                 });
                }
            }
        }

        /// <summary>
        /// Event handler from completed sending of command.
        /// Cmd is being sent in synchrounous mode.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="e"></param>
        private void OnCmdXlistCommandCompleted(ImapCommand command, EventArgs e)
        {
            // Only signals m_waitSynchronously; whoever waits on that event decides what follows.
            this.m_waitSynchronously.Set();
        }

        private void ReportSuccess(ImapCommand command, CommandExecutionResult result)
        {
            // A command that passed but sits in state Continue is not finished. It goes back on
            // the standard queue under its folder and keeps its tag, because SendCommand only tags
            // untagged commands. In every other case, failures included, fetch and append commands
            // report their batch as completed to the parent request; other command types report
            // nothing.
            if (result != CommandExecutionResult.Passed || command.CurrentCommandState != CommandState.Continue)
            {
                CmdMultiFetch multiCommand = command as CmdMultiFetch;
                if (multiCommand != null)
                {
                    command.ParentRequest.ReportItemIsCompleted(new DownloadBatch(multiCommand.Batch));                    
                }
                else
                {
                    CmdFetchItem itemCommand = command as CmdFetchItem;
                    if (itemCommand != null)
                    {
                        command.ParentRequest.ReportItemIsCompleted(new DownloadBatch(itemCommand.Batch));
                    }
                    else
                    {
                        CmdAppend cmdAppend = command as CmdAppend;
                        if (cmdAppend != null)
                        {
                            command.ParentRequest.ReportItemIsCompleted(new UploadBatch(cmdAppend.Item));
                        }
                    }
                }
            }
            else
            {
                // The standard queue is used here even for a command that came from the priority
                // queue.
                this.m_imapCommandsStandardQueue.Enqueue(command.ParentFolder.OutlookId, command);
            }
        }
        #endregion

        #region Requests for controlled synchronization

        /// <summary>
        /// Creates append commands of items of request and adds them to the inner queue.
        /// </summary>
        /// <param name="request"></param>
        private void ProceedAddItemsRequest(ImapRequest request)
        {
            AddItems addItemsRequest = request as AddItems;

            if (addItemsRequest != null)
            {
                // Each item becomes its own APPEND on the priority queue, keyed by its parent
                // folder. The command worker therefore interleaves these uploads between
                // standard-queue downloads.
                foreach (Item item in addItemsRequest.GetItems())
                {
                    this.m_imapCommandsPriorityQueue.Enqueue(item.ParentFolder.OutlookId,
                                                             new CmdAppend(item)
                                                                 {
                                                                     ParentRequest = request
                                                                 });
                }
            }
            else
            {
                // A request that is not AddItems is reported through ErrorOccured as GenericError
                // instead of throwing, which keeps the request thread alive.
                this.OnErrorOccured(new ImapErrorEventArgs(ImapClientErrorType.GenericError));
            }
        }

        private void ProceedGetPriorityItemsRequest(ImapRequest request)
        {
            // Priority requests share the GetItems path. Whether their commands land in the
            // priority queue depends on the request's IsPrioritized flag, not on its type.
            this.ProceedGetItemsRequest(request);
        }

        /// <summary>
        /// Creates fetch commands of items of request and adds them to the inner queue.
        /// </summary>
        /// <param name="request"></param>
        private void ProceedGetItemsRequest(ImapRequest request)
        {
            GetItems getItemsRequest = request as GetItems;
            if (getItemsRequest != null)
            {
                // Batches are prepared here on the request thread before any command exists; a
                // null batch list queues nothing.
                getItemsRequest.PrepareBatches();

                List<ItemBatch> batches = getItemsRequest.GetBatches();
                if (batches != null)
                {
                    if (getItemsRequest.IsPrioritized)
                    {
                        this.AddBatchesToPriorityQueue(batches, request);
                    }
                    else
                    {
                        this.AddBatchesToQueue(batches, request);
                    }
                }
            }
            else
            {
                this.OnErrorOccured(new ImapErrorEventArgs(ImapClientErrorType.GenericError));
            }
        }



        #endregion

        #region Communication methods

        private bool SendCommand(ImapCommand command, string commandTag)
        {
            bool returnResult = true;

            // Only an untagged command receives the tag passed in; a command re-sent after being
            // requeued keeps its first tag. The caller has used up a tag number either way.
            if (string.IsNullOrEmpty(command.Tag))
            {
                command.SetTag(commandTag);
            }
            string textCommand = command.GetCommandString();

            // A multi-line command string is split on CRLF, and each piece is sent with CRLF added
            // back, so A CRLF B becomes the writes A CRLF and B CRLF. A string ending in CRLF
            // yields a trailing empty piece, which goes out as a bare CRLF.
            string[] commands = textCommand.Split(new string[] {"\r\n"}, StringSplitOptions.None);
            foreach (string com in commands)
            {
                // A failed write does not stop the remaining pieces; the method returns false if
                // any write failed.
                if (!this.SendCommand(com))
                {
                    returnResult = false;
                }

                // For a command with IsLogged false, AlternativeLog is written once per piece in
                // place of the real text.
                this.LogCommand(command.IsLogged ? com : command.AlternativeLog);
            }

            return returnResult;
        }

        /// <summary>
        /// Sends given data string to the server. Adds CRLF automatically.
        /// </summary>
        /// <param name="command">Data to be sent. it should not carry line break at the end.</param>
        private bool SendCommand(string command)
        {
            bool command_sent = false;
            if (this.m_streamOperator != null)
            {
                // Returns false without writing when no stream operator exists yet; ExecuteCommand
                // treats that as a network error.
                command_sent = this.m_streamOperator.WriteStream(command + "\r\n");
            }

            return command_sent;
        }

        /// <summary>
        /// Writes the text exactly as given, with no CRLF appended; ExecuteCommand uses it to send
        /// the CRLF that ends a literal.
        /// </summary>
        private bool SendData(string data)
        {
            bool command_sent = false;
            if (this.m_streamOperator != null)
            {
                command_sent = this.m_streamOperator.WriteStream(data);
            }

            return command_sent;
        }

        /// <summary>
        /// Passes the byte count along with the buffer; the count comes from the command's GetData,
        /// so only that many bytes are meant for the wire.
        /// </summary>
        private bool SendData(byte[] data, int validBytes)
        {
            bool command_sent = false;
            if (this.m_streamOperator != null)
            {
                command_sent = this.m_streamOperator.WriteStream(data, validBytes);
            }

            return command_sent;
        }

        /// <summary>
        /// Sets the reader on the network stream to read invitation from the server. Actually it just sets the reader and the system hangs until our message is read, which is server greeting.
        /// </summary>
        /// <returns></returns>
        private bool InvitationReceived()
        {
            bool invitationReceived = false;
            try
            {
                // Blocks until one line arrives or the receive timeout set in Connect expires. The
                // line's content is not checked, so any line counts as the greeting. An
                // IOException counts as no greeting; any other exception propagates to the caller.
                this.m_responseBuffer.GetLine();
                invitationReceived = true;
            }
            catch (System.IO.IOException)
            {
                invitationReceived = false;
            }

            return invitationReceived;
        }

        /// <summary>
        /// Connect to the end point specified by hostname and port.
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="port"></param>
        /// <returns>bool connection_established</returns>
        private ConnectionResult Connect(string hostname, int port)
        {
            ConnectionResult connectionResult = ConnectionResult.NotConnected;

            try
            {
                // Any previous client is closed first, so each ImapClient holds at most one
                // socket.
                this.DestroyTcpClient();
                // The TcpClient constructor resolves the host and connects synchronously, throwing
                // on failure. The outer catch maps that failure to NotConnected and keeps the
                // message in m_lastError.
                this.m_tcpClient = new TcpClient(hostname, port);
                // long enough for uploads that take more than 5 min
                this.m_tcpClient.ReceiveTimeout = 5 * 60 * 1000;
                //to set it low
                this.m_tcpClient.SendTimeout = 20 * 1000;

                if (this.m_tcpClient.Connected)
                {
                    try
                    {
                        // obtain network stream
                        NetworkStream networkStream = this.m_tcpClient.GetStream();
                        if (networkStream != null)
                        {
                            // Intially it stays raw on netstream
                            this.m_connectStream = ConnectorSettings.Instance.UseSsl
                                              ? this.StartTlsNegotiation(networkStream, hostname)
                                              : networkStream;

                            // With UseSsl the TLS handshake has already happened on connect
                            // (implicit TLS). Otherwise m_connectStream is the raw stream, and the
                            // state machine may negotiate STARTTLS later.
                            if (this.m_connectStream != null)
                            {
                                connectionResult = ConnectionResult.Connected;
                            }
                            else if (ConnectorSettings.Instance.UseSsl)
                            {
                                // Any failed handshake is reported as CertificateNotTrusted, which
                                // GoOnline turns into PermanentError.
                                connectionResult = ConnectionResult.CertificateNotTrusted;
                            }

                            // Called even when the handshake failed, so the stream operator and
                            // response buffer always sit on the current m_connectStream.
                            this.RespawnDataSources();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.m_lastError = ex.Message;
                        this.m_tcpClient.Close();
                        connectionResult = ConnectionResult.NotConnected;
                    }
                }
            }
            catch (Exception ex)
            {
                this.m_lastError = ex.Message;
                connectionResult = ConnectionResult.NotConnected;
            }

            return connectionResult;
        }

        /// <summary>
        /// Trick - Stream is open all the time, only operations on the stream are different for given security level.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="hostname"></param>
        /// <returns></returns>
        private Stream StartTlsNegotiation(Stream stream, string hostname)
        {
            Stream secureStream = null;

            try
            {
                // leaveInnerStreamOpen is true, so disposing the SslStream does not close the
                // stream beneath it. Certificates go to
                // CertificateManager.CustomCertificateValidation. The handshake offers TLS 1.0,
                // 1.1 and 1.2, names hostname as the target host, and turns revocation checking
                // off.
                secureStream = new SslStream(stream, true, new RemoteCertificateValidationCallback(
                                                               ZaltaVex.OutlookConnectorCommunication.Certificates.CertificateManager.CustomCertificateValidation));

                ((SslStream) secureStream).AuthenticateAsClient(hostname, null,
                                                                SslProtocols.Tls | SslProtocols.Tls11 |
                                                                SslProtocols.Tls12, false);
            }
            catch (Exception ex)
            {
                // Every failure, a rejected certificate included, yields null. Connect maps null
                // to CertificateNotTrusted, and StartTls maps it to PermanentError.
                secureStream = null;
                this.DoLog(LogLevel.Error, ex.Message);
            }

            return secureStream;
        }

        /// <summary>
        /// Creates IO processor, which is too be used when network handle changes.
        /// </summary>
        private void RespawnDataSources()
        {
            // The old operator is disposed before a new one is built on m_connectStream. The
            // response buffer is then recreated on the new operator, so nothing read from the old
            // stream carries over.
            if (this.m_streamOperator != null)
            {
                this.m_streamOperator.Dispose();
                this.m_streamOperator = null;
            }

            this.m_streamOperator = new StreamOperator(this.m_connectStream);
            this.m_responseBuffer = new ResponseBuffer(this.m_log, this.m_streamOperator);
        }

        /// <summary>
        /// Close tcp client and make it invalid.
        /// </summary>
        private void DestroyTcpClient()
        {
            // Closing and then nulling the field makes repeated calls no-ops.
            if (this.m_tcpClient != null)
            {
                this.m_tcpClient.Close();
                this.m_tcpClient = null;
            }
        }

        private void Disconnect()
        {
            this.Disconnect(false);
        }

        private void Disconnect(bool force)
        {
            try
            {
                // Unless forced, LOGOUT is sent through ExecuteCommand on the current connection,
                // and errors are only logged. The finally block destroys the socket in every case.
                // The state machine always forces, dropping the connection without LOGOUT.
                if (!force)
                {
                    ImapCommand command = new CmdLogout();
                    this.ExecuteCommand(command);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Disconnect failed", ex);
            }
            finally
            {
                Logger.Instance.WriteLog("Destroying TCP client");
                this.DestroyTcpClient();
            }
        }

        /// <summary>
        /// Main loop function for processing commands at the end devices.
        /// </summary>
        /// <param name="command"></param>
        private CommandExecutionResult ExecuteCommand(ImapCommand command)
        {
            // Takes a new tag from the counter on every call, even when the command already
            // carries one.
            return this.ExecuteCommand(command, this.GetCommandTag);
        }

        /// <summary>
        /// Main loop function for processing commands at the end devices.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="commandTag"></param>
        private CommandExecutionResult ExecuteCommand(ImapCommand command, string commandTag)
        {
            // Runs one command to completion on the current connection without any session
            // handling: it neither connects nor selects, so callers must have the session in a
            // suitable state. The result is Passed only when the command reaches Completed, Error
            // for server-side error states, and NetworkError for failed writes, a disconnected
            // state or any exception.
            CommandExecutionResult toRet = CommandExecutionResult.Passed;

            this.m_currentCommand = command;
            bool executed = false;
            
            // The loop below is driven entirely by CurrentCommandState, which the command moves on
            // in SetResponse and SetData; InitializeCommandState prepares it before the first
            // pass.
            command.InitializeCommandState();

            while (!executed)
            {
                try
                {
                    switch (command.CurrentCommandState)
                    {
                        // Created and Continue both send the command's current text and then read
                        // one response line for the command to interpret.
                        case CommandState.Created:
                        case CommandState.Continue:

                            if (this.SendCommand(command, commandTag))
                            {
                                command.SetResponse(this.m_responseBuffer.GetLine());
                            }
                            else
                            {
                                this.DoLog(LogLevel.Error, string.Format("Unable to continue in command"));
                                toRet = CommandExecutionResult.NetworkError;
                                executed = true;
                            }

                            break;
                        // InProgress and DataDone each read one more line and let the command
                        // choose its next state, so a command stays here for as many lines as the
                        // server sends before the tagged completion.
                        case CommandState.InProgress:
                            {
                                string line = this.m_responseBuffer.GetLine();
                                command.SetResponse(line);
                            }
                            break;

                        case CommandState.DataDone:
                            {
                                string lineData = this.m_responseBuffer.GetLine();
                                command.SetResponse(lineData);
                            }
                            break;

                        // DataReady: the command supplies an outgoing block and returns its length
                        // through dataToSend. The measured time and throughput only feed the
                        // command's statistics and the log.
                        case CommandState.DataReady:
                            {
                                int dataToSend;
                                byte[] data = command.GetData(out dataToSend);
                                DateTime prev = DateTime.Now;
                                if (!this.SendData(data, dataToSend))
                                {
                                    this.DoLog(LogLevel.Error, string.Format("Unable to send data"));
                                    toRet = CommandExecutionResult.NetworkError;
                                    executed = true;
                                }

                                int msec = (DateTime.Now - prev).Milliseconds;
                                command.TotalTimeSendingOnNetwork += msec;

                                DoLog(LogLevel.Normal, string.Format("Network speed: {0:0.##} KB/s", NetworkTools.GetKiloBytesPerSecond(dataToSend, msec)));

                            }
                            break;

                        // DataExpected: exactly ExpectedDataSize bytes are read as one block and
                        // handed to the command, which decides what comes next.
                        case CommandState.DataExpected:
                            {
                                DateTime prev = DateTime.Now;
                                byte[] data = this.m_responseBuffer.GetData(command.ExpectedDataSize);
                                int msec = (DateTime.Now - prev).Milliseconds;
                                command.TotalTimeReceivingOnNetwork += msec;

                                DoLog(LogLevel.Normal, string.Format("Network speed: {0:0.##} KB/s", NetworkTools.GetKiloBytesPerSecond(data.Length, msec)));
                                command.SetData(data);
                            }
                            break;

                        // DataDepleted: after the last outgoing block, a lone CRLF ends the
                        // command line, and then the server's reply is read.
                        case CommandState.DataDepleted:
                            if (this.SendData("\r\n"))
                            {
                                command.SetResponse(this.m_responseBuffer.GetLine());
                            }
                            else
                            {
                                this.DoLog(LogLevel.Error, string.Format("Unable to finish sending data"));
                                toRet = CommandExecutionResult.NetworkError;
                                executed = true;
                            }
                            break;

                        // Completed is the only state that leaves the loop with Passed.
                        case CommandState.Completed:
                            executed = true;
                            break;

                        case CommandState.Disconnected:
                            this.DoLog(LogLevel.Error, string.Format("Execution chain has been disconnected"));
                            toRet = CommandExecutionResult.NetworkError;
                            executed = true;
                            break;

                        // BadCommand, NoCommand and Error all map to Error. Callers that need to
                        // tell them apart read CurrentCommandState afterwards, as Authenticate and
                        // CheckServerVersion do.
                        case CommandState.BadCommand:
                        case CommandState.NoCommand:
                        case CommandState.Error:
                            this.DoLog(LogLevel.Error, string.Format("Server error during the command execution"));
                            toRet = CommandExecutionResult.Error;
                            executed = true;
                            break;
                        default:
                            break;
                    }
                }
                catch (IOException ex)
                {
                    // Timeouts and socket failures surface here as IOException. Every other
                    // exception is also reported as NetworkError, so ProcessCommand treats both
                    // alike and goes Offline to reconnect.
                    this.DoLog(LogLevel.Error, string.Format("Network error during the command execution: {0}", ex.Message));
                    toRet = CommandExecutionResult.NetworkError;
                    executed = true;
                }
                catch (Exception ex)
                {
                    this.DoLog(LogLevel.Error, string.Format("Master error during the command execution: {0}\n\n{1}\n\n", ex.Message, ex.StackTrace));
                    toRet = CommandExecutionResult.NetworkError;
                    executed = true;
                }
            }

            int logBuffer = m_responseBuffer.Size;

            return toRet;
        }
        #endregion

        #region State processing
        private void GoOnline()
        {
            // Acts only from Offline. The host and port used are remembered so that VerifySettings
            // can detect a later change in the settings.
            if (this.m_sessionState == SessionState.Offline)
            {
                this.m_originalHostname = ConnectorSettings.Instance.Hostname;
                this.m_originalPort = ConnectorSettings.Instance.Port;
                ConnectionResult conRes = this.Connect(this.m_originalHostname, this.m_originalPort);
                if (conRes == ConnectionResult.Connected)
                {
                    // A fresh connection has nothing selected, so the next folder-dependent
                    // command sends SELECT.
                    this.m_currentSelectedFolder = null;
                    if (this.InvitationReceived())
                    {
                        this.m_sessionState = SessionState.Online;
                    }
                    else
                    {
                        this.m_sessionState = SessionState.ConnFailed;
                    }
                }
                else if (conRes == ConnectionResult.NotConnected)
                {
                    this.m_sessionState = SessionState.ConnFailed;
                }
                else if (conRes == ConnectionResult.CertificateNotTrusted)
                {
                    // A failed TLS handshake becomes PermanentError, which ends ProcessCommand
                    // without retrying.
                    this.m_sessionState = SessionState.PermanentError;
                }
            }
            //else ignore - we are already online
        }
        #endregion

        #region Testing and obtaining some server info

        public Tuple<string, string> GetUpdateVersion()
        {
            // Returns the update version and URL from the server command, or null. On Error or
            // NetworkError the session is set to Offline, so the next command reconnects from
            // scratch.
            CmdXZaltavexServer xZaltavexServerCommand = new CmdXZaltavexServer();
            CommandExecutionResult res = this.ProcessCommand(xZaltavexServerCommand);
            Tuple<string, string> update = null;

            switch (res)
            {
                case CommandExecutionResult.Passed:
                    {
                        update = new Tuple<string, string>(xZaltavexServerCommand.UpdateVersion, xZaltavexServerCommand.UpdateUrl);
                    }
                    break;
                case CommandExecutionResult.Error:                    
                case CommandExecutionResult.NetworkError:
                    {
                        this.m_sessionState = SessionState.Offline;
                    }
                    break;
            }

            return update;
        }
 
    
        /// <summary>
        /// Thry to get the max usable quota size and update the connetor settings
        /// </summary>
        public void GetQuota()
        {            
            // On success the three quota values are copied into the shared ConnectorSettings; on
            // failure they keep their earlier values.
            CmdGetQuota cmdGetQuota = new CmdGetQuota();
            CommandExecutionResult res = this.ProcessCommand(cmdGetQuota);

            switch (res)
            {
                case CommandExecutionResult.Passed:
                    {
                        ConnectorSettings.Instance.IsQuota = cmdGetQuota.IsQuota;
                        ConnectorSettings.Instance.UsedQuota = cmdGetQuota.UsedQuota;
                        ConnectorSettings.Instance.MaxQuota = cmdGetQuota.MaxQuota;
                    }
                    break;
                case CommandExecutionResult.Error:
                case CommandExecutionResult.NetworkError:
                    {
                        this.m_sessionState = SessionState.Offline;
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets list of XZaltavex provisions.
        /// </summary>
        public List<Provision> GetProvisions()
        {
            List<Provision> provisions = null;

            var command = new CmdXZaltavexProvisions();
            // Runs as DirectAuthenticated, so a session that has just logged in skips the version
            // and password checks before this command.
            var res = this.ProcessCommand(command, false, ProcessCommandType.DirectAuthenticated);
            switch (res)
            {
                case CommandExecutionResult.Passed:
                    {
                        provisions = command.LoadedProvisions;
                    }
                    break;
                case CommandExecutionResult.Error:
                case CommandExecutionResult.NetworkError:
                    {
                        this.m_sessionState = SessionState.Offline;
                    }
                    break;
            }

            return provisions;
        }


        /// <summary>
        /// Gets whether capability is available.
        /// </summary>
        public bool IsProvisionsAvailable()
        {
            bool isAvailable = false;

            var command = new CmdCapability();
            // Sends CAPABILITY again through the state machine and copies only CanDoProvisions,
            // leaving the capability flags in ConnectorSettings as Capabilities last wrote them.
            var res = this.ProcessCommand(command, false, ProcessCommandType.DirectAuthenticated);
            switch (res)
            {
                case CommandExecutionResult.Passed:
                    {
                        isAvailable = command.CanDoProvisions;
                    }
                    break;
                case CommandExecutionResult.Error:
                case CommandExecutionResult.NetworkError:
                    {
                        this.m_sessionState = SessionState.Offline;
                    }
                    break;
            }
            
            return isAvailable;
        }

        private void EnablePrivateBusy()
        {
            // Runs inside the state machine's Authenticated step, so it calls ExecuteCommand
            // directly instead of going back through ProcessCommand.
            CommandExecutionResult res = this.ExecuteCommand(new CmdXZaltavexPrivateBusy());

            switch (res)
            {
                case CommandExecutionResult.Passed:
                    {
                        // Records in the shared settings that private busy is on for this session.
                        ConnectorSettings.Instance.PrivateBusyEnabled = true;
                    }
                    break;
                case CommandExecutionResult.Error:
                case CommandExecutionResult.NetworkError:
                    {
                        this.m_sessionState = SessionState.Offline;
                    }
                    break;
            }
        }

        private void VerifyPasswordExpired()
        {
            CmdXZaltavexServer xZaltavexServerCommand = new CmdXZaltavexServer();
            CommandExecutionResult res = this.ExecuteCommand(xZaltavexServerCommand);
            if (res == CommandExecutionResult.Passed)
            {
                // PassDisableAlias of 1 moves the session to Disconnect and sets the expired flag.
                // ProcessCommand then drops the connection and returns Error without running the
                // command; any other value continues to Unselected.
                if (xZaltavexServerCommand.PassDisableAlias == 1)
                {
                    this.m_sessionState = SessionState.Disconnect;
                    m_isPasswordExpired = true;
                }
                else
                {
                    this.m_sessionState = SessionState.Unselected;
                    // Seeds CalendarInitializer with the server's year, month and day from the
                    // reply. This happens each time a session passes this check, so after every
                    // Classic login.
                    CalendarInitializer.Initialize(new CalendarDate(xZaltavexServerCommand.ServerYear, xZaltavexServerCommand.ServerMonth, xZaltavexServerCommand.ServerDay));
                }
                
            }
            else if (res == CommandExecutionResult.Error)
            {
                this.m_sessionState = SessionState.UnableToReachGroupware;
            }
            else
            {
                this.m_sessionState = SessionState.Offline;
            }
            
        }

        private void CheckServerVersion()
        {
            CmdXZaltavexServer xZaltavexServerCommand = new CmdXZaltavexServer();
            CommandExecutionResult res = this.ExecuteCommand(xZaltavexServerCommand);

            switch (res)
            {
                case CommandExecutionResult.Passed:
                    {
                        this.m_foundVersion = xZaltavexServerCommand.Version;
                        this.m_foundProtocolVersion = xZaltavexServerCommand.ProtocolVersion;
                        // A 10.3 server is measured against the minimal pair and any other server
                        // against the expected pair. For example, found 10.3.5 with protocol
                        // 100305 is compared with 10.3.3 and 100303.
                        if (this.m_foundVersion.StartsWith("10.3") || this.m_foundProtocolVersion.StartsWith("1003"))
                        {
                            this.m_comparedVersion = m_minimalVersion;
                            this.m_comparedProtocolVersion = m_minimalProtocolVersion;
                        }
                        else
                        {
                            this.m_comparedVersion = m_expectedVersion;
                            this.m_comparedProtocolVersion = m_expectedProtocolVersion;
                        }

                        // Passing needs only one of the two comparisons to reach the reference:
                        // ServerVersion.Compare other than -1, or string.Compare of the protocols
                        // other than -1. Found protocol 100400 against 100400 gives 0 and passes.
                        // A passing server moves to PasswordExpired, the state whose step runs the
                        // expiry check.
                        if (ServerVersion.Compare(this.m_foundVersion, this.m_comparedVersion) != -1 ||
                            string.Compare(this.m_foundProtocolVersion, this.m_comparedProtocolVersion) != -1)
                        {
                            this.m_sessionState = SessionState.PasswordExpired;
                        }
                        else
                        {
                            // A server that reported a version but fell short is WrongServer. One
                            // that reported neither string is treated as the groupware service
                            // being unreachable.
                            if (!string.IsNullOrEmpty(this.m_foundVersion) ||
                                !string.IsNullOrEmpty(this.m_foundProtocolVersion))
                            {
                                this.m_sessionState = SessionState.WrongServer;
                            }
                            else
                            {
                                this.m_sessionState = SessionState.UnableToReachGroupware;
                            }
                        }
                    }
                    break;
                case CommandExecutionResult.Error:
                    {
                        // A NoCommand state maps to UnableToReachGroupware and any other error
                        // state to WrongServer; both end the current call.
                        if (xZaltavexServerCommand != null && xZaltavexServerCommand.CurrentCommandState ==
                            CommandState.NoCommand)
                        {
                            this.m_sessionState = SessionState.UnableToReachGroupware;
                        }
                        else
                        {
                            this.m_sessionState = SessionState.WrongServer;
                        }
                    }
                    break;
                case CommandExecutionResult.NetworkError:
                    this.m_sessionState = SessionState.Offline;
                    break;
            }
        }
        private void Capabilities()
        {
            CmdCapability capabilityCommand = new CmdCapability();

            CommandExecutionResult res = this.ExecuteCommand(capabilityCommand);

            // store Capability cotnent before any chance to become offline
            ConnectorSettings.Instance.CanDoPrivateBusy = capabilityCommand.CanDoPrivateBusy;
            ConnectorSettings.Instance.CanDoStartTls = capabilityCommand.CanDoStartTls;
            ConnectorSettings.Instance.CanDoPasswordChange = capabilityCommand.CanDoPasswordChange;
            ConnectorSettings.Instance.LoginDisabled = capabilityCommand.LoginDisabled;
            ConnectorSettings.Instance.CanDoSso = capabilityCommand.CanDoSso;
            ConnectorSettings.Instance.CanDoCramMD5 = capabilityCommand.CanDoCramMD5;
            ConnectorSettings.Instance.CanDoLogin = capabilityCommand.CanDoLogin;
            // The flags written above come from the command whatever its outcome. The
            // CapabilityDone and ReadyForAuthentication steps read them back from
            // ConnectorSettings, not from the command.
            switch (res)
            {
                case CommandExecutionResult.Passed:
                    this.m_sessionState = SessionState.CapabilityDone;
                    break;
                case CommandExecutionResult.NetworkError:
                    this.m_sessionState = SessionState.Offline;
                    break;
                case CommandExecutionResult.Error:
                    this.m_sessionState = SessionState.CapabilityFailed;
                    break;
            }
        }

        private void StartTls()
        {
            ImapCommand tlsCommand = new CmdStartTls();

            CommandExecutionResult res = this.ExecuteCommand(tlsCommand);

            switch (res)
            {
                case CommandExecutionResult.Passed:
                    // TLS established
                    this.m_connectStream = this.StartTlsNegotiation(this.m_connectStream, this.m_originalHostname);
                    // The handshake wraps the current stream rather than a new socket, and the
                    // result is reattached to the existing stream operator. The response buffer
                    // built on that operator therefore keeps working over the encrypted stream.
                    this.m_streamOperator.AttachStream(this.m_connectStream);

                    // A failed handshake attaches null; PermanentError then stops ProcessCommand
                    // before that stream is used.
                    if (this.m_connectStream != null)
                    {
                        this.m_sessionState = SessionState.ReadyForAuthentication;
                    }
                    else
                    {
                        this.m_sessionState = SessionState.PermanentError;
                    }

                    break;
                case CommandExecutionResult.NetworkError:
                    this.m_sessionState = SessionState.Offline;
                    break;
                // A refused STARTTLS is treated like a network error: the session goes Offline and
                // the next step reconnects.
                case CommandExecutionResult.Error:
                    this.m_sessionState = SessionState.Offline;
                    break;
            }
        }

        private void Authenticate(ImapAuthentication authentication)
        {
            ImapCommand authenticateCommand = null;
            switch (authentication)
            {
                // Plain sends LOGIN with the stored user name and password. CramMd5 uses the same
                // credentials in a challenge-response exchange. Sso sends a GSSAPI exchange for
                // the host name the session connected to.
                case ImapAuthentication.Plain:
                    {
                        authenticateCommand =
                            new CmdLogin(ConnectorSettings.Instance.Username,
                                         ConnectorSettings.Instance.Password);
                    }
                    break;
                case ImapAuthentication.CramMd5:
                    {
                        authenticateCommand =
                            new CmdCramMd5(ConnectorSettings.Instance.Username,
                                           ConnectorSettings.Instance.Password);
                    }
                    break;
                case ImapAuthentication.Sso:
                    {
                        authenticateCommand = new CmdGssApi(this.m_originalHostname);
                    }
                    break;
            }

            CommandExecutionResult res = this.ExecuteCommand(authenticateCommand);

            switch (res)
            {
                case CommandExecutionResult.Passed:
                    this.m_sessionState = SessionState.Authenticated;
                    break;
                case CommandExecutionResult.NetworkError:
                    this.m_sessionState = SessionState.Offline;
                    break;
                case CommandExecutionResult.Error:
                    {
                        CommandState state = authenticateCommand.CurrentCommandState;
                        // BadCommand maps to AuthRefused, where ProcessCommand may try another
                        // mechanism. Any other error maps to AuthFailed, which prompts for a
                        // password and tries again.
                        if (state == CommandState.BadCommand)
                        {
                            this.m_sessionState = SessionState.AuthRefused;
                        }
                        else
                        {
                            this.m_sessionState = SessionState.AuthFailed;
                        }
                    }

                    break;
            }
        }

        private void SelectFolder(bool forceSelect, ImapCommand command)
        {
            // A command that is neither folder dependent nor forced goes straight to Selected
            // without SELECT, keeping whatever folder is selected.
            if (forceSelect || command.FolderDependent)
            {
                // A forced or folder-dependent command must name its folder. Otherwise
                // ConnectorException escapes ProcessCommand to the caller, or ends the worker loop
                // that called it.
                if (command.ParentFolder == null)
                {
                    throw new ConnectorException(string.Format("ParentFolder of command {0} that is folder dependent is null",
                                                               command.Name));
                }
                if (command.FolderDependent && command.ParentFolder == null)
                {
                    throw new ConnectorException("Command is folder dependent, but parent folder is null");
                }

                // Because && binds tighter than ||, this reads: folder dependent with nothing
                // selected, or the selected FullPath differs from the command's. A matching
                // FullPath reuses the current selection without a round trip.
                if (command.FolderDependent && this.m_currentSelectedFolder == null || this.m_currentSelectedFolder.FullPath != command.ParentFolder.FullPath)
                {
                    CmdSelect cmdSelect = new CmdSelect(command.ParentFolder.FullPath);
                    CommandExecutionResult res = this.ExecuteCommand(cmdSelect);

                    switch (res)
                    {
                        case CommandExecutionResult.Passed:
                            // The folder is remembered only on success. Error leads to
                            // SelectFailed, which ends ProcessCommand with the session Offline.
                            this.m_currentSelectedFolder = command.ParentFolder;
                            this.m_sessionState = SessionState.Selected;
                            break;
                        case CommandExecutionResult.NetworkError:
                            this.m_sessionState = SessionState.Offline;
                            break;
                        case CommandExecutionResult.Error:
                            this.m_sessionState = SessionState.SelectFailed;
                            break;
                    }
                }
                else
                {
                    this.m_sessionState = SessionState.Selected;
                }
            }
            else
            {
                this.m_sessionState = SessionState.Selected;
            }
        }

        /// <summary>
        /// Called every cycle cause the setting may be changed in any time.
        /// </summary>
        private void VerifySettings()
        {
            // A change of host or port in the settings drops the session to Offline. The Offline
            // step then disconnects without LOGOUT, and GoOnline connects to the new endpoint.
            if (this.m_originalHostname != ConnectorSettings.Instance.Hostname || this.m_originalPort != ConnectorSettings.Instance.Port)
            {
                this.m_sessionState = SessionState.Offline;
            }
        }
        #endregion


        #region Command and connection processing stuff
        /// <summary>
        /// Performs command.
        /// </summary>
        /// <param name="command">Imap command to perform.</param>
        /// <returns>Command execution result..</returns>
        private CommandExecutionResult ProcessCommand(ImapCommand command)
        {
            return this.ProcessCommand(command, false);
        }

        /// <summary>
        /// Performs command.
        /// </summary>
        /// <param name="command">Imap command to perform.</param>
        /// <param name="forceSelect">True to forcibly select the folder (If folder dependent).</param>
        /// <returns>Command execution result..</returns>
        private CommandExecutionResult ProcessCommand(ImapCommand command, bool forceSelect)
        {
            return this.ProcessCommand(command, forceSelect, ProcessCommandType.Classic);
        }
        /// <summary>
        /// State machine main loop.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="forceSelect"></param>
        /// <param name="commandProcessing"></param>
        /// <returns></returns>
        private CommandExecutionResult ProcessCommand(ImapCommand command, bool forceSelect,
                                                      ProcessCommandType commandProcessing)
        {
            // Error is the result whenever the loop ends before the Selected step runs the
            // command, for example after connection, authentication, version or selection
            // failures, or when the network status is already Offline at entry.
            CommandExecutionResult result = CommandExecutionResult.Error;

            // Three separate counters: offline_retries counts failed connects, disconnected_tries
            // counts network errors while executing, and auth_more_tries counts failed logins.
            // Each one ends the loop once it exceeds m_maxAttempts, which with the value 1 means
            // on the second failure.
            int offline_retries = 0;
            int disconnected_tries = 0;
            int auth_more_tries = 0;
            // fallBackFromSso records that SSO was tried in this call, which allows one fallback
            // to another mechanism if SSO is refused. plainLoginRetried limits the extra plain
            // LOGIN retry to one per call.
            bool fallBackFromSso = false;
            bool finished = false;
            bool plainLoginRetried = false;

            // The network status is checked before every step, so Stop ends a running call after
            // its current step.
            while (!finished && this.m_networkStatus == Status.Online)
            {
                this.VerifySettings();
                switch (this.m_sessionState)
                {
                    case SessionState.Offline:

                        this.DoLog(LogLevel.Normal, string.Format("Session is offline"));

                        // Drops any old socket without LOGOUT before reconnecting. If the connect
                        // fails, GoOnline leaves the state at ConnFailed or PermanentError.
                        this.Disconnect(true);
                        this.GoOnline();

                        break;

                    case SessionState.Online:
                        this.DoLog(LogLevel.Normal, string.Format("Session is online"));
                        // Reached after connecting, and again after AuthFailed, which re-reads
                        // capabilities on the same connection before the next login attempt.
                        this.Capabilities();

                        break;

                    case SessionState.CapabilityDone:
                        this.DoLog(LogLevel.Normal, string.Format("Session is unsecured, ready for TLS"));
                        // With UseSsl the channel is encrypted since Connect, so STARTTLS is
                        // skipped. With the Encrypted line level, STARTTLS is required, and a
                        // server not offering it is a permanent error. Otherwise authentication
                        // proceeds on the plain line.
                        if (ConnectorSettings.Instance.UseSsl)
                        {
                            this.m_sessionState = SessionState.ReadyForAuthentication;
                        }
                        else if (ConnectorSettings.Instance.LineSecurityLevel == ConnectorSettings.LineSecurity.Encrypted)
                        {
                            if (ConnectorSettings.Instance.CanDoStartTls)
                            {
                                this.DoLog(LogLevel.Normal, string.Format("Starting TLS"));
                                this.StartTls();
                            }
                            else
                            {
                                this.DoLog(LogLevel.Normal, string.Format("STARTTLS is set, but server is not offering this option amongst capabilities"));
                                this.m_sessionState = SessionState.PermanentError;
                            }
                        }
                        else
                        {
                            this.DoLog(LogLevel.Normal, string.Format("Plain connection is used"));
                            this.m_sessionState = SessionState.ReadyForAuthentication;
                        }

                        break;

                    case SessionState.ReadyForAuthentication:
                        this.DoLog(LogLevel.Normal, string.Format("Session is ready for authentication"));
                        // Mechanism order: SSO when both configured and offered, else CRAM-MD5
                        // when offered, else plain LOGIN only on a secured line. With none of
                        // these available, the session moves to AuthRefused.
                        if (ConnectorSettings.Instance.UseSso && ConnectorSettings.Instance.CanDoSso)
                        {
                            this.Authenticate(ImapAuthentication.Sso);
                            // Set after the SSO attempt whatever its outcome; only the AuthRefused
                            // step reads it.
                            fallBackFromSso = true;
                        }
                        else if (ConnectorSettings.Instance.CanDoCramMD5)
                        {
                            this.Authenticate(ImapAuthentication.CramMd5);
                        }
                        else if (ConnectorSettings.Instance.CanDoLogin && ConnectorSettings.Instance.LineSecured)
                        {
                            this.Authenticate(ImapAuthentication.Plain);
                        }
                        else
                        {
                            this.m_sessionState = SessionState.AuthRefused;
                        }
                        break;

                    case SessionState.ConnFailed:
                        this.DoLog(LogLevel.Normal, string.Format("Session connection failed"));
                        if (!ConnectorSettings.Instance.DoNotShowConnectErrors)
                        {
                            ServiceProvider.Instance.GuiProvider.CannotConnect();
                        }

                        // With m_maxAttempts at 1, a call makes at most two connection attempts.
                        // The GUI is told about each failure unless connect errors are suppressed.
                        offline_retries++;

                        this.m_sessionState = SessionState.Offline;
                        finished = (offline_retries > m_maxAttempts);
                        break;

                    // The GUI is shown the expected, minimal and found versions, then the call
                    // ends. The state returns to Offline, so the next call starts over with a
                    // fresh connection.
                    case SessionState.WrongServer:
                        this.DoLog(LogLevel.Normal, string.Format("Wrong the server protocol version, exp {0}, min {1}, found {2}", m_expectedProtocolVersion, m_minimalProtocolVersion, this.m_foundProtocolVersion));
                        ServiceProvider.Instance.GuiProvider.WrongServerVersion(Setup.Core.Tools.SafeStringFormat(Setup.Core.Localizer.Instance.GetText("WS_TEXT_NOGO"), new object[] { m_expectedVersion, m_minimalVersion, this.m_foundVersion }));
                        this.m_sessionState = SessionState.Offline;
                        finished = true;
                        break;

                    case SessionState.UnableToReachGroupware:
                        this.DoLog(LogLevel.Normal,
                                   string.Format("Unable to login to groupware service."));

                        ServiceProvider.Instance.GuiProvider.UnableToReachGroupwareService(
                            Setup.Core.Tools.SafeStringFormat(Setup.Core.Localizer.Instance.GetText("URG_TEXT_NOGW")));

                        this.m_sessionState = SessionState.Offline;
                        finished = true;
                        break;
                    case SessionState.Authenticated:
                        this.DoLog(LogLevel.Normal, string.Format("Session is authenticated"));
                        switch (commandProcessing)
                        {
                            case ImapClient.ProcessCommandType.Classic:
                                {
                                    if (ConnectorSettings.Instance.CanDoPrivateBusy)
                                    {
                                        this.DoLog(LogLevel.Debug, string.Format("Attempting to enable private busy"));
                                        this.EnablePrivateBusy();
                                    }
                                    // Set whatever the outcome of EnablePrivateBusy, so its
                                    // failure, the Offline it sets included, does not stop the
                                    // setup. The next step is the server version check.
                                    this.m_sessionState = SessionState.PrivateBusyEnabled;
                                }
                                break;
                            case ImapClient.ProcessCommandType.DirectAuthenticated:
                                // DirectAuthenticated skips private busy, the version check, the
                                // password check and folder selection.
                                this.m_sessionState = SessionState.Selected;
                                break;
                        }

                        break;
                    case SessionState.PrivateBusyEnabled:
                        this.DoLog(LogLevel.Normal, string.Format("Private busy was remedied"));
                       // Runs the server version check. A passing server moves on to
                       // PasswordExpired, whose step then runs the expiry check.
                       this.CheckServerVersion();

                        break;

                    case SessionState.PasswordExpired:
                        this.DoLog(LogLevel.Normal, string.Format("Verify password is expired"));
                        this.VerifyPasswordExpired();
                        break;

                    case SessionState.Disconnect:
                        this.DoLog(LogLevel.Normal, string.Format("Session is disconnected"));
                        // Reached when the password is reported disabled. The call ends with Error
                        // and the socket dropped without LOGOUT. The state stays Disconnect, so
                        // later calls end here too until something such as GoOffline, Stop or a
                        // changed host or port sets Offline.
                        finished = true;
                        this.Disconnect(true);

                        break;
                    case SessionState.Unselected:
                        this.DoLog(LogLevel.Normal, string.Format("Session folder is not selected"));
                        // Runs before every command, but SelectFolder sends SELECT only when the
                        // command's folder differs from the current one.
                        this.SelectFolder(forceSelect, command);

                        break;

                    case SessionState.SelectFailed:
                        this.DoLog(LogLevel.Normal, string.Format("Session folder selection failed"));

                        this.m_sessionState = SessionState.Offline;
                        finished = true;
                        break;

                    case SessionState.CapabilityFailed:
                        this.DoLog(LogLevel.Normal, string.Format("Reading capabilities failed"));

                        this.m_sessionState = SessionState.Offline;
                        finished = true;
                        break;

                    case SessionState.Selected:
                        this.DoLog(LogLevel.Normal, string.Format("Session was selected, executing command"));
                        // After a result other than a network error, the session returns to
                        // Unselected, ready for the next command on the same connection.
                        // disconnected_tries is pushed past the limit, so the loop ends after one
                        // execution. A first network error reconnects and runs the command once
                        // more before giving up.
                        result = this.ExecuteCommand(command);
                        if (result == CommandExecutionResult.NetworkError)
                        {
                            this.DoLog(LogLevel.Normal, string.Format("Result is network error, going offline"));
                            this.m_sessionState = SessionState.Offline;
                            disconnected_tries++;
                        }
                        else
                        {
                            this.DoLog(LogLevel.Normal, string.Format("Result is {0}, going unselected", result));
                            this.m_sessionState = SessionState.Unselected;
                            disconnected_tries = m_maxAttempts + 1;
                        }

                        finished = (disconnected_tries > m_maxAttempts);
                        break;

                    case SessionState.AuthRefused:
                        // After a refused SSO, the first of CRAM-MD5 or plain LOGIN that is
                        // available is tried. The flag is cleared first, so this branch runs at
                        // most once per call.
                        if (fallBackFromSso)
                        {
                            fallBackFromSso = false;
                            if (ConnectorSettings.Instance.CanDoCramMD5)
                            {
                                this.Authenticate(ImapAuthentication.CramMd5);
                                break;
                            }
                            if (ConnectorSettings.Instance.CanDoLogin && ConnectorSettings.Instance.LineSecured)
                            {
                                this.Authenticate(ImapAuthentication.Plain);
                                break;
                            }
                        }

                        // to retry auth, that may have failed rarely from some reason.
                        if (ConnectorSettings.Instance.CanDoCramMD5 && ConnectorSettings.Instance.CanDoLogin && ConnectorSettings.Instance.LineSecured &&
                            !ConnectorSettings.Instance.LoginDisabled && !plainLoginRetried)
                        {
                            // Reached when the server offers both CRAM-MD5 and LOGIN, the line is
                            // secured and LoginDisabled is false. One plain LOGIN is tried; a
                            // refusal after that, or any refusal failing these conditions, becomes
                            // AuthFailed.
                            this.DoLog(LogLevel.Normal, string.Format("Retrying AD login"));
                            plainLoginRetried = true;
                            this.Authenticate(ImapAuthentication.Plain);
                        }
                        else
                        {
                            this.m_sessionState = SessionState.AuthFailed;
                        }
                        break;

                    case SessionState.AuthFailed:

                        this.DoLog(LogLevel.Normal, string.Format("Session authentication failed"));

                        if (!ConnectorSettings.Instance.DoNotShowLoginErrors)
                        {
                            ServiceProvider.Instance.GuiProvider.ChangePassword();
                        }

                        // Going back to Online re-reads capabilities and authenticates again on
                        // the same connection, with whatever credentials the settings hold by
                        // then. The second failure ends the call.
                        this.m_sessionState = SessionState.Online;
                        auth_more_tries++;
                        finished = auth_more_tries > m_maxAttempts;
                        break;

                    case SessionState.PermanentError:
                        this.DoLog(LogLevel.Normal, string.Format("Unable to establish secured connection"));

                        finished = true;
                        // Ends the call but leaves the state as it is, so every later call also
                        // returns Error immediately, until GoOffline, Stop or a changed host or
                        // port sets Offline.
                        result = CommandExecutionResult.Error;

                        break;
                }
            }

            this.DoLog(LogLevel.Normal, string.Format("Reporting command execution result: {0}", result));
            // ReportSuccess runs for every outcome. Queued fetches and appends are reported as
            // completed even when they failed, and passed commands in Continue state are requeued.
            this.ReportSuccess(command, result);

            return result;
        }

        /// <summary>
        /// Disconnect client and destroy resources.
        /// </summary>
        public void GoOffline()
        {

            // make us offline anyway
            try
            {
                // Sends LOGOUT through ExecuteCommand on the current connection and destroys the
                // socket. Any exception is swallowed, so the state below is always set.
                this.Disconnect();
            }
            catch (Exception)
            {

            }

            this.m_sessionState = SessionState.Offline;
        }
        #endregion

        #region Worker threads stuff

        #region Command queues processing

        protected void DoImapCommandsStandardQueue()
        {
            try
            {
                while (!m_abort)
                {
                    // After each standard command the whole priority queue is drained, so priority
                    // work waits behind at most one standard command. Once the standard queue is
                    // empty, the priority queue is drained again before waiting up to
                    // m_maxWaitTime for an enqueue signal.
                    while (!this.m_imapCommandsStandardQueue.IsEmpty && !m_abort)
                    {
                        // Every command goes through ProcessCommand, so this worker connects and
                        // logs in on demand. An exception escaping it, such as ConnectorException
                        // from SelectFolder, ends this loop and the thread.
                        this.ProcessCommand(this.m_imapCommandsStandardQueue.Dequeue());

                        this.ProcessImapCommandsPriorityQueue();
                    }

                    if (!m_abort)
                    {
                        this.ProcessImapCommandsPriorityQueue();
                        this.m_waitForCommands.WaitOne(m_maxWaitTime);
                    }
                }

                // On a normal exit the session is closed with LOGOUT, unless the network status is
                // already Offline.
                if (this.m_networkStatus != Status.Offline)
                {
                    this.GoOffline();
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown while aborting, such as the ThreadInterruptedException from
                // Stop or a failed read on the closed socket, are logged as a normal termination.
                if (!m_abort)
                {
                    Logger.Instance.WriteLog(string.Format("EXCEPTION DoImapCommandsStandardQueue {0} {1}", ex.Message, ex.StackTrace));
                }
                else
                {
                    Logger.Instance.WriteLog("Standard termination");
                }
            }
        }

        private void ProcessImapCommandsPriorityQueue()
        {
            // m_abort is checked before and after each command, so Stop takes effect between
            // commands rather than in the middle of one.
            while (!m_imapCommandsPriorityQueue.IsEmpty && !m_abort)
            {
                this.ProcessCommand(this.m_imapCommandsPriorityQueue.Dequeue());

                if (m_abort)
                {
                    break;
                }
            }
        }
        #endregion

        #region Request queue processing
        protected void DoRequestWorkerThread()
        {
            try
            {
                while (!m_abort)
                {
                    // Requests are only turned into queued commands on this thread. No network I/O
                    // happens here; the command worker executes what gets queued.
                    while (!this.m_requestQueue.IsEmpty && !m_abort)
                    {
                        this.ProceedRequest(this.m_requestQueue.Dequeue());
                    }

                    if (!m_abort)
                    {
                        this.m_waitForRequests.WaitOne(m_maxWaitTime);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!m_abort)
                {
                    Logger.Instance.WriteLog(string.Format("EXCEPTION  DoRequestWorkerThread {0} {1}",ex.Message, ex.StackTrace));
                }
                else
                {
                    Logger.Instance.WriteLog("Standard termination");
                }
            }
        }
        #endregion

        #endregion

        #region Logging
        private void LogCommand(string command)
        {
            if (this.m_log != null)
            {
                // A command longer than 1000 characters is logged as its first and last 500
                // characters, with the count of omitted characters between them. A 1500-character
                // command logs 500 + 500 and notes 500 omitted.
                this.m_log.WriteLog(LogLevel.Normal, string.Format(">>> {0}", command.Length > 1000 ? command.Substring(0,500) + "\n.."+(command.Length- 1000) +" chars between ommited..\n"+ command.Substring(command.Length - 500, 500) : command));
            }
        }

        private void DoLog(LogLevel level, string message)
        {
            if (this.m_log != null)
            {
                this.m_log.WriteLog(level, message);
            }
        }

        /// <summary>
        /// Logs message that has been passed as parameter.
        /// </summary>
        /// <param name="message">Message to be written to log file.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DoDebugLog(string message)
        {
            // Marked Conditional on DEBUG, so calls to this method, argument evaluation included,
            // vanish from builds without that symbol.
            this.DoLog(LogLevel.Normal, message);
        }
        #endregion

        #region Disposable implementation
        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize keeps the runtime from finalizing an object that has already been
            // cleaned up here.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // m_isDisposed makes a second Dispose a no-op.
            if (!this.m_isDisposed)
            {
                if (disposing)
                {
                    if (this.m_clientMode == ClientMode.Asynchronous)
                    {
                        try
                        {
                            // Removing with a new delegate instance works because delegates
                            // compare equal by target and method. The empty catch lets disposal
                            // continue whatever the removal throws.
                            this.m_requestQueue.NewItemAdded -= new QueueEventDelegate(OnNewItemAdded);

                            this.m_imapCommandsPriorityQueue.NewItemAdded -= new FolderQueueEventDelegate(OnNewCommandAdded);
                            this.m_imapCommandsStandardQueue.NewItemAdded -= new FolderQueueEventDelegate(OnNewCommandAdded);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (this.m_waitSynchronously != null)
                    {
                        this.m_waitSynchronously.Close();
                        this.m_waitSynchronously = null;
                    }

                    if (this.m_waitForRequests != null)
                    {
                        this.m_waitForRequests.Close();
                        this.m_waitForRequests = null;
                    }
                    // The timer is disarmed with Change before it is disposed.
                    if (this.m_idleTimer != null)
                    {
                        this.m_idleTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.m_idleTimer.Dispose();
                        this.m_idleTimer = null;
                    }
                    if (this.m_waitForRequests != null)
                    {
                        this.m_waitForRequests.Close();
                        this.m_waitForRequests = null;
                    }

                    if (this.m_waitForCommands != null)
                    {
                        this.m_waitForCommands.Close();
                        this.m_waitForCommands = null;
                    }

                    // Disposes the stream operator before the socket. Worker threads are not
                    // stopped here; that is Stop's job, so Stop should run before Dispose on an
                    // asynchronous client.
                    if (this.m_streamOperator != null)
                    {
                        this.m_streamOperator.Dispose();
                        this.m_streamOperator = null;
                    }

                    this.DestroyTcpClient();
                }

                this.m_isDisposed = true;
            }
        }
        #endregion
    }
}
