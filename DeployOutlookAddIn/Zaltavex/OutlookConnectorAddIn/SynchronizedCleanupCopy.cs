/*
 * Keeps one shared record of item ids, each paired with a folder id. Add records an id, and
 * IsPresent checks whether an id has been recorded. Cleanup removes every recorded item id from
 * five dictionaries that the caller passes in, then forgets all recorded ids. All three methods
 * lock the object that Locker exposes, so a caller can hold it across several calls.
 */
using System.Collections.Generic;

using Zaltavex.GarviTra.Other;

using Outlook = Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorAddIn
{
	public class SynchronizedCleanup
	{
		#region Singleton

		/// <summary>
		/// Singleton implementation (thread-safe)
		/// </summary>
		private class Nested
		{
			/// <summary>
			/// The empty static constructor makes the runtime build instance only when Nested is
			/// first used, which happens on the first read of Instance.
			/// </summary>
			static Nested()
			{
			}

			public Nested()
			{
			}

			internal static readonly SynchronizedCleanup instance = new SynchronizedCleanup();
		}

		SynchronizedCleanup()
		{
		}

		public static SynchronizedCleanup Instance
		{
			get
			{
				return Nested.instance;
			}
		}

		#endregion

		private readonly object m_locker = new object();
		private readonly List<Tuple<string, string>> m_entryIds = new List<Tuple<string, string>>();
		/// <summary>
		/// Holds only the item ids, in step with m_entryIds, so IsPresent can search them directly.
		/// </summary>
		private readonly List<string> m_entryIdsList = new List<string>();

		public object Locker
		{
			get { return m_locker; }
		}

		public void Cleanup(
			Outlook.Folder folder,
			Dictionary<string, Outlook.Item> localDeletedHash,
			Dictionary<string, Tuple<Outlook.Item, Outlook.Folder>> localMovedOutHash,
			Dictionary<string, Outlook.Item> localAddedHash,
			Dictionary<string, Outlook.Item> localMovedInHash,
			Dictionary<string, Outlook.Item> localCopiedInHash
		)
		{
			lock(Locker)
			{
				foreach(Tuple<string, string> ids in this.m_entryIds)
				{
					string itemId = ids.Item1;
					string folderId = ids.Item2;

					Outlook.Item item;
					// An id that a dictionary lacks is skipped.
					if(localDeletedHash.TryGetValue(itemId, out item))
						localDeletedHash.Remove(itemId);

					Tuple<Outlook.Item, Outlook.Folder> tuple;
					if(localMovedOutHash.TryGetValue(itemId, out tuple))
						localMovedOutHash.Remove(itemId);

					if(localAddedHash.TryGetValue(itemId, out item))
						localAddedHash.Remove(itemId);

					if(localMovedInHash.TryGetValue(itemId, out item))
						localMovedInHash.Remove(itemId);

					if(localCopiedInHash.TryGetValue(itemId, out item))
						localCopiedInHash.Remove(itemId);
				}

				// Both lists are cleared together so they stay aligned.
				this.m_entryIds.Clear();
				this.m_entryIdsList.Clear();
			}
		}

		public bool IsPresent(string entryId)
		{
			lock(Locker)
			{
				return this.m_entryIdsList.Contains(entryId);
			}
		}

		public void Add(string itemId, string folderId)
		{
			lock(Locker)
			{
				this.m_entryIds.Add(new Tuple<string, string>(itemId, folderId));
				// Duplicate ids are kept. IsPresent scans the list one entry at a time.
				this.m_entryIdsList.Add(itemId);
			}
		}
	}
}
