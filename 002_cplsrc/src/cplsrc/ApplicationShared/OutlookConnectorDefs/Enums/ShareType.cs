namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ShareType
    {
        Personal,
        Public,
        Shared,
        Archive
    }
}
