/*
 * A GetItems request marked as prioritized. The single-item and array constructors wrap their
 * input into a list and chain to the list constructor, which sets IsPrioritized after the base
 * stores the list.
 */
#region Using directives

using Zaltavex.OutlookConnectorObjects.Objects;
using System.Collections.Generic;

#endregion

namespace Zaltavex.OutlookConnectorCommunication.Requests
{
    public class GetPriorityItems : GetItems
    {
        #region Construcor

        public GetPriorityItems(Item oneItem)
            :
            this(new Item[] { oneItem }) { }

        public GetPriorityItems(Item[] messages)
            :
            this(new List<Item>(messages)) { }

        public GetPriorityItems(List<Item> messages)
            :
            base(messages)
        {
            this.IsPrioritized = true;
        }

        #endregion
    }
}
