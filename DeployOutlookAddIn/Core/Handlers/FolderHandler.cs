/*
 * Guards moves in one Outlook folder by subscribing to its BeforeFolderMove and BeforeItemMove
 * events in the constructor and unsubscribing in Release, which the owner must call before
 * dropping the handler or the handlers stay attached. A folder flagged as default refuses to be
 * moved itself. For an item move, the item's EntryID is looked up in the SyncerCore database to
 * decide whether the user created it. SyncerCore then rules on the move from the source folder's
 * EntryID, the target's EntryID and that flag. Failures in either handler are logged and shown
 * through the add-in rather than passed back to Outlook.
 */
using System;
using System.Web;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using DeployOutlookAddIn.Core.Handlers;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.GarviTra.Log;

namespace DeployOutlookAddIn.Core.Handlers
{
    public class FolderHandler
    {
        private SyncerCore m_syncerCore;
        private Outlook.Folder m_folder;
        /// <summary>
        /// When true, every attempt to move this folder itself is canceled.
        /// </summary>
        private bool m_isdefault;
        private ThisAddIn m_addin;

        public FolderHandler(ThisAddIn addin, SyncerCore syncerCore, Outlook.Folder folder, bool isDefault)
        {
            m_addin = addin;
            m_syncerCore = syncerCore;
            m_folder = folder;
            m_isdefault = isDefault;

            // Setting Cancel to true in either handler stops Outlook from carrying out the move.
            m_folder.BeforeFolderMove += new Outlook.MAPIFolderEvents_12_BeforeFolderMoveEventHandler(OnFolderBeforeFolderMove);
            m_folder.BeforeItemMove += new Outlook.MAPIFolderEvents_12_BeforeItemMoveEventHandler(OnFolderBeforeItemMove);
        }

        /// <summary>
        /// Unhooks the folder events.
        /// </summary>
        public void Release()
        {
            // Removing a freshly built delegate works because delegates compare equal by target
            // and method, so this detaches the instances added in the constructor.
            m_folder.BeforeFolderMove -= new Outlook.MAPIFolderEvents_12_BeforeFolderMoveEventHandler(OnFolderBeforeFolderMove);
            m_folder.BeforeItemMove -= new Outlook.MAPIFolderEvents_12_BeforeItemMoveEventHandler(OnFolderBeforeItemMove);
        }

        /// <summary>
        /// Invoked before FolderMove.
        /// This function checks, whether the current item is a default folder, and if so, cancels the operation.
        /// </summary>
        /// <param name="MoveTo">Indicates the MoveTo Folder.</param>
        /// <param name="Cancel">Indicates whether the operation should be canceled.</param>
        private void OnFolderBeforeFolderMove(Outlook.MAPIFolder MoveTo, ref bool Cancel)
        {
            try
            {
                Logger.Instance.WriteLog(LogLevel.INFO, String.Format("BeforeFolderMove - {0}", m_folder.FullFolderPath));

                // Only ever sets Cancel; for a non-default folder it keeps the value Outlook
                // passed in, so the move goes ahead.
                if (m_isdefault)
                {
                    Logger.Instance.WriteLog(LogLevel.INFO, "FolderMove of default folder canceled ");

                    Cancel = true;
                }

                string to = string.Empty;
                if (MoveTo != null)
                {
                    to = MoveTo.EntryID;
                }

            }
            catch (System.Exception ex)
            {
                // Cancel keeps whatever value it had when the exception was thrown, so the error
                // is reported without blocking the move on its own.
                Logger.Instance.WriteLog(LogLevel.ERROR, String.Format("OnFolderBeforeFolderMove, {0}", ex.Message));

                this.m_addin.DisplayError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Invoked before ItemMove.
        /// Determines whether item moving is allowed.
        /// </summary>
        /// <param name="Item">Indicates the item that is being moved.</param>
        /// <param name="MoveTo">Indicates the MoveTo Folder.</param>
        /// <param name="Cancel">Indicates whether the operation should be canceled.</param>
        private void OnFolderBeforeItemMove(object Item, Outlook.MAPIFolder MoveTo, ref bool Cancel)
        {
            try
            {
                string entryID = string.Empty;

                // Each Outlook item type is a separate COM interface with its own EntryID, so the
                // item is probed type by type; any other type leaves entryID empty.
                if (Item is AppointmentItem)
                {
                    entryID = ((AppointmentItem)Item).EntryID;
                }
                else if (Item is ContactItem)
                {
                    entryID = ((ContactItem)Item).EntryID;
                }
                else if (Item is DistListItem)
                {
                    entryID = ((DistListItem)Item).EntryID;
                }
                else if (Item is JournalItem)
                {
                    entryID = ((JournalItem)Item).EntryID;
                }
                else if (Item is MailItem)
                {
                    entryID = ((MailItem)Item).EntryID;
                }
                else if (Item is NoteItem)
                {
                    entryID = ((NoteItem)Item).EntryID;
                }
                else if (Item is TaskItem)
                {
                    entryID = ((TaskItem)Item).EntryID;
                }

                // Stays false when no EntryID was found, so unrecognised item types are judged as
                // not created by the user.
                bool userIsCreator = false;
                if (!string.IsNullOrEmpty(entryID))
                {
                    Zaltavex.OutlookConnectorObjects.Objects.Item corresponding = this.m_syncerCore.GetDatabase().GetItemGlobal(entryID);
                    // if corresponding is null, then it is editor, because creator has to have corresponding item
                    if (corresponding != null)
                    {
                        userIsCreator = corresponding.UserIsCreator;
                    }
                    else
                    {
                        // An item with no database record is passed on as created by the user.
                        userIsCreator = true;
                    }
                }

                string to = string.Empty;
                // A null target folder is passed on as an empty EntryID.
                if (MoveTo != null)
                {
                    to = MoveTo.EntryID;
                }

                // if the result is false, then cancel the move
                if (!this.m_syncerCore.CanPerformItemMove(this.m_folder.EntryID, to, userIsCreator))
                {
                    Cancel = true;
                }


            }
            catch (System.Exception ex)
            {
                // The full exception text, stack included, is logged; Cancel keeps the value it
                // had when the exception was thrown.
                Logger.Instance.WriteLog(LogLevel.ERROR, String.Format("OnFolderBeforeFolderMove {0}", ex));

                this.m_addin.DisplayError(ex.Message, ex.StackTrace);
            }
        }
    }
}
