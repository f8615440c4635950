namespace Zaltavex.OutlookConnectorDefs.Enums
{
	public enum ItemState
	{
		Failed,
		Completed
	}
}
