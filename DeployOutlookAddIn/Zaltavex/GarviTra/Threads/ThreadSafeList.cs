using System.Collections.Generic;
using System.Threading;

namespace Zaltavex.GarviTra.Threads
{	

	/// <summary>
	/// Thread safe List
	/// </summary>

	public class ThreadSafeList<T> 
	{
		/// <summary>
		/// Every access goes through m_locker.
		/// </summary>
		List<T> m_collection = new List<T>();

		// object for locking
		private readonly object m_locker = new object();
		protected object Locker
		{
			get { return m_locker; }
		}

		/// <summary>
		/// Get Count
		/// </summary>
		public int Count
		{
			get
			{
				lock (Locker)
				{
					return m_collection.Count;
				}
			}
		}

		/// <summary>
		/// Add to the List
		/// </summary>
		/// <param name="value"></param>
		public void Add(T value)
		{
			lock (Locker)
			{
				m_collection.Add(value);
			}
		}

		/// 
		/// Remove value
		/// 
		/// <param name="value"></param>
		public void Remove(T value)
		{
			lock (Locker)
			{
				// Removes only the first equal item; a missing item is ignored.
				m_collection.Remove(value);
			}
		}

		/// 
		/// Remove value if exists
		/// 
		/// <param name="value"></param>
		public void TryRemove(T value)
		{
			lock (Locker)
			{
				if (m_collection.Contains(value))
				{
					m_collection.Remove(value);
				}
			}
		}
		
		/// <summary>
		/// Clear
		/// </summary>
		public void Clear()
		{
			lock (Locker)
			{
				m_collection.Clear();
			}
		}

		/// <summary>
		/// Returns Array with content
		/// </summary>
		/// <returns>Array of items in List</returns>
		public T[] ToArray()
		{
			lock(Locker)
			{
				// Returns a snapshot that the caller can iterate without the lock. Later changes
				// do not show in it.
				return m_collection.ToArray();
			}
		}
	}
}
