/*
 * Assigns address book names to Redemption folders that are flagged to show as Outlook address
 * books, following the configured handling mode. SetAddressBooksNames first counts the flagged
 * folders at every depth under the root, and renames only when there is more than one. The number
 * of digits in that total fixes the zero-padded width of the numeric prefix. IterateOutlookFolders
 * then walks the subfolders depth-first in name order, passing a running index by ref so numbering
 * continues across levels. It finds the matching connector Folder by EntryID in the supplied
 * dictionary and releases each COM folder reference once it is handled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zaltavex.OutlookConnectorObjects.Objects;
using static Zaltavex.OutlookConnectorStorage.ConnectorSettings;
using Redemption;

namespace Zaltavex.OutlookConnectorCore.Core
{
    /// <summary>
    /// Encapsulates setting of Address books names
    /// !
    /// ! Callers have to ensure that this calls are not realized in another thread
    /// !
    /// </summary>
    public class AddressBooksNames
    {
        /// <summary>
        /// Mode fixed at construction; USEORIGINALNAMES makes SetAddressBooksNames do nothing at
        /// all.
        /// </summary>
        private AddressBooksNamesHandling m_handling;

        public AddressBooksNames(AddressBooksNamesHandling handling)
        {
            m_handling = handling;
        }

        /// <summary>
        /// Sets the names of address books which will be added to storage wbs file - on watched folders in outlook
        /// </summary>
        /// <param name="root"></param>
        /// <param name="outlookFolders"></param>
        public void SetAddressBooksNames(RDOFolder root, Dictionary<string, Folder> outlookFolders)
        {
            if (m_handling != AddressBooksNamesHandling.USEORIGINALNAMES)
            {
                int index = 1;
                int indent = 0;
                int count = CountAddressBooks(root);
                if (count > 1) //setting new names is not need if we have just one address book name
                {
                    // Width of the zero-padded index, e.g. a count of 12 gives 2, so the first
                    // book is numbered "01".
                    int prefixLength = count.ToString().Length; //number of prefix characters
                    this.IterateOutlookFolders(ref index, indent, root, prefixLength, outlookFolders);
                }
            }
        }

        /// <summary>
        /// Copies the 1-based RDOFolders collection into a list and sorts it by Name with
        /// string.CompareTo, so numbering follows name order within each level.
        /// </summary>
        private List<RDOFolder> SortedFolders(RDOFolders folders)
        {
            List<RDOFolder> folderArray = new List<RDOFolder>();
            for (int i1 = 1; i1 <= folders.Count; i1++)
            {
                folderArray.Add(folders[i1]);
            }
            folderArray.Sort((folder1, folder2) => folder1.Name.CompareTo(folder2.Name));
            return folderArray;
        }


        /// <summary>
        /// Recurses through the tree, sharing index by ref so each INDEXANDMAILBOX name takes the
        /// next number wherever it sits; indent grows only beneath a folder that received such a
        /// name.
        /// </summary>
        private void IterateOutlookFolders(ref int index, int indent, RDOFolder folder, int prefixLength, Dictionary<string, Folder> outlookFolders)
        {
            if (folder != null)
            {
                // Kept so the collection itself can be released after all its children are
                // processed.
                RDOFolders subfolders = folder.Folders;
                var subfoldersSorted = this.SortedFolders(subfolders);

                int count = subfoldersSorted.Count;
                if (count > 0)
                {
                    foreach (RDOFolder subfolder in subfoldersSorted)
                    {
                        // Set only in the INDEXANDMAILBOX branch, so only children of a renamed
                        // folder are pushed one indent level deeper.
                        bool indented = false;
                        if (subfolder != null)
                        {
                            // Unflagged folders are not renamed but are still recursed into below,
                            // at the same indent.
                            if (subfolder.ShowAsOutlookAB)
                            {
                                switch (m_handling)
                                {
                                    case AddressBooksNamesHandling.INDEXANDMAILBOX:
                                        string mailbox = null;

                                        // prepend mailbox only for public root
                                        if (indent == 0)
                                        {
                                            Folder outlookFolder;
                                            // TryGetValue leaves outlookFolder null when the
                                            // EntryID is absent, and then no mailbox prefix is
                                            // added.
                                            outlookFolders.TryGetValue(subfolder.EntryID, out outlookFolder);
                                            if (outlookFolder != null)
                                            {
                                                mailbox = outlookFolder.Owner;

                                                // A non-empty owner gets a trailing backslash as
                                                // separator; a null mailbox formats as an empty
                                                // string.
                                                if (!String.IsNullOrEmpty(mailbox))
                                                    mailbox = String.Format("{0}\\", mailbox);
                                            }
                                        }
                                        // Indent 0 gives one space and indent n gives (n+1)*2
                                        // spaces, e.g. width 2, index 3, indent 0, owner "Sales"
                                        // gives "03 Sales\Inbox"; index 4 at indent 1 gives "04
                                        // Inbox".
                                        subfolder.AddressBookName = String.Format("{0:D" + prefixLength + "}{1}{2}{3}",
                                            // index
                                            index,
                                            //indenting
                                            new String(' ', indent == 0 ? 1 : (indent + 1) * 2),
                                            //optional mailbox prefix
                                            mailbox,
                                            //folder name
                                            subfolder.Name);

                                        // Only this mode consumes index numbers; the other modes
                                        // leave index unchanged.
                                        index++;
                                        if (indented == false)
                                            indented = true;
                                        break;
                                    case AddressBooksNamesHandling.DISPLAYPATH:
                                        Folder foundFolder;
                                        outlookFolders.TryGetValue(subfolder.EntryID, out foundFolder);
                                        // A folder with no dictionary entry keeps its current
                                        // address book name.
                                        if (foundFolder != null)
                                        {
                                            subfolder.AddressBookName = foundFolder.DisplayPath;
                                        }
                                        break;
                                    case AddressBooksNamesHandling.USEDEFAULTNAME:
                                        subfolder.AddressBookName = subfolder.Name;
                                        break;
                                }
                            }

                            // Descends before the next sibling, so children are numbered directly
                            // after their parent.
                            IterateOutlookFolders(ref index, indented == true ? indent + 1 : indent, subfolder, prefixLength, outlookFolders);
                            if (subfolder != null && Marshal.IsComObject(subfolder))
                            {
                                Marshal.ReleaseComObject(subfolder);
                            }
                        }
                    }
                    if (subfolders != null && Marshal.IsComObject(subfolders))
                    {
                        Marshal.ReleaseComObject(subfolders);
                    }
                }
            }
        }

        /// <summary>
        /// Counts flagged folders at all depths recursively, releasing each subfolder COM reference
        /// after it is visited.
        /// </summary>
        private int CountAddressBooks(RDOFolder folder)
        {
            int count = 0;
            for (int i1 = 1; i1 <= folder.Folders.Count; i1++)
            {
                RDOFolder subfolder = folder.Folders[i1];
                if (subfolder != null)
                {
                    if (subfolder.ShowAsOutlookAB)
                    {
                        count++;
                    }
                    count += CountAddressBooks(subfolder);
                    if (subfolder != null && Marshal.IsComObject(subfolder))
                    {
                        Marshal.ReleaseComObject(subfolder);
                    }
                }
            }
            return count;
        }

    }
}
