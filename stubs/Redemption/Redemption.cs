// Stand-in for Redemption's RDO object model (namespace Redemption): only the types and members the add-in calls, as interfaces, plus its enums and store events.
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Redemption
{
    public enum TxStoreKind
    {
        skUnknown = 0,
        skPstAnsi = 1,
        skPstUnicode = 2,
        skPrimaryExchangeMailbox = 3,
        skDelegateExchangeMailbox = 4,
        skPublicFolders = 5
    }

    public enum rdoAccountType
    {
        olExchange = 0,
        olImap = 1,
        olPop3 = 2,
        olHttp = 3,
        olOtherAccount = 5
    }

    public enum rdoConnectionEncryptionType
    {
        ectNone = 0,
        ectSSL = 1,
        ectTLS = 2,
        ectAuto = 3
    }

    public enum rdoSMTPLogonKind
    {
        smtpNoAuthentication = 0,
        smtpUseIncomingSettings = 1,
        smtpUseSMTPSettings = 2,
        smtpLogonToIncomingBeforeSending = 3
    }

    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16,
        olFolderJunk = 23
    }

    public enum rdoFolderKind
    {
        fkRoot = 0,
        fkGeneric = 1,
        fkSearch = 2
    }

    public enum rdoGender
    {
        olUnspecified = 0,
        olFemale = 1,
        olMale = 2
    }

    public enum rdoItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7
    }

    public enum rdoRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6
    }

    public enum rdoSaveAsType
    {
        olTXT = 0,
        olRTF = 1,
        olTemplate = 2,
        olMSG = 3,
        olDoc = 4,
        olHTML = 5,
        olVCard = 6,
        olVCal = 7,
        olICal = 8,
        olMSGUnicode = 9,
        olRFC822 = 1024
    }

    public enum rdoTaskDelegationState
    {
        olTaskNotDelegated = 0,
        olTaskDelegationUnknown = 1,
        olTaskDelegationAccepted = 2,
        olTaskDelegationDeclined = 3
    }

    public enum rdoTaskStatus
    {
        olTaskNotStarted = 0,
        olTaskInProgress = 1,
        olTaskComplete = 2,
        olTaskWaiting = 3,
        olTaskDeferred = 4
    }

    public enum rdoUserPropertyType
    {
        olOutlookInternal = 0,
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olDuration = 7,
        olKeywords = 11,
        olPercent = 12,
        olCurrency = 14,
        olFormula = 18,
        olCombination = 19,
        olInteger = 20
    }

    public delegate void IRDOStoreEvents_OnMessageCreatedExEventHandler(string EntryID, string ParentEntryID);

    public delegate void IRDOStoreEvents_OnMessageModifiedExEventHandler(string EntryID, string ParentEntryID);

    public delegate void IRDOStoreEvents_OnMessageMovedExEventHandler(string EntryID, string OldParentEntryID, string NewParentEntryID);

    public delegate void IRDOStoreEvents_OnMessageDeletedExEventHandler(string EntryID, string ParentEntryID);

    public delegate void IRDOStoreEvents_OnMessageCopiedEventHandler(string EntryID);

    public delegate void IRDOStoreEvents_OnFolderCreatedEventHandler(string EntryID);

    public delegate void IRDOStoreEvents_OnFolderModifiedEventHandler(string EntryID);

    public delegate void IRDOStoreEvents_OnFolderMovedEventHandler(string EntryID);

    public delegate void IRDOStoreEvents_OnFolderMovedExEventHandler(string EntryID, string OldParentEntryID, string NewParentEntryID);

    public delegate void IRDOStoreEvents_OnFolderMoved3EventHandler(string EntryID, string OldParentEntryID, string NewParentEntryID, string OldEntryID);

    public delegate void IRDOStoreEvents_OnFolderCopiedEventHandler(string EntryID);

    public delegate void IRDOStoreEvents_OnFolderDeletedEventHandler(string EntryID);

    public delegate void IRDOSessionEvents_OnOfflineStateChangeEventHandler();

    public interface RDOSession
    {
        object MAPIOBJECT { get; set; }

        bool LoggedOn { get; }

        RDOAccounts Accounts { get; }

        RDOAddressBook AddressBook { get; }

        bool Offline { get; set; }

        string ProfileName { get; }

        RDOStores Stores { get; }

        string Version { get; }

        event IRDOSessionEvents_OnOfflineStateChangeEventHandler OnOfflineStateChange;

        void Logoff();

        bool CompareEntryIDs(string EntryID1, string EntryID2);

        RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType);

        RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null);

        RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null);

        RDOFolder PickFolder(object ParentWindow = null, object Caption = null, object ShowNewFolderButton = null, object InitialFolder = null, object ItemType = null);
    }

    public interface RDOStores : IEnumerable
    {
        int Count { get; }

        RDOStore DefaultStore { get; }

        RDOStore this[object Index] { get; }
    }

    public interface RDOStore
    {
        bool Default { get; }

        string EntryID { get; }

        RDOFolder IPMRootFolder { get; }

        string Name { get; set; }

        TxStoreKind StoreKind { get; }

        event IRDOStoreEvents_OnMessageCreatedExEventHandler OnMessageCreatedEx;

        event IRDOStoreEvents_OnMessageModifiedExEventHandler OnMessageModifiedEx;

        event IRDOStoreEvents_OnMessageMovedExEventHandler OnMessageMovedEx;

        event IRDOStoreEvents_OnMessageDeletedExEventHandler OnMessageDeletedEx;

        event IRDOStoreEvents_OnMessageCopiedEventHandler OnMessageCopied;

        event IRDOStoreEvents_OnFolderCreatedEventHandler OnFolderCreated;

        event IRDOStoreEvents_OnFolderModifiedEventHandler OnFolderModified;

        event IRDOStoreEvents_OnFolderMovedEventHandler OnFolderMoved;

        event IRDOStoreEvents_OnFolderMovedExEventHandler OnFolderMovedEx;

        event IRDOStoreEvents_OnFolderMoved3EventHandler OnFolderMoved3;

        event IRDOStoreEvents_OnFolderCopiedEventHandler OnFolderCopied;

        event IRDOStoreEvents_OnFolderDeletedEventHandler OnFolderDeleted;
    }

    public interface RDOPstStore : RDOStore
    {
        string PstPath { get; }
    }

    public interface RDOFolder
    {
        string AddressBookName { get; set; }

        int DefaultItemType { get; }

        string EntryID { get; }

        rdoFolderKind FolderKind { get; }

        RDOFolders Folders { get; }

        RDOItems Items { get; }

        string Name { get; set; }

        RDOFolder Parent { get; }

        bool ShowAsOutlookAB { get; set; }

        string StoreID { get; }

        int UnReadItemCount { get; }

        void Delete();

        RDOFolder MoveTo(RDOFolder DestinationFolder);

        void Save();

        void set_Fields(object PropTag, object value);
    }

    public interface RDOFolders : IEnumerable
    {
        int Count { get; }

        RDOFolder this[object Index] { get; }

        RDOFolder Add(string Name, object Type = null);
    }

    public interface RDOItems : IEnumerable
    {
        int Count { get; }

        MAPITable MAPITable { get; }

        RDOMail this[object Index] { get; }

        RDOMail Add(object Type = null);
    }

    public interface MAPITable
    {
        object ExecSQL(string Sql);
    }

    /// <summary>
    /// RDOMail.Fields used with indexer syntax (item.Fields[tag]).
    /// </summary>
    public interface RDOFieldsIndexer
    {
        object this[object PropTag] { get; set; }
    }

    public interface RDOMail
    {
        RDOAttachments Attachments { get; }

        string Body { get; set; }

        string Categories { get; set; }

        DateTime CreationTime { get; }

        bool DeleteAfterSubmit { get; set; }

        string EntryID { get; }

        RDOFieldsIndexer Fields { get; }

        int FlagIcon { get; set; }

        int FlagStatus { get; set; }

        string HTMLBody { get; set; }

        DateTime LastModificationTime { get; }

        string MessageClass { get; set; }

        object Parent { get; }

        bool ReadReceiptRequested { get; set; }

        DateTime ReceivedTime { get; set; }

        RDORecipients Recipients { get; }

        string SenderEmailAddress { get; set; }

        int Sensitivity { get; set; }

        DateTime SentOn { get; set; }

        int Size { get; }

        string Subject { get; set; }

        string To { get; }

        bool UnRead { get; set; }

        RDOUserProperties UserProperties { get; }

        object CopyTo(object DestinationFolderOrItem);

        void Delete(object DeleteFlags = null);

        Array GetProps(object PropTags);

        void Import(string Path, object Format = null);

        void MarkRead(object SuppressReceipt = null);

        RDOMail Move(RDOFolder DestFolder);

        void Save();

        void SaveAs(string Path, object Type = null);

        void Send();

        object get_Fields(object PropTag);

        void set_Fields(object PropTag, object value);
    }

    public interface RDOTimezone
    {
        string ID { get; }

        string Name { get; }
    }

    public interface RDOAppointmentItem : RDOMail
    {
        bool AllDayEvent { get; set; }

        int BusyStatus { get; set; }

        DateTime End { get; set; }

        DateTime EndInEndTimeZone { get; }

        RDOTimezone EndTimeZone { get; set; }

        DateTime EndUTC { get; set; }

        DateTime FlagDueBy { get; set; }

        string GlobalAppointmentID { get; }

        bool IsRecurring { get; }

        string Location { get; set; }

        int MeetingStatus { get; set; }

        string Organizer { get; }

        int ReminderMinutesBeforeStart { get; set; }

        bool ReminderSet { get; set; }

        DateTime Start { get; set; }

        DateTime StartInStartTimeZone { get; }

        RDOTimezone StartTimeZone { get; set; }

        DateTime StartUTC { get; set; }

        RDORecurrencePattern GetRecurrencePattern();
    }

    public interface RDOContactItem : RDOMail
    {
        DateTime Anniversary { get; set; }

        DateTime Birthday { get; set; }

        rdoGender Gender { get; set; }

        bool HasPicture { get; }

        string AssistantName { get; set; }

        string AssistantTelephoneNumber { get; set; }

        string Business2TelephoneNumber { get; set; }

        string BusinessAddressCity { get; set; }

        string BusinessAddressCountry { get; set; }

        string BusinessAddressPostOfficeBox { get; set; }

        string BusinessAddressPostalCode { get; set; }

        string BusinessAddressState { get; set; }

        string BusinessAddressStreet { get; set; }

        string BusinessFaxNumber { get; set; }

        string BusinessHomePage { get; set; }

        string BusinessTelephoneNumber { get; set; }

        string CallbackTelephoneNumber { get; set; }

        string CarTelephoneNumber { get; set; }

        string CompanyMainTelephoneNumber { get; set; }

        string CompanyName { get; set; }

        string Department { get; set; }

        string Email1Address { get; set; }

        string Email1DisplayName { get; set; }

        string Email2Address { get; set; }

        string Email2DisplayName { get; set; }

        string Email3Address { get; set; }

        string Email3DisplayName { get; set; }

        string FileAs { get; set; }

        string FirstName { get; set; }

        string FullName { get; set; }

        string Home2TelephoneNumber { get; set; }

        string HomeAddressCity { get; set; }

        string HomeAddressCountry { get; set; }

        string HomeAddressPostOfficeBox { get; set; }

        string HomeAddressPostalCode { get; set; }

        string HomeAddressState { get; set; }

        string HomeAddressStreet { get; set; }

        string HomeFaxNumber { get; set; }

        string HomeTelephoneNumber { get; set; }

        string IMAddress { get; set; }

        string ISDNNumber { get; set; }

        string InternetFreeBusyAddress { get; set; }

        string JobTitle { get; set; }

        string LastName { get; set; }

        string ManagerName { get; set; }

        string MiddleName { get; set; }

        string MobileTelephoneNumber { get; set; }

        string NickName { get; set; }

        string OfficeLocation { get; set; }

        string OtherAddressCity { get; set; }

        string OtherAddressCountry { get; set; }

        string OtherAddressPostOfficeBox { get; set; }

        string OtherAddressPostalCode { get; set; }

        string OtherAddressState { get; set; }

        string OtherAddressStreet { get; set; }

        string OtherFaxNumber { get; set; }

        string PagerNumber { get; set; }

        string PrimaryTelephoneNumber { get; set; }

        string Profession { get; set; }

        string RadioTelephoneNumber { get; set; }

        string Spouse { get; set; }

        string Suffix { get; set; }

        string TelexNumber { get; set; }

        string Title { get; set; }

        void AddPicture(string Path);

        void RemovePicture();
    }

    public interface RDODistListItem : RDOMail
    {
        string DLName { get; set; }

        int MemberCount { get; }

        RDOAddressEntries Members { get; }

        void AddMemberEx(string Name, string Address, string AddressType = null);

        void RemoveMember(int Index);
    }

    public interface RDODocumentItem : RDOMail
    {
        void SetDocument(object Document);
    }

    public interface RDOJournalItem : RDOMail
    {
        string Companies { get; set; }

        DateTime End { get; set; }

        DateTime Start { get; set; }

        string Type { get; set; }
    }

    public interface RDONoteItem : RDOMail
    {
    }

    public interface RDOTaskItem : RDOMail
    {
        bool Complete { get; set; }

        DateTime DateCompleted { get; set; }

        rdoTaskDelegationState DelegationState { get; set; }

        DateTime DueDate { get; set; }

        int Importance { get; set; }

        bool IsRecurring { get; }

        int PercentComplete { get; set; }

        bool ReminderSet { get; set; }

        DateTime ReminderTime { get; set; }

        DateTime StartDate { get; set; }

        rdoTaskStatus Status { get; set; }

        string StatusOnCompletionRecipients { get; set; }

        string StatusUpdateRecipients { get; set; }

        void ClearRecurrencePattern();

        RDORecurrencePattern GetRecurrencePattern();
    }

    public interface RDOTaskRequestItem : RDOMail
    {
        RDOTaskItem GetAssociatedTask(bool AddToTaskList);
    }

    public interface RDORecurrencePattern
    {
        int DayOfMonth { get; set; }

        int DayOfWeekMask { get; set; }

        RDOExceptions Exceptions { get; }

        int Instance { get; set; }

        int Interval { get; set; }

        int MonthOfYear { get; set; }

        bool NoEndDate { get; set; }

        int Occurrences { get; set; }

        DateTime PatternEndDate { get; set; }

        DateTime PatternStartDate { get; set; }

        rdoRecurrenceType RecurrenceType { get; set; }
    }

    public interface RDOExceptions : IEnumerable
    {
        int Count { get; }

        RDOException this[object Index] { get; }
    }

    public interface RDOException
    {
        bool Deleted { get; }

        RDOMail Item { get; }

        DateTime OriginalDate { get; }
    }

    public interface RDOAttachments : IEnumerable
    {
        int Count { get; }

        [IndexerName("_Item")]
        RDOAttachment this[object Index] { get; }

        RDOAttachment Item(object Index);

        RDOAttachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);

        void Clear();
    }

    public interface RDOAttachment
    {
        string FileName { get; }

        int FileSize { get; }

        void SaveAsFile(string Path);
    }

    public interface RDORecipients : IEnumerable
    {
        int Count { get; }

        RDORecipient this[object Index] { get; }

        RDORecipient Add(object Recipient);
    }

    public interface RDORecipient
    {
        string Address { get; }

        RDOAddressEntry AddressEntry { get; }

        int MeetingResponseStatus { get; }

        string Name { get; }

        int Type { get; set; }

        object get_Fields(object PropTag);
    }

    public interface RDOUserProperties : IEnumerable
    {

        RDOUserProperty Add(string Name, rdoUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);

        RDOUserProperty Find(string Name, object Custom = null);
    }

    public interface RDOUserProperty
    {

        bool Printable { get; set; }

        object Value { get; set; }
    }

    public interface RDOAddressBook
    {
        object ShowAddressBook(object AddressLists = null, object Title = null, object OneAddress = null, object ForceResolution = null, object RecipLists = null, object ToLabel = null, object CcLabel = null, object BccLabel = null, object ParentWindow = null);
    }

    public interface RDOAddressEntries : IEnumerable
    {
        int Count { get; }

        [IndexerName("_Item")]
        RDOAddressEntry this[object Index] { get; }

        RDOAddressEntry Item(object Index);
    }

    public interface RDOAddressEntry
    {
        string Address { get; }

        string FirstName { get; }

        string LastName { get; }

        RDOAddressEntries Members { get; }

        string Name { get; }

        string Type { get; }
    }
}
