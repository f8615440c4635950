/*
 * Subscribes or unsubscribes a batch of contact folders by one of two paths. The IMAP client is
 * used when the caller forces it or settings allow the subscribe command. Otherwise each entry
 * goes through Subscriber.PerformSubscribe with the secured-line setting. Both paths AND every
 * result into one flag, so a single failure marks the whole batch failed.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using Zaltavex.OutlookConnectorCore.Core.Items.Supportive;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;
using System;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorCore.Core.Operations
{
  public class SubscribeContact : ThreadOperationBase
  {
    private List<Subscription> m_subscriptions;
    private bool m_unsubscribe;
    private bool m_forceSubscribe;

    public SubscribeContact(List<Subscription> subscriptions, bool unsubscribe, bool forceSubscribe)
    {
      m_subscriptions = subscriptions;
      m_unsubscribe = unsubscribe;
      m_forceSubscribe = forceSubscribe;
    }

    protected override void DoOperation()
    {
      SubscribeEventArgs args = new SubscribeEventArgs();

      if (m_forceSubscribe || ConnectorSettings.Instance.CommandSubscribeAllowed)
      {
        SubscribeImap(args);
      }
      else
      {
        args.Success = true;
        // &= evaluates every call, so all subscriptions are attempted even after a failure, and an
        // empty list leaves Success true. This branch has no try/catch of its own.
        foreach (var subscription in m_subscriptions)
        {
          args.Success &= Subscriber.PerformSubscribe(subscription.Email, subscription.Folder,
            ConnectorSettings.Instance.LineSecured, m_unsubscribe ? Subscriber.Operation.Unsubscribe : Subscriber.Operation.Subscribe);
        }
      }

      // Unlike the other operations, event data is always set here whenever DoOperation returns
      // normally.
      m_eventArgs = args;
      m_isValid = args.Success;
    }

    private void SubscribeImap(SubscribeEventArgs args)
    {
      try
      {
        using (ImapClient client = new ImapClient(ImapClient.ClientMode.SyncItems))
        {
          args.Success = true;
          foreach (var subscription in m_subscriptions)
          {
            if (m_unsubscribe)
            {
              args.Success &= client.Unsubscribe(subscription);
            }
            else
            {
              args.Success &= client.Subscribe(subscription);
            }
          }

          client.GoOffline();
        }
      }
      catch(Exception ex)
      {
        // An exception partway through the loop marks the batch failed. Entries before it have
        // already been sent, and GoOffline is skipped, though the using block still disposes the
        // client.
        args.Success = false;
        Logger.Instance.WriteException("Unable to subscribe contact", ex);
      }
    }
  }
}
