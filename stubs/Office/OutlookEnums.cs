// Stand-in for the Outlook object model enums (Microsoft.Office.Interop.Outlook): the values the add-in names, with Outlook's numbers.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6
    }

    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum OlBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3,
        olWorkingElsewhere = 4
    }

    public enum OlCategoryColor
    {
        olCategoryColorNone = -1,
        olCategoryColorRed = 1,
        olCategoryColorOrange = 2,
        olCategoryColorPeach = 3,
        olCategoryColorYellow = 4,
        olCategoryColorGreen = 5,
        olCategoryColorTeal = 6,
        olCategoryColorOlive = 7,
        olCategoryColorBlue = 8,
        olCategoryColorPurple = 9,
        olCategoryColorMaroon = 10,
        olCategoryColorSteel = 11,
        olCategoryColorDarkSteel = 12,
        olCategoryColorGray = 13,
        olCategoryColorDarkGray = 14,
        olCategoryColorBlack = 15,
        olCategoryColorDarkRed = 16,
        olCategoryColorDarkOrange = 17,
        olCategoryColorDarkPeach = 18,
        olCategoryColorDarkYellow = 19,
        olCategoryColorDarkGreen = 20,
        olCategoryColorDarkTeal = 21,
        olCategoryColorDarkOlive = 22,
        olCategoryColorDarkBlue = 23,
        olCategoryColorDarkPurple = 24,
        olCategoryColorDarkMaroon = 25
    }

    [System.Flags]
    public enum OlDaysOfWeek
    {
        olSunday = 1,
        olMonday = 2,
        olTuesday = 4,
        olWednesday = 8,
        olThursday = 16,
        olFriday = 32,
        olSaturday = 64
    }

    /// <summary>
    /// Only some of Outlook's default folders are listed here. Outlook's own enum also has members
    /// such as olFolderConflicts and olFolderSyncIssues, which this stub lacks.
    /// </summary>
    public enum OlDefaultFolders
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

    public enum OlFlagIcon
    {
        olNoFlagIcon = 0,
        olPurpleFlagIcon = 1,
        olOrangeFlagIcon = 2,
        olGreenFlagIcon = 3,
        olYellowFlagIcon = 4,
        olBlueFlagIcon = 5,
        olRedFlagIcon = 6
    }

    public enum OlFlagStatus
    {
        olNoFlag = 0,
        olFlagComplete = 1,
        olFlagMarked = 2
    }

    public enum OlGroupType
    {
        olCustomFoldersGroup = 0,
        olMyFoldersGroup = 1,
        olPeopleFoldersGroup = 2,
        olOtherFoldersGroup = 3,
        olFavoriteFoldersGroup = 4,
        olRoomsGroup = 5
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }

    public enum OlItemType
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

    public enum OlMeetingStatus
    {
        olNonMeeting = 0,
        olMeeting = 1,
        olMeetingReceived = 3,
        olMeetingCanceled = 5,
        olMeetingReceivedAndCanceled = 7
    }

    public enum OlNavigationModuleType
    {
        olModuleMail = 0,
        olModuleCalendar = 1,
        olModuleContacts = 2,
        olModuleTasks = 3,
        olModuleJournal = 4,
        olModuleNotes = 5,
        olModuleFolderList = 6,
        olModuleShortcuts = 7,
        olModuleSolutions = 8
    }

    public enum OlRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6
    }

    public enum OlResponseStatus
    {
        olResponseNone = 0,
        olResponseOrganized = 1,
        olResponseTentative = 2,
        olResponseAccepted = 3,
        olResponseDeclined = 4,
        olResponseNotResponded = 5
    }

    public enum OlSaveAsType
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
        olMSGUnicode = 9
    }

    public enum OlSensitivity
    {
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2,
        olConfidential = 3
    }

    public enum OlTrackingStatus
    {
        olTrackingNone = 0,
        olTrackingDelivered = 1,
        olTrackingNotDelivered = 2,
        olTrackingNotRead = 3,
        olTrackingRecallFailure = 4,
        olTrackingRecallSuccess = 5,
        olTrackingRead = 6,
        olTrackingReplied = 7
    }

    public enum OlUserPropertyType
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
}
