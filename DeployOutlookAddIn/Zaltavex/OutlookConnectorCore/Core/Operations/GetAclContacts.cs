/*
 * Fetches suggested contacts, and optionally subscribed contacts, from the server in one IMAP
 * session and returns them as a pair.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using Zaltavex.OutlookConnectorDefs.Objects;
using System;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorCore.Core.Operations
{
  public class GetAclContacts : ThreadOperationBase
  {
    private bool m_getSubscribed;

    public GetAclContacts(bool getSubscribed)
    {
      m_getSubscribed = getSubscribed;
    }

    protected override void DoOperation()
    {
      try
      {
        using (ImapClient client = new ImapClient(ImapClient.ClientMode.SyncItems))
        {
          List<UserPermissions> subscribed = null;

          // When subscribed contacts are not requested, subscribed stays null and goes into the
          // pair as null.
          if (m_getSubscribed)
          {
            subscribed = client.GetSubscribedContacts();
          }

          List<UserPermissions> suggested = client.GetSuggestedContacts();

          client.GoOffline();

          if (suggested != null)
          {
            // The result is valid only when suggested is non-null and, if subscribed contacts were
            // requested, they are non-null too. For example, getSubscribed true with a null
            // subscribed list gives no event data even though the suggested contacts arrived.
            if ((m_getSubscribed && subscribed != null) || !m_getSubscribed)
            {
              m_eventArgs = new AclEventArgs(new Zaltavex.GarviTra.Other.Tuple<List<UserPermissions>, List<UserPermissions>>(subscribed, suggested));
              m_isValid = true;
            }
          }
        }
      }
      catch(Exception ex)
      {
        Logger.Instance.WriteException("Unable to get ACL contacts", ex);
      }
    }
  }
}
