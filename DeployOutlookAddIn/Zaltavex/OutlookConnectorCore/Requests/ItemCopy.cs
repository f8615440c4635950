/*
 * Describes copying or moving a list of entries into a target folder, keyed by the target and the
 * items.
 */
using System.Collections.Generic;
using Zaltavex.OutlookConnectorCore.Requests.Base;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class ItemCopy: RequestBase
    {
        /// <summary>
        /// Destination folder
        /// </summary>
        public string TargetFolderID { get; private set; }
         
        /// <summary>
        /// Item(s) to move
        /// </summary>
        public List<string> Items { get; private set; }

        /// <summary>
        /// If should move or copy
        /// </summary>
        public bool Move { get; private set; }

        public ItemCopy(string entryID, List<string> items, bool move)
            : base()
        {
            TargetFolderID = entryID;
            Items = items;
            Move = move;
        }

        public override string GetHashKey()
        {
            // Target T with items A and B gives "5_T_A_B". Move is not part of the key, so a move
            // and a copy of the same items to T count as duplicates; a null Items list throws.
            return "5_" + TargetFolderID + "_" + string.Join("_", Items.ToArray());
        }
    }
}
