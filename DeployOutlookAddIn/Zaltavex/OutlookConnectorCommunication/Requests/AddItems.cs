/*
 * Holds a list of items to upload and tracks when its upload tasks finish. Each finished
 * UploadBatch raises the shared completed-batch counter, raises ItemCompleted with that batch, and
 * raises RequestCompleted once the base request reports IsCompleted.
 */
#region Using directives

using System.Collections.Generic;
using Zaltavex.OutlookConnectorCommunication.Requests.Batches;
using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using Zaltavex.OutlookConnectorObjects.Objects;

#endregion

namespace Zaltavex.OutlookConnectorCommunication.Requests
{
	public class AddItems: ImapRequest
	{
		#region Variables

		private List<Item> m_items;

		#endregion

		#region Constructor

		public AddItems( List<Item> items )
		{
			m_items = items;
		}
		#endregion

		#region Events

		/// <summary>
		/// Tasks that are not UploadBatch instances are ignored, so they neither count toward
		/// completion nor raise events.
		/// </summary>
		public override void ReportItemIsCompleted(ImapRequest.Task task)
		{
			UploadBatch batch = task as UploadBatch;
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

		public List<Item> GetItems()
		{
			return m_items;
		}
		#endregion
	}
}
