using System.Collections.Generic;

namespace Zaltavex.GarviTra.Threads
{	

	/// <summary>
	/// Thread safe Collection
	/// </summary>

	public class ThreadSafeCollection<T, K> 
	{
		/// <summary>
		/// Each method is atomic on its own. A sequence such as ContainsKey followed by the indexer
		/// is not, unless the caller holds Locker.
		/// </summary>
		Dictionary<T, K> m_collection = new Dictionary<T, K>();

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
		/// Lockable Secure. returns value under lock 
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public K this[T index]
		{
			get
			{
				lock (Locker)
				{
					// A missing key throws KeyNotFoundException. The setter adds the key or
					// overwrites its value.
					return m_collection[index];
				}
			}
			set
			{
				lock (Locker)
				{
					m_collection[index] = value;
				}
			}
		}

		/// <summary>
		/// Add value
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(T key, K value)
		{
			lock (Locker)
			{
				// A duplicate key throws ArgumentException, unlike the indexer setter.
				m_collection.Add(key, value);
			}
		}

		/// 
		/// Remove value based on key
		/// 
		/// <param name="key"></param>
		public void Remove(T key)
		{
			lock(Locker)
			{
				// Dictionary.Remove ignores a missing key.
				m_collection.Remove(key);
            }
        }

		/// 
		/// Remove value based on key if exists
		/// 
		/// <param name="key"></param>
		public void TryRemove(T key)
		{
			lock (Locker)
			{
				if (m_collection.ContainsKey(key))
				{
					m_collection.Remove(key);
				}
			}
		}

		/// <summary>
		/// Lockable Secure. Try to get value under lock 
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetValue(T key, out K value)
		{
			bool retVal = false;
			lock (Locker)
			{
				// value is default(K) when the key is absent.
				retVal = m_collection.TryGetValue(key, out value);
			}
			return retVal;
		}

		/// <summary>
		/// Lockable 
		/// </summary>
		public void Clear()
		{
			lock (Locker)
			{
				m_collection.Clear();
			}
		}

		/// <summary>
		/// Lockable Secure. Determines whether theDictionary contains the specified key. under lock 
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ContainsKey(T key)
		{
			lock (Locker)
			{
				return m_collection.ContainsKey(key);
			}

		}
	}
}
