namespace DeployOutlookAddIn.Enums
{
    /// <summary>
    /// Names and numbers match Outlook's OlDefaultFolders constants, so a cast to that type picks
    /// the same default folder. Changing a number would select a different folder. Values are
    /// sparse (3–6, 9–13, 16, 23, 25, 30), so looping over a numeric range would produce undefined
    /// members.
    /// </summary>
    public enum ServerDefaultFolders
    {
        /// <summary>
        /// The Deleted Items folder (value = 3).
        /// </summary>
        olFolderDeletedItems = 3,

        /// <summary>
        /// The Outbox folder (value = 4).
        /// </summary>
        olFolderOutbox = 4,

        /// <summary>
        /// The Sent Mail folder (value = 5).
        /// </summary>
        olFolderSentMail = 5,

        /// <summary>
        /// The Microsoft Outlook Inbox folder (value = 6).
        /// </summary>
        olFolderInbox = 6,

        /// <summary>
        /// The Microsoft Outlook Calendar folder (value = 9).
        /// </summary>
        olFolderCalendar = 9,

        /// <summary>
        /// The Microsoft Outlook Contacts folder (value = 10).
        /// </summary>
        olFolderContacts = 10,

        /// <summary>
        /// The Microsoft Outlook Journal folder (value = 11).
        /// </summary>
        olFolderJournal = 11,

        /// <summary>
        /// The Microsoft Outlook Notes folder (value = 12).
        /// </summary>
        olFolderNotes = 12,

        /// <summary>
        /// The Microsoft Outlook Tasks folder (value = 13).
        /// </summary>
        olFolderTasks = 13,

        /// <summary>
        /// The Drafts folder (value = 16).
        /// </summary>
        olFolderDrafts = 16,

        /// <summary>
        /// The Junk E-Mail folder (value = 23).
        /// </summary>
        olFolderJunk = 23,

        /// <summary>
        /// The Really Simple Syndication (RSS) Feeds folder (value = 25).
        /// </summary>
        olFolderRssSubscriptions = 25,

        /// <summary>
        /// The Suggested Contacts (value = 30).
        /// </summary>
        olFolderSuggestedContacts = 30,
    }
}
