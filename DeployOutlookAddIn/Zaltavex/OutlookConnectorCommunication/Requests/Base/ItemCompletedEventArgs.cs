/*
 * Event argument types for request progress: RequestCompletedEventArgs carries no data, while
 * ItemCompletedEventArgs carries the ItemBatch whose task finished, set once in its constructor.
 */
#region Using directives

using System;
using Zaltavex.OutlookConnectorCommunication.Requests.Batches;

#endregion

namespace Zaltavex.OutlookConnectorCommunication.Requests.Base
{
    public class RequestCompletedEventArgs : EventArgs
    {
        #region Constructor

        public RequestCompletedEventArgs() { }

        #endregion
    }

    public class ItemCompletedEventArgs : EventArgs
    {
        #region properties

        public ItemBatch CompletedItem { get; private set; } 

        #endregion

        #region Constructors

        public ItemCompletedEventArgs( ItemBatch itemBatch)
        {
            CompletedItem = itemBatch;
        }

        #endregion
    }
}
