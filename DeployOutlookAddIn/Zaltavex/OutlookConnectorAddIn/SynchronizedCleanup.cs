/*
 * Keeps a process-wide list of item entry IDs, each paired with a folder ID, and later strips
 * those IDs out of the local change dictionaries passed to Cleanup. Add records an ID, IsPresent
 * tells whether it is currently recorded, and Cleanup removes every recorded ID from all five
 * dictionaries and then forgets them. So an ID must be added before a Cleanup call for that call
 * to remove it. Every member takes the one lock object exposed as Locker, so callers can also hold
 * it around several calls.
 */
using System.Collections.Generic;
using System.Linq;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorAddIn
{
    public class SynchronizedCleanup
    {
        private SynchronizedCleanup()
        { // singleton
        }

        /// <summary>
        /// Nested's static field is created by the CLR's type initialiser on first access, so the
        /// single instance is built lazily and only once, even across threads.
        /// </summary>
        public static SynchronizedCleanup Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// Monitor locks are reentrant, so a caller already holding Locker can still call Add,
        /// IsPresent or Cleanup on the same thread.
        /// </summary>
        public object Locker
        {
            get { return m_locker; }
        }

        public void Cleanup(Folder folder, Dictionary<string, Item> localDeletedHash,
            Dictionary<string, Tuple<Item, Folder>> localMovedOutHash, Dictionary<string, Item> localAddedHash,
            Dictionary<string, Item> localMovedInHash, Dictionary<string, Item> localCopiedInHash)
        {
            lock (Locker)
            {
                Item item;
                Tuple<Item, Folder> tupleItem;

                // Matching is by entry ID only; the stored folder ID plays no part, and an ID
                // missing from a dictionary is simply skipped there.
                foreach (var entryInfo in m_entryIds)
                {
                    var entryId = entryInfo.Item1;
                    var folderId = entryInfo.Item2;
                    if (localDeletedHash.TryGetValue(entryId, out item))
                    {
                        localDeletedHash.Remove(entryId);
                    }

                    if (localMovedOutHash.TryGetValue(entryId, out tupleItem))
                    {
                        localMovedOutHash.Remove(entryId);
                    }

                    if (localAddedHash.TryGetValue(entryId, out item))
                    {
                        localAddedHash.Remove(entryId);
                    }

                    if (localMovedInHash.TryGetValue(entryId, out item))
                    {
                        localMovedInHash.Remove(entryId);
                    }

                    if (localCopiedInHash.TryGetValue(entryId, out item))
                    {
                        localCopiedInHash.Remove(entryId);
                    }
                }

                // Both lists are emptied together, so after Cleanup IsPresent returns false for
                // every ID until it is added again.
                m_entryIds.Clear();
                m_entryIdsList.Clear();
            }
        }

        public bool IsPresent(string entryId)
        {
            lock (Locker)
            {
                return m_entryIdsList.Contains(entryId);
            }
        }

        public void Add(string itemId, string folderId)
        {
            lock (Locker)
            {
                // Duplicates are not filtered out; adding the same ID twice stores it twice, and
                // Cleanup removes it once per entry.
                m_entryIds.Add(new Tuple<string, string>(itemId, folderId));
                m_entryIdsList.Add(itemId);
            }
        }

        private readonly object m_locker = new object();
        /// <summary>
        /// Pairs of (itemId, folderId); m_entryIdsList holds the same IDs alone for IsPresent, and
        /// both lists are changed together.
        /// </summary>
        private List<Tuple<string, string>> m_entryIds = new List<Tuple<string, string>>();
        private List<string> m_entryIdsList = new List<string>();

        private class Nested
        {
            internal static readonly SynchronizedCleanup instance = new SynchronizedCleanup();
        }
    }
}
