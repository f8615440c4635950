using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Forms;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core.Items
{
    /// <summary>
    /// Handles sending of read receipts by storing them in queue for a moment and then processes them in batch.
    /// </summary>
    /// <remarks>
    /// Needed for possible processing implementation, because Outlook send them automatically, without asking user.
    /// </remarks>
    public class ReadReceiptsSender
    {
        /// <summary>
        /// m_locker guards the pending queue. m_exclusiveLocker serializes the prompt-and-store
        /// step with Send, so only one of them runs at a time.
        /// </summary>
        private readonly object m_locker = new object();
        private readonly object m_exclusiveLocker = new object();
        private List<ReadReceipt> m_readReceipts = new List<ReadReceipt>();
        private Database m_database;
        private ILoader m_gui;
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        private DateTime m_lastTrigger;

        /// <summary>
        /// Constructs all necessary resources for read receipt processing.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="gui"></param>
        public ReadReceiptsSender(Database database, ILoader gui)
        {
            m_database = database;
            m_gui = gui;
            // The timer repeats every 500 ms and raises Elapsed on a thread-pool thread. Handlers
            // can therefore overlap and run off the UI thread.
            m_timer.Elapsed += OnTimerElapsed;
            m_timer.Interval = 500;
            m_timer.Start();
            m_lastTrigger = DateTime.Now;
        }

        /// <summary>
        /// On Elapsed event of resend timer. 
        /// Takes the content of <see cref="m_readReceipts"/> and, when sending is allowed, transfers it to database.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            List<ReadReceipt> readReceipts = null;

            // The queue is copied and cleared under the short lock, so AddReadReceipt is not
            // blocked while the user is asked or the database is written.
            lock (m_locker)
            {
                if (m_readReceipts.Count > 0)
                {
                    readReceipts = new List<ReadReceipt>(m_readReceipts);
                    m_readReceipts.Clear();
                }
            }

            //allow only one Send() to run in each time
            lock (m_exclusiveLocker)
            {
                if (readReceipts != null && readReceipts.Count > 0)
                {
                    bool send = false;

                    if (ConnectorSettings.Instance.ReadReceiptSendingMethod == ConnectorSettings.ReadReceiptHandling.Always)
                    {
                        send = true;
                    }
                    else
                    {
                        string receipient = null;
                        string subject = null;
                        // With one receipt, its recipient and subject are shown. With several, the
                        // recipient stays null and the subject carries the count, e.g. "3".
                        if (readReceipts.Count == 1)
                        {
                            receipient = readReceipts[0].Recipient;
                            subject = readReceipts[0].EmailSubject;
                        }
                        else
                        {
                            subject = readReceipts.Count.ToString();
                        }
                        if (m_gui.AskReadReceipts(receipient, subject) == DialogResult.Yes)
                        {
                            send = true;
                        }
                    }

                    // A declined batch is dropped. It has already left the queue and never reaches
                    // the database.
                    if (send)
                    {
                        foreach (ReadReceipt readReceipt in readReceipts)
                        {
                            m_database.AddReadReceipt(readReceipt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add new read receipt object to the queue.
        /// </summary>
        /// <param name="readReceipt"></param>
        public void AddReadReceipt(ReadReceipt readReceipt)
        {
            lock (m_locker)
            {
                DateTime now = DateTime.Now;
                // TimeSpan.Milliseconds is only the millisecond component (0–999), so 1.05 s gives
                // 50. Setting Interval on a running timer restarts its countdown.
                if ((now - m_lastTrigger).Milliseconds < 100)
                {
                    m_lastTrigger = now;
                    m_timer.Interval = 500;
                }
                m_readReceipts.Add(readReceipt);
            }
        }

        /// <summary>
        /// Sends all read receipts from database
        /// </summary>
        public void Send()
        {
            lock (m_exclusiveLocker)
            {
                try
                {
                    // Each receipt is removed only after it is sent. An exception stops the loop,
                    // and the remaining receipts stay stored for the next call.
                    List<ReadReceipt> pendingReceipts = m_database.PendingReadReceipts();
                    if (pendingReceipts.Count > 0)
                    {
                        foreach (ReadReceipt pendingReceipt in pendingReceipts)
                        {
                            // A handler value other than these two sends nothing, yet the receipt
                            // is still removed.
                            switch (ConnectorSettings.Instance.ReadReceiptSender)
                            {
                                case ConnectorSettings.ReadReceiptHandler.Outlook:
                                    SendByOutlook(pendingReceipt);
                                    break;

                                case ConnectorSettings.ReadReceiptHandler.Sync:
                                    SendBySync(pendingReceipt);
                                    break;
                            }

                            m_database.RemoveReadReceipt(pendingReceipt);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.WriteLog(LogLevel.Error, String.Format("Unable to send read receipt: {0}", e.Message));
                }
            }
        }

        /// <summary>
        /// Evaluates the blueprint text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="subject"></param>
        /// <param name="sent"></param>
        /// <param name="to"></param>
        /// <param name="read"></param>
        /// <returns></returns>
        public static string EvaluateText(string text, string subject, string sent, string to, string read)
        {
            // Replacements run in sequence. A substituted value containing a later token, e.g. a
            // subject with "%TO%", is replaced again.
            string retValue = text.Replace("%SUBJECT%", subject);
            retValue = retValue.Replace("%SENT%", sent);
            retValue = retValue.Replace("%TO%", to);
            retValue = retValue.Replace("%READ%", read);

            return retValue;
        }

        /// <summary>
        /// Sends read receipt by Outlook's native mean
        /// </summary>
        /// <param name="pendingReceipt"></param>
        private void SendByOutlook(ReadReceipt pendingReceipt)
        {
            // The mail is created in a temporary folder, and DeleteAfterSubmit keeps no copy once
            // it is sent.
            Redemption.RDOFolder redemptionFolder = TempFolderManager.GetTempRDOFolder();
            Redemption.RDOMail mailItem = redemptionFolder.Items.Add(Redemption.rdoItemType.olMailItem);
            mailItem.SenderEmailAddress = pendingReceipt.Sender;
            mailItem.Recipients.Add(pendingReceipt.Recipient);
            mailItem.Body = pendingReceipt.Text;
            mailItem.Subject = pendingReceipt.Subject;
            mailItem.DeleteAfterSubmit = true;
            mailItem.Send();
        }

        /// <summary>
        /// Sends read receipt by sync
        /// </summary>
        /// <param name="pendingReceipt"></param>
        private void SendBySync(ReadReceipt pendingReceipt)
        {
            SendByOutlook(pendingReceipt);
        }
    }
}
