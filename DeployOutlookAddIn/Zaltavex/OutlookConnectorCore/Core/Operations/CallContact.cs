/*
 * Asks the server, through a short-lived IMAP client, to place a call to a number at an address,
 * then reports the result through OperationCompleted.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using System;

namespace Zaltavex.OutlookConnectorCore.Core.Operations
{
  public class CallContact : ThreadOperationBase
  {
    private string m_number;
    private string m_address;

    public CallContact(string number, string address)
    {
      m_number = number;
      m_address = address;
    }

    protected override void DoOperation()
    {
      try
      {
        using (ImapClient client = new ImapClient(ImapClient.ClientMode.SyncItems))
        {
          bool status = client.CallContact(m_number, m_address);
          client.GoOffline();

          // Only a true status creates event data. On false or on an exception, m_eventArgs stays
          // null and IsValid stays false, so handlers receive null arguments.
          if (status)
          {
            m_eventArgs = new CallContactEventArgs
            {
              Success = status
            };
            m_isValid = status;
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException("Unable to call contact", ex);
      }
    }
  }
}
