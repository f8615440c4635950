using Zaltavex.GarviTra.Interfaces;
using System;
using System.Collections.Generic;

namespace Zaltavex.GarviTra.Threads
{
	public class ThreadSafeQueue<T> : IQueue<T> where T : class
	{
		// object for locking
		private readonly object m_locker = new object();
		protected object Locker
		{
			// Lets subclasses lock the same object and combine operations atomically.
			get { return m_locker; }
		}

		/// <summary>
		/// Raised when new item is added into queue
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

		// delegate for NewItemAdded event
		protected QueueEventDelegate m_queueEvent;

		protected virtual void OnNewItemAdded(EventArgs e)
		{
			QueueEventDelegate eventListener;
			lock (Locker)
			{
				// The delegate is copied under the lock and invoked outside it, so handlers may
				// call back into the queue.
				eventListener = m_queueEvent;
			}
			if (eventListener != null)
			{
				eventListener(this, e);
			}
		}

		/// <summary>
		/// Gets if queue is empty
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				lock (Locker)
				{
					return m_queue.Count == 0;
				}
			}
		}

		/// <summary>
		/// Gets number of items in queue
		/// </summary>
		public int Count
		{
			get
			{
				lock (Locker)
				{
					return m_queue.Count;
				}
			}
		}

		protected Queue<T> m_queue = new Queue<T>();
		/// <summary>
		/// Enqueue
		/// </summary>
		/// <param name="request"></param>
		public virtual void Enqueue(T request)
		{
			lock (Locker)
			{
				m_queue.Enqueue(request);
			}
			// Raised after the lock is released, so a handler that dequeues finds the item.
			OnNewItemAdded(new EventArgs());
		}

		/// <summary>
		/// Dequeue
		/// </summary>
		/// <returns></returns>
		public virtual T Dequeue()
		{
			lock (Locker)
			{
				if (m_queue.Count > 0)
				{
					return m_queue.Dequeue();
				}
				// Null means empty. A null that was enqueued looks the same.
				return null;
			}
		}

		/// <summary>
		/// Clears the queue
		/// </summary>
		public virtual void Clear()
		{
			lock (Locker)
			{
				m_queue.Clear();
			}
		}
	}
}
