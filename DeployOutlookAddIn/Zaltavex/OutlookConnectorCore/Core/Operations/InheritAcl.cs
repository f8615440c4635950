/*
 * Sends a SetAcl call with the "@" identifier and an empty rights string for a folder, then
 * re-reads that folder's access list so the caller receives the rights after the change.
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
  public class InheritAcl : ThreadOperationBase
  {
    private Folder m_folder;

    public InheritAcl(Folder folder)
    {
      m_folder = folder;
    }

    protected override void DoOperation()
    {
      try
      {
        if(m_folder != null)
        {
          using (ImapClient client = new ImapClient(ImapClient.ClientMode.SyncItems))
          {
            bool success = client.SetAcl(m_folder.FullPath, "@", string.Empty);

            bool isInheritted;
            // The re-read runs even if the set failed, but its result is used only when the set
            // succeeded. The list passed on is not checked and may be null.
            List<UserPermissions> permissions = client.FetchAcl(m_folder, out isInheritted);

            client.GoOffline();

            // On failure or an exception, m_eventArgs stays null and IsValid stays false.
            if (success)
            {
              m_eventArgs = new AclFetchEventArgs(permissions, success, isInheritted);
              m_isValid = success;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException("Unable to inherit ACL", ex);
      }      
    }
  }
}
