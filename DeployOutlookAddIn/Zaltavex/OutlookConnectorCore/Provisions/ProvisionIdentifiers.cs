namespace Zaltavex.OutlookConnectorCore.Provisions
{
    /// <summary>
    /// Identify provision variables
    /// </summary>
    public struct ProvisionIdentifiers
    {
        /// <summary>
        /// Line security (TLS or SSL)
        /// </summary>
        public const string LineSecurity = "LINESECURITY";

        /// <summary>
        /// Login port
        /// </summary>
        public const string LoginPort = "LOGINPORT";

        /// <summary>
        /// Do not show login errors
        /// </summary>
        public const string DoNotShowLoginErrors = "DONOTSHOWLOGINERRORS";

        /// <summary>
        /// Do not show connection errors
        /// </summary>
        public const string DoNotShowConnectionErrors = "DONOTSHOWCONNECTIONERRORS";

        /// <summary>
        /// Threshold after download dialog should prompt
        /// </summary>
        public const string DownloadThreshold = "COMBINEDDOWNLOADTHRESHOLD";

        /// <summary>
        /// FullSync threshold after which full sync sequence is started
        /// </summary>
        public const string FullSyncThreshold = "FULLSYNCTHRESHOLD";

        /// <summary>
        /// Authentication to server method
        /// </summary>
        public const string AuthenticationMethod = "AUTHETNICATIONMETHOD";

        /// <summary>
        /// Skip load "deleted items" trash folder on sync account
        /// </summary>
        public const string SkipTrashFolderStartupCheck = "SLIPTRASHFOLDERSTARTUPCHECK";

        /// <summary>
        /// Disable tnef on send and sync items
        /// </summary>
        public const string DisableTnef = "DISABLETNEF";

        /// <summary>
        /// Sync interval
        /// </summary>
        public const string FolderSyncInterval = "FOLDERSYNCINTERVAL";

        /// <summary>
        /// Sync explicit folders set by admin provision
        /// </summary>
        public const string SyncSelectedFolders = "SYNCSELECTEDFOLDERS";

        /// <summary>
        /// Sync exlicit folders on their standard folders type positon
        /// </summary>
        public const string SyncSelectedFoldersStandard = "SYNCSELECTEDFOLDERSSTANDARD";

        /// <summary>
        /// Sync immediately when connecting
        /// </summary>
        public const string SyncImmediately = "SYNCIMMEDIATELY";

        /// <summary>
        /// Synchronize all GAL contacts to address book named "Global Address Lists"
        /// </summary>
        public const string SynchronizeGals = "SYNCHRONIZEGALS";

        /// <summary>
        /// Synchronize drafts folder
        /// </summary>
        public const string SynchronizeDraftsFolder = "SYNCHRONIZEDRAFTSFOLDER";

        /// <summary>
        /// Set auto sync on all folders (help for installer)
        /// </summary>
        public const string SetAutoSyncAllFolders = "SETAUTOSYNCALLFOLDERS";

        /// <summary>
        /// Automatically revert changes in readonly mode
        /// </summary>
        public const string AutomaticallyRevertChangesInReadOnly = "AUTOREVERTCHANGES";

        /// <summary>
        /// Do not show progress of operations 
        /// </summary>
        public const string DoNotShowProgress = "DONOTSHOWPROGRESS";

        /// <summary>
        /// Set address book names dynamically
        /// </summary>
        public const string SetAddressBooksNames = "SETADDRESSBOOKSNAMES";


        /// <summary>
        /// Show desktop notification
        /// </summary>
        public const string ShowDesktopNotification = "SHOWDESKTOPNOTIFICATION";


        /// <summary>
        /// Hide desktop notification after
        /// </summary>
        public const string HideNotificationAfter = "HIDENOTIFICATIONAFTER";

        /// <summary>
        /// Play default notification sound
        /// </summary>
        public const string PlayDefaultSoundWhenNewMessageArrive = "PLAYDEFAULTSOUND";

        /// <summary>
        /// Check for updates
        /// </summary>
        public const string CheckForUpdates = "CHECKFORUPDATES";

        /// <summary>
        /// Log level
        /// </summary>
        public const string LogLevel = "LOGLEVEL";

        /// <summary>
        /// Delete old logs
        /// </summary>
        public const string DeleteLogs = "DELETELOGS";

        /// <summary>
        /// Delete old logs after
        /// </summary>
        public const string DeleteLogsAfter = "DELETELOGSAFTER"; 
    }
}
