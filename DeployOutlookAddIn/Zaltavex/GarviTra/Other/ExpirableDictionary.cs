/*
 * A thread-safe dictionary whose entries drop out once older than a given number of milliseconds.
 * Each public call takes one lock, purges expired entries, then uses the inner dictionary, so
 * expiry happens only during calls.
 */
namespace Zaltavex.GarviTra.Other {
    using System;
    using System.Collections.Generic;

    public class ExpirableDictionary<T, Q> {
        private int m_expiration;
        private Dictionary<T, Q> m_dictionary;
        /// <summary>
        /// Keys with their add times, appended in add order so the oldest sit at the front.
        /// </summary>
        private List<Tuple<T, DateTime>> m_list;
        private readonly object m_locker = new object();

        public ExpirableDictionary(int expiration) {
            m_dictionary = new Dictionary<T, Q>();
            m_list = new List<Tuple<T, DateTime>>();
            m_expiration = expiration;
        }

        public void Add(T key, Q val) {
            lock (m_locker) {
                ProcessExpiration();
                // An existing key keeps its old value and timestamp.
                if (!m_dictionary.ContainsKey(key)) {
                    m_list.Add(new Tuple<T, DateTime>(key, DateTime.Now));
                    m_dictionary.Add(key, val);
                }
            }
        }

        public bool TryGetValue(T key, out Q val) {
            lock (m_locker) {
                ProcessExpiration();
                return m_dictionary.TryGetValue(key, out val);
            }
        }

        public bool ContainsKey(T key) {
            lock (m_locker) {
                ProcessExpiration();
                return m_dictionary.ContainsKey(key);
            }
        }

        private void ProcessExpiration() {          
            DateTime now = DateTime.Now;
            int removeCount = 0;
            // Counts leading expired entries, stopping at the first fresh one; expiration 1000 and
            // ages 1500, 1200, 300 give removeCount 2.
            foreach(var item in m_list) {
                if (now.Subtract(item.Item2).TotalMilliseconds < m_expiration)
                    break;
                removeCount++;
            }
            if (removeCount > 0) {
                // Removes the prefix backwards so lower indices stay valid.
                for(int i = removeCount; i > 0; --i) {
                    m_dictionary.Remove(m_list[i - 1].Item1);
                    m_list.RemoveAt(i - 1);
                }
            }
        }
    }
}
