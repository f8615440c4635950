/*
 * Asks for an Outlook-side action of kind AType on one or more items.
 */
using System.Collections.Generic;
using Zaltavex.OutlookConnectorCore.Requests.Base;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class OutlookControllerAction : RequestBase
    {
        public enum ActionType
        {
            Add,

            AddBody,

            RemoteAdd,

            RemoteUpdate
        }

        public List<Item> SyncedItems { get; private set; }

        public ActionType AType { get; private set; }

        /// <summary>
        /// Wraps the single item in a one-element list.
        /// </summary>
        public OutlookControllerAction(Item item, ActionType actionType)
            : this(new List<Item> { item }, actionType)
        {
         }

        public OutlookControllerAction(List<Item> items, ActionType actionType)
            : base()
        {
            SyncedItems = items;
            AType = actionType;
        }

        public override string GetHashKey()
        {
            // Only the first item counts. A list [E1, E2] with Add gives "7_E1_Add", a null first
            // item gives "7_NULL_Add", and an empty list throws.
            string itemId = SyncedItems[0] != null ? SyncedItems[0].EntryID : "NULL";
            return "7_" + string.Format("{0}_{1}", itemId, AType);
        }
    }
}
