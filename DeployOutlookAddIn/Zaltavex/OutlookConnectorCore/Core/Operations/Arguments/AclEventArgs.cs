/*
 * Carries two lists of user permissions as a thread operation's completion data. GetAclContacts
 * puts subscribed contacts first and suggested contacts second, and the first list may be null.
 */
using Zaltavex.GarviTra.Other;
using Zaltavex.OutlookConnectorDefs.Objects;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorCore.Core.Operations.Arguments
{
  public class AclEventArgs : ThreadOperationCompletedEventArgs
  {
    public Tuple<List<UserPermissions>,List<UserPermissions>> Contacts
    {
      get;
      private set;
    }

    public AclEventArgs(Tuple<List<UserPermissions>, List<UserPermissions>> contacts) 
    {
      Contacts = contacts;
    }
  }
}
