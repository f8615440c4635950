// Stand-in for Outlook's application objects (Microsoft.Office.Interop.Outlook): Application, NameSpace, stores, folders, item collections, categories, explorers and inspectors over the shared in-memory store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn.Mapi;

namespace OfficeStandIn.Outlook
{
    internal sealed class StandInApplication : Application
    {
        private readonly MapiSession m_session;
        private readonly StandInNameSpace m_nameSpace;
        private readonly StandInExplorers m_explorers;
        private readonly StandInInspectors m_inspectors = new StandInInspectors();
        private readonly StandInTimeZones m_timeZones = new StandInTimeZones();
        private readonly Dictionary<OlNavigationModuleType, List<NavigationGroupData>> m_navigationGroups = new Dictionary<OlNavigationModuleType, List<NavigationGroupData>>();
        private readonly uint m_version;
        private ApplicationEvents_11_QuitEventHandler m_quit;

        public StandInApplication(string profileFolder, uint version)
        {
            m_version = version;
            m_session = new MapiSession(profileFolder);
            if (!string.IsNullOrEmpty(profileFolder))
            {
                System.IO.Directory.CreateDirectory(profileFolder);
                ProfileFile.Load(m_session);
            }
            m_nameSpace = new StandInNameSpace(this);
            m_explorers = new StandInExplorers();
            m_explorers.AddExplorer(new StandInExplorer(this, m_session.DefaultStore.GetDefaultFolder(6)));
            AddNavigationModule(OlNavigationModuleType.olModuleCalendar, "My Calendars", 9);
            AddNavigationModule(OlNavigationModuleType.olModuleContacts, "My Contacts", 10);
            AddNavigationModule(OlNavigationModuleType.olModuleTasks, "My Tasks", 13);
            AddNavigationModule(OlNavigationModuleType.olModuleNotes, "My Notes", 12);
            AddNavigationModule(OlNavigationModuleType.olModuleJournal, "My Journals", 11);
        }

        /// <summary>
        /// The navigation pane's folder groups, per module (shared by all explorers).
        /// </summary>
        internal List<NavigationGroupData> NavigationGroupsOf(OlNavigationModuleType moduleType)
        {
            List<NavigationGroupData> groups;
            if (!m_navigationGroups.TryGetValue(moduleType, out groups))
            {
                groups = new List<NavigationGroupData>();
                m_navigationGroups[moduleType] = groups;
            }
            return groups;
        }

        private void AddNavigationModule(OlNavigationModuleType moduleType, string groupName, int defaultFolder)
        {
            var group = new NavigationGroupData { Name = groupName, GroupType = OlGroupType.olMyFoldersGroup };
            group.Folders.Add(m_session.DefaultStore.GetDefaultFolder(defaultFolder));
            NavigationGroupsOf(moduleType).Add(group);
        }

        public MapiSession MapiSession
        {
            get { return m_session; }
        }

        public bool HasQuit { get; private set; }

        public NameSpace Session
        {
            get { return m_nameSpace; }
        }

        public string Version
        {
            // Only the major number is real here. Minor, build and revision are fixed at zero,
            // whereas Outlook reports its actual build, so code that parses beyond the major part
            // sees zeros.
            get { return m_version + ".0.0.0"; }
        }

        public Explorers Explorers
        {
            get { return m_explorers; }
        }

        public Inspectors Inspectors
        {
            get { return m_inspectors; }
        }

        public TimeZones TimeZones
        {
            get { return m_timeZones; }
        }

        public uint MajorVersion
        {
            get { return m_version; }
        }

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { m_quit += value; }
            remove { m_quit -= value; }
        }

        public event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;

        public event ApplicationEvents_11_FolderContextMenuDisplayEventHandler FolderContextMenuDisplay;

        public event ApplicationEvents_11_StoreContextMenuDisplayEventHandler StoreContextMenuDisplay;

        /// <summary>
        /// A new context menu for the selection, folder or store, after the add-ins have added their buttons to it.
        /// </summary>
        internal Microsoft.Office.Core.CommandBar ShowContextMenu(object context)
        {
            var menu = new OfficeStandIn.Office.StandInCommandBar("Context Menu");
            if (context is Selection selection)
            {
                ItemContextMenuDisplay?.Invoke(menu, selection);
            }
            else if (context is MAPIFolder folder)
            {
                FolderContextMenuDisplay?.Invoke(menu, folder);
            }
            else if (context is Store store)
            {
                StoreContextMenuDisplay?.Invoke(menu, store);
            }
            return menu;
        }

        public Explorer ActiveExplorer()
        {
            return m_explorers.Count > 0 ? m_explorers[1] : null;
        }

        /// <summary>
        /// The most recently opened inspector still open, or null.
        /// </summary>
        public Inspector ActiveInspector()
        {
            return m_inspectors.Count > 0 ? m_inspectors[m_inspectors.Count] : null;
        }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Only the MAPI namespace exists.");
            }
            return m_nameSpace;
        }

        /// <summary>
        /// Raises Quit, then saves the profile's store (when the application was made over a profile folder).
        /// </summary>
        public void Quit()
        {
            if (!HasQuit)
            {
                HasQuit = true;
                m_quit?.Invoke();
                SaveProfile();
            }
        }

        internal void SaveProfile()
        {
            if (!string.IsNullOrEmpty(m_session.ProfileFolder))
            {
                ProfileFile.Save(m_session);
            }
        }

        internal StandInExplorers ExplorerList
        {
            get { return m_explorers; }
        }

        internal StandInInspectors InspectorList
        {
            get { return m_inspectors; }
        }

        internal StandInFolder Wrap(MapiFolder folder)
        {
            return folder == null ? null : new StandInFolder(this, folder);
        }

        internal object Wrap(MapiMessage message)
        {
            return OutlookItem.Wrap(this, message);
        }
    }

    internal sealed class StandInNameSpace : NameSpace
    {
        private readonly StandInApplication m_application;

        public StandInNameSpace(StandInApplication application)
        {
            m_application = application;
        }

        public Categories Categories
        {
            get { return new StandInCategories(m_application.MapiSession); }
        }

        public Store DefaultStore
        {
            get { return new StandInStore(m_application, m_application.MapiSession.DefaultStore); }
        }

        public Stores Stores
        {
            get { return new StandInStores(m_application); }
        }

        /// <summary>
        /// The MAPI session itself: Redemption's RDOSession.MAPIOBJECT accepts it and works on the same store.
        /// </summary>
        public object MAPIOBJECT
        {
            get { return m_application.MapiSession; }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return m_application.Wrap(m_application.MapiSession.DefaultStore.GetDefaultFolder((int)FolderType));
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            var folder = m_application.MapiSession.FindFolder(EntryIDFolder, EntryIDStore as string);
            if (folder == null)
            {
                throw new COMException("The operation failed. An object could not be found.", unchecked((int)0x8004010F));
            }
            return m_application.Wrap(folder);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var message = m_application.MapiSession.FindMessage(EntryIDItem, EntryIDStore as string);
            if (message == null)
            {
                throw new COMException("The operation failed. An object could not be found.", unchecked((int)0x8004010F));
            }
            return m_application.Wrap(message);
        }

        public object OpenSharedItem(string Path)
        {
            return m_application.Wrap(MessageFiles.OpenShared(m_application.MapiSession, Path));
        }
    }

    internal sealed class StandInStore : Store
    {
        private readonly StandInApplication m_application;
        private readonly MapiStore m_store;

        public StandInStore(StandInApplication application, MapiStore store)
        {
            m_application = application;
            m_store = store;
        }

        public string StoreID
        {
            get { return m_store.EntryID; }
        }

        public bool IsDataFileStore
        {
            get { return true; }
        }

        public MAPIFolder GetRootFolder()
        {
            return m_application.Wrap(m_store.IpmRoot);
        }
    }

    internal sealed class StandInStores : Stores
    {
        private readonly StandInApplication m_application;

        public StandInStores(StandInApplication application)
        {
            m_application = application;
        }

        public int Count
        {
            get { return m_application.MapiSession.Stores.Count; }
        }

        public Store this[object Index]
        {
            // Only a number is accepted, counted from 1. Outlook's Stores also takes a store's
            // display name as the index, but here a name makes Convert.ToInt32 throw a
            // FormatException.
            get { return new StandInStore(m_application, m_application.MapiSession.Stores[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]); }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var store in m_application.MapiSession.Stores)
            {
                yield return new StandInStore(m_application, store);
            }
        }
    }

    internal sealed class StandInFolder : Folder, IMapiFolder
    {
        private readonly StandInApplication m_application;
        private readonly MapiFolder m_folder;

        public StandInFolder(StandInApplication application, MapiFolder folder)
        {
            m_application = application;
            m_folder = folder;
        }

        public MapiFolder Folder
        {
            get { return m_folder; }
        }

        public OlItemType DefaultItemType
        {
            get { return (OlItemType)m_folder.DefaultItemType; }
        }

        public string EntryID
        {
            get { return m_folder.EntryID; }
        }

        public string StoreID
        {
            get { return m_folder.Store.EntryID; }
        }

        public string FolderPath
        {
            get { return m_folder.FolderPath; }
        }

        public string FullFolderPath
        {
            get { return m_folder.FolderPath; }
        }

        public Folders Folders
        {
            get { return new StandInFolders(m_application, m_folder); }
        }

        public Items Items
        {
            get { return new StandInItems(m_application, m_folder); }
        }

        public string Name
        {
            get
            {
                return m_folder.Name;
            }
            set
            {
                m_folder.Name = value;
                m_folder.Save();
            }
        }

        public object Parent
        {
            get
            {
                if (m_folder == m_folder.Store.IpmRoot || m_folder.Parent == null)
                {
                    return m_application.Session;
                }
                return m_application.Wrap(m_folder.Parent);
            }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return new StandInPropertyAccessor(m_folder.Properties, m_folder.Save); }
        }

        public bool ShowAsOutlookAB
        {
            get
            {
                return m_folder.ShowAsOutlookAB;
            }
            set
            {
                m_folder.ShowAsOutlookAB = value;
                m_folder.Save();
            }
        }

        public int UnReadItemCount
        {
            get { return m_folder.UnreadCount; }
        }

        public event MAPIFolderEvents_12_BeforeFolderMoveEventHandler BeforeFolderMove
        {
            add
            {
                var handler = value;
                var application = m_application;
                m_folder.BeforeFolderMove.Add(value, args =>
                {
                    var cancel = false;
                    handler(application.Wrap((MapiFolder)args[0]), ref cancel);
                    return cancel;
                });
            }
            remove
            {
                m_folder.BeforeFolderMove.Remove(value);
            }
        }

        public event MAPIFolderEvents_12_BeforeItemMoveEventHandler BeforeItemMove
        {
            add
            {
                var handler = value;
                var application = m_application;
                m_folder.BeforeItemMove.Add(value, args =>
                {
                    var cancel = false;
                    handler(application.Wrap((MapiMessage)args[0]), application.Wrap((MapiFolder)args[1]), ref cancel);
                    return cancel;
                });
            }
            remove
            {
                m_folder.BeforeItemMove.Remove(value);
            }
        }

        /// <summary>
        /// Outlook's Delete: to Deleted Items, or for good when already there.
        /// </summary>
        public void Delete()
        {
            var deletedItems = m_folder.Store.GetDefaultFolder(3);
            if (m_folder.IsUnder(deletedItems))
            {
                m_folder.Delete();
            }
            else
            {
                m_folder.MoveTo(deletedItems);
            }
        }

        public void MoveTo(MAPIFolder DestinationFolder)
        {
            m_folder.MoveTo(MapiFolder.Unwrap(DestinationFolder));
        }
    }

    internal sealed class StandInFolders : Folders
    {
        private readonly StandInApplication m_application;
        private readonly MapiFolder m_parent;

        public StandInFolders(StandInApplication application, MapiFolder parent)
        {
            m_application = application;
            m_parent = parent;
        }

        public int Count
        {
            get { return m_parent.Children.Count; }
        }

        public MAPIFolder this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    var child = m_parent.FindChild(name);
                    if (child == null)
                    {
                        throw new COMException("The attempted operation failed. An object could not be found.", unchecked((int)0x8004010F));
                    }
                    return m_application.Wrap(child);
                }
                return m_application.Wrap(m_parent.Children[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]);
            }
        }

        public MAPIFolder Add(string Name, object Type = null)
        {
            return m_application.Wrap(m_parent.AddFolder(Name, Type is System.Reflection.Missing ? null : Type));
        }

        public void Remove(int Index)
        {
            new StandInFolder(m_application, m_parent.Children[Index - 1]).Delete();
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var child in m_parent.Children)
            {
                yield return m_application.Wrap(child);
            }
        }
    }

    internal sealed class StandInItems : Items
    {
        private readonly StandInApplication m_application;
        private readonly MapiFolder m_folder;

        public StandInItems(StandInApplication application, MapiFolder folder)
        {
            m_application = application;
            m_folder = folder;
        }

        public int Count
        {
            get { return m_folder.Messages.Count; }
        }

        public object this[object Index]
        {
            // Only a 1-based number works here. Outlook's Items also accepts a string matched
            // against the items' default property (such as the subject), but here such a string
            // makes Convert.ToInt32 throw.
            get { return m_application.Wrap(m_folder.Messages[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]); }
        }

        public object Add(object Type = null)
        {
            return m_application.Wrap(m_folder.NewMessage(Type));
        }

        public void Remove(int Index)
        {
            m_folder.Messages[Index - 1].Delete(true);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var message in m_folder.Messages)
            {
                yield return m_application.Wrap(message);
            }
        }
    }

    internal sealed class StandInPropertyAccessor : PropertyAccessor
    {
        private readonly PropertyBag m_properties;
        private readonly System.Action m_afterSet;

        public StandInPropertyAccessor(PropertyBag properties, System.Action afterSet)
        {
            m_properties = properties;
            m_afterSet = afterSet;
        }

        public object GetProperty(string SchemaName)
        {
            if (!m_properties.Contains(SchemaName))
            {
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
            }
            return m_properties.Get(SchemaName);
        }

        public void SetProperty(string SchemaName, object Value)
        {
            m_properties.Set(SchemaName, Value);
            m_afterSet?.Invoke();
        }
    }

    internal sealed class StandInCategories : Categories
    {
        private readonly MapiSession m_session;

        public StandInCategories(MapiSession session)
        {
            m_session = session;
        }

        public int Count
        {
            get
            {
                lock (m_session.SyncRoot)
                {
                    return m_session.Categories.Count;
                }
            }
        }

        public Category this[object Index]
        {
            get
            {
                MapiCategory category;
                if (Index is string name)
                {
                    category = m_session.FindCategory(name);
                }
                else
                {
                    lock (m_session.SyncRoot)
                    {
                        category = m_session.Categories[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1];
                    }
                }
                return category == null ? null : new StandInCategory(category);
            }
        }

        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            if (m_session.FindCategory(Name) != null)
            {
                throw new COMException("A category with this name already exists.", unchecked((int)0x80040107));
            }
            var category = new MapiCategory { Name = Name, Color = Color is OlCategoryColor || Color is int ? Convert.ToInt32(Color, CultureInfo.InvariantCulture) : (int)OlCategoryColor.olCategoryColorNone };
            lock (m_session.SyncRoot)
            {
                m_session.Categories.Add(category);
            }
            return new StandInCategory(category);
        }

        public void Remove(object Index)
        {
            lock (m_session.SyncRoot)
            {
                if (Index is string name)
                {
                    m_session.Categories.RemoveAll(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    m_session.Categories.RemoveAt(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            List<MapiCategory> categories;
            lock (m_session.SyncRoot)
            {
                categories = new List<MapiCategory>(m_session.Categories);
            }
            foreach (var category in categories)
            {
                yield return new StandInCategory(category);
            }
        }
    }

    internal sealed class StandInCategory : Category
    {
        // Outlook's category colours (RGB), by OlCategoryColor value 1..25.
        private static readonly int[] s_colors =
        {
            0xE7A1A2, 0xF9BA89, 0xF7DD8F, 0xFCFA90, 0x78D168, 0x9FDCC9, 0xC6D2B0, 0x9DB7E8, 0xB5A1E2, 0xDAAEC2,
            0xDAD9DC, 0x6B7994, 0xBFBFBF, 0x6F6F6F, 0x4F4F4F, 0xC11A25, 0xE2620D, 0xC79930, 0xB9B300, 0x368F2B,
            0x329B7A, 0x778B45, 0x2858A5, 0x5C3FA3, 0x93446B
        };

        private readonly MapiCategory m_category;

        public StandInCategory(MapiCategory category)
        {
            m_category = category;
        }

        public string Name
        {
            get { return m_category.Name; }
        }

        public OlCategoryColor Color
        {
            get { return (OlCategoryColor)m_category.Color; }
            set { m_category.Color = (int)value; }
        }

        /// <summary>
        /// OLE colour (0x00BBGGRR) of the category's colour.
        /// </summary>
        public object CategoryGradientBottomColor
        {
            get
            {
                var index = m_category.Color - 1;
                var rgb = index >= 0 && index < s_colors.Length ? s_colors[index] : 0xFFFFFF;
                return ((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF);
            }
        }
    }

    internal sealed class StandInTimeZone : Microsoft.Office.Interop.Outlook.TimeZone
    {
        private readonly TimeZoneInfo m_zone;

        public StandInTimeZone(TimeZoneInfo zone)
        {
            m_zone = zone;
        }

        public string ID
        {
            get { return m_zone.Id; }
        }

        public string Name
        {
            get { return m_zone.DisplayName; }
        }
    }

    internal sealed class StandInTimeZones : TimeZones
    {
        public int Count
        {
            get { return TimeZoneInfo.GetSystemTimeZones().Count; }
        }

        public Microsoft.Office.Interop.Outlook.TimeZone CurrentTimeZone
        {
            get { return new StandInTimeZone(TimeZoneInfo.Local); }
        }

        public Microsoft.Office.Interop.Outlook.TimeZone this[object Index]
        {
            get
            {
                if (Index is string id)
                {
                    var zone = AppointmentData.FindZone(id);
                    return zone == null ? null : new StandInTimeZone(zone);
                }
                return new StandInTimeZone(TimeZoneInfo.GetSystemTimeZones()[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]);
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var zone in TimeZoneInfo.GetSystemTimeZones())
            {
                yield return new StandInTimeZone(zone);
            }
        }
    }

    internal sealed class StandInExplorers : Explorers
    {
        private readonly List<StandInExplorer> m_explorers = new List<StandInExplorer>();

        public int Count
        {
            get { return m_explorers.Count; }
        }

        public Explorer this[object Index]
        {
            get { return m_explorers[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]; }
        }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public IEnumerator GetEnumerator()
        {
            return new List<StandInExplorer>(m_explorers).GetEnumerator();
        }

        internal void AddExplorer(StandInExplorer explorer)
        {
            m_explorers.Add(explorer);
        }
    }

    internal sealed class StandInExplorer : Explorer
    {
        private readonly StandInApplication m_application;
        private readonly OfficeStandIn.Office.StandInCommandBars m_commandBars = new OfficeStandIn.Office.StandInCommandBars();
        private MapiFolder m_currentFolder;
        private List<object> m_selection = new List<object>();

        public StandInExplorer(StandInApplication application, MapiFolder currentFolder)
        {
            m_application = application;
            m_currentFolder = currentFolder;
        }

        public Microsoft.Office.Core.CommandBars CommandBars
        {
            get { return m_commandBars; }
        }

        public MAPIFolder CurrentFolder
        {
            get { return m_application.Wrap(m_currentFolder); }
        }

        public Selection Selection
        {
            get { return new StandInSelection(this, m_selection); }
        }

        public NavigationPane NavigationPane
        {
            get { return new StandInNavigationPane(m_application); }
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        public event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;

        /// <summary>
        /// What a user's click on a folder does: BeforeFolderSwitch (cancellable), then FolderSwitch and an empty selection.
        /// </summary>
        internal bool SwitchFolder(MapiFolder folder)
        {
            var cancel = false;
            BeforeFolderSwitch?.Invoke(m_application.Wrap(folder), ref cancel);
            if (cancel)
            {
                return false;
            }
            m_currentFolder = folder;
            m_selection = new List<object>();
            FolderSwitch?.Invoke();
            SelectionChange?.Invoke();
            return true;
        }

        internal void Select(IEnumerable<object> items)
        {
            m_selection = new List<object>(items);
            SelectionChange?.Invoke();
        }
    }

    internal sealed class StandInSelection : Selection
    {
        private readonly object m_parent;
        private readonly List<object> m_items;

        public StandInSelection(object parent, List<object> items)
        {
            m_parent = parent;
            m_items = new List<object>(items);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public object Parent
        {
            get { return m_parent; }
        }

        public object this[object Index]
        {
            get { return m_items[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

    internal sealed class StandInInspectors : Inspectors
    {
        private readonly List<StandInInspector> m_inspectors = new List<StandInInspector>();

        public int Count
        {
            get { return m_inspectors.Count; }
        }

        public Inspector this[object Index]
        {
            get { return m_inspectors[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]; }
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public IEnumerator GetEnumerator()
        {
            return new List<StandInInspector>(m_inspectors).GetEnumerator();
        }

        internal StandInInspector Open(object item)
        {
            var inspector = new StandInInspector(item);
            m_inspectors.Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }

    internal sealed class StandInInspector : Inspector
    {
        private readonly object m_item;

        public StandInInspector(object item)
        {
            m_item = item;
        }

        public object CurrentItem
        {
            get { return m_item; }
        }
    }

    internal sealed class NavigationGroupData
    {
        private readonly List<MapiFolder> m_folders = new List<MapiFolder>();

        public string Name { get; set; }

        public OlGroupType GroupType { get; set; }

        public List<MapiFolder> Folders
        {
            get { return m_folders; }
        }
    }

    internal sealed class StandInNavigationPane : NavigationPane
    {
        private readonly StandInApplication m_application;

        public StandInNavigationPane(StandInApplication application)
        {
            m_application = application;
        }

        public NavigationModules Modules
        {
            get { return new StandInNavigationModules(m_application); }
        }
    }

    internal sealed class StandInNavigationModules : NavigationModules
    {
        /// <summary>
        /// Only six modules are enumerated here, while Outlook's NavigationModules also lists the
        /// Shortcuts, Folder List and, in later versions, Solutions modules.
        /// </summary>
        private static readonly OlNavigationModuleType[] s_moduleTypes =
        {
            OlNavigationModuleType.olModuleMail, OlNavigationModuleType.olModuleCalendar, OlNavigationModuleType.olModuleContacts,
            OlNavigationModuleType.olModuleTasks, OlNavigationModuleType.olModuleNotes, OlNavigationModuleType.olModuleJournal
        };

        private readonly StandInApplication m_application;

        public StandInNavigationModules(StandInApplication application)
        {
            m_application = application;
        }

        public NavigationModule GetNavigationModule(OlNavigationModuleType ModuleType)
        {
            switch (ModuleType)
            {
                case OlNavigationModuleType.olModuleCalendar:
                    return new StandInCalendarModule(m_application);
                case OlNavigationModuleType.olModuleContacts:
                    return new StandInContactsModule(m_application);
                case OlNavigationModuleType.olModuleTasks:
                    return new StandInTasksModule(m_application);
                case OlNavigationModuleType.olModuleNotes:
                    return new StandInNotesModule(m_application);
                case OlNavigationModuleType.olModuleJournal:
                    return new StandInJournalModule(m_application);
                default:
                    return new StandInNavigationModule(m_application, ModuleType);
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var moduleType in s_moduleTypes)
            {
                yield return GetNavigationModule(moduleType);
            }
        }
    }

    internal class StandInNavigationModule : NavigationModule
    {
        private readonly StandInApplication m_application;
        private readonly OlNavigationModuleType m_moduleType;

        public StandInNavigationModule(StandInApplication application, OlNavigationModuleType moduleType)
        {
            m_application = application;
            m_moduleType = moduleType;
        }

        public OlNavigationModuleType NavigationModuleType
        {
            get { return m_moduleType; }
        }

        public NavigationGroups NavigationGroups
        {
            get { return new StandInNavigationGroups(m_application, m_application.NavigationGroupsOf(m_moduleType)); }
        }
    }

    internal sealed class StandInCalendarModule : StandInNavigationModule, CalendarModule
    {
        public StandInCalendarModule(StandInApplication application)
            : base(application, OlNavigationModuleType.olModuleCalendar)
        {
        }
    }

    internal sealed class StandInContactsModule : StandInNavigationModule, ContactsModule
    {
        public StandInContactsModule(StandInApplication application)
            : base(application, OlNavigationModuleType.olModuleContacts)
        {
        }
    }

    internal sealed class StandInTasksModule : StandInNavigationModule, TasksModule
    {
        public StandInTasksModule(StandInApplication application)
            : base(application, OlNavigationModuleType.olModuleTasks)
        {
        }
    }

    internal sealed class StandInNotesModule : StandInNavigationModule, NotesModule
    {
        public StandInNotesModule(StandInApplication application)
            : base(application, OlNavigationModuleType.olModuleNotes)
        {
        }
    }

    internal sealed class StandInJournalModule : StandInNavigationModule, JournalModule
    {
        public StandInJournalModule(StandInApplication application)
            : base(application, OlNavigationModuleType.olModuleJournal)
        {
        }
    }

    internal sealed class StandInNavigationGroups : NavigationGroups
    {
        private readonly StandInApplication m_application;
        private readonly List<NavigationGroupData> m_groups;

        public StandInNavigationGroups(StandInApplication application, List<NavigationGroupData> groups)
        {
            m_application = application;
            m_groups = groups;
        }

        public int Count
        {
            get { return m_groups.Count; }
        }

        public NavigationGroup Create(string GroupDisplayName)
        {
            var group = new NavigationGroupData { Name = GroupDisplayName, GroupType = OlGroupType.olCustomFoldersGroup };
            m_groups.Add(group);
            return new StandInNavigationGroup(m_application, group);
        }

        public void Delete(NavigationGroup Group)
        {
            var group = (StandInNavigationGroup)Group;
            if (group.Data.GroupType != OlGroupType.olCustomFoldersGroup)
            {
                throw new COMException("Only custom folder groups can be deleted.", unchecked((int)0x80004005));
            }
            m_groups.Remove(group.Data);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var group in m_groups.ToArray())
            {
                yield return new StandInNavigationGroup(m_application, group);
            }
        }
    }

    internal sealed class StandInNavigationGroup : NavigationGroup
    {
        private readonly StandInApplication m_application;
        private readonly NavigationGroupData m_data;

        public StandInNavigationGroup(StandInApplication application, NavigationGroupData data)
        {
            m_application = application;
            m_data = data;
        }

        internal NavigationGroupData Data
        {
            get { return m_data; }
        }

        public string Name
        {
            get { return m_data.Name; }
        }

        public OlGroupType GroupType
        {
            get { return m_data.GroupType; }
        }

        public NavigationFolders NavigationFolders
        {
            get { return new StandInNavigationFolders(m_application, m_data); }
        }
    }

    internal sealed class StandInNavigationFolders : NavigationFolders
    {
        private readonly StandInApplication m_application;
        private readonly NavigationGroupData m_data;

        public StandInNavigationFolders(StandInApplication application, NavigationGroupData data)
        {
            m_application = application;
            m_data = data;
        }

        public int Count
        {
            get { return m_data.Folders.Count; }
        }

        public NavigationFolder Add(MAPIFolder Folder)
        {
            var folder = MapiFolder.Unwrap(Folder);
            if (!m_data.Folders.Contains(folder))
            {
                m_data.Folders.Add(folder);
            }
            return new StandInNavigationFolder(m_application, folder);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var folder in m_data.Folders.ToArray())
            {
                yield return new StandInNavigationFolder(m_application, folder);
            }
        }
    }

    internal sealed class StandInNavigationFolder : NavigationFolder
    {
        private readonly StandInApplication m_application;
        private readonly MapiFolder m_folder;

        public StandInNavigationFolder(StandInApplication application, MapiFolder folder)
        {
            m_application = application;
            m_folder = folder;
        }

        public MAPIFolder Folder
        {
            get { return m_application.Wrap(m_folder); }
        }
    }
}
