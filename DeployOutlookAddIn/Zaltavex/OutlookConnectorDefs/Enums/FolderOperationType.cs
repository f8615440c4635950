/*
 * Folder operation kinds with explicit values 0 to 2.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum FolderOperationType
    {
        Create = 0,
        Delete = 1,
        Rename = 2
    }
}
