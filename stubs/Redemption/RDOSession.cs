// Stand-in for Redemption's session objects (RDOSession, RDOStores, RDOStore/RDOPstStore with its events, RDOFolder, RDOFolders, RDOItems, MAPITable, RDOAddressBook) over the in-memory store of Outlook's stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using OfficeStandIn.Mapi;
using Redemption;

namespace RedemptionStandIn
{
    /// <summary>
    /// Maps Redemption's session, store, folder, item and contents-table objects onto an in-memory
    /// MapiSession. Setting MAPIOBJECT attaches that session, and members that need it go through
    /// the private Session getter, which throws a COMException until then. Store, folder and item
    /// wrappers are created anew on each access. Event handlers are kept in the store's or
    /// session's notification lists, keyed by StoreEvent; the three folder-moved events share one
    /// key.
    /// </summary>
    internal sealed class StandInRdoSession : RDOSession
    {
        private MapiSession m_session;

        /// <summary>
        /// Setting it attaches the session to Outlook's (NameSpace.MAPIOBJECT of the stand-in Outlook).
        /// </summary>
        public object MAPIOBJECT
        {
            get
            {
                return Session;
            }
            set
            {
                var session = value as MapiSession;
                if (session == null)
                {
                    throw new ArgumentException("MAPIOBJECT must be the stand-in Outlook's NameSpace.MAPIOBJECT.");
                }
                m_session = session;
            }
        }

        public bool LoggedOn
        {
            get { return m_session != null; }
        }

        public RDOAccounts Accounts
        {
            get { return new StandInRdoAccounts(Session); }
        }

        public RDOAddressBook AddressBook
        {
            get { return new StandInRdoAddressBook(); }
        }

        public bool Offline
        {
            get { return Session.Offline; }
            set { Session.Offline = value; }
        }

        public string ProfileName
        {
            get { return Session.ProfileName; }
        }

        public RDOStores Stores
        {
            get { return new StandInRdoStores(Session); }
        }

        public string Version
        {
            // This returns a fixed string, whereas Redemption reports the version of the library
            // actually loaded.
            get { return "6.5.0.0"; }
        }

        public event IRDOSessionEvents_OnOfflineStateChangeEventHandler OnOfflineStateChange
        {
            add { Session.Notifications.Add(StoreEvent.OfflineStateChange, value); }
            remove { Session.Notifications.Remove(StoreEvent.OfflineStateChange, value); }
        }

        public void Logoff()
        {
            m_session = null;
        }

        public bool CompareEntryIDs(string EntryID1, string EntryID2)
        {
            // This compares the two IDs as strings, ignoring case. Redemption instead asks the
            // MAPI session to compare them, so two differently written IDs of one object can count
            // as equal there but not here.
            return string.Equals(EntryID1, EntryID2, StringComparison.OrdinalIgnoreCase);
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return RdoFolder.Wrap(Session.DefaultStore.GetDefaultFolder((int)FolderType));
        }

        /// <summary>
        /// Flags is ignored in this stub, whereas Redemption passes it on as the MAPI open flags.
        /// An EntryIDStore that is not a string is passed on as null.
        /// </summary>
        public RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null)
        {
            var folder = Session.FindFolder(EntryIDFolder, EntryIDStore as string);
            if (folder == null)
            {
                throw new COMException("Error in IMAPISession.OpenEntry: MAPI_E_NOT_FOUND", unchecked((int)0x8004010F));
            }
            return RdoFolder.Wrap(folder);
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null)
        {
            var message = Session.FindMessage(EntryIDMessage, EntryIDStore as string);
            if (message == null)
            {
                throw new COMException("Error in IMAPISession.OpenEntry: MAPI_E_NOT_FOUND", unchecked((int)0x8004010F));
            }
            return RdoMail.Wrap(message);
        }

        /// <summary>
        /// The folder dialog: answered by the picker the host set (OfficeStandIn.OutlookStandIn.SetFolderPicker), else cancelled (null).
        /// </summary>
        public RDOFolder PickFolder(object ParentWindow = null, object Caption = null, object ShowNewFolderButton = null, object InitialFolder = null, object ItemType = null)
        {
            var picker = Session.FolderPicker;
            if (picker == null)
            {
                return null;
            }
            var itemType = ItemType is int || ItemType is rdoItemType ? Convert.ToInt32(ItemType, CultureInfo.InvariantCulture) : -1;
            return RdoFolder.Wrap(picker(itemType));
        }

        private MapiSession Session
        {
            get
            {
                if (m_session == null)
                {
                    throw new COMException("Not logged on: set RDOSession.MAPIOBJECT first.", unchecked((int)0x80040111));
                }
                return m_session;
            }
        }
    }

    internal sealed class StandInRdoAddressBook : RDOAddressBook
    {
        /// <summary>
        /// The address book dialog: there is no user to pick, so it is cancelled (null).
        /// </summary>
        public object ShowAddressBook(object AddressLists = null, object Title = null, object OneAddress = null, object ForceResolution = null, object RecipLists = null, object ToLabel = null, object CcLabel = null, object BccLabel = null, object ParentWindow = null)
        {
            return null;
        }
    }

    internal sealed class StandInRdoStores : RDOStores
    {
        private readonly MapiSession m_session;

        public StandInRdoStores(MapiSession session)
        {
            m_session = session;
        }

        public int Count
        {
            get { return m_session.Stores.Count; }
        }

        public RDOStore DefaultStore
        {
            get { return new StandInRdoStore(m_session.DefaultStore); }
        }

        public RDOStore this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    var found = m_session.Stores.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (found == null)
                    {
                        throw new COMException("No store named " + name, unchecked((int)0x8004010F));
                    }
                    return new StandInRdoStore(found);
                }
                return new StandInRdoStore(m_session.Stores[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]);
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var store in m_session.Stores)
            {
                yield return new StandInRdoStore(store);
            }
        }
    }

    /// <summary>
    /// A store; every stand-in store is a PST (RDOPstStore). Its events are the store's notifications:
    /// message created/modified/moved/deleted/copied, folder created/modified/moved/copied/deleted.
    /// </summary>
    internal sealed class StandInRdoStore : RDOPstStore
    {
        private readonly MapiStore m_store;

        public StandInRdoStore(MapiStore store)
        {
            m_store = store;
        }

        internal MapiStore Store
        {
            get { return m_store; }
        }

        public bool Default
        {
            get { return m_store.IsDefault; }
        }

        public string EntryID
        {
            get { return m_store.EntryID; }
        }

        public RDOFolder IPMRootFolder
        {
            get { return RdoFolder.Wrap(m_store.IpmRoot); }
        }

        /// <summary>
        /// The store's display name, which is also the name of its top folder.
        /// </summary>
        public string Name
        {
            get
            {
                return m_store.Name;
            }
            set
            {
                m_store.Name = value;
                m_store.IpmRoot.Name = value;
            }
        }

        public TxStoreKind StoreKind
        {
            get { return TxStoreKind.skPstUnicode; }
        }

        public string PstPath
        {
            get { return m_store.PstPath; }
        }

        public event IRDOStoreEvents_OnMessageCreatedExEventHandler OnMessageCreatedEx
        {
            add { m_store.Notifications.Add(StoreEvent.MessageCreated, value); }
            remove { m_store.Notifications.Remove(StoreEvent.MessageCreated, value); }
        }

        public event IRDOStoreEvents_OnMessageModifiedExEventHandler OnMessageModifiedEx
        {
            add { m_store.Notifications.Add(StoreEvent.MessageModified, value); }
            remove { m_store.Notifications.Remove(StoreEvent.MessageModified, value); }
        }

        public event IRDOStoreEvents_OnMessageMovedExEventHandler OnMessageMovedEx
        {
            add { m_store.Notifications.Add(StoreEvent.MessageMoved, value); }
            remove { m_store.Notifications.Remove(StoreEvent.MessageMoved, value); }
        }

        public event IRDOStoreEvents_OnMessageDeletedExEventHandler OnMessageDeletedEx
        {
            add { m_store.Notifications.Add(StoreEvent.MessageDeleted, value); }
            remove { m_store.Notifications.Remove(StoreEvent.MessageDeleted, value); }
        }

        public event IRDOStoreEvents_OnMessageCopiedEventHandler OnMessageCopied
        {
            add { m_store.Notifications.Add(StoreEvent.MessageCopied, value); }
            remove { m_store.Notifications.Remove(StoreEvent.MessageCopied, value); }
        }

        public event IRDOStoreEvents_OnFolderCreatedEventHandler OnFolderCreated
        {
            add { m_store.Notifications.Add(StoreEvent.FolderCreated, value); }
            remove { m_store.Notifications.Remove(StoreEvent.FolderCreated, value); }
        }

        public event IRDOStoreEvents_OnFolderModifiedEventHandler OnFolderModified
        {
            add { m_store.Notifications.Add(StoreEvent.FolderModified, value); }
            remove { m_store.Notifications.Remove(StoreEvent.FolderModified, value); }
        }

        public event IRDOStoreEvents_OnFolderMovedEventHandler OnFolderMoved
        {
            add { m_store.Notifications.Add(StoreEvent.FolderMoved, value); }
            remove { m_store.Notifications.Remove(StoreEvent.FolderMoved, value); }
        }

        public event IRDOStoreEvents_OnFolderMovedExEventHandler OnFolderMovedEx
        {
            add { m_store.Notifications.Add(StoreEvent.FolderMoved, value); }
            remove { m_store.Notifications.Remove(StoreEvent.FolderMoved, value); }
        }

        public event IRDOStoreEvents_OnFolderMoved3EventHandler OnFolderMoved3
        {
            add { m_store.Notifications.Add(StoreEvent.FolderMoved, value); }
            remove { m_store.Notifications.Remove(StoreEvent.FolderMoved, value); }
        }

        public event IRDOStoreEvents_OnFolderCopiedEventHandler OnFolderCopied
        {
            add { m_store.Notifications.Add(StoreEvent.FolderCopied, value); }
            remove { m_store.Notifications.Remove(StoreEvent.FolderCopied, value); }
        }

        public event IRDOStoreEvents_OnFolderDeletedEventHandler OnFolderDeleted
        {
            add { m_store.Notifications.Add(StoreEvent.FolderDeleted, value); }
            remove { m_store.Notifications.Remove(StoreEvent.FolderDeleted, value); }
        }
    }

    internal sealed class RdoFolder : RDOFolder, IMapiFolder
    {
        private readonly MapiFolder m_folder;

        private RdoFolder(MapiFolder folder)
        {
            m_folder = folder;
        }

        public MapiFolder Folder
        {
            get { return m_folder; }
        }

        public static RdoFolder Wrap(MapiFolder folder)
        {
            return folder == null ? null : new RdoFolder(folder);
        }

        public string AddressBookName
        {
            get { return m_folder.AddressBookName ?? m_folder.Name; }
            set { m_folder.AddressBookName = value; }
        }

        public int DefaultItemType
        {
            get { return m_folder.DefaultItemType; }
        }

        public string EntryID
        {
            get { return m_folder.EntryID; }
        }

        public rdoFolderKind FolderKind
        {
            get { return (rdoFolderKind)m_folder.FolderKind; }
        }

        public RDOFolders Folders
        {
            get { return new RdoFolders(m_folder); }
        }

        public RDOItems Items
        {
            get { return new RdoItems(m_folder); }
        }

        public string Name
        {
            get { return m_folder.Name; }
            set { m_folder.Name = value; }
        }

        /// <summary>
        /// The parent folder; null for the store's root.
        /// </summary>
        public RDOFolder Parent
        {
            get { return Wrap(m_folder.Parent); }
        }

        public bool ShowAsOutlookAB
        {
            get { return m_folder.ShowAsOutlookAB; }
            set { m_folder.ShowAsOutlookAB = value; }
        }

        public string StoreID
        {
            get { return m_folder.Store.EntryID; }
        }

        public int UnReadItemCount
        {
            get { return m_folder.UnreadCount; }
        }

        public void Delete()
        {
            m_folder.Delete();
        }

        public RDOFolder MoveTo(RDOFolder DestinationFolder)
        {
            m_folder.MoveTo(MapiFolder.Unwrap(DestinationFolder));
            return this;
        }

        public void Save()
        {
            m_folder.Save();
        }

        public object get_Fields(object PropTag)
        {
            return m_folder.Properties.Get(PropTag);
        }

        public void set_Fields(object PropTag, object value)
        {
            m_folder.Properties.Set(PropTag, value);
        }
    }

    internal sealed class RdoFolders : RDOFolders
    {
        private readonly MapiFolder m_parent;

        public RdoFolders(MapiFolder parent)
        {
            m_parent = parent;
        }

        public int Count
        {
            get { return m_parent.Children.Count; }
        }

        public RDOFolder this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return RdoFolder.Wrap(m_parent.FindChild(name));
                }
                return RdoFolder.Wrap(m_parent.Children[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]);
            }
        }

        public RDOFolder Add(string Name, object Type = null)
        {
            return RdoFolder.Wrap(m_parent.AddFolder(Name, Type is System.Reflection.Missing ? null : Type));
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var child in m_parent.Children)
            {
                yield return RdoFolder.Wrap(child);
            }
        }
    }

    internal sealed class RdoItems : RDOItems
    {
        private readonly MapiFolder m_folder;

        public RdoItems(MapiFolder folder)
        {
            m_folder = folder;
        }

        public int Count
        {
            get { return m_folder.Messages.Count; }
        }

        public MAPITable MAPITable
        {
            get { return new RdoMapiTable(m_folder); }
        }

        public RDOMail this[object Index]
        {
            get { return RdoMail.Wrap(m_folder.Messages[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]); }
        }

        /// <summary>
        /// A new item: Type is an rdoItemType/int, a message class, or missing for the folder's kind.
        /// </summary>
        public RDOMail Add(object Type = null)
        {
            return RdoMail.Wrap(m_folder.NewMessage(Type));
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var message in m_folder.Messages)
            {
                yield return RdoMail.Wrap(message);
            }
        }
    }

    /// <summary>
    /// The folder's contents table. ExecSQL understands "SELECT col, ... FROM Folder [WHERE (EntryID='x') or ...]",
    /// columns being item property names (EntryID, UnRead, Subject, ...) or property tags, and returns an ADODB recordset.
    /// </summary>
    internal sealed class RdoMapiTable : MAPITable
    {
        private static readonly Regex s_select = new Regex(@"^\s*SELECT\s+(?<columns>.+?)\s+FROM\s+\S+(\s+WHERE\s+(?<where>.*))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_entryId = new Regex(@"EntryID\s*=\s*'(?<id>[^']*)'", RegexOptions.IgnoreCase);

        private readonly MapiFolder m_folder;

        public RdoMapiTable(MapiFolder folder)
        {
            m_folder = folder;
        }

        /// <summary>
        /// Only a single SELECT with a FROM clause is accepted. The WHERE clause is not evaluated
        /// as a condition: only its EntryID='...' terms are collected, with AND and OR treated
        /// alike. A WHERE clause without such a term therefore returns no rows. Redemption
        /// evaluates the full WHERE condition.
        /// </summary>
        public object ExecSQL(string Sql)
        {
            var match = s_select.Match(Sql ?? string.Empty);
            if (!match.Success)
            {
                throw new COMException("Unsupported SQL: " + Sql, unchecked((int)0x80040102));
            }
            var columns = new List<string>();
            foreach (var column in match.Groups["columns"].Value.Split(','))
            {
                columns.Add(column.Trim().Trim('"', '[', ']'));
            }
            HashSet<string> wanted = null;
            if (match.Groups["where"].Success)
            {
                wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match id in s_entryId.Matches(match.Groups["where"].Value))
                {
                    wanted.Add(id.Groups["id"].Value);
                }
            }
            var rows = new List<object[]>();
            foreach (var message in m_folder.Messages)
            {
                if (wanted != null && !wanted.Contains(message.EntryID))
                {
                    continue;
                }
                var row = new object[columns.Count];
                for (var i = 0; i < columns.Count; i++)
                {
                    row[i] = Column(message, columns[i]);
                }
                rows.Add(row);
            }
            return new ADODB.RecordsetClass(columns, rows);
        }

        private static object Column(MapiMessage message, string column)
        {
            switch (column.ToUpperInvariant())
            {
                case "ENTRYID":
                    return message.EntryID;
                case "UNREAD":
                    return message.UnRead;
                case "LASTMODIFICATIONTIME":
                    return message.Properties.Get(Tags.LastModificationTime);
                case "CREATIONTIME":
                    return message.Properties.Get(Tags.CreationTime);
                case "RECEIVEDTIME":
                    return message.Properties.Get(Tags.ReceivedTime);
                case "SUBJECT":
                    return message.Properties.Get(Tags.Subject);
                case "MESSAGECLASS":
                    return message.MessageClass;
                case "SIZE":
                    return message.Size;
                default:
                    return message.Properties.Get(column);
            }
        }
    }
}
