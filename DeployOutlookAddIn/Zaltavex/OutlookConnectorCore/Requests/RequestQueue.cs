/*
 * A request queue that drops any request whose key is already pending and can be closed to hold
 * back consumers. Enqueue records each new key in m_hash, and Dequeue removes the key it
 * recomputes from the dequeued request, which lets an equal request in again. While the queue is
 * closed, requests still get in, but Dequeue and Peek return null and no new-item event is raised.
 */
using System;
using System.Collections.Generic;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorDefs.Interfaces;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class RequestQueue : MultiTypeThreadSafeQueue<IRequest>
    {
        /// <summary>
        /// Keys of the pending requests; only the keys matter, and every value is true.
        /// </summary>
        private Dictionary<string, bool> m_hash;

        private bool m_isOpened;

        public bool IsOpened
        {
            get
            {
                return m_isOpened;
            }
        }

        public RequestQueue()
             : base()
        {
            m_hash = new Dictionary<string, bool>();
            Open();
        }

        public void Open()
        {
            lock (Locker)
            {
                m_isOpened = true;
            }
        }

        public void Close()
        {
            lock (Locker)
            {
                m_isOpened = false;
            }
        }

        public override void Enqueue(IRequest request)
        {
            lock (Locker)
            {
                string hashKey = request.GetHashKey();

                if (!m_hash.ContainsKey(hashKey))
                {
                    m_hash.Add(hashKey, true);
                    base.Enqueue(request);
                }
            }

            // This runs even when the request was dropped as a duplicate, so consumers may be
            // woken without a new item.
            if (m_isOpened)
            {
                OnNewItemAdded(new EventArgs());
            }
        }

        public override IRequest Dequeue()
        {
            lock (Locker)
            {
                if (m_isOpened)
                {
                    IRequest obj = base.Dequeue();

                    if (obj != null)
                    {
                        // The key must equal the one computed at Enqueue; otherwise the old entry
                        // stays and later equal requests keep being dropped.
                        string hashKey = obj.GetHashKey();
                        m_hash.Remove(hashKey);
                    }

                    return obj;
                }

                return null;
            }
        }

        public override IRequest Peek()
        {
            lock (Locker)
            {
                if (m_isOpened)
                {
                    return base.Peek();
                }

                return null;
            }
        }
    }
}
