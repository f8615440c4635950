/*
 * Holds the result of an ACL update: an overall Success flag that callers may change after
 * construction, plus succeeded and failed user lists that start empty.
 */
using Zaltavex.OutlookConnectorDefs.Objects;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorCore.Core.Operations.Arguments
{
  public class AclSetEventArgs : ThreadOperationCompletedEventArgs
  {
    public List<UserPermissions> Succeeded
    {
      get;
      private set;
    }

    public List<UserPermissions> Failed
    {
      get;
      private set;
    }

    public bool Success
    {
      get;
      set;
    }

    public AclSetEventArgs(bool success)
    {
      Succeeded = new List<UserPermissions>();
      Failed = new List<UserPermissions>();
      Success = success;
    }

    public void AddSucceeded(UserPermissions user)
    {
      // List.Contains decides duplicates through UserPermissions equality, so a user added twice
      // is kept once.
      if(!Succeeded.Contains(user))
      {
        Succeeded.Add(user);
      }
    }

    public void AddFailed(UserPermissions user)
    {
      if (!Failed.Contains(user))
      {
        Failed.Add(user);
      }
    }
  }
}
