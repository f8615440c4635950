/*
 * Runs the connector's update cycle as one process-wide instance. A timer starts stopped and is
 * armed by Resume; it calls Check at once and then every day, and CheckForUpdates queues the same
 * check on the thread pool. Check asks the server through a synchronous ImapClient for a version
 * and URL, keeps the newest offer in m_currentPackage (persisted through UpdateStorage) and drives
 * the IUpdateController to show an icon and a dialog. The user's answers come back through
 * DownloadUpdate, InstallUpdate, DismissCurrentUpdate and RemindMeLater, and a Downloader reports
 * to OnUpdateDownloadCompleted, which marks the package downloaded or failed. Until Initialize has
 * run there is no controller, storage or timer, so Check returns without doing anything; m_locker
 * guards the shared fields and m_checkLocker keeps checks from overlapping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;
using ZaltaVex.OutlookConnectorTools.Version;

namespace Zaltavex.OutlookConnectorCommunication.Updates
{
    /// <summary>
    /// Update workflow: asks the server for the newest connector version (x-zaltavex-server: UPDATE and UPDATEURL),
    /// tells the user through the <see cref="IUpdateController"/>, downloads the package and starts its installation.
    /// </summary>
    public class UpdateManager
    {
        #region Instance

        /// <summary>
        /// Holds the single instance; its field is initialized only when Nested is first touched,
        /// which is the first read of Instance, so the manager is built lazily and the runtime's
        /// type initialization makes that thread-safe.
        /// </summary>
        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly UpdateManager instance = new UpdateManager();
        }

        public static UpdateManager Instance
        {
            get { return Nested.instance; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Guards controller, storage, package, downloader, timer and icon flag; Check does not
        /// hold it while it queries the server.
        /// </summary>
        private readonly object m_locker = new object();
        /// <summary>
        /// Taken with TryEnter in Check, so only one check runs at a time; a check that finds it
        /// held is dropped, not queued.
        /// </summary>
        private readonly object m_checkLocker = new object();

        private IUpdateController m_controller;
        private UpdateStorage m_storage;
        /// <summary>
        /// The newest offer known: loaded from storage by Initialize, replaced by Check when the
        /// server's version or URL changes, and updated in place by the download and user-action
        /// methods.
        /// </summary>
        private UpdatePackage m_currentPackage;
        private Downloader m_downloader;
        /// <summary>
        /// Created stopped by Initialize; Resume arms it to fire now and then daily, and Suspend
        /// disarms it without disposing it.
        /// </summary>
        private Timer m_timer;
        /// <summary>
        /// Whether the controller was already asked to create the update icon; InstallUpdate and
        /// DismissCurrentUpdate clear it so a later check creates the icon again.
        /// </summary>
        private bool m_updateIconCreated;

        #endregion

        private UpdateManager()
        {
        }

        #region Properties

        /// <summary>
        /// The newest update package found.
        /// </summary>
        public UpdatePackage CurrentPackage
        {
            get
            {
                lock (m_locker)
                {
                    return m_currentPackage;
                }
            }
        }

        /// <summary>
        /// Version of the running connector.
        /// </summary>
        public string CurrentVersion
        {
            get { return ServerVersion.VersionStr; }
        }

        public bool DownloadInProgress
        {
            get
            {
                lock (m_locker)
                {
                    // True from DownloadUpdate until OnUpdateDownloadCompleted or a user action
                    // changes the package state.
                    return m_currentPackage != null && m_currentPackage.State == UpdatePackage.UpdateState.Downloading;
                }
            }
        }

        public bool IsCurrentPackageDownloaded
        {
            get
            {
                lock (m_locker)
                {
                    // Requires the Downloaded state, a recorded path and that the file still
                    // exists on disk, so a package file deleted after download counts as not
                    // downloaded and Check offers it as available again.
                    return m_currentPackage != null && m_currentPackage.State == UpdatePackage.UpdateState.Downloaded
                        && !string.IsNullOrEmpty(m_currentPackage.FilePath) && File.Exists(m_currentPackage.FilePath);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Starts checking for updates (at once, then daily) when the settings allow it.
        /// </summary>
        public void Initialize(IUpdateController controller, UpdateStorage storage)
        {
            lock (m_locker)
            {
                m_controller = controller;
                m_storage = storage;
                // Starts from the persisted offer, which may come back Dismissed or RemindMeLater
                // so postponement survives a restart; null when nothing was stored.
                m_currentPackage = storage.Load();

                // A repeated Initialize keeps the existing timer and only replaces controller,
                // storage and package.
                if (m_timer == null)
                {
                    m_timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
                }
            }

            // Arms the timer only when the CheckForUpdates setting is on; with it off no automatic
            // check runs until a later Resume.
            Resume();
        }

        /// <summary>
        /// Stops the periodic check (the connector went offline).
        /// </summary>
        public void Suspend()
        {
            lock (m_locker)
            {
                if (m_timer != null)
                {
                    // Infinite due time and period stop further callbacks; a callback already
                    // running is not interrupted.
                    m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Restarts the periodic check (the connector is online again).
        /// </summary>
        public void Resume()
        {
            lock (m_locker)
            {
                if (m_timer != null && ConnectorSettings.Instance.CheckForUpdates)
                {
                    // Due time zero fires OnTimer right away on a thread-pool thread and the
                    // one-day period repeats it; calling Resume again restarts this schedule,
                    // including an immediate check.
                    m_timer.Change(TimeSpan.Zero, TimeSpan.FromDays(1));
                }
            }
        }

        /// <summary>
        /// Checks for updates in the background; a manual check also reports that the connector is current
        /// and shows an update even when its notification was dismissed or postponed.
        /// </summary>
        public void CheckForUpdates(bool manual)
        {
            // Returns at once; the check runs on a thread-pool thread and is dropped by Check if
            // another check is running.
            ThreadPool.QueueUserWorkItem(state => Check(manual));
        }

        public void DownloadUpdate()
        {
            lock (m_locker)
            {
                // Nothing to download, or a download already under way: a second call while
                // Downloading starts no second Downloader.
                if (m_currentPackage == null || m_currentPackage.State == UpdatePackage.UpdateState.Downloading)
                {
                    return;
                }

                Logger.Instance.WriteLog(LogLevel.Info, string.Format("[UPDATES] Downloading {0} from {1}", m_currentPackage.Version, m_currentPackage.Url));

                // Set before Start so a Check or DownloadUpdate arriving meanwhile sees
                // Downloading and backs off.
                m_currentPackage.State = UpdatePackage.UpdateState.Downloading;
                m_downloader = new Downloader();
                m_downloader.DownloadUrl = m_currentPackage.Url;
                // Subscribed before Start so completion is not missed; OnUpdateDownloadCompleted
                // unsubscribes it and clears m_downloader.
                m_downloader.UpdateDownloadCompleted += OnUpdateDownloadCompleted;
                m_downloader.Start();
            }
        }

        public void InstallUpdate()
        {
            UpdatePackage package;
            IUpdateController controller;
            // Package and controller are copied under the lock and used outside it; clearing the
            // icon flag lets the next check create the icon again.
            lock (m_locker)
            {
                package = m_currentPackage;
                controller = m_controller;
                m_updateIconCreated = false;
            }

            // The file must still exist on disk; otherwise the user is told the update is invalid.
            if (package == null || string.IsNullOrEmpty(package.FilePath) || !File.Exists(package.FilePath))
            {
                Logger.Instance.WriteLog(LogLevel.Error, "[UPDATES] No downloaded update package to install");
                controller.InvalidUpdate();
                return;
            }

            try
            {
                Logger.Instance.WriteLog(LogLevel.Info, string.Format("[UPDATES] Installing {0} from {1}", package.Version, package.FilePath));
                package.State = UpdatePackage.UpdateState.Installing;
                // Runs the downloaded package file and then asks the controller to quit Outlook;
                // if Process.Start throws, the package is marked Failed and InvalidUpdate is shown
                // instead.
                Process.Start(package.FilePath);
                controller.QuitOutlook();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("[UPDATES] Unable to start the update installation", ex);
                package.State = UpdatePackage.UpdateState.Failed;
                controller.InvalidUpdate();
            }
        }

        /// <summary>
        /// Marks the current offer Dismissed and persists it; UpdateStorage records the version and
        /// the time, and automatic checks skip the offer while IsPostponed holds it back.
        /// </summary>
        public void DismissCurrentUpdate()
        {
            UpdatePackage package;
            lock (m_locker)
            {
                package = m_currentPackage;
                m_updateIconCreated = false;
                if (package == null)
                {
                    return;
                }

                package.State = UpdatePackage.UpdateState.Dismissed;
            }

            // Saved after the lock is released; storage errors are logged inside Save.
            m_storage.Save(package);
        }

        /// <summary>
        /// Postpones the current offer to one day from now and persists that time; only automatic
        /// checks honour it, a manual check still shows the update.
        /// </summary>
        public void RemindMeLater()
        {
            UpdatePackage package;
            lock (m_locker)
            {
                package = m_currentPackage;
                if (package == null)
                {
                    return;
                }

                package.RemindMeLater(DateTime.Now.AddDays(1));
                package.State = UpdatePackage.UpdateState.RemindMeLater;
            }

            m_storage.Save(package);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Timer callbacks run on thread-pool threads and always count as automatic checks.
        /// </summary>
        private void OnTimer(object state)
        {
            Check(false);
        }

        private void Check(bool manual)
        {
            // Non-blocking: if another check holds m_checkLocker this one returns at once, and the
            // finally block below releases it only on the path that entered.
            if (!Monitor.TryEnter(m_checkLocker))
            {
                return;
            }

            try
            {
                IUpdateController controller;
                lock (m_locker)
                {
                    controller = m_controller;
                }

                // No controller yet, or an automatic check with the setting off: nothing is done.
                // A manual check ignores the setting.
                if (controller == null || (!manual && !ConnectorSettings.Instance.CheckForUpdates))
                {
                    return;
                }

                string version = null;
                string url = null;
                // GoOffline is called and the client disposed before the result is evaluated, also
                // on the early return.
                using (ImapClient client = new ImapClient(ImapClient.ClientMode.Synchronous))
                {
                    // Item1 is the offered version and Item2 the download URL; null means no
                    // answer came from the server.
                    var update = client.GetUpdateVersion();
                    client.GoOffline();

                    if (update != null)
                    {
                        version = update.Item1;
                        url = update.Item2;
                    }
                    else
                    {
                        Logger.Instance.WriteLog(LogLevel.Warning, "[UPDATES] Unable to get the update version from the server");
                        return;
                    }
                }

                Logger.Instance.WriteLog(LogLevel.Info, string.Format("[UPDATES] Server offers '{0}' at '{1}', running {2}", version, url, CurrentVersion));

                // No offer, or one not newer than the running version (Compare not positive): a
                // manual check reports that the connector is current, an automatic one stays
                // silent.
                if (string.IsNullOrEmpty(version) || string.IsNullOrEmpty(url) || ServerVersion.Compare(version, CurrentVersion) <= 0)
                {
                    if (manual)
                    {
                        controller.ShowUpdateIsCurrent();
                    }
                    return;
                }

                UpdatePackage package;
                bool createIcon;
                lock (m_locker)
                {
                    // A different version or URL replaces the known offer, so the old package's
                    // dismissed, reminder or downloaded state is not carried over; the same offer
                    // keeps its object and state.
                    if (m_currentPackage == null || m_currentPackage.Version != version || m_currentPackage.Url != url)
                    {
                        m_currentPackage = new UpdatePackage(version, url);
                        m_storage.Save(m_currentPackage);
                    }

                    package = m_currentPackage;

                    // A running download gets no new notification; a dismissed or remind-me-later
                    // offer whose time has not come is skipped by automatic checks only.
                    if (package.State == UpdatePackage.UpdateState.Downloading || (!manual && m_storage.IsPostponed(package)))
                    {
                        return;
                    }

                    // Only the first check after the flag was cleared asks for the icon; later
                    // checks just show a dialog.
                    createIcon = !m_updateIconCreated;
                    m_updateIconCreated = true;
                }

                if (createIcon)
                {
                    controller.CreateUpdateIcon();
                }

                // A package already on disk gets the ready-to-install dialog, otherwise the
                // availability dialog with the running version.
                if (IsCurrentPackageDownloaded)
                {
                    controller.ShowUpdateReadyDialog(package);
                }
                else
                {
                    controller.ShowUpdateIsAvailable(package, CurrentVersion);
                }
            }
            catch (Exception ex)
            {
                // Any failure of server, storage or controller is logged and not rethrown, since
                // Check runs on timer and thread-pool threads.
                Logger.Instance.WriteException("[UPDATES] Unable to check for updates", ex);
            }
            finally
            {
                Monitor.Exit(m_checkLocker);
            }
        }

        /// <summary>
        /// Takes and clears m_downloader under the lock, so a later DownloadUpdate creates a fresh
        /// one.
        /// </summary>
        private void OnUpdateDownloadCompleted(object sender, Downloader.DownloadEventArgs e)
        {
            UpdatePackage package;
            IUpdateController controller;
            Downloader downloader;
            lock (m_locker)
            {
                package = m_currentPackage;
                controller = m_controller;
                downloader = m_downloader;
                m_downloader = null;
            }

            if (downloader != null)
            {
                // Detached and stopped before the result is examined.
                downloader.UpdateDownloadCompleted -= OnUpdateDownloadCompleted;
                downloader.Stop();
            }

            // No current package: the downloaded file is ignored.
            if (package == null)
            {
                return;
            }

            FileInfo file = new FileInfo(e.DownloadedUpdate);
            // A missing or empty file counts as a failed download; on success the path and
            // Downloaded state make IsCurrentPackageDownloaded true, so later checks go straight
            // to the ready dialog.
            if (file.Exists && file.Length > 0)
            {
                Logger.Instance.WriteLog(LogLevel.Info, string.Format("[UPDATES] Update {0} downloaded to {1}", package.Version, file.FullName));
                package.FilePath = file.FullName;
                package.State = UpdatePackage.UpdateState.Downloaded;
                controller.ShowUpdateReadyDialog(package);
            }
            else
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("[UPDATES] Download of update {0} failed", package.Version));
                package.State = UpdatePackage.UpdateState.Failed;
                controller.InvalidUpdate();
            }
        }

        #endregion
    }
}
