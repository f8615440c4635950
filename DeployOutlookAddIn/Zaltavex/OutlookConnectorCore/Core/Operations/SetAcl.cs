/*
 * Applies a folder's pending permission changes on the server: every queued removal first, then
 * every queued grant, stopping at the first call that fails.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using Zaltavex.OutlookConnectorObjects.Objects;
using System;

namespace Zaltavex.OutlookConnectorCore.Core.Operations
{
  public class SetAcl : ThreadOperationBase
  {
    private Folder m_folder;

    public SetAcl(Folder folder)
    {
      m_folder = folder;
    }

    protected override void DoOperation()
    {
      try
      {
        // Success starts true, so a folder with nothing to remove or set reports success.
        AclSetEventArgs args = new AclSetEventArgs(true);

        if (m_folder != null)
        {
          using (ImapClient client = new ImapClient(ImapClient.ClientMode.SyncItems))
          {
            foreach (var user in m_folder.PermissionsToRemove)
            {
              if (!client.DeleteAcl(m_folder.FullPath, user.Email))
              {
                args.Success = false;
                break;
              }
            }

            // Grants are skipped once any removal has failed. For example, with removals a and b
            // where b fails, no grant is sent and IsValid is false.
            if (args.Success)
            {
              foreach (var user in m_folder.PermissionsToSet)
              {
                if (!client.SetAcl(m_folder.FullPath, user.Email, user.GetRightsString()))
                {
                  args.Success = false;
                  break;
                }
              }
            }

            client.GoOffline();

            // Event data is set only inside the folder branch, so a null folder or an exception
            // leaves it null.
            m_eventArgs = args;
            m_isValid = args.Success;
          }          
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException("Unable to set ACL", ex);
      }
    }
  }
}
