using System;
using System.Collections.Generic;


namespace Zaltavex.GarviTra.Threads
{
	/// <summary>
	/// FolderBasedQueue is queue that stores items partitioned per folder. On Dequueu, it tries to return item from same folder as it was last time returned, if available.
	/// If not, it returns item from different queue
	/// If the Queue is sealed, Dequeue() always returns NULL
	/// </summary><typeparam name="T">Type of content</typeparam>
	public class FolderBasedQueue<T> where T : class
	{
		/// <summary>
		/// Raised when new item from any folder is added into queue
		/// </summary>
		public event FolderQueueEventDelegate NewItemAdded
		{
			add
			{
				// Subscription changes take the same lock that OnNewItemAdded uses to copy the
				// delegate.
				lock (m_locker)
				{
					m_queueEvent += value;
				}
			}
			remove
			{
				lock (m_locker)
				{
					m_queueEvent -= value;
				}
			}
		}

		// delegate for NewItemAdded event
		protected FolderQueueEventDelegate m_queueEvent;

		/// <summary>
		/// If TRUE, queue is sealed, Dequeue returns only NULL, Enqueue stores item bute without signal
		/// </summary>
		bool m_isSealed = false;
		public bool IsSealed
		{
			get
			{
				lock (m_locker)
				{
					return m_isSealed;
				}
			}
		}

		/// <summary>
		/// If true, queue is empty, due to that no items are returned on Dequeue
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				lock (m_locker)
				{
					// Count takes m_locker again. Monitor locks are reentrant on the same thread,
					// so the nesting cannot deadlock.
					return Count == 0;
				}
			}
		}

		/// <summary>
		/// Get number of items in queue
		/// </summary>
		public int Count
		{
			get
			{
				lock (m_locker)
				{
					// Lists emptied but not yet removed add 0.
					var ret = 0;
					foreach (var item in m_queues)
					{
						ret += item.Value.Count;
					}
					return ret;
				}
			}
		}

		// object for locking
		private readonly object m_locker = new object();
		// queue dictionary
		Dictionary<string, List<T>> m_queues = new Dictionary<string, List<T>>();

		/// <summary>
		/// Empty means no preferred folder, and Dequeue goes straight to scanning m_folders.
		/// </summary>
		string m_currentfolder = string.Empty;
		// contains list of known folders
		List<string> m_folders = new List<string>();

		protected virtual void OnNewItemAdded(
			EventArgs e)
		{
			FolderQueueEventDelegate eventListener;
			lock (m_locker)
			{
				// The delegate is copied under the lock and invoked outside it, so handlers can
				// call back into the queue while holding no lock.
				eventListener = m_queueEvent;
			}
			if (eventListener != null)
			{
				eventListener(this, e);
			}
		}

		/// <summary>
		/// Insert item into queue
		/// </summary>
		/// <param name="folder">Folder id</param>
		/// <param name="request">item message</param>
		public void Enqueue(string folder, T request)
		{
			Enqueue(folder, request, false);
		}

		/// <summary>
		/// Insert item into queue with first priority
		/// </summary>
		/// <param name="folder">Folder id</param>
		/// <param name="request">item message</param>
		public void EnqueuePriority(string folder, T request)
		{
			Enqueue(folder, request, true);
		}

		void Enqueue(string folder, T request, bool first)
		{

			lock (m_locker)
			{
				List<T> queue;
				// A null folder makes the Dictionary throw ArgumentNullException.
				if (!m_queues.TryGetValue(folder, out queue))
				{
					queue = new List<T>();
					m_queues.Add(folder, queue);
				}
				// A priority item goes to the front of its own folder only, not ahead of other
				// folders.
				if (first)
					queue.Insert(0, request);
				else
					queue.Add(request);
				// remember the folder
				if (!m_folders.Contains(folder))
					m_folders.Add(folder);
			}

			// No event is raised while sealed, and Unseal raises none. Items stored while sealed
			// wait for the next Enqueue or a Dequeue call.
			if (!IsSealed)
				OnNewItemAdded(new EventArgs());
		}

		/// <summary>
		/// Return next item in queue. If previous folder has items, these are returned first. if not, some other not empty queue is found if exist
		/// Null if 
		/// - nothing is in queue
		/// - or queue is sealed
		/// </summary>
		/// <returns>Item to be returned or null if queue is sealed or empty</returns>
		/// 
		public T Dequeue()
		{
			lock (m_locker)
			{
				List<T> queue = null;
				T ret = null;
				// While sealed, Dequeue returns null even when items are stored.
				if (!m_isSealed)
				{

					// check if current folder is provided and has items
					if (!string.IsNullOrEmpty(m_currentfolder))
					{
						// The current folder's empty list is removed here, and the fallback scan
						// below runs.
						if (m_queues.TryGetValue(m_currentfolder, out queue))
						{
							if (queue.Count > 0)
							{
								ret = queue[0];
								queue.RemoveAt(0);
							}
							else
							{
								// empty queue remove it
								m_queues.Remove(m_currentfolder);
							}
						}
					}
					if (ret == null)
					{

						// find not empty queue in folder list, the order
						// tries respect the latest folder with items, but don't prefere it
						foreach (var folder in m_folders)
						{
							if (m_queues.TryGetValue(folder, out queue))
							{
								if (queue.Count > 0)
								{
									ret = queue[0];
									queue.RemoveAt(0);
									break;
								}
								else
								{
									// empty queue remove it
									m_queues.Remove(folder);
								}
							}
						}
					}
					// remove no longer existing queues from folder list
					for (int i = m_folders.Count - 1; i >= 0; i--)
					{
						// Drops folders whose list is gone, including ones added by SetFolder
						// without items. The loop runs backwards so RemoveAt does not skip
						// entries.
						if (!m_queues.ContainsKey(m_folders[i]))
							m_folders.RemoveAt(i);
					}
				}

				return ret;
			}
		}

		/// <summary>
		/// Set folder to be Dequeued first
		/// </summary>
		/// <param name="folder">Folder id to set priority</param>
		public void SetFolder(string folder)
		{

			lock (m_locker)
			{
				// m_currentfolder is not cleared when its list empties; it stays preferred until
				// the next SetFolder.
				m_currentfolder = folder;
				if (m_folders.Contains(folder))
					m_folders.Remove(folder);
				m_folders.Insert(0, folder);
			}
		}

		/// <summary>
		/// Sets st queue sealed property to TRUE
		/// </summary>
		public void Seal()
		{
			lock (m_locker)
			{
				m_isSealed = true;
			}
		}

		/// <summary>
		/// Sets st queue sealed property to FALSE
		/// </summary>
		public void Unseal()
		{
			lock (m_locker)
			{
				m_isSealed = false;
			}
		}
	}
}
