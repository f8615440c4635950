/*
 * Joins the real sync engine to an Outlook object model and a Redemption session for end-to-end
 * tests, and lets tests inspect both the Outlook side and the server side. SyncEngineHost builds
 * the profile and services in its constructor. Bind then writes the connector settings for the
 * server, and Start brings up SyncerCore and queues the first folder synchronisation; Bind must
 * come before Start. Dispose undoes all of this. OutlookLoader answers the engine's ILoader calls
 * and turns store events into HandleEvent requests. NotificationDisplay records what the
 * notification centre shows, ServerMailbox speaks IMAP to the server as a second client, and Wait
 * polls for effects the engine produces on its own threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using DeployOutlookAddIn.Controls;
using OfficeStandIn;
using Redemption;
using Setup.Core;
using Xunit;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorCore.ColorManagement;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Core.Items;
using Zaltavex.OutlookConnectorCore.Notifications;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Interfaces.Notifications;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using ZaltaVex.OutlookConnectorCommunication.Certificates;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// Polls a condition with a bound (the engine works on its own threads; a condition that meets the store or the
    /// server in the middle of a change counts as not met yet).
    /// </summary>
    public static class Wait
    {
        /// <summary>
        /// Default bound in milliseconds: 30 seconds of polling at 100 ms steps, roughly 300
        /// evaluations.
        /// </summary>
        public const int Timeout = 30000;

        public static bool Until(Func<bool> condition, int timeout = Timeout)
        {
            // The deadline is checked only after each evaluation, so the condition runs at least
            // once even with a timeout of 0.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (true)
            {
                try
                {
                    if (condition())
                    {
                        return true;
                    }
                }
                catch (COMException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                catch (NullReferenceException)
                {
                }
                catch (KeyNotFoundException)
                {
                }
                // On timeout this returns false instead of throwing, so callers assert on the
                // result and add their own message.
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Keeps the last value the finder returned, so it yields the object once one appears and
        /// null if the bound passes first.
        /// </summary>
        public static T For<T>(Func<T> find, int timeout = Timeout) where T : class
        {
            T found = null;
            // An exception thrown inside find leaves found at its previous value, because Until
            // catches it before the assignment completes.
            Until(() => (found = find()) != null, timeout);
            return found;
        }
    }

    /// <summary>
    /// The sync engine joined as ThisAddIn joins it (LoaderStartup, InitializeSyncerCore, RunSyncerCore): a stand-in
    /// Outlook over a temporary profile with the wizard's POP3 account "Connector", Redemption attached to its session,
    /// the connector's database beside the profile's store bound to a groupware server stand-in on 127.0.0.1, then
    /// SyncerCore.Initialize(loader, FolderManager, ItemManager) and Start, and the initial folder synchronisation.
    /// The ILoader is <see cref="OutlookLoader"/>: ThisAddIn can't serve as one without its VSTO start-up, whose licence
    /// check shows modal dialogs. With ZTEST_LOG=&lt;folder&gt; the product's log is written there.
    /// </summary>
    public sealed class SyncEngineHost : IDisposable
    {
        /// <summary>
        /// Each host gets its own GUID-named folder, which holds the profile and the install
        /// folder, so one recursive delete in Dispose removes both.
        /// </summary>
        private readonly string m_profileFolder = Path.Combine(Path.GetTempPath(), "zol" + Guid.NewGuid().ToString("N"));
        private readonly string m_installFolder;
        private bool m_started;

        public SyncEngineHost(GroupwareServerFixture server)
        {
            Server = server;
            m_installFolder = Path.Combine(m_profileFolder, "install");
            Directory.CreateDirectory(m_installFolder);
            // Both ports are picked before the account is created, because AddPop3Account and Bind
            // write them into the profile and the settings.
            Pop3Port = FreePort();
            SmtpPort = FreePort();
            Loader = new OutlookLoader();

            string log = Environment.GetEnvironmentVariable("ZTEST_LOG");
            if (!string.IsNullOrEmpty(log))
            {
                // Logging is switched on only when ZTEST_LOG is set, and Dispose closes the log
                // under the same check.
                Logger.Instance.Enabled = true;
                Logger.Instance.SetLogLevel(LogLevel.Debug);
                Logger.Instance.CreateLog(log);
            }

            // LoaderStartup: localizer, install location, Outlook and Redemption
            if (!Localizer.Instance.AvailableLangs.Contains("en"))
            {
                // once per process, as the add-in's start-up does
                Localizer.Instance.InitialiseLangList("DeployOutlookAddIn.Lang", typeof(ThisAddIn).Assembly);
            }
            // The settings singleton is reset here because an earlier host's Dispose may have left
            // state behind. IsAborting is cleared so that a new engine does not start out shutting
            // down.
            Localizer.Instance.SetLanguage("en");
            ConnectorSettings.Instance.InstallLocation = m_installFolder;
            ConnectorSettings.Instance.IsAborting = false;

            Application = OutlookStandIn.CreateApplication(m_profileFolder);
            OutlookStandIn.AddPop3Account(Application, "Connector", GroupwareServerFixture.Email, "Connector", "127.0.0.1", Pop3Port, SmtpPort);
            // The loader needs the application before any service is given Loader.Proxy, because
            // its Outlook-side calls go through Application.Session.
            Loader.Application = Application;
            ServiceProvider.Instance.Initialize(Loader.Proxy);
            Display = new NotificationDisplay();
            NotificationCenter.Instance.Initialize(Display, Loader.Proxy);
            RootObjectsManagerOOM.Instance.Initialize(Loader.Proxy, Application);
            // Redemption is attached to the same MAPI session Outlook uses, so both views see one
            // profile.
            Assert.True(RdoSessionManager.Instance.Initialize(Application.Session.MAPIOBJECT));
        }

        public GroupwareServerFixture Server { get; }

        public Outlook.Application Application { get; }

        public OutlookLoader Loader { get; }

        public NotificationDisplay Display { get; }

        public SyncerCore Core { get; private set; }

        public FolderManager FolderManager { get; private set; }

        public ItemManager ItemManager { get; private set; }

        public int Pop3Port { get; }

        public int SmtpPort { get; }

        /// <summary>
        /// Reads through Core, which only Start sets, so calling this before Start throws
        /// NullReferenceException.
        /// </summary>
        public Database Database
        {
            get { return Core.GetDatabase(); }
        }

        public RDOSession Session
        {
            get { return RdoSessionManager.Instance.GetSession(); }
        }

        /// <summary>
        /// The profile's POP3 account delivering to the default store, as ThisAddIn.GetDefaultPOPAccount finds it.
        /// </summary>
        public RDOPOP3Account DefaultPop3Account()
        {
            RDOSession session = Session;
            // Redemption collections are 1-based, so the loop runs from 1 to Count inclusive. The
            // first POP3 account whose delivery store matches the default store wins, and null
            // comes back if there is none.
            for (int i = 1; i <= session.Accounts.Count; i++)
            {
                RDOPOP3Account account = session.Accounts.get__Item(i) as RDOPOP3Account;
                if (account != null && account.AccountType == rdoAccountType.olPop3 && session.CompareEntryIDs(account.DeliverToStore.EntryID, session.Stores.DefaultStore.EntryID))
                {
                    account.POP3_RememberPassword = true;
                    account.Save();
                    account.POP3_Password = "AnyPassword";
                    return account;
                }
            }
            return null;
        }

        /// <summary>
        /// Binds the profile to the server as the settings dialog leaves it (SyncerCore.CreateDatabaseAndSettings,
        /// then the dialog's values), so that the next start finds an existing database.
        /// </summary>
        public void Bind(Action<ConnectorSettings> configure = null, string password = GroupwareServerFixture.Password)
        {
            // A separate SyncerCore is used only to create the database and the settings. It is
            // torn down again after saving, and Start later builds the core that actually runs.
            var binder = new SyncerCore();
            binder.CreateDatabaseAndSettings(DefaultPop3Account());
            ConnectorSettings settings = ConnectorSettings.Instance;
            settings.Hostname = "127.0.0.1";
            settings.Port = Server.ImapPort;
            settings.ServerSmtpPort = Server.SmtpPort;
            settings.Pop3Port = Pop3Port;
            settings.SmtpPort = SmtpPort;
            settings.LineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
            settings.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
            settings.UseSso = false;
            settings.Username = GroupwareServerFixture.Email;
            settings.Email = GroupwareServerFixture.Email;
            settings.DisplayName = "Anna";
            settings.RememberPassword = false;
            settings.Password = password;
            settings.SynchronizeImmediately = true;
            settings.UseOutlookSyncTime = false;
            settings.DoNotShowProgress = true;
            settings.ReadReceiptHandle = false;
            settings.ApplyThresholdToAlreadyExistingMails = false;
            settings.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Full;
            settings.ServerWins = true;
            settings.SetAddedFolderAutoSync = true;
            settings.SyncSignatures = false;
            settings.CheckForUpdates = false;
            settings.SyncForNDays = 0;
            // The hook runs after all the defaults and before Save, so whatever a test changes
            // there is what gets persisted.
            configure?.Invoke(settings);
            settings.Save();
            binder.DestroyDatabase();
        }

        /// <summary>
        /// LoaderStartup from InitializeSyncerCore to the initial folder synchronisation.
        /// </summary>
        public void Start()
        {
            Core = new SyncerCore();
            string databasePath;
            // This fails unless Bind has already saved settings for this account, which is why
            // StartSynchronized calls Bind first.
            Assert.True(Core.InitializeDatabaseAndSettings(DefaultPop3Account(), out databasePath));
            Assert.False(Core.SettingsIsEmpty());
            ConnectorSettings.Instance.DatabasePath = databasePath;

            TimezonesManager.Instance.Initialize(Application);
            Core.ResetPop3Port();
            Core.ResetSmtpPort();
            CertificateManager.Instance.Initialize(Loader);
            ConnectorSettings.Instance.Save();
            TempFolderManager.Initialize(Application, Core.GetDatabase());
            ConnectorSettings.Instance.TempFolderCreated = true;
            ConnectorSettings.Instance.Save();
            OutlookColors.Initialize(Application);
            CategoryManager.Initialize(Core.GetDatabase());

            // RunSyncerCore
            FolderManager = RootObjectsManagerOOM.Instance.FolderManager;
            // The item manager is handed to the loader before Core.Initialize, because the
            // loader's Display* answers call into Loader.ItemManager as soon as the engine starts.
            ItemManager = new ItemManager(Loader.Proxy, FolderManager, Application);
            Loader.ItemManager = ItemManager;
            Core.Initialize(Loader.Proxy, FolderManager, ItemManager);
            Core.Start();
            // Marked only after Core.Start returns, so Dispose shuts the engine down only when it
            // actually ran.
            m_started = true;

            // InstallHandlers (the store events) and the initial folder synchronisation
            Loader.InstallHandlers(Core);
            NotificationCenter.Instance.InitializeDatabaseAccess(Core, Core.GetDatabase());
            Core.EnqueueRequest(new FolderSynchronization());
        }

        /// <summary>
        /// Binds with the given settings, starts and waits for the folder tree of the server in the store.
        /// </summary>
        public void StartSynchronized(Action<ConnectorSettings> configure = null)
        {
            Bind(configure);
            Start();
            // Finished means the server's Calendar folder is in the database and no folder
            // synchronisation is running any longer.
            Assert.True(Wait.Until(() => DbFolder("Calendar") != null && !Core.FolderSyncIsRunning()), "the initial folder synchronisation did not finish");
        }

        public Folder DbFolder(string fullPath)
        {
            List<Folder> folders = Core.GetDatabase().GetFolders();
            // Matches FullPath exactly and returns null both when no folder matches and when the
            // database returns no list.
            return folders == null ? null : folders.FirstOrDefault(f => f.FullPath == fullPath);
        }

        public RDOFolder RdoFolder(string fullPath)
        {
            Folder folder = DbFolder(fullPath);
            // A folder's OutlookId is used as the Outlook entry id, which resolves the stored
            // folder to its folder in the store.
            return folder == null ? null : Session.GetFolderFromID(folder.OutlookId);
        }

        public RDOFolder StoreRoot
        {
            get { return Session.Stores.DefaultStore.IPMRootFolder; }
        }

        public static RDOFolder Child(RDOFolder parent, string name)
        {
            foreach (RDOFolder folder in parent.Folders)
            {
                if (folder.Name == name)
                {
                    return folder;
                }
            }
            return null;
        }

        public static List<RDOMail> Messages(RDOFolder folder)
        {
            var list = new List<RDOMail>();
            // Copies the items into a list so that callers can filter and count them with LINQ.
            foreach (RDOMail mail in folder.Items)
            {
                list.Add(mail);
            }
            return list;
        }

        public List<RDOMail> Messages(string folderPath)
        {
            RDOFolder folder = RdoFolder(folderPath);
            return folder == null ? new List<RDOMail>() : Messages(folder);
        }

        public RDOMail Message(string folderPath, Func<RDOMail, bool> match)
        {
            RDOFolder folder = RdoFolder(folderPath);
            return folder == null ? null : Messages(folder).FirstOrDefault(match);
        }

        public Item DbItem(string folderPath, string entryId)
        {
            return Core.GetDatabase().GetItem(DbFolder(folderPath), entryId);
        }

        /// <summary>
        /// Synchronises the items of one folder now (as the explorer does on a folder switch).
        /// </summary>
        public void SyncFolder(string fullPath, bool full = false)
        {
            Folder folder = DbFolder(fullPath);
            Assert.NotNull(folder);
            // full asks for a complete item synchronisation of the folder, while the default asks
            // for the Specified type the explorer's folder switch uses.
            Core.EnqueueRequest(full ? new ItemSynchronization(folder.OutlookId, true) : new ItemSynchronization(folder.OutlookId, ItemSynchronization.SyncType.Specified));
        }

        public void Dispose()
        {
            try
            {
                // Store events are unhooked first so that no new requests reach a core that is
                // shutting down. This also works when Start never ran, because UninstallHandlers
                // checks whether a store was hooked.
                Loader.UninstallHandlers();
                if (m_started)
                {
                    // IsAborting is set before ShutDown so that work still running can see the
                    // shutdown. The finally block clears it again for the next host.
                    ConnectorSettings.Instance.IsAborting = true;
                    Core.ShutDown();
                    Core.Dispose();
                    FolderManager.Dispose();
                    ItemManager.Dispose();
                }
                // The database is destroyed whenever a core exists, even if Start failed part-way
                // and m_started stayed false.
                if (Core != null)
                {
                    Core.DestroyDatabase();
                }
                RdoSessionManager.Instance.Destroy();
            }
            finally
            {
                CertificateManager.Instance.Uninitialize();
                ConnectorSettings.Instance.IsAborting = false;
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ZTEST_LOG")))
                {
                    Logger.Instance.Close();
                }
                try
                {
                    // An IOException while removing the profile folder is swallowed, so a file
                    // that is still locked does not fail the test.
                    Directory.Delete(m_profileFolder, true);
                }
                catch (IOException)
                {
                }
            }
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick a free loopback port. The port number is read and
            // the listener released, so the port is free again for the profile to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The ILoader the engine calls back: ThisAddIn's part in Outlook. The Outlook-side calls do what ThisAddIn does
    /// (the item manager shows items, flags, attendees and properties; categories are Outlook's session categories;
    /// progress is the add-in's EmptySynchronizationEvent; the store events are enqueued as HandleEvent requests as
    /// ThisAddIn.InstallHandlers wires them); dialogs and GUI notices are recorded and answered with
    /// <see cref="AnswerOk"/> instead of being shown. (A proxy, so that the tests need no WinForms reference.)
    /// </summary>
    public sealed class OutlookLoader : RealProxy, ICertificateValidation
    {
        /// <summary>
        /// These match the WinForms DialogResult values OK = 1, Cancel = 2, Yes = 6 and No = 7, so
        /// the engine's enum-typed answers can be built without referencing WinForms.
        /// </summary>
        private const int DialogOk = 1;
        private const int DialogCancel = 2;
        private const int DialogYes = 6;
        private const int DialogNo = 7;
        /// <summary>
        /// The engine calls into the loader from its own threads, so every access to this list is
        /// locked.
        /// </summary>
        private readonly List<string> m_calls = new List<string>();
        private SyncerCore m_core;
        private RDOStore m_store;
        /// <summary>
        /// The answer to the latest question, which the engine reads back through the
        /// AskQuestionResult property.
        /// </summary>
        private int m_lastAnswer;

        public OutlookLoader()
            : base(typeof(ILoader))
        {
            // The transparent proxy implements ILoader and sends every call to Invoke, so no
            // member of the interface has to be written out.
            Proxy = (ILoader)GetTransparentProxy();
        }

        public ILoader Proxy { get; }

        public Outlook.Application Application { get; set; }

        public ItemManager ItemManager { get; set; }

        /// <summary>
        /// What the user answers to questions (AskQuestion, RespondToError: OK, else Cancel; AskReadReceipts: Yes, else No).
        /// </summary>
        public bool AnswerOk { get; set; } = true;

        public List<string> Calls
        {
            get
            {
                lock (m_calls)
                {
                    // Returns a copy made under the lock, so callers can enumerate it while the
                    // engine keeps recording.
                    return new List<string>(m_calls);
                }
            }
        }

        public bool Called(string name)
        {
            // Matches the bare name or "name: detail". For example, "AskQuestion" matches
            // "AskQuestion: text" but not "AskQuestionAsync".
            return Calls.Any(c => c == name || c.StartsWith(name + ":"));
        }

        /// <summary>
        /// ThisAddIn.TrustCertificate (FormInvalidCertificate): the user trusts the server's certificate when AnswerOk.
        /// </summary>
        public CertificateValidationResult TrustCertificate(CertificateInfo certificateInfo)
        {
            // Implemented on the class itself rather than through the proxy, because
            // CertificateManager gets the loader as an ICertificateValidation.
            Record("TrustCertificate", string.Empty);
            return new CertificateValidationResult { IsTrusted = AnswerOk, RememberChoice = AnswerOk };
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object result;
            try
            {
                result = Dispatch(call.MethodName, call.InArgs, ((MethodInfo)call.MethodBase).ReturnType);
            }
            catch (Exception ex)
            {
                // The exception is returned in the message, so the engine sees it thrown from its
                // ILoader call.
                return new ReturnMessage(ex, call);
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        private object Dispatch(string name, object[] args, Type returnType)
        {
            switch (name)
            {
                // The cases in this switch are answered directly and never recorded. Everything
                // else falls through to Record and the generic answers below.
                case "DisplayItemInOutlook":
                {
                    var item = (Item)args[0];
                    object it = Application.Session.GetItemFromID(item.EntryID);
                    return it != null && ItemManager.DisplayItem(item, it);
                }
                case "DisplayItemFlagsInOutlook":
                {
                    var item = (Item)args[0];
                    object it = Application.Session.GetItemFromID(item.EntryID);
                    return it != null && ItemManager.DisplayItemFlags(item, it);
                }
                case "DisplayCustomPropertiesInOutlook":
                    ItemManager.DisplayCustomPropertiesInOutlook((string)args[0], (Item)args[1]);
                    return null;
                case "DisplayItemAttendeesInOutlook":
                    return ItemManager.DisplayItemAttendees((Item)args[0]);
                case "GetCategories":
                    return GetCategories();
                case "AddCategory":
                    Application.Session.Categories.Add((string)args[0], args[1]);
                    return true;
                case "UpdateCategories":
                    UpdateCategories((Dictionary<string, Outlook.OlCategoryColor>)args[0]);
                    return true;
                case "GetOutlookVersion":
                    return Application.Version;
                case "AddProgress":
                    return new EmptySynchronizationEvent();
                case "RemoveProgress":
                case "HideProgress":
                case "ChangeItemSyncIcon":
                case "ChangeFolderSyncIcon":
                    return null;
                case "get_AskQuestionResult":
                    // The property getter returns whatever the last enum- or
                    // IAsyncResult-returning question stored.
                    return Enum.ToObject(returnType, m_lastAnswer);
                case "AskQuestionAsync":
                    // Only the void overload is silent. The other overload breaks out of the
                    // switch, gets recorded and receives a completed IAsyncResult below.
                    if (returnType == typeof(void))
                    {
                        return null;
                    }
                    break;
            }
            // Folder arguments are shown by FullPath and everything else by Convert.ToString, so a
            // recorded entry reads like "AskQuestion: Calendar text".
            Record(name, string.Join(" ", args.Select(a => a is Folder ? ((Folder)a).FullPath : Convert.ToString(a))));
            if (name == "AskReadReceipts")
            {
                return Enum.ToObject(returnType, AnswerOk ? DialogYes : DialogNo);
            }
            // Any other enum return counts as a question: OK or Cancel is stored as the last
            // answer and returned.
            if (returnType.IsEnum)
            {
                m_lastAnswer = AnswerOk ? DialogOk : DialogCancel;
                return Enum.ToObject(returnType, m_lastAnswer);
            }
            if (returnType == typeof(IAsyncResult))
            {
                // The delegate's BeginInvoke produces a real IAsyncResult, and waiting on its
                // handle ensures it has completed before the engine gets it.
                m_lastAnswer = AnswerOk ? DialogOk : DialogCancel;
                Func<bool> answered = () => true;
                IAsyncResult done = answered.BeginInvoke(null, null);
                done.AsyncWaitHandle.WaitOne();
                return done;
            }
            // Remaining calls get default values: false for bool, 0 for numbers, and null for
            // reference types and void.
            return returnType != typeof(void) && returnType.IsValueType ? Activator.CreateInstance(returnType) : null;
        }

        private void Record(string name, string detail)
        {
            lock (m_calls)
            {
                m_calls.Add(string.IsNullOrEmpty(detail) ? name : name + ": " + detail);
            }
        }

        private Dictionary<string, Outlook.OlCategoryColor> GetCategories()
        {
            var aggregate = new Dictionary<string, Outlook.OlCategoryColor>();
            Outlook.Categories categories = Application.Session.Categories;
            for (int i = 1; i <= categories.Count; i++)
            {
                Outlook.Category c = categories[i];
                // An empty or duplicated category name makes the whole result null rather than a
                // partial dictionary.
                if (string.IsNullOrEmpty(c.Name) || aggregate.ContainsKey(c.Name))
                {
                    return null;
                }
                aggregate.Add(c.Name, c.Color);
            }
            return aggregate;
        }

        private void UpdateCategories(Dictionary<string, Outlook.OlCategoryColor> outlookCategories)
        {
            Outlook.Categories categories = Application.Session.Categories;
            foreach (var category in outlookCategories)
            {
                // Only categories that already exist get their colour changed, and the first one
                // with a matching name wins. Names unknown to Outlook are skipped.
                for (int i = 1; i <= categories.Count; i++)
                {
                    if (categories[i].Name == category.Key)
                    {
                        categories[i].Color = category.Value;
                        break;
                    }
                }
            }
        }

        #region Store events (ThisAddIn.InstallHandlers)

        public void InstallHandlers(SyncerCore core)
        {
            // The core is stored before subscribing, so a handler never runs without a core to
            // enqueue on.
            m_core = core;
            m_store = RdoSessionManager.Instance.GetSession().Stores.DefaultStore;
            m_store.OnMessageCreatedEx += OnMessageCreatedEx;
            m_store.OnMessageModifiedEx += OnMessageModifiedEx;
            m_store.OnMessageMovedEx += OnMessageMovedEx;
            m_store.OnMessageDeletedEx += OnMessageDeletedEx;
            m_store.OnFolderCreated += OnFolderChanged;
            m_store.OnFolderModified += OnFolderChanged;
            m_store.OnFolderDeleted += OnFolderChanged;
        }

        public void UninstallHandlers()
        {
            if (m_store != null)
            {
                m_store.OnMessageCreatedEx -= OnMessageCreatedEx;
                m_store.OnMessageModifiedEx -= OnMessageModifiedEx;
                m_store.OnMessageMovedEx -= OnMessageMovedEx;
                m_store.OnMessageDeletedEx -= OnMessageDeletedEx;
                m_store.OnFolderCreated -= OnFolderChanged;
                m_store.OnFolderModified -= OnFolderChanged;
                m_store.OnFolderDeleted -= OnFolderChanged;
                // Clearing the store makes a second call do nothing.
                m_store = null;
            }
        }

        private bool IsSkipped(string parentEntryId)
        {
            RDOFolder folder = FolderManager.GetFolderFromID(parentEntryId);
            // Events in folders Outlook cannot resolve, in the store root or in the outbox produce
            // no request. Only the created and modified handlers apply this filter.
            return folder == null || folder.FolderKind == rdoFolderKind.fkRoot || folder.EntryID == FolderManager.GetOutboxEntryId();
        }

        private void OnMessageCreatedEx(string entryId, string parentEntryId)
        {
            if (!IsSkipped(parentEntryId))
            {
                m_core.EnqueuePriorityRequest(new HandleEvent(EventType.ItemCreated, parentEntryId, entryId, ""));
            }
        }

        private void OnMessageModifiedEx(string entryId, string parentEntryId)
        {
            if (IsSkipped(parentEntryId))
            {
                return;
            }
            // The modification is queued before any read receipt, so the engine sees the change
            // regardless of the receipt branch.
            m_core.EnqueuePriorityRequest(new HandleEvent(EventType.ItemModified, parentEntryId, entryId, ""));

            // a read receipt for a mail read now that asked for one and came unread (as ThisAddIn's handler queues it)
            if (ConnectorSettings.Instance.ReadReceiptHandle && ConnectorSettings.Instance.ReadReceiptSendingMethod != ConnectorSettings.ReadReceiptHandling.DoNotSend)
            {
                Database db = m_core.GetDatabase();
                RDOMail email = RdoSessionManager.Instance.GetSession().GetMessageFromID(entryId);
                // A receipt is sent only once: for a mail that asked for one, is now read, was
                // stored as initially unread and whose receipt is not yet solved.
                if (email != null && email.ReadReceiptRequested && !email.UnRead && db.ItemInitiallyUnread(entryId) && !db.ReadReceiptSolved(entryId))
                {
                    // Both flags are marked solved before the receipt is queued, so a later
                    // modification of the same mail fails the check above.
                    db.ItemUnreadStatusSolve(entryId);
                    db.ReadReceiptSolve(entryId);
                    m_core.GetReadReceiptSender().AddReadReceipt(new ReadReceipt(ConnectorSettings.Instance.Email, email.SenderEmailAddress, email.Subject,
                        Localizer.Instance.GetText("SET_APP_SUBJECT_TEXT_RR"),
                        ReadReceiptsSender.EvaluateText(ConnectorSettings.Instance.ReadReceiptText, email.Subject, email.SentOn.ToString(), email.To, DateTime.Now.ToString()), email.EntryID));
                }
            }
        }

        private void OnMessageMovedEx(string entryId, string oldParentEntryId, string newParentEntryId)
        {
            // One move becomes two requests, an arrival in the new parent and a removal from the
            // old parent, each carrying the other folder's id as its extra argument.
            m_core.EnqueuePriorityRequest(new HandleEvent(EventType.ItemMovedNormal, newParentEntryId, entryId, oldParentEntryId));
            m_core.EnqueuePriorityRequest(new HandleEvent(EventType.ItemMovedRemove, oldParentEntryId, entryId, newParentEntryId));
        }

        private void OnMessageDeletedEx(string entryId, string parentEntryId)
        {
            m_core.EnqueuePriorityRequest(new HandleEvent(EventType.ItemDeleted, parentEntryId, entryId, ""));
        }

        private void OnFolderChanged(string entryId)
        {
            // Folder events come in bursts, so a new folder synchronisation is queued only while
            // none is running.
            if (!m_core.FolderSyncIsRunning())
            {
                m_core.EnqueueRequest(new FolderSynchronization());
            }
        }

        #endregion
    }

    /// <summary>
    /// The notification centre's window (FormSynchronization in the add-in): keeps what it is shown, and its
    /// "clear ignore list" button for a folder it lists.
    /// </summary>
    public sealed class NotificationDisplay : INotificationCenterDisplay
    {
        private readonly List<NotificationLog> m_logs = new List<NotificationLog>();
        /// <summary>
        /// Keyed by the folder's Outlook id. A newer content for the same folder replaces the older
        /// one.
        /// </summary>
        private readonly Dictionary<string, FolderIgnoreListContent> m_ignored = new Dictionary<string, FolderIgnoreListContent>();

        public event ClearIgnoreListClickedDelegate ClearIgnoreListClicked;

        public List<string> Logs
        {
            get
            {
                lock (m_logs)
                {
                    // Returns a snapshot of "Type: Text" strings taken under the lock, so tests
                    // can search it while the centre keeps adding entries.
                    return m_logs.Select(l => l.NotificationType + ": " + l.Text).ToList();
                }
            }
        }

        public FolderIgnoreListContent Ignored(string folderEntryId)
        {
            lock (m_ignored)
            {
                FolderIgnoreListContent content;
                return m_ignored.TryGetValue(folderEntryId, out content) ? content : null;
            }
        }

        public void AddNotificationLog(NotificationLog notification)
        {
            lock (m_logs)
            {
                m_logs.Add(notification);
            }
        }

        public void AddIgnoreListContent(FolderIgnoreListContent content)
        {
            lock (m_ignored)
            {
                m_ignored[content.FolderObject.OutlookId] = content;
            }
        }

        public void ItemIgnored(FolderIgnoreListContent ignoredItem)
        {
            AddIgnoreListContent(ignoredItem);
        }

        public void IgnoreListDeleted(string folderEntryId)
        {
            lock (m_ignored)
            {
                m_ignored.Remove(folderEntryId);
            }
        }

        /// <summary>
        /// The user selects the folder in the ignore list and presses "Clear ignore list".
        /// </summary>
        public void ClickClearIgnoreList(string folderEntryId)
        {
            FolderIgnoreListContent content = Ignored(folderEntryId);
            // Clicking requires that the centre has listed the folder. The event then carries that
            // listed content, as the window's button does.
            Assert.NotNull(content);
            ClearIgnoreListClicked?.Invoke(this, new ClearIgnoreListEventArgs(content));
        }
    }

    /// <summary>
    /// The groupware server as another client sees it: a plain IMAP connection to the stand-in (LOGIN, then tagged
    /// commands), used to put items on the server and to look at what the connector did there.
    /// </summary>
    public sealed class ServerMailbox : IDisposable
    {
        private readonly TcpClient m_client;
        private readonly Stream m_stream;
        private readonly StreamReader m_reader;
        private int m_tag;

        public ServerMailbox(GroupwareServerFixture server, string email = GroupwareServerFixture.Email, string password = GroupwareServerFixture.Password)
        {
            m_client = new TcpClient("127.0.0.1", server.ImapPort);
            // A 20-second receive timeout makes a silent server fail the read instead of blocking
            // the test.
            m_client.ReceiveTimeout = 20000;
            m_stream = m_client.GetStream();
            // ISO-8859-1 maps each byte to exactly one char, so a literal announced as n bytes can
            // be read as n chars.
            m_reader = new StreamReader(m_stream, Encoding.GetEncoding("ISO-8859-1"));
            // The server greeting is consumed before LOGIN, so the first command's responses start
            // at the right line.
            m_reader.ReadLine();
            Ok(Command("LOGIN " + Quote(email) + " " + Quote(password)));
        }

        public static string Quote(string text)
        {
            // Backslashes are escaped before quotes, or the backslashes added for quotes would be
            // doubled: a"b\c becomes "a\"b\\c".
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Sends a command (with optional literals sent as LITERAL+) and returns the response lines, the tagged one last.
        /// </summary>
        public List<string> Command(string command, params byte[][] literals)
        {
            // Tags run t1, t2, and so on, one per command, and the response loop ends at the line
            // carrying this tag.
            string tag = "t" + (++m_tag);
            byte[] line = Encoding.GetEncoding("ISO-8859-1").GetBytes(tag + " " + command);
            m_stream.Write(line, 0, line.Length);
            foreach (byte[] literal in literals)
            {
                // The {n+} form is a non-synchronizing literal, so the bytes follow at once
                // without waiting for a continuation from the server.
                byte[] head = Encoding.ASCII.GetBytes(" {" + literal.Length + "+}\r\n");
                m_stream.Write(head, 0, head.Length);
                m_stream.Write(literal, 0, literal.Length);
            }
            m_stream.Write(new byte[] { 13, 10 }, 0, 2);
            m_stream.Flush();
            var lines = new List<string>();
            while (true)
            {
                string response = m_reader.ReadLine();
                if (response == null)
                {
                    throw new IOException("connection closed");
                }
                // A line ending in {n} announces n literal bytes. These are read in full and
                // joined with the rest of the line into one response entry.
                Match literal = Regex.Match(response, @"\{([0-9]+)\}$");
                if (literal.Success)
                {
                    var buffer = new char[int.Parse(literal.Groups[1].Value)];
                    int read = 0;
                    while (read < buffer.Length)
                    {
                        read += m_reader.Read(buffer, read, buffer.Length - read);
                    }
                    response += new string(buffer) + m_reader.ReadLine();
                }
                lines.Add(response);
                if (response.StartsWith(tag + " "))
                {
                    return lines;
                }
            }
        }

        public static List<string> Ok(List<string> lines)
        {
            // The second token of the tagged line must be OK. For example, "t3 OK APPEND
            // completed" passes and "t3 NO ..." fails with every line in the message.
            Assert.True(lines.Last().Split(' ')[1] == "OK", string.Join("\n", lines));
            return lines;
        }

        public List<string> FolderNames()
        {
            return Ok(Command("LIST \"\" \"*\"")).Where(l => l.StartsWith("* LIST")).Select(l =>
            {
                // From a line such as * LIST (\HasNoChildren) "/" "Calendar", the text after ") "
                // is "/" "Calendar", the part after its first space is "Calendar", and trimming
                // gives Calendar.
                string name = l.Substring(l.LastIndexOf(") ") + 2);
                name = name.Substring(name.IndexOf(' ') + 1);
                return name.Trim('"');
            }).ToList();
        }

        public void CreateFolder(string name)
        {
            Ok(Command("CREATE " + Quote(name)));
        }

        /// <summary>
        /// Appends an item; returns its UID (APPENDUID).
        /// </summary>
        public long Append(string folder, string content, string flags = "")
        {
            List<string> lines = Ok(Command("APPEND " + Quote(folder) + " (" + flags + ")", Encoding.UTF8.GetBytes(content)));
            // The reply carries APPENDUID <uidvalidity> <uid>, so "[APPENDUID 7 12]" gives 12.
            // Without that code the result is 0.
            Match uid = Regex.Match(lines.Last(), @"APPENDUID [0-9]+ ([0-9]+)");
            return uid.Success ? long.Parse(uid.Groups[1].Value) : 0;
        }

        /// <summary>
        /// UID → flags of the items in a folder.
        /// </summary>
        public Dictionary<long, string> Flags(string folder)
        {
            Ok(Command("SELECT " + Quote(folder)));
            var result = new Dictionary<long, string>();
            foreach (string line in Ok(Command("UID FETCH 1:* (UID FLAGS)")).Where(l => l.StartsWith("* ")))
            {
                // A line such as "* 1 FETCH (UID 12 FLAGS (\Seen))" gives 12 → "\Seen". A line
                // without FLAGS gives an empty string.
                Match uid = Regex.Match(line, @"UID ([0-9]+)");
                Match flags = Regex.Match(line, @"FLAGS \(([^)]*)\)");
                if (uid.Success)
                {
                    result[long.Parse(uid.Groups[1].Value)] = flags.Success ? flags.Groups[1].Value : string.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// UID → full content of the items in a folder.
        /// </summary>
        public Dictionary<long, string> Contents(string folder)
        {
            Ok(Command("SELECT " + Quote(folder)));
            var result = new Dictionary<long, string>();
            foreach (string line in Ok(Command("UID FETCH 1:* (UID BODY.PEEK[])")).Where(l => l.StartsWith("* ")))
            {
                Match uid = Regex.Match(line, @"UID ([0-9]+)");
                // Command has already merged the literal into its line, so the text after the
                // first '}' is the item's content followed by whatever came after the literal on
                // that line.
                int body = line.IndexOf('}');
                if (uid.Success && body > 0)
                {
                    result[long.Parse(uid.Groups[1].Value)] = line.Substring(body + 1);
                }
            }
            return result;
        }

        public void SetFlags(string folder, long uid, string flags, bool add = true)
        {
            Ok(Command("SELECT " + Quote(folder)));
            // add puts the flags on with +FLAGS and otherwise takes them off with -FLAGS. Other
            // flags of the item are left as they are.
            Ok(Command("UID STORE " + uid + (add ? " +FLAGS (" : " -FLAGS (") + flags + ")"));
        }

        public void Delete(string folder, long uid)
        {
            Ok(Command("SELECT " + Quote(folder)));
            Ok(Command("UID STORE " + uid + " +FLAGS (\\Deleted)"));
            // UID EXPUNGE removes only this UID, so other items already marked \Deleted in the
            // folder stay.
            Ok(Command("UID EXPUNGE " + uid));
        }

        public void Dispose()
        {
            try
            {
                // A server that closes without a tagged reply makes Command throw IOException.
                // That is ignored, so the socket is closed in any case.
                Command("LOGOUT");
            }
            catch (IOException)
            {
            }
            m_client.Close();
        }
    }
}
