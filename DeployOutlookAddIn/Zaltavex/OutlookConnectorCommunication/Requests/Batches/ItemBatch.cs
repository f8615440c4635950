/*
 * Collects items from one folder into a size-limited group that travels as a single task. AddItem
 * accepts an item only when its folder's FullPath matches the batch folder and the running size
 * estimate is still below the limit. A false return, for either reason, tells the caller to open a
 * new batch.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Enums;

#endregion

namespace Zaltavex.OutlookConnectorCommunication.Requests.Batches
{
	public class ItemBatch
	{
		#region Constructor

		public ItemBatch(Folder parentFolder, ItemPart part)
		{
			Logger.Instance.WriteLog( LogLevel.Details, String.Format("Item batch created {0}", parentFolder.FullPath) );
			m_parentFolder = parentFolder;
			m_messageParts = part;
		}
		#endregion

		#region Add methods
		public bool AddItem(Item message)
		{
			bool r = false;

			Logger.Instance.WriteLog( LogLevel.Details, String.Format("Add item into item batch {0}, {1}", message.Uid, message.ParentFolder.FullPath) );
			// Folders are matched by FullPath, not by the Folder object itself.
			if (message.ParentFolder.FullPath == m_parentFolder.FullPath)
			{
				// Is there a space for next message
				if (m_currentMessageSize < c_maxSize)
				{
					// The limit is checked before adding, so the last accepted item may push the
					// total past c_maxSize. The size uses the item's own DownloadOrder, not the
					// batch's. With headers at 10240 each, 100 items reach exactly 1024000, and
					// the 101st is refused.
					m_messages.Add(message);

					// If we are downloading headers just => const value
					// if all then compute size
					if (message.DownloadOrder == ItemPart.Headers)
						m_currentMessageSize += c_expectedHeadersSize;
					else
						m_currentMessageSize += message.NormalizedExpectedSize;

					r = true;
				}
				else // No more space in this batch
				{
					r = false;
				}
			}
			else
			{
				Logger.Instance.WriteLog( LogLevel.Details, String.Format("Adding item failed, because of a parent folder mismatch {0} != {1}", message.ParentFolder.FullPath, m_parentFolder.FullPath ));
			}

			return r;
		}
		#endregion

		#region Variables
		private List<Item> m_messages = new List<Item>();
		private ItemPart m_messageParts;
		private Folder m_parentFolder;
		private int m_currentMessageSize;
		private const int c_maxSize = 1024000;
		private const int c_expectedHeadersSize = 10240;
		#endregion

		#region Getters
		public int Count
		{
			get
			{
				return m_messages.Count;
			}
		}

		public ItemPart DownloadOrder
		{
			get
			{
				return m_messageParts;
			}
		}

		public List<Item> Items
		{
			get { return m_messages; }
		}

		public Folder ParentFolder
		{
			get { return m_parentFolder; }
		}
		#endregion
	}
}
