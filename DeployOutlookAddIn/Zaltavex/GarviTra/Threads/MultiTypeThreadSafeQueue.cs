using Zaltavex.GarviTra.Interfaces;
using System;
using System.Collections.Generic;

namespace Zaltavex.GarviTra.Threads
{
	/// <summary>
	/// Queue with two lines where differences are only in Dequeue... from non-priority is returned only when priority is empty
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class MultiTypeThreadSafeQueue<T> : IQueue<T> where T : class
	{
		// object for locking
		private readonly object m_locker = new object();
		/// <summary>
		/// Lets subclasses lock the same object and combine several operations atomically.
		/// </summary>
		protected object Locker
		{
			get { return m_locker; }
		}
		protected Queue<T> m_queue = new Queue<T>();
		protected Queue<T> m_queuePriority = new Queue<T>();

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
					return (m_queue.Count == 0) && (m_queuePriority.Count == 0);
				}
			}
		}

		/// <summary>
		/// Gets number of items in both queues
		/// </summary>
		public int Count
		{
			get
			{
				lock (Locker)
				{
					return m_queue.Count + m_queuePriority.Count;
				}
			}
		}

		/// <summary>
		/// Enqueues request into priority queue
		/// </summary>
		/// <param name="request"></param>
		public virtual void EnqueuePriority(T request)
		{
			lock (Locker)
			{
				m_queuePriority.Enqueue(request);
			}
			// Raised after the lock is released, so a handler that dequeues finds the item. One
			// event is raised per item.
			OnNewItemAdded(new EventArgs());
		}

		/// <summary>
		/// Enqueues request into normal queue
		/// </summary>
		/// <param name="request"></param>
		/// 
		public virtual void Enqueue(T request)
		{
			lock (Locker)
			{
				m_queue.Enqueue(request);
			}
			OnNewItemAdded(new EventArgs());
		}

		/// <summary>
		/// Dequeue items from priority queue first... when empty dequeue from normal
		/// </summary>
		/// <returns></returns>
		///
		public virtual T Dequeue()
		{
			lock (Locker)
			{
				// dequeue from priority
				if (m_queuePriority.Count > 0)
				{
					return m_queuePriority.Dequeue();
				}
				// dequeue from common queue
				if (m_queue.Count > 0)
				{
					return m_queue.Dequeue();
				}
				// no item
				return null;
			}
		}


		/// <summary>
		/// Peek item from priority queue first... when empty peek from normal
		/// </summary>
		/// <returns></returns>
		///
		public virtual T Peek()
		{
			lock (Locker)
			{
				// peek from priority
				if (m_queuePriority.Count > 0)
				{
					return m_queuePriority.Peek();
				}
				// peek from common queue
				if (m_queue.Count > 0)
				{
					return m_queue.Peek();
				}
				// no item
				return null;
			}
		}

		/// <summary>
		/// Clear the queues
		/// </summary>
		/// 
		public virtual void Clear()
		{
			lock (Locker)
			{
				// Clearing raises no event.
				m_queue.Clear();
				m_queuePriority.Clear();
			}
		}
	}
}
