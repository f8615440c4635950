using System.Linq;

namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface IDatabase
    {
        /// <summary>
        /// Saves item to database
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True if item has been saved</returns>
        bool Reserve(IConnectorItem item);

        /// <summary>
        /// Archives item
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True if item has been archived</returns>
        bool Commit(IConnectorItem item);

        /// <summary>
        /// Deletes item from database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool Delete(IConnectorItem item);

        /// <summary>
        /// Checks if item is an item which cannot be loaded from outlook
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True for reserved items</returns>
        bool IsReserved(IConnectorItem item);

        /// <summary>
        /// Checks the state set by Commit, as IsReserved checks the state set by Reserve.
        /// </summary>
        bool IsCommited(IConnectorItem item);

        /// <summary>
        /// Clears entries for one folder only, while Clear deletes the whole database.
        /// </summary>
        void ClearAll(IFolder folder);

        /// <summary>
        /// Deletes database
        /// </summary>
        void Clear();
    }
}
