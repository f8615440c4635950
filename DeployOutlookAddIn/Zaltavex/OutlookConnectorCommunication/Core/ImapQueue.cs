namespace Zaltavex.OutlookConnectorCommunication.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Round-robin queue; each pop returns the next item in turn.
    /// </summary>
    /// <typeparam name="T">T will be the generic object you will push in and pull out.</typeparam>
    public class ImapQueue<T> where T : class
    {
        /// <summary>
        /// Holds items
        /// </summary>
        private List<T> m_objectsQueue = new List<T>();

        /// <summary>
        /// Locker for thread
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Our position in queue
        /// </summary>
        private int m_position;

        /// <summary>
        /// Object for locking
        /// </summary>
        protected object Locker { get { return m_locker; } }

        /// <summary>
        /// Gets the current position in queue and Controls the restore point.
        /// </summary>
        /// <returns>The actual position of element.</returns>
        private int Position
        {
            // Reading this property advances the position, so every read has a side effect.
            // m_position starts at 0, so with three items successive pops return indexes 1, 2, 0,
            // 1 and so on. With one item it always returns 0.
            get
            {
                lock (Locker)
                {
                    if (m_position + 1 == m_objectsQueue.Count)
                    {
                        m_position = 0; // Restore queue when needed...
                    }
                    else
                    {
                        m_position++;
                    }
                    return m_position; // Returns the updated position
                }
            }
        }

        /// <summary>
        /// Pushes object into the queue;
        /// </summary>
        /// <param name="itemObject">The <i>Object</i> you want to push in.</param>
        public void Push(T itemObject)
        {
            // Items are never removed, and Pop returns an item without taking it out of the list.
            lock (Locker)
            {
                this.m_objectsQueue.Add(itemObject);
            }
        }

        /// <summary>
        /// Method for extracting items in queue.
        /// </summary>
        /// <returns>Object of query.</returns>
        public T Pop()
        {
            T item = default(T);

            lock (Locker)
            {
                // Position takes the same lock again on this thread. Monitor locks are re-entrant,
                // so the nested lock cannot deadlock.
                item = m_objectsQueue[Position];
            }

            return item;
        }
    }
}
