/*
 * Wraps one item as an upload task: the constructor builds a fresh ItemBatch for the item's own
 * folder with ItemPart.All and adds the item to it.
 */
#region Using directives

using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

#endregion

namespace Zaltavex.OutlookConnectorCommunication.Requests.Batches
{
    public class UploadBatch : ImapRequest.Task
    {
        #region Variables
        private ItemBatch m_messageBatch;
        #endregion

        #region Constructor
        public UploadBatch(Item item)
        {
            m_messageBatch = new ItemBatch(item.ParentFolder, ItemPart.All);
            // The result is not checked; an empty batch is below the size limit and takes the
            // item's own folder, so it accepts the item.
            m_messageBatch.AddItem(item);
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
