/*
 * Reads a folder's access list from the server and wraps it, with the inherited flag the client
 * reports, in AclFetchEventArgs.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorDefs.Objects;
using System;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorCore.Core.Operations
{
  public class FetchAcl : ThreadOperationBase
  {
    private Folder m_folder;

    public FetchAcl(Folder folder)
    {
      m_folder = folder;
    }

    protected override void DoOperation()
    {
      try
      {
        if (m_folder != null)
        {
          using (ImapClient client = new ImapClient(ImapClient.ClientMode.SyncItems))
          {
            bool isInheritted;
            // isInheritted is an out parameter, so FetchAcl assigns it even when the returned list
            // is null.
            List<UserPermissions> permissions = client.FetchAcl(m_folder, out isInheritted);

            client.GoOffline();

            // A null list, a null folder or an exception all leave m_eventArgs null and IsValid
            // false. Inside this branch Succeeded is always true.
            if (permissions != null)
            {
              m_eventArgs = new AclFetchEventArgs(permissions, permissions != null, isInheritted);
              m_isValid = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException("Fetch Acl error", ex);
      }      
    }
  }
}
