/*
 * Wraps the Outlook folder operations an add-in needs: finding folders by entry ID or by a
 * slash-separated path, creating, renaming, moving, emptying and deleting them, switching the
 * address-book flag, and building an in-memory Folder tree of the default store. Most calls go
 * through the RDO session from RdoSessionManager, while the tree walk, default-folder discovery
 * and bulk item removal use the Outlook object model reached through RootObjectsManagerOOM.
 * GetFolders runs GetDefaultFolders before walking the tree, because GetSubfolders and
 * DeleteFolder look names up in the m_defaultFolders map it fills. Path lookups treat the
 * top-level segment "INBOX" as the store's Inbox whatever its display name. Most methods release
 * the COM folders they obtain in finally blocks, while folders returned to a caller become the
 * caller's to release.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Redemption;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Acts as an add-in module through IModule (Name, IsAborting, Stop) and as IDisposable.
    /// Instance methods share the default-folder map, and static methods reach the RDO session
    /// directly.
    /// </summary>
    public class FolderManager : IModule, IDisposable
    {
        /// <summary>
        /// Static, so a single lock object is shared by every FolderManager instance. The three
        /// static suggestion methods lock on it so their reads and writes of the address-book flag
        /// do not interleave within this process.
        /// </summary>
        private static object m_locker = new object();      
        /// <summary>
        /// Static and reassigned by each constructor call, so all instances share whichever
        /// Application was current at the last construction. EmptyFolder and EmptyFolderFromId use
        /// it to reach Outlook object model Items and Folders collections by entry ID.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.Application m_application;                

        /// <summary>
        /// CreateHiddenFolder writes this tag as a field on a new folder. GetSubfolders reads the
        /// same tag value back through a proptag URL to decide whether a top-level folder should be
        /// left out of the tree.
        /// </summary>
        private const int PR_ATTR_HIDDEN = 0x10F4000B;

        /// <summary>
        /// Exposed as protected so that derived classes can serialize on the same static lock as
        /// the suggestion methods.
        /// </summary>
        protected static object Locker
        {
            get
            {
                return m_locker;
            }
        }      

        /// <summary>
        /// Per-instance logger used by DoLog. Static methods cannot reach it, so they write through
        /// Logger.Instance instead.
        /// </summary>
        private Zaltavex.GarviTra.Log.Logger.Helper m_log = new Zaltavex.GarviTra.Log.Logger.Helper("FolderManager");
        /// <summary>
        /// Maps a default folder's last path segment (for example "Sent Items") to its
        /// DefaultFolderType, with the Inbox always stored under "INBOX". Keys are compared against
        /// Folder.DisplayPath in GetSubfolders and against the requested path in DeleteFolder, so
        /// only top-level paths can ever match. It stays empty until GetDefaultFolders has run.
        /// </summary>
        private Dictionary<String, DefaultFolderType> m_defaultFolders;

        /// <summary>
        /// GetDefaultFolders casts these values straight to OlDefaultFolders, so each number must
        /// equal the matching Outlook constant. Every member has a case in that method's switch,
        /// and a new member without a case would be resolved but never stored.
        /// </summary>
        enum ServerDefaultFolders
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
            olFolderJunk = 23,
            olFolderRssSubscriptions = 25
        }

        /// <summary>
        /// Captures the Outlook Application into the shared static field and starts with an empty
        /// default-folder map. The map is filled later by GetDefaultFolders.
        /// </summary>
        public FolderManager()
        {            
            m_application = RootObjectsManagerOOM.Instance.Application;
            m_defaultFolders = new Dictionary<string, DefaultFolderType>();
        }

        /// <summary>
        /// Sets the folder's address-book flag and returns true when the folder was found and the
        /// assignment went through. The out parameter change reports whether the stored value
        /// actually differed. A missing folder or any exception yields false.
        /// </summary>
        public bool SetFolderShowAsAB(string outlookId, bool value, out bool change)
        {            
            RDOFolder folder = null;
            change = false;

            try
            {
                // A null result means GetFolderFromID failed or found nothing, and the caller gets
                // false with change still false.
                folder = GetFolderFromID(outlookId);

                if (folder == null)
                {
                    return false;
                }

                Zaltavex.GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, string.Format("Folder manager: Set folder show as AB with id={0} from Outlook!", folder.EntryID));

                // The flag is written only when it differs, so change is true only on a real
                // switch. For example, a folder already showing in the address book with value
                // true returns true with change false.
                if (value != folder.ShowAsOutlookAB)
                {                    
                    folder.ShowAsOutlookAB = value;
                    change = true;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                DoLog(LogLevel.WARNING, String.Format("Set folder show as AB {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace)); 
                return false;
            }
            finally
            {
                // The folder was only used inside this method, so it is released on every exit
                // path, including the early null return.
                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }
            }
        }

        /// <summary>
        /// Flips the folder's address-book flag and saves it, looking the folder up by the Folder
        /// object's OutlookId. Failures are logged and swallowed, so the caller cannot tell whether
        /// the switch happened.
        /// </summary>
        public static void SwitchShowInSuggestions(Folder folder)
        {
            RDOFolder rdo_folder = null;
            try
            {
                // Reading the flag, negating it and saving is a read-modify-write. Holding the
                // shared lock keeps two concurrent switches in this process from both reading the
                // same old value.
                lock (Locker)
                {
                    rdo_folder = FolderManager.GetFolderFromID(folder.OutlookId);
                    if (rdo_folder != null)
                    {
                        rdo_folder.ShowAsOutlookAB = !rdo_folder.ShowAsOutlookAB;
                        rdo_folder.Save();
                    }
                    else
                    {
                        Zaltavex.GarviTra.Log.Logger.Instance.WriteLog("Unable to switch suggestions, because folder is null.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any COM or lookup exception ends here and is only logged, so the caller sees no
                // change and no error.
                Zaltavex.GarviTra.Log.Logger.Instance.WriteException("Unable to switch suggestions", ex);   
            }
            finally
            {
                if (rdo_folder != null && Marshal.IsComObject(rdo_folder))
                    Marshal.ReleaseComObject(rdo_folder);
            }
        }
        /// <summary>
        /// Sets the address-book flag to val and saves it under the shared lock. When the lookup
        /// returns null, the property access throws, and the catch logs "Unable to set suggestions"
        /// instead of passing the error to the caller.
        /// </summary>
        public static void SetShowInSuggestionsStatus(Folder folder, bool val)
        {
            RDOFolder rdo_folder = null;
            try
            {
                lock (Locker)
                {
                    rdo_folder = FolderManager.GetFolderFromID(folder.OutlookId);
                    rdo_folder.ShowAsOutlookAB = val;
                    rdo_folder.Save();
                }
            }
            catch (Exception ex)
            {
                Zaltavex.GarviTra.Log.Logger.Instance.WriteException("Unable to set suggestions", ex);   
            }
            finally
            {
                if (rdo_folder != null && Marshal.IsComObject(rdo_folder))
                    Marshal.ReleaseComObject(rdo_folder);
            }
        }

        /// <summary>
        /// Reads the address-book flag under the shared lock. It returns false both when the flag
        /// is off and when the lookup or the read fails, so false alone does not tell the caller
        /// that the folder exists.
        /// </summary>
        public static bool GetShowInSuggestionsStatus(Folder folder)
        {
            bool status = false;
            RDOFolder rdo_folder = null;
            try
            {
                lock (Locker)
                {
                    rdo_folder = FolderManager.GetFolderFromID(folder.OutlookId);
                    status = rdo_folder.ShowAsOutlookAB;
                }
            }
            catch (Exception ex)
            {
                Zaltavex.GarviTra.Log.Logger.Instance.WriteException("Unable to get suggestions", ex);   
            }
            finally
            {
                if (rdo_folder != null && Marshal.IsComObject(rdo_folder))
                    Marshal.ReleaseComObject(rdo_folder);
            }
            return status;
        }

        /// <summary>
        /// Resolves a Folder object to its RDO folder through its OutlookId and returns null for a
        /// null argument. The returned COM object belongs to the caller to release.
        /// </summary>
        public RDOFolder FindFolder(Folder folder)
        {
            RDOFolder rdoFolder = null;

            if (folder != null)
            {
                DoLog(LogLevel.INFORMATION, String.Format("FindFolder by Outlook ID: {0}", folder.Name));
                rdoFolder = GetFolderFromID(folder.OutlookId);
            }

            return rdoFolder;
        }

        /// <summary>
        /// Resolves a slash-separated path such as "Projects/Alpha" starting from the default
        /// store's IPM root. The matched folder is returned to the caller, who must release it.
        /// </summary>
        public RDOFolder FindFolder(string folderName)
        {
            DoLog(LogLevel.INFORMATION, String.Format("FindFolder by name: {0}", folderName));
            RDOFolder rootFolder = GetRoot();
            RDOFolder result = null;

            try
            {
                result = FindFolder(folderName, rootFolder);
                return result;
            }
            finally
            {
                // When folderName is empty, the recursive FindFolder returns the root itself. The
                // result check keeps that case from handing the caller an object that has already
                // been released.
                if (rootFolder != null && rootFolder != result && Marshal.IsComObject(rootFolder))
                {
                    Marshal.ReleaseComObject(rootFolder);
                    rootFolder = null;
                }
            }
        }
                

        /// <summary>
        /// Entry-ID-only lookup. It passes -1, which the two-argument overload turns into "no
        /// flags".
        /// </summary>
        public static RDOFolder GetFolderFromID(
            string entryId
            )
        {
            return GetFolderFromID(entryId, -1);
        }

        /// <summary>
        /// Resolves an entry ID through the RDO session with no store ID. A flags value of -1 is
        /// sent as Missing.Value so the session's default applies. Any exception, such as an
        /// unknown or malformed ID, is logged and turned into null, so callers test for null rather
        /// than catching.
        /// </summary>
        public static RDOFolder GetFolderFromID(
            string entryId,
            int flags
            )
        {
            RDOFolder rdoFolder = null;

            try
            {
                rdoFolder = RdoSessionManager.Instance.GetSession().GetFolderFromID(
                    entryId,
                    Missing.Value,
                    flags == -1 ? Missing.Value : (object)flags
                    );
            }
            catch (Exception ex)
            {
                GarviTra.Log.Logger.Instance.WriteLog(string.Format("GetFolderFromID failed: {0}; {1}",ex.Message, ex.StackTrace));
                rdoFolder = null;
            }

            return rdoFolder;
        }

        /// <summary>
        /// Existence test for an entry ID. It opens the folder, reports whether it was found and
        /// releases it straight away. Failures are logged at warning level through the instance
        /// logger and give false.
        /// </summary>
        public bool CheckFolderFromId(
            string outlookId
            )
        {
            bool rc = false;
            RDOFolder folder = null;

            try
            {
                folder = RdoSessionManager.Instance.GetSession().GetFolderFromID(
                    outlookId,
                    Missing.Value,
                    Missing.Value
                    );

                rc = (folder != null);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.WARNING, String.Format("CheckFolderFromID failed: {0}; {1}",ex.Message, ex.StackTrace));
                rc = false;
            }
            finally
            {
                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }
            }

            return rc;
        }
        
        /// <summary>
        /// Returns the IPM root folder of the session's default store. The intermediate Stores and
        /// Store objects are released in finally, and the root is handed to the caller, who must
        /// release it. Any exception silently gives null.
        /// </summary>
        public static RDOFolder GetRoot()
        {
            RDOStores stores = null;
            RDOStore store = null;
            RDOFolder rootFolder = null;

            try
            {
                stores = RdoSessionManager.Instance.GetSession().Stores;
                store = stores.DefaultStore;
                rootFolder = store.IPMRootFolder;
            }
            catch (Exception)
            {
                rootFolder = null;
            }
            finally
            {
                if (stores != null && Marshal.IsComObject(stores))
                {
                    Marshal.ReleaseComObject(stores);
                    stores = null;
                }

                if (store != null && Marshal.IsComObject(store))
                {
                    Marshal.ReleaseComObject(store);
                    store = null;
                }

            }

            return rootFolder;
        }

        /// <summary>
        /// Object-model counterpart of GetRoot. It has no exception handling, so failures surface
        /// in GetFolders. The as cast gives null if the root is not a Folder, and GetFolders checks
        /// for that.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.Folder GetRootOOM()
        {
            return RootObjectsManagerOOM.Instance.Session.DefaultStore.GetRootFolder() as Microsoft.Office.Interop.Outlook.Folder;
        }

        /// <summary>
        /// Returns an RDO default folder, such as the Inbox, for the caller to release. Exceptions
        /// give null without logging.
        /// </summary>
        public static RDOFolder GetDefaultFolder(rdoDefaultFolders defaultFolder)
        {
            RDOFolder folder = null;

            try
            {
                folder = RdoSessionManager.Instance.GetSession().GetDefaultFolder(
                    defaultFolder
                    );
            }
            catch (Exception)
            {
                folder = null;
            }

            return folder;
        }

        public static RDOFolder GetInbox()
        {
            return GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
        }

        public static RDOFolder GetOutbox()
        {
            return GetDefaultFolder(rdoDefaultFolders.olFolderOutbox);
        }

        /// <summary>
        /// True only when the Inbox is found and has at least one unread item. A missing Inbox or
        /// any exception gives false, and the Inbox is released in every case.
        /// </summary>
        public static bool InboxHasNewMails()
        {
            bool rc = false;
            RDOFolder folder = null;

            try
            {
                folder = GetInbox();

                if (folder != null)
                {
                    rc = (folder.UnReadItemCount > 0);
                }
            }
            catch (Exception ex)
            {
                GarviTra.Log.Logger.Instance.WriteLog(string.Format("InboxHasNewMails failed: {0}; {1}",ex.Message, ex.StackTrace));
                rc = false;
            }
            finally
            {
                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                }
            }

            return rc;
        }

        /// <summary>
        /// Opens the store root, reads its entry ID and releases it through GetFolderEntryId. Each
        /// call opens the root again, and FindFolder calls this once per level it descends.
        /// </summary>
        public string GetRootEntryId()
        {
            return GetFolderEntryId(
                GetRoot(),
                true
                );
        }

        /// <summary>
        /// Reads the Inbox entry ID and releases the Inbox. GetSubfolders calls this for every
        /// folder it visits to spot the Inbox by ID.
        /// </summary>
        public static string GetInboxEntryId()
        {
            return GetFolderEntryId(
                GetDefaultFolder(rdoDefaultFolders.olFolderInbox),
                true
                );
        }

        public static string GetOutboxEntryId()
        {
            return GetFolderEntryId(
                GetDefaultFolder(rdoDefaultFolders.olFolderOutbox),
                true
                );
        }

        /// <summary>
        /// Reads EntryID and, when releaseFolder is true, releases the folder, so the folder passed
        /// in is consumed. A null folder or a failed read returns null, with the failure logged.
        /// </summary>
        private static string GetFolderEntryId(
            RDOFolder folder,
            bool releaseFolder
            )
        {
            string entryId = null;

            try
            {
                if (folder != null)
                {
                    entryId = folder.EntryID;
                }
            }
            catch (Exception ex)
            {
                Zaltavex.GarviTra.Log.Logger.Instance.WriteLog(LogLevel.WARNING, string.Format("GetFolderEntryId failed: {0}; {1}", ex.Message, ex.StackTrace));
            }
            finally
            {
                if (releaseFolder && folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                }
            }

            return entryId;
        }

        /// <summary>
        /// Returns the display name of a default folder, which may be localized, or null if it
        /// cannot be read. FindFolder uses it to translate the top-level segment "INBOX" into the
        /// Inbox's real name.
        /// </summary>
        public static string GetDefaultFolderName(rdoDefaultFolders defaultFolder)
        {
            string name = null;
            RDOFolder folder = null;

            try
            {
                folder = GetDefaultFolder(defaultFolder);

                if (folder != null)
                {
                    name = folder.Name;
                }
            }
            catch (Exception ex)
            {
                Zaltavex.GarviTra.Log.Logger.Instance.WriteLog(LogLevel.WARNING, string.Format("GetInboxId failed: {0}; {1}", ex.Message, ex.StackTrace));
            }
            finally
            {
                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }
            }

            return name;
        }

        /// <summary>
        /// Rebuilds m_defaultFolders by resolving each ServerDefaultFolders value through the
        /// Outlook object model. A failure for one folder, such as a store without an RSS or
        /// Journal folder, is logged and the loop moves on, so the map can lack entries.
        /// </summary>
        public void GetDefaultFolders()
        {
            Microsoft.Office.Interop.Outlook.Folder root = null;
            GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, "GetDefaultFolders started");
            // Clearing first lets GetFolders be called repeatedly. Without it, each Add would
            // throw on an existing key and be logged as a failure.
            m_defaultFolders.Clear();
            foreach (ServerDefaultFolders defaultFolder in Enum.GetValues(typeof(ServerDefaultFolders)))
            {
                try
                {
                    root = (Microsoft.Office.Interop.Outlook.Folder)RootObjectsManagerOOM.Instance.Session.GetDefaultFolder((Microsoft.Office.Interop.Outlook.OlDefaultFolders)defaultFolder);
                    // Keeps only the folder's own segment by cutting its parent's FolderPath plus
                    // one separator. For example, "\\Mailbox\Sent Items" with parent "\\Mailbox"
                    // (9 characters) gives Substring(10) = "Sent Items". The path is also computed
                    // for the Inbox, where it goes unused.
                    String path = root.FolderPath.Substring(((Microsoft.Office.Interop.Outlook.Folder)root.Parent).FolderPath.Length + 1);
                    switch (defaultFolder)
                    {
                        case ServerDefaultFolders.olFolderDeletedItems:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.DeletedItems);
                                break;
                            }
                        case ServerDefaultFolders.olFolderOutbox:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Outbox);
                                break;
                            }
                        case ServerDefaultFolders.olFolderSentMail:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.SentItems);
                                break;
                            }
                        case ServerDefaultFolders.olFolderInbox:
                            {
                                // Roots: /Inbox and /Subfolder/Inbox are not the same folders.
                                m_defaultFolders.Add("INBOX", DefaultFolderType.Inbox);
                                // The Inbox key is fixed as "INBOX" to match the DisplayPath that
                                // GetSubfolders assigns to the Inbox.
                                break;
                            }
                        case ServerDefaultFolders.olFolderCalendar:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Calendar);
                                break;
                            }
                        case ServerDefaultFolders.olFolderContacts:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Contacts);
                                break;
                            }
                        case ServerDefaultFolders.olFolderJournal:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Journal);
                                break;
                            }
                        case ServerDefaultFolders.olFolderNotes:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Notes);
                                break;
                            }
                        case ServerDefaultFolders.olFolderTasks:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Tasks);
                                break;
                            }
                        case ServerDefaultFolders.olFolderDrafts:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Drafts);
                                break;
                            }
                        case ServerDefaultFolders.olFolderJunk:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.Junk);
                                break;
                            }
                        case ServerDefaultFolders.olFolderRssSubscriptions:
                            {
                                m_defaultFolders.Add(path, DefaultFolderType.RSSSubcriptions);
                                break;
                            }
                        // Every enum member has its own case, so this branch only matters if a
                        // member is added without one.
                        default:
                            {
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    // Also catches the ArgumentException from Add when two default folders share a
                    // segment name, in which case the later one is left out of the map.
                    DoLog(LogLevel.WARNING, String.Format("GetDefaultFolder failed: {0}; {1}; {2}", defaultFolder.ToString(), e.Message, e.StackTrace));
                }
                finally
                {
                    // Each default folder is released inside the loop, so every iteration starts
                    // with root reset to null.
                    if (root != null && Marshal.IsComObject(root))
                    {
                        Marshal.ReleaseComObject(root);
                        root = null;
                    }
                }
            }
            GarviTra.Log.Logger.Instance.WriteLog("GetDefaultFolders finished");
        }

        /// <summary>
        /// Builds the full folder tree of the default store and returns a synthetic root Folder
        /// with an empty DisplayPath whose children are the top-level folders. Hidden top-level
        /// folders are left out of the tree and reported through hiddenFoldersPathHash, keyed by
        /// lower-cased path. Exceptions rethrown by GetSubfolders reach the caller.
        /// </summary>
        public Folder GetFolders(out Dictionary<string, Folder> hiddenFoldersPathHash)
        {
            Folder rootFolder = new Folder();
            hiddenFoldersPathHash = new Dictionary<string, Folder>();

            // Has to run before GetSubfolders, which reads m_defaultFolders to mark default
            // folders and their types.
            GetDefaultFolders();

            GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, "Starting subfolders acquire");
            Microsoft.Office.Interop.Outlook.Folder outlookRoot = GetRootOOM();
            
            try
            {
                if (outlookRoot != null)
                {
                    // rootFolder's empty DisplayPath is what tells GetSubfolders that it is
                    // handling top-level folders.
                    GetSubfolders(outlookRoot, rootFolder, hiddenFoldersPathHash);
                }
            }
            finally
            {
                if (outlookRoot != null && Marshal.IsComObject(outlookRoot))
                {
                    Marshal.ReleaseComObject(outlookRoot);
                }
            }
            
            GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, "Subfolders acquire ended");
            return rootFolder;
        }

        /// <summary>
        /// Maps an RDO default item type number to a folder type. Mail and every other unlisted
        /// type map to Unknown.
        /// </summary>
        public static DefaultFolderType ConvertFolderType(int type)
        {
            switch ((rdoItemType)type)
            {
                case rdoItemType.olContactItem:
                    return DefaultFolderType.Contacts;
                case rdoItemType.olAppointmentItem:
                    return DefaultFolderType.Calendar;
                case rdoItemType.olJournalItem:
                    return DefaultFolderType.Journal;
                case rdoItemType.olNoteItem:
                    return DefaultFolderType.Notes;
                case rdoItemType.olTaskItem:
                    return DefaultFolderType.Tasks;
                default:
                    return DefaultFolderType.Unknown;
            }
        }
        /// <summary>
        /// Same mapping as ConvertFolderType but for object-model item types. GetSubfolders uses it
        /// for each folder's initial type.
        /// </summary>
        public static DefaultFolderType ConvertFolderTypeOOM(Microsoft.Office.Interop.Outlook.OlItemType type)
        {
            switch (type)
            {
                case Microsoft.Office.Interop.Outlook.OlItemType.olContactItem:
                    return DefaultFolderType.Contacts;
                case Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem:
                    return DefaultFolderType.Calendar;
                case Microsoft.Office.Interop.Outlook.OlItemType.olJournalItem:
                    return DefaultFolderType.Journal;
                case Microsoft.Office.Interop.Outlook.OlItemType.olNoteItem:
                    return DefaultFolderType.Notes;
                case Microsoft.Office.Interop.Outlook.OlItemType.olTaskItem:
                    return DefaultFolderType.Tasks;
                default:
                    return DefaultFolderType.Unknown;
            }
        }                
        
        /// <summary>
        /// Walks the object-model folders depth first, adding a Folder node under folder for each
        /// subfolder and recursing into it. Along the way it writes sanitized, de-duplicated names
        /// back to Outlook, gives the Inbox the fixed path "INBOX", and diverts hidden top-level
        /// folders to hiddenFoldersPathHash. Each enumerated item is released in its own finally.
        /// </summary>
        private void GetSubfolders(Microsoft.Office.Interop.Outlook.Folder outlookFolder, Folder folder,Dictionary<string,Folder> hiddenFoldersPathHash)
        {
            try
            {
                // Reading Name or Folders.Count can throw. It is wrapped so that a failing log
                // line does not stop the enumeration below.
                GarviTra.Log.Logger.Instance.WriteLog(String.Format("Getting subfolders of folder {0}, I should find {1} items", outlookFolder.Name, outlookFolder.Folders.Count));
            }
            catch (System.Exception e)
            {
               GarviTra.Log.Logger.Instance.WriteLog(LogLevel.WARNING, String.Format("Getting subfolders failed {0}",e.Message));
            }
            foreach (Microsoft.Office.Interop.Outlook.Folder item in outlookFolder.Folders)
            {
                try
                {
                    // A folder whose Name cannot be read is skipped with continue. The outer
                    // finally still runs and releases it.
                    try
                    {
                        GarviTra.Log.Logger.Instance.WriteLog(LogLevel.DEBUG, String.Format("Acquiring {0}", item.Name));
                    }
                    catch (System.Exception e)
                    {
                        DoLog(LogLevel.WARNING, String.Format("GetSubfolders failed: {0}; {1}", e.Message, e.StackTrace));
                        continue;
                    }

                    bool invalidname = false;
                    GarviTra.Log.Logger.Instance.WriteLog(String.Format("I found folder {0}", item.Name));
                    Folder newFolder = new Folder();
                    newFolder.OutlookId = item.EntryID;

                    // The Inbox is recognized by entry ID at any depth and always gets "INBOX" as
                    // name and path. It is neither renamed nor checked for the hidden flag.
                    if (FolderManager.GetInboxEntryId() == item.EntryID)
                    {
                        newFolder.DisplayPath = "INBOX";
                        newFolder.DisplayName = "INBOX";
                    }
                    else
                    {
                        // '/' is the path separator used by DisplayPath and by FindFolder, so it
                        // cannot appear inside a name. Backslashes are replaced as well. For
                        // example, " A/B\C " becomes "A_B_C".
                        String sanitizedFolderName = item.Name.Trim();
                        sanitizedFolderName = sanitizedFolderName.Replace('/', '_');
                        sanitizedFolderName = sanitizedFolderName.Replace('\\', '_');
                        try
                        {
                            // Writing the sanitized name back keeps the Outlook name equal to
                            // DisplayName, so later path lookups match. If the setter throws,
                            // invalidname is set and the original name is left in place.
                            item.Name = sanitizedFolderName;
                        }
                        catch
                        {
                            invalidname = true;
                        }
                        // A name that reads back differently from what was written was not
                        // accepted by the store, and the block below looks for a free numbered
                        // variant.
                        if ((item.Name != sanitizedFolderName) && !invalidname)
                        {
                            // We have duplicated name problem
                            // Let's use exchange-like sanitization
                            if (System.Text.RegularExpressions.Regex.IsMatch(sanitizedFolderName, "^.* \\([1-9][0-9]*\\)$"))
                            {
                                // We must remove the suffix from parenthesis as we are calculating its value on our side
                                sanitizedFolderName = sanitizedFolderName.Substring(0, sanitizedFolderName.LastIndexOf('(') - 1);
                            }
                            // The loop below tries "name (1)", "name (2)" and so on, writing each
                            // and reading it back, and stops at the first one the store keeps.
                            // That accepted name becomes the display name.
                            int i = 1;
                            String sanitizedFolderNameReservation;
                            do
                            {
                                sanitizedFolderNameReservation = sanitizedFolderName + " (" + i.ToString() + ")";
                                item.Name = sanitizedFolderNameReservation;
                                ++i;
                            } while (item.Name != sanitizedFolderNameReservation);
                            sanitizedFolderName = sanitizedFolderNameReservation;
                        }

                        // Normalize uses Unicode form C, so composed and decomposed spellings of a
                        // name produce the same DisplayName and path keys.
                        newFolder.DisplayName = sanitizedFolderName.Normalize();
                        // An empty parent DisplayPath marks a top-level folder. Only those folders
                        // get no Parent and are checked for the hidden flag.
                        if (String.IsNullOrEmpty(folder.DisplayPath))
                        {
                            newFolder.DisplayPath = newFolder.DisplayName;
                            bool hidden = false;
                            try
                            {
                                // Any failure to read the property, such as the property being
                                // absent, leaves hidden false and the folder is treated as
                                // visible.
                                hidden = (bool)item.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10F4000B");
                            }
                            catch { }
                            if (hidden)
                            {

                                // The key is lower-cased and the first folder with a given path
                                // wins. The continue below also skips recursion, so a hidden
                                // folder's subfolders never reach the tree.
                                if (hiddenFoldersPathHash.ContainsKey(newFolder.DisplayPath.ToLower()) == false)
                                {
                                    hiddenFoldersPathHash.Add(newFolder.DisplayPath.ToLower(), newFolder);
                                }

                                GarviTra.Log.Logger.Instance.WriteLog(LogLevel.DEBUG, String.Format("Skipping hidden folder {0}", item.Name));
                                continue;
                            }
                        }
                        else
                        {
                            // Nested paths join the parent's path and this name with '/'. For
                            // example, parent "Projects" and child "Alpha" give "Projects/Alpha".
                            newFolder.DisplayPath = folder.DisplayPath + "/" + newFolder.DisplayName;
                            newFolder.Parent = folder;
                        }
                    }
                    newFolder.OutlookDisplayPath = newFolder.DisplayPath;
                    newFolder.OutlookDisplayName = newFolder.DisplayName;
                    // The type starts from the folder's item type and is replaced when the path is
                    // a key in m_defaultFolders. Because keys are single segments, only top-level
                    // folders and the Inbox can be marked as default.
                    newFolder.DefaultFolderType = ConvertFolderTypeOOM(item.DefaultItemType);
                    DefaultFolderType folderType;
                    if (m_defaultFolders.TryGetValue(newFolder.DisplayPath, out folderType))
                    {
                        newFolder.DefaultFolderType = folderType;
                        newFolder.IsDefault = true;
                    }
                    else
                    {
                        newFolder.IsDefault = false;
                    }
                    // The node is attached before its own children are filled, and the recursion
                    // builds its subtree in place.
                    folder.AddSubfolder(newFolder);
                    GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, "Jumping to the recurrsion");
                    GetSubfolders(item, newFolder, hiddenFoldersPathHash);
                    
                }
                catch (Exception e)
                {
                    // The names are gathered on a best-effort basis for the log. The exception is
                    // then rethrown, so a failure in any subfolder aborts the whole walk up to
                    // GetFolders' caller. The finally blocks at each level still release their
                    // items.
                    string subfolderName = "";
                    string parentFolderName = "";
                    try
                    {
                        subfolderName = item.Name;
                        parentFolderName = outlookFolder.Name;
                    }
                    catch (Exception)
                    {
                    }
                    GarviTra.Log.Logger.Instance.WriteLog(LogLevel.WARNING, String.Format("Exception in getsubfolders of {0} -> {1} {2} {3}",parentFolderName,subfolderName,e.Message,e.StackTrace));
                    throw;
                }
                finally
                {
                    try
                    {
                        GarviTra.Log.Logger.Instance.WriteLog(LogLevel.DEBUG, String.Format("Disposing {0}", item.Name)); 
                    }
                    catch (Exception)
                    {
                    }
                    // Releases the subfolder after its whole subtree has been processed or
                    // skipped.
                    if (item != null && Marshal.IsComObject(item)) { Marshal.ReleaseComObject(item); }
                }
                
            }
        }

        /// <summary>
        /// Creates a mail folder under the Inbox, sets the hidden field on it and moves it under
        /// the store root, then returns the new folder to the caller to release. It returns null
        /// when the root cannot be opened or an exception is logged.
        /// </summary>
        public RDOFolder CreateHiddenFolder(string folderName)
        {
            RDOFolder folder = null;
            
            try
            {
                RDOFolder newFolder = RdoSessionManager.Instance.GetSession().GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Folders.Add(
                    folderName,
                    rdoDefaultFolders.olFolderInbox
                    );

                // The hidden field is set before the move, while the new folder is still under the
                // Inbox.
                newFolder.set_Fields(PR_ATTR_HIDDEN, true);

                folder = GetRoot();
                
                if (folder != null)
                {
                    newFolder.MoveTo(folder);                    
                    return newFolder;
                }                
            }
            catch (Exception ex)
            {
                Zaltavex.GarviTra.Log.Logger.Instance.WriteLog(LogLevel.WARNING, String.Format("Unable to create hidden folder, {0}, {1}", folderName, ex.Message));
            }
            finally
            {
                // Only the root is released here. The new folder is the return value.
                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                }
            }
            return null;
        }


        /// <summary>
        /// Creates the folder named by a slash path unless it already exists, and returns its entry
        /// ID and its parent's entry ID through the out parameters. An existing folder only counts
        /// as success if CheckFolderType accepts its item type. Types without a case below, such as
        /// Inbox, Mail or Drafts, leave addedFolder null and give false. Exceptions propagate after
        /// the finally runs.
        /// </summary>
        public bool AddFolder(
            String folderName,
            DefaultFolderType type,
            out String outlookId,
            out String outlookParentId
            )
        {
            RDOFolder parentFolder = null;
            RDOFolder addedFolder = null;
            String parentFolderName = String.Empty;
            String childFolderName = String.Empty;
            outlookId = null;
            outlookParentId = null;

            // For example, "Projects/Alpha" splits into parent "Projects" and child "Alpha". A
            // single segment gives an empty parent, for which FindFolder returns the store root.
            GetParentChildFolderName(
                folderName,
                out parentFolderName,
                out childFolderName
                );

            try
            {
                parentFolder = FindFolder(parentFolderName);

                if (parentFolder == null)
                {
                    DoLog(LogLevel.INFORMATION, String.Format("AddFolder - no parent folder for {0}", folderName));
                    return false;
                }

                addedFolder = FindFolder(
                    childFolderName,
                    parentFolder
                    );

                // An existing folder still fills the out IDs, so the caller gets them even when
                // the type check then returns false.
                if (addedFolder != null)
                {
                    outlookId = addedFolder.EntryID;
                    outlookParentId = addedFolder.Parent.EntryID;
                    return CheckFolderType(addedFolder,type);
                }

                switch (type)
                {
                    case DefaultFolderType.Calendar:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderCalendar
                                );
                            break;
                        }
                    // Mail categories are created as ordinary mail folders by passing the Inbox
                    // default type.
                    case DefaultFolderType.MailCategories:
                    {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderInbox
                                );
                        break;
                    }
                    case DefaultFolderType.Journal:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderJournal
                                );
                            break;
                        }
                    // RSS and unknown types are also created as mail folders.
                    case DefaultFolderType.RSSSubcriptions:
                    case DefaultFolderType.Unknown:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderInbox
                                );
                            break;
                        }
                    case DefaultFolderType.Notes:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderNotes
                                );
                            break;
                        }
                    case DefaultFolderType.Tasks:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderTasks
                                );
                            break;
                        }
                    case DefaultFolderType.Contacts:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderContacts
                                );
                            break;
                        }
                }

                if (addedFolder == null)
                {
                    DoLog(LogLevel.INFORMATION, String.Format("AddFolder - addedFolder is null for {0}", folderName));
                    return false;
                }

                outlookId = addedFolder.EntryID;
                outlookParentId = addedFolder.Parent.EntryID;

                return true;
            }
            finally
            {
                // Both folders were only used here, and the out strings hold everything the caller
                // needs.
                if (parentFolder != null && Marshal.IsComObject(parentFolder))
                {
                    Marshal.ReleaseComObject(parentFolder);
                    parentFolder = null;
                }

                if (addedFolder != null && Marshal.IsComObject(addedFolder))
                {
                    Marshal.ReleaseComObject(addedFolder);
                    addedFolder = null;
                }
            }
        }

        /// <summary>
        /// Creates childFolderName under the folder with the given entry ID, or under the store
        /// root when the ID is empty, and returns the new entry ID. Unlike AddFolder it does not
        /// check for an existing folder. It returns null when the parent is missing, the type has
        /// no case, or an exception is logged.
        /// </summary>
        public string AddFolderFromId(
            string outlookParentId,
            string childFolderName,
            DefaultFolderType folderType
            )
        {
            RDOFolder parentFolder = null;
            RDOFolder addedFolder = null;            

            try
            {
                if (String.IsNullOrEmpty(outlookParentId))
                {
                    parentFolder = GetRoot();
                }
                else
                {
                    parentFolder = GetFolderFromID(outlookParentId); 
                }

                if (parentFolder == null)
                {
                    return null;
                }

                switch (folderType)
                {
                    case DefaultFolderType.Calendar:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderCalendar
                                );
                            break;
                        }
                    case DefaultFolderType.MailCategories:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderInbox
                                );
                            break;
                        }
                    case DefaultFolderType.Journal:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderJournal
                                );
                            break;
                        }
                    // Mail and Files folders, along with RSS and unknown types, are created as
                    // mail folders.
                    case DefaultFolderType.RSSSubcriptions:
                    case DefaultFolderType.Unknown:
                    case DefaultFolderType.Mail:
                    case DefaultFolderType.Files:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderInbox
                                );
                            break;
                        }
                    case DefaultFolderType.Notes:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderNotes
                                );
                            break;
                        }
                    case DefaultFolderType.Tasks:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderTasks
                                );
                            break;
                        }
                    case DefaultFolderType.Contacts:
                        {
                            addedFolder = parentFolder.Folders.Add(
                                childFolderName,
                                rdoDefaultFolders.olFolderContacts
                                );
                            break;
                        }
                }

                if (addedFolder != null)
                {
                    return addedFolder.EntryID;
                }
                return null;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.WARNING, String.Format("Add folder {0} to {1} failed due to {2} - {3}", childFolderName, outlookParentId, ex.Message, ex.StackTrace));
                return null;
            }
            finally
            {
                if (parentFolder != null && Marshal.IsComObject(parentFolder))
                {
                    Marshal.ReleaseComObject(parentFolder);
                    parentFolder = null;
                }

                if (addedFolder != null && Marshal.IsComObject(addedFolder))
                {
                    Marshal.ReleaseComObject(addedFolder);
                    addedFolder = null;
                }
            }
        }

        /// <summary>
        /// Deletes the folder at a slash path. It returns true when no such folder exists and false
        /// when the path is a key in m_defaultFolders. An empty name throws inside the try, and
        /// like any other exception it is logged and the method returns true.
        /// </summary>
        public bool DeleteFolder(string folderName)
        {
            RDOFolder folderToDelete = null;

            try
            {
                if (folderName.Length == 0)
                {
                    throw new Exception("Empty folder name!");
                }

                folderToDelete = FindFolder(folderName);

                if (folderToDelete == null)
                {
                    return true;
                }

                // Because the map only holds single segments and "INBOX", this check only protects
                // top-level default folders, and only after GetDefaultFolders has run.
                if (m_defaultFolders.ContainsKey(folderName))
                {
                    return false;
                }
            
                GarviTra.Log.Logger.Instance.WriteLog("DELETE OUTLOOK FOLDER:" + folderName + " / " + folderToDelete.EntryID);
                folderToDelete.Delete();

                folderToDelete = FindFolder(folderName);
            }
            catch (System.Exception ex)
            {
                DoLog(LogLevel.WARNING, String.Format("Delete folder {0} failed due to {1} - {2}", folderName, ex.Message, ex.StackTrace));
                return true;
            }
            finally
            {
                if (folderToDelete != null && Marshal.IsComObject(folderToDelete))
                {
                    Marshal.ReleaseComObject(folderToDelete);
                    folderToDelete = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the folder with the given entry ID, trying up to three times. It returns true on
        /// the first successful Delete and false if the folder is not found or all three attempts
        /// fail.
        /// </summary>
        public bool DeleteFolderFromId(
            string outlookId
            )
        {
            bool rc = false;
            RDOFolder folderToDelete = null;

            try
            {
                folderToDelete = FolderManager.GetFolderFromID(outlookId);

                if (folderToDelete != null)
                {                    
                    Zaltavex.GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, String.Format("Folder manager: Delete folder with id={0} from Outlook!", folderToDelete.EntryID));
                    // The first two failures are logged as a busy provider and followed by a 2000
                    // ms sleep. A third failure is logged as a warning, so the worst case blocks
                    // the caller for about four seconds before returning false.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, String.Format("Folder manager: {0}. attempt to delete folder.", i + 1));
                            folderToDelete.Delete();
                            rc = true;
                            break;
                        }
                        catch (Exception ex)
                        {
                            if (i == 2)
                            {
                                // The database lookup only adds the folder's FullPath to the
                                // warning when the folder is known locally.
                                Folder f = RootObjectsManagerOOM.Instance.Database.GetFolder(outlookId);
                                if (f == null)
                                {
                                    DoLog(LogLevel.WARNING, String.Format("Delete folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
                                }
                                else
                                {
                                    DoLog(LogLevel.WARNING, String.Format("Delete folder {0} ({1}) failed due to {2} - {3}", outlookId, f.FullPath, ex.Message, ex.StackTrace));
                                }
                                
                            }
                            else
                            {
                                GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, String.Format("Folder manager: MAPI provider is busy."));
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                    }                                       
                }                

                return rc;
            }
            catch (Exception ex)
            {
                // Reached when the lookup or logging outside the retry loop throws. The message is
                // enriched with the local FullPath when available.
                Folder f = RootObjectsManagerOOM.Instance.Database.GetFolder(outlookId);
                if (f == null)
                {
                    DoLog(LogLevel.WARNING, String.Format("Retrieving folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
                }
                else
                {
                    DoLog(LogLevel.WARNING, String.Format("Retrieving folder {0} ({1}) failed due to {2} - {3}", outlookId, f.FullPath, ex.Message, ex.StackTrace));
                }
                rc = false;
            }
            finally
            {
                if (folderToDelete != null && Marshal.IsComObject(folderToDelete))
                {
                    Marshal.ReleaseComObject(folderToDelete);
                    folderToDelete = null;
                }
            }

            return rc;
        }

        /// <summary>
        /// Looks the folder up by path and releases it without changing it. Every path through the
        /// method returns true, including an empty name, which is thrown and caught inside.
        /// </summary>
        public bool SoftDeleteFolder(
            string folderName
            )
        {
            RDOFolder folderToDelete = null;

            try
            {
                if (folderName.Length == 0)
                {
                    throw new Exception("SoftDeleteFolder: Empty folder name !");
                }

                folderToDelete = FindFolder(folderName);

                return true;
            }
            catch (System.Exception ex)
            {
                DoLog(LogLevel.WARNING, String.Format("Delete folder {0} failed due to {1} - {2}", folderName, ex.Message, ex.StackTrace));
                return true;
            }
            finally
            {
                if (folderToDelete != null && Marshal.IsComObject(folderToDelete))
                {
                    Marshal.ReleaseComObject(folderToDelete);
                    folderToDelete = null;
                }
            }
        }

        /// <summary>
        /// Moves every subfolder and then every item from the source folder into the destination,
        /// keeping the source folder itself. Equal IDs return true without any work, and an empty
        /// destination ID targets the store root.
        /// </summary>
        public bool MoveFolderContens(
            String sourceOutlookId,
            String destinationOutlookId
            )
        {
            if (sourceOutlookId == destinationOutlookId)
            {
                return true;
            }

            RDOFolder sourceFolder = null;
            RDOFolder destinationFolder = null;            

            try
            {
                sourceFolder = FolderManager.GetFolderFromID(sourceOutlookId);
                if (sourceFolder == null)
                {
                    return false;
                }

                if (String.IsNullOrEmpty(destinationOutlookId))
                {
                    destinationFolder = GetRoot();
                }
                else
                {
                    destinationFolder = FolderManager.GetFolderFromID(destinationOutlookId);
                }

                if (destinationFolder == null)
                {
                    return false;
                }

                Int32 nFoldersCount = sourceFolder.Folders.Count;

                // The collections are 1-based and each move removes the entry from the source, so
                // iterating from Count down to 1 keeps the remaining indices valid. With three
                // subfolders, indices 3, 2 and 1 are moved in that order.
                for (int i = nFoldersCount; i >= 1; i--)
                {
                    sourceFolder.Folders[i].MoveTo(destinationFolder);
                }                
                GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, "Folder manager: Move subfolders from folder: " + sourceFolder.Name + " / " + sourceFolder.EntryID + " to folder: " + destinationFolder.Name + " / " + destinationFolder.EntryID);
                
                // The item count is read after the subfolders have moved. Items are moved the same
                // way, from the highest index down.
                Int32 nItemsCount = sourceFolder.Items.Count;

                for (int i = nItemsCount; i >= 1; i--)
                {
                    sourceFolder.Items[i].Move(destinationFolder);
                }
                GarviTra.Log.Logger.Instance.WriteLog(LogLevel.INFORMATION, "Folder manager: Move items from folder: " + sourceFolder.Name + " / " + sourceFolder.EntryID + " to folder: " + destinationFolder.Name + " / " + destinationFolder.EntryID);
                return true;
            }
            catch (System.Exception ex)
            {
                // A failure part-way leaves whatever was already moved in the destination and
                // returns false.
                DoLog(LogLevel.WARNING, String.Format("Move contents of folder {0} to {1} failed due to {2} - {3}", sourceOutlookId, destinationOutlookId, ex.Message, ex.StackTrace));
                return false;
            }
            finally
            {
                if (sourceFolder != null && Marshal.IsComObject(sourceFolder))
                {
                    Marshal.ReleaseComObject(sourceFolder);
                    sourceFolder = null;
                }

                if (destinationFolder != null && Marshal.IsComObject(destinationFolder))
                {
                    Marshal.ReleaseComObject(destinationFolder);
                    destinationFolder = null;
                }
            }
        }

        /// <summary>
        /// Removes the contents of the folder.
        /// </summary>
        /// <returns><c>True</c> if contents of the folder was successfully removed, <c>false</c> otherwise.</returns>
        /// <param name="folderName">Folder name - ZaltaVex format.</param>
        /// <param name="deleteSubfolders">If TRUE subfolders are also removed.</param>
        public bool EmptyFolder(string folderName, bool deleteSubfolders)
        {
            // Has no catch, so COM errors from the lookups or removals reach the caller after the
            // folder is released. An empty name or an unknown path returns false.
            RDOFolder folder = null;
            try
            {
                if (folderName.Length == 0)
                {
                    return false;
                }

                folder = FindFolder(folderName);
                if (folder == null)
                {
                    return false;
                }
                // Items are removed through the object model, reached by the RDO folder's entry
                // ID. Removing index 1 until Count is zero works because each removal shifts the
                // rest down, so three items take three Remove(1) calls.
                Microsoft.Office.Interop.Outlook.Items items = m_application.Session.GetFolderFromID(folder.EntryID).Items;
                while (items.Count > 0)
                {
                    items.Remove(1);
                }
                if (deleteSubfolders == true)
                {
                    Logger.Instance.WriteLog("DELETE OUTLOOK SUBFOLDERS:" + folderName + " / " + folder.EntryID);
                    Microsoft.Office.Interop.Outlook.Folders folders = m_application.Session.GetFolderFromID(folder.EntryID).Folders;
                    while (folders.Count > 0)
                    {
                        folders.Remove(1);
                    }
                }
                // The result is checked again through the RDO folder. Anything left behind gives
                // false, and subfolders are only checked when their deletion was requested.
                if (folder.Items.Count != 0 || (deleteSubfolders && folder.Folders.Count != 0))
                {
                    return false;
                }
            }
            finally
            {
                if (folder != null)
                {
                    if (Marshal.IsComObject(folder))
                    {
                        Marshal.ReleaseComObject(folder);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Empty the folder.
        /// </summary>
        /// <returns><c>True</c>, if folder was emptied, <c>false</c> otherwise.</returns>
        /// <param name="outlookId">Folder ID - Outlook format.</param>
        public bool EmptyFolderFromId(string outlookId)
        {
            // Removes all items from the folder with the given entry ID, using the same Remove(1)
            // loop, and leaves its subfolders in place. It returns false for an unknown ID or
            // after logging any exception.
            RDOFolder folder = null;
            try
            {
                folder = GetFolderFromID(outlookId);
                if (folder == null)
                {
                    return false;
                }

                Microsoft.Office.Interop.Outlook.Items items = m_application.Session.GetFolderFromID(folder.EntryID).Items;
                while (items.Count > 0)
                {
                    items.Remove(1);
                }

                Logger.Instance.WriteLog(LogLevel.INFO, "Folder manager: Empty folder: " + folder.Name + " / " + folder.EntryID);
                return true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.ERROR, String.Format("Empty folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
                return false;
            }
            finally
            {
                if (folder != null)
                {
                    if (Marshal.IsComObject(folder))
                    {
                        Marshal.ReleaseComObject(folder);
                        folder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Renames the folder with the given entry ID to folderName exactly as given, without the
        /// '/' sanitizing that GetSubfolders applies. It returns false for an unknown ID or after
        /// logging an exception.
        /// </summary>
        public bool RenameFolderFromId(
            String outlookId,
            String folderName
            )
        {
            RDOFolder folder = null;

            try
            {
                folder = GetFolderFromID(outlookId);

                if (folder == null)
                {
                    return false;
                }

                folder.Name = folderName;
                return true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.WARNING, String.Format("Rename folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
                return false;
            }
            finally
            {
                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }
            }
        }

        /// <summary>
        /// Renames and, when needed, moves the folder at one slash path to another. It fails when
        /// the source is missing, when the target path already exists, or when the new parent is
        /// missing. Empty names throw, and because there is no catch, they reach the caller.
        /// </summary>
        public bool UpdateFolder(
            String folderName,
            String newFolderName
            )
        {
            RDOFolder folderToUpdate = null;
            RDOFolder folderToMoveTo = null;
            string parentTo = null;
            string childTo = null;
            string parentFrom = null;
            string childFrom = null;

            try
            {                     
                if (folderName.Length == 0 || newFolderName.Length == 0)
                {
                    throw new Exception("Empty folder name(s)!");
                }

                folderToUpdate = FindFolder(folderName);

                if (folderToUpdate == null)
                {
                    return false;
                }

                // Check if exist a folder with same name as newFolder
                if (FindFolder(newFolderName) != null)
                {
                    return false;
                }

                // Check folder to move
                GetParentChildFolderName(
                    newFolderName,
                    out parentTo,
                    out childTo
                    );
                GetParentChildFolderName(
                    folderName,
                    out parentFrom,
                    out childFrom
                    );
                // For example, "A/B" to "C/D" moves B under C and then renames it "D", while "A/B"
                // to "A/E" only renames it.
                if (parentFrom != parentTo)
                {
                    folderToMoveTo = FindFolder(parentTo);

                    if (folderToMoveTo == null)
                    {
                        return false;
                    }

                    // Move the folder
                    RDOFolder folder = folderToUpdate.MoveTo(folderToMoveTo);
                    // MoveTo returns a folder object for the moved folder. When that is a
                    // different wrapper, the old one is released and the new one takes its place,
                    // so the finally releases exactly one of them.
                    if (folder == null)
                    {
                        return false;
                    }
                    if (folder != folderToUpdate && Marshal.IsComObject(folderToUpdate))
                    {
                        Marshal.ReleaseComObject(folderToUpdate);
                    }
                    folderToUpdate = folder;
                }

                // Only the last segment of the new path becomes the folder's name.
                folderToUpdate.Name = childTo;
                return true;
            }
            finally
            {
                if (folderToUpdate != null && Marshal.IsComObject(folderToUpdate))
                {
                    Marshal.ReleaseComObject(folderToUpdate);
                    folderToUpdate = null;
                }

                if (folderToMoveTo != null && Marshal.IsComObject(folderToMoveTo))
                {
                    Marshal.ReleaseComObject(folderToMoveTo);
                    folderToMoveTo = null;
                }
            }
        }

        /// <summary>
        /// Moves the folder with the given entry ID under another folder, or under the store root
        /// when the parent ID is empty. Equal IDs return true without a move, and a missing source
        /// or destination, a null MoveTo result or a logged exception give false.
        /// </summary>
        public bool MoveFolderFromId(
            String outlookId,
            String outlookParentId
            )
        {
            if (outlookId == outlookParentId)
            {
                return true;
            }

            RDOFolder source = null;
            RDOFolder destination = null;            

            try
            {
                source = FolderManager.GetFolderFromID(outlookId);

                if (source == null)
                {
                    return false;
                }

                if (String.IsNullOrEmpty(outlookParentId))
                {
                    destination = GetRoot();
                }
                else
                {
                    destination = FolderManager.GetFolderFromID(outlookParentId);
                }

                if (destination == null)
                {
                    return false;
                }

                RDOFolder folder = source.MoveTo(destination);
                if (folder == null)
                {
                    return false;
                }
                
                return true;
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.WARNING, String.Format("Move folder {0} to {1} failed due to {2} - {3}", outlookId, outlookParentId, ex.Message, ex.StackTrace));
                return false;
            }
            finally
            {
                if (source != null && Marshal.IsComObject(source))
                {
                    Marshal.ReleaseComObject(source);
                    source = null;
                }

                if (destination != null && Marshal.IsComObject(destination))
                {
                    Marshal.ReleaseComObject(destination);
                    destination = null;
                }
            }
        }

        /// <summary>
        /// Splits a path at its last '/'. For example, "a/b/c" gives parent "a/b" and child "c". A
        /// separator at index 0, as in "/x", does not count, so the parent is empty and the child
        /// is "/x".
        /// </summary>
        public void GetParentChildFolderName(
            String folderName,
            out String parentFolderName,
            out String childFolderName
            )
        {
            Int32 separatorPosition;

            if ((separatorPosition = folderName.LastIndexOf('/')) > 0)
            {
                parentFolderName = folderName.Substring(0, separatorPosition);
                childFolderName = folderName.Substring(separatorPosition + 1);
            }
            else
            {
                parentFolderName = "";
                childFolderName = folderName;
            }
        }

        /// <summary>
        /// Used by AddFolder to accept an existing folder only when its default item type suits the
        /// requested type. Drafts, deleted items and sent items require mail, and every other type,
        /// including Unknown and mail categories, is accepted.
        /// </summary>
        private bool CheckFolderType(
            RDOFolder folder,
            DefaultFolderType type
            )
        {
            rdoItemType itemType = (rdoItemType)folder.DefaultItemType;

            switch (type)
            {
                case DefaultFolderType.Contacts:
                    return itemType == rdoItemType.olContactItem;
                case DefaultFolderType.Calendar:
                    return itemType == rdoItemType.olAppointmentItem;
                case DefaultFolderType.Journal:
                    return itemType == rdoItemType.olJournalItem;
                case DefaultFolderType.Notes:
                    return itemType == rdoItemType.olNoteItem;
                case DefaultFolderType.Tasks:
                    return itemType == rdoItemType.olTaskItem;
                case DefaultFolderType.Drafts:
                case DefaultFolderType.DeletedItems:
                case DefaultFolderType.SentItems:
                    return itemType == rdoItemType.olMailItem;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Resolves a path one segment at a time from parentFolder, matching each subfolder's Name
        /// exactly and case-sensitively. Non-matching subfolders are released as they are passed
        /// over, and the match is returned or descended into. It returns null when a segment has no
        /// match.
        /// </summary>
        private RDOFolder FindFolder(
            string folderName,
            RDOFolder parentFolder
            )
        {            
            /* Semantics of empty means match with last folder since we want enumerate subfolders*/
            if(String.IsNullOrEmpty(folderName))
            {
                return parentFolder;
            }
            
            string localFolderName;
            int index;
            
            // Only a separator after index 0 splits the path. A leading '/' leaves the whole
            // string as a single segment name.
            if ((index = folderName.IndexOf('/')) > 0)
            {
                localFolderName = folderName.Substring(0, index);
            }
            else
            {
                localFolderName = folderName;
            }

            // The "INBOX" translation applies only when the parent is the store root, so a deeper
            // segment named "INBOX" is matched literally.
            if (parentFolder.EntryID == GetRootEntryId() && localFolderName == "INBOX")
            {
                localFolderName = GetDefaultFolderName(rdoDefaultFolders.olFolderInbox);
            }

            // Folders is 1-based and Count is read again on each pass.
            for (int i = 1; i <= parentFolder.Folders.Count; i++)
            {
                var subFolder = parentFolder.Folders[i];

                // Elements that are not RDOFolder fail the as cast and are only released.
                RDOFolder folder = subFolder as RDOFolder;

                if (folder != null && folder.Name == localFolderName)
                {
                    // For example, "Projects/Alpha" at the root matches "Projects" (index 8) and
                    // then recurses with "Alpha" from that folder.
                    if (index > 0)
                    {
                        return FindFolder(
                            folderName.Substring(index + 1),
                            folder
                            );
                    }

                    return folder;
                }
                else
                {
                    if (subFolder != null && Marshal.IsComObject(subFolder))
                    {
                        Marshal.ReleaseComObject(subFolder);
                        subFolder = null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes through the instance logger and silently skips logging if it is null.
        /// </summary>
        private void DoLog(Zaltavex.GarviTra.Log.LogLevel level, String message)
        {
            if (m_log != null)
            {
                m_log.WriteLog(level, message);
            }
        }

        /// <summary>
        /// Fixed module name reported through IModule.
        /// </summary>
        public string Name
        {
            get { return "FolderManager"; }
        }

        /// <summary>
        /// Set to true by Stop and never reset to false within this class.
        /// </summary>
        public bool IsAborting
        {
            get;
            private set;
        }

        public void Stop()
        {
            IsAborting = true;
        }

        /// <summary>
        /// Standard dispose pattern. GC.SuppressFinalize is called even though the class declares
        /// no finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_isDisposed;

        /// <summary>
        /// Only records that disposal happened, so a second call returns at once. The shared static
        /// Application and lock are left untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_isDisposed) return;

            m_isDisposed = true;
        }
    }
}
