/*
 * Bit flags, so Read | Write is 3 and grants both rights.
 */
using System;
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    [Flags]
    public enum FolderAccessRights
    {
        Read = 1,
        Write = 2
    }
}
