/*
 * Connects one Outlook explorer window to the sync engine by listening for folder switches and
 * selection changes and turning them into requests queued on SyncerCore. Create returns this plain
 * handler when the ribbon GUI setting is on, and the command-bar subclass otherwise. The virtual
 * button hooks are empty here and do something only when that subclass overrides them. The
 * constructor subscribes three explorer events and Release removes them again. On a selection
 * change the reply buttons are updated first, then the first selected mail gets a priority
 * property download, unless it is a subscription request message the user has just acted on.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
using Zaltavex.GarviTra.Log;
using System.Net.Http;
using Zaltavex.OutlookConnectorCore;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorStorage;
using Redemption;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Core.Items.Supportive;
using DeployOutlookAddIn.Forms;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace DeployOutlookAddIn
{
    public partial class ExplorerHandler
    {
        #region Members

        /// <summary>
        /// The explorer this handler watches; every event handler reads its current folder or
        /// selection from it.
        /// </summary>
        protected Outlook.Explorer m_explorer;
        protected SyncerCore m_syncerCore;
        /// <summary>
        /// Add-in object used for the folder checks, for error display and, in the subclass, for
        /// the button actions.
        /// </summary>
        protected ThisAddIn m_addin;
        protected int m_id;

        public Outlook.Explorer Explorer
        {
            get { return m_explorer; }
        }

        #endregion Members

        #region Button handling functions abstract

        /// <summary>
        /// Sync icon hooks; empty here, so on the object Create returns in ribbon mode they do
        /// nothing, while ExplorerHandlerButtons overrides them.
        /// </summary>
        public virtual void ChangeItemSyncIcon(bool active)
        {
        }

        public virtual void ChangeFolderSyncIcon(bool active)
        {
        }

        #endregion Button handling

        #region Reply buttons

        /// <summary>
        /// Called by OnExplorerSelectionChange just before HandleSelection; ShowReplyButtons is
        /// called instead when the folder is not eligible. Both do nothing unless overridden.
        /// </summary>
        protected virtual void ShowHideReplyButtons(Outlook.Selection selection)
        {

        }

        protected virtual void ShowReplyButtons()
        {

        }

        #endregion Reply buttons

        #region Factory, ctor, dtor
        /// <summary>
        /// The same arguments go to either constructor, so the choice affects only which button
        /// overrides are active.
        /// </summary>
        public static ExplorerHandler Create(Outlook.Explorer explorer, SyncerCore syncerCore, ThisAddIn addin, int id)
        {
            if (ConnectorSettings.Instance.IsRibbonGui)
            {
                return new ExplorerHandler(explorer, syncerCore, addin, id);
            }
            else
            {
                return new ExplorerHandlerButtons(explorer, syncerCore, addin, id);
            }
        }

        /// <summary>
        /// The base constructor runs before any subclass constructor body, so the explorer events
        /// are already hooked when ExplorerHandlerButtons starts locating its buttons.
        /// </summary>
        public ExplorerHandler(Outlook.Explorer explorer, SyncerCore syncerCore, ThisAddIn addin, int id)
        {
            m_explorer = explorer;
            m_syncerCore = syncerCore;
            m_addin = addin;
            m_id = id;

            // Both folder events and the selection event lead into this handler; Release must
            // detach the same three.
            m_explorer.BeforeFolderSwitch += new Outlook.ExplorerEvents_10_BeforeFolderSwitchEventHandler(OnExplorerBeforeFolderSwitch);
            m_explorer.FolderSwitch += new Outlook.ExplorerEvents_10_FolderSwitchEventHandler(OnExplorerFolderSwitch);
            m_explorer.SelectionChange += new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(OnExplorerSelectionChange);
        }

        /// <summary>
        /// Each removal works with a freshly built delegate because a delegate for the same method
        /// on the same instance compares equal to the one that was added.
        /// </summary>
        public void Release()
        {
            m_explorer.BeforeFolderSwitch -= new Outlook.ExplorerEvents_10_BeforeFolderSwitchEventHandler(OnExplorerBeforeFolderSwitch);
            m_explorer.FolderSwitch -= new Outlook.ExplorerEvents_10_FolderSwitchEventHandler(OnExplorerFolderSwitch);
            m_explorer.SelectionChange -= new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(OnExplorerSelectionChange);
        }
        #endregion Factory, ctor, dtor

        #region Debug helpers

        /// <summary>
        /// Logs the inner exception first, when there is one, and then the outer exception, each
        /// with its message and stack trace.
        /// </summary>
        protected void LogError(Exception exp)
        {
            if (exp.InnerException != null)
            {
                Logger.Instance.WriteLog(string.Format("Exception in Main Thread - {0} {1}", exp.InnerException.Message, exp.InnerException.StackTrace));
            }
            Logger.Instance.WriteLog(string.Format("Exception in Main Thread - {0} {1}", exp.Message, exp.StackTrace));
        }
        #endregion Debug helpers
        #region Handling events
        /// <summary>
        /// Checks run in a fixed order: the Outbox is skipped with a debug log, a folder outside
        /// this add-in's profile is skipped with a log line, and a null current folder is skipped
        /// silently; only after all three pass is work queued.
        /// </summary>
        private void PlanFolderSynchronizationOnCurrentFolder()
        {
            if (!m_addin.CurrentFolderIsOutbox(m_explorer)) //PREVENT SYNC IN OUTBOX
            {                
                if (m_addin.CurrentFolderIsOurs(m_explorer) == false) //PREVENT SYNC IN ANOTHER PROFILE
                {
                    Logger.Instance.WriteLog(string.Format("Non Default Profile action"));
                    return;
                }

                if (m_explorer.CurrentFolder != null)
                {
                    // The folder's entry ID goes to SetFolder first and then into an
                    // ItemSynchronization request on the normal, non-priority queue.
                    m_syncerCore.SetFolder(m_explorer.CurrentFolder.EntryID);
                   
                    {
                        m_syncerCore.EnqueueRequest(new ItemSynchronization(m_explorer.CurrentFolder.EntryID));
                    }
                    
                }
            }
            else
            {
                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current folder is outbox and explorer folder switch has no effect"));
            }
        }
        /// <summary>
        /// This reads m_explorer.CurrentFolder rather than NewFolder, so the request targets
        /// whatever the explorer reports as current before the switch takes effect.
        /// </summary>
        private void OnExplorerBeforeFolderSwitch(object NewFolder, ref bool Cancel)
        {
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("OnBeforeFolderSwitch START"));
            try
            {
                PlanFolderSynchronizationOnCurrentFolder();
            }
            catch (Exception exp)
            {
                // Errors here go to TreatAndDisplayError, whereas OnExplorerSelectionChange only
                // writes them to the log through LogError.
                m_addin.TreatAndDisplayError("OnExplorerBeforeFolderSwitch", exp);
            }
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("OnBeforeFolderSwitch END"));

        }

        private void OnExplorerFolderSwitch()
        {
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("OnFolderSwitch START"));
            try
            {
                PlanFolderSynchronizationOnCurrentFolder();
            }
            catch (Exception exp)
            {
                m_addin.TreatAndDisplayError("OnExplorerFolderSwitch", exp);
            }
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("OnFolderSwitch END"));

        }

        /// <summary>
        /// Handles selection only when the current folder belongs to this profile, is a mail folder
        /// and is not the Outbox; any other folder re-enables the reply buttons through
        /// ShowReplyButtons.
        /// </summary>
        void OnExplorerSelectionChange()
        {
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("OnSelectionChanged START"));
            try
            {
                if (m_addin.CurrentFolderIsOurs(m_explorer) && ThisAddIn.CurrentFolderIsMailFolder(m_explorer) &&
                    !m_addin.CurrentFolderIsOutbox(m_explorer))
                {
                    Logger.Instance.WriteLog(LogLevel.Debug, "Default Profile action");
                    Outlook.Selection selection = m_explorer.Selection;

                    if (selection != null)
                    {
                        // The buttons are updated before HandleSelection, which may open a modal
                        // subscription dialog and delete the selected message.
                        ShowHideReplyButtons(selection);

                        HandleSelection(selection);

                        // The selection COM object is released once both steps are done with it.
                        if (selection != null && System.Runtime.InteropServices.Marshal.IsComObject(selection))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(selection);
                        }
                        selection = null;
                    }
                }
                else
                {
                    Logger.Instance.WriteLog(LogLevel.Debug, "Non Default Profile action, on explorer selection change");
                    ShowReplyButtons();
                }
            }
            catch (Exception exp)
            {
                LogError(exp);
            }
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("OnSelectionChanged End"));
        }

        /// <summary>
        /// Returns true only when the selected message carries the server-request header, the
        /// header parses, and the user completes an action in the dialog; in that case the message
        /// is deleted and a folder synchronization is queued.
        /// </summary>
        private bool HandleSubscriptionRequest(string entryId)
        {
            Subscriber.Details details = default(Subscriber.Details);
            bool isRequest = false;
            RDOMail rdoItem = null;

            try
            {
                // Opens the message again through the shared Redemption session by entry ID,
                // separately from the Outlook MailItem the caller holds.
                rdoItem = RdoSessionManager.Instance.GetSession().GetMessageFromID(entryId, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                if (rdoItem != null)
                {
                    // The field read here is treated as the message's raw header text; the marker
                    // test on it is case-insensitive.
                    string mimeHeaders = (string)rdoItem.Fields[0x007D001E];
                    if (mimeHeaders.ToLowerInvariant().Contains("x-zaltavex-server-request"))
                    {
                        // Lines are split on LF only, so the matching line can still end in CR;
                        // the Trim below removes CR, LF and spaces before parsing.
                        List<string> headers = new List<string>(mimeHeaders.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                        string relevantHeader = headers.Find(header => header.ToLowerInvariant().StartsWith("x-zaltavex-server-request"));

                        // If ParseHeader fails, no dialog is shown and the method returns false.
                        if (Subscriber.ParseHeader(relevantHeader.Trim(new char[] { '\r', '\n', ' ' }), out details))
                        {
                            using (FormSubcsribeRequest dialog = new FormSubcsribeRequest(m_syncerCore, details))
                            {
                                dialog.ShowDialog();

                                // Closing the dialog with an error or without choosing an action
                                // leaves the message in place and the result false.
                                if (dialog.IsError == false && dialog.ActionSelected == true)
                                {
                                    rdoItem.Delete(0);
                                    isRequest = true;
                                    m_syncerCore.EnqueueRequest(new FolderSynchronization());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception is logged and yields false, so the caller goes on to queue the
                // normal priority download.
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to handle subscription request {0}", exp.Message));
                isRequest = false;
            }
            finally
            {
                // The Redemption message is released whether or not the dialog ran or an exception
                // occurred.
                if (rdoItem != null && System.Runtime.InteropServices.Marshal.IsComObject(rdoItem))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoItem);
                }
            }

            return isRequest;
        }

        /// <summary>
        /// Queues a priority property download for the first mail item in the selection; non-mail
        /// items before it are released and skipped, and items after it are never read.
        /// </summary>
        private void HandleSelection(Outlook.Selection selection)
        {
            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Selection changed"));
            List<ReadReceipt> receipts = new List<ReadReceipt>();


            Outlook.Explorer explorer = m_explorer;
            Database db = m_syncerCore.GetDatabase();

            if (m_addin.CurrentFolderIsOutbox(explorer) == false)
            {
                if (selection != null)
                {
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Selected items"));
                    //Try to know if selected item is email.
                    for (int counter = 1; counter <= selection.Count; counter++)
                    {
                        // Outlook collections are 1-based, so counter runs from 1 to Count
                        // inclusive.
                        object item = selection[counter];

                        Outlook.MailItem mail = item as Outlook.MailItem;

                        if (mail != null)
                        {
                            if (!string.IsNullOrEmpty(mail.EntryID))
                            {
                                bool sendPriorityRequest = true;

                                // The subscription check runs only for a single selected item
                                // while the connector status is UPDATED and the current folder is
                                // known to SyncerCore with share type ProtocolHandler. For
                                // example, two selected mails always go straight to the priority
                                // download.
                                if (selection.Count == 1 && m_syncerCore.CurrentConnectorStatus == Zaltavex.OutlookConnectorDefs.Enums.ConnectorStatus.UPDATED)
                                {
                                    Folder folder = m_syncerCore.GetFolderFromEntryId(m_explorer.CurrentFolder.EntryID);
                                    if (folder != null && folder.ShareType == Zaltavex.OutlookConnectorDefs.Enums.ShareType.ProtocolHandler)
                                    {
                                        // When HandleSubscriptionRequest returns true the message
                                        // has been deleted, so no download is queued for it.
                                        sendPriorityRequest = !HandleSubscriptionRequest(mail.EntryID);
                                    }
                                }

                                if (sendPriorityRequest)
                                {
                                    Logger.Instance.WriteLog(LogLevel.Info, string.Format("Queuing download of item {0}", mail.EntryID));
                                    m_syncerCore.EnqueuePriorityRequest(new PropertySynchronization(mail.EntryID));
                                }
                            }

                            if (mail != null && System.Runtime.InteropServices.Marshal.IsComObject(mail))
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(mail);
                            }

                            // Processing stops at the first mail, so a multi-item selection gets
                            // at most one priority request.
                            break;
                        }        
                        else
                        {
                            // Non-mail items are released right away and the loop moves on to the
                            // next index.
                            if (item != null && System.Runtime.InteropServices.Marshal.IsComObject(item))
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }

                            //IN THE END, ONLY *MAIL ITEMS ARE REALLY SUPPORTED FOR PRIORITY SYNC
                        }
                    }
                }                
            }
            else            
            {                
                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("But current folder is outbox, terminating"));
            }           
        }

        /// <summary>
        /// Reports whether every mail in the selection is fully downloaded by collecting their
        /// entry IDs and asking SyncerCore once. A null selection or more than 100 items returns
        /// true without checking: 150 selected items count as downloaded.
        /// </summary>
        public static bool EverythingFullyDownloaded(Outlook.Selection selection, SyncerCore syncerCore)
        {
            bool result = true;
            if (selection == null || (selection != null && selection.Count > 100))
            {
                Logger.Instance.WriteLog(LogLevel.Debug, "Skipping evaluation of download state - too many items, or nothing selected");
                return true;
            }

            try
            {
                List<string> itemsList = new List<string>();
                for (int counter = 1; counter <= selection.Count; counter++)
                {
                    object item = selection[counter];

                    Outlook.MailItem mail;

                    // Only mail items contribute entry IDs; other item types are ignored apart
                    // from being released.
                    if ((mail = item as Outlook.MailItem) != null)
                    {
                        itemsList.Add(mail.EntryID);
                        if (mail != null && System.Runtime.InteropServices.Marshal.IsComObject(mail))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(mail);
                            // Setting item to null after releasing the mail keeps the shared
                            // reference from being released a second time by the check below.
                            item = null;
                        }
                    }

                    if (item != null && System.Runtime.InteropServices.Marshal.IsComObject(item))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                        item = null;
                    }
                }

                // The whole list is judged together, so a single mail that is not downloaded makes
                // the result false.
                if (syncerCore.ItemsFullyDownloaded(itemsList) == true)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception exp)
            {
                // An exception yields false, which ShowHideReplyButtons treats the same as items
                // not yet downloaded and disables all three reply controls.
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Exception occured: {0}", exp.Message));
                result = false;
            }

            return result;
        }
        #endregion Handling events


    }
}
