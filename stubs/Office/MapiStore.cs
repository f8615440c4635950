// Stand-in for the MAPI profile behind Outlook and Redemption: the in-memory session, stores, folder tree, accounts and categories that both object models share, and the store notifications.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace OfficeStandIn.Mapi
{
    internal enum StoreEvent
    {
        MessageCreated,
        MessageModified,
        MessageMoved,
        MessageCopied,
        MessageDeleted,
        FolderCreated,
        FolderModified,
        FolderMoved,
        FolderCopied,
        FolderDeleted,
        OfflineStateChange
    }

    /// <summary>
    /// Outlook's cancellable folder events (BeforeFolderMove, BeforeItemMove): raised at once on the calling
    /// thread; each subscriber is an adapter that builds the Outlook objects and returns the handler's Cancel.
    /// </summary>
    internal sealed class CancellableEvent
    {
        private readonly List<KeyValuePair<Delegate, Func<object[], bool>>> m_handlers = new List<KeyValuePair<Delegate, Func<object[], bool>>>();

        public void Add(Delegate handler, Func<object[], bool> adapter)
        {
            if (handler == null)
            {
                return;
            }
            lock (m_handlers)
            {
                m_handlers.Add(new KeyValuePair<Delegate, Func<object[], bool>>(handler, adapter));
            }
        }

        public void Remove(Delegate handler)
        {
            lock (m_handlers)
            {
                var index = m_handlers.FindIndex(h => Equals(h.Key, handler));
                if (index >= 0)
                {
                    m_handlers.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// True when a handler cancelled.
        /// </summary>
        public bool Raise(params object[] args)
        {
            List<KeyValuePair<Delegate, Func<object[], bool>>> handlers;
            lock (m_handlers)
            {
                handlers = new List<KeyValuePair<Delegate, Func<object[], bool>>>(m_handlers);
            }
            foreach (var handler in handlers)
            {
                try
                {
                    if (handler.Value(args))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // A failing handler does not stop Outlook's move.
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Subscribers of one object's notifications. When the subscribing thread ran a UI message loop (WinForms
    /// or WPF synchronization context), a handler is posted to it, as MAPI notifications reach the session's
    /// thread later through its message loop; otherwise it is called at once on the thread that made the change.
    /// </summary>
    internal sealed class NotificationHub
    {
        private readonly List<Subscription> m_subscriptions = new List<Subscription>();

        public void Add(StoreEvent kind, Delegate handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (m_subscriptions)
            {
                m_subscriptions.Add(new Subscription(kind, handler, UiContext()));
            }
        }

        public void Remove(StoreEvent kind, Delegate handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (m_subscriptions)
            {
                for (var i = m_subscriptions.Count - 1; i >= 0; i--)
                {
                    if (m_subscriptions[i].Kind == kind && Equals(m_subscriptions[i].Handler, handler))
                    {
                        m_subscriptions.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The current thread's UI message loop (WinForms or WPF), if it has one.
        /// </summary>
        private static SynchronizationContext UiContext()
        {
            var context = SynchronizationContext.Current;
            if (context == null)
            {
                return null;
            }
            var name = context.GetType().Name;
            return name.Contains("WindowsForms") || name.Contains("Dispatcher") ? context : null;
        }

        /// <summary>
        /// Raises a notification; each handler gets as many of the arguments as it takes (so the plain and the
        /// Ex variants of an event share one kind). Handler exceptions stay with the handler, as with MAPI notifications.
        /// </summary>
        public void Raise(StoreEvent kind, params object[] args)
        {
            foreach (var subscription in Snapshot(kind))
            {
                var target = subscription;
                var count = target.Handler.GetType().GetMethod("Invoke").GetParameters().Length;
                var handlerArgs = new object[Math.Min(count, args.Length)];
                Array.Copy(args, handlerArgs, handlerArgs.Length);
                SendOrPostCallback call = state =>
                {
                    try
                    {
                        target.Handler.DynamicInvoke(handlerArgs);
                    }
                    catch (TargetInvocationException)
                    {
                    }
                };
                if (target.Context != null)
                {
                    target.Context.Post(call, null);
                }
                else
                {
                    call(null);
                }
            }
        }

        private List<Subscription> Snapshot(StoreEvent kind)
        {
            lock (m_subscriptions)
            {
                return m_subscriptions.FindAll(s => s.Kind == kind);
            }
        }

        private sealed class Subscription
        {
            public Subscription(StoreEvent kind, Delegate handler, SynchronizationContext context)
            {
                Kind = kind;
                Handler = handler;
                Context = context;
            }

            public StoreEvent Kind { get; private set; }

            public Delegate Handler { get; private set; }

            public SynchronizationContext Context { get; private set; }
        }
    }

    internal sealed class MapiCategory
    {
        public string Name { get; set; }

        public int Color { get; set; }
    }

    internal sealed class MapiAccount
    {
        public string Name { get; set; }

        public int AccountType { get; set; }

        public MapiStore DeliverToStore { get; set; }

        public string SmtpAddress { get; set; }

        public string Pop3UserName { get; set; }

        public string Pop3Password { get; set; }

        public string Pop3Server { get; set; }

        public int Pop3Port { get; set; }

        public bool Pop3RememberPassword { get; set; }

        public string SmtpServer { get; set; }

        public int SmtpPort { get; set; }

        public string SmtpUserName { get; set; }

        public string SmtpPassword { get; set; }

        public bool SmtpUseAuth { get; set; }

        public bool SmtpUseSsl { get; set; }

        public int SmtpEncryptionType { get; set; }

        public int SmtpLogonKind { get; set; }
    }

    /// <summary>
    /// The MAPI session of one profile: what Outlook's NameSpace.MAPIOBJECT hands to Redemption.
    /// </summary>
    internal sealed class MapiSession
    {
        private readonly object m_syncRoot = new object();
        private readonly List<MapiStore> m_stores = new List<MapiStore>();
        private readonly List<MapiAccount> m_accounts = new List<MapiAccount>();
        private readonly List<MapiCategory> m_categories = new List<MapiCategory>();
        private readonly NotificationHub m_notifications = new NotificationHub();
        private readonly string m_profileName;
        private readonly string m_profileFolder;
        private bool m_offline;

        public MapiSession(string profileFolder)
        {
            // A new session holds one default store, named after the last part of the profile
            // folder or "Outlook" when none is given; the .pst path is only recorded, and this
            // class neither reads nor writes that file.
            m_profileFolder = profileFolder ?? string.Empty;
            var name = m_profileFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            m_profileName = string.IsNullOrEmpty(name) ? "Outlook" : Path.GetFileName(name);
            var pstPath = string.IsNullOrEmpty(m_profileFolder) ? m_profileName + ".pst" : Path.Combine(m_profileFolder, m_profileName + ".pst");
            m_stores.Add(new MapiStore(this, m_profileName, true, pstPath));
        }

        public object SyncRoot
        {
            get { return m_syncRoot; }
        }

        public string ProfileName
        {
            get { return m_profileName; }
        }

        public string ProfileFolder
        {
            get { return m_profileFolder; }
        }

        public NotificationHub Notifications
        {
            get { return m_notifications; }
        }

        public Func<int, MapiFolder> FolderPicker { get; set; }

        public bool Offline
        {
            get
            {
                return m_offline;
            }
            set
            {
                if (m_offline != value)
                {
                    m_offline = value;
                    m_notifications.Raise(StoreEvent.OfflineStateChange);
                }
            }
        }

        public MapiStore DefaultStore
        {
            get
            {
                lock (m_syncRoot)
                {
                    return m_stores.Find(s => s.IsDefault) ?? m_stores[0];
                }
            }
        }

        public List<MapiStore> Stores
        {
            get
            {
                lock (m_syncRoot)
                {
                    return new List<MapiStore>(m_stores);
                }
            }
        }

        public List<MapiAccount> Accounts
        {
            get
            {
                lock (m_syncRoot)
                {
                    return new List<MapiAccount>(m_accounts);
                }
            }
        }

        public List<MapiCategory> Categories
        {
            get { return m_categories; }
        }

        public void AddAccount(MapiAccount account)
        {
            lock (m_syncRoot)
            {
                m_accounts.Add(account);
            }
        }

        public MapiFolder FindFolder(string entryId, string storeId = null)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return null;
            }
            foreach (var store in Stores)
            {
                if (storeId == null || string.Equals(store.EntryID, storeId, StringComparison.OrdinalIgnoreCase))
                {
                    var folder = store.FindFolder(entryId);
                    if (folder != null)
                    {
                        return folder;
                    }
                }
            }
            return null;
        }

        public MapiMessage FindMessage(string entryId, string storeId = null)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return null;
            }
            foreach (var store in Stores)
            {
                if (storeId == null || string.Equals(store.EntryID, storeId, StringComparison.OrdinalIgnoreCase))
                {
                    var message = store.FindMessage(entryId);
                    if (message != null)
                    {
                        return message;
                    }
                }
            }
            return null;
        }

        public MapiCategory FindCategory(string name)
        {
            lock (m_syncRoot)
            {
                return m_categories.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static int ItemTypeForDefaultFolder(int defaultFolder)
        {
            switch (defaultFolder)
            {
                case 9:
                    return 1;
                case 10:
                    return 2;
                case 11:
                    return 4;
                case 12:
                    return 5;
                case 13:
                    return 3;
                default:
                    return 0;
            }
        }
    }

    internal sealed class MapiStore
    {
        private static int s_storeCounter;

        private readonly MapiSession m_session;
        private string m_entryId;
        private readonly bool m_isDefault;
        private readonly string m_pstPath;
        private readonly NotificationHub m_notifications = new NotificationHub();
        private readonly Dictionary<string, MapiFolder> m_folders = new Dictionary<string, MapiFolder>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, MapiMessage> m_messages = new Dictionary<string, MapiMessage>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, MapiFolder> m_defaultFolders = new Dictionary<int, MapiFolder>();
        private string m_idPrefix;
        private MapiFolder m_root;
        private MapiFolder m_ipmRoot;
        private long m_idCounter;

        public MapiStore(MapiSession session, string name, bool isDefault, string pstPath)
        {
            m_session = session;
            m_isDefault = isDefault;
            m_pstPath = pstPath;
            Name = name;
            var storeGuid = Guid.NewGuid().ToString("N").ToUpperInvariant();
            // The store's entry ID and its item IDs come from a fresh GUID and counters, so they
            // differ on each run unless ProfileFile.Load restores them; a real store keeps its
            // IDs.
            m_entryId = "0000000038A1BB1005E5101AA1BB08002B2A56C20000" + "6D737073742E646C6C00000000004E495441F9BFB80100AA0037D96E0000" + storeGuid + Interlocked.Increment(ref s_storeCounter).ToString("X4", CultureInfo.InvariantCulture);
            m_idPrefix = "00000000" + storeGuid;

            m_root = new MapiFolder(this, null, NewId(), "Root", 0, 0);
            Register(m_root);
            m_ipmRoot = m_root.CreateChild(NewId(), name, 1, 0);
            Register(m_ipmRoot);
            // Only these eleven default folders exist here, and GetDefaultFolder raises
            // MAPI_E_NOT_FOUND for any other type, even one such as Sync Issues or Conflicts that
            // an Outlook store can hold.
            AddDefaultFolder(3, "Deleted Items");
            AddDefaultFolder(6, "Inbox");
            AddDefaultFolder(4, "Outbox");
            AddDefaultFolder(5, "Sent Items");
            AddDefaultFolder(9, "Calendar");
            AddDefaultFolder(10, "Contacts");
            AddDefaultFolder(11, "Journal");
            AddDefaultFolder(12, "Notes");
            AddDefaultFolder(13, "Tasks");
            AddDefaultFolder(16, "Drafts");
            AddDefaultFolder(23, "Junk E-mail");
        }

        public MapiSession Session
        {
            get { return m_session; }
        }

        public string EntryID
        {
            get { return m_entryId; }
        }

        public string Name { get; set; }

        public bool IsDefault
        {
            get { return m_isDefault; }
        }

        public string PstPath
        {
            get { return m_pstPath; }
        }

        public NotificationHub Notifications
        {
            get { return m_notifications; }
        }

        /// <summary>
        /// The store's hidden root (FOLDER_ROOT).
        /// </summary>
        public MapiFolder Root
        {
            get { return m_root; }
        }

        /// <summary>
        /// The top of the visible folder tree (IPM subtree), named after the store.
        /// </summary>
        public MapiFolder IpmRoot
        {
            get { return m_ipmRoot; }
        }

        internal string IdPrefix
        {
            get { return m_idPrefix; }
        }

        internal long IdCounter
        {
            get { return Interlocked.Read(ref m_idCounter); }
        }

        internal Dictionary<int, MapiFolder> DefaultFolders
        {
            get { return m_defaultFolders; }
        }

        /// <summary>
        /// Replaces the store's identity and folder tree with a saved one (ProfileFile.Load).
        /// </summary>
        internal void Restore(string entryId, string idPrefix, long idCounter, MapiFolder root, MapiFolder ipmRoot, Dictionary<int, MapiFolder> defaultFolders)
        {
            lock (m_session.SyncRoot)
            {
                m_entryId = entryId;
                m_idPrefix = idPrefix;
                m_idCounter = idCounter;
                m_root = root;
                m_ipmRoot = ipmRoot;
                m_folders.Clear();
                m_messages.Clear();
                m_defaultFolders.Clear();
                foreach (var pair in defaultFolders)
                {
                    m_defaultFolders[pair.Key] = pair.Value;
                }
                RegisterTree(root);
            }
        }

        private void RegisterTree(MapiFolder folder)
        {
            m_folders[folder.EntryID] = folder;
            foreach (var message in folder.Messages)
            {
                m_messages[message.EntryID] = message;
            }
            foreach (var child in folder.Children)
            {
                RegisterTree(child);
            }
        }

        public string NewId()
        {
            return m_idPrefix + Interlocked.Increment(ref m_idCounter).ToString("X8", CultureInfo.InvariantCulture);
        }

        public MapiFolder GetDefaultFolder(int folderType)
        {
            lock (m_session.SyncRoot)
            {
                MapiFolder folder;
                if (m_defaultFolders.TryGetValue(folderType, out folder))
                {
                    return folder;
                }
            }
            throw new System.Runtime.InteropServices.COMException("The store has no default folder of type " + folderType + ".", unchecked((int)0x8004010F));
        }

        public MapiFolder FindFolder(string entryId)
        {
            lock (m_session.SyncRoot)
            {
                MapiFolder folder;
                return m_folders.TryGetValue(entryId, out folder) ? folder : null;
            }
        }

        public MapiMessage FindMessage(string entryId)
        {
            lock (m_session.SyncRoot)
            {
                MapiMessage message;
                return m_messages.TryGetValue(entryId, out message) ? message : null;
            }
        }

        public void Register(MapiFolder folder)
        {
            lock (m_session.SyncRoot)
            {
                m_folders[folder.EntryID] = folder;
            }
        }

        public void Unregister(MapiFolder folder)
        {
            lock (m_session.SyncRoot)
            {
                m_folders.Remove(folder.EntryID);
                foreach (var message in folder.Messages)
                {
                    m_messages.Remove(message.EntryID);
                }
                foreach (var child in folder.Children)
                {
                    Unregister(child);
                }
            }
        }

        public void Register(MapiMessage message)
        {
            lock (m_session.SyncRoot)
            {
                m_messages[message.EntryID] = message;
            }
        }

        public void Unregister(MapiMessage message)
        {
            lock (m_session.SyncRoot)
            {
                m_messages.Remove(message.EntryID);
            }
        }

        public bool IsDefaultFolder(MapiFolder folder)
        {
            lock (m_session.SyncRoot)
            {
                return folder == m_root || folder == m_ipmRoot || m_defaultFolders.ContainsValue(folder);
            }
        }

        private void AddDefaultFolder(int folderType, string name)
        {
            var itemType = MapiSession.ItemTypeForDefaultFolder(folderType);
            var folder = m_ipmRoot.CreateChild(NewId(), name, 1, itemType);
            folder.Properties.Set(Tags.ContainerClass, MapiFolder.ContainerClassFor(itemType));
            Register(folder);
            m_defaultFolders[folderType] = folder;
        }
    }

    internal sealed class MapiFolder
    {
        private readonly MapiStore m_store;
        private readonly string m_entryId;
        private readonly int m_folderKind;
        private readonly PropertyBag m_properties = new PropertyBag();
        private readonly List<MapiFolder> m_children = new List<MapiFolder>();
        private readonly List<MapiMessage> m_messages = new List<MapiMessage>();
        private readonly CancellableEvent m_beforeFolderMove = new CancellableEvent();
        private readonly CancellableEvent m_beforeItemMove = new CancellableEvent();
        private MapiFolder m_parent;
        private string m_name;

        public MapiFolder(MapiStore store, MapiFolder parent, string entryId, string name, int folderKind, int defaultItemType)
        {
            m_store = store;
            m_parent = parent;
            m_entryId = entryId;
            m_name = name;
            m_folderKind = folderKind;
            DefaultItemType = defaultItemType;
        }

        public MapiStore Store
        {
            get { return m_store; }
        }

        public string EntryID
        {
            get { return m_entryId; }
        }

        public MapiFolder Parent
        {
            get { return m_parent; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// FOLDER_ROOT (0) or FOLDER_GENERIC (1).
        /// </summary>
        public int FolderKind
        {
            get { return m_folderKind; }
        }

        /// <summary>
        /// OlItemType of the items the folder holds.
        /// </summary>
        public int DefaultItemType { get; private set; }

        public PropertyBag Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// Outlook's Folder.BeforeFolderMove: raised with the destination folder.
        /// </summary>
        public CancellableEvent BeforeFolderMove
        {
            get { return m_beforeFolderMove; }
        }

        /// <summary>
        /// Outlook's Folder.BeforeItemMove: raised with the message and the destination folder (null when deleted for good).
        /// </summary>
        public CancellableEvent BeforeItemMove
        {
            get { return m_beforeItemMove; }
        }

        public bool ShowAsOutlookAB { get; set; }

        public string AddressBookName { get; set; }

        public bool Hidden
        {
            get { return m_properties.GetBool(Tags.AttrHidden); }
        }

        public bool IsDeleted { get; private set; }

        public List<MapiFolder> Children
        {
            get
            {
                lock (m_store.Session.SyncRoot)
                {
                    return new List<MapiFolder>(m_children);
                }
            }
        }

        public List<MapiMessage> Messages
        {
            get
            {
                lock (m_store.Session.SyncRoot)
                {
                    return new List<MapiMessage>(m_messages);
                }
            }
        }

        public int UnreadCount
        {
            get
            {
                return Messages.FindAll(m => m.UnRead).Count;
            }
        }

        /// <summary>
        /// Outlook's FolderPath: \\StoreName\Inbox\Sub.
        /// </summary>
        public string FolderPath
        {
            get
            {
                if (m_parent == null || m_parent == m_store.Root || this == m_store.IpmRoot)
                {
                    return "\\\\" + m_name;
                }
                return m_parent.FolderPath + "\\" + m_name;
            }
        }

        public bool IsUnder(MapiFolder ancestor)
        {
            for (var folder = this; folder != null; folder = folder.m_parent)
            {
                if (folder == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public MapiFolder FindChild(string name)
        {
            lock (m_store.Session.SyncRoot)
            {
                return m_children.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal MapiFolder CreateChild(string entryId, string name, int folderKind, int defaultItemType)
        {
            var folder = new MapiFolder(m_store, this, entryId, name, folderKind, defaultItemType);
            lock (m_store.Session.SyncRoot)
            {
                m_children.Add(folder);
            }
            return folder;
        }

        /// <summary>
        /// Creates a subfolder (Folders.Add): folderType is an olFolder*/rdoDefaultFolders value or null for the parent's kind.
        /// </summary>
        public MapiFolder AddFolder(string name, object folderType)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A folder needs a name.");
            }
            MapiFolder folder;
            lock (m_store.Session.SyncRoot)
            {
                if (FindChild(name) != null)
                {
                    throw new System.Runtime.InteropServices.COMException("Cannot create the folder. A folder named \"" + name + "\" already exists.", unchecked((int)0x80040604));
                }
                var itemType = folderType is int || folderType is Enum ? MapiSession.ItemTypeForDefaultFolder(Convert.ToInt32(folderType, CultureInfo.InvariantCulture)) : DefaultItemType;
                folder = CreateChild(m_store.NewId(), name, 1, itemType);
                folder.Properties.Set(Tags.ContainerClass, ContainerClassFor(itemType));
                m_store.Register(folder);
            }
            m_store.Notifications.Raise(StoreEvent.FolderCreated, folder.EntryID);
            return folder;
        }

        public void Save()
        {
            m_store.Notifications.Raise(StoreEvent.FolderModified, m_entryId);
        }

        /// <summary>
        /// Moves the folder under another folder of the same store.
        /// </summary>
        public void MoveTo(MapiFolder destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            // A destination in another store raises E_FAIL here, whereas Outlook's Folder.MoveTo
            // can move a folder to another store.
            if (destination.Store != m_store || destination.IsUnder(this))
            {
                throw new System.Runtime.InteropServices.COMException("Cannot move the folder.", unchecked((int)0x80004005));
            }
            if (m_beforeFolderMove.Raise(destination))
            {
                throw new System.Runtime.InteropServices.COMException("The operation was cancelled.", unchecked((int)0x80040501));
            }
            string oldParent;
            lock (m_store.Session.SyncRoot)
            {
                oldParent = m_parent.EntryID;
                m_parent.m_children.Remove(this);
                destination.m_children.Add(this);
                m_parent = destination;
            }
            m_store.Notifications.Raise(StoreEvent.FolderMoved, m_entryId, oldParent, destination.EntryID, m_entryId);
        }

        /// <summary>
        /// Deletes the folder and what it holds.
        /// </summary>
        public void Delete()
        {
            // The folder is removed for good at once and BeforeFolderMove is not raised, whereas
            // Outlook's Folder.Delete raises BeforeFolderMove first and moves the folder to
            // Deleted Items.
            if (m_store.IsDefaultFolder(this))
            {
                throw new System.Runtime.InteropServices.COMException("Cannot delete this folder.", unchecked((int)0x80004005));
            }
            lock (m_store.Session.SyncRoot)
            {
                m_parent.m_children.Remove(this);
                m_store.Unregister(this);
                IsDeleted = true;
            }
            m_store.Notifications.Raise(StoreEvent.FolderDeleted, m_entryId);
        }

        /// <summary>
        /// A new, unsaved message; it joins the folder on its first Save. Its type is a message class, an item type
        /// (a number, OlItemType or rdoItemType) or missing for the folder's kind.
        /// </summary>
        public MapiMessage NewMessage(object type)
        {
            var messageClass = type as string;
            if (type is int || type is Enum)
            {
                messageClass = MapiMessage.ClassForItemType(Convert.ToInt32(type, CultureInfo.InvariantCulture));
            }
            return new MapiMessage(m_store, this, string.IsNullOrEmpty(messageClass) ? MapiMessage.ClassForItemType(DefaultItemType) : messageClass);
        }

        internal void AttachMessage(MapiMessage message)
        {
            lock (m_store.Session.SyncRoot)
            {
                if (!m_messages.Contains(message))
                {
                    m_messages.Add(message);
                }
            }
        }

        internal void DetachMessage(MapiMessage message)
        {
            lock (m_store.Session.SyncRoot)
            {
                m_messages.Remove(message);
            }
        }

        /// <summary>
        /// The store folder behind an Outlook or Redemption stand-in folder.
        /// </summary>
        public static MapiFolder Unwrap(object folder)
        {
            var mapiFolder = folder as IMapiFolder;
            if (mapiFolder == null)
            {
                throw new ArgumentException("Not a stand-in folder.");
            }
            return mapiFolder.Folder;
        }

        public static string ContainerClassFor(int itemType)
        {
            switch (itemType)
            {
                case 1:
                    return "IPF.Appointment";
                case 2:
                    return "IPF.Contact";
                case 3:
                    return "IPF.Task";
                case 4:
                    return "IPF.Journal";
                case 5:
                    return "IPF.StickyNote";
                default:
                    return "IPF.Note";
            }
        }
    }
}
