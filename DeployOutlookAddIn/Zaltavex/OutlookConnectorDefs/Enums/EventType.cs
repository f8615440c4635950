/*
 * Store item change events, implicitly numbered StoreItemAdded = 0 through StoreItemMovedIn = 5 in
 * declaration order.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
	public enum EventType
	{
		StoreItemAdded,
		StoreItemRemoved,
		StoreItemChanged,
		StoreItemCopiedIn,
		StoreItemMovedOut,
		StoreItemMovedIn,

		/// <summary>
		/// Aliases, the lower-case ones included, reuse those values, so e.g. itemChangeDetected
		/// equals StoreItemMovedIn.
		/// </summary>
		ItemAdd = StoreItemAdded,
		ItemCreated = StoreItemAdded,
		itemAdded = StoreItemAdded,
		ItemDelete = StoreItemRemoved,
		ItemDeleted = StoreItemRemoved,
		itemDeleted = StoreItemRemoved,
		ItemChange = StoreItemChanged,
		ItemModified = StoreItemChanged,
		itemChanged = StoreItemChanged,
		ItemCopy = StoreItemCopiedIn,
		ItemCopied = StoreItemCopiedIn,
		itemCopiedIn = StoreItemCopiedIn,
		ItemMovedRemove = StoreItemMovedOut,
		itemMovedOut = StoreItemMovedOut,
		ItemMove = StoreItemMovedIn,
		ItemMovedNormal = StoreItemMovedIn,
		itemChangeDetected = StoreItemMovedIn
	}
}
