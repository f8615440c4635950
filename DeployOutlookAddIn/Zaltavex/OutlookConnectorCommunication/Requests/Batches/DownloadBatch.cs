/*
 * Wraps one ItemBatch as an ImapRequest task for downloading; GetItems recognises finished tasks
 * of this type and reports their ItemBatch.
 */
#region Using directives

using Zaltavex.OutlookConnectorCommunication.Requests.Base;

#endregion

namespace Zaltavex.OutlookConnectorCommunication.Requests.Batches
{
	public class DownloadBatch : ImapRequest.Task
	{
		#region Variables
		private ItemBatch m_messageBatch;
		#endregion

		#region Constructor
		public DownloadBatch(ItemBatch batch)
			:
			base()
		{
			m_messageBatch = batch;
		}
		#endregion

		#region Getters
		public ItemBatch ItemBatch
		{
			get
			{
				return m_messageBatch;
			}
		}
		#endregion
	}
}
