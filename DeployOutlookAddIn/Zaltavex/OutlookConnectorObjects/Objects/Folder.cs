/*
 * Models one folder as a node in a tree. Each node holds its server-side path and name in encoded
 * form, its Outlook-side identity, sync counters, share type and session rights. Derived
 * properties decode names for display and compute permission checks from ShareType and the rights
 * flags. They also give parent IDs, which are "0" at a root. The tree is built with AddSubfolder
 * plus the Parent property. ToHash flattens descendants by OutlookId, and MakeMasterRoot detaches
 * the direct children. Setting ShareType copies the value up through non-root ancestors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorObjects.Objects
{
    /// <summary>
    ///
    ///  This is folder agreagation class.
    ///
    ///  All information about folder is kept here.
    ///
    /// </summary>
    public class Folder
    {
        [Flags]
        private enum FolderFlags
        {
            /// <summary>
            /// The single bit stored in SpecialFlags; PrioritySync only sets or clears this bit, so
            /// other bits in SpecialFlags are kept.
            /// </summary>
            PrioritySync = 1,
        }

        private ShareType m_shareType;
        private bool m_isAutomaticallySynchronized;

        public ShareType ShareType
        {
            get { return m_shareType; }

            // The field is stored first, then the value goes to the parent, whose own setter
            // repeats the check. For root R > A > B > C, setting C to Shared sets B and A, then
            // stops because A's parent R is root, so R keeps its type. A folder with
            // IsReturnedByXlist set passes nothing upward.
            set
            {
                m_shareType = value;
                if (Parent != null && !Parent.IsRoot && !IsReturnedByXlist)
                {
                    Parent.ShareType = m_shareType;
                }
            }
        }

        public bool IsShared
        {
            get { return (ShareType == ShareType.Public || ShareType == ShareType.Shared); }
        }

        public List<UserPermissions> PermissionsToSet { get; set; }

        public List<UserPermissions> PermissionsToRemove { get; set; }

        public DefaultFolderType DefaultFolderType { get; set; }

        public SessionRights FolderSessionRights { get; set; }

        public string RawFolderParentId { get; set; }

        public string ZaltavexId { get; set; }

        public string FullPath { get; set; }

        public string Name { get; set; }

        public string OutlookFullPath { get; set; }

        public string OutlookName { get; set; }

        public string Owner { get; set; }

        public string ItemType { get; set; }

        public string RawOutlookParentId { get; set; }

        public bool IsVirtual { get; set; }

        public long UidValidity { get; set; }

        public long UidNext { get; set; }

        public long HighestModSeq { get; set; }

        public DateTime LastSyncTime { get; set; }

        public bool IsReturnedByXlist { get; set; }

        public bool SyncAllSubFolders { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsDefault { get; set; }

        public bool IsNoSelect { get; set; }

        public bool IsLinkFolder { get; set; }

        public int SpecialFlags { get; set; }

        public bool IsGal { get; set; }

        public bool ABStatus { get; set; }

        public bool IsDefaultCalendar
        {
            get
            {
                return IsDefault && DefaultFolderType == DefaultFolderType.Event;
            }
        }

        /// <summary>
        /// Inbox is checked first and always reads true, Drafts always reads false, and any other
        /// folder returns the stored value; the setter still stores the value for Inbox and Drafts.
        /// </summary>
        public bool IsAutomaticallySynchronized
        {
            get
            {
                if (IsInbox)
                {
                    return true;
                }
                if (IsDrafts)
                {
                    return false;
                }
                return m_isAutomaticallySynchronized;
            }

            set
            {
                m_isAutomaticallySynchronized = value;
            }
        }

        public bool IsDrafts
        {
            get { return IsDefault && DefaultFolderType == DefaultFolderType.Drafts; }
        }

        public bool IsOutbox
        {
            get { return IsDefault && DefaultFolderType == DefaultFolderType.Outbox; }
        }

        public int Exists { get; set; }

        public int Unseen { get; set; }

        public int? Unread { get; set; }

        public int Recent { get; set; }

        public string FolderId { get; set; }

        public string OutlookId { get; set; }

        public bool PrioritySync
        {
            get
            {
                FolderFlags flags = (FolderFlags)SpecialFlags;
                // A GAL folder is never priority; otherwise Inbox always is, and other folders
                // depend on the bit. For example, SpecialFlags 5 has bit 1 set, so this returns
                // true.
                return ((!IsGal) && (((flags & FolderFlags.PrioritySync) == FolderFlags.PrioritySync) || IsInbox));
            }
            set
            {
                if (value)
                {
                    SpecialFlags |= (int)FolderFlags.PrioritySync;
                }
                else
                {
                    // Clears only the PrioritySync bit, turning 5 into 4; setting false on Inbox
                    // still reads back true.
                    SpecialFlags &= ~(int)FolderFlags.PrioritySync;
                }
            }
        }

        /// <summary>
        /// The getter decodes FullPath with GetMailboxName and applies Unicode normalization,
        /// giving null for a null or empty path. The setter encodes the given text back into
        /// FullPath, so the stored form is always the encoded one.
        /// </summary>
        public string DisplayPath
        {
            get
            {
                string res = null;
                if (!string.IsNullOrEmpty(FullPath))
                {
                    res = GarviTra.Parsers.Conversions.GetMailboxName(FullPath).Normalize();
                }

                return res;
            }

            set
            {
                FullPath = GarviTra.Parsers.Conversions.EncodeModifiedBase64(value);
            }
        }

        /// <summary>
        /// Same decode/encode pair as DisplayPath, applied to Name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string res = null;
                if (!string.IsNullOrEmpty(Name))
                {
                    res = GarviTra.Parsers.Conversions.GetMailboxName(Name).Normalize();
                }

                return res;
            }

            set
            {
                Name = GarviTra.Parsers.Conversions.EncodeModifiedBase64(value);
            }
        }

        /// <summary>
        /// Same decode/encode pair, applied to OutlookFullPath.
        /// </summary>
        public string OutlookDisplayPath
        {
            get
            {
                string res = null;
                if (!string.IsNullOrEmpty(OutlookFullPath))
                {
                    res = GarviTra.Parsers.Conversions.GetMailboxName(OutlookFullPath).Normalize();
                }

                return res;
            }

            set
            {
                OutlookFullPath = GarviTra.Parsers.Conversions.EncodeModifiedBase64(value);
            }
        }

        /// <summary>
        /// Same decode/encode pair, applied to OutlookName.
        /// </summary>
        public string OutlookDisplayName
        {
            get
            {
                string res = null;
                if (!string.IsNullOrEmpty(OutlookName))
                {
                    res = GarviTra.Parsers.Conversions.GetMailboxName(OutlookName).Normalize();
                }

                return res;
            }

            set
            {
                OutlookName = GarviTra.Parsers.Conversions.EncodeModifiedBase64(value);
            }
        }

        /// <summary>
        /// True for the six non-mail default types listed; mail, drafts, outbox, files and any
        /// other type give false.
        /// </summary>
        public bool IsGroupware
        {
            get
            {
                switch (DefaultFolderType)
                {
                    case DefaultFolderType.Contact:
                    case DefaultFolderType.Event:
                    case DefaultFolderType.Note:
                    case DefaultFolderType.Task:
                    case DefaultFolderType.Journal:
                    case DefaultFolderType.Conference:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Files folders ask for "EAS=192" and every other folder asks for "EAS=64"; appends always
        /// use "EAS=64".
        /// </summary>
        public string PreferedFetchVersitType
        {
            get
            {
                if (DefaultFolderType == DefaultFolderType.Files)
                {
                    return "EAS=192";
                }

                return "EAS=64";
            }
        }

        public string PreferedAppendVersitType
        {
            get { return "EAS=64"; }
        }

        /// <summary>
        /// Personal and any share type not listed allow the action, Archive never allows it, and
        /// Public or Shared need the iaclCreate bit in FolderSessionRights. The Can* properties
        /// below follow the same pattern, each with its own rights bit.
        /// </summary>
        public bool CanAddFolder
        {
            get
            {
                switch (ShareType)
                {
                    case ShareType.Personal:
                        return true;
                    case ShareType.Archive:
                        return false;
                    case ShareType.Public:
                    case ShareType.Shared:
                        return (FolderSessionRights & SessionRights.iaclCreate) != 0;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Same share-type rule as CanAddFolder, gated on iaclDeleteMailbox for Public or Shared.
        /// </summary>
        public bool CanDeleteFolder
        {
            get
            {
                switch (ShareType)
                {
                    case ShareType.Personal:
                        return true;
                    case ShareType.Archive:
                        return false;
                    case ShareType.Public:
                    case ShareType.Shared:
                        return (FolderSessionRights & SessionRights.iaclDeleteMailbox) != 0;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Same share-type rule, gated on iaclInsert.
        /// </summary>
        public bool CanAddItem
        {
            get
            {
                switch (ShareType)
                {
                    case ShareType.Personal:
                        return true;
                    case ShareType.Archive:
                        return false;
                    case ShareType.Public:
                    case ShareType.Shared:
                        return (FolderSessionRights & SessionRights.iaclInsert) != 0;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Same share-type rule, gated on iaclAdminister.
        /// </summary>
        public bool CanAdministerFolder
        {
            get
            {
                switch (ShareType)
                {
                    case ShareType.Personal:
                        return true;
                    case ShareType.Archive:
                        return false;
                    case ShareType.Public:
                    case ShareType.Shared:
                        return (FolderSessionRights & SessionRights.iaclAdminister) != 0;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Same share-type rule, gated on iaclvDelete.
        /// </summary>
        public bool CanDeleteItem
        {
            get
            {
                switch (ShareType)
                {
                    case ShareType.Personal:
                        return true;
                    case ShareType.Archive:
                        return false;
                    case ShareType.Public:
                    case ShareType.Shared:
                        return (FolderSessionRights & SessionRights.iaclvDelete) != 0;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Same share-type rule, gated on iaclWrite.
        /// </summary>
        public bool CanChangeItem
        {
            get
            {
                switch (ShareType)
                {
                    case ShareType.Personal:
                        return true;
                    case ShareType.Archive:
                        return false;
                    case ShareType.Public:
                    case ShareType.Shared:
                        return (FolderSessionRights & SessionRights.iaclWrite) != 0;
                    default:
                        return true;
                }
            }
        }

        public Folder Parent { get; set; }

        public string ParentFolderId
        {
            get
            {
                // "0" stands for "no parent", so a root reports "0" rather than null; the same
                // holds for ParentZaltavexId and OutlookParentId.
                string res = "0";
                if (Parent != null)
                {
                    res = Parent.FolderId;
                }

                return res;
            }
        }

        public bool IsInbox
        {
            get
            {
                // The whole FullPath must equal "INBOX" ignoring case, so a subfolder path that
                // merely starts with INBOX does not count.
                return FullPath != null && FullPath.ToUpperInvariant().Equals("INBOX");
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; assigning a new list changes what AddSubfolder,
        /// Subfolders, ToHash, Log and MakeMasterRoot work on.
        /// </summary>
        public List<Folder> DirectSubfolders
        {
            get
            {
                return m_subfolders;
            }

            set
            {
                m_subfolders = value;
            }
        }
        private List<Folder> m_subfolders = new List<Folder>();

        public string ParentZaltavexId
        {
            get
            {
                string res = "0";
                if (Parent != null)
                {
                    res = Parent.ZaltavexId;
                }

                return res;
            }
        }

        public string OutlookParentId
        {
            get
            {
                string res = "0";
                if (Parent != null)
                {
                    res = Parent.OutlookId;
                }

                return res;
            }
        }

        public bool IsAssigned { get; set; }

        public bool IsRoot
        {
            get
            {
                // Root means no parent; MakeMasterRoot turns each direct child into a root while
                // leaving it in this folder's list.
                return Parent == null;
            }
        }

        public bool CanBeRenamed
        {
            get
            {
                // Only Public or Shared calendars are blocked from renaming; every other folder
                // can be renamed.
                if (ShareType == ShareType.Public || ShareType == ShareType.Shared)
                {
                    if (DefaultFolderType == DefaultFolderType.Event)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Write into log all folder information.
        /// </summary>
        public void Log(string indent)
        {
            // The indent is added in front of the format string itself, and each recursive level
            // adds three spaces, so the log shows the tree's depth.
            Logger.Instance.WriteLog(string.Format(indent + "fullpath={1}, folderid={0}, sharetype={2}, defaultfoldertype={3}, isdefault={4}, owner={5}", FolderId, FullPath, ShareType.ToString(), DefaultFolderType, IsDefault, Owner));
            foreach (var folder in m_subfolders)
            {
                folder.Log(indent + "   ");
            }
        }

        /// <summary>
        /// Add a folder.
        /// </summary>
        /// <param name="folder">Folder to add.</param>
        public void AddSubfolder(Folder folder)
        {
            // Only the child list changes; the child's Parent is left as it is, so the caller sets
            // it for IsRoot, the parent IDs and ShareType propagation to work.
            m_subfolders.Add(folder);
        }

        /// <summary>
        /// Iterate through subfolders.
        /// </summary>
        /// <returns>List of subfolders.</returns>
        public IEnumerable SubfoldersSorted()
        {
            // Sorting a copy leaves m_subfolders in insertion order; because this is an iterator,
            // the copy is taken when enumeration starts, not when the method is called.
            List<Folder> l = new List<Folder>(m_subfolders);
            l.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
            foreach (Folder f in l)
            {
                yield return f;
            }
        }

        /// <summary>
        /// Yields straight from the live list, so adding a subfolder while enumerating makes List's
        /// enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable Subfolders()
        {
            foreach (Folder f in m_subfolders)
            {
                yield return f;
            }
        }

        /// <summary>
        /// Create hash from self and all subfolders.
        /// </summary>
        /// <param name="hash">Hash to fill.</param>
        public void ToHash(Dictionary<string, Folder> hash)
        {
            // Adds descendants only, not this folder itself. An OutlookId that is already in the
            // hash is skipped along with its whole subtree, so a folder reached twice is not
            // walked twice.
            foreach (var folder in m_subfolders)
            {
                if (!hash.ContainsKey(folder.OutlookId))
                {
                    hash.Add(folder.OutlookId, folder);
                    folder.ToHash(hash);
                }
            }
        }

        public void MakeMasterRoot()
        {
            // Only direct children lose their parent. Their own children keep theirs, so a
            // ShareType change on a grandchild now stops at the child instead of reaching this
            // folder.
            foreach (var folder in m_subfolders)
            {
                folder.Parent = null;
            }
        }
    }
}
