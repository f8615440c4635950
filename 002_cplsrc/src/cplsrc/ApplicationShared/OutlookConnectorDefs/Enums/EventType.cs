namespace Zaltavex.OutlookConnectorDefs.Enums
{
	public enum EventType
	{
		StoreItemAdded,
		StoreItemRemoved,
		StoreItemChanged,
		StoreItemCopiedIn,
		StoreItemMovedOut,
		StoreItemMovedIn
	}
}
