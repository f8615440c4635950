/*
 * Item states numbered from Failed = 0, so default(ItemState) is Failed.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
	public enum ItemState
	{
		Failed,
		Completed,
		None,
		Downloaded,
		ExistInBoth,

		Failure = Failed
	}
}
