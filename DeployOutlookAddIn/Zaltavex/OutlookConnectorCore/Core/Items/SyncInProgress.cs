using System.Collections.Generic;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;

namespace Zaltavex.OutlookConnectorCore.Core.Items
{
    /// <summary>
    /// Class used to track Synchonizations in progress. It acts like a C# Dictionary (ListDictionary in .NET 1.1), but adds additional checks for inProgress sync which may result in loss of item if inProgress sync is finished after eg. new item was saved. Operation in this class are lowelvel and elementary. Proper handling for itemSync belongs to controler because of handling of events and BL issues.
    /// </summary>
    public class SyncInProgress
    {
        public int Count
        {
            get { return m_hash.Count; }
        }

        /// <summary>
        /// Exposed so subclasses can hold the same lock across several calls. Monitor locks are
        /// reentrant, so the nested calls do not deadlock.
        /// </summary>
        protected object Locker
        {
            get { return m_locker; }
        }

        ///Support for handling lock externally.
        private readonly object m_locker = new object();
        private ILoader m_loader;
        private Dictionary<string, ItemSyncTask> m_hash;

        public SyncInProgress(ILoader loader)
        {
            m_loader = loader;
            m_hash = new Dictionary<string, ItemSyncTask>();
        }

        /// <summary>
        /// Checks presence of enquired key - itemSync guid.
        /// </summary>
        /// <param name="key">Id of checked thread</param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            lock (Locker)
            {
                return (m_hash.ContainsKey(key));
            }
        }

        /// <summary>
        /// Handles thread safety while getting certain value from hash.
        /// </summary>
        /// <param name="key">guid</param>
        /// <param name="val">reference container - same as value in hash which is enquired</param>
        /// <returns>true - successed</returns>
        public bool TryGetValue(string key, out ItemSyncTask val)
        {
            lock (Locker)
            {
                return (m_hash.TryGetValue(key, out val));
            }
        }

        /// <summary>
        /// Thread-safe add.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public void Add(string key, ItemSyncTask val)
        {
            lock (Locker)
            {
                // The icon is switched on only when the collection goes from empty to non-empty.
                // This runs inside the lock, so concurrent adds cannot both see zero.
                if (m_hash.Count == 0)
                {
                    m_loader.ChangeItemSyncIcon(true);
                }
                // Dictionary.Add throws on a duplicate key and leaves the collection unchanged.
                m_hash.Add(key, val);
            }
        }

        /// <summary>
        /// Thread-safe remove
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            lock (Locker)
            {
                m_hash.Remove(key);
                // Runs after every removal, including of an absent key, so an already empty
                // collection sends false again.
                if (m_hash.Count == 0)
                {
                    m_loader.ChangeItemSyncIcon(false);
                }
            }
        }
    }
}
