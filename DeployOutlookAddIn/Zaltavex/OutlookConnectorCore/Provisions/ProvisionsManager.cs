/*
 * Fetches provisioned connector settings from the IMAP server on a daily timer, applies each new
 * or newer one to ConnectorSettings, and keeps the received set both in the database and in
 * memory. Initialize must run first. It wires in the syncer and the database, creates an idle
 * timer and loads the stored provisions; Start then triggers one check at once and another every
 * day, Stop pauses the checks and Destroy disposes the timer. A tick runs ProvisionsCheck, then
 * CallServer, which hands any received list to ManageProvisions; that method dispatches by
 * provision name to a setter that parses the string value and ignores values it cannot parse.
 * GetProvisionMode answers from the in-memory list that the last batch left behind.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Setup.Core;

namespace Zaltavex.OutlookConnectorCore.Provisions
{
    public class ProvisionsManager
    {
        #region Instance

        /// <summary>
        /// Holds the single instance. The CLR runs a type initializer only once, so the instance is
        /// created on the first read of Instance and just once, even if several threads read it at
        /// the same moment.
        /// </summary>
        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly ProvisionsManager instance = new ProvisionsManager();
        }

        #endregion

        #region SingletonVars

        /// <summary>
        /// Set by Initialize. Used to load, compare and rewrite stored provisions, and by
        /// SetAutoSyncAllFolders to update existing folders.
        /// </summary>
        private Database m_database;

        /// <summary>
        /// Null before Initialize and after Destroy, which is why Start, Stop and Destroy each
        /// check for null before touching it.
        /// </summary>
        private Timer m_timer;

        /// <summary>
        /// System.Threading.Timer callbacks run on pool threads and can overlap, so this lock makes
        /// sure only one server check and apply pass runs at a time.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Needed only by ResetOutlookTime, so interval provisions must not arrive before
        /// Initialize has set it.
        /// </summary>
        private SyncerCore m_syncerCore;

        #endregion

        /// <summary>
        /// Replaced as a whole by ManageProvisions after each processed batch rather than edited in
        /// place, so GetProvisionMode sees either the old list or the new one. It is null until
        /// Initialize loads it.
        /// </summary>
        private List<Provision> m_loadedProvisions;

        #region constructors

        /// <summary>
        /// Does no setup; every dependency comes through Initialize.
        /// </summary>
        private ProvisionsManager()
        {
        }

        #endregion

        #region Instance

        public static ProvisionsManager Instance
        {
            get { return Nested.instance; }
        }

        #endregion

        #region PublicMethods

        public void Initialize(SyncerCore syncerCore, Database database)
        {
            m_syncerCore = syncerCore;
            // Due time and period are both Infinite, so the timer exists but never fires until
            // Start changes it.
            m_timer = new Timer(ProvisionsCheck, null, Timeout.Infinite, Timeout.Infinite);
            m_database = database;

            // Load provisioned settings from database
            m_loadedProvisions = m_database.LoadProvisions();
        }

        public void Start()
        {
            if (m_timer != null)
            {
                // A zero due time fires the first check at once on a pool thread; after that it
                // repeats every 24 hours.
                m_timer.Change(TimeSpan.Zero, TimeSpan.FromDays(1));
            }
        }

        public void Stop()
        {
            if (m_timer != null)
            {
                // Stops future ticks only; a check already running finishes. Start can resume the
                // timer later.
                m_timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Destroy()
        {
            if (m_timer != null)
            {
                // After this the field is null, so Start and Stop do nothing until Initialize
                // creates a new timer.
                m_timer.Dispose();
                m_timer = null;
            }
        }

        /// <summary>
        /// Looks up a provision by exact, case-sensitive name and maps its Mode string. "0" gives
        /// Forced, "1" gives ForcedOnce, and any other mode, an unknown name, a null list or an
        /// exception gives NotProvisioned. For example, a provision named LOGLEVEL with Mode "1"
        /// makes GetProvisionMode("LOGLEVEL") return ForcedOnce.
        /// </summary>
        public ProvisionMode GetProvisionMode(string identifier)
        {
            ProvisionMode provisionMode = ProvisionMode.NotProvisioned;
            try
            {
                if (m_loadedProvisions != null)
                {
                    // Find returns the first match, so if two provisions share a name, the earlier
                    // one decides the mode.
                    Provision loadedProvision = m_loadedProvisions.Find(provision => provision.Name == identifier);
                    if (loadedProvision != null)
                    {
                        switch (loadedProvision.Mode)
                        {
                            case "0":
                                provisionMode = ProvisionMode.Forced;
                                break;
                            case "1":
                                provisionMode = ProvisionMode.ForcedOnce;
                                break;
                        }
                    }
                }
                else
                {
                    // Reached when Initialize has not run yet or the database returned no list;
                    // the caller then gets NotProvisioned.
                    Logger.Instance.WriteLog(LogLevel.LOG_DEBUG, string.Format("Unexpected situation: empty provisions"));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers always get a mode and never an
                // exception.
                Logger.Instance.WriteException(string.Format("Unexpected situation: unable to retrieve provision mode for {0}", identifier), ex);
            }

            return provisionMode;
        }

        #endregion PublicMethods

        #region PrivateMethods

        private void ProvisionsCheck(object state)
        {
            lock (m_locker)
            {
                // Running CallServer inside the lock serialises whole check passes, including the
                // time spent on the network.
                CallServer();
            }
        }

        private void CallServer()
        {
            try
            {
                // Opens a temporary client only for this pass; the using block disposes it even
                // when a call throws.
                using (var client = new ImapClient(ImapClient.ClientMode.TemporaryOpen))
                {
                    // When the server offers no provisions, nothing changes here: the in-memory
                    // and stored provisions keep their previous contents.
                    if (client.IsProvisionsAvailable())
                    {
                        List<Provision> provisions = client.GetProvisions();
                        if (provisions != null)
                        {
                            // A null list changes nothing. An empty list still reaches
                            // ManageProvisions, which then clears the stored provisions and the
                            // in-memory list.
                            ManageProvisions(provisions);
                        }
                    }

                    // Runs whether or not provisions were fetched, but an exception thrown earlier
                    // skips it and goes straight to the catch below.
                    client.GoOffline();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the next daily tick simply tries again.
                Logger.Instance.WriteException("Unable to get ACL contacts", ex);
            }
        }

        /// <summary>
        /// Manage provisions internaly and save them in registry if new
        /// State of each provision is stored in database so it can be determined if provisions change or not
        /// </summary>
        /// <param name="provisions"></param>
        private void ManageProvisions(List<Provision> provisions)
        {
            try
            {
                // Held for the whole Load, apply and Save sequence, so no other code using this
                // lock can change the settings in between.
                lock (ConnectorSettings.Instance.CriticalSection)
                {
                    // Get actual connector settings
                    ConnectorSettings.Instance.Load();

                    List<Provision> loadedProvisions = new List<Provision>();

                    foreach (Provision provision in provisions)
                    {
                        // Invalid provisions are neither applied nor added to loadedProvisions, so
                        // the database rewrite below drops them.
                        if (!provision.IsValid)
                        {
                            continue;
                        }

                        string provisionName = provision.Name;
                        string provisionValue = provision.Value;

                        // Reads the copy stored by the previous batch; this must happen before the
                        // ClearProvisions call further down wipes it.
                        Provision localProvision = m_database.GetProvisionedSetting(provisionName);

                        // A provision is applied only when it is unknown or its timestamp is
                        // strictly newer. With a stored "5", an incoming "7" is applied while "5"
                        // is skipped. A timestamp that is not an integer or overflows makes
                        // int.Parse throw; the catch below then logs it, and Save and the database
                        // rewrite are skipped for the whole batch.
                        if (localProvision == null || int.Parse(localProvision.Timestamp) < int.Parse(provision.Timestamp))
                        {
                            // Names must match exactly. An unknown name is only logged, and the
                            // provision is still stored below.
                            switch (provisionName)
                            {
                                case "COMBINEDDOWNLOADTHRESHOLD":
                                    SetCombinedDownloadThreshold(provisionValue);
                                    break;
                                case "FULLSYNCTHRESHOLD":
                                    SetFullSyncThreshold(provisionValue);
                                    break;
                                case "SETADDRESSBOOKSNAMES":
                                    SetAddressBooksNames(provisionValue);
                                    break;
                                case "SYNCIMMEDIATELY":
                                    SetSyncImmediately(provisionValue);
                                    break;
                                case "SYNCSELECTEDFOLDERS":
                                    SetSyncSelectedFolders(provisionValue);
                                    break;
                                case "SYNCSELECTEDFOLDERSSTANDARD":
                                    SetSyncSelectedFoldersStandard(provisionValue);
                                    break;
                                case "SYNCHRONIZEDRAFTSFOLDER":
                                    SetSynchronizeDraftsFolder(provisionValue);
                                    break;
                                case "SYNCHRONIZEGALS":
                                    SetSynchronizeGals(provisionValue);
                                    break;
                                case "FOLDERSYNCINTERVAL":
                                    SetFolderSyncInterval(provisionValue);
                                    break;
                                case "SETAUTOSYNCALLFOLDERS":
                                    SetAutoSyncAllFolders(provisionValue);
                                    break;
                                case "AUTHETNICATIONMETHOD":
                                    SetAuthenticationMethod(provisionValue);
                                    break;
                                case "LINESECURITY":
                                    SetLineSecurity(provisionValue);
                                    break;
                                case "LOGINPORT":
                                    SetLoginPort(provisionValue);
                                    break;
                                case "AUTOREVERTCHANGES":
                                    SetAutomaticallyRevertChangesInReadOnly(provisionValue);
                                    break;
                                case "DELETELOGS":
                                    SetDeleteLogsMultiProvision(provisionValue);
                                    break;
                                case "DISABLETNEF":
                                    SetDisableTnef(provisionValue);
                                    break;
                                case "DONOTSHOWCONNECTIONERRORS":
                                    SetDoNotShowConnectionErrors(provisionValue);
                                    break;
                                case "DONOTSHOWLOGINERRORS":
                                    SetDoNotShowLoginErrors(provisionValue);
                                    break;
                                case "CHECKFORUPDATES":
                                    SetCheckForUpdates(provisionValue);
                                    break;
                                case "LOGLEVEL":
                                    SetLogLevel(provisionValue);
                                    break;
                                case "PLAYDEFAULTSOUND":
                                    SetPlayDefaultSound(provisionValue);
                                    break;
                                case "SHOWDESKTOPNOTIFICATION":
                                    SetShowDesktopNotificationMultiProvision(provisionValue);
                                    break;
                                case "SLIPTRASHFOLDERSTARTUPCHECK":
                                    SetSkipTrashFolderStartupCheck(provisionValue);
                                    break;
                                case "DONOTSHOWPROGRESS":
                                    SetDoNotShowProgress(provisionValue);
                                    break;
                                default:
                                    Logger.Instance.WriteLog(string.Format("Unknown provision {0}", provisionName));
                                    break;
                            }
                        }

                        // Every valid provision is kept, applied or not, so the database always
                        // holds the server's latest timestamps for the next comparison.
                        loadedProvisions.Add(provision);
                    }

                    // Persists every setter's change at once; the setters only assign
                    // ConnectorSettings properties.
                    ConnectorSettings.Instance.Save();
                    m_loadedProvisions = loadedProvisions;

                    // The table is cleared and then refilled, so any provision missing from this
                    // batch disappears. If it comes back later, localProvision is null and it is
                    // applied again whatever its timestamp.
                    m_database.ClearProvisions();
                    m_database.AddProvisionedSettings(loadedProvisions);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Provisions", ex);
            }
        }

        /// <summary>
        /// Like the other boolean setters, this changes the setting only for the value "0" or "1";
        /// any other value keeps the current one.
        /// </summary>
        private void SetSynchronizeDraftsFolder(string value)
        {
            bool synchronizeDraftFolder;

            if (GetBoolValue(value, out synchronizeDraftFolder))
            {
                ConnectorSettings.Instance.SynchronizeDraftsFolder = synchronizeDraftFolder;
            }
        }

        private void SetSynchronizeGals(string value)
        {
            bool synchronizeGals;

            if (GetBoolValue(value, out synchronizeGals))
            {
                ConnectorSettings.Instance.SynchronizeGals = synchronizeGals;
            }
        }

        /// <summary>
        /// Sets the default for folders added later and also pushes the same value to the folders
        /// already stored in the database.
        /// </summary>
        private void SetAutoSyncAllFolders(string value)
        {
            bool setAutoSyncAllFolders;

            if (GetBoolValue(value, out setAutoSyncAllFolders))
            {
                ConnectorSettings.Instance.SetAddedFolderAutoSync = setAutoSyncAllFolders;
                // = set for existing
                m_database.UpdateFoldersAutoSync(setAutoSyncAllFolders);
            }
        }

        /// <summary>
        /// Only the exact strings PLAIN and CRAMMD5 are accepted; anything else, including lower
        /// case, leaves the current type unchanged.
        /// </summary>
        private void SetAuthenticationMethod(string value)
        {
            switch (value)
            {
                case "PLAIN":
                    ConnectorSettings.Instance.ImapAuthenticationType = ImapAuthentication.Plain;
                    break;
                case "CRAMMD5":
                    ConnectorSettings.Instance.ImapAuthenticationType = ImapAuthentication.CRAMMD5;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Accepts PLAIN, SSL or STARTTLS exactly; any other value keeps the current level.
        /// </summary>
        private void SetLineSecurity(string value)
        {
            switch (value)
            {
                case "PLAIN":
                    ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
                    break;
                case "SSL":
                    ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.SSL;
                    break;
                case "STARTTLS":
                    ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.STARTTLS;
                    break;
                default:
                    break;
            }
        }

        private void SetSmtpLineSecurity(string value)
        {
            switch (value)
            {
                case "PLAIN":
                    ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
                    break;
                case "SSL":
                    ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.SSL;
                    break;
                case "STARTTLS":
                    ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.STARTTLS;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Accepts ports from 1 to 65535, so "0" or "70000" is ignored.
        /// </summary>
        private void SetLoginPort(string value)
        {
            int port;

            if (GetIntValue(value, out port) && port > 0 && port < 65536)
            {
                ConnectorSettings.Instance.Port = port;
            }
        }

        /// <summary>
        /// Needs a positive interval. After storing it, the method also calls ResetOutlookTime so
        /// that the syncer switches over to its own timer.
        /// </summary>
        private void SetFolderSyncInterval(string value)
        {
            int folderSyncInterval;

            if (GetIntValue(value, out folderSyncInterval) && folderSyncInterval > 0)
            {
                ConnectorSettings.Instance.SynchronizeFolderStructureInterval = folderSyncInterval;
                ResetOutlookTime();
            }
        }

        /// <summary>
        /// Clears UseOutlookSyncTime and asks the syncer to switch its timer to the Sync type;
        /// m_syncerCore must already be set by Initialize.
        /// </summary>
        private void ResetOutlookTime()
        {
            ConnectorSettings.Instance.UseOutlookSyncTime = false;
            m_syncerCore.SwitchSyncTimer(SyncerCore.TimerType.Sync);
        }

        /// <summary>
        /// Same rule as the folder interval: a positive value is stored and then ResetOutlookTime
        /// is called.
        /// </summary>
        private void SetSyncSelectedFoldersStandard(string value)
        {
            int syncSelectedFolderInterval;

            if (GetIntValue(value, out syncSelectedFolderInterval) && syncSelectedFolderInterval > 0)
            {
                ConnectorSettings.Instance.SynchronizeStandardSyncInterval = syncSelectedFolderInterval;
                ResetOutlookTime();
            }
        }

        /// <summary>
        /// Stores a positive priority interval but does not call ResetOutlookTime, unlike the two
        /// interval setters above.
        /// </summary>
        private void SetSyncSelectedFolders(string value)
        {
            int syncSelectedFolderInterval;

            if (GetIntValue(value, out syncSelectedFolderInterval) && syncSelectedFolderInterval > 0)
            {
                ConnectorSettings.Instance.SynchronizePrioritySyncInterval = syncSelectedFolderInterval;
            }
        }

        private void SetSyncImmediately(string value)
        {
            bool syncImmediately;

            if (GetBoolValue(value, out syncImmediately))
            {
                ConnectorSettings.Instance.SynchronizeImmediately = syncImmediately;
            }
        }

        /// <summary>
        /// Zero or a negative number is ignored.
        /// </summary>
        private void SetFullSyncThreshold(string value)
        {
            int fullSyncThreshold;

            if (GetIntValue(value, out fullSyncThreshold) && fullSyncThreshold > 0)
            {
                ConnectorSettings.Instance.FullSyncThreshold = fullSyncThreshold;
            }
        }

        /// <summary>
        /// Returns whether the value was valid; boolVal is false whenever the result is false. Only
        /// "0" and "1" count, so "true", " 1" and "" are all rejected.
        /// </summary>
        private bool GetBoolValue(string value, out bool boolVal)
        {
            bool isValid = false;
            boolVal = false;

            if (!string.IsNullOrEmpty(value))
            {
                isValid = true;
                switch (value)
                {
                    case "0":
                        boolVal = false;
                        break;
                    case "1":
                        boolVal = true;
                        break;
                    default:
                        isValid = false;
                        break;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Uses int.TryParse with the current culture, which allows surrounding spaces and a sign,
        /// so " 8 " gives 8. intVal is -1 for a null or empty string and 0 when parsing fails;
        /// callers read it only when the result is true.
        /// </summary>
        private bool GetIntValue(string value, out int intVal)
        {
            bool isValid = false;
            intVal = -1;

            if (!string.IsNullOrEmpty(value))
            {
                isValid = int.TryParse(value, out intVal);
            }
            return isValid;
        }

        /// <summary>
        /// double.TryParse follows the current culture, so whether "2.5" or "2,5" parses depends on
        /// the machine's settings.
        /// </summary>
        private bool GetDoubleValue(string value, out double doubleVal)
        {
            bool isValid = false;
            doubleVal = -1;

            if (!string.IsNullOrEmpty(value))
            {
                isValid = double.TryParse(value, out doubleVal);
            }
            return isValid;
        }

        /// <summary>
        /// Maps NAMESONLY, DISPLAYPATH, HIERARCHICAL and MANUAL exactly; any other value keeps the
        /// current handling.
        /// </summary>
        private void SetAddressBooksNames(string value)
        {
            switch (value)
            {
                case "NAMESONLY":
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.DisplayNames;
                    break;
                case "DISPLAYPATH":
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.Path;
                    break;
                case "HIERARCHICAL":
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.Hierarchical;
                    break;
                case "MANUAL":
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.Manual;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Parses "KEY=VALUE" pairs joined by '&amp;', for example
        /// "THRESHOLDSETTINGS=CUSTOM&amp;DOWNLOADFILESFULLY=1&amp;MESSAGESYNCTHRESHOLDMULTI=2.5". A
        /// pair that does not split into exactly two parts, such as "A=B=C", is skipped, unknown
        /// keys are ignored, and a repeated key overwrites the earlier value.
        /// </summary>
        private void SetCombinedDownloadThreshold(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] options = value.Split('&');

                foreach (string option in options)
                {
                    string[] subOption = option.Split('=');

                    if (subOption.Length == 2)
                    {
                        switch (subOption[0])
                        {
                            case "THRESHOLDSETTINGS":
                                {
                                    switch (subOption[1])
                                    {
                                        case "CUSTOM":
                                            ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Custom;
                                            break;
                                        case "HEADERS":
                                            ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.JustHeaders;
                                            break;
                                        case "FULL":
                                            ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.MaxSize;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case "DOWNLOADFILESFULLY":
                                {
                                    bool downloadFilesFully;

                                    if (GetBoolValue(subOption[1], out downloadFilesFully))
                                    {
                                        ConnectorSettings.Instance.DownloadFilesFully = downloadFilesFully;
                                    }
                                }
                                break;
                            case "MESSAGESYNCTHRESHOLDMULTI":
                                {
                                    double multiplier = -1;

                                    // Unlike the integer settings, zero is accepted here; only
                                    // negative or unparsable multipliers are ignored.
                                    if (GetDoubleValue(subOption[1], out multiplier) && multiplier >= 0)
                                    {
                                        ConnectorSettings.Instance.MessageSyncThresholdMultiplier = multiplier;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        private void SetSkipTrashFolderStartupCheck(string value)
        {
            bool skipTrashFolderCheck;

            if (GetBoolValue(value, out skipTrashFolderCheck))
            {
                ConnectorSettings.Instance.SkipTrashFolderCheck = skipTrashFolderCheck;
            }
        }

        /// <summary>
        /// Stores the requested value, applies it through EvaluateTnef for the Outlook version read
        /// from the registry, then overwrites the setting with what TnefIsDisabled reports for that
        /// version, so the final value follows the registry rather than the request.
        /// </summary>
        private void SetDisableTnef(string value)
        {
            bool doNotTnef;

            if (GetBoolValue(value, out doNotTnef))
            {
                string outlookVersion = RegistryOperations.GetOutlookVersionFromGlobals();
                ConnectorSettings.Instance.DisableTnef = doNotTnef;
                RegistryOperations.EvaluateTnef(outlookVersion, ConnectorSettings.Instance.DisableTnef);
                ConnectorSettings.Instance.DisableTnef = RegistryOperations.TnefIsDisabled(outlookVersion);
            }
        }

        private void SetDoNotShowConnectionErrors(string value)
        {
            bool doNotShowConnectionErrors;

            if (GetBoolValue(value, out doNotShowConnectionErrors))
            {
                ConnectorSettings.Instance.DoNotShowConnectErrors = doNotShowConnectionErrors;
            }
        }

        private void SetDoNotShowLoginErrors(string value)
        {
            bool doNotShowLoginErrors;

            if (GetBoolValue(value, out doNotShowLoginErrors))
            {
                ConnectorSettings.Instance.DoNotShowLoginErrors = doNotShowLoginErrors;
            }
        }

        private void SetDoNotShowProgress(string value)
        {
            bool doNotShowProgress;

            if (GetBoolValue(value, out doNotShowProgress))
            {
                ConnectorSettings.Instance.DoNotShowProgress = doNotShowProgress;
            }
        }

        private void SetAutomaticallyRevertChangesInReadOnly(string value)
        {
            bool autoRevertReadOnlyFolders;

            if (GetBoolValue(value, out autoRevertReadOnlyFolders))
            {
                ConnectorSettings.Instance.AutoRevertReadOnlyFolders = autoRevertReadOnlyFolders;
            }
        }

        /// <summary>
        /// Uses the same '&amp;' and '=' pair format as the combined download threshold, with the
        /// keys DELETELOGS and DELETELOGSAFTER; each pair goes to its own setter.
        /// </summary>
        private void SetDeleteLogsMultiProvision(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] options = value.Split('&');

                foreach (string option in options)
                {
                    string[] subOption = option.Split('=');

                    if (subOption.Length == 2)
                    {
                        switch (subOption[0])
                        {
                            case "DELETELOGS":
                                SetDeleteLogs(subOption[1]);
                                break;
                            case "DELETELOGSAFTER":
                                SetDeleteLogsAfter(subOption[1]);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pair format, with the keys SHOWDESKTOPNOTIFICATION and HIDENOTIFICATIONAFTER.
        /// </summary>
        private void SetShowDesktopNotificationMultiProvision(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] options = value.Split('&');

                foreach (string option in options)
                {
                    string[] subOption = option.Split('=');

                    if (subOption.Length == 2)
                    {
                        switch (subOption[0])
                        {
                            case "SHOWDESKTOPNOTIFICATION":
                                SetShowDesktopNotification(subOption[1]);
                                break;
                            case "HIDENOTIFICATIONAFTER":
                                SetHideNotificationAfter(subOption[1]);
                                break;
                        }
                    }
                }
            }
        }

        private void SetShowDesktopNotification(string value)
        {
            bool showDesktopNotification;

            if (GetBoolValue(value, out showDesktopNotification))
            {
                ConnectorSettings.Instance.NewMailShowNotification = showDesktopNotification;
            }
        }

        /// <summary>
        /// The delay must be positive; zero or a negative value keeps the current delay.
        /// </summary>
        private void SetHideNotificationAfter(string value)
        {
            int hideNotificationAfter;

            if (GetIntValue(value, out hideNotificationAfter) && hideNotificationAfter > 0)
            {
                ConnectorSettings.Instance.NewMailNotificationDelay = hideNotificationAfter;
            }
        }

        private void SetPlayDefaultSound(string value)
        {
            bool playDefaultSound;

            if (GetBoolValue(value, out playDefaultSound))
            {
                ConnectorSettings.Instance.NewMailPlayDefaultSound = playDefaultSound;
            }
        }

        private void SetCheckForUpdates(string value)
        {
            bool checkForUpdates;

            if (GetBoolValue(value, out checkForUpdates))
            {
                ConnectorSettings.Instance.CheckForUpdates = checkForUpdates;
            }
        }

        /// <summary>
        /// Only DEBUG and ERRORS change the level; any other value leaves it unchanged.
        /// </summary>
        private void SetLogLevel(string value)
        {
            switch (value)
            {
                case "DEBUG":
                    ConnectorSettings.Instance.LogLevel = LogLevel.LOG_DEBUG;
                    break;
                case "ERRORS":
                    ConnectorSettings.Instance.LogLevel = LogLevel.LOG_ERROR;
                    break;
                default:
                    break;
            }
        }

        private void SetDeleteLogs(string value)
        {
            bool deleteLogs;

            if (GetBoolValue(value, out deleteLogs))
            {
                ConnectorSettings.Instance.DeleteLogs = deleteLogs;
            }
        }

        /// <summary>
        /// Accepts 1 to 100 days, so "0" or "150" is ignored.
        /// </summary>
        private void SetDeleteLogsAfter(string value)
        {
            int deleteLogsAfter;

            if (GetIntValue(value, out deleteLogsAfter) && deleteLogsAfter > 0 && deleteLogsAfter <= 100)
            {
                ConnectorSettings.Instance.DeleteAfterDays = deleteLogsAfter;
            }
        }

        #endregion
    }
}
