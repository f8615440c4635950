/*
 * Changes the account password over IMAP, but only when settings mark the line as secured.
 * Otherwise no client is opened and the result is simply unsuccessful.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using Zaltavex.OutlookConnectorStorage;
using System;

namespace Zaltavex.OutlookConnectorCore.Core.Operations
{
  public class ChangePassword : ThreadOperationBase
  {
    private string m_oldPassword;
    private string m_newPassword;

    public ChangePassword(string oldPassword, string newPassword)
    {
      m_oldPassword = oldPassword;
      m_newPassword = newPassword;
    }

    protected override void DoOperation()
    {
      try
      {
        bool success = false;

        if (ConnectorSettings.Instance.LineSecured)
        {
          using (ImapClient client = new ImapClient(ImapClient.ClientMode.SyncItems))
          {
            success = client.ChangePassword(m_oldPassword, m_newPassword);
            client.GoOffline();
          }
        }

        m_eventArgs = new ChangePasswordArgs
        {
          Success = success
        };
        // IsValid here means the step ran without an exception, not that the password changed. An
        // unsecured line yields IsValid true with Success false, and an exception leaves
        // m_eventArgs null.
        m_isValid = true;
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException("Unable to change password", ex);
      }
    }
  }
}
