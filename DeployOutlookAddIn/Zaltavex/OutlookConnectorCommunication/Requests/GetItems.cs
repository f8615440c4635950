/*
 * Groups items to download into ItemBatch instances and reports when their download tasks finish.
 * PrepareBatches sorts the item list by Uid, then walks it with one open batch for header-only
 * items and one for body or full items. It starts a new batch whenever the folder changes or the
 * open batch is full. GetBatches exposes the result, and each finished DownloadBatch raises
 * ItemCompleted, then RequestCompleted once the base request is complete.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using Zaltavex.OutlookConnectorCommunication.Requests.Batches;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Enums;

#endregion

namespace Zaltavex.OutlookConnectorCommunication.Requests
{
	public class GetItems : ImapRequest
	{
		#region Variables

		protected List<Item> m_messages;

		#endregion

		#region Constructor

		/// <summary>
		/// The array is copied into a new list; the list overload keeps the caller's own list,
		/// which PrepareBatches later sorts in place.
		/// </summary>
		public GetItems(Item[] messages)
			:
			this(new List<Item>(messages))
		{ }

		public GetItems(List<Item> messages)
		{
			m_messages = messages;
		}
		#endregion

		#region Comparers

		/// <summary>
		/// Gives descending Uid order: a larger x.Uid returns -1 and so comes first; equal Uids
		/// return 0.
		/// </summary>
		private static int CompareByUid(Item x, Item y)
		{
			int i = 0;

			if (x.Uid > y.Uid)
				i = -1;
			else if (x.Uid < y.Uid)
				i = 1;

			return i;
		}

		#endregion

		#region Methods

		public void PrepareBatches()
		{
			Logger.Instance.WriteLog(LogLevel.Details, String.Format("Preparing batches"));
			m_itemsBatches.Clear();
			ItemBatch batchHeaders = null;
			ItemBatch batchAll = null;

			// Sort lst
			m_messages.Sort(CompareByUid);

			// Process merging
			foreach (Item message in m_messages)
			{
				// Body items go into All batches, and an item with any other DownloadOrder is put
				// in no batch. Items arrive in Uid order, not folder order, so interleaved folders
				// split batches: headers with Uid 5 in A, 4 in B and 3 in A yield three batches.
				switch (message.DownloadOrder)
				{
					case ItemPart.Headers:
						if ((batchHeaders == null) ||
							(batchHeaders.ParentFolder != message.ParentFolder))
						{
							Logger.Instance.WriteLog(LogLevel.Details, String.Format("Creating batchHeaders with folder {0}", message.ParentFolder));
							batchHeaders = new ItemBatch(message.ParentFolder, ItemPart.Headers);
							m_itemsBatches.Add(batchHeaders);
						}

						if (batchHeaders.AddItem(message) == false)
						{	// Full
							Logger.Instance.WriteLog(LogLevel.Details, String.Format("Creating new batchHeaders with folder {0}", message.ParentFolder));
							batchHeaders = new ItemBatch(message.ParentFolder, ItemPart.Headers);
							m_itemsBatches.Add(batchHeaders);
							batchHeaders.AddItem(message);
						}
						break;
					case ItemPart.Body:
					case ItemPart.All:
						if ((batchAll == null) ||
							(batchAll.ParentFolder != message.ParentFolder))
						{
							Logger.Instance.WriteLog(LogLevel.Details, String.Format("Creating batchAll with folder {0}", message.ParentFolder));
							batchAll = new ItemBatch(message.ParentFolder, ItemPart.All);
							m_itemsBatches.Add(batchAll);
						}

						if (batchAll.AddItem(message) == false)
						{	// Full
							Logger.Instance.WriteLog(LogLevel.Details, String.Format("Creating new batchAll with folder {0}", message.ParentFolder));
							batchAll = new ItemBatch(message.ParentFolder, ItemPart.All);
							m_itemsBatches.Add(batchAll);
							batchAll.AddItem(message);
						}
						break;
				}
			}
		}
		#endregion

		#region Events


		public override void ReportItemIsCompleted(ImapRequest.Task task)
		{
			DownloadBatch batch = task as DownloadBatch;
			if (batch != null)
			{
				m_completedBatches++;
				OnItemCompleted(new ItemCompletedEventArgs(batch.ItemBatch));

				if (IsCompleted)
					OnRequestCompleted(new RequestCompletedEventArgs());
			}
		}
		#endregion

		#region Getters

		public List<ItemBatch> GetBatches()
		{
			return m_itemsBatches;
		}
		#endregion
	}
}
