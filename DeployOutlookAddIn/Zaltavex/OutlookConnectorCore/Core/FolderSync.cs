/*
 * Keeps three views of the mail folder tree in step: the IMAP server's folders, Outlook's folders,
 * and database rows that each pair a server FolderId with an Outlook OutlookId. Start loads the
 * server tree, the database rows and the Outlook tree into dictionaries keyed by id and by
 * lowercased path. It then moves and pairs the default folders at the top level, and next
 * reconciles deleted, added and moved or renamed folders on each side, in an order chosen by
 * m_serverWins. Last, it applies address book, link, GAL and no-select flag changes. After a pass
 * reports a change, the dictionaries it touched are reloaded before the next pass, because every
 * pass finds folders only through them. Stop sets IsAborting, which the passes poll once per
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCommunication.RequestResults;
using Zaltavex.OutlookConnectorCore.Core.Colors;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.GarviTra.Parsers;
using Zaltavex.GarviTra.Log;
using Redemption;

namespace Zaltavex.OutlookConnectorCore.Core
{
    /// <summary>
    /// One instance keeps all sync state in the fields below, and the passes share them instead of
    /// taking arguments. Each Start call rebuilds the fields from the server, Outlook and the
    /// database before it uses them.
    /// </summary>
    public class FolderSync : IModule
    {
        /// <summary>
        /// Chooses the side a helper works on: Zaltavex selects the IMAP server and its
        /// dictionaries, and Outlook selects the Outlook store and its dictionaries.
        /// </summary>
        private enum Client { Zaltavex, Outlook, Database }

        /// <summary>
        /// Server calls: GetFolders, CreateFolder, RenameFolder, DeleteFolder and SetDefault, each
        /// checked against CallResult.OK.
        /// </summary>
        private ImapClient m_imap;
        /// <summary>
        /// Gives access to the user interface: the sync icon, message boxes and the delete question
        /// in SyncDeletedFolders.
        /// </summary>
        private ILoader m_loader;
        private Database m_database;
        /// <summary>
        /// Stays unset until Start assigns it from RootObjectsManagerOOM, so any helper that
        /// touches Outlook needs Start to have run first.
        /// </summary>
        private FolderManager m_outlook;
        /// <summary>
        /// Built with the constructor's serverWins value and started at the beginning of every
        /// Start.
        /// </summary>
        private ColorSync m_colorSync;

        /// <summary>
        /// Start overwrites this from ConnectorSettings on each run. When it is true, server
        /// additions and moves go to Outlook before Outlook changes go to the server; otherwise
        /// they go after.
        /// </summary>
        public bool m_serverWins;
        /// <summary>
        /// Names shared BASE folders in Outlook: {0} is the DisplayName and {1} the Owner. For
        /// example, "Projects" owned by "team" shows in Outlook as "Projects (team)".
        /// </summary>
        public string m_folderNameFormat;

        /// <summary>
        /// Trees read from the server and from Outlook. Top-level folders have a null Parent:
        /// ReadSubFolders builds their Outlook path from the name alone, and SyncDefaultFolders
        /// treats a non-null Parent as "not at the top level".
        /// </summary>
        private Folder m_serverStateTree;
        private Folder m_outlookStateTree;

        /// <summary>
        /// Rebuilt by GetLastState. Both dictionaries hold the same Folder objects, so a change
        /// made through one is seen through the other.
        /// </summary>
        private Dictionary<string, Folder> m_lastStateServerHash;//DB using FolderId as a key
        private Dictionary<string, Folder> m_lastStateOutlookHash;//DB using OutlookId as a key

        /// <summary>
        /// Server folders keyed by FolderId and by lowercased DisplayPath. ReadSubFolders fills
        /// them, UpdateServerVariables extends them, and RenameCollisionFolder and UpdateFolders
        /// re-key paths within a pass.
        /// </summary>
        private Dictionary<string, Folder> m_serverStateIdHash;
        private Dictionary<string, Folder> m_serverStatePathHash;
        /// <summary>
        /// Outlook folders keyed by OutlookId and by lowercased DisplayPath. Only entry ids and
        /// paths that ReadSubFolders accepted as unique are in here.
        /// </summary>
        private Dictionary<string, Folder> m_outlookStateIdHash;
        private Dictionary<string, Folder> m_outlookStatePathHash;

        /// <summary>
        /// Maps each default folder type to the lowercased DisplayPath of its database row, with
        /// one entry per type.
        /// </summary>
        private Dictionary<DefaultFolderType, string> m_lastDefaultFolders;

        /// <summary>
        /// One folder per default type on each side; a second folder of the same type is skipped
        /// during the build.
        /// </summary>
        private Dictionary<DefaultFolderType, Folder> m_serverDefaultFolders;
        private Dictionary<DefaultFolderType, Folder> m_outlookDefaultFolders;

        /// <summary>
        /// Lowercased paths that FolderManager.GetFolders reports as hidden. A new server folder
        /// whose Outlook path matches one of them is renamed on the server instead of being added
        /// to Outlook.
        /// </summary>
        private Dictionary<string, Folder> m_hiddenFoldersPathHash;

        /// <summary>
        /// Server folders whose address book, link, GAL or no-select state differs from their
        /// database row. CheckFolderProperties collects them before the sync passes, and the
        /// Update* methods apply them after.
        /// </summary>
        private List<Folder> m_abFolders;
        private List<Folder> m_linkFolders;
        private List<Folder> m_galFolders;
        private List<Folder> m_noSelectFolders;

        /// <summary>
        /// Only stores its collaborators; Outlook access is taken later, in Start.
        /// </summary>
        public FolderSync(Database database, ImapClient imap, ILoader loader, bool serverWins)
        {
            m_database = database;
            m_imap = imap;
            m_colorSync = new ColorSync(imap, database, serverWins);
            m_serverWins = serverWins;
            m_folderNameFormat = "{0} ({1})";
            m_loader = loader;
        }

        /// <summary>
        /// Returns false only when Outlook's inbox entry id and the inbox id stored in the database
        /// are both non-empty and differ. If either one is missing, the database is accepted.
        /// </summary>
        public bool DBValidityCheck()
        {
            String outlookInboxId = FolderManager.GetInboxEntryId();
            String dbInboxId = m_database.GetInboxId();

            if (!String.IsNullOrEmpty(outlookInboxId) && !String.IsNullOrEmpty(dbInboxId) && outlookInboxId != dbInboxId)
            {
                return false;
            }

            return true;
        }

        public bool Start()
        {
            // A normal run, without the initial wipe of Outlook and the database.
            return Start(false);
        }

        /// <summary>
        /// Runs the full sync: load states, refresh rights, note property changes, defaults,
        /// non-defaults, then property updates. It returns false on a sync error and true on
        /// success or abort. Exceptions are logged with their stack trace and rethrown.
        /// </summary>
        public bool Start(bool initSync)
        {
            try
            {
                m_outlook = RootObjectsManagerOOM.Instance.FolderManager;
                m_colorSync.Start();
                IsRunning = true;
                Logger.Instance.WriteLog("Starting foldersync");

                m_loader.ChangeFolderSyncIcon(true);

                // Overrides the constructor value, so a change to the setting takes effect at the
                // next run.
                m_serverWins = ConnectorSettings.Instance.ServerWins;

                IProgress progress = null;
                // The initial sync empties Outlook's default folders, deletes its other top-level
                // folders and drops every database row. The later passes therefore pair the
                // defaults again and treat every server folder as new.
                if (initSync)
                {
                    Logger.Instance.WriteLog("foldersync - initsync start");

                    // Loads m_outlookStateTree, which the wipe loop below walks. An invalid
                    // Outlook tree or a missing Spam default stops the run here.
                    if (!GetOutlookState())
                    {
                        IsRunning = false;
                        return false;
                    }

                    foreach (Folder folder in m_outlookStateTree.Subfolders())
                    {
                        if (folder.IsDefault)
                        {
                            m_outlook.EmptyFolder(folder.DisplayPath, true);
                        }
                        else
                        {
                            m_outlook.DeleteFolder(folder.DisplayPath);
                        }
                    }

                    m_database.DeleteDB();

                    Logger.Instance.WriteLog("foldersync - initsync end");
                }

                // Progress is shown only when the setting allows it, so every progress call after
                // this checks for null.
                if (!ConnectorSettings.Instance.DoNotShowProgress)
                {
                    progress = ServiceProvider.Instance.GuiProvider.AddProgress();
                }

                if (progress != null)
                {
                    progress.ReportProgress(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_REPORT"));
                    progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_GETSERVERSTATE"));
                }

                //Get server folders (result in m_serverStateTree, m_serverStateIdHash, m_serverStatePathHash, m_serverDefaultFolders)
                if (!GetServerState())
                {
                    // A null GetFolders result or an invalid server tree (empty ids, names or
                    // paths, or unresolvable duplicates) ends here.
                    Logger.Instance.WriteLog("Finished foldersync ERR- Unable to get server state");
                    if (progress != null)
                    {
                        progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_UNABLE_REPORT"));
                        progress.SetStatus(ProgressStatus.Error);
                    }
                    m_loader.ChangeFolderSyncIcon(false);
                    IsRunning = false;

                    return false;
                }

                if (progress != null)
                {
                    progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_UPDATEACCESS"));
                }
                //Get last state from database (result in m_lastStateServerHash, m_lastStateOutlookHash, m_lastDefaultFolders)
                GetLastState();
                // Needs both the server dictionaries and the database rows that were just loaded.
                // It refreshes the rights and share type of the rows before any pass reads them.
                UpdateAccessRightsAndShareType();
                // Must run before the sync passes, because it compares the server with the
                // database rows as they stood before this run, and the passes rewrite those rows.
                CheckFolderProperties();

                // An abort requested while the states were loading ends the run with true, the
                // same result as success.
                if (IsAborting)
                {
                    Logger.Instance.WriteLog("ABORT: Folder Sync!");
                    IsRunning = false;
                    return true;
                }

                //Sync default folders
                if (progress != null)
                {
                    progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_DEFAULTFOLDERS"));
                }

                // Reloads the database rows and Outlook on each of its own passes. On failure,
                // DeleteInvalidFolders runs on the database before the error is reported.
                if (!SyncDefaultFolders())
                {
                    m_database.DeleteInvalidFolders();

                    Logger.Instance.WriteLog("Folder Sync: Finished with error: Unable to synchronize default folders");
                    if (progress != null)
                    {
                        progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_UNABLE_DEFAULTS_REPORT"));
                        progress.SetStatus(ProgressStatus.Error);
                    }
                    m_loader.ChangeFolderSyncIcon(false);
                    IsRunning = false;
                    return false;
                }

                //Sync non default folders
                if (progress != null)
                {
                    progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_NONDEFAULTFOLDERS"));
                }

                if (!SyncNonDefaultFolders())
                {
                    // SyncNonDefaultFolders returns false both on error and on abort. IsAborting
                    // tells the two apart, and an abort counts as success.
                    if (IsAborting)
                    {
                        IsRunning = false;
                        return true;
                    }

                    Logger.Instance.WriteLog("Folder Sync: Finished with error: Unable to synchronize non default folders!");
                    if (progress != null)
                    {
                        progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_UNABLE_NONDEFAULTS_REPORT"));
                        progress.SetStatus(ProgressStatus.Error);
                    }
                    m_loader.ChangeFolderSyncIcon(false);
                    IsRunning = false;
                    return false;
                }

                // Runs after the sync passes, so the FolderId lookups inside can find database
                // rows that those passes created.
                UpdateAddressBooks();
                UpdateLinkFolders();
                UpdateGALFolders();
                UpdateNoSelectFolders();
                // Sets the address book display names from the Outlook side of the database rows;
                // its failures are only logged.
                IterateOutlookFolders();

                if (progress != null)
                {
                    progress.SetCaption(Setup.Core.Localizer.Instance.GetText("FLD_SYNC_FINISHED_REPORT"));
                    progress.SetStatus(ProgressStatus.OK);
                }

                Logger.Instance.WriteLog("Folder Sync: Finished!");
                m_loader.ChangeFolderSyncIcon(false);
                IsRunning = false;
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.WriteLog("FolderSync Exception " + e.Message + e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Returns the database rows arranged as a tree, as opposed to the flat list GetLastState
        /// reads.
        /// </summary>
        private Folder GetDBFolders()
        {
            return m_database.GetFoldersTree();
        }

        /// <summary>
        /// Loads every database row into the two last-state dictionaries. It returns false on an
        /// empty id, on a duplicate OutlookId, or after it has deleted rows that share a FolderId.
        /// Default folder paths are gathered only when it succeeds.
        /// </summary>
        private bool GetLastState()
        {
            List<Folder> lastState = m_database.GetFolders();
            m_lastStateServerHash = new Dictionary<string, Folder>();
            m_lastStateOutlookHash = new Dictionary<string, Folder>();
            Folder preventryFolder;
            bool foldersDeleted = false;

            // Every row must have both ids, because later passes look rows up from either side.
            foreach (Folder fld in lastState)
            {
                    if (String.IsNullOrEmpty(fld.FolderId))
                    {
                        Logger.Instance.WriteLog("ERROR: Folder sync: Server folder with empty id detected in DB!");
                        return false;
                    }

                    if (String.IsNullOrEmpty(fld.OutlookId))
                    {
                        Logger.Instance.WriteLog("ERROR: Folder sync: Outlook folder with empty id detected in DB!");
                        return false;
                    }

                    // Two rows claiming one server folder: both rows and their subtrees are
                    // deleted, and the scan continues so every such pair is cleaned in one call.
                    // The next load no longer sees them.
                    if (m_lastStateServerHash.TryGetValue(fld.FolderId, out preventryFolder))
                    {
                        Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Server folder id ({0}) duplicity detected in DB!", fld.FolderId));
                        DeleteDBFolder(fld);
                        DeleteDBFolder(preventryFolder);

                        foldersDeleted = true;
                    }
                    else
                    {
                        // A duplicate OutlookId is not repaired here; the load fails at once and
                        // the dictionaries stay partly filled.
                        if (m_lastStateOutlookHash.ContainsKey(fld.OutlookId))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Outlook folder id ({0}) duplicity detected in DB!", fld.OutlookId));
                            return false;
                        }

                        m_lastStateServerHash.Add(fld.FolderId, fld);
                        m_lastStateOutlookHash.Add(fld.OutlookId, fld);
                    }
                
            }

            // Returning false after a cleanup makes callers stop and not sync against rows that
            // were just removed.
            if (foldersDeleted)
            {
                return false;
            }

            GetLastDefaultFolders();

            return true;
        }

        /// <summary>
        /// Keeps, for each default type, the lowercased path of the first row of that type the
        /// dictionary enumeration yields.
        /// </summary>
        private void GetLastDefaultFolders()
        {
            m_lastDefaultFolders = new Dictionary<DefaultFolderType, string>();
            foreach (KeyValuePair<string, Folder> kvp in m_lastStateServerHash)
            {
                if (kvp.Value.IsDefault && !m_lastDefaultFolders.ContainsKey(kvp.Value.DefaultFolderType))
                {
                    m_lastDefaultFolders.Add(kvp.Value.DefaultFolderType, kvp.Value.DisplayPath.ToLower());
                }
            }
        }

        /// <summary>
        /// Replaces m_serverStateTree and both server dictionaries with a fresh read from the
        /// server. Entries added by UpdateServerVariables or renames since the last read are
        /// discarded. Default folders are gathered only after the whole tree validates.
        /// </summary>
        private bool GetServerState()
        {
            // A null result means the server could not be read, and the run reports an error.
            GetFoldersResult res = m_imap.GetFolders();
            if (res == null)
            {
                Logger.Instance.WriteLog("ERROR: GetServerState - Folder Sync: Unable to get server state !");
                return false;
            }

            res.RootFolder.Log("");
            m_serverStateTree = res.RootFolder;
            m_serverStateIdHash = new Dictionary<string, Folder>();
            m_serverStatePathHash = new Dictionary<string, Folder>();

            if (!ReadSubFolders(m_serverStateTree, Client.Zaltavex))
            {
                return false;
            }

            GetServerDefaultFolders();

            return true;
        }

        /// <summary>
        /// Keeps the first server folder of each default type that the id dictionary enumeration
        /// yields.
        /// </summary>
        private void GetServerDefaultFolders()
        {
            m_serverDefaultFolders = new Dictionary<DefaultFolderType, Folder>();
            foreach (KeyValuePair<string, Folder> kvp in m_serverStateIdHash)
            {
                if (kvp.Value.IsDefault && !m_serverDefaultFolders.ContainsKey(kvp.Value.DefaultFolderType))
                {
                    m_serverDefaultFolders.Add(kvp.Value.DefaultFolderType, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Reads Outlook's folders and the hidden path list, then indexes them. The read fails if
        /// the tree is invalid or if no Spam default is found.
        /// </summary>
        private bool GetOutlookState()
        {
            m_outlookStateTree = m_outlook.GetFolders(out m_hiddenFoldersPathHash);
            // The root gets the Zaltavex share type, which SyncClientAddedFolders copies to new
            // folders created directly under it.
            m_outlookStateTree.ShareType = ShareType.Zaltavex;
            m_outlookStateIdHash = new Dictionary<string, Folder>();
            m_outlookStatePathHash = new Dictionary<string, Folder>();

            if (!ReadSubFolders(m_outlookStateTree, Client.Outlook))
                return false;

            GetOutlookDefaultFolders();

            if (!m_outlookDefaultFolders.ContainsKey(DefaultFolderType.SPAM))
            {
                Logger.Instance.WriteLog("ERROR: Folder sync: Spam folder is not detected in Outlook!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the first Outlook folder of each default type that the id dictionary enumeration
        /// yields.
        /// </summary>
        private void GetOutlookDefaultFolders()
        {
            m_outlookDefaultFolders = new Dictionary<DefaultFolderType, Folder>();
            foreach (KeyValuePair<string, Folder> kvp in m_outlookStateIdHash)
            {
                if (kvp.Value.IsDefault && !m_outlookDefaultFolders.ContainsKey(kvp.Value.DefaultFolderType))
                {
                    m_outlookDefaultFolders.Add(kvp.Value.DefaultFolderType, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Validates and indexes one tree level, drops server path duplicates between a folder and
        /// its shared twin, then recurses into the surviving children. Every folder is indexed, and
        /// gets its OutlookDisplayPath, before its own children are visited. The first invalid
        /// folder makes it return false, and entries indexed before that remain.
        /// </summary>
        private bool ReadSubFolders(Folder folder, Client clientType)
        {
            // Removal waits until the level has been enumerated, because the children cannot be
            // removed while the loop walks them.
            List<Folder> deleteDuplicityFolders = new List<Folder>();
            Folder preventryVal;
            foreach (Folder fld in folder.Subfolders())
            {
                switch (clientType)
                {
                    // A server folder needs a FolderId, a path and a name, and must be unique by
                    // id and by lowercased path.
                    case Client.Zaltavex:
                        if (String.IsNullOrEmpty(fld.FolderId))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Server folder with empty id detected!");
                            return false;
                        }

                        if (String.IsNullOrEmpty(fld.DisplayPath))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Server folder with empty path detected! Server folder fullpath ({0}) and id ({1})", fld.FullPath, fld.FolderId));
                            return false;
                        }

                        if (String.IsNullOrEmpty(fld.DisplayName))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Server folder with empty name detected! Parent folder is {0}", fld.Parent.FullPath));
                            return false;
                        }

                        if (m_serverStateIdHash.ContainsKey(fld.FolderId))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Server folder id ({0}) duplicity detected!", fld.FolderId));
                            return false;
                        }

                        // Two server folders on one lowercased path are allowed only when one is
                        // Zaltavex and the other SharedByZaltavex; the shared one is kept. For
                        // example, if a Zaltavex "Docs" is indexed first and a SharedByZaltavex
                        // "docs" follows, the first one is unindexed and dropped. In the reverse
                        // order, the later Zaltavex folder is dropped. Any other pair fails the
                        // read.
                        if (m_serverStatePathHash.TryGetValue(fld.DisplayPath.ToLower(), out preventryVal))
                        {
                            if (preventryVal.ShareType == ShareType.Zaltavex && fld.ShareType == ShareType.SharedByZaltavex)
                            {
                                m_serverStateIdHash.Remove(preventryVal.FolderId);
                                m_serverStatePathHash.Remove(preventryVal.DisplayPath.ToLower());
                                deleteDuplicityFolders.Add(preventryVal);
                            }
                            else
                            {
                                if (!(preventryVal.ShareType == ShareType.SharedByZaltavex && fld.ShareType == ShareType.Zaltavex))
                                {
                                    Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Server folder path ({0}) duplicity detected!", fld.DisplayPath.ToLower()));
                                    return false;
                                }
                                deleteDuplicityFolders.Add(fld);
                                // Leaves the switch, not the loop, so this folder is neither
                                // indexed nor kept.
                                break;
                            }
                        }

                        if (m_serverStateIdHash.ContainsKey(fld.FolderId))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Server folder id ({0}) duplicity detected!", fld.FolderId));
                            return false;
                        }

                        if (m_serverStatePathHash.ContainsKey(fld.DisplayPath.ToLower()))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Server folder path ({0}) duplicity detected!", fld.DisplayPath.ToLower()));
                            return false;
                        }

                        // Only shared BASE folders get the owner suffix in Outlook; every other
                        // folder keeps its server name there.
                        if ((fld.ShareType == ShareType.SharedByZaltavex || fld.ShareType == ShareType.SharedByOutlook) && fld.DefaultFolderType == DefaultFolderType.BASE)
                        {
                            fld.OutlookDisplayName = String.Format(m_folderNameFormat, fld.DisplayName, fld.Owner);
                        }
                        else
                        {
                            fld.OutlookDisplayName = fld.DisplayName;
                        }

                        // The parent's OutlookDisplayPath is already set, because the parent was
                        // indexed one recursion level earlier.
                        if (fld.Parent != null)
                        {
                            fld.OutlookDisplayPath = fld.Parent.OutlookDisplayPath + "/" + fld.OutlookDisplayName;
                        }
                        else
                        {
                            fld.OutlookDisplayPath = fld.OutlookDisplayName;
                        }

                        m_serverStateIdHash.Add(fld.FolderId, fld);
                        m_serverStatePathHash.Add(fld.DisplayPath.ToLower(), fld);
                        break;

                    // An Outlook folder needs an entry id, a path and a name, and must be unique
                    // by id and by lowercased path; any duplicate fails the read.
                    case Client.Outlook:

                        Logger.Instance.WriteLog("Outlook folder: id = '" + fld.OutlookId + "', path = '" + fld.DisplayPath + "'");
                        if (String.IsNullOrEmpty(fld.OutlookId))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Outlook folder with empty id detected!");
                            return false;
                        }

                        if (String.IsNullOrEmpty(fld.DisplayPath))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Outlook folder with empty path detected!");
                            return false;
                        }

                        if (String.IsNullOrEmpty(fld.DisplayName))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Server folder with empty name detected!");
                            return false;
                        }

                        if (m_outlookStateIdHash.ContainsKey(fld.OutlookId))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Outlook folder id ({0}) duplicity detected!", fld.OutlookId));
                            return false;
                        }

                        if (m_outlookStatePathHash.ContainsKey(fld.DisplayPath.ToLower()))
                        {
                            Logger.Instance.WriteLog(String.Format("ERROR: Folder sync: Outlook folder path ({0}) duplicity detected!", fld.DisplayPath.ToLower()));
                            return false;
                        }

                        m_outlookStateIdHash.Add(fld.OutlookId, fld);
                        m_outlookStatePathHash.Add(fld.DisplayPath.ToLower(), fld);
                        break;
                }
            }

            // Drops the shared-twin duplicates chosen above from the tree, so later passes do not
            // walk them.
            foreach (Folder fld in deleteDuplicityFolders)
            {
                folder.DirectSubfolders.Remove(fld);
            }

            // Recursion runs after the whole level is indexed, so children can rely on their
            // parent's entries.
            foreach (Folder fld in folder.Subfolders())
            {
                if (!ReadSubFolders(fld, clientType))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// For each database row whose folder still exists on the server, copies the server's
        /// session rights and share type into the row object and saves only the fields that
        /// changed. Rows missing from the server are left for SyncDeletedFolders.
        /// </summary>
        private void UpdateAccessRightsAndShareType()
        {
            Folder serverStateFolder;
            foreach (KeyValuePair<string, Folder> kvp in m_lastStateServerHash)
            {
                if (m_serverStateIdHash.TryGetValue(kvp.Key, out serverStateFolder))
                {
                    if (kvp.Value.FolderSessionRights != serverStateFolder.FolderSessionRights)
                    {
                        kvp.Value.FolderSessionRights = serverStateFolder.FolderSessionRights;
                        m_database.UpdateFolderAccessRights(kvp.Value);
                    }
                    if (kvp.Value.ShareType != serverStateFolder.ShareType)
                    {
                        kvp.Value.ShareType = serverStateFolder.ShareType;
                        m_database.UpdateFolderShareType(kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Compares each server folder with its database row and sorts it into four lists. A folder
        /// with no row counts as false for every flag, so a new server folder with a flag set is
        /// listed for that flag.
        /// </summary>
        private void CheckFolderProperties()
        {
            m_abFolders = new List<Folder>();
            m_linkFolders = new List<Folder>();
            m_galFolders = new List<Folder>();
            m_noSelectFolders = new List<Folder>();
            Folder dbFolder;
            bool dbFolderContains, linkProperty, galProperty, noSelectProperty, newFolder;

            foreach (KeyValuePair<string, Folder> kvp in m_serverStateIdHash)
            {
                dbFolderContains = m_lastStateServerHash.TryGetValue(kvp.Key, out dbFolder);
                // Address-book-ness: a GAL folder, or an ADDRESSBOOK folder shared by Zaltavex.
                // The same test is applied to the database row.
                newFolder = kvp.Value.IsGal || (kvp.Value.DefaultFolderType == DefaultFolderType.ADDRESSBOOK && kvp.Value.ShareType == ShareType.SharedByZaltavex);
                // A folder is listed when it is new and is an address book, or when the server and
                // the row disagree. For example, a known folder whose IsGal changed from false to
                // true is listed, while a new plain mail folder is not.
                if ((!dbFolderContains && newFolder) || (dbFolderContains && (dbFolder.IsGal || (dbFolder.DefaultFolderType == DefaultFolderType.ADDRESSBOOK && dbFolder.ShareType == ShareType.SharedByZaltavex)) != newFolder))
                {
                    m_abFolders.Add(kvp.Value);
                }

                // The link, GAL and no-select checks below each list the folder when the server
                // flag differs from the row flag.
                if (dbFolderContains && dbFolder.IsLinkFolder)
                {
                    linkProperty = true;
                }
                else
                {
                    linkProperty = false;
                }

                if (kvp.Value.IsLinkFolder != linkProperty)
                {
                    m_linkFolders.Add(kvp.Value);
                }

                if (dbFolderContains && dbFolder.IsGal)
                {
                    galProperty = true;
                }
                else
                {
                    galProperty = false;
                }

                if (kvp.Value.IsGal != galProperty)
                {
                    m_galFolders.Add(kvp.Value);
                }

                if (dbFolderContains && dbFolder.IsNoSelect)
                {
                    noSelectProperty = true;
                }
                else
                {
                    noSelectProperty = false;
                }

                if (kvp.Value.IsNoSelect != noSelectProperty)
                {
                    m_noSelectFolders.Add(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Turns Outlook's show-as-address-book setting on or off for each listed folder. It uses
        /// the OutlookId from the row, so listed folders without a row are skipped.
        /// </summary>
        private void UpdateAddressBooks()
        {
            Folder dbFolder;
            bool messageShowed = false;
            bool showAsAB;
            foreach (Folder fld in m_abFolders)
            {
                if (m_lastStateServerHash.TryGetValue(fld.FolderId, out dbFolder))
                {
                    showAsAB = fld.IsGal || (fld.DefaultFolderType == DefaultFolderType.ADDRESSBOOK && fld.ShareType == ShareType.SharedByZaltavex);
                    m_outlook.SetFolderShowAsAB(dbFolder.OutlookId, showAsAB, out messageShowed);
                }
            }
        }

        /// <summary>
        /// Passes the database row, not the server folder, to the database for each listed folder
        /// that has a row; the same holds for the GAL and no-select methods below.
        /// </summary>
        private void UpdateLinkFolders()
        {
            Folder dbFolder;
            foreach (Folder fld in m_linkFolders)
            {
                if (m_lastStateServerHash.TryGetValue(fld.FolderId, out dbFolder))
                {
                    m_database.ChangeLinkFolderProperty(dbFolder);
                }
            }
        }

        private void UpdateGALFolders()
        {
            Folder dbFolder;
            foreach (Folder fld in m_galFolders)
            {
                if (m_lastStateServerHash.TryGetValue(fld.FolderId, out dbFolder))
                {
                    m_database.ChangeGALFolderProperty(dbFolder);
                }
            }
        }

        private void UpdateNoSelectFolders()
        {
            Folder dbFolder;
            foreach (Folder fld in m_noSelectFolders)
            {
                if (m_lastStateServerHash.TryGetValue(fld.FolderId, out dbFolder))
                {
                    m_database.ChangeNoSelectFolderProperty(dbFolder);
                }
            }
        }

        /// <summary>
        /// Sets address book names under the Outlook root, using the handling chosen in the
        /// settings and the Outlook side of the database rows.
        /// </summary>
        private void IterateOutlookFolders()
        {
            RDOFolder rdoRootFolder = null;
            try
            {
                AddressBooksNames abn = new AddressBooksNames(ConnectorSettings.Instance.SelectedAddressBooksNamesHandling);
                rdoRootFolder = FolderManager.GetRoot();
                abn.SetAddressBooksNames(rdoRootFolder, m_lastStateOutlookHash);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(String.Format("Unable to set address books names, because: {0}", ex.Message));
            }
            finally
            {
                // Releases the root folder's COM reference whether or not naming succeeded.
                if (rdoRootFolder != null && Marshal.IsComObject(rdoRootFolder)) Marshal.ReleaseComObject(rdoRootFolder);
            }
        }

        /// <summary>
        /// Registers a folder that was just created on the server in the tree and the dictionaries,
        /// so the rest of the pass can find it without a fresh read. It is attached directly under
        /// the root, which is where SyncDefaultFolders creates it.
        /// </summary>
        private bool UpdateServerVariables(Folder folder, DefaultFolderType folderType)
        {
            if (String.IsNullOrEmpty(folder.FolderId))
            {
                Logger.Instance.WriteLog("ERROR: Folder sync: Update server variables: Server created folder '" + folder.DisplayPath + "' with empty id!");
                return false;
            }

            // The folder is attached before the duplicate checks below, so a false return leaves
            // it in m_serverStateTree.
            m_serverStateTree.AddSubfolder(folder);

            if (m_serverStateIdHash.ContainsKey(folder.FolderId))
            {
                Logger.Instance.WriteLog("ERROR: Folder sync: Update server variables: Server created folder '" + folder.DisplayPath + "' with already used id: duplicity detected!");
                return false;
            }
            m_serverStateIdHash.Add(folder.FolderId, folder);

            if (m_serverStatePathHash.ContainsKey(folder.DisplayPath.ToLower()))
            {
                Logger.Instance.WriteLog("ERROR: Folder sync: Update server variables: Server created folder '" + folder.DisplayPath + "' with already used full path: duplicity detected!");
                return false;
            }
            m_serverStatePathHash.Add(folder.DisplayPath.ToLower(), folder);

            // Registration checks folder.IsDefault but uses folderType as the key. A Spam, Archive
            // or Outbox folder that SyncDefaultFolders turned into MAIL is therefore not
            // registered as a server default.
            if (folder.IsDefault)
            {
                if (m_serverDefaultFolders.ContainsKey(folderType))
                {
                    Logger.Instance.WriteLog("ERROR: Folder sync: Update server variables: Server created folder '" + folder.DisplayPath + "' with already used default property: duplicity detected!");
                    return false;
                }
                m_serverDefaultFolders.Add(folderType, folder);
            }

            return true;
        }

        /// <summary>
        /// Pairs each Outlook default folder with a server folder and makes both sit at the top
        /// level under the same path. Each pass reloads the database rows and Outlook. Any move,
        /// rename or emptying sets changed and restarts from a fresh load, because the dictionaries
        /// and the enumerated defaults are then stale. The loop ends after a pass that only
        /// creates, adopts or records pairs.
        /// </summary>
        private bool SyncDefaultFolders()
        {
            bool changed;
            Folder folderOutlook, folderServer, folderLast, entryIdCollision, pathCollision;
            string colectPath;

            do
            {
                changed = false;
                // State is reloaded on every pass; the server side is refreshed only where a pass
                // renames on the server.
                if (!GetLastState() || !GetOutlookState())
                {
                    return false;
                }

                foreach (KeyValuePair<DefaultFolderType, Folder> kvp in m_outlookDefaultFolders)
                {
                    folderOutlook = kvp.Value;
                    // A default folder below the top level is first moved to the top. Any
                    // top-level Outlook folder with the same name is renamed first, for example
                    // "Drafts" to "Drafts (1)".
                    if (folderOutlook.Parent != null)
                    {
                        if (m_outlookStatePathHash.TryGetValue(folderOutlook.DisplayName.ToLower(), out pathCollision))
                        {
                            if (!RenameCollisionFolder(pathCollision, Client.Outlook, String.Empty, false))
                                return false;
                        }
                        if (!m_outlook.MoveFolderFromId(folderOutlook.OutlookId, String.Empty))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder Sync: Default folder sync: Unable move default folder '" + folderOutlook.DisplayPath + "' to root in Outlook!");
                            return false;
                        }
                        changed = true;
                        break;
                    }
                    else
                    {
                        // A default with no database row gets one now; entryIdCollision stays null
                        // and means "no earlier pairing".
                        if (!m_lastStateOutlookHash.TryGetValue(folderOutlook.OutlookId, out entryIdCollision))
                        {
                            if (!m_database.AddFolder(folderOutlook))
                            {
                                Logger.Instance.WriteLog("ERROR: Folder Sync: Default folder sync: Unable add default folder '" + folderOutlook.DisplayPath + "' to DB!");
                                return false;
                            }
                        }

                        // With no server default of this type, an earlier pairing still on the
                        // server is used. Otherwise the server folder is created or adopted below.
                        if (!m_serverDefaultFolders.TryGetValue(kvp.Key, out folderServer))
                        {
                            if (entryIdCollision == null || !m_serverStateIdHash.TryGetValue(entryIdCollision.FolderId, out folderServer))
                            {
                                // Spam, Archive and Outbox are not set as defaults on the server;
                                // they go there as plain MAIL folders.
                                bool renameInbox = false;
                                if (kvp.Key == DefaultFolderType.SPAM || kvp.Key == DefaultFolderType.ARCHIVE || kvp.Key == DefaultFolderType.OUTBOX)
                                {
                                    renameInbox = true;
                                }
                                // A top-level server folder with the default's name is adopted
                                // when its type matches, or when it is a plain MAIL folder and the
                                // Outlook default is a mail default. Otherwise the Outlook default
                                // is renamed with a " (n)" suffix, and the server copy below is
                                // created under that new name.
                                if (m_serverStatePathHash.TryGetValue(folderOutlook.DisplayName.ToLower(), out folderServer))
                                {
                                    bool updateDefaultFolder = false;

                                    if (folderOutlook.DefaultFolderType == folderServer.DefaultFolderType)
                                    {
                                        updateDefaultFolder = true;
                                    }
                                    else if(!folderServer.IsDefault )
                                    {
                                        if ((folderOutlook.DefaultFolderType == DefaultFolderType.INBOX || folderOutlook.DefaultFolderType == DefaultFolderType.BIN || folderOutlook.DefaultFolderType == DefaultFolderType.DRAFT
                                            || folderOutlook.DefaultFolderType == DefaultFolderType.SPAM || folderOutlook.DefaultFolderType == DefaultFolderType.ARCHIVE || folderOutlook.DefaultFolderType == DefaultFolderType.OUTBOX)
                                            && folderServer.DefaultFolderType == DefaultFolderType.MAIL)
                                        {
                                            updateDefaultFolder = true;
                                        }
                                    }
                                    if (updateDefaultFolder)
                                    {
                                        // Adoption sets the server default flag only for types
                                        // that are defaults on the server too; in every case it
                                        // records the FolderId in the database.
                                        if (!renameInbox)
                                        {
                                            if (m_imap.SetDefault(folderOutlook) != CallResult.OK)
                                            {
                                                Logger.Instance.WriteLog("ERROR: Folder sync: Default folder sync: Unable set '" + folderOutlook.DisplayPath + "' as default folder in server!");
                                                return false;
                                            }
                                            Logger.Instance.WriteLog("Folder sync: Default folder sync: Set '" + folderOutlook.DisplayPath + "' as default folder in server!");
                                        }

                                        folderOutlook.FolderId = folderServer.FolderId;
                                        if (!m_database.UpdateDefaultFolder(folderOutlook))
                                        {
                                            Logger.Instance.WriteLog("ERROR: Folder sync: Default folder sync: Unable update default folder '" + folderOutlook.DisplayPath + "' in DB! (1)");
                                            return false;
                                        }

                                        continue;
                                    }
                                    else
                                    {
                                        //alert that server has folder with the same path but different type
                                        if (!RenameCollisionFolder(folderOutlook, Client.Outlook, "update", true))
                                            return false;
                                    }
                                }
                                // folderLast is the same object as folderOutlook, so turning it
                                // into MAIL also changes the Outlook folder object used below.
                                folderLast = folderOutlook;
                                if (renameInbox)
                                {
                                    folderLast.DefaultFolderType = DefaultFolderType.MAIL;
                                    folderLast.IsDefault = false;
                                }
                                // CreateFolder must fill FolderId, since UpdateServerVariables
                                // rejects a folder whose FolderId is empty.
                                if (m_imap.CreateFolder(folderLast) != CallResult.OK)
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder Sync: Default folder sync: Unable add default folder '" + folderLast.DisplayPath + "' to server!");
                                    return false;
                                }
                                Logger.Instance.WriteLog("Folder Sync: Default folder sync: Add Outlook default folder '" + folderLast.DisplayPath + "' to server!");
                                if (!UpdateServerVariables(folderLast, kvp.Key))
                                    return false;
                                folderOutlook.FolderId = folderLast.FolderId;
                                if (!m_database.UpdateDefaultFolder(folderOutlook))
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder Sync: Default folder sync: Unable update default folder '" + folderOutlook.DisplayPath + "' in DB! (2)");
                                    return false;
                                }

                                continue;
                            }
                        }

                        // folderServerFound is true when the default has no earlier pairing, or
                        // when its pairing already points at this server folder.
                        bool folderServerFound = false;
                        if (entryIdCollision == null || folderServer.FolderId == entryIdCollision.FolderId)
                        {
                            folderServerFound = true;
                            // Same path on both sides: the pairing is stored again only when it is
                            // new or when the stored name differs, and the folder is then done.
                            if (folderOutlook.DisplayPath == folderServer.DisplayPath)
                            {
                                if (entryIdCollision == null || entryIdCollision.DisplayName != folderOutlook.DisplayName)
                                {
                                    folderOutlook.FolderId = folderServer.FolderId;
                                    if (!m_database.UpdateDefaultFolder(folderOutlook))
                                    {
                                        Logger.Instance.WriteLog("ERROR:(3) Folder Sync: Default folder sync: Unable update folder '" + folderOutlook.DisplayPath + "' in DB!");
                                        return false;
                                    }
                                }
                                continue;
                            }

                            // The row added above for an unpaired default is dropped, because the
                            // renames below change its path and the next pass pairs it again.
                            if (entryIdCollision == null)
                            {
                                DeleteDBFolder(folderOutlook);
                            }
                        }

                        // The server default is below the top level. Any top-level server folder
                        // with its display name is renamed away first. The default is then renamed
                        // to its Name, its row dropped and the server state reread before
                        // restarting.
                        if (folderServer.Parent != null)
                        {
                            if (m_serverStatePathHash.TryGetValue(folderServer.DisplayName.ToLower(), out folderLast))
                            {
                                if (!RenameCollisionFolder(folderLast, Client.Zaltavex, "updat", false))
                                    return false;
                            }
                            folderLast = folderServer;
                            if (m_imap.RenameFolder(folderLast, folderLast.Name) != CallResult.OK)
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Default folder sync: Unable rename folder '" + folderLast.DisplayPath + "' to '" + folderLast.Name + "' in server!");
                                return false;
                            }

                            DeleteDBFolder(folderOutlook);
                            if (!GetServerState())
                            {
                                return false;
                            }
                            changed = true;
                            break;
                        }
                        else
                        {
                            // The pairing is right but the names differ: the Outlook default takes
                            // the server default's path, after any Outlook folder on that path is
                            // renamed away.
                            if (folderServerFound)
                            {
                                if (m_outlookStatePathHash.TryGetValue(folderServer.DisplayPath.ToLower(), out folderLast))
                                {
                                    if (!RenameCollisionFolder(folderLast, Client.Outlook, String.Empty, false))
                                        return false;
                                }

                                folderLast = folderServer;
                                if (!m_outlook.RenameFolderFromId(folderOutlook.OutlookId, folderLast.DisplayPath))
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Rename default folder: '" + folderOutlook.DisplayPath + "' to '" + folderServer.DisplayPath + "' in Outlook!");
                                    return false;
                                }

                                changed = true;
                                break;
                            }
                            else
                            {
                                // The default was paired with a different server folder, and the
                                // server default has no row. The Outlook default is renamed to the
                                // server path, its contents emptied and its row dropped, so the
                                // next pass pairs the two by path.
                                if (!m_lastStateServerHash.TryGetValue(folderServer.FolderId, out folderLast))
                                {
                                    if (folderOutlook.DisplayPath != folderServer.DisplayPath)
                                    {
                                        if (m_outlookStatePathHash.TryGetValue(folderServer.DisplayPath.ToLower(), out folderLast))
                                        {
                                            if (!RenameCollisionFolder(folderLast, Client.Outlook, String.Empty, false))
                                                return false;
                                        }

                                        folderLast = folderServer;
                                        if (!m_outlook.RenameFolderFromId(folderOutlook.OutlookId, folderLast.DisplayPath))
                                        {
                                            Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Rename default folder: '" + folderOutlook.DisplayPath + "' to '" + folderServer.DisplayPath + "' in Outlook!");
                                            return false;
                                        }
                                    }

                                    if (!m_outlook.EmptyFolderFromId(folderOutlook.OutlookId))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Emptying default folder: '" + folderOutlook.DisplayPath + "' in Outlook!");
                                        return false;
                                    }
                                    DeleteDBFolder(folderOutlook);
                                    changed = true;
                                    break;
                                }
                                else
                                {
                                    // The server default is paired with another Outlook folder, so
                                    // the two Outlook names are swapped through a free temporary
                                    // name. For example, Outlook "Junk" is paired with server
                                    // "Spam", which is paired with Outlook "Spam". Then "Spam"
                                    // becomes "_Spam", "Junk" becomes "Spam", and "_Spam" becomes
                                    // "Junk". Both are emptied and both rows dropped for
                                    // re-pairing.
                                    colectPath = "_" + folderServer.DisplayName;
                                    // Adds one more underscore until the path is unused, for
                                    // example "__Spam" when "_Spam" exists.
                                    while (m_outlookStatePathHash.ContainsKey(colectPath.ToLower()))
                                    {
                                        colectPath = "_" + colectPath;
                                    }

                                    if (!m_outlook.RenameFolderFromId(folderLast.OutlookId, colectPath))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Rename default folder: '" + folderLast.DisplayPath + "' to '" + colectPath + "' in Outlook!");
                                        return false;
                                    }

                                    if (!m_outlook.RenameFolderFromId(folderOutlook.OutlookId, folderServer.DisplayName))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Rename default folder: '" + folderOutlook.DisplayPath + "' to '" + folderServer.DisplayPath + "' in Outlook!");
                                        return false;
                                    }

                                    if (!m_outlook.RenameFolderFromId(folderLast.OutlookId, folderOutlook.DisplayName))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Rename default folder: '" + colectPath + "' to '" + folderOutlook.DisplayPath + "' in Outlook!");
                                        return false;
                                    }

                                    if (!m_outlook.EmptyFolderFromId(folderOutlook.OutlookId))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Emptying default folder: '" + folderOutlook.DisplayPath + "' in Outlook!");
                                        return false;
                                    }

                                    if (!m_outlook.EmptyFolderFromId(folderLast.OutlookId))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Default folders sync: Emptying collision folder: '" + folderServer.DisplayPath + "' in Outlook!");
                                        return false;
                                    }

                                    DeleteDBFolder(folderOutlook);
                                    DeleteDBFolder(folderLast);
                                    changed = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            while (changed);

            return true;
        }

        /// <summary>
        /// Runs the non-default passes in a fixed order: deletions first, then additions and moves
        /// from each side. The side applied first claims contested paths, and the other side's
        /// colliding folders are renamed or deleted. The method returns false on error or abort,
        /// and calls DeleteEmptyFolderGroups only after every pass succeeds.
        /// </summary>
        private bool SyncNonDefaultFolders()
        {
            bool serverChange, outlookChange, updateCollision;
            serverChange = false;
            outlookChange = false;
            updateCollision = false;

            Logger.Instance.WriteLog("Folder sync: Non default folders sync started: " + (m_serverWins ? "Server" : "Client") + " wins!");

            // get all states
            if (!GetLastState() || !GetServerState() || !GetOutlookState())
            {
                return false;
            }

            Logger.Instance.WriteLog("Folder sync: Deleted folders sync started!");
            // sync deleted non-default folders - backward sync
            serverChange = false;
            outlookChange = false;
            // Deletions run before additions so that a folder removed on one side is removed on
            // the other, and not recreated from the copy that still exists.
            if (!SyncDeletedFolders(ref serverChange, ref outlookChange))
            {
                return false;
            }

            // update if there were any changes
            if (serverChange || outlookChange)
            {
                // The rows always change after a deletion; each side is reread only when that side
                // changed.
                if (!GetLastState())
                {
                    return false;
                }
                if (serverChange && !GetServerState())
                {
                    return false;
                }
                if (outlookChange && !GetOutlookState())
                {
                    return false;
                }
            }

            // Server first: its additions and moves reach Outlook before any Outlook change is
            // sent to the server.
            if (m_serverWins)
            {
                Logger.Instance.WriteLog("Folder sync: Server added folders sync started!");
                m_serverStateTree.Log("KIM folder: ");
                // sync only server added and updated folders
                do
                {
                    outlookChange = false;
                    updateCollision = false;
                    // Repeats while a new server folder hit a hidden Outlook path. That folder has
                    // been renamed on the server, so the server state is reread and the pass runs
                    // again.
                    if (!SyncServerAddedFolders(m_serverStateTree, false, ref outlookChange, ref updateCollision))
                    {
                        return false;
                    }

                    // update if there were any changes
                    if (outlookChange)
                    {
                        if (!GetLastState() || !GetOutlookState())
                        {
                            return false;
                        }
                    }

                    if (updateCollision && !GetServerState())
                    {
                        return false;
                    }
                }
                while (updateCollision);

                Logger.Instance.WriteLog("Folder sync: Server updated folders sync started!");
                outlookChange = false;
                // Needs every server folder to have a row, which the added pass just ensured.
                if (!SyncServerUpdatedFolders(m_serverStateTree, ref outlookChange))
                {
                    return false;
                }

                // update if there were any changes
                if (outlookChange)
                {
                    if (!GetLastState() || !GetOutlookState())
                    {
                        return false;
                    }
                }
            }

            Logger.Instance.WriteLog("Folder sync: Client added folders sync started!");
            serverChange = false;
            outlookChange = false;
            // Walks the Outlook tree, sends new Outlook folders to the server and adds their rows,
            // or deletes them from Outlook where the parent does not allow adding.
            if (!SyncClientAddedFolders(m_outlookStateTree, false, ref serverChange, ref outlookChange))
            {
                return false;
            }

            // update if there were any changes
            if (serverChange)
            {
                // Rows are reread together with the server, because the added pass wrote new
                // pairings.
                if (!GetServerState() || !GetLastState())
                {
                    return false;
                }
                serverChange = false;
            }

            if (outlookChange)
            {
                if (!GetOutlookState())
                {
                    return false;
                }
                outlookChange = false;
            }

            do
            {
                Logger.Instance.WriteLog("Folder sync: Client updated folders sync started!");
                updateCollision = false;
                // Sends Outlook renames and moves to the server. A change on either side rereads
                // that side before the next step.
                if (!SyncClientUpdatedFolders(m_outlookStateTree, ref serverChange, ref outlookChange, ref updateCollision))
                {
                    return false;
                }

                // update if there were any changes
                if (serverChange || updateCollision)
                {
                    if (!GetServerState() || !GetLastState())
                    {
                        return false;
                    }
                    serverChange = false;
                }

                if (outlookChange)
                {
                    if (!GetOutlookState())
                    {
                        return false;
                    }
                    outlookChange = false;
                }
            } while (updateCollision);

            // Client first: the server passes run last, and they see the server state as already
            // updated by Outlook's changes.
            if (!m_serverWins)
            {
                Logger.Instance.WriteLog("Folder sync: Server added folders sync started!");
                // sync only server added and updated folders
                do
                {
                    outlookChange = false;
                    updateCollision = false;
                    if (!SyncServerAddedFolders(m_serverStateTree, false, ref outlookChange, ref updateCollision))
                    {
                        return false;
                    }

                    // update if there were any changes
                    if (outlookChange)
                    {
                        if (!GetLastState() || !GetOutlookState())
                        {
                            return false;
                        }
                    }

                    if (updateCollision && !GetServerState())
                    {
                        return false;
                    }
                }
                while (updateCollision);

            Logger.Instance.WriteLog("Folder sync: Server updated folders sync started!");
                if (!SyncServerUpdatedFolders(m_serverStateTree, ref outlookChange))
                {
                    return false;
                }
            }

            // Runs only after every pass succeeded.
            ServiceProvider.Instance.GuiProvider.DeleteEmptyFolderGroups();

            return true;
        }

        /// <summary>
        /// Only folders with an owner get a folder group in the interface.
        /// </summary>
        private void AddFolderToGroup(Folder folder)
        {
            if (!String.IsNullOrEmpty(folder.Owner))
            {
                ServiceProvider.Instance.GuiProvider.AddFolderGroup(folder);
            }
        }

        //sync both sides - change on outlook state and set flag if there is a change in other states
        private bool SyncServerAddedFolders(Folder folder, bool syncAllSubFolders, ref bool outlookChange, ref bool hiddenFolderCollision)
        {
            // Walks the server tree from parents to children. Each server folder with no row is
            // matched to an existing Outlook folder on the same path or created in Outlook, and
            // then recorded. Known folders only get their OutlookId, which their children need. A
            // hidden-path collision stops the whole walk so the caller can reread the server.
            Folder lastFolder, outlookFolder;
            string findFolder;
            bool changeFound;
            bool childSyncAllSubFolders;
            foreach (Folder f in folder.Subfolders())
            {
                if (IsAborting)
                {
                    Logger.Instance.WriteLog("ABORT: Folder sync: Server added folders sync!");
                    return false;
                }
                // A server folder with no row is new since the last sync.
                if (!m_lastStateServerHash.TryGetValue(f.FolderId, out lastFolder))// folder = added in server (!lastServerStateFolder)
                {
                    // The name is taken by a hidden Outlook folder, so the server folder is
                    // renamed instead, for example "Notes" to "Notes (1)". The walk unwinds so the
                    // caller rereads the server and runs again.
                    if (m_hiddenFoldersPathHash.ContainsKey(f.OutlookDisplayPath.ToLower()))
                    {
                        if (!RenameCollisionFolder(f, Client.Zaltavex, "add", false))
                            return false;
                        hiddenFolderCollision = true;

                        return true;
                    }

                    // A new default folder other than Quarantine cannot be placed here and fails
                    // the pass.
                    if (f.IsDefault && f.DefaultFolderType != DefaultFolderType.QUARANTINE)
                    {
                        Logger.Instance.WriteLog("ERROR: Folder sync: Server added folders sync: Collision detected: New default folder '" + f.DisplayPath + "' detected in server!");
                        return false;
                    }


                    // The parent's OutlookId was set earlier in this walk, before recursing into
                    // the parent. A parent created in this walk is found because its new entry id
                    // was added to the id dictionary.
                    if (f.Parent != null)
                    {
                        if (!m_outlookStateIdHash.TryGetValue(f.Parent.OutlookId, out outlookFolder))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Server added folders sync: Collision detected: Can not find folder with id = " + f.Parent.OutlookId + " in Outlook!");
                            return false;
                        }

                        // The Outlook path is built from the parent's actual Outlook path, which
                        // can differ from the server path through renames or owner suffixes.
                        findFolder = outlookFolder.DisplayPath + "/" + f.OutlookDisplayName;
                    }
                    else
                    {
                        findFolder = f.OutlookDisplayName;
                    }

                    changeFound = false;
                    if (m_outlookStatePathHash.TryGetValue(findFolder.ToLower(), out outlookFolder))
                    {
                        // The Outlook folder on that path already belongs to another pairing, so
                        // it is renamed away and a new Outlook folder is created.
                        if (m_lastStateOutlookHash.ContainsKey(outlookFolder.OutlookId))
                        {
                            if (!RenameCollisionFolder(outlookFolder, Client.Outlook, "add", true))
                                return false;
                        }
                        else
                        {
                            // Types match, or the Outlook folder is plain MAIL and the server
                            // folder is Quarantine or Archive; any other type mismatch renames the
                            // Outlook folder away.
                            if (outlookFolder.DefaultFolderType != f.DefaultFolderType && !((outlookFolder.DefaultFolderType == DefaultFolderType.MAIL)
                                && (f.DefaultFolderType == DefaultFolderType.QUARANTINE || f.DefaultFolderType == DefaultFolderType.ARCHIVE)))
                            {
                                if (!RenameCollisionFolder(outlookFolder, Client.Outlook, "add", true))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Adopts the existing Outlook folder. The path lookup ignores case
                                // but this comparison does not, so server "Reports" renames
                                // Outlook "reports".
                                if (f.OutlookDisplayName != outlookFolder.DisplayName)
                                {
                                    if (!m_outlook.RenameFolderFromId(outlookFolder.OutlookId, f.OutlookDisplayName))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Server added folders sync: Unable rename folder '" + outlookFolder.DisplayPath + "' to '" + findFolder + "' in Outlook!");
                                        return false;
                                    }
                                    Logger.Instance.WriteLog("Folder sync: Server added folders sync: Rename folder '" + outlookFolder.DisplayPath + "' to '" + findFolder + "' in Outlook.");
                                }

                                f.OutlookId = outlookFolder.OutlookId;
                                changeFound = true;
                            }
                        }
                    }

                    if (!changeFound)
                    {
                        // A null parent OutlookId creates the folder at the top level. A null
                        // result means the folder could not be created; the user is told and the
                        // pass fails.
                        string entryId = m_outlook.AddFolderFromId(f.Parent != null ? f.Parent.OutlookId : null, f.OutlookDisplayName, f.DefaultFolderType);
                        if (entryId == null)
                        {
                            m_loader.ShowMessageBox(Setup.Core.Localizer.Instance.GetText("READONLY_REVERT_WARNING_CAPTION"), String.Format(Setup.Core.Localizer.Instance.GetText("SERVER_ADD_FOLDER_WARNING"), f.OutlookDisplayPath));
                            Logger.Instance.WriteLog("ERROR: Folder sync: Server added folders sync: Unable add folder '" + findFolder + "' to Outlook!");
                            return false;
                        }

                        Logger.Instance.WriteLog("Folder sync: Server added folders sync: Add folder '" + findFolder + "' to Outlook.");
                        f.OutlookId = entryId;
                        // Registered under its new entry id so that its children can find it as
                        // their parent in this same walk.
                        m_outlookStateIdHash.Add(entryId, f);

                        AddFolderToGroup(f);
                    }

                    // A new folder inherits the parent's automatic-sync state and is marked before
                    // its row is written.
                    childSyncAllSubFolders = syncAllSubFolders;
                    if (childSyncAllSubFolders)
                        f.IsAutomaticallySynchronized = true;

                    if (!m_database.AddFolder(f))
                    {
                        Logger.Instance.WriteLog("ERROR: Folder sync: Server added folders sync: Unable add folder '" + f.DisplayPath + "' to DB!");
                        return false;
                    }
                    outlookChange = true;
                }
                else
                {
                    // Known folder: children reach Outlook through this OutlookId.
                    f.OutlookId = lastFolder.OutlookId;
                    // Sync-all passes to children only when this folder is automatically
                    // synchronized, and either it or its parent syncs all subfolders.
                    childSyncAllSubFolders = lastFolder.IsAutomaticallySynchronized && (lastFolder.SyncAllSubFolders || syncAllSubFolders);
                }

                //Try sync subfolder others
                if (!SyncServerAddedFolders(f, childSyncAllSubFolders, ref outlookChange, ref hiddenFolderCollision))
                {
                    return false;
                }

                // Stops at this level too once a deeper level found a hidden-path collision.
                if (hiddenFolderCollision)
                {
                    return true;
                }
            }

            return true;
        }

        //sync both sides
        private bool SyncServerUpdatedFolders(Folder folder, ref bool outlookChange)
        {
            // Walks the server tree from parents to children and moves or renames paired Outlook
            // folders whose server path changed since the last sync. Every server folder must
            // already have a row. Default folders other than Quarantine are not moved, but their
            // children are still walked.
            Folder lastFolder, outlookFolder;
            string findFolder, parentOutlookId;
            foreach (Folder f in folder.Subfolders())
            {
                if (IsAborting)
                {
                    Logger.Instance.WriteLog("ABORT: Folder sync: Server updated folders sync!");
                    return false;
                }

                if (!m_lastStateServerHash.TryGetValue(f.FolderId, out lastFolder))
                {
                    Logger.Instance.WriteLog("ERROR: Folder sync: Server updated folders sync: Collision detected: New folder '" + f.DisplayPath + "' detected in server!");
                    return false;
                }

                // Children use this OutlookId to resolve their Outlook parent.
                f.OutlookId = lastFolder.OutlookId;
                if (!f.IsDefault || f.DefaultFolderType == DefaultFolderType.QUARANTINE)
                {
                    if (f.OutlookDisplayPath != lastFolder.OutlookDisplayPath)// lastFolder = folder move or rename or both move and rename
                    {
                        // The target path uses the parent's actual Outlook path, found by the
                        // OutlookId set when the parent was visited.
                        if (f.Parent != null)
                        {
                            parentOutlookId = f.Parent.OutlookId;
                            if (!m_outlookStateIdHash.TryGetValue(f.Parent.OutlookId, out outlookFolder))
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Server updated folders sync: Collision detected: Can not find Outlook parent folder with id = " + f.Parent.OutlookId + " for folder '" + f.DisplayPath + "' in server!");
                                return false;
                            }
                            findFolder = outlookFolder.DisplayPath + "/" + f.OutlookDisplayName;
                        }
                        else
                        {
                            parentOutlookId = null;
                            findFolder = f.OutlookDisplayName;
                        }

                        // Another Outlook folder already on the target path is renamed with a
                        // suffix, and the path dictionary is updated for the lookups that follow.
                        if (m_outlookStatePathHash.TryGetValue(findFolder.ToLower(), out outlookFolder) && outlookFolder.OutlookId != lastFolder.OutlookId)
                        {
                            if (!RenameCollisionFolder(outlookFolder, Client.Outlook, "update", true))
                                return false;
                        }
                        // The paired Outlook folder is found by the entry id from its row.
                        if (!m_outlookStateIdHash.TryGetValue(lastFolder.OutlookId, out outlookFolder))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Server updated folders sync: Collision detected: Unable rename folder !");
                            return false;
                        }
                        // Outlook is changed only when the paired folder is not already on the
                        // target path. Either way, the row is rewritten below.
                        if (f.OutlookDisplayPath != outlookFolder.DisplayPath)
                        {
                            // Renamed in place first, then moved under the new parent; a null
                            // parent id moves it to the top level.
                            if (f.OutlookDisplayName != outlookFolder.DisplayName)
                            {
                                if (!m_outlook.RenameFolderFromId(outlookFolder.OutlookId, f.OutlookDisplayName))
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Server updated folders sync: Unable rename folder '" + outlookFolder.DisplayPath + "' to '.../" + f.OutlookDisplayName + "' in Outlook!");
                                    return false;
                                }
                            }

                            if (!m_outlook.MoveFolderFromId(outlookFolder.OutlookId, parentOutlookId))
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Server updated folders sync: Unable rename folder '" + outlookFolder.DisplayPath + "' to '" + findFolder + "' in Outlook!");
                                return false;
                            }
                            Logger.Instance.WriteLog("Folder sync: Server updated folders sync: Rename folder '" + outlookFolder.DisplayPath + "' to '" + findFolder + "' in Outlook.");

                            // Re-keys the folder and every Outlook path beneath it, so children
                            // visited next find their new parent path.
                            UpdateFolders(outlookFolder.DisplayPath, findFolder, Client.Outlook);
                        }
                        if (!m_database.RenameFolder(f, true))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Server updated folders sync: Unable rename folder '" + f.DisplayPath + "' in DB!");
                            return false;
                        }
                        outlookChange = true;
                    }
                }

                if (!SyncServerUpdatedFolders(f, ref outlookChange))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Renames a folder on one side to the first free " (n)" name on its level. Any existing "
        /// (k)" suffix is dropped first, so numbering restarts at 1. With hashUpdate, the path
        /// dictionary and the folder's path and name follow the rename. Otherwise the caller must
        /// reread that side.
        /// </summary>
        private bool RenameCollisionFolder(Folder folder, Client clientType, string action, bool hashUpdate)
        {
            Dictionary<string, Folder> pathHash;
            string basePath, collisionDPath, correctFolder;
            int collisionIndex = 0;

            if (clientType == Client.Zaltavex)
            {
                pathHash = m_serverStatePathHash;
            }
            else
            {
                pathHash = m_outlookStatePathHash;
            }

            // Matches names ending in a space, then a positive number without a leading zero in
            // parentheses. "Work (2)" becomes base "Work", while "Work (02)" and "Work(2)" keep
            // their full name.
            if (System.Text.RegularExpressions.Regex.IsMatch(folder.DisplayName, @"^.* \([1-9][0-9]*\)$"))
            {
                basePath = folder.DisplayPath.Substring(0, folder.DisplayPath.LastIndexOf('(') - 1);
                correctFolder = folder.DisplayName.Substring(0, folder.DisplayName.LastIndexOf('(') - 1);
            }
            else
            {
                basePath = folder.DisplayPath;
                correctFolder = folder.DisplayName;
            }

            // Tries suffixes 1, 2, 3 and so on against the lowercased path dictionary. For
            // example, with "work (1)" taken, "Work" becomes "Work (2)".
            do
            {
                collisionIndex++;
                collisionDPath = basePath + " (" + collisionIndex.ToString() + ")";
            }
            while (pathHash.ContainsKey(collisionDPath.ToLower()));
            correctFolder = correctFolder + " (" + collisionIndex.ToString() + ")";

            // The action word only builds log text with "ed" added, for example "add" gives
            // "added".
            if (clientType == Client.Zaltavex)
            {
                // The server gets the full new path, passed through
                // Conversions.EncodeModifiedBase64.
                if (m_imap.RenameFolder(folder, Conversions.EncodeModifiedBase64(collisionDPath)) != CallResult.OK)
                {
                    Logger.Instance.WriteLog("ERROR: Folder sync: Client " + action + "ed folders sync: Unable rename folder '" + folder.DisplayPath + "' to '" + collisionDPath + "' in server!");
                    return false;
                }
                Logger.Instance.WriteLog("Folder sync: Client " + action + "ed folders sync: Rename folder '" + folder.DisplayPath + "' to '" + collisionDPath + "' in server.");
            }
            else
            {
                // Outlook renames by entry id and takes only the new name, since the folder stays
                // under the same parent.
                if (!m_outlook.RenameFolderFromId(folder.OutlookId, correctFolder))
                {
                    Logger.Instance.WriteLog("ERROR: Folder sync: Server " + action + "ed folders sync: Unable rename folder '" + folder.DisplayPath + "' to '" + collisionDPath + "' in Outlook!");
                    return false;
                }
                Logger.Instance.WriteLog("Folder sync: Server " + action + "ed folders sync: Rename folder '" + folder.DisplayPath + "' to '" + collisionDPath + "' in Outlook.");
            }

            if (hashUpdate)
            {
                pathHash.Remove(folder.DisplayPath.ToLower());
                pathHash.Add(collisionDPath.ToLower(), folder);
                folder.DisplayPath = collisionDPath;
                folder.DisplayName = correctFolder;
            }

            return true;
        }

        //sync both sides
        private bool SyncClientAddedFolders(Folder folder, bool syncAllSubFolders, ref bool serverChange, ref bool outlookChange)
        {
            // Walks the Outlook tree from parents to children. Outlook folders with no row are
            // created on the server, or matched to a server folder on the same path, and recorded.
            // They are removed from Outlook when the parent does not allow adding. Known folders
            // only pass their server ids, rights and share type down to their children.
            Folder lastFolder, collisionFolder;
            bool childSyncAllSubFolders;
            foreach (Folder f in folder.Subfolders())
            {
                if (IsAborting)
                {
                    Logger.Instance.WriteLog("ABORT: Folder sync: Client added folders sync!");
                    return false;
                }

                // An Outlook folder with no row was added or copied in Outlook since the last
                // sync.
                if (!m_lastStateOutlookHash.TryGetValue(f.OutlookId, out lastFolder))// folder = added or copied in Outlook (!lastClientStateFolder)
                {
                    // The parent's rights forbid new folders, so the folder is deleted from
                    // Outlook and its subtree is not walked.
                    if (!folder.CanAddFolder)
                    {
                        if (!m_outlook.DeleteFolder(f.DisplayPath))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Unable delete folder '" + f.DisplayPath + "' from Outlook!");
                            return false;
                        }
                        Logger.Instance.WriteLog("Folder sync: Insufficient access rights: Delete folder '" + f.DisplayPath + "' from Outlook!");

                        outlookChange = true;
                        continue;
                    }

                    if (m_serverStatePathHash.TryGetValue(f.DisplayPath.ToLower(), out collisionFolder))//possible collision with type: case: Outlook has InBox with Drafts subfolder than Server has Inbox without Drafts subfolder then acctually InBox from server becomes DefaultFolderType.MAIL)
                    {
                        // Incompatible types: the server folder is deleted and the Outlook folder
                        // is created in its place. Plain MAIL in Outlook over Quarantine or
                        // Archive on the server counts as compatible.
                        if (collisionFolder.DefaultFolderType != f.DefaultFolderType
                            && !((f.DefaultFolderType == DefaultFolderType.MAIL)
                            && (collisionFolder.DefaultFolderType == DefaultFolderType.QUARANTINE || collisionFolder.DefaultFolderType == DefaultFolderType.ARCHIVE)))
                        {
                            if (m_imap.DeleteFolder(collisionFolder) != CallResult.OK)
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Unable delete folder '" + collisionFolder.DisplayPath + "' from server!");
                                return false;
                            }
                            Logger.Instance.WriteLog("Folder sync: Collision detected: Delete folder '" + collisionFolder.DisplayPath + "' from server!");

                            if (m_imap.CreateFolder(f) != CallResult.OK)
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Unable add folder '" + f.DisplayPath + "' to server!");
                                return false;
                            }
                            Logger.Instance.WriteLog("Folder sync: Add folder '" + f.DisplayPath + "' to server.");
                        }
                        else
                        {
                            // Compatible folder whose Outlook path differs, for example in case
                            // only. It is first renamed to a free underscore-prefixed path, then
                            // to the Outlook folder's full path.
                            if (f.DisplayPath != collisionFolder.OutlookDisplayPath)
                            {
                                string avoidCollision = "_" + collisionFolder.DisplayPath;
                                while (m_serverStatePathHash.ContainsKey(avoidCollision.ToLower()))
                                {
                                    avoidCollision = "_" + avoidCollision;
                                }
                                if (m_imap.RenameFolder(collisionFolder, Conversions.EncodeModifiedBase64(avoidCollision)) != CallResult.OK)
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Unable rename folder '" + collisionFolder.DisplayPath + "' to '" + avoidCollision + "' in server!");
                                    return false;
                                }
                                Logger.Instance.WriteLog("Folder sync: Rename folder '" + collisionFolder.DisplayPath + "' to '" + avoidCollision + "' in server.");
                                if (m_imap.RenameFolder(collisionFolder, f.FullPath) != CallResult.OK)
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Unable rename folder '" + collisionFolder.DisplayPath + "' to '" + f.DisplayPath + "' in server!");
                                    return false;
                                }
                                Logger.Instance.WriteLog("Folder sync: Rename folder '" + collisionFolder.DisplayPath + "' to '" + f.DisplayPath + "' in server.");
                            }

                            // Adopts the server folder's id, and its parent id for the Outlook
                            // parent, instead of creating a new folder.
                            f.FolderId = collisionFolder.FolderId;
                            if (f.Parent != null)
                                f.Parent.FolderId = collisionFolder.ParentFolderId;
                        }
                    }
                    else
                    {
                        // A failed create is shown to the user, and the pass fails.
                        if (m_imap.CreateFolder(f) != CallResult.OK)
                        {
                            m_loader.ShowMessageBox(Setup.Core.Localizer.Instance.GetText("READONLY_REVERT_WARNING_CAPTION"), String.Format(Setup.Core.Localizer.Instance.GetText("CLIENT_ADD_FOLDER_WARNING"), f.DisplayPath));
                            Logger.Instance.WriteLog("ERROR: Folder sync: Unable add folder '" + f.DisplayPath + "' to server!");
                            return false;
                        }
                        Logger.Instance.WriteLog("Folder sync: Add folder '" + f.DisplayPath + "' to server.");
                    }

                    // A new folder takes its rights and share type from its Outlook parent. The
                    // parent got them from its own row or, at the top level, from the root's
                    // Zaltavex share type.
                    f.FolderSessionRights = folder.FolderSessionRights;
                    f.ShareType = folder.ShareType;

                    childSyncAllSubFolders = (syncAllSubFolders);
                    if (childSyncAllSubFolders)
                        f.IsAutomaticallySynchronized = true;

                    if (!m_database.AddFolder(f))
                    {
                        Logger.Instance.WriteLog("ERROR: Folder sync: Unable add folder '" + f.DisplayPath + "' to DB!");
                        return false;
                    }

                    // The server changed, so the caller rereads the server and the rows.
                    serverChange = true;
                }
                else
                {
                    // Known folder: copies the pairing's server side so that children added under
                    // it can resolve their parent.
                    f.FolderId = lastFolder.FolderId;
                    f.FolderSessionRights = lastFolder.FolderSessionRights;
                    f.ShareType = lastFolder.ShareType;
                    childSyncAllSubFolders = (lastFolder.IsAutomaticallySynchronized && (lastFolder.SyncAllSubFolders || syncAllSubFolders));


                }

                if (!SyncClientAddedFolders(f, childSyncAllSubFolders, ref serverChange, ref outlookChange))
                {
                    return false;
                }
            }
            return true;
        }

        private bool SyncClientUpdatedFolders(Folder folder, ref bool serverChange, ref bool outlookChange, ref bool treeCollision)
        {
            // Walks the Outlook tree from parents to children and sends moves and renames of
            // paired, non-default folders to the server. Moves that rights forbid are undone by
            // deleting the folder from Outlook and from the database. Folders without a row are
            // skipped together with their subtree.
            Folder lastFolder, serverFolder;
            string parentFolder = null, destinationChildName = null;

            foreach (Folder f in folder.Subfolders())
            {
                if (IsAborting)
                {
                    Logger.Instance.WriteLog("ABORT: Folder sync: Client updated folders sync!");
                    return false;
                }

                if (m_lastStateOutlookHash.TryGetValue(f.OutlookId, out lastFolder)) // folder = updated by client (!lastClientStateFolder)
                {
                    if (!f.IsDefault)
                    {
                        // The Outlook path differs from the path stored at the last sync, so the
                        // folder was moved, renamed, or both.
                        if (f.DisplayPath != lastFolder.OutlookDisplayPath)// lastFolder = folder move or rename or both move and rename
                        {
                            if (lastFolder.ShareType == ShareType.SharedByZaltavex || lastFolder.ShareType == ShareType.SharedByOutlook)
                            {
                                // Moving a shared BASE folder is undone by deleting it from
                                // Outlook and removing its rows.
                                if (lastFolder.DefaultFolderType == DefaultFolderType.BASE)//BASE type folders on share are shared folders by server => do not allow Outlook users to move them
                                {
                                    if (!m_outlook.DeleteFolder(f.DisplayPath))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Client updated folders sync: Unable delete folder '" + f.DisplayPath + "' from Outlook!");
                                        return false;
                                    }
                                    if (!DeleteDBFolder(f))
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Client updated folders sync: Unable delete folder '" + f.DisplayPath + "' from DB!");
                                        return false;
                                    }
                                    Logger.Instance.WriteLog("Folder sync: Client updated folders sync: Insufficient access rights: Delete folder '" + f.DisplayPath + "' from Outlook!");
                                    outlookChange = true;
                                    continue;
                                }
                            }

                            f.FolderId = lastFolder.FolderId;
                            if (f.Parent != null)
                            {
                                // The parent part of the new Outlook path is looked up among the
                                // server paths. If it is not there, the folder is only logged and
                                // skipped.
                                m_outlook.GetParentChildFolderName(f.DisplayPath, out parentFolder, out destinationChildName);
                                if (!m_serverStatePathHash.TryGetValue(parentFolder.ToLower(), out serverFolder))
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Client updated folders sync: Cannot find parent folder '" + parentFolder + "' in server for folder '" + f.DisplayPath + "' in Outlook!");
                                    continue;
                                }
                                // Copies the server parent's id, share type and rights so the
                                // rights check below sees the target parent.
                                f.Parent.FolderId = serverFolder.FolderId;
                                f.Parent.ShareType = serverFolder.ShareType;
                                f.Parent.FolderSessionRights = serverFolder.FolderSessionRights;
                            }

                            // A move needs rights to add folders in the target parent and to
                            // delete the folder from its old place; otherwise the Outlook copy and
                            // its rows are removed.
                            if ((f.Parent != null && !f.Parent.CanAddFolder) || !lastFolder.CanDeleteFolder)
                            {
                                if (!m_outlook.DeleteFolder(f.DisplayPath))
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Client updated folders sync: Unable delete folder '" + f.DisplayPath + "' from Outlook!");
                                    return false;
                                }
                                if (!DeleteDBFolder(f))
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Client updated folders sync: Unable delete folder '" + f.DisplayPath + "' from DB!");
                                    return false;
                                }
                                Logger.Instance.WriteLog("Folder sync: Client updated folders sync: Insufficient access rights: Delete folder '" + f.DisplayPath + "' from Outlook!");
                                outlookChange = true;
                                continue;
                            }

                            // A different server folder already on the new path is deleted from
                            // the server so the rename can take its place.
                            if (m_serverStatePathHash.TryGetValue(f.DisplayPath.ToLower(), out serverFolder) && serverFolder.FolderId != lastFolder.FolderId)//Collision similar to AB tree move
                            {
                                if (m_imap.DeleteFolder(serverFolder) != CallResult.OK)
                                {
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Unable delete folder '" + serverFolder.DisplayPath + "' from server!");
                                    return false;
                                }
                                Logger.Instance.WriteLog("Folder sync: Collision detected: Delete folder '" + serverFolder.DisplayPath + "' from server!");
                            }
                            // The paired server folder is found by the FolderId from the row.
                            if (!m_serverStateIdHash.TryGetValue(lastFolder.FolderId, out serverFolder))
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Unable rename folder !");
                                return false;
                            }
                            // Paths are compared ignoring case but names exactly, so a rename that
                            // only changes case still reaches the server.
                            if ((serverFolder.OutlookDisplayPath.ToLower() != f.DisplayPath.ToLower())
                                 || (serverFolder.OutlookDisplayName != f.OutlookDisplayName))
                            {
                                // Kept because the log line and UpdateFolders below need the path
                                // as it was before the rename.
                                string serverOldPath = serverFolder.DisplayPath;

                                if (m_imap.RenameFolder(serverFolder, f.FullPath) != CallResult.OK)
                                {
                                    m_loader.ShowMessageBox(Setup.Core.Localizer.Instance.GetText("READONLY_REVERT_WARNING_CAPTION"), String.Format(Setup.Core.Localizer.Instance.GetText("CLIENT_RENAME_FOLDER_WARNING"), serverFolder.DisplayPath, f.DisplayPath));
                                    Logger.Instance.WriteLog("ERROR: Folder sync: Unable rename folder '" + serverFolder.DisplayPath + "' to '" + f.DisplayPath + "' in server!");
                                    return false;
                                }

                                Logger.Instance.WriteLog("Folder sync: Rename folder '" + serverOldPath + "' to '" + f.DisplayPath + "' in server.");
                                // Re-keys the renamed folder and every server path beneath it, so
                                // later lookups in this walk find them under the new path.
                                UpdateFolders(serverOldPath, f.DisplayPath, Client.Zaltavex);
                            }

                            if (!m_database.RenameFolder(f, false))
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Unable update folder '" + f.DisplayPath + "' in DB!");
                                return false;
                            }
                            serverChange = true;
                        }
                    }

                    // Recursion happens only for folders with a row. A folder skipped or deleted
                    // above is not walked.
                    if (!SyncClientUpdatedFolders(f, ref serverChange, ref outlookChange, ref treeCollision)) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves the dictionary entries for oldPath and everything beneath it to newPath, and
        /// rewrites each folder's DisplayPath. For example, with old "A/B" and new "C/D", "A/B/x"
        /// becomes "C/D/x". Matching needs a "/" after oldPath, so "A/Bee" is left alone.
        /// </summary>
        private void UpdateFolders(string oldPath, string newPath, Client clientType)
        {
            Dictionary<string, Folder> pathHash = new Dictionary<string, Folder>();
            Dictionary<string, Folder> collisionHash = new Dictionary<string, Folder>();
            string oldPathLowered = oldPath.ToLower();
            if (clientType == Client.Zaltavex)
            {
                pathHash = m_serverStatePathHash;
            }
            else
            {
                pathHash = m_outlookStatePathHash;
            }

            // Matches are collected first, because the dictionary cannot change while it is
            // enumerated.
            foreach (KeyValuePair<string, Folder> kvp in pathHash)
            {
                if (kvp.Key == oldPathLowered || kvp.Key.StartsWith(oldPathLowered + "/"))
                {
                    collisionHash.Add(kvp.Key, kvp.Value);
                }
            }

            string newHashKeyPath;
            foreach (KeyValuePair<string, Folder> kvp in collisionHash)
            {
                if (kvp.Key == oldPathLowered)
                {
                    kvp.Value.DisplayPath = newPath;
                }
                else
                {
                    // Keeps the part after the old prefix; the cut uses oldPath's length, which
                    // equals the length of its lowercased key.
                    kvp.Value.DisplayPath = newPath + kvp.Value.DisplayPath.Substring(oldPath.Length);
                }
                pathHash.Remove(kvp.Key);
                newHashKeyPath = kvp.Value.DisplayPath.ToLower();
                // An entry already on the new key is replaced by the moved folder.
                if (pathHash.ContainsKey(newHashKeyPath))
                {
                    pathHash.Remove(newHashKeyPath);
                }
                pathHash.Add(newHashKeyPath, kvp.Value);
            }
        }

        //sync both sides
        private bool SyncDeletedFolders(ref bool serverChange, ref bool outlookChange)
        {
            // Finds folders that have a row but are gone from one side, and removes them from the
            // other side and from the database. Server deletions reach Outlook without asking.
            // Outlook deletions reach the server after a question, unless the folder was inside
            // the Bin.
            Folder lastFolder, serverFolder, outlookFolder;
            foreach (KeyValuePair<string, Folder> kvp in m_lastStateServerHash)
            {
                if (IsAborting)
                {
                    Logger.Instance.WriteLog("ABORT: Folder sync: Deleted folders sync!");
                    return false;
                }

                lastFolder = kvp.Value;
                // Rows removed earlier in this loop, together with a deleted subtree, are no
                // longer in the Outlook hash and are skipped here.
                if (m_lastStateOutlookHash.ContainsKey(lastFolder.OutlookId))   // LS foldert also in Outlook state
                {
                    if (!m_serverStateIdHash.TryGetValue(lastFolder.FolderId, out serverFolder))  // LC folder deleted from server
                    {
                        // A missing default folder other than Quarantine ends the whole pass with
                        // success, and the remaining rows are not checked.
                        if (lastFolder.IsDefault && lastFolder.DefaultFolderType != DefaultFolderType.QUARANTINE)
                        {
                            return true;// it is unexpected situation, backward sync is not needed 
                        }

                        // Deleting the Outlook folder also drops the rows of its whole Outlook
                        // subtree. If Outlook no longer has the folder either, only this row is
                        // deleted.
                        if (m_outlookStateIdHash.TryGetValue(lastFolder.OutlookId, out outlookFolder))
                        {
                            if (!m_outlook.DeleteFolderFromId(lastFolder.OutlookId))// delete from both sides (that's the best we can do)
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Deleted folders fync: Unable delete folder '" + outlookFolder.DisplayPath + "' from Outlook!");
                                return false;
                            }
                            Logger.Instance.WriteLog("Folder sync: Deleted folders fync: Delete folder '" + outlookFolder.DisplayPath + "' from Outlook!");
                            if (!DeleteDBFolder(outlookFolder.DisplayPath, Client.Outlook))
                            {
                                return false;
                            }
                        }
                        else if (!m_database.DeleteFolder(lastFolder))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder Sync/Deleted Folders Sync: Unable delete folder '" + lastFolder.DisplayPath + "' from DB!");
                            return false;
                        }
                        outlookChange = true;
                    }
                    else
                    {
                        // The folder is still on the server but not in Outlook's tree.
                        if (!m_outlookStateIdHash.ContainsKey(lastFolder.OutlookId))
                        {
                            // If the entry id still resolves in Outlook, the folder was only
                            // missing from the scan. The pass stops rather than deleting it on the
                            // server.
                            if (m_outlook.CheckFolderFromId(lastFolder.OutlookId))
                            {
                                Logger.Instance.WriteLog("ERROR: Folder Sync/Deleted Folders Sync: Problem with folder '" + lastFolder.DisplayPath + "' detection in Outlook!");
                                return false;
                            }
                            // Without delete rights, or when the user declines, the server folder
                            // stays. Its rows are still dropped below, so the server added pass
                            // recreates it in Outlook.
                            if (serverFolder.CanDeleteFolder)
                            {
                                Folder parentFolder = m_database.GetParentBaseFolder(lastFolder); // folder getting deleted from trash that handles deletion of subfolders
                                DialogResult dialogResult = DialogResult.OK;
                                // A folder deleted from the Bin is removed from the server without
                                // asking.
                                if (parentFolder == null || parentFolder.DefaultFolderType != DefaultFolderType.BIN)
                                {
                                    dialogResult = m_loader.AskQuestion(Setup.Core.Localizer.Instance.GetText("READONLY_REVERT_WARNING_CAPTION"), String.Format(Setup.Core.Localizer.Instance.GetText("SERVER_DELETE_FOLDER_WARNING"), serverFolder.DisplayName));
                                    if (dialogResult != DialogResult.OK)
                                    {
                                        Logger.Instance.WriteLog("User choosed to not delete folder from server");
                                    }
                                    else
                                    {
                                        Logger.Instance.WriteLog("User choosed to delete folder from server");
                                    }
                                }
                                else
                                {
                                    Logger.Instance.WriteLog("folder was deleted from trash, user was not asked");
                                }
                                if (dialogResult == DialogResult.OK)
                                {
                                    if (m_imap.DeleteFolder(serverFolder) != CallResult.OK)
                                    {
                                        Logger.Instance.WriteLog("ERROR: Folder sync: Deleted folders sync: Unable delete folder '" + serverFolder.DisplayPath + "' from server!");
                                        return false;
                                    }
                                    Logger.Instance.WriteLog("Folder sync: Deleted folders sync: Delete folder '" + serverFolder.DisplayPath + "' from server!");
                                }
                            }
                            // Drops the rows of the server folder and its server subtree, whether
                            // or not the server copy was deleted.
                            if (!DeleteDBFolder(serverFolder.DisplayPath, Client.Zaltavex))
                            {
                                return false;
                            }
                            serverChange = true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the database rows of every folder at path or below it in the chosen side's path
        /// dictionary, stopping at the first failure. Each deleted row is also removed from the
        /// Outlook last-state hash, which SyncDeletedFolders checks to skip rows already handled.
        /// </summary>
        private bool DeleteDBFolder(string path, Client clientType)//delete all folders on path and subtree from DB because of Outlook path change
        {
            Dictionary<string, Folder> pathHash;
            string pathLowered = path.ToLower();
            if (clientType == Client.Zaltavex)
            {
                pathHash = m_serverStatePathHash;
            }
            else
            {
                pathHash = m_outlookStatePathHash;
            }

            Folder lastFolder;

            foreach (KeyValuePair<string, Folder> kvp in pathHash)
            {
                // Matching needs a "/" after the path, so "Inbox/Old" does not match
                // "Inbox/Older".
                if (kvp.Key == pathLowered || kvp.Key.StartsWith(pathLowered + "/"))
                {
                    if (clientType == Client.Zaltavex)
                    {
                        if (m_lastStateServerHash.TryGetValue(kvp.Value.FolderId, out lastFolder))
                        {
                            if (!m_database.DeleteFolder(lastFolder))
                            {
                                Logger.Instance.WriteLog("ERROR: Folder sync: Deleted folders sync: Unable delete folder '" + kvp.Value.DisplayPath + "' from DB!");
                                return false;
                            }
                            m_lastStateOutlookHash.Remove(lastFolder.OutlookId);
                        }
                    }
                    else if (m_lastStateOutlookHash.TryGetValue(kvp.Value.OutlookId, out lastFolder))
                    {
                        if (!m_database.DeleteFolder(lastFolder))
                        {
                            Logger.Instance.WriteLog("ERROR: Folder sync: Deleted folders sync: Unable delete folder '" + kvp.Value.DisplayPath + "' from DB!");
                            return false;
                        }
                        m_lastStateOutlookHash.Remove(lastFolder.OutlookId);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the rows of a folder's subtree from the bottom up, the children before the
        /// folder itself, and stops at the first failure.
        /// </summary>
        private bool DeleteDBFolder(Folder folder)//delete all folders on path and subtree from DB because of Outlook path change
        {
            foreach (Folder fld in folder.Subfolders())
            {
                if (!DeleteDBFolder(fld)) return false;
            }
            if (!m_database.DeleteFolder(folder)) return false;
            return true;
        }

        /// <summary>
        /// Module name under which this class is identified.
        /// </summary>
        public string Name
        {
            get
            {
                return "FolderSync";
            }
        }

        /// <summary>
        /// Set to true when Start begins and back to false on each of its returns.
        /// </summary>
        public bool IsRunning
        {
            get;
            private set;
        }

        /// <summary>
        /// Polled once per folder by the sync passes; once set, the running pass returns false and
        /// Start treats the stop as an abort.
        /// </summary>
        public bool IsAborting
        {
            get;
            private set;
        }

        /// <summary>
        /// Only requests the stop: the running pass ends at its next folder, not at once.
        /// </summary>
        public void Stop()
        {
            IsAborting = true;
        }
    }
}
