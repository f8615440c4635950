/*
 * Item operation kinds with explicit values 0 to 4.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ItemOperationType
    {
        Create = 0,
        Delete = 1,
        Move = 2,
        ChangeFlags = 3,
        ChangeContent = 4
    }
}
