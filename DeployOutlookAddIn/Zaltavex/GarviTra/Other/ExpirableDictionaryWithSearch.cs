/*
 * Holds ExpirableItem entries in the order they were added, each stamped with the local time of
 * its Add, and answers whether any entry has a given entry id. A timer started in the constructor
 * runs every second on another thread. It removes expired entries from the front of the list and
 * raises ObjectExpired for each one after leaving the lock. For that reason all list access goes
 * through m_locker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorAddIn.Tools;

namespace Zaltavex.GarviTra.Other
{
    /// <summary>
    /// Timed list of ignored items that can be searched by entry id. A timer removes the entries
    /// older than the expiration and raises ObjectExpired for each of them.
    /// </summary>
    public class ExpirableDictionaryWithSearch : IDisposable
    {
        private const int c_checkPeriod = 1000;

        /// <summary>
        /// Entry lifetime in milliseconds; with the one-second check, an entry given 5000 is
        /// removed between 5000 and about 6000 ms after Add.
        /// </summary>
        private readonly int m_expiration;
        private readonly List<KeyValuePair<ExpirableItem, DateTime>> m_list;
        private readonly object m_locker = new object();
        private Timer m_timer;
        private bool m_isDisposed;

        public event EventHandler<ObjectExpiredEventArgs<ExpirableItem>> ObjectExpired;

        public ExpirableDictionaryWithSearch(int expiration)
        {
            m_expiration = expiration;
            m_list = new List<KeyValuePair<ExpirableItem, DateTime>>();
            m_timer = new Timer(OnTimer, null, c_checkPeriod, c_checkPeriod);
        }

        public void Add(ExpirableItem key, bool value)
        {
            lock (m_locker)
            {
                // Appending keeps the list ordered by add time, which lets OnTimer stop at the
                // first young entry.
                m_list.Add(new KeyValuePair<ExpirableItem, DateTime>(key, DateTime.Now));
            }
        }

        public bool ContainsId(string entryId)
        {
            lock (m_locker)
            {
                foreach (var entry in m_list)
                {
                    if (entry.Key.EntryId == entryId)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsEmpty()
        {
            lock (m_locker)
            {
                return m_list.Count == 0;
            }
        }

        private void OnTimer(object state)
        {
            List<ExpirableItem> expired = new List<ExpirableItem>();
            lock (m_locker)
            {
                DateTime now = DateTime.Now;
                int removeCount = 0;
                foreach (var entry in m_list)
                {
                    // The first entry still under the expiration ends the scan, since every later
                    // entry was added after it.
                    if (now.Subtract(entry.Value).TotalMilliseconds < m_expiration)
                    {
                        break;
                    }
                    removeCount++;
                }
                for (int i = 0; i < removeCount; i++)
                {
                    expired.Add(m_list[i].Key);
                }
                m_list.RemoveRange(0, removeCount);
            }

            // Handlers run outside the lock so that other callers are not held up by them; the
            // delegate is copied so a concurrent unsubscribe cannot null it between the check and
            // the call.
            EventHandler<ObjectExpiredEventArgs<ExpirableItem>> handler = ObjectExpired;
            if (handler == null)
            {
                return;
            }
            foreach (ExpirableItem item in expired)
            {
                try
                {
                    // A failing handler is logged, and the remaining expired items are still
                    // reported.
                    handler(this, new ObjectExpiredEventArgs<ExpirableItem>(item));
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("Expired object handler failed", ex);
                }
            }
        }

        public void Dispose()
        {
            lock (m_locker)
            {
                if (m_isDisposed)
                {
                    return;
                }
                m_isDisposed = true;
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
                m_list.Clear();
            }
        }
    }
}
