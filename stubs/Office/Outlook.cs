// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): only the types and members the add-in calls, as interfaces.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_QuitEventHandler();

    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(Microsoft.Office.Core.CommandBar CommandBar, Selection Selection);

    public delegate void ApplicationEvents_11_FolderContextMenuDisplayEventHandler(Microsoft.Office.Core.CommandBar CommandBar, MAPIFolder Folder);

    public delegate void ApplicationEvents_11_StoreContextMenuDisplayEventHandler(Microsoft.Office.Core.CommandBar CommandBar, Store Store);

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();

    public delegate void ExplorerEvents_10_BeforeFolderSwitchEventHandler(object NewFolder, ref bool Cancel);

    public delegate void MAPIFolderEvents_12_BeforeFolderMoveEventHandler(MAPIFolder MoveTo, ref bool Cancel);

    public delegate void MAPIFolderEvents_12_BeforeItemMoveEventHandler(object Item, MAPIFolder MoveTo, ref bool Cancel);

    public interface _Application
    {
        NameSpace Session { get; }

        string Version { get; }

        Explorers Explorers { get; }

        Inspectors Inspectors { get; }

        TimeZones TimeZones { get; }

        Explorer ActiveExplorer();

        Inspector ActiveInspector();

        NameSpace GetNamespace(string Type);

        void Quit();
    }

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_QuitEventHandler Quit;

        event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;

        event ApplicationEvents_11_FolderContextMenuDisplayEventHandler FolderContextMenuDisplay;

        event ApplicationEvents_11_StoreContextMenuDisplayEventHandler StoreContextMenuDisplay;
    }

    /// <summary>
    /// Application is a plain interface here, with no COM interop attributes, so code written
    /// against this stub cannot create it with new Application(). The interop assembly allows that
    /// call.
    /// </summary>
    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    public interface NameSpace
    {
        Categories Categories { get; }

        Store DefaultStore { get; }

        Stores Stores { get; }

        object MAPIOBJECT { get; }

        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);

        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null);

        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);

        object OpenSharedItem(string Path);
    }

    public interface Store
    {
        string StoreID { get; }

        bool IsDataFileStore { get; }

        MAPIFolder GetRootFolder();
    }

    public interface Stores : IEnumerable
    {
    }

    public interface Categories : IEnumerable
    {
        int Count { get; }

        Category this[object Index] { get; }

        Category Add(string Name, object Color = null, object ShortcutKey = null);

        void Remove(object Index);
    }

    public interface Category
    {
        string Name { get; }

        OlCategoryColor Color { get; set; }

        object CategoryGradientBottomColor { get; }
    }

    public interface TimeZone
    {
        string ID { get; }

        string Name { get; }
    }

    public interface TimeZones : IEnumerable
    {
        int Count { get; }

        TimeZone CurrentTimeZone { get; }

        TimeZone this[object Index] { get; }
    }

    public interface Explorers : IEnumerable
    {
        int Count { get; }

        Explorer this[object Index] { get; }

        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public interface Explorer
    {
        Microsoft.Office.Core.CommandBars CommandBars { get; }

        MAPIFolder CurrentFolder { get; }

        Selection Selection { get; }

        NavigationPane NavigationPane { get; }

        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
    }

    public interface NavigationPane
    {
        NavigationModules Modules { get; }
    }

    public interface NavigationModules : IEnumerable
    {
        NavigationModule GetNavigationModule(OlNavigationModuleType ModuleType);
    }

    public interface NavigationModule
    {
        OlNavigationModuleType NavigationModuleType { get; }
    }

    public interface CalendarModule : NavigationModule
    {
        NavigationGroups NavigationGroups { get; }
    }

    public interface ContactsModule : NavigationModule
    {
        NavigationGroups NavigationGroups { get; }
    }

    public interface TasksModule : NavigationModule
    {
        NavigationGroups NavigationGroups { get; }
    }

    public interface NotesModule : NavigationModule
    {
        NavigationGroups NavigationGroups { get; }
    }

    public interface JournalModule : NavigationModule
    {
        NavigationGroups NavigationGroups { get; }
    }

    public interface NavigationGroups : IEnumerable
    {
        int Count { get; }

        NavigationGroup Create(string GroupDisplayName);

        void Delete(NavigationGroup Group);
    }

    public interface NavigationGroup
    {
        string Name { get; }

        OlGroupType GroupType { get; }

        NavigationFolders NavigationFolders { get; }
    }

    public interface NavigationFolders : IEnumerable
    {
        int Count { get; }

        NavigationFolder Add(MAPIFolder Folder);
    }

    public interface NavigationFolder
    {
        MAPIFolder Folder { get; }
    }

    public interface Inspectors : IEnumerable
    {
        int Count { get; }

        Inspector this[object Index] { get; }

        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface Selection : IEnumerable
    {
        int Count { get; }

        object Parent { get; }

        object this[object Index] { get; }
    }

    public interface MAPIFolder
    {
        OlItemType DefaultItemType { get; }

        string EntryID { get; }

        string StoreID { get; }

        string FolderPath { get; }

        string FullFolderPath { get; }

        Folders Folders { get; }

        Items Items { get; }

        string Name { get; set; }

        object Parent { get; }

        PropertyAccessor PropertyAccessor { get; }

        bool ShowAsOutlookAB { get; set; }

        int UnReadItemCount { get; }

        void Delete();

        void MoveTo(MAPIFolder DestinationFolder);
    }

    public interface MAPIFolderEvents_12_Event
    {
        event MAPIFolderEvents_12_BeforeFolderMoveEventHandler BeforeFolderMove;

        event MAPIFolderEvents_12_BeforeItemMoveEventHandler BeforeItemMove;
    }

    public interface Folder : MAPIFolder, MAPIFolderEvents_12_Event
    {
    }

    public interface Folders : IEnumerable
    {
        int Count { get; }

        MAPIFolder Add(string Name, object Type = null);

        void Remove(int Index);
    }

    public interface Items : IEnumerable
    {
        int Count { get; }

        object Add(object Type = null);

        void Remove(int Index);
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);

        void SetProperty(string SchemaName, object Value);
    }

    public interface UserProperties : IEnumerable
    {

        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);

        UserProperty Find(string Name, object Custom = null);
    }

    public interface UserProperty
    {
        string Name { get; }

        OlUserPropertyType Type { get; }

        object Value { get; set; }
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }

        Recipient this[object Index] { get; }

        Recipient Add(string Name);
    }

    public interface Recipient
    {
        string Address { get; }

        string Name { get; }

        int Type { get; set; }

        OlTrackingStatus TrackingStatus { get; set; }

        void Delete();
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }

        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);

        void Remove(int Index);
    }

    public interface Attachment
    {
        string FileName { get; }

        string PathName { get; }

        int Position { get; }

        PropertyAccessor PropertyAccessor { get; }

        int Size { get; }

        OlAttachmentType Type { get; }

        void SaveAsFile(string Path);
    }

    public interface RecurrencePattern
    {
        int DayOfMonth { get; set; }

        OlDaysOfWeek DayOfWeekMask { get; set; }

        int Instance { get; set; }

        int Interval { get; set; }

        int MonthOfYear { get; set; }

        int Occurrences { get; set; }

        DateTime PatternEndDate { get; set; }

        OlRecurrenceType RecurrenceType { get; set; }

        AppointmentItem GetOccurrence(DateTime StartDate);
    }

    public interface MailItem
    {
        Application Application { get; }

        Attachments Attachments { get; }

        string Body { get; set; }

        OlBodyFormat BodyFormat { get; set; }

        string Categories { get; set; }

        DateTime CreationTime { get; }

        string EntryID { get; }

        OlFlagIcon FlagIcon { get; set; }

        OlFlagStatus FlagStatus { get; set; }

        string HTMLBody { get; set; }

        DateTime LastModificationTime { get; }

        object MAPIOBJECT { get; }

        string MessageClass { get; set; }

        object Parent { get; }

        PropertyAccessor PropertyAccessor { get; }

        object RTFBody { get; set; }

        DateTime ReceivedTime { get; }

        Recipients Recipients { get; }

        OlSensitivity Sensitivity { get; set; }

        int Size { get; }

        string Subject { get; set; }

        bool UnRead { get; set; }

        UserProperties UserProperties { get; }

        void Close(OlInspectorClose SaveMode);

        object Copy();

        void Delete();

        object Move(MAPIFolder DestFldr);

        void Save();

        void SaveAs(string Path, object Type = null);
    }

    public interface PostItem
    {
        Attachments Attachments { get; }

        string Body { get; set; }

        string Categories { get; set; }

        DateTime CreationTime { get; }

        string EntryID { get; }

        string HTMLBody { get; set; }

        DateTime LastModificationTime { get; }

        object MAPIOBJECT { get; }

        string MessageClass { get; set; }

        object Parent { get; }

        PropertyAccessor PropertyAccessor { get; }

        object RTFBody { get; set; }

        DateTime ReceivedTime { get; }

        int Size { get; }

        string Subject { get; set; }

        bool UnRead { get; set; }

        UserProperties UserProperties { get; }

        object Copy();

        void Delete();

        object Move(MAPIFolder DestFldr);

        void Save();
    }

    public interface MeetingItem
    {
        Attachments Attachments { get; }

        string Body { get; set; }

        string Categories { get; set; }

        DateTime CreationTime { get; }

        string EntryID { get; }

        DateTime LastModificationTime { get; }

        object MAPIOBJECT { get; }

        string MessageClass { get; set; }

        object Parent { get; }

        PropertyAccessor PropertyAccessor { get; }

        object RTFBody { get; set; }

        DateTime ReceivedTime { get; }

        int Size { get; }

        string Subject { get; set; }

        bool UnRead { get; set; }

        UserProperties UserProperties { get; }

        void Close(OlInspectorClose SaveMode);

        object Copy();

        void Delete();

        object Move(MAPIFolder DestFldr);

        void Save();

        void SaveAs(string Path, object Type = null);
    }

    public interface AppointmentItem
    {
        bool AllDayEvent { get; set; }

        Attachments Attachments { get; }

        string Body { get; set; }

        OlBusyStatus BusyStatus { get; set; }

        string Categories { get; set; }

        DateTime CreationTime { get; }

        DateTime End { get; set; }

        TimeZone EndTimeZone { get; set; }

        string EntryID { get; }

        string GlobalAppointmentID { get; }

        DateTime LastModificationTime { get; }

        string Location { get; set; }

        object MAPIOBJECT { get; }

        OlMeetingStatus MeetingStatus { get; set; }

        string MessageClass { get; set; }

        object Parent { get; }

        PropertyAccessor PropertyAccessor { get; }

        object RTFBody { get; set; }

        Recipients Recipients { get; }

        int ReminderMinutesBeforeStart { get; set; }

        bool ReminderSet { get; set; }

        OlSensitivity Sensitivity { get; set; }

        int Size { get; }

        DateTime Start { get; set; }

        TimeZone StartTimeZone { get; set; }

        DateTime StartUTC { get; set; }

        string Subject { get; set; }

        bool UnRead { get; set; }

        UserProperties UserProperties { get; }

        void ClearRecurrencePattern();

        void Close(OlInspectorClose SaveMode);

        object Copy();

        void Delete();

        RecurrencePattern GetRecurrencePattern();

        object Move(MAPIFolder DestFldr);

        void Save();

        void SaveAs(string Path, object Type = null);
    }

    public interface ContactItem
    {
        string AssistantTelephoneNumber { get; set; }

        Attachments Attachments { get; }

        string Body { get; set; }

        string Business2TelephoneNumber { get; set; }

        string BusinessTelephoneNumber { get; set; }

        string CallbackTelephoneNumber { get; set; }

        string CarTelephoneNumber { get; set; }

        string Categories { get; set; }

        string CompanyMainTelephoneNumber { get; set; }

        DateTime CreationTime { get; }

        string Email1Address { get; set; }

        string Email2Address { get; set; }

        string Email3Address { get; set; }

        string EntryID { get; }

        string FullName { get; set; }

        string Home2TelephoneNumber { get; set; }

        string HomeTelephoneNumber { get; set; }

        DateTime LastModificationTime { get; }

        object MAPIOBJECT { get; }

        string MessageClass { get; set; }

        string MobileTelephoneNumber { get; set; }

        string OtherTelephoneNumber { get; set; }

        string PagerNumber { get; set; }

        object Parent { get; }

        string PrimaryTelephoneNumber { get; set; }

        PropertyAccessor PropertyAccessor { get; }

        object RTFBody { get; set; }

        string RadioTelephoneNumber { get; set; }

        int Size { get; }

        string Subject { get; set; }

        string TTYTDDTelephoneNumber { get; set; }

        bool UnRead { get; set; }

        UserProperties UserProperties { get; }

        void Close(OlInspectorClose SaveMode);

        object Copy();

        void Delete();

        object Move(MAPIFolder DestFldr);

        void Save();

        void SaveAs(string Path, object Type = null);
    }

    public interface DistListItem
    {
        Attachments Attachments { get; }

        string Body { get; set; }

        string Categories { get; set; }

        DateTime CreationTime { get; }

        string EntryID { get; }

        DateTime LastModificationTime { get; }

        object MAPIOBJECT { get; }

        string MessageClass { get; set; }

        object Parent { get; }

        PropertyAccessor PropertyAccessor { get; }

        object RTFBody { get; set; }

        int Size { get; }

        string Subject { get; set; }

        bool UnRead { get; set; }

        UserProperties UserProperties { get; }

        void Close(OlInspectorClose SaveMode);

        object Copy();

        void Delete();

        object Move(MAPIFolder DestFldr);

        void Save();

        void SaveAs(string Path, object Type = null);
    }

    public interface NoteItem
    {
        string Body { get; set; }

        string Categories { get; set; }

        DateTime CreationTime { get; }

        string EntryID { get; }

        DateTime LastModificationTime { get; }

        string MessageClass { get; set; }

        object Parent { get; }

        PropertyAccessor PropertyAccessor { get; }

        int Size { get; }

        string Subject { get; set; }

        object Copy();

        void Delete();

        object Move(MAPIFolder DestFldr);

        void Save();
    }

    public interface TaskItem
    {
        string EntryID { get; }

        object Copy();

        object Move(MAPIFolder DestFldr);
    }

    public interface JournalItem
    {
        string EntryID { get; }

        object Copy();

        object Move(MAPIFolder DestFldr);
    }

    public interface DocumentItem
    {
        string EntryID { get; }

        object Copy();

        object Move(MAPIFolder DestFldr);
    }
}
