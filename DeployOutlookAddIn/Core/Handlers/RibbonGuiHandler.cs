/*
 * Serves the Outlook ribbon and context menus through Office's COM ribbon callbacks, and hands
 * every command to the add-in object. Outlook first calls GetCustomUI for the embedded ribbon XML,
 * then Ribbon_Load with the IRibbonUI. After that it calls the label, image and visibility
 * callbacks by name, and the click callbacks when the user acts. The handler keeps a functionality
 * mode, two icon states and the syncer core; each setter stores its value and then invalidates the
 * ribbon so Outlook asks the callbacks again. Control ids are cut at the first hyphen, so copies
 * of a control share one case. Several visibility callbacks also record the last popup folder and
 * the selection on the add-in, while the click callbacks take no folder and call add-in actions
 * directly.
 */
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorStorage;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DeployOutlookAddIn.Core.Handlers
{
    /// <summary>
    /// Office finds the callbacks named in the ribbon XML through COM, so the class has to be
    /// visible to COM for Outlook to call them.
    /// </summary>
    [ComVisible(true)]
    public class RibbonGuiHandler : IRibbonExtensibility
    {
        /// <summary>
        /// FullyFunctional enables every ribbon group and context-menu entry. BindOnly leaves the
        /// main ribbon with only the maintenance group's new-profile and bind buttons.
        /// NotFunctional hides the main ribbon through OnMainRibbonGetVisibility.
        /// </summary>
        public enum Functionality
        {
            NotFunctional,
            FullyFunctional,
            BindOnly
        }

        /// <summary>
        /// Picks between the idle and the running image for the two sync buttons in OnGetImage.
        /// </summary>
        public enum IconStatus { Active, Inactive };

        /// <summary>
        /// Stays null until Outlook calls Ribbon_Load, and Invalidate does nothing while it is
        /// null.
        /// </summary>
        private IRibbonUI m_ribbon = null;
        private ThisAddIn m_addin = null;
        /// <summary>
        /// Starts as FullyFunctional, so the callbacks show full menus until ChangeFunctionality
        /// says otherwise.
        /// </summary>
        private Functionality m_functionality = Functionality.FullyFunctional;
        /// <summary>
        /// Set by Initialize and read only in OnGetFolderMenuVisibility. If it is still null there,
        /// the lookup throws, the catch handles it, and the built-in folder commands stay visible.
        /// </summary>
        private SyncerCore m_syncerCore = null;
        private IconStatus m_syncIcons = IconStatus.Inactive;
        private IconStatus m_folderSyncIcons = IconStatus.Inactive;

        /*******************************************************************/
        public RibbonGuiHandler(ThisAddIn addin)
        {
            // Keeps the add-in so that every callback below can ask it about folders and pass
            // commands to it.
            m_addin = addin;
            // Hands this handler to the add-in as soon as it is built, before Outlook has asked
            // for the ribbon XML.
            m_addin.AddRibbon(this);
        }
        #region GetCustomUI
        public string GetCustomUI(string ribbonID)
        {
            // The ribbonID is ignored, so every ribbon Outlook asks for, explorer or inspector,
            // gets the same XML. That is why the visibility callbacks test for an Inspector
            // context. The lookup returns null if no resource has this name.
            return GetResourceText("DeployOutlookAddIn.Core.Handlers.RibbonGuiHandler.xml");
        }
        #endregion GetCustomUI
        #region Ribbon_Load
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // Outlook calls this once the custom UI is loaded. The stored IRibbonUI is what lets
            // the later state changes make Outlook refresh the controls.
            m_ribbon = ribbonUI;
        }
        #endregion Ribbon_Load
        /*******************************************************************/
        public void Initialize(SyncerCore syncerCore)
        {
            m_syncerCore = syncerCore;
            // Invalidates at once so that controls already drawn are asked again now that the
            // syncer core is known.
            Invalidate();
        }
        /*******************************************************************/
        public void ChangeFunctionality(Functionality functionality)
        {
            // Changing the mode changes nearly every visibility result, so the whole ribbon is
            // invalidated and not just single controls.
            m_functionality = functionality;
            Invalidate();
        }
        /*******************************************************************/
        private void Invalidate()
        {
            // IRibbonUI.Invalidate marks all custom controls as dirty, and Outlook then calls
            // getLabel, getImage and getVisible again the next time it shows them.
            if (m_ribbon != null)
            {
                m_ribbon.Invalidate();
            }
        }
        /*******************************************************************/
        public void ChangeSyncIcon(IconStatus icon)
        {
            // The new status only appears after the invalidation below, when Outlook calls
            // OnGetImage again.
            m_syncIcons = icon;
            Invalidate();
        }
        /*******************************************************************/
        public void ChangeFolderSyncIcon(IconStatus icon)
        {
            m_folderSyncIcons = icon;
            Invalidate();
        }
        #region OnGetImage
        /// <summary>
        /// Returns built-in Office image names (imageMso) chosen by control id. Any id not listed
        /// returns null. For example, the synchronize button shows StartTimer while m_syncIcons is
        /// Active and RecurrenceEdit otherwise.
        /// </summary>
        public string OnGetImage(IRibbonControl control)
        {
            string icon = null;
            switch (GetContextMenuControlId(control.Id))
            {
                case "ZaltaVex_ribbon_tabmail_sync_synchronize":
                    icon = (m_syncIcons != IconStatus.Active) ? "RecurrenceEdit" : "StartTimer";
                    break;
                case "ZaltaVex_ribbon_tabmail_sync_foldersync":
                    icon = (m_folderSyncIcons != IconStatus.Active) ? "FileClose" : "StartTimer";
                    break;
                case "ZaltaVex_ribbon_tabmail_sync_notificationcenter":
                    icon = "Paste";
                    break;
                // Shows the tick only when the folder resolved from the context belongs to the
                // add-in and is already shown as an Outlook address book. Otherwise it returns
                // null, so no image is drawn.
                case "ZaltaVex_cxmenu_folder_show_in_suggestions":
                    {
                        MAPIFolder mapiFolder;
                        // Because of the short-circuit, ShowAsOutlookAB is read only when
                        // FolderIsOurs has returned true with a folder.
                        if (FolderIsOurs(control, out mapiFolder) &&
                            mapiFolder.ShowAsOutlookAB)
                        {
                            icon = "TagMarkComplete";
                        }
                    }
                    break;
            }
            return icon;
        }
        #endregion OnGetImage
        #region OnGetLabel
        public string OnGetLabel(IRibbonControl control)
        {
            // Any exception from the localizer ends in the outer catch and gives "INIT". A control
            // id with no case gives "Unknown".
            string label = string.Empty;
            try
            {
                switch (GetContextMenuControlId(control.Id))
                {
                    // tabs
                    case "ZaltaVex_ribbon":
                        {
                            try
                            {
                                // Outlook 2019 gets the RIBBON_MAIN text, and every other detected
                                // version gets RIBBON_MAIN_2016. If the version lookup or the
                                // localizer throws inside this block, it retries with RIBBON_MAIN.
                                // If that retry throws too, the outer catch returns "INIT".
                                OutlookVersion outlookVersion = ConnectorSettings.Instance.GetRuntimeOutlookVersion();
                                if (outlookVersion == OutlookVersion.Outlook2019)
                                {
                                    label = Setup.Core.Localizer.Instance.GetText("RIBBON_MAIN");
                                }
                                else
                                {
                                    label = Setup.Core.Localizer.Instance.GetText("RIBBON_MAIN_2016");
                                }
                            }
                            catch (System.Exception)
                            {
                                label = Setup.Core.Localizer.Instance.GetText("RIBBON_MAIN");
                            }
                        }
                        break;
                    case "ZaltaVex_ribbon_tabmail_sync":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_TABMAIL_SYNC");
                        break;
                    case "ZaltaVex_ribbon_tools":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_TOOLS");
                        break;
                    case "ZaltaVex_ribbon_maintenance":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_MAINTENANCE");
                        break;

                    // sections
                    case "ZaltaVex_ribbon_tools_rules":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_RULES");
                        break;
                    case "ZaltaVex_ribbon_tools_forwarder":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_FORWARDER");
                        break;
                    case "ZaltaVex_ribbon_tools_responder":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_RESPONDER");
                        break;
                    case "ZaltaVex_ribbon_maintenance_newprofile":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_NEW_PROFILE");
                        break;
                    case "ZaltaVex_ribbon_maintenance_license":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_LICENSE");
                        break;
                    case "ZaltaVex_ribbon_maintenance_settings":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_SETTINGS");
                        break;
                    case "ZaltaVex_ribbon_maintenance_bind":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_BIND_PROFILE");
                        break;

                    // ribbon main
                    case "ZaltaVex_ribbon_tabmail_sync_synchronize":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_SYNCHRONIZE");
                        break;
                    case "ZaltaVex_ribbon_tabmail_sync_foldersync":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_FOLDER_SYNC");
                        break;
                    case "ZaltaVex_ribbon_tabmail_sync_notificationcenter":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_NOTIFICATION_CENTER");
                        break;

                    default:
                        label = "Unknown";
                        break;
                }
            }
            catch (System.Exception)
            {
                label = "INIT";
            }
            return label;
        }
        #endregion OnGetLabel

        #region ContextMenuHelper
        /// <summary>
        /// Returns the first run of characters that contains no hyphen, so a repeated control such
        /// as "ZaltaVex_cxmenu_mail_move_to-2" maps to "ZaltaVex_cxmenu_mail_move_to". An id that
        /// starts with a hyphen yields the run after it. A null, empty or hyphen-only id is
        /// returned unchanged.
        /// </summary>
        private string GetContextMenuControlId(string controlId)
        {
            string resultId = controlId;
            if (!string.IsNullOrEmpty(controlId))
            {
                // Builds the pattern again on every call. This happens on every label, image and
                // visibility callback.
                Regex regex = new Regex(@"(?<SUBSTRING>[^-]+)");
                Match m = regex.Match(controlId);
                if (m.Success)
                {
                    resultId = m.Groups["SUBSTRING"].ToString();
                }
            }
            return resultId;
        }
        #endregion
        #region OnGetContextMenuLabel
        /// <summary>
        /// The fallback here is lowercase "unknown", unlike OnGetLabel. It is returned for any id
        /// that has no case.
        /// </summary>
        public string OnGetContextMenuLabel(IRibbonControl control)
        {
            string label = "unknown";
            // The id is worked out before the try block, so only localizer failures are turned
            // into "INIT".
            string controlId = GetContextMenuControlId(control.Id);
            try
            {
                switch (controlId)
                {
                    case "ZaltaVex_cxmenu_mail_move_to":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_MOVE_TO");
                        break;
                    case "ZaltaVex_cxmenu_mail_copy_to":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_COPY_TO");
                        break;
                    case "ZaltaVex_cxmenu_mail_redownload":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_REDOWNLOAD");
                        break;
                    case "ZaltaVex_cxmenu_mail_call":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_CALL_CONTACT");
                        break;

                    case "ZaltaVex_cxmenu_folder_add_file":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_ADD_FILE");
                        break;
                    case "ZaltaVex_cxmenu_folder_show_in_suggestions":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_FOLDER_IN_SUGGESTIONS");
                        break;
                    case "ZaltaVex_cxmenu_folder_clear_ignore_list":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_CLEAR_IGNORE_LIST");
                        break;
                    case "ZaltaVex_cxmenu_store_shared_account":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_ADD_SHARED_ACCOUNT");
                        break;
                    case "ZaltaVex_cxmenu_folder_remove_shared_account":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_REMOVE_SHARED_ACCOUNT");
                        break;
                    case "ZaltaVex_cxmenu_folder_unsubscribe":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_REMOVE_SHARED_FOLDER");
                        break;

                    // The store-level and folder-level folder-sync entries share the same
                    // localized text.
                    case "ZaltaVex_cxmenu_store_foldersync":
                    case "ZaltaVex_cxmenu_folder_foldersync":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_FOLDER_SYNC");
                        break;
                    case "ZaltaVex_cxmenu_store_access_rights":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_ACCOUNT_ACCESS_RIGHTS");
                        break;
                    case "ZaltaVex_cxmenu_folder_access_rights":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_CONTEXT_FOLDER_ACCESS_RIGHTS");
                        break;
                    case "ZaltaVex_cxmenu_folder_sync":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_SYNCHRONIZE");
                        break;
                    case "ZaltaVex_cxmenu_folder_resync":
                        label = Setup.Core.Localizer.Instance.GetText("RIBBON_RESYNCHRONIZE");
                        break;
                }
            }
            catch (System.Exception)
            {
                label = "INIT";
            }
            return label;
        }
        #endregion OnGetContextMenuLabel

        #region FolderIsOurs
        /*******************************************************************/
        private bool FolderIsOurs(IRibbonControl control, out MAPIFolder mapiFolder)
        {
            // Resolves the folder from the control's context. A folder context menu passes the
            // folder itself, an explorer passes its current folder, and an explorer's selection
            // passes the current folder of its parent explorer. Any other context leaves the
            // folder null and returns false. The out folder can be non-null while the result is
            // false, when a folder was found that the add-in does not own.
            bool isOurs = false;
            mapiFolder = null;

            if (control.Context is MAPIFolder)
            {
                mapiFolder = control.Context as MAPIFolder;
            }
            else if (control.Context is Explorer)
            {
                mapiFolder = ((Explorer)control.Context).CurrentFolder;
            }
            else if (control.Context is Selection && ((Selection)control.Context).Parent is Explorer)
            {
                mapiFolder = ((Explorer)((Selection)control.Context).Parent).CurrentFolder;
            }

            if (mapiFolder != null)
            {
                isOurs = m_addin.FolderIsOurs(mapiFolder);
            }

            return isOurs;
        }
        #endregion FolderIsOurs

        #region StoreIsOurs
        /*******************************************************************/
        private bool StoreIsOurs(IRibbonControl control)
        {
            // Only a Store context, as from a right-click on an account root, can return true.
            // Every other context returns false.
            bool isOurs = false;

            Store store;
            if ((store = control.Context as Store) != null)
            {
                isOurs = m_addin.StoreIsOurs(store);
            }

            return isOurs;
        }
        #endregion StoreIsOurs
        #region FolderIsMail

        /// <summary>
        /// Returns false for a null folder. Otherwise it returns true only when the folder's
        /// default item type is mail.
        /// </summary>
        private bool FolderIsMail(MAPIFolder mapiFolder)
        {
            bool isMail = false;

            if (mapiFolder != null)
            {
                isMail = (mapiFolder.DefaultItemType == OlItemType.olMailItem);
            }

            return isMail;
        }

        #endregion FolderIsMail

        #region TreatSelection
        /// <summary>
        /// Records the explorer's current folder EntryID as the last popup folder and the selection
        /// itself on the add-in, then returns how many items are selected. If the context is not a
        /// Selection, nothing is recorded and it returns 0. The selection is recorded even when its
        /// parent is not an explorer.
        /// </summary>
        private int TreatSelection(IRibbonControl control)
        {
            int selectionCount = 0;
            Selection selection = control.Context as Selection;
            if (selection != null)
            {
                selectionCount = selection.Count;
                Explorer explorer = selection.Parent as Explorer;
                if (explorer != null && explorer.CurrentFolder != null)
                {
                    m_addin.SetLastPopupFolder(explorer.CurrentFolder.EntryID);
                }
                m_addin.SetLastSelection(selection);
            }
            return selectionCount;
        }
        #endregion TreatSelection
        #region OnGetContextMenuVisibility

        /// <summary>
        /// Every entry stays hidden unless the mode is FullyFunctional, and any exception hides the
        /// entry. Many cases record the right-clicked folder on the add-in while working out
        /// visibility, as a side effect.
        /// </summary>
        public bool OnGetContextMenuVisibility(IRibbonControl control)
        {
            bool visibility = false;
            string controlId = GetContextMenuControlId(control.Id);
            try
            {
                if (m_functionality == Functionality.FullyFunctional)
                {
                    switch (controlId)
                    {
                        // contextMenu folder
                        case "ZaltaVex_cxmenu_mail_move_to":
                            // Move-to and copy-to depend only on whether the add-in owns the
                            // current folder. The selection is recorded only when the entry is
                            // shown.
                            if ((visibility = m_addin.CurrentFolderIsOurs()) == true)
                            {
                                TreatSelection(control);
                            }
                            break;
                        case "ZaltaVex_cxmenu_mail_copy_to":
                            if ((visibility = m_addin.CurrentFolderIsOurs()) == true)
                            {
                                TreatSelection(control);
                            }
                            break;

                        case "ZaltaVex_cxmenu_mail_call":
                            if (m_addin.CurrentFolderIsOurs())
                            {
                                // Shown only when exactly one item is selected. For example, two
                                // selected mails give a count of 2, so the entry stays hidden. The
                                // selection is recorded only when the add-in owns the current
                                // folder.
                                visibility = (TreatSelection(control) == 1);
                            }
                            break;
                        case "ZaltaVex_cxmenu_mail_redownload":
                            // The sections of a switch share one scope, so this declaration, and
                            // the folder declared below, are reused by the later cases without
                            // being declared again.
                            MAPIFolder mapiFolder;
                            // Needs a folder owned by the add-in that holds mail. A contacts
                            // folder owned by the add-in still hides the redownload entry.
                            if (FolderIsOurs(control, out mapiFolder) && FolderIsMail(mapiFolder))
                            {
                                visibility = true;
                                TreatSelection(control);
                            }
                            break;

                        case "ZaltaVex_cxmenu_folder_add_file":
                            if (FolderIsOurs(control, out mapiFolder))
                            {
                                // The folder is recorded before FolderCanAddFile is called. That
                                // call takes no folder argument.
                                m_addin.SetLastPopupFolder(mapiFolder.EntryID);
                                visibility = m_addin.FolderCanAddFile();
                            }
                            break;
                        case "ZaltaVex_cxmenu_folder_show_in_suggestions":
                            Zaltavex.OutlookConnectorObjects.Objects.Folder folder;
                            if (FolderIsOurs(control, out mapiFolder))
                            {
                                m_addin.SetLastPopupFolder(mapiFolder.EntryID);
                                if ((folder = m_addin.GetFolderFromEntryId(mapiFolder.EntryID)) != null)
                                {
                                    // Only folders whose connector type is Contacts offer the
                                    // suggestions toggle. If the EntryID has no matching connector
                                    // folder, the entry stays hidden.
                                    if (folder.DefaultFolderType == DefaultFolderType.Contacts)
                                    {
                                        visibility = true;
                                    }
                                }
                            }
                            break;
                        case "ZaltaVex_cxmenu_folder_remove_shared_account":
                            if (FolderIsOurs(control, out mapiFolder))
                            {
                                m_addin.SetLastPopupFolder(mapiFolder.EntryID);
                                if ((folder = m_addin.GetFolderFromEntryId(mapiFolder.EntryID)) != null)
                                {
                                    // Shown for subscribed folders that are not link folders. The
                                    // unsubscribe case below needs IsLinkFolder to be true, so a
                                    // single subscribed folder never shows both entries.
                                    visibility = (folder.ShareType == ShareType.Subscribe && folder.IsLinkFolder == false);
                                }
                            }
                            break;
                        case "ZaltaVex_cxmenu_folder_unsubscribe":
                            // The setting is checked before the folder, so when subscribing is not
                            // allowed the entry stays hidden and no folder is recorded.
                            if (ConnectorSettings.Instance.CommandSubscribeAllowed)
                            {
                                if (FolderIsOurs(control, out mapiFolder))
                                {
                                    m_addin.SetLastPopupFolder(mapiFolder.EntryID);
                                    if ((folder = m_addin.GetFolderFromEntryId(mapiFolder.EntryID)) != null)
                                    {
                                        visibility = (folder.ShareType == ShareType.Subscribe && folder.IsLinkFolder);
                                    }
                                }
                            }
                            break;

                        case "ZaltaVex_cxmenu_folder_clear_ignore_list":
                        case "ZaltaVex_cxmenu_folder_foldersync":
                        case "ZaltaVex_cxmenu_folder_access_rights":
                        case "ZaltaVex_cxmenu_folder_sync":
                        case "ZaltaVex_cxmenu_folder_resync":
                            if (FolderIsOurs(control, out mapiFolder))
                            {
                                m_addin.SetLastPopupFolder(mapiFolder.EntryID);
                                if ((folder = m_addin.GetFolderFromEntryId(mapiFolder.EntryID)) != null)
                                {
                                    // Default Unread, search and group folders hide this group of
                                    // folder commands. A non-default folder of the same type stays
                                    // visible, because IsDefault is false. The same applies to any
                                    // other type.
                                    visibility = !(folder.IsDefault && (
                                        folder.DefaultFolderType == DefaultFolderType.Unread ||
                                        folder.DefaultFolderType == DefaultFolderType.SearchFolder ||
                                        folder.DefaultFolderType == DefaultFolderType.Group));
                                }
                            }
                            break;

                        // contextMenu account
                        case "ZaltaVex_cxmenu_store_shared_account":
                        // The account-level entries depend only on whether the add-in owns the
                        // store that was right-clicked.
                        case "ZaltaVex_cxmenu_store_foldersync":
                        case "ZaltaVex_cxmenu_store_access_rights":
                            visibility = StoreIsOurs(control);
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
                visibility = false;
            }
            return visibility;
        }
        #endregion OnGetContextMenuVisibility
        #region OnGetReplyMenuVisibility

        /// <summary>
        /// Controls built-in Outlook commands. In folders the add-in does not own they always stay
        /// visible. In its own folders, when the mode is not FullyFunctional or the id has no case,
        /// the result stays false and the command is hidden. Any exception makes the command
        /// visible.
        /// </summary>
        public bool OnGetReplyMenuVisibility(IRibbonControl control)
        {
            bool visibility = false;
            try
            {
                // not our folder - no need to continue
                if (!m_addin.CurrentFolderIsOurs())
                {
                    return true;
                }

                string controlId = GetContextMenuControlId(control.Id);
                if (m_functionality == Functionality.FullyFunctional)
                {
                    switch (controlId)
                    {
                        // Hides Outlook's own move and copy commands in the add-in's folders.
                        // Under the same condition, OnGetContextMenuVisibility shows the add-in's
                        // move-to and copy-to entries.
                        case "MoveToFolderGallery":
                        case "MoveToFolder":
                        case "Copy":
                        {
                            visibility = false;
                            break;
                        }

                        case "Forward":
                        case "ReplyAll":
                        case "Reply":
                        case "GroupMailRespond":
                        case "GroupMoveActions":
                            // In the Outbox, reply and forward stay visible. Anywhere else in the
                            // add-in's folders, the selection is recorded first and the commands
                            // show only when the add-in reports that everything is fully
                            // downloaded.
                            if (m_addin.CurrentFolderIsOurs() && !m_addin.CurrentFolderIsOutbox())
                            {
                                TreatSelection(control);
                                visibility = m_addin.EverythingFullyDownloaded();
                            }
                            else
                            {
                                visibility = true;
                            }
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
                visibility = true;
            }
            return visibility;
        }
        #endregion OnGetReplyMenuVisibility
        #region OnGetFolderMenuVisibility
        /// <summary>
        /// Controls Outlook's built-in folder commands. Folders the add-in does not own keep them,
        /// and any exception, including a folder that cannot be found, leaves them visible.
        /// </summary>
        public bool OnGetFolderMenuVisibility(IRibbonControl control)
        {
            bool visibility = false;
            try
            {
                // not our folder - no need to continue
                if (!m_addin.CurrentFolderIsOurs())
                {
                    return true;
                }

                string controlId = GetContextMenuControlId(control.Id);
                // A Folder context comes from right-clicking a folder. Any other context falls
                // back to the folder recorded by an earlier callback through SetLastPopupFolder.
                Microsoft.Office.Interop.Outlook.Folder mapiFolder = control.Context as Microsoft.Office.Interop.Outlook.Folder;
                Zaltavex.OutlookConnectorObjects.Objects.Folder folder;

                // context might be explorer, use remembered folder
                if (mapiFolder == null)
                {
                    folder = m_addin.GetLastPopupFolder();
                }
                else
                {
                    // Looks the folder up through the syncer core rather than the add-in, so this
                    // path needs Initialize to have run.
                    folder = m_syncerCore.GetFolderFromEntryId(mapiFolder.EntryID);
                }

                if (m_functionality == Functionality.FullyFunctional)
                {
                    switch (controlId)
                    {
                        case "RenameThisFolder":
                        case "DeleteThisFolder":
                        case "MoveThisFolder":
                        case "GroupActions":
                            // Rename, delete, move and the group that holds them all depend on the
                            // single CanBeRenamed flag of the connector folder.
                            visibility = folder.CanBeRenamed;
                            break;

                        case "NewInlineFolder":
                            visibility = folder.CanAddFolder;
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
                visibility = true;
            }
            return visibility;
        }
        #endregion OnGetFolderMenuVisibility
        #region OnMainRibbonGetVisibility
        /*******************************************************************/
        public bool OnMainRibbonGetVisibility(IRibbonControl control)
        {
            // Hides the main ribbon in inspector windows, which receive the same XML. It also
            // hides it when the add-in is not functional at all, and shows it in BindOnly and
            // FullyFunctional.
            return ((!(control.Context is Inspector)) && m_functionality != Functionality.NotFunctional);
        }
        #endregion OnMainRibbonGetVisibility
        #region OnGetVisibility

        /// <summary>
        /// Inspector contexts and any exception always give false. An id with no case also gives
        /// false.
        /// </summary>
        public bool OnGetVisibility(IRibbonControl control)
        {
            bool visibility = false;
            try
            {
                if (!(control.Context is Inspector))
                {
                    MAPIFolder mapiFolder;
                    string controlId = GetContextMenuControlId(control.Id);
                    switch (controlId)
                    {
                        // The maintenance group is always shown outside inspectors, so new-profile
                        // or bind stays reachable in every mode. Its buttons then follow the mode.
                        case "ZaltaVex_ribbon_maintenance":
                            visibility = true;
                            break;
                        case "ZaltaVex_ribbon_maintenance_newprofile":
                            visibility = (m_functionality == Functionality.FullyFunctional || m_functionality == Functionality.BindOnly);
                            break;

                        case "ZaltaVex_ribbon_maintenance_license":
                            visibility = (m_functionality == Functionality.FullyFunctional);
                            break;
                        case "ZaltaVex_ribbon_maintenance_settings":
                            visibility = (m_functionality == Functionality.FullyFunctional);
                            break;
                        case "ZaltaVex_ribbon_maintenance_bind":
                            visibility = (m_functionality == Functionality.BindOnly);
                            break;

                        case "ZaltaVex_ribbon_tabmail_sync":
                            // The sync group also needs the explorer's current folder to belong to
                            // the add-in. Opening a folder the add-in does not own hides it even
                            // in FullyFunctional mode, and the new folder takes effect once
                            // Outlook asks again.
                            if (FolderIsOurs(control, out mapiFolder))
                            {
                                visibility = m_functionality == Functionality.FullyFunctional;
                            }
                            break;
                        case "ZaltaVex_ribbon_tools":
                            visibility = m_functionality == Functionality.FullyFunctional;
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
                visibility = false;
            }
            return visibility;
        }
        #endregion OnGetVisibility
        #region CLICKs
        /// <summary>
        /// Each click callback passes the command to the add-in without checks of its own and
        /// relies on the visibility callbacks having shown the control only when it applies.
        /// </summary>
        public void OnRibbonRulesClick(IRibbonControl control)
        {
            m_addin.ActionOpenRulesDialog();
        }
        public void OnRibbonForwarderClick(IRibbonControl control)
        {
            m_addin.ActionOpenForwarderDialog();
        }
        public void OnRibbonResponderClick(IRibbonControl control)
        {
            m_addin.ActionOpenResponderDialog();
        }
        public void OnRibbonNewProfileClick(IRibbonControl control)
        {
            m_addin.ActionCreateProfileRequested();
        }
        public void OnRibbonLicenseClick(IRibbonControl control)
        {
            m_addin.ActionOpenLicenseDialog();
        }
        public void OnRibbonSettingsClick(IRibbonControl control)
        {
            m_addin.ActionShowSettingsDialog();
        }
        public void OnRibbonBindClick(IRibbonControl control)
        {
            m_addin.ActionBindProfileRequested();
        }
        public void OnRibbonSynchronizeClick(IRibbonControl control)
        {
            // A click from an explorer synchronizes through that explorer. Any other context, such
            // as a folder context menu, asks for folder synchronization instead.
            Explorer explorer = GetExplorer(control.Context);

            if (explorer != null)
            {
                m_addin.ActionSynchronizationRequested(explorer);
            }
            else
            {
                m_addin.ActionFolderSynchronizationRequested();
            }
        }
        public void OnRibbonFullSynchronizeClick(IRibbonControl control)
        {
            // Follows the same explorer-or-folder choice as OnRibbonSynchronizeClick, but asks for
            // a full synchronization.
            Explorer explorer = GetExplorer(control.Context);

            if (explorer != null)
            {
                m_addin.ActionFullSynchronizationRequested(explorer);
            }
            else
            {
                m_addin.ActionFolderFullSynchronizationRequested();
            }
        }
        public void OnRibbonFolderSyncClick(IRibbonControl control)
        {
            m_addin.ActionFolderSyncRequested();
        }
        public void OnRibbonNotificationCenterClick(IRibbonControl control)
        {
            m_addin.ActionShowNotificationCenter();
        }
        public void OnContextMenuMoveToFolder(IRibbonControl control)
        {
            m_addin.ActionRequestMoveItems();
        }
        public void OnContextMenuCopyToFolder(IRibbonControl control)
        {
            m_addin.ActionItemToCopy();
        }
        public void OnContextMenuShowInSuggestions(IRibbonControl control)
        {
            m_addin.ActionContactFolderShowInSuggestions();
        }
        public void OnContextMenuReDownload(IRibbonControl control)
        {
            m_addin.ActionRedownloadFile();
        }
        public void OnContextMenuFolderAccessRights(IRibbonControl control)
        {
            m_addin.ActionFolderRightsDialogRequested();
        }
        public void OnContextMenuClearIgnoreList(IRibbonControl control)
        {
            m_addin.ActionClearIgnoreList();
        }
        /// <summary>
        /// Removing a shared folder passes true, the same as unsubscribing a folder below, while
        /// removing a shared account passes false.
        /// </summary>
        public void OnContextMenuRemoveSharedFolder(IRibbonControl control)
        {
            m_addin.ActionFolderUnsubscribe(true);
        }
        public void OnContextMenuRemoveSharedAccount(IRibbonControl control)
        {
            m_addin.ActionFolderUnsubscribe(false);
        }
        public void OnContextMenuUnsubscribeFolder(IRibbonControl control)
        {
            m_addin.ActionFolderUnsubscribe(true);
        }
        public void OnContextMenuAddFile(IRibbonControl control)
        {
            m_addin.ActionAddFile();
        }
        public void OnContextMenuAddSharedAccount(IRibbonControl control)
        {
            m_addin.ActionAddSharedAccount();
        }
        public void OnContextMenuCallContact(IRibbonControl control)
        {
            m_addin.ActionRequestCallContact();
        }
        public void OnContextMenuAccountAccessRights(IRibbonControl control)
        {
            m_addin.ActionAccountRightsDialogRequested();
        }
        #endregion CLICKs
        #region GetExplorer

        /// <summary>
        /// Returns null for any context that is not an Explorer, which the synchronize clicks take
        /// as the folder case.
        /// </summary>
        private Explorer GetExplorer(object context)
        {
            return context as Explorer;
        }

        #endregion GetExplorer
        /*******************************************************************/
        private static string GetResourceText(string resourceName)
        {
            // Compares the wanted name with every manifest resource name of this assembly,
            // ignoring case, and reads the first match to the end as text. It returns null when no
            // resource matches.
            Assembly asm = Assembly.GetExecutingAssembly();

            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; i++)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
    }
}
