/*
 * Reasons an item failed, implicitly numbered None = 0 through ItemIsEmpty = 7; the last four are
 * aliases.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
	public enum ItemFailReason
	{
		//general
		None,
		Unknown,

		//connector specific
		RegularReject,
		ItemAlreadyExists,
		MessageTooLarge,
		MessageAlreadyDeleted,
		Quota,
		ItemIsEmpty,

		General = RegularReject,
		UnknownReason = Unknown,
		ItemIsTooLarge = MessageTooLarge,
		TotalSize = MessageTooLarge
	}
}
