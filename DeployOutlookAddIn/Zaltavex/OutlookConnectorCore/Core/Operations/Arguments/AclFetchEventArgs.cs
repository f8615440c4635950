/*
 * Holds the result of an ACL fetch as read-only data: the permission list, a success flag and
 * whether the folder's rights are inherited, all set once in the constructor.
 */
using Zaltavex.OutlookConnectorDefs.Objects;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorCore.Core.Operations.Arguments
{
  public class AclFetchEventArgs : ThreadOperationCompletedEventArgs
  {
    public List<UserPermissions> Permissions
    {
      get;
      private set;
    }

    public bool Succeeded
    {
      get;
      private set;
    }

    public bool IsInheritted
    {
      get;
      private set;
    }

    /// <summary>
    /// FetchAcl passes true for succeeded only with a non-null list, while InheritAcl passes the
    /// result of its set call and may pass a null list.
    /// </summary>
    public AclFetchEventArgs(List<UserPermissions> permissions, bool succeeded, bool isInheritted)
    {
      Permissions = permissions;
      Succeeded = succeeded;
      IsInheritted = isInheritted;
    }
  }
}
