/*
 * Requests item synchronization for a whole category of folders, for one Folder object or for one
 * folder entry ID, optionally as a full resync.
 */
using Zaltavex.OutlookConnectorCore.Requests.Base;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class ItemSynchronization : RequestBase
    {

        public enum SyncType
        {
            AllSubscribed,
            Specified,
            SpecifiedIfSubscribed,
            Standard,
            Priority
        }

        /// <summary>
        /// Folder constructors leave EntryID null, entry-ID constructors leave SyncedFolder null,
        /// and the SyncType-only constructors leave both null.
        /// </summary>
        public SyncType FolderSyncType { get; private set; }
        public Folder SyncedFolder { get; private set; }
        public string EntryID { get; private set; }

        public bool FullResync { get; private set; }

        /// <summary>
        /// Default: synchronize all subscribed folders Prio + standard
        /// </summary>
        public ItemSynchronization()
            : this(SyncType.AllSubscribed, null)
        {
        }

        public ItemSynchronization(SyncType type)
            : this(type, null)
        {
        }

        public ItemSynchronization(Folder folder)
            : this(SyncType.Specified, folder)
        {
        }
         

        /// <summary>
        /// Entry-ID constructors default to Specified unless a SyncType is passed; only the
        /// two-argument form taking a bool can set FullResync.
        /// </summary>
        public ItemSynchronization(string entryID) 
            : base()
        {
            FolderSyncType = SyncType.Specified;
            EntryID = entryID;
            FullResync = false;
        }


        public ItemSynchronization(string entryID, bool full)
            :base()
        {
            FolderSyncType = SyncType.Specified;
            EntryID = entryID;
            FullResync = full;
        }

        public ItemSynchronization(string entryID, SyncType syncType)
            : base()
        {
            FolderSyncType = syncType;
            EntryID = entryID;
            FullResync = false;
        }

        private ItemSynchronization(SyncType syncType, Folder folder)
            : base()
        {
            FolderSyncType = syncType;
            SyncedFolder = folder;
            FullResync = false;
        }

        /// <summary>
        /// Every field is in the key. Entry E with a full resync gives "6_Specified_NULL_E_True"; a
        /// null EntryID formats as empty, so the default constructor gives
        /// "6_AllSubscribed_NULL__False".
        /// </summary>
        public override string GetHashKey()
        {
            string id = SyncedFolder != null ? SyncedFolder.OutlookId : "NULL";
            return string.Format("6_{0}_{1}_{2}_{3}", FolderSyncType, id, EntryID, FullResync);
        }
    }
}
