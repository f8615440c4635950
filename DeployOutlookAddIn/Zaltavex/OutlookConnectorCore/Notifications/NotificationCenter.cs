/*
 * Singleton relay between the syncer core and database on one side and a notification display and
 * loader GUI on the other. Initialize must run first, because InitializeDatabaseAccess subscribes
 * to the display's clear event and every other method calls the display. InitializeDatabaseAccess
 * stores the database and syncer core, then starts a background thread that pushes the stored
 * ignore-list content to the display. A clear click on the display queues a priority
 * ClearIgnoreList request on the syncer core, and error notifications are also sent to the GUI.
 */
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Interfaces.Notifications;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using System.Threading;

namespace Zaltavex.OutlookConnectorCore.Notifications
{
    /// <summary>
    /// Handles the New synchro log listing
    /// </summary>
    public class NotificationCenter : INotificationCenter
    {
        #region Private properties

        private readonly object m_locker = new object();

        private INotificationCenterDisplay m_display;

        private Database m_database;

        private SyncerCore m_syncerCore;

        private ILoader m_gui;

        /// <summary>
        /// Runs DoIgnoreListCheck once, so the display's AddIgnoreListContent is called from this
        /// thread rather than the caller's.
        /// </summary>
        private Thread m_ignoreListWorker;

        #endregion Private properties

        #region Construction
        /// <summary>
        /// Private so the only instance is the one exposed through Instance.
        /// </summary>
        private NotificationCenter()
        {
        }

        /// <summary>
        /// The instance is created on the first read of this property, when Nested is first
        /// touched; the runtime's static initialization makes this thread-safe.
        /// </summary>
        public static NotificationCenter Instance
        {
            get { return Nested.instance; }
        }

        public void Initialize(INotificationCenterDisplay display, ILoader gui)
        {
            m_display = display;
            m_gui = gui;
        }

        void OnClearIgnoreListClicked(object sender, ClearIgnoreListEventArgs args)
        {
            // Uses the priority queue so the clear request is taken ahead of ordinary requests.
            m_syncerCore.EnqueuePriorityRequest(new ClearIgnoreList(args.IgnoreListContent.FolderObject));
        }
        /// <summary>
        /// Initializes the access to database for accessing resync information
        /// </summary>
        /// <param name="database"></param>
        public void InitializeDatabaseAccess(SyncerCore syncerCore, Database database)
        {
            m_database = database;
            m_syncerCore = syncerCore;

            m_display.ClearIgnoreListClicked += new ClearIgnoreListClickedDelegate(OnClearIgnoreListClicked);

            m_ignoreListWorker = new Thread(DoIgnoreListCheck);
            m_ignoreListWorker.Start();
        }

        private void DoIgnoreListCheck()
        {
            if (m_database != null)
            {
                // Each entry's value pairs the folder object with its ignored-item count.
                var ignoredfolders = m_database.GetIgnoreListContent();
                foreach (var ignoredfolder in ignoredfolders)
                {
                    var folderObject = ignoredfolder.Value.Item1;
                    var count = ignoredfolder.Value.Item2;
                    var ignoreListContent = new FolderIgnoreListContent( folderObject.DisplayName, count, folderObject);
                    m_display.AddIgnoreListContent(ignoreListContent);
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Reports the current ignore list content of the given folder to the display
        /// </summary>
        public void ItemIgnored(Folder folder)
        {
            // Nothing is reported until InitializeDatabaseAccess has supplied the database.
            if (m_database != null)
            {
                var outlookFolderId = folder.OutlookId;
                var content = m_database.GetIgnoreListContent(outlookFolderId);
                // Null means the database holds no ignore-list content for this folder, so the
                // display is not notified.
                if (content != null)
                {
                    m_display.ItemIgnored(new FolderIgnoreListContent(content.Item1.DisplayName, content.Item2, content.Item1));
                }
            }
        }


        /// <summary>
        /// Passing a notification message from the SyncerCore class (from the notificator which does logging to database)
        /// </summary>
        /// <param name="notification"></param>
        public void AddNotificationLog(NotificationLog notification)
        {
            // Errors go to the GUI as well as to the log display; other types go only to the
            // display.
            if (notification.NotificationType == NotificationLog.NotificationTypes.Error)
            {
                m_gui.NotificationError(notification.Text);
            }
            m_display.AddNotificationLog(notification);
        }

        /// <summary>
        /// Remove ignore list item clears because of incorrectly synchronized items
        /// </summary>
        /// <param name="folderEntryId"></param>
        public void IgnoreListDeleted(string folderEntryId)
        {
            m_display.IgnoreListDeleted(folderEntryId);
        }

        #endregion Public Methods

        #region Nested classes to support lazyness

        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }
            internal static readonly NotificationCenter instance = new NotificationCenter();
        }

        #endregion Nested classes to support lazyness        

    }
}
