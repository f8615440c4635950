using System;
using System.Collections.Generic;

namespace ZaltaVex.OutlookConnectorTools
{
    /// <summary>
    /// Thread safe queue implementation.
    /// Wraps the generic Queue class and synchronizes all access to it.
    /// </summary>
    public class ThreadSafeQueue<T> : Interfaces.IQueue<T> where T : class
    {
        /// <summary>
        /// Subclasses that touch this queue directly must hold Locker, or they race the
        /// synchronized members.
        /// </summary>
        protected Queue<T> m_queue = new Queue<T>();

        private readonly Object m_locker = new Object();

        /// <summary>
        /// Object locker the queue internally uses
        /// Can be used by child classes to synchronize actions together
        /// </summary>
        protected Object Locker
        {
            get { return m_locker; }
        }

        /// <summary>
        /// New item is added into the queue
        /// </summary>
        protected QueueEventDelegate m_queueEvent;

        /// <summary>
        /// New item is added into the queue
        /// </summary>
        public event QueueEventDelegate NewItemAdded
        {
            add
            {
                lock (Locker)
                {
                    m_queueEvent += value;
                }
            }

            remove
            {
                lock (Locker)
                {
                    m_queueEvent -= value;
                }
            }
        }

        protected virtual void OnNewItemAdded(EventArgs e)
        {
            QueueEventDelegate handler;
            // The handler is copied under the lock and invoked outside it, so handlers can call
            // back into the queue without deadlocking. A handler removed after the copy may still
            // be called once.
            lock (Locker)
            {
                handler = m_queueEvent;
            }

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public bool IsEmpty
        {
            get 
            {
                lock (Locker)
                {
                    return (m_queue.Count == 0);
                }
            }
        }

        public int Count
        {
            get { lock( Locker ) { return m_queue.Count; } }
        }

        public virtual void Enqueue( T request )
        {
            lock( Locker )
            {
                m_queue.Enqueue(request);
            }

            // Raised after the lock is released, so another thread may already have dequeued the
            // item before handlers run.
            OnNewItemAdded(new EventArgs());
        }

        public virtual T Dequeue()
        {
            lock (Locker)
            {
                if (m_queue.Count > 0)
                {
                    return m_queue.Dequeue();
                }
                else
                {
                    // Returns null rather than throwing when empty, so a null that was enqueued
                    // cannot be told apart from an empty queue.
                    return (null);
                }
            }
        }

        /// <summary>
        /// Synchronized queue purge
        /// </summary>
        public virtual void Clear()
        {
            lock( Locker )
            {
                m_queue.Clear();
            }
        }
    }
}
