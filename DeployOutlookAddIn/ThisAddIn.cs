using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;
using Zaltavex.OutlookConnector.Forms;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using ZaltaVex.OutlookConnectorCommunication.Certificates;
using Zaltavex.OutlookConnectorCommunication.PopServer;
using Zaltavex.OutlookConnectorCommunication.SmtpServer;
using Zaltavex.OutlookConnectorCommunication.Updates;
using Zaltavex.OutlookConnectorCore.ColorManagement;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Core.Items;
using Zaltavex.OutlookConnectorCore.Notifications;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Interfaces.Notifications;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorStorage.Settings;
using ZaltaVex.OutlookConnectorTools.License;
using ZaltaVex.OutlookConnectorTools.Tools;
using ZaltaVex.OutlookConnectorTools.Version;
using OutlookConnector.Controls;
using OutlookConnector.Forms;
using DeployOutlookAddIn.Core.Handlers;
using DeployOutlookAddIn.Core.Images;
using DeployOutlookAddIn.Enums;
using DeployOutlookAddIn.Forms;
using DeployOutlookAddIn.License;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Outlook.Extensions;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;
using Setup.Core;
using Zaltavex.GarviTra;
using Localizer = Setup.Core.Localizer;
using Tools = Setup.Core.Tools;

namespace DeployOutlookAddIn
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase, IUpdateController, ILoader, ICertificateValidation
    {
        private readonly List<IRibbonExtensibility> m_activeRibbons = new List<IRibbonExtensibility>();
        private readonly Logger.Helper m_log = new Logger.Helper("Loader");
        private readonly FormCannotConnect m_cannotConnect = new FormCannotConnect();
        private readonly FormIncorrectPassword m_incorrectPassword = new FormIncorrectPassword();
        private FormSynchronization m_formSynchronizationProgress = new FormSynchronization();
        private readonly FormUpdateAvailable m_formUpdateAvailable = new FormUpdateAvailable();
        private readonly FormUpdateReady m_formUpdateReady = new FormUpdateReady();
        private readonly FormPopPortOccupied m_portOccupied = new FormPopPortOccupied();

        private SyncerCore m_syncerCore;
        private ItemManager m_itemManager;
        private FolderManager m_folderManager;
        private List<FolderHandler> m_olHandlers = new List<FolderHandler>();
        private Dictionary<string, bool> m_defaultFolders = new Dictionary<string, bool>();
        private List<ExplorerHandler> m_explorerHandlers = new List<ExplorerHandler>();
        private NotifyIcon m_icon;

        private SyncState m_syncState = SyncState.Idle;
        private readonly MediaInterfaceControl m_mediaControl = new MediaInterfaceControl();

        private LicenseStructure m_licenseStructure;
        private FormGoingOffline m_formGoingOffline = null;

        private RDOStore m_rdoStore;
        private RDOSession m_rdoSessionHandle;

        private readonly object m_locker = new object();

        private bool m_wrongServerAccepted = false;
        private string m_licenseCheckError = null;
        private volatile bool m_shutdownProceeded = false;

        private IRibbonExtensibility m_guiExtension;
        private NotifyIcon m_updateIcon;
        private Microsoft.Office.Core.CommandBarButton m_btnContextFullSync;
        private Microsoft.Office.Core.CommandBarButton m_btnContextSynchronize;
        private Microsoft.Office.Core.CommandBarButton m_btnContextFolderRights;
        private Microsoft.Office.Core.CommandBarButton m_btnContextAddShared;
        private Microsoft.Office.Core.CommandBarButton m_btnContextClearIgnoreList;
        private Microsoft.Office.Core.CommandBarButton m_btnContextFolderUnsubscribe;
        private Microsoft.Office.Core.CommandBarButton m_btnContextFolderSync;
        private Microsoft.Office.Core.CommandBarButton m_btnContextFolderShowInSuggestions;
        private Microsoft.Office.Core.CommandBarButton m_btnContextAllItemSync;
        private Microsoft.Office.Core.CommandBarButton m_btnContextMainFolderRights;
        private Microsoft.Office.Core.CommandBarButton m_btnContextCopyToFolder;
        private Microsoft.Office.Core.CommandBarButton m_btnContextMoveToFolder;
        private Microsoft.Office.Core.CommandBarButton m_btnContextCallContact;
        private Microsoft.Office.Core.CommandBarButton m_btnContextRedownload;
        private Microsoft.Office.Core.CommandBarButton m_btnContextAddFile;
        private Microsoft.Office.Core.CommandBarButton m_btnFileContextAddFile;
        private string m_lastPopupFolder;
        private Outlook.Selection m_lastSelection;
        private Outlook.Explorers m_explorers;
        private Outlook.Inspectors m_inspectors;
        private bool m_canBindAccount;
        private bool m_fullFunctional;
        private Control m_dummyControl;
        private IntPtr m_dummyHandle;
        private const int c_waitHandleDelay = 100;

        public DialogResult AskQuestionResult { get; private set; }
        public string DefaultStoreId { get; private set; }


        public void ActionOpenRulesDialog()
        {
            ZaltavexPlugin.OpenRulesDialog(ConnectorSettings.Instance.Language,
                                          ConnectorSettings.Instance.InstallDate,
                                          ConnectorSettings.Instance.InstallLocation, "rules");
        }
        public void ActionOpenForwarderDialog()
        {
            ZaltavexPlugin.OpenRulesDialog(ConnectorSettings.Instance.Language,
                                          ConnectorSettings.Instance.InstallDate,
                                          ConnectorSettings.Instance.InstallLocation, "forwarder");
        }
        public void ActionOpenResponderDialog()
        {
            ZaltavexPlugin.OpenRulesDialog(ConnectorSettings.Instance.Language,
                                          ConnectorSettings.Instance.InstallDate,
                                          ConnectorSettings.Instance.InstallLocation);
        }
        public void ActionOpenLicenseDialog()
        {
            using (var form = new FormLicenseDialog())
            {
                form.ShowDialog();
            }
        }
        public void ActionCreateProfileRequested()
        {
            using (var form = new FormAskQuestion(Localizer.Instance.GetText("CRT_NEW_PROFILE_CAPTION"), Localizer.Instance.GetText("CRT_NEW_PROFILE")))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(ConnectorSettings.Instance.InstallLocation))
                    {
                        var psi = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = Path.Combine(ConnectorSettings.Instance.InstallLocation, "Profile Manager", "ProfileManager.exe"),
                            Arguments = "--newprofile --wait",
                            CreateNoWindow = false,
                            UseShellExecute = true
                        };
                        System.Diagnostics.Process.Start(psi);
                        Application.Quit();
                    }
                    else
                    {
                        ShowMessageBox(Localizer.Instance.GetText("ERR_ERROR"), Localizer.Instance.GetText("ERR_PROFILEMANAGERERROR"));
                    }
                }
            }
        }
        public void ActionItemToCopy()
        {
            try
            {
                DialogMoveCopyItems(false);
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionItemToCopy", ex);
            }
        }
        public void ActionRequestMoveItems()
        {
            Logger.Instance.WriteLog(LogLevel.InfoLevel, "Moveitems requested");
            try
            {
                DialogMoveCopyItems(true);
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionRequestMoveItems", ex);
            }
        }
        public void ActionRequestCallContact()
        {
            Logger.Instance.WriteLog(LogLevel.InfoLevel, "Calling contact");
            try
            {
                var selection = m_lastSelection;
                if (selection?.Count == 1)
                {
                    object item = selection[1];
                    try
                    {
                        if (item is Outlook.ContactItem contactItem)
                        {
                            using (var form = new FormCallContact(contactItem))
                            {
                                form.ShowDialog();
                            }
                            if (contactItem != null && Marshal.IsComObject(contactItem))
                            {
                                Marshal.ReleaseComObject(contactItem);
                                item = null;
                            }
                        }
                    }
                    finally
                    {
                        if (item != null && Marshal.IsComObject(item))
                        {
                            Marshal.ReleaseComObject(item);
                            item = null;
                        }
                    }

                    if (selection != null && Marshal.IsComObject(selection))
                    {
                        Marshal.ReleaseComObject(selection);
                        selection = null;
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionRequestCallContact", ex);
            }
        }
        public void ActionRedownloadFile()
        {
            Logger.Instance.WriteLog(LogLevel.InfoLevel, "Redownloaditems requested");
            try
            {
                var selection = m_lastSelection;
                if (selection != null)
                {
                    Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("Selected items"));
                    for (var i = 1; i <= selection.Count; i++)
                    {
                        object item = selection[i];
                        try
                        {
                            if (item is Outlook.MailItem mailItem)
                            {
                                Logger.Instance.WriteLog("Queuing re-download of item:" + mailItem.EntryID);
                                m_syncerCore.EnqueuePriorityRequest(new PropertySynchronization(mailItem.EntryID, true));
                                if (mailItem != null && Marshal.IsComObject(mailItem))
                                {
                                    Marshal.ReleaseComObject(mailItem);
                                    item = null;
                                }
                                break;
                            }
                        }
                        finally
                        {
                            if (item != null && Marshal.IsComObject(item))
                            {
                                Marshal.ReleaseComObject(item);
                                item = null;
                            }
                        }
                    }
                    if (selection != null && Marshal.IsComObject(selection))
                    {
                        Marshal.ReleaseComObject(selection);
                    }
                }

            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionRedownloadFile", ex);
            }
        }

        public void ActionContactFolderShowInSuggestions()
        {
            try
            {
                var folder = m_syncerCore.GetFolderFromEntryId(m_lastPopupFolder);
                if ((folder != null) && (folder.DefaultFolderType == DefaultFolderType.Contacts))
                {
                    FolderManager.SwitchShowInSuggestions(folder);
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionFolderShowInSuggestions", ex);
            }
        }
        public void ActionFolderUnsubscribe(bool folderOnly)
        {
            try
            {
                var folder = m_syncerCore.GetFolderFromEntryId(m_lastPopupFolder);
                if ((folder != null) && (folder.ShareType == ShareType.Subscribed) && (!string.IsNullOrEmpty(folder.Owner)))
                {
                    m_syncerCore.EnqueueRequest(new Unsubscribe(folderOnly ? new Subscription(null, folder.FullPath) : new Subscription(folder.Owner, null)));
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionFolderUnsubscribe", ex);
            }
        }
        public void ActionClearIgnoreList()
        {
            try
            {
                var folder = m_syncerCore.GetFolderFromEntryId(m_lastPopupFolder);
                if (folder != null)
                {
                    m_syncerCore.EnqueuePriorityRequest(new ClearIgnoreList(folder));
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionClearIgnoreList", ex);
            }
        }
        public void ActionAddFile()
        {
            try
            {
                var dialog = new OpenFileDialog()
                {
                    Title = Localizer.Instance.GetText("DIALOG_SELECT_FILE")
                };


                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    var folder = FolderManager.GetFolderFromID(m_lastPopupFolder);
                    if (folder != null)
                    {
                        var special = (RDODocumentItem)folder.Items.Add("IPM.Document");
                        special.SetDocument(dialog.FileName);
                        special.ReceivedTime = DateTime.Now;
                        special.Save();
                        if (special != null && Marshal.IsComObject(special))
                        {
                            Marshal.ReleaseComObject(special);
                            special = null;
                        }
                    }
                    if (folder != null && Marshal.IsComObject(folder))
                    {
                        Marshal.ReleaseComObject(folder);
                        folder = null;
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionAddFile", ex);
            }
        }

        public void ActionAddSharedAccount()
        {
            try
            {
                using (var form = new FormSelectUsers(m_syncerCore, FormSelectUsers.SelectType.SharedAccount))
                {
                    form.ShowDialog();

                    if (form.SafeDialogResult == DialogResult.OK)
                    {
                        m_syncerCore.EnqueueRequest(new FolderSynchronization());
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionAddSharedAccount", ex);
            }
        }
        public void ActionFolderRightsDialogRequested()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_lastPopupFolder))
                {
                    var entryId = m_lastPopupFolder;
                    var folder = m_syncerCore.GetFolderFromEntryId(entryId);
                    if (folder != null)
                    {
                        using (var form = new FormFolderRights(m_syncerCore, folder))
                        {
                            form.ShowDialog();
                        }
                    }
                    else
                    {
                        ShowMessageBox(Localizer.Instance.GetText("ERR_WARNING"), Localizer.Instance.GetText("ERR_FOLDERACCESS_NOT_SYNCED"));
                        m_syncerCore.EnqueueRequest(new FolderSynchronization());
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionFolderRightsDialogRequested", ex);
            }
        }
        public void ActionAccountRightsDialogRequested()
        {
            try
            {
                var accountRoot = new Folder { FullPath = ".", Name = "." };
                {
                    using (var form = new FormFolderRights(m_syncerCore, accountRoot))
                    {
                        form.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionAccountRightsDialogRequested", ex);
            }
        }


        public void ActionBindProfileRequested()
        {
            try
            {
                RDOPOP3Account account;
                if ((account = GetDefaultPOPAccount()) != null)
                {
                    string error = null;
                    ConnectorSettings.Instance.Email = account.SMTPAddress;
                    ConnectorSettings.Instance.Hostname = account.SMTP_Server;
                    ConnectorSettings.Instance.Username = string.IsNullOrEmpty(account.SMTP_UserName) ? account.POP3_UserName : account.SMTP_UserName;
                    ConnectorSettings.Instance.BindingNewProfile = true;
                    using (var form = new FormSettings())
                    {
                        form.Initialize();
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            ConnectorSettings.Instance.BindingNewProfile = false;
                            error = m_syncerCore.CreateDatabaseAndSettings(account);
                            m_syncerCore.SwitchSyncTimer(ConnectorSettings.Instance.UseOutlookSyncTime ? SyncerCore.TimerType.ItemSync : SyncerCore.TimerType.FolderSync);
                            ConnectorSettings.Instance.Update();

                            var outlookVersion = RegistryOperations.GetOutlookVersionFromGlobals();
                            RegistryOperations.EvaluateTnef(outlookVersion, ConnectorSettings.Instance.DisableTnef);
                            ConnectorSettings.Instance.DisableTnef = RegistryOperations.TnefIsDisabled(outlookVersion);
                            ConnectorSettings.Instance.Save();
                        }
                        else
                        {
                            ConnectorSettings.Instance.BindingNewProfile = false;
                        }
                    }
                    if (m_syncerCore.GetSettingsCount() > 0)
                    {
                        if (!Pop3Server.Instance.IsRunning)
                        {
                            Pop3Server.Instance.Start();
                        }
                        if (!SmtpServer.Instance.IsRunning)
                        {
                            SmtpServer.Instance.Start();
                        }
                        var smtpIsInternet = account.POP3_Server != account.SMTP_Server;
                        account.POP3_Server = "127.0.0.1";
                        account.POP3_Port = ConnectorSettings.Instance.Pop3Port;
                        if (!smtpIsInternet)
                        {
                            account.SMTP_Server = "127.0.0.1";
                            account.SMTP_Port = ConnectorSettings.Instance.SmtpPort;
                            account.SMTP_UseSSL = false;
                            account.SMTP_EncryptionType = rdoConnectionEncryptionType.ectNone;
                            account.SMTP_LogonKind = rdoSMTPLogonKind.smtpNoAuthentication;
                            account.SMTP_UseAuth = true;
                        }
                        account.POP3_RememberPassword = true;
                        account.Save();
                        account.POP3_Password = "AnyPassword";
                        ShowMessageBox(Localizer.Instance.GetText("BIND_DONE_CAPTION"), Localizer.Instance.GetText("BIND_DONE_MESSAGE"));
                    }

                    if (account != null)
                    {
                        if (Marshal.IsComObject(account))
                        {
                            Marshal.ReleaseComObject(account);
                        }
                        account = null;
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionBindProfileRequested", ex);
            }
        }

        public void ActionSynchornizationOfEverythingRequested()
        {
            try
            {
                m_syncerCore.EnqueueRequest(new ItemSynchronization());
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionSynchornizationOfEverythingRequested", ex);
            }
        }
        public void ActionFullSynchronizationRequested(string entryId)
        {
            try
            {
                if (!CurrentFolderIsOutbox(entryId))
                {
                    if (!string.IsNullOrEmpty(entryId))
                    {
                        m_syncerCore.EnqueueRequest(new ItemSynchronization(entryId, true));
                    }
                }
                else
                {
                    Logger.Instance.WriteLog(string.Format("Current folder is outbox, synchronization is skipped"));
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionFullSynchronizationRequested", ex);
            }
        }
        public void ActionSynchronizationRequested(string entryId)
        {
            try
            {
                if (!CurrentFolderIsOutbox(entryId))
                {
                    if (!string.IsNullOrEmpty(entryId))
                    {
                        m_syncerCore.EnqueueRequest(new ItemSynchronization(entryId));
                    }
                }
                else
                {
                    Logger.Instance.WriteLog(string.Format("Current folder is outbox, synchronization is skipped"));
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionSynchronizationRequested", ex);
            }
        }
        public void ActionFolderFullSynchronizationRequested()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_lastPopupFolder))
                {
                    ActionFullSynchronizationRequested(m_lastPopupFolder);
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionSynchronizationRequested", ex);
            }
        }
        public void ActionFullSynchronizationRequested(Outlook.Explorer explorer)
        {
            try
            {
                if (explorer.CurrentFolder != null)
                {
                    string entryId;
                    if (!string.IsNullOrEmpty(entryId = explorer.CurrentFolder.EntryID))
                    {
                        ActionFullSynchronizationRequested(entryId);
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionSynchronizationRequested", ex);
            }
        }
        public void ActionFolderSynchronizationRequested()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_lastPopupFolder))
                {
                    ActionSynchronizationRequested(m_lastPopupFolder);
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionSynchronizationRequested", ex);
            }
        }
        public void ActionSynchronizationRequested(Outlook.Explorer explorer)
        {
            try
            {
                if (explorer.CurrentFolder != null)
                {
                    string entryId;
                    if (!string.IsNullOrEmpty(entryId = explorer.CurrentFolder.EntryID))
                    {
                        ActionSynchronizationRequested(entryId);
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionSynchronizationRequested", ex);
            }
        }
        public void ActionFolderSyncRequested()
        {
            try
            {
                m_syncerCore.EnqueueRequest(new FolderSynchronization());
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionFolderSyncRequested", ex);
            }
        }
        public void ActionShowNotificationCenter()
        {
            try
            {
                ShowNotificationCenter();
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionShowNotificationCenter", ex);
            }
        }
        public void ActionShowSettingsDialog()
        {
            try
            {
                var form = new FormSettings(m_syncerCore);
                form.Initialize();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    var outlookVersion = RegistryOperations.GetOutlookVersionFromGlobals();
                    RegistryOperations.EvaluateTnef(outlookVersion, ConnectorSettings.Instance.DisableTnef);
                    ConnectorSettings.Instance.DisableTnef = RegistryOperations.TnefIsDisabled(outlookVersion);
                    ConnectorSettings.Instance.Save();

                    m_syncerCore.SwitchSyncTimer(ConnectorSettings.Instance.UseOutlookSyncTime ? SyncerCore.TimerType.ItemSync : SyncerCore.TimerType.FolderSync);
                    m_syncerCore.RefreshSettings();
                }
                form.Dispose();
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ActionShowSettingsDialog", ex);
            }
        }
        private void DialogMoveCopyItems(bool move)
        {
            var selection = m_lastSelection;
            Outlook.MAPIFolder newParent = null;
            RDOFolder target = null;
            try
            {
                if (selection == null)
                {
                    Logger.Instance.WriteLog(LogLevel.DebugLevel, "I do not know the selection");
                    return;
                }
                object firstItem = selection[1];
                rdoItemType filter = rdoItemType.olMailItem;
                if (firstItem is Outlook.AppointmentItem)
                {
                    filter = rdoItemType.olAppointmentItem;
                }
                else if (firstItem is Outlook.ContactItem)
                {
                    filter = rdoItemType.olContactItem;
                }
                else if (firstItem is Outlook.DistListItem)
                {
                    filter = rdoItemType.olDistributionListItem;
                }
                else if (firstItem is Outlook.JournalItem)
                {
                    filter = rdoItemType.olJournalItem;
                }
                else if (firstItem is Outlook.NoteItem)
                {
                    filter = rdoItemType.olNoteItem;
                }
                else if (firstItem is Outlook.TaskItem)
                {
                    filter = rdoItemType.olTaskItem;
                }
                target = RdoSessionManager.Instance.GetSession().PickFolder(
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    filter == rdoItemType.olDistributionListItem ? rdoItemType.olContactItem : filter);
                if (target == null)
                {
                    if (firstItem != null && Marshal.IsComObject(firstItem))
                    {
                        Marshal.ReleaseComObject(firstItem);
                        firstItem = null;
                    }
                    return;
                }
                Folder sourceFolder = null;
                if (((RDOFolder)target.Parent).FolderKind == rdoFolderKind.fkRoot)
                {
                    Logger.Instance.WriteLog(LogLevel.DebugLevel, "Redemption.rdoFolderKind.fkRoot - terminating copy operation");
                    return;
                }
                var sourceItems = new Dictionary<string, Item>();
                var canUseSource = false;
                Folder outlookDestination = null;
                if (target.StoreID != RdoSessionManager.Instance.GetSession().Stores.DefaultStore.EntryID)
                {
                    newParent = Application.Session.GetFolderFromID(target.EntryID, target.StoreID);
                    if (newParent == null)
                    {
                        return;
                    }
                    if (move)
                    {
                        sourceFolder = m_syncerCore.GetFolderFromEntryId(m_lastPopupFolder);
                        if (sourceFolder == null)
                        {
                            ShowMessageBox(Localizer.Instance.GetText("COPY_DIALOG_MESSAGE"), Localizer.Instance.GetText("COPY_DIALOG_SOURCE_NOT_SYNCED"));
                            return;
                        }
                        sourceItems = m_syncerCore.GetDatabase().GetItems(sourceFolder);
                    }
                    Logger.Instance.WriteLog(LogLevel.InfoLevel, string.Format("Trying to copy/move {0} items", selection.Count));
                    object item = null;
                    for (var i = 1; i <= selection.Count; i++)
                    {
                        try
                        {
                            item = selection[i];
                            canUseSource = true;
                            if (item is Outlook.AppointmentItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("AppointmentItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.AppointmentItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.AppointmentItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.AppointmentItem)((Outlook.AppointmentItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.ContactItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("ContactItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.ContactItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.ContactItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.ContactItem)((Outlook.ContactItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.DistListItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("DistListItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.DistListItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.DistListItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.DistListItem)((Outlook.DistListItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.DocumentItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("DocumentItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.DocumentItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.DocumentItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.DocumentItem)((Outlook.DocumentItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.JournalItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("JournalItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.JournalItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.JournalItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.JournalItem)((Outlook.JournalItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.MailItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("MailItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.MailItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.MailItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.MailItem)((Outlook.MailItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.MeetingItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("MeetingItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.MeetingItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.MeetingItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.MeetingItem)((Outlook.MeetingItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.NoteItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("NoteItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.NoteItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.NoteItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.NoteItem)((Outlook.NoteItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.PostItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("PostItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.PostItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.PostItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.PostItem)((Outlook.PostItem)item).Copy()).Move(newParent);
                                }
                            }
                            else if (item is Outlook.TaskItem)
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("TaskItem"));
                                if (move)
                                {
                                    Item itm;
                                    if (sourceItems.TryGetValue(((Outlook.TaskItem)item).EntryID, out itm))
                                    {
                                        canUseSource = itm.UserIsCreator;
                                    }
                                    if (canUseSource || sourceFolder.CanDeleteItem)
                                    {
                                        ((Outlook.TaskItem)item).Move(newParent);
                                    }
                                }
                                else
                                {
                                    ((Outlook.TaskItem)((Outlook.TaskItem)item).Copy()).Move(newParent);
                                }
                            }
                            else
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("Unsupported item type"));
                            }
                        }
                        catch (Exception ex1)
                        {
                            Logger.Instance.WriteException("Unable to copy/move, first round", ex1);
                        }
                        finally
                        {
                            if (item != null && Marshal.IsComObject(item))
                            {
                                Marshal.ReleaseComObject(item);
                                item = null;
                            }
                        }
                    }
                }
                else
                {
                    outlookDestination = m_syncerCore.GetFolderFromEntryId(target.EntryID);
                    if (outlookDestination == null)
                    {
                        ShowMessageBox(Localizer.Instance.GetText("COPY_DIALOG_MESSAGE"), Localizer.Instance.GetText("COPY_DIALOG_TARGET_NOT_SYNCED"));
                        return;
                    }
                    if (!outlookDestination.CanAddItem)
                    {
                        ShowMessageBox(Localizer.Instance.GetText("COPY_DIALOG_MESSAGE"), Localizer.Instance.GetText("COPY_DIALOG_TARGET_NOT_PERMISSION"));
                        return;
                    }
                    sourceFolder = m_syncerCore.GetFolderFromEntryId(m_lastPopupFolder);
                    if (sourceFolder == null)
                    {
                        ShowMessageBox(Localizer.Instance.GetText("COPY_DIALOG_MESSAGE"), Localizer.Instance.GetText("COPY_DIALOG_SOURCE_NOT_SYNCED"));
                        return;
                    }
                    if (sourceFolder.IsGroupware != outlookDestination.IsGroupware)
                    {
                        ShowMessageBox(Localizer.Instance.GetText("COPY_DIALOG_MESSAGE"), Localizer.Instance.GetText("COPY_DIALOG_SOURCE_TARGET_MISMATCH"));
                        return;
                    }

                    Logger.Instance.WriteLog(LogLevel.InfoLevel, string.Format("Trying to copy/move {0} items (2)", selection.Count));
                    if (move)
                    {
                        sourceItems = m_syncerCore.GetDatabase().GetItems(sourceFolder);
                    }
                    var items = new List<string>();
                    object item2 = null;

                    for (var i = 1; i <= selection.Count; i++)
                    {
                        try
                        {
                            item2 = selection[i];
                            canUseSource = true;
                            if (item2 is Outlook.AppointmentItem)
                            {
                                var itm = (Outlook.AppointmentItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.ContactItem)
                            {
                                var itm = (Outlook.ContactItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.DistListItem)
                            {
                                var itm = (Outlook.DistListItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.DocumentItem)
                            {
                                var itm = (Outlook.DocumentItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.JournalItem)
                            {
                                var itm = (Outlook.JournalItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.MailItem)
                            {
                                var itm = (Outlook.MailItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.MeetingItem)
                            {
                                var itm = (Outlook.MeetingItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.NoteItem)
                            {
                                var itm = (Outlook.NoteItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.PostItem)
                            {
                                var itm = (Outlook.PostItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                            else if (item2 is Outlook.TaskItem)
                            {
                                var itm = (Outlook.TaskItem)item2;
                                Item sourceItem;
                                if (sourceItems.TryGetValue(itm.EntryID, out sourceItem))
                                {
                                    canUseSource = sourceItem.UserIsCreator;
                                }
                                if (!move | canUseSource || sourceFolder.CanDeleteItem)
                                {
                                    items.Insert(0, itm.EntryID);
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            Logger.Instance.WriteException("Unable to copy/move", ex1);
                        }
                        finally
                        {
                            if (item2 != null && Marshal.IsComObject(item2))
                            {
                                Marshal.ReleaseComObject(item2);
                                item2 = null;
                            }
                        }
                    }
                    m_syncerCore.EnqueueRequest(new ItemCopy(outlookDestination.OutlookId, items, move));
                }
            }
            finally
            {
                if (selection != null && Marshal.IsComObject(selection))
                {
                    Marshal.ReleaseComObject(selection);
                    selection = null;
                }
                if (newParent != null && Marshal.IsComObject(newParent))
                {
                    Marshal.ReleaseComObject(newParent);
                    newParent = null;
                }
                if (target != null && Marshal.IsComObject(target))
                {
                    Marshal.ReleaseComObject(target);
                    target = null;
                }
            }
        }
        public void TreatAndDisplayError(string message, Exception ex)
        {
            LogError(message, ex);
            DisplayError(ex.Message, ex.StackTrace);
            
        }
        #region Gui Handlers
        private void OnBtnClearIgnoreListClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionClearIgnoreList();
        }

        private void OnBtnContextFullSyncClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionFullSynchronizationRequested(m_lastPopupFolder);
        }
        private void OnBtnContextSynchronizationClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionSynchronizationRequested(m_lastPopupFolder);
        }
        private void OnBtnContextAccountRightsClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionAccountRightsDialogRequested();
        }
        private void OnBtnContextFolderRightsClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionFolderRightsDialogRequested();
        }
        private void OnBtnContextAddSharedClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionAddSharedAccount();
        }
        private void OnBtnContextAllItemSyncClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionSynchornizationOfEverythingRequested();
        }
        private void OnBtnContextFolderSyncClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionFolderSyncRequested();
        }
        private void OnBtnContextAddFileClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionAddFile();
        }
        private void OnBtnContextFolderUnsubscribeFolderClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionFolderUnsubscribe(true);
        }
        private void OnBtnContextFolderUnsubscribeClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionFolderUnsubscribe(false);
        }
        private void OnBtnContextShowInSuggestions(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionContactFolderShowInSuggestions();
        }
        private void RequestRedownloadItems(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionRedownloadFile();
        }
        private void RequestMoveItems(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionRequestMoveItems();
        }
        private void RequestCallContact(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionRequestCallContact();
        }
        private void OnItemToCopyContextClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            ActionItemToCopy();
        }
        private Microsoft.Office.Core.CommandBarButton AddContextButton(Microsoft.Office.Core.CommandBar commandBar, string textId, bool beginGroup, Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler handler)
        {
            var button = (Microsoft.Office.Core.CommandBarButton)commandBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            ExplorerHandlerButtons.SetupCommandBarPopupButton(button, 0, beginGroup, Localizer.Instance.GetText(textId), handler);
            return button;
        }
        private void OnApplicationItemContextMenuDisplay(Microsoft.Office.Core.CommandBar commandBar, Outlook.Selection selection)
        {
            try
            {
                var explorer = Application.ActiveExplorer();
                if (CurrentFolderIsOurs(explorer))
                {
                    SetLastPopupFolder(explorer);
                    SetLastSelection(selection);
                    m_btnContextMoveToFolder = AddContextButton(commandBar, "RIBBON_CONTEXT_MOVE_TO", true, RequestMoveItems);
                    m_btnContextCopyToFolder = AddContextButton(commandBar, "RIBBON_CONTEXT_COPY_TO", false, OnItemToCopyContextClick);
                    if (selection.Count == 1 && CurrentFolderIsContactsFolder(explorer))
                    {
                        m_btnContextCallContact = AddContextButton(commandBar, "RIBBON_CONTEXT_CALL_CONTACT", false, RequestCallContact);
                    }
                    if (CurrentFolderIsMailFolder(explorer))
                    {
                        m_btnContextRedownload = AddContextButton(commandBar, "RIBBON_CONTEXT_REDOWNLOAD", false, RequestRedownloadItems);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Unable to add the item context menu buttons", ex);
            }
        }
        private void OnApplicationFolderContextMenuDisplay(Microsoft.Office.Core.CommandBar commandBar, Outlook.MAPIFolder mapiFolder)
        {
            try
            {
                Folder folder;
                if (FolderIsOurs(mapiFolder))
                {
                    SetLastPopupFolder(mapiFolder.EntryID);
                    if ((folder = GetFolderFromEntryId(mapiFolder.EntryID)) != null)
                    {
                        if (!(folder.IsDefault && (folder.DefaultFolderType == DefaultFolderType.Unread || folder.DefaultFolderType == DefaultFolderType.SearchFolder || folder.DefaultFolderType == DefaultFolderType.Group)))
                        {
                            m_btnContextSynchronize = AddContextButton(commandBar, "RIBBON_SYNCHRONIZE", true, OnBtnContextSynchronizationClick);
                            m_btnContextFullSync = AddContextButton(commandBar, "RIBBON_RESYNCHRONIZE", false, OnBtnContextFullSyncClick);
                            m_btnContextFolderSync = AddContextButton(commandBar, "RIBBON_FOLDER_SYNC", false, OnBtnContextFolderSyncClick);
                            m_btnContextFolderRights = AddContextButton(commandBar, "RIBBON_CONTEXT_FOLDER_ACCESS_RIGHTS", false, OnBtnContextFolderRightsClick);
                            m_btnContextClearIgnoreList = AddContextButton(commandBar, "RIBBON_CONTEXT_CLEAR_IGNORE_LIST", false, OnBtnClearIgnoreListClick);
                        }
                        if (FolderCanAddFile())
                        {
                            m_btnContextAddFile = AddContextButton(commandBar, "RIBBON_CONTEXT_ADD_FILE", false, OnBtnContextAddFileClick);
                        }
                        if (folder.DefaultFolderType == DefaultFolderType.Contacts)
                        {
                            m_btnContextFolderShowInSuggestions = AddContextButton(commandBar, "RIBBON_CONTEXT_FOLDER_IN_SUGGESTIONS", false, OnBtnContextShowInSuggestions);
                        }
                        if (folder.ShareType == ShareType.Subscribe && !folder.IsLinkFolder)
                        {
                            m_btnContextFolderUnsubscribe = AddContextButton(commandBar, "RIBBON_CONTEXT_REMOVE_SHARED_ACCOUNT", false, OnBtnContextFolderUnsubscribeClick);
                        }
                        else if (folder.ShareType == ShareType.Subscribe && ConnectorSettings.Instance.CommandSubscribeAllowed)
                        {
                            m_btnContextFolderUnsubscribe = AddContextButton(commandBar, "RIBBON_CONTEXT_REMOVE_SHARED_FOLDER", false, OnBtnContextFolderUnsubscribeFolderClick);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Unable to add the folder context menu buttons", ex);
            }
        }
        private void OnApplicationStoreContextMenuDisplay(Microsoft.Office.Core.CommandBar commandBar, Outlook.Store store)
        {
            try
            {
                if (StoreIsOurs(store))
                {
                    m_btnContextAllItemSync = AddContextButton(commandBar, "RIBBON_SYNCHRONIZE", true, OnBtnContextAllItemSyncClick);
                    m_btnContextAddShared = AddContextButton(commandBar, "RIBBON_CONTEXT_ADD_SHARED_ACCOUNT", false, OnBtnContextAddSharedClick);
                    m_btnContextMainFolderRights = AddContextButton(commandBar, "RIBBON_CONTEXT_ACCOUNT_ACCESS_RIGHTS", false, OnBtnContextAccountRightsClick);
                }
            }
            catch (Exception ex)
            {
                LogError("Unable to add the store context menu buttons", ex);
            }
        }

        #endregion
        #region IControllerInterface
        public bool CanBindAccount
        {
            get
            {
                return m_canBindAccount;
            }
        }
        public bool FullyFunctional
        {
            get
            {
                return m_fullFunctional;
            }
        }
        public void AddRibbon(IRibbonExtensibility ribbon)
        {
            m_activeRibbons.Add(ribbon);
        }
        #endregion
        #region Connections
        private void InstallFolderHandlers(Outlook.Folder rootFolder, string outboxId)
        {
            if (rootFolder != null)
            {
                try
                {
                    DoLog(LogLevel.DebugLevel, string.Format("InstallFolderHandlers: Folder ({0})", rootFolder.Name));
                    bool folderIsOurs;
                    if ((folderIsOurs = FolderIsOurs(rootFolder)) && rootFolder.EntryID != outboxId)
                    {
                        var isDefault = m_defaultFolders.ContainsKey(rootFolder.EntryID);
                        m_olHandlers.Add(new FolderHandler(this, m_syncerCore, rootFolder, isDefault));
                        foreach (Outlook.Folder folder in rootFolder.Folders)
                        {
                            InstallFolderHandlers(folder, outboxId);
                        }
                    }
                    else
                    {
                        DoLog(LogLevel.DebugLevel, string.Format("InstallFolderHandlers: Folder is not ours ({0}) or is outbox ({1}, {2}, {3})", folderIsOurs, rootFolder.EntryID == outboxId, rootFolder.EntryID, outboxId));
                    }
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.WarningLevel, string.Format("InstallFolderHandlers: {0} - {1} - {2}", rootFolder.Name, ex.Message, ex.StackTrace));
                }
            }
        }
        private void InstallFolderHandlers()
        {
            DefaultStoreId = Application.Session.DefaultStore.StoreID;
            InstallFolderHandlers((Outlook.Folder)Application.Session.DefaultStore.GetRootFolder(), FolderManager.GetOutboxEntryId());
        }
        private void InstallHandlers()
        {
            try
            {
                DoLog(LogLevel.DebugLevel, "InstallHandlers START");
                ((Outlook.ApplicationEvents_11_Event)Application).Quit += new Outlook.ApplicationEvents_11_QuitEventHandler(OnApplicationQuit);

                m_explorers = Application.Explorers;
                m_explorers.NewExplorer += new Outlook.ExplorersEvents_NewExplorerEventHandler(OnExplorersNewExplorer);
                foreach (Outlook.Explorer explorer in m_explorers)
                {
                    OnExplorersNewExplorer(explorer);
                }

                if (m_fullFunctional)
                {
                    m_inspectors = Application.Inspectors;
                    m_inspectors.NewInspector += new Outlook.InspectorsEvents_NewInspectorEventHandler(OnInspectorsNewInspector);

                    m_rdoSessionHandle = RdoSessionManager.Instance.GetSession();
                    m_rdoSessionHandle.OnOfflineStateChange += new IRDOSessionEvents_OnOfflineStateChangeEventHandler(OnRdoSessionOnOfflineStateChange);

                    m_rdoStore = m_rdoSessionHandle.Stores.DefaultStore;
                    m_rdoStore.OnMessageCreatedEx += new IRDOStoreEvents_OnMessageCreatedExEventHandler(OnRdoStoreMessageCreatedEx);
                    m_rdoStore.OnMessageModifiedEx += new IRDOStoreEvents_OnMessageModifiedExEventHandler(OnRdoStoreMessageModifiedEx);
                    m_rdoStore.OnMessageMovedEx += new IRDOStoreEvents_OnMessageMovedExEventHandler(OnRdoStoreMessageMovedEx);
                    m_rdoStore.OnMessageCopied += new IRDOStoreEvents_OnMessageCopiedEventHandler(OnRdoStoreMessageCopied);
                    m_rdoStore.OnMessageDeletedEx += new IRDOStoreEvents_OnMessageDeletedExEventHandler(OnRdoStoreMessageDeletedEx);
                    m_rdoStore.OnFolderCreated += new IRDOStoreEvents_OnFolderCreatedEventHandler(OnRdoStoreFolderCreated);
                    m_rdoStore.OnFolderCopied += new IRDOStoreEvents_OnFolderCopiedEventHandler(OnRdoStoreOnFolderCopied);
                    m_rdoStore.OnFolderModified += new IRDOStoreEvents_OnFolderModifiedEventHandler(OnRdoStoreOnFolderModified);
                    m_rdoStore.OnFolderMoved += new IRDOStoreEvents_OnFolderMovedEventHandler(OnRdoStoreOnFolderMoved);
                    m_rdoStore.OnFolderMovedEx += new IRDOStoreEvents_OnFolderMovedExEventHandler(OnRdoStoreOnFolderMovedEx);
                    m_rdoStore.OnFolderMoved3 += new IRDOStoreEvents_OnFolderMoved3EventHandler(OnRdoStoreOnFolderMoved3);
                    m_rdoStore.OnFolderDeleted += new IRDOStoreEvents_OnFolderDeletedEventHandler(OnRdoStoreOnFolderDeleted);

                    InstallFolderHandlers();

                    if (!ConnectorSettings.Instance.IsRibbonGui)
                    {
                        ((Outlook.ApplicationEvents_11_Event)Application).ItemContextMenuDisplay += new Outlook.ApplicationEvents_11_ItemContextMenuDisplayEventHandler(OnApplicationItemContextMenuDisplay);
                        ((Outlook.ApplicationEvents_11_Event)Application).FolderContextMenuDisplay += new Outlook.ApplicationEvents_11_FolderContextMenuDisplayEventHandler(OnApplicationFolderContextMenuDisplay);
                        ((Outlook.ApplicationEvents_11_Event)Application).StoreContextMenuDisplay += new Outlook.ApplicationEvents_11_StoreContextMenuDisplayEventHandler(OnApplicationStoreContextMenuDisplay);
                    }
                }
                DoLog(LogLevel.DebugLevel, "InstallHandlers END");
            }
            catch (Exception ex)
            {
                LogError("Unable to install handlers", ex);
            }
        }
        private void UninstallHandlers()
        {
            try
            {
                if (Application != null)
                {
                    ((Outlook.ApplicationEvents_11_Event)Application).Quit -= new Outlook.ApplicationEvents_11_QuitEventHandler(OnApplicationQuit);
                    ((Outlook.ApplicationEvents_11_Event)Application).ItemContextMenuDisplay -= new Outlook.ApplicationEvents_11_ItemContextMenuDisplayEventHandler(OnApplicationItemContextMenuDisplay);
                    ((Outlook.ApplicationEvents_11_Event)Application).FolderContextMenuDisplay -= new Outlook.ApplicationEvents_11_FolderContextMenuDisplayEventHandler(OnApplicationFolderContextMenuDisplay);
                    ((Outlook.ApplicationEvents_11_Event)Application).StoreContextMenuDisplay -= new Outlook.ApplicationEvents_11_StoreContextMenuDisplayEventHandler(OnApplicationStoreContextMenuDisplay);
                }
                if (m_explorers != null)
                {
                    m_explorers.NewExplorer -= new Outlook.ExplorersEvents_NewExplorerEventHandler(OnExplorersNewExplorer);
                    m_explorers = null;
                }
                foreach (var explorerHandler in m_explorerHandlers)
                {
                    explorerHandler.Release();
                }
                m_explorerHandlers.Clear();
                if (m_inspectors != null)
                {
                    m_inspectors.NewInspector -= new Outlook.InspectorsEvents_NewInspectorEventHandler(OnInspectorsNewInspector);
                    m_inspectors = null;
                }
                if (m_rdoStore != null)
                {
                    m_rdoStore.OnMessageCreatedEx -= new IRDOStoreEvents_OnMessageCreatedExEventHandler(OnRdoStoreMessageCreatedEx);
                    m_rdoStore.OnMessageModifiedEx -= new IRDOStoreEvents_OnMessageModifiedExEventHandler(OnRdoStoreMessageModifiedEx);
                    m_rdoStore.OnMessageMovedEx -= new IRDOStoreEvents_OnMessageMovedExEventHandler(OnRdoStoreMessageMovedEx);
                    m_rdoStore.OnMessageCopied -= new IRDOStoreEvents_OnMessageCopiedEventHandler(OnRdoStoreMessageCopied);
                    m_rdoStore.OnMessageDeletedEx -= new IRDOStoreEvents_OnMessageDeletedExEventHandler(OnRdoStoreMessageDeletedEx);
                    m_rdoStore.OnFolderCreated -= new IRDOStoreEvents_OnFolderCreatedEventHandler(OnRdoStoreFolderCreated);
                    m_rdoStore.OnFolderCopied -= new IRDOStoreEvents_OnFolderCopiedEventHandler(OnRdoStoreOnFolderCopied);
                    m_rdoStore.OnFolderModified -= new IRDOStoreEvents_OnFolderModifiedEventHandler(OnRdoStoreOnFolderModified);
                    m_rdoStore.OnFolderMoved -= new IRDOStoreEvents_OnFolderMovedEventHandler(OnRdoStoreOnFolderMoved);
                    m_rdoStore.OnFolderMovedEx -= new IRDOStoreEvents_OnFolderMovedExEventHandler(OnRdoStoreOnFolderMovedEx);
                    m_rdoStore.OnFolderMoved3 -= new IRDOStoreEvents_OnFolderMoved3EventHandler(OnRdoStoreOnFolderMoved3);
                    m_rdoStore.OnFolderDeleted -= new IRDOStoreEvents_OnFolderDeletedEventHandler(OnRdoStoreOnFolderDeleted);
                    if (m_rdoStore != null && Marshal.IsComObject(m_rdoStore))
                    {
                        Marshal.ReleaseComObject(m_rdoStore);
                    }
                    m_rdoStore = null;
                }
                if (m_rdoSessionHandle != null)
                {
                    m_rdoSessionHandle.OnOfflineStateChange -= new IRDOSessionEvents_OnOfflineStateChangeEventHandler(OnRdoSessionOnOfflineStateChange);
                    m_rdoSessionHandle = null;
                }
                foreach (var folderHandler in m_olHandlers)
                {
                    folderHandler.Release();
                }
                m_olHandlers.Clear();
            }
            catch (Exception ex)
            {
                LogError("Unable to uninstall handlers", ex);
            }
        }

        #region RDO
        private void OnRdoStoreMessageModifiedEx(string EntryID, string ParentEntryID)
        {
            try
            {
                var folder = FolderManager.GetFolderFromID(ParentEntryID);
                if (folder != null)
                {
                    if ((folder.FolderKind == rdoFolderKind.fkRoot) || (folder.EntryID == FolderManager.GetOutboxEntryId()))
                    {
                        DoLog(LogLevel.InfoLevel, "Skipping fkroot modification processing");
                    }
                    else
                    {
                        DoLog(LogLevel.DebugLevel, string.Format("[Event occured] EVENT_MODIFIED {0} {1}", EntryID, ParentEntryID));
                        try
                        {
                            CheckNewMailsIcon();
                        }
                        catch (Exception ex)
                        {
                            DoLog(LogLevel.FatalLevel, string.Format("Unable to retrieve new mails, {0}", ex.Message));
                        }
                        m_syncerCore.EnqueuePriorityRequest(new HandleEvent(EventType.ItemModified, ParentEntryID, EntryID, ""));

                        if (ConnectorSettings.Instance.ReadReceiptHandle && (ConnectorSettings.Instance.ReadReceiptSendingMethod != ConnectorSettings.ReadReceiptHandling.DoNotSend))
                        {
                            var db = m_syncerCore.GetDatabase();
                            var rr = m_syncerCore.GetReadReceiptSender();
                            try
                            {
                                var email = RdoSessionManager.Instance.GetSession().GetMessageFromID(EntryID);
                                if (email != null)
                                {
                                    if (email.ReadReceiptRequested && !email.UnRead && db.ItemInitiallyUnread(EntryID) && !db.ReadReceiptSolved(EntryID))
                                    {
                                        db.ItemUnreadStatusSolve(EntryID);
                                        db.ReadReceiptSolve(EntryID);
                                        rr.AddReadReceipt(new ReadReceipt(ConnectorSettings.Instance.Email, email.SenderEmailAddress, email.Subject, Localizer.Instance.GetText("SET_APP_SUBJECT_TEXT_RR"), ReadReceiptsSender.EvaluateText(ConnectorSettings.Instance.ReadReceiptText, email.Subject, string.Format("{0} {1}", email.SentOn.ToLongDateString(), email.SentOn.ToLongTimeString()), email.To, string.Format("{0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString())), email.EntryID));
                                    }
                                    if (email != null && Marshal.IsComObject(email))
                                    {
                                        Marshal.ReleaseComObject(email);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogError("Unable to handle email", ex);
                            }
                        }
                    }
                    if (folder != null && Marshal.IsComObject(folder))
                    {
                        Marshal.ReleaseComObject(folder);
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnRdoStoreMessageModifiedEx", ex);
            }
        }
        private void OnRdoStoreMessageCreatedEx(string EntryID, string ParentEntryID)
        {
            try
            {
                var folder = FolderManager.GetFolderFromID(ParentEntryID, 16);
                if (folder != null)
                {
                    if ((folder.FolderKind == rdoFolderKind.fkRoot) || (folder.EntryID == FolderManager.GetOutboxEntryId()))
                    {
                        DoLog(LogLevel.InfoLevel, "Skipping fkroot create processing");
                    }
                    else
                    {
                        DoLog(LogLevel.DebugLevel, string.Format("[Event occured] EVENT_CREATED {0} {1}", EntryID, ParentEntryID));
                        m_syncerCore.EnqueuePriorityRequest(new HandleEvent(EventType.ItemCreated, ParentEntryID, EntryID, ""));
                    }

                    if (folder != null && Marshal.IsComObject(folder))
                    {
                        Marshal.ReleaseComObject(folder);
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnRdoStoreMessageCreatedEx", ex);
            }
        }
        private void OnRdoStoreMessageMovedEx(string EntryID, string OldParentEntryId, string NewParentEntryID)
        {
            try
            {
                DoLog(LogLevel.DebugLevel, string.Format("[Event occured] EVENT_MOVED {0} {1} {2}", EntryID, OldParentEntryId, NewParentEntryID));
                m_syncerCore.EnqueuePriorityRequest(new HandleEvent(EventType.ItemMovedNormal, NewParentEntryID, EntryID, OldParentEntryId));
                m_syncerCore.EnqueuePriorityRequest(new HandleEvent(EventType.ItemMovedRemove, OldParentEntryId, EntryID, NewParentEntryID));
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnRdoStoreMessageMovedEx", ex);
            }
        }
        private void OnRdoStoreMessageCopied(string EntryID)
        {
            try
            {
                DoLog(LogLevel.DebugLevel, string.Format("[Event occured] EVENT_COPIED {0}", EntryID));
                var email = m_itemManager.GetMessageFromID(EntryID);
                if (email != null)
                {
                    m_syncerCore.EnqueuePriorityRequest(new HandleEvent(EventType.ItemCopied, ((RDOFolder)(email.Parent)).EntryID, EntryID, ""));
                    if (email != null && Marshal.IsComObject(email))
                    {
                        Marshal.ReleaseComObject(email);
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnRdoStoreMessageCopied", ex);
            }
        }
        private void OnRdoStoreMessageDeletedEx(string EntryID, string ParentEntryID)
        {
            try
            {
                DoLog(LogLevel.DebugLevel, string.Format("[Event occured] EVENT_DeletedEX {0} {1}", EntryID, ParentEntryID));
                m_syncerCore.EnqueuePriorityRequest(new HandleEvent(EventType.ItemDeleted, ParentEntryID, EntryID, ""));
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnRdoStoreMessageDeletedEx", ex);
            }
        }
        private void OnRdoSessionOnOfflineStateChange()
        {
            try
            {
                m_syncerCore.OfflineStateChange();
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnRdoSessionOnOfflineStateChange", ex);
            }
        }
        private void OnRdoStoreFolderCreated(string EntryID)
        {
            try
            {
                DoLog(LogLevel.InfoLevel, string.Format("Folder Created {0}", EntryID));
                Outlook.Folder createdFolder = null;
                try
                {
                    createdFolder = (Outlook.Folder)Application.Session.GetFolderFromID(EntryID, Application.Session.DefaultStore.StoreID);

                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.InfoLevel, string.Format("Unable to create folder {0}", ex.Message));
                }

                if (createdFolder != null)
                {
                    DoLog(LogLevel.InfoLevel, string.Format("Installing folder handlers for {0}", createdFolder.FullFolderPath));
                    InstallFolderHandlers(createdFolder, FolderManager.GetOutboxEntryId());
                    if (createdFolder != null && Marshal.IsComObject(createdFolder))
                    {
                        Marshal.ReleaseComObject(createdFolder);
                        createdFolder = null;
                    }
                    this.StartFolderSync();
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnRdoStoreFolderCreated", ex);
            }
        }
        private void OnRdoStoreOnFolderCopied(string EntryID)
        {
            DoLog(LogLevel.InfoLevel, string.Format("Copy folder request {0}", EntryID));
            this.StartFolderSync();
        }
        private void OnRdoStoreOnFolderModified(string EntryID)
        {
            DoLog(LogLevel.InfoLevel, string.Format("Modified folder request {0}", EntryID));
            this.StartFolderSync();
        }
        private void OnRdoStoreOnFolderMovedEx(string EntryID, string OldParentEntryId, string NewParentEntryID)
        {
            DoLog(LogLevel.InfoLevel, string.Format("MovedEx folder request {0}", EntryID));
            this.StartFolderSync();
        }
        private void OnRdoStoreOnFolderMoved3(string EntryID, string OldParentEntryId, string NewParentEntryID, string OldEntryID)
        {
            DoLog(LogLevel.InfoLevel, string.Format("Moved3 folder request {0}", EntryID));
            this.StartFolderSync();
        }
        private void OnRdoStoreOnFolderMoved(string EntryID)
        {
            DoLog(LogLevel.InfoLevel, string.Format("Moved folder request {0}", EntryID));
            this.StartFolderSync();
        }
        private void OnRdoStoreOnFolderDeleted(string EntryID)
        {
            DoLog(LogLevel.InfoLevel, string.Format("Delete folder request {0}", EntryID));
            this.StartFolderSync();
        }

        #endregion
        #region Outlook Connections
        private void OnExplorersNewExplorer(Outlook.Explorer Explorer)
        {
            DoLog(LogLevel.DebugLevel, string.Format("OnNewExplorer START"));
            if (m_explorerHandlers != null)
            {
                m_explorerHandlers.Add(ExplorerHandler.Create(Explorer, m_syncerCore, this, m_explorerHandlers.Count));
            }
            DoLog(LogLevel.DebugLevel, string.Format("OnNewExplorer END"));
        }
        private void OnInspectorsNewInspector(Outlook.Inspector Inspector)
        {
            DoLog(LogLevel.DebugLevel, string.Format("OnInspectorsNewInspector START"));
            try
            {
                if ((m_syncerCore != null) && (Inspector != null))
                {
                    var item = Inspector.CurrentItem;
                    if (item != null)
                    {
                        if (item is Outlook.MailItem emailItem)
                        {
                            Logger.Instance.WriteLog("NewInspector Queuing download of item:" + emailItem.EntryID);
                            m_syncerCore.EnqueuePriorityRequest(new PropertySynchronization(emailItem.EntryID));
                            if (emailItem != null && Marshal.IsComObject(emailItem))
                            {
                                Marshal.ReleaseComObject(emailItem);
                            }
                        }
                        if (item != null && Marshal.IsComObject(item))
                        {
                            Marshal.ReleaseComObject(item);
                        }
                    }
                }
                else
                {
                    Logger.Instance.WriteLog("Inspector not ready");
                }
                
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnInspectorsNewInspector", ex);
            }
            DoLog(LogLevel.DebugLevel, string.Format("OnInspectorsNewInspector END"));
            
        }
 

        #endregion
        #endregion
        #region Running thread events

        private void StartFolderSync()
        {
            if (!m_syncerCore.FolderSyncIsRunning())
            {
                m_syncerCore.EnqueueRequest(new FolderSynchronization());
            }
        }
        private void OnHideProgressIconClick(object sender, EventArgs e)
        {
            try
            {
                if (m_formSynchronizationProgress != null)
                {
                    m_formSynchronizationProgress.Hide();
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("OnHideProgressIconClick", ex);
            }
        }
        private void OnShowProgressIconClick(object sender, EventArgs e)
        {
            ShowNotificationCenter();
        }
        #endregion
        #region Licensing
        private bool LicenseIsValid()
        {
            LicensePlugin.Initialize = Application;
            var plugin = new LicensePlugin();
            var result = plugin.Verify(true);
            return result;
        }
        #endregion
        #region Init methods
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            DetermineOutlookVersion();
            if (ConnectorSettings.Instance.IsRibbonGui)
            {
                m_guiExtension = new RibbonGuiHandler(this);
            }
            return m_guiExtension;
        }
        private void GuiChangeFunctionality(RibbonGuiHandler.Functionality functionality)
        {
            var guiHanlder = m_guiExtension as RibbonGuiHandler;
            if (guiHanlder != null)
            {
                guiHanlder.ChangeFunctionality(functionality);
            }
        }
        private void GuiInitialize(SyncerCore syncerCore)
        {
            var guiHanlder = m_guiExtension as RibbonGuiHandler;
            if (guiHanlder != null)
            {
                guiHanlder.Initialize(syncerCore);
            }
        }

        private void RunSyncerCore()
        {
            m_syncerCore.Initialize(this, m_folderManager = RootObjectsManagerOOM.Instance.FolderManager, m_itemManager = new ItemManager(this, m_folderManager, Application));
            m_syncerCore.Start();
        }
        #endregion
        #region Outlook Interface definitions
        public Dictionary<string, Outlook.OlCategoryColor> GetCategories()
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return null;
                }
                return (Dictionary<string, Outlook.OlCategoryColor>)m_dummyControl.Invoke(new Func<Dictionary<string, Outlook.OlCategoryColor>>(delegate
                {
                    return GetCategories();
                }));
            }

            try
            {
                var aggregate = new Dictionary<string, Outlook.OlCategoryColor>();
                var categories = Application.Session.Categories;
                for (var i = 1; i <= categories.Count; i++)
                {
                    var c = categories[i];
                    if (string.IsNullOrEmpty(c.Name))
                    {
                        Logger.Instance.WriteLog("ERROR: Category sync: Outlook category with empty name!");
                        return null;
                    }
                    if (aggregate.ContainsKey(c.Name))
                    {
                        Logger.Instance.WriteLog("ERROR: Category sync: Outlook category name duplicity detected!");
                        return null;
                    }
                    aggregate.Add(c.Name, c.Color);
                }
                return aggregate;
            }
            catch (Exception ex)
            {
                LogError("Unable to get categories", ex);
                return null;
            }
        }
        public bool AddCategory(string categoryName, Outlook.OlCategoryColor categoryColor)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return false;
                }
                return (bool)m_dummyControl.Invoke(new Func<string, Outlook.OlCategoryColor, bool>((s, t) =>
                {
                    return AddCategory(s, t);
                }), new object[] { categoryName, categoryColor });
            }

            try
            {
                var categories = Application.Session.Categories;
                categories.Add(categoryName, categoryColor);
                return true;
            }
            catch (Exception ex)
            {
                LogError("Unable to add category", ex);
                return false;
            }
        }

        public bool UpdateCategories(Dictionary<string, Outlook.OlCategoryColor> outlookCategories)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return false;
                }
                return (bool)m_dummyControl.Invoke(new Func<Dictionary<string, Outlook.OlCategoryColor>, bool>((s) =>
                {
                    return UpdateCategories(s);
                }), new object[] { outlookCategories });
            }

            try
            {
                var categories = Application.Session.Categories;
                foreach (var oCategory in outlookCategories)
                {
                    Outlook.Category c;
                    for (var i = 1; i <= categories.Count; i++)
                    {
                        c = categories[i];
                        if (c.Name == oCategory.Key)
                        {
                            c.Color = oCategory.Value;
                            break;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogError("Unable to update category", ex);
                return false;
            }
        }
        public void AddFolderGroup(Folder folder)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<Folder>((s) =>
                {
                    AddFolderGroup(s);
                }), new object[] { folder });
                return;
            }

            Outlook.Explorer explorer = null;
            Outlook.MAPIFolder outlookFolder = null;
            try
            {
                explorer = Application.ActiveExplorer();
                if ((explorer == null) || string.IsNullOrEmpty(folder.OutlookId) || string.IsNullOrEmpty(folder.Owner))
                {
                    return;
                }
                outlookFolder = Application.Session.GetFolderFromID(folder.OutlookId, DefaultStoreId);
                var groups = GetNavigationGroups(explorer, outlookFolder.DefaultItemType);
                if (groups != null)
                {
                    Outlook.NavigationGroup group = null;
                    foreach (Outlook.NavigationGroup navigationGroup in groups)
                    {
                        if (navigationGroup.Name == folder.Owner)
                        {
                            group = navigationGroup;
                            break;
                        }
                    }
                    if (group == null)
                    {
                        DoLog(LogLevel.InfoLevel, string.Format("Creating folder group {0}", folder.Owner));
                        group = groups.Create(folder.Owner);
                    }
                    foreach (Outlook.NavigationFolder navigationFolder in group.NavigationFolders)
                    {
                        if (navigationFolder.Folder.EntryID == outlookFolder.EntryID)
                        {
                            return;
                        }
                    }
                    DoLog(LogLevel.InfoLevel, string.Format("Adding folder {0} to folder group {1}", folder.Name, folder.Owner));
                    group.NavigationFolders.Add(outlookFolder);
                }
            }
            catch (Exception ex)
            {
                LogError("Unable to add folder group", ex);
            }
            finally
            {
                if (outlookFolder != null && Marshal.IsComObject(outlookFolder))
                {
                    Marshal.ReleaseComObject(outlookFolder);
                    outlookFolder = null;
                }
                if (explorer != null && Marshal.IsComObject(explorer))
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
            }
        }

        public void DeleteEmptyFolderGroups()
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action(() =>
                {
                    DeleteEmptyFolderGroups();
                }));
                return;
            }

            Outlook.Explorer explorer = null;
            try
            {
                explorer = Application.ActiveExplorer();
                if (explorer == null)
                {
                    return;
                }
                var itemTypes = new[] { Outlook.OlItemType.olAppointmentItem, Outlook.OlItemType.olContactItem, Outlook.OlItemType.olTaskItem, Outlook.OlItemType.olNoteItem, Outlook.OlItemType.olJournalItem };
                foreach (var itemType in itemTypes)
                {
                    var groups = GetNavigationGroups(explorer, itemType);
                    if (groups != null)
                    {
                        var emptyGroups = new List<Outlook.NavigationGroup>();
                        foreach (Outlook.NavigationGroup navigationGroup in groups)
                        {
                            if ((navigationGroup.GroupType == Outlook.OlGroupType.olCustomFoldersGroup) && (navigationGroup.NavigationFolders.Count == 0))
                            {
                                emptyGroups.Add(navigationGroup);
                            }
                        }
                        foreach (var emptyGroup in emptyGroups)
                        {
                            DoLog(LogLevel.InfoLevel, string.Format("Deleting empty folder group {0}", emptyGroup.Name));
                            groups.Delete(emptyGroup);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Unable to delete empty folder groups", ex);
            }
            finally
            {
                if (explorer != null && Marshal.IsComObject(explorer))
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
            }
        }

        private static Outlook.NavigationGroups GetNavigationGroups(Outlook.Explorer explorer, Outlook.OlItemType itemType)
        {
            var modules = explorer.NavigationPane.Modules;
            switch (itemType)
            {
                case Outlook.OlItemType.olAppointmentItem:
                    return ((Outlook.CalendarModule)modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleCalendar)).NavigationGroups;
                case Outlook.OlItemType.olContactItem:
                    return ((Outlook.ContactsModule)modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleContacts)).NavigationGroups;
                case Outlook.OlItemType.olTaskItem:
                    return ((Outlook.TasksModule)modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleTasks)).NavigationGroups;
                case Outlook.OlItemType.olNoteItem:
                    return ((Outlook.NotesModule)modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleNotes)).NavigationGroups;
                case Outlook.OlItemType.olJournalItem:
                    return ((Outlook.JournalModule)modules.GetNavigationModule(Outlook.OlNavigationModuleType.olModuleJournal)).NavigationGroups;
                default:
                    return null;
            }
        }


        #endregion
        #region ILoader methods
        public string GetOutlookVersion()
        {
            return Globals.ThisAddIn.Application.Version;
        }

        public RDOPOP3Account GetDefaultPOPAccount()
        {
            RDOPOP3Account result = null;

            try
            {
                RDOAccount raccount = null;
                var session = RdoSessionManager.Instance.GetSession();
                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("[POP3] Accounts found: {0}", session.Accounts.Count));
                for (var i = 1; i <= session.Accounts.Count; i++)
                {
                    raccount = session.Accounts.get__Item(i);
                    string test = raccount.Name;
                    if (raccount.AccountType == rdoAccountType.olPop3)
                    {
                        var account = raccount as RDOPOP3Account;
                        if (account != null)
                        {
                            try
                            {
                                if (session.CompareEntryIDs(account.DeliverToStore.EntryID, session.Stores.DefaultStore.EntryID))
                                {
                                    Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("[POP3] Account found"));
                                    account.POP3_RememberPassword = true;
                                    account.Save();
                                    account.POP3_Password = "AnyPassword";
                                    result = account;
                                    break;
                                }
                            }
                            catch
                            {
                                Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("[POP3] Account found"));
                                account.DeliverToStore = session.Stores.DefaultStore;
                                account.POP3_RememberPassword = true;
                                account.Save();
                                account.POP3_Password = "AnyPassword";
                                result = account;
                                break;

                            }

                        }

                    }
                    else
                    {
                        Logger.Instance.WriteLog(LogLevel.DebugLevel, string.Format("[POP3] Account is not pop3"));
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.FatalLevel, string.Format("Default pop: {0}", ex.Message));
                result = null;
            }
            return result;
        }

        private void DetermineOutlookVersion()
        {
            try
            {
                FieldInfo officeField = null;
                try
                {
                    if (ItemProvider != null)
                    {
                        officeField = ItemProvider.GetType().GetField("_officeVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        ConnectorSettings.Instance.SetRuntimeOutlookVersion((uint) officeField.GetValue(ItemProvider));
                    }
                }
                catch (Exception)
                {
                    officeField = null;
                }
                if (officeField == null)
                {
                    ConnectorSettings.Instance.SetRuntimeOutlookVersion((uint) FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).ProductMajorPart);
                }
            }
            catch (Exception)
            {
                ConnectorSettings.Instance.SetRuntimeOutlookVersion(12u);
            }
        }
        private bool IsSupportedAccountType()
        {
            RDOPOP3Account account = null;
            try
            {
                account = GetDefaultPOPAccount();
                if (account != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.FatalLevel, string.Format("Account is not supported for bind: {0}", ex.Message));
                DisplayError(Localizer.Instance.GetText("ERR_BIND_NOTPOSSIBLE"));
            }
            finally
            {
                if (account != null && Marshal.IsComObject(account))
                {
                    Marshal.ReleaseComObject(account);
                    account = null;
                }
            }
            return false;
        }
        private void GetDefaultFolders()
        {
            var defaultFolders = Enum.GetValues(typeof(ServerDefaultFolders));
            foreach (ServerDefaultFolders current in defaultFolders)
            {
                try
                {
                    var outlookDefaultFolder = Application.Session.GetDefaultFolder((Outlook.OlDefaultFolders)current);
                    try
                    {
                        m_defaultFolders.Add(outlookDefaultFolder.EntryID, true);
                    }
                    catch (Exception ex)
                    {
                        DoLog(LogLevel.FatalLevel, string.Format("Unable to add default folders {0}", ex.Message));
                    }
                    if (outlookDefaultFolder != null && Marshal.IsComObject(outlookDefaultFolder))
                    {
                        Marshal.ReleaseComObject(outlookDefaultFolder);
                        outlookDefaultFolder = null;
                    }
                }
                catch (COMException ex)
                {
                    DoLog(LogLevel.FatalLevel, string.Format("GetOOMDefaultFolder failed: {0}; {1}; {2}", current.ToString(), ex.Message, ex.StackTrace));
                }
            }
        }
        private void GetTemporaryFolder()
        {
            TempFolderManager.Initialize(Application, m_syncerCore.GetDatabase());
            ConnectorSettings.Instance.TempFolderCreated = true;
            ConnectorSettings.Instance.Save();
        }
        private void GetOutlookColors()
        {
             OutlookColors.Initialize(Application);
        }
        private void GetDBCategories()
        {
             CategoryManager.Initialize(m_syncerCore.GetDatabase());
        }

        private void OnApplicationQuit()
        {
            LoaderShutdown(this, new EventArgs());
        }
        #endregion
        #region Initialize gui
        private void DestroyProgress()
        {
            m_formSynchronizationProgress.Hide();
            m_formSynchronizationProgress.Dispose();
            m_formSynchronizationProgress = null;
        }

        private void InitializeLocalizer(string lang)
        {
            try
            {
                Localizer.Instance.InitialiseLangList("DeployOutlookAddIn.Lang", System.Reflection.Assembly.GetExecutingAssembly());
                Localizer.Instance.SetLanguage(lang);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.FatalLevel, string.Format("Unable to initialize localizer: {0}", ex.Message));
            }
        }
        private bool InitializeSyncerCore(out InitializationError error, out string databasePath)
        {
            error = InitializationError.NoError;
            m_syncerCore = new SyncerCore();
            var result = m_syncerCore.InitializeDatabaseAndSettings(GetDefaultPOPAccount(), out databasePath);
            if (!result)
            {
                error = InitializationError.DatabaseInitError;
            }
            else
            {
                try
                {
                    var adodbTest = new ADODB.RecordsetClass();
                    if (adodbTest != null && Marshal.IsComObject(adodbTest))
                    {
                        Marshal.FinalReleaseComObject(adodbTest);
                    }
                    adodbTest = null;
                }
                catch(Exception ex)
                {
                    LogError("Unable to initialize syncer core", ex);
                    error = InitializationError.AdodbError;
                    result = false;
                }
            }
            
            if (!Localizer.Instance.SetLanguage(ConnectorSettings.Instance.Language))
            {
                error = InitializationError.GeneralError;
            }
            Logger.Instance.SetLogLevel(ConnectorSettings.Instance.LogLevel);
            return result;
        }
        private void InitializeServiceProviders()
        {
            m_dummyControl = new Control();
            m_dummyHandle = m_dummyControl.Handle;
            ServiceProvider.Instance.Initialize(this);
            System.Windows.Forms.Application.EnableVisualStyles();
        }
        private void InitializeNotificationCenter()
        {
            LocalizeNotificationCenter();
            NotificationCenter.Instance.Initialize(m_formSynchronizationProgress, this);
        }
        private void LocalizeNotificationCenter()
        {
            m_formSynchronizationProgress.Localize();
        }
        #endregion
        #region Gui
        public void ChangeItemSyncIcon(bool active)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<bool>((s) =>
                {
                    ChangeItemSyncIcon(s);
                }), new object[]{active});
            }
            else
            {
                if (ConnectorSettings.Instance.IsRibbonGui)
                {
                    foreach (var ribbon in m_activeRibbons)
                    {
                        var contextRibbon = ribbon as RibbonGuiHandler;
                        if(contextRibbon != null)
                        {
                            contextRibbon.ChangeSyncIcon(active ? RibbonGuiHandler.IconStatus.Active : RibbonGuiHandler.IconStatus.Inactive);
                        }
                    }
                }
                else
                {
                    foreach (var explorerHandler in m_explorerHandlers)
                    {
                        explorerHandler.ChangeItemSyncIcon(active);
                    }
                }
            } 
        }
        public void ChangeFolderSyncIcon(bool active)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<bool>((s) =>
                {
                    ChangeFolderSyncIcon(s);
                }), new object[] { active });
            }
            else
            {
                if (ConnectorSettings.Instance.IsRibbonGui)
                {
                    foreach (var ribbon in m_activeRibbons)
                    {
                        var contextRibbon = ribbon as RibbonGuiHandler;
                        if (contextRibbon != null)
                        {
                            contextRibbon.ChangeFolderSyncIcon(active ? RibbonGuiHandler.IconStatus.Active : RibbonGuiHandler.IconStatus.Inactive);
                        }
                    }
                }
                else
                {
                    foreach (var explorerHandler in m_explorerHandlers)
                    {
                        explorerHandler.ChangeFolderSyncIcon(active);
                    }
                }
            } 
        }
        public void AddNotificationLog(NotificationLog notificationLog)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<NotificationLog>((s) =>
                {
                    AddNotificationLog(s);
                }), new object[] { notificationLog });
                return;
            }
            if (m_formSynchronizationProgress != null)
            {
                m_formSynchronizationProgress.AddNotificationLog(notificationLog);
            }
        }
        public bool DisplayItemAttendeesInOutlook(Item item)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return false;
                    }
                    return (bool) m_dummyControl.Invoke(new Func<Item, bool>((s) =>
                    {
                        return DisplayItemAttendeesInOutlook(s);
                    }), new object[] { item });
                }

                try
                {
                    return m_itemManager.DisplayItemAttendees(item);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(string.Format("Unable to display attendees item: {0}", ex.Message + ex.StackTrace));
                    return false;
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("DisplayItemAttendeesInOutlook", ex);
                return false;
            }
        }
        public void DisplayCustomPropertiesInOutlook(string entryId, Item item)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string, Item>((s, t) =>
                    {
                        DisplayCustomPropertiesInOutlook(s, t);
                    }), new object[] { entryId, item });
                    return;
                }

                try
                {
                    m_itemManager.DisplayCustomPropertiesInOutlook(entryId, item);
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.FatalLevel, string.Format("Unable to display item: {0}", ex.Message + ex.StackTrace));
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("DisplayCustomPropertiesInOutlook", ex);
            }
        }
        public bool DisplayItemFlagsInOutlook(Item item)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return false;
                    }
                    return (bool)m_dummyControl.Invoke(new Func<Item, bool>((s) =>
                    {
                        return DisplayItemFlagsInOutlook(s);
                    }), new object[] { item });
                }

                try
                {
                     var it = Application.Session.GetItemFromID(item.EntryID);
                     if (it != null)
                     {
                         return m_itemManager.DisplayItemFlags(item, it);
                     }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(string.Format("Unable to display item: {0}", ex.Message + ex.StackTrace));
                    return false;
                }

                return false;
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("DisplayItemFlagsInOutlook", ex);
                return false;
            }
        }
        public bool DisplayItemInOutlook(Item item)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return false;
                    }
                    return (bool)m_dummyControl.Invoke(new Func<Item, bool>((s) =>
                                                                            {
                                                                                return DisplayItemInOutlook(s);
                                                                            }), new object[] {item});
                }

                var result = false;

                try
                {
                    var it = Application.Session.GetItemFromID(item.EntryID);
                    if (it != null)
                    {
                        result = m_itemManager.DisplayItem(item, it);
                        if (it != null && Marshal.IsComObject(it))
                        {
                            Marshal.ReleaseComObject(it);
                            it = null;
                        }
                    }
                }
                catch(Exception ex)
                {
                    DoLog(LogLevel.FatalLevel, string.Format("Unable to display item: {0}", ex.Message + ex.StackTrace));
                    result = false;
                }

                return result;
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("DisplayItemInOutlook", ex);
                return false;
            }
        }

        public void DisplayError(string message, string stackTrace)
        {
            DisplayError(string.Format("{0}{1}{2}", message, Environment.NewLine, stackTrace));
        }
        public void DisplayError(string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string>((s) =>
                    {
                        DisplayError(s);
                    }), new object[] { message });
                }
                else
                {
                    using (var form = new Zaltavex.OutlookConnector.Forms.FormException(message))
                    {
                        form.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Unable to display error", ex);
            }
        }
        public void UnableToRetrieveLicense(string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string>((s) =>
                    {
                        UnableToRetrieveLicense(s);
                    }), new object[] { message });
                }
                else
                {
                    using (var form = new FormUnableToRetrieve(message))
                    {
                        form.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("UnableToRetrieveLicense", ex);
            }
        }
        public DialogResult AskQuestion(string caption, string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return DialogResult.Abort;
                    }
                    return (DialogResult) m_dummyControl.Invoke(new Func<string, string, DialogResult>((s, r) =>
                    {
                        return AskQuestion(s, r);
                    }), new object[] { caption, message });
                }
                try
                {
                    using (var form = new OutlookConnector.Forms.FormAskQuestion(caption, message))
                    {
                        return form.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    TreatAndDisplayError("AskQuestion", ex);
                    return DialogResult.Abort;
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("AskQuestion", ex);
                return DialogResult.Abort;
            }
        }

        public DialogResult AskReadReceipts(string from, string subject)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return DialogResult.Abort;
                    }
                    return (DialogResult)m_dummyControl.Invoke(new Func<string, string, DialogResult>((s, r) =>
                                                                                                      {
                                                                                                          return AskReadReceipts(s, r);
                                                                                                      }),new object[] { from,subject });
                }
                try
                {
                    using (var form = new FormSendReadReceipt(from, subject))
                    {
                        return form.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    TreatAndDisplayError("AskReadReceipts", ex);
                    return DialogResult.Abort;
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("AskReadReceipts", ex);
                return DialogResult.Abort;
            }
        }

        public void ShowMessageBox(string caption, string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string, string>((s, r) =>
                    {
                        ShowMessageBox(s, r);
                    }), new object[] { caption, message });
                }
                else
                {
                    using (var form = new FormCustomMessageBox(caption, message))
                    {
                        form.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ShowMessageBox", ex);
            }
        }
        public void WrongServerVersion(string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string>((s) =>
                    {
                        WrongServerVersion(s);
                    }), new object[] { message });
                }
                else
                {
                    ChangeStatus(SyncState.NoConnection);
                    if (!m_wrongServerAccepted)
                    {
                        using (var form = new FormWrongServer(Localizer.Instance.GetText("WS_CAPTION"), Localizer.Instance.GetText("WS_HEADER"), message))
                        {
                            form.ShowDialog();
                            m_wrongServerAccepted = true;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("WrongServerVersion", ex);
            }
        }
        public void UnableToReachGroupwareService(string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string>((s) =>
                    {
                        UnableToReachGroupwareService(s);
                    }), new object[] {message});
                }
                else
                {
                    ChangeStatus(SyncState.NoConnection);
                    if (!m_wrongServerAccepted)
                    {
                        using (
                            var form = new FormWrongServer(Localizer.Instance.GetText("URG_CAPTION"),
                                                           Localizer.Instance.GetText("URG_HEADER"), message)
                            )
                        {
                            form.ShowDialog();
                            m_wrongServerAccepted = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("UnableToReachGroupwareService", ex);
            }
        }
        public IAsyncResult AskQuestionAsync(string caption, string message)
        {
            try
            {
                return m_dummyControl.BeginInvoke(new Action<string, string>((s, r) =>
                {
                    AskQuestionInGui(s, r);
                }), new object[] { caption, message });

            }
            catch (Exception ex)
            {
                TreatAndDisplayError("AskQuestionAsync", ex);
                return null;
            }
        }
        public void AskQuestionAsync(IAsyncResult async)
        {
            try
            {
                m_dummyControl.EndInvoke(async);
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("AskQuestionAsync", ex);
            }
        }
        public void AskQuestionInGui(string caption, string message)
        {
            try
            {
                using (var form = new OutlookConnector.Forms.FormAskQuestion(caption, message))
                {
                    AskQuestionResult = form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("AskQuestionInGui", ex);
            }
        }
        public DialogResult RespondToError(string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return DialogResult.Abort;
                    }
                    return (DialogResult) m_dummyControl.Invoke(new Func<string, DialogResult>((s) =>
                                                                                   {
                                                                                       return RespondToError(s);
                                                                                   }), new object[] {message});
                }
                using (var form = new OutlookConnector.Forms.FormAskQuestion(Localizer.Instance.GetText("ERROR_OCCURED"), message))
                {
                    return form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("RespondToError", ex);
                return DialogResult.Abort;
            }
        }
        public void CannotConnect()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action(()=>
                    {
                        CannotConnect();
                    }));
                }
                else
                {
                    ChangeStatus(SyncState.NoConnection);
                    if (!ConnectorSettings.Instance.IgnoreConnectionIssues)
                    {
                        m_cannotConnect.Initialize();
                        m_cannotConnect.Localize();
                        m_cannotConnect.ShowDialog();
                        if (m_cannotConnect.WorkOffline)
                        {
                            RdoSessionManager.Instance.GetSession().Offline = true;
                            ChangeStatus(SyncState.Offline);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogError("Unable to display cannot connect window", ex);
            }
        }
        public void ShowNotificationCenter()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        ShowNotificationCenter();
                    }));
                }
                else
                {
                    m_formSynchronizationProgress.Show();
                    m_formSynchronizationProgress.Focus();
                }
            }
            catch (Exception ex)
            {
                LogError("Unable to display notification center", ex);
            }
        }
        public void ChangePassword()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        ChangePassword();
                    }));
                }
                else
                {
                    m_incorrectPassword.Localize();
                    m_incorrectPassword.Initialize();
                    m_incorrectPassword.ShowDialog();
                    if (m_incorrectPassword.WorkOffline)
                    {
                        RdoSessionManager.Instance.GetSession().Offline = true;
                        ChangeStatus(SyncState.Offline);
                    }
                }

            }
            catch (Exception ex)
            {
                LogError("Unable to display change password dialog", ex);
            }
        }
        public void ChangePasswordExpired()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        ChangePasswordExpired();
                    }));
                }
                else
                {
                    var form = new FormChangePassword(ChangePasswordFormType.ServerRequire);
                    form.ShowDialog();
                    if (form.PasswordChanged)
                    {
                        ConnectorSettings.Instance.Password = form.NewPassword;
                        ConnectorSettings.Instance.Save();
                        if (form.ChangeSmtp)
                        {
                            m_syncerCore.ChangeSmtpPassword(form.NewPassword);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogError("Unable to display change password dialog", ex);
            }
        }
        public void PortOccupied()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        PortOccupied();
                    }));
                }
                else
                {
                    m_portOccupied.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("PortOccupied", ex);
            }
        }
        public IProgress AddProgress()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return new SynchronizationEvent();
                    }
                    var async = m_dummyControl.BeginInvoke(new Func<IProgress>(() =>
                    {
                        return AddProgress();
                    }));
                    while (!async.IsCompleted)
                    {
                        async.AsyncWaitHandle.WaitOne(c_waitHandleDelay);
                    }
                    return m_dummyControl.EndInvoke(async) as IProgress;
                }

                if (ConnectorSettings.Instance.IsAborting)
                {
                    return null;
                }
                ChangeStatus(SyncState.SyncInProgress);
                var progress = new SynchronizationEvent();
                m_formSynchronizationProgress.AddProgress(progress);
                return progress;
            }
            catch (Exception ex)
            {
                LogError("Unable to add progress", ex);
                return new SynchronizationEvent();
            }
        }
        public IProgress AddProgress(int maxProgressValue)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return new SynchronizationEvent();
                    }
                    var async = m_dummyControl.BeginInvoke(new Func<int, IProgress>((s) =>
                    {
                        return AddProgress(s);
                    }), new object[] { maxProgressValue });
                    while (!async.IsCompleted)
                    {
                        async.AsyncWaitHandle.WaitOne(c_waitHandleDelay);
                    }
                    return m_dummyControl.EndInvoke(async) as IProgress;
                }

                ChangeStatus(SyncState.SyncInProgress);
                var progress = new SynchronizationEvent(maxProgressValue);
                m_formSynchronizationProgress.AddProgress(progress);
                return progress;
            }
            catch (Exception ex)
            {
                LogError("Unable to add progress", ex);
                return new SynchronizationEvent();
            }
        }
        public void RemoveProgress(IProgress progress)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    var async = m_dummyControl.BeginInvoke(new Action<IProgress>((s) =>
                    {
                        RemoveProgress(s);
                    }), new object[] { progress });
                    while (!async.IsCompleted)
                    {
                        async.AsyncWaitHandle.WaitOne(c_waitHandleDelay);
                    }
                    m_dummyControl.EndInvoke(async);
                }
                else
                {
                    m_formSynchronizationProgress.RemoveProgress(progress);
                    if ((m_formSynchronizationProgress.ProgressCount == 0) && (m_syncState != SyncState.NoConnection) && (m_syncState != SyncState.Offline))
                    {
                        ChangeStatus(SyncState.Idle);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Remove progress", ex);
            }
        }
        public void ShowGoingOffline()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        ShowGoingOffline();
                    }));
                }
                else
                {
                    m_formGoingOffline = new FormGoingOffline();
                    m_formGoingOffline.Show();
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("ShowGoingOffline", ex);
            }
        }
        public void HideGoingOffline()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        HideGoingOffline();
                    }));
                }
                else
                {
                    try
                    {
                        if (m_formGoingOffline != null)
                        {
                            m_formGoingOffline.Hide();
                            m_formGoingOffline.Dispose();
                            m_formGoingOffline = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("HideGoingOffline", ex);
            }
        }
        public void GoToOffline()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        GoToOffline();
                    }));
                }
                else
                {
                    try
                    {
                        ChangeStatus(SyncState.Offline);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("GoToOffline", ex);
            }
        }
        public void GoFromOffline()
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    m_dummyControl.Invoke(new Action(() =>
                    {
                        GoFromOffline();
                    }));
                }
                else
                {
                    try
                    {
                        ChangeStatus(SyncState.Idle);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("GoFromOffline", ex);
            }
        }
        public void HideProgress(IProgress progress)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    var async = m_dummyControl.BeginInvoke(new Action<IProgress>((s) =>
                    {
                        HideProgress(s);
                    }), new object[] { progress });
                    while (!async.IsCompleted)
                    {
                        async.AsyncWaitHandle.WaitOne(c_waitHandleDelay);
                    }
                    m_dummyControl.EndInvoke(async);
                }
                else
                {
                    m_formSynchronizationProgress.HideProgress(progress);
                    if ((m_formSynchronizationProgress.ProgressCount == 0) && (m_syncState != SyncState.NoConnection) && (m_syncState != SyncState.Offline))
                    {
                        ChangeStatus(SyncState.Idle);
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("HideProgress", ex);
            }
        }
        #endregion

        #region Logging
        private void DoLog(LogLevel level, string message)
        {
            if (m_log != null)
            {
                m_log.WriteLog(level, message);
            }
        }
        private void LogError(Exception ex)
        {
            LogError(string.Empty, ex);
        }
        private void LogError(string message, Exception ex)
        {
            if (ex.InnerException != null)
            {
                DoLog(LogLevel.FatalLevel, string.Format("Exception in Main Thread {0} {1}", ex.InnerException.Message, ex.InnerException.StackTrace));
            }
            DoLog(LogLevel.FatalLevel, string.Format("Exception in Main Thread [{2}] {0} {1}", ex.Message, ex.StackTrace, message));
        }
        private bool InitializeLog(out string errorMessage)
        {
            try
            {
                var logsDirectory = LogsPaths.GetNewLogsDirectory();
                if (!string.IsNullOrEmpty(logsDirectory))
                {
                    ConnectorSettings.Instance.ApplicationDataPath = logsDirectory;
                    var path = ConnectorSettings.Instance.ApplicationDataPath;
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    Logger.Instance.CreateLog(path);
                    Logger.Instance.SetLogLevel(LogLevel.DebugLevel);
                    Logger.Instance.Enabled = true;
                    errorMessage = string.Empty;
                    return true;
                }
                else
                {
                    errorMessage = "Cannot get LocalApplicationData Path";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message + ex.StackTrace;
                return false;
            }
        }
        #endregion

        #region Initialize core interface
        private void CreateNotifyIcon()
        {
            m_icon = new NotifyIcon();
            m_icon.Icon = ImageProvider.GetSyncIcon(ImageProvider.SyncIcon.Form);
            m_icon.Visible = true;
            m_icon.ContextMenu = new ContextMenu(new[] { new MenuItem(Localizer.Instance.GetText("CONTEXT_SHOWPROGRES"), OnShowProgressIconClick) });
            m_icon.Text = Localizer.Instance.GetText("ICON_TEXT_INIT");
            m_icon.DoubleClick += OnShowProgressIconClick;
            m_icon.Click += OnHideProgressIconClick;
        }
        private void DestroyIcon()
        {
            if (m_icon != null)
            {
                DoLog(LogLevel.DebugLevel, "Disposing icon");
                m_icon.DoubleClick -= OnShowProgressIconClick;
                m_icon.Click -= OnHideProgressIconClick;
                m_icon.ContextMenu.Dispose();
                m_icon.ContextMenu = null;
                m_icon.Visible = false;
                m_icon.Dispose();
                m_icon = null;
            }
        }
        private void CheckNewMailsIcon()
        {
            ChangeStatus(m_syncState);
        }
        private void ChangeStatus(SyncState newState)
        {
            try
            {
                m_syncState = newState;
                var hasNew = FolderManager.InboxHasNewMails();

                ImageProvider.SyncIcon type = ImageProvider.SyncIcon.Idle;
                if (hasNew)
                {
                    type = ImageProvider.SyncIcon.New_message;
                }
                else
                {
                    switch (newState)
                    {
                        case SyncState.NoConnection:
                            type = ImageProvider.SyncIcon.No_connection;
                            break;
                        case SyncState.SyncInProgress:
                            type = ImageProvider.SyncIcon.Synchronizing;
                            break;
                        case SyncState.Offline:
                            type = ImageProvider.SyncIcon.Offline;
                            break;
                        case SyncState.Idle:
                            type = ImageProvider.SyncIcon.Idle;
                            break;
                    }
                }
                m_icon.Icon = ImageProvider.GetSyncIcon(type);
            }
            catch (Exception ex)
            {
                DoLog(LogLevel.FatalLevel, ex.Message);
            }
        }
        private void PlaySound()
        {
            m_mediaControl.Play(ConnectorSettings.Instance.NewMailPlaySoundLocation);
        }
        public void NewMessage(string folderName, int count)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string, int>((s, t) =>
                    {
                        NewMessage(s, t);
                    }), new object[] { folderName, count });
                }
                else
                {
                    if (ConnectorSettings.Instance.NewMailPlaySound)
                    {
                        PlaySound();
                    }
                    if (ConnectorSettings.Instance.NewMailShowNotification)
                    {
                        DisplayIconMessage(ToolTipIcon.Info, count == 1 ? Tools.SafeStringFormat(Localizer.Instance.GetText("NEW_MESSAGE_INFO"), folderName) : Tools.SafeStringFormat(Localizer.Instance.GetText("NEW_MESSAGES_INFO"), count, folderName));
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("NewMessage", ex);
            }
        }
        public void NotificationError(string text)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<string>((s) =>
                    {
                        NotificationError(s);
                    }), new object[] { text });
                }
                else
                {
                    DisplayIconMessage(ToolTipIcon.Error, text);
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("NotificationError", ex);
            }
        }
        private void DisplayIconMessage(ToolTipIcon icon, string message)
        {
            try
            {
                if (m_dummyControl.InvokeRequired)
                {
                    if (ConnectorSettings.Instance.IsAborting)
                    {
                        return;
                    }
                    m_dummyControl.Invoke(new Action<ToolTipIcon, string>((s, t) =>
                    {
                        DisplayIconMessage(s, t);
                    }), new object[] { icon, message });
                }
                else
                {
                    if (m_icon != null)
                    {
                        m_icon.ShowBalloonTip(ConnectorSettings.Instance.NewMailNotificationDelay * 1000, "ZaltaVex Outlook Sync", message, icon);
                    }
                }
            }
            catch (Exception ex)
            {
                TreatAndDisplayError("DisplayIconMessage", ex);
            }
        }
        #endregion

        #region Outlook
        public static bool CurrentFolderIsMailFolder(Outlook.Explorer explorer)
        {
            try
            {
                if (explorer.CurrentFolder != null)
                {
                    return explorer.CurrentFolder.DefaultItemType == Outlook.OlItemType.olMailItem;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool CurrentFolderIsContactsFolder(Outlook.Explorer explorer)
        {
            try
            {
                if ((explorer != null) && (explorer.CurrentFolder != null))
                {
                    return explorer.CurrentFolder.DefaultItemType == Outlook.OlItemType.olContactItem;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool CurrentFolderIsOutbox(string entryId)
        {
            try
            {
                return FolderManager.GetOutboxEntryId() == entryId;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool CurrentFolderIsOutbox()
        {
            return CurrentFolderIsOutbox(Application.ActiveExplorer());
        }
        public bool CurrentFolderIsOutbox(Outlook.Explorer explorer)
        {
            try
            {
                return CurrentFolderIsOutbox(explorer.CurrentFolder.EntryID);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool CurrentFolderIsOurs(Outlook.Explorer explorer)
        {
            try
            {
                if (explorer.CurrentFolder != null && explorer.CurrentFolder.StoreID != DefaultStoreId)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }
        public bool StoreIsOurs(Outlook.Store store)
        {
            var result = false;

            try
            {
                if (store == null)
                {
                    result = true;
                }
                else
                {
                    result = store.StoreID == DefaultStoreId;
                }
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }
        public bool FolderIsOurs(Outlook.MAPIFolder currentFolder)
        {
            var result = false;
            try
            {
                if (currentFolder == null)
                {
                    result = true;
                }
                else
                {
                    result = currentFolder.StoreID == DefaultStoreId;
                }
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }
        public bool CurrentFolderIsOurs()
        {
            var result = false;

            try
            {
                var explorer = Application.ActiveExplorer();
                if (explorer == null)
                {
                    result = true;
                }
                else
                {
                    result = FolderIsOurs(explorer.CurrentFolder);
                }

                if (explorer != null && Marshal.IsComObject(explorer))
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }
        public void SetLastPopupFolder()
        {
            SetLastPopupFolder(Application.ActiveExplorer());
        }
        public void SetLastPopupFolder(Outlook.Explorer explorer)
        {
            SetLastPopupFolder(explorer.CurrentFolder.EntryID);
        }
        public void SetLastPopupFolder(string entryId)
        {
            m_lastPopupFolder = entryId;
        }
        public bool FolderCanAddFile()
        {
            return FolderCanAddFile(m_lastPopupFolder);
        }
        public bool FolderCanAddFile(string entryId)
        {
            return m_syncerCore.CanAddFile(entryId);
        }
        public Folder GetLastPopupFolder()
        {
            return m_syncerCore.GetFolderFromEntryId(Application.ActiveExplorer().CurrentFolder.EntryID);
        }
        public bool ExplorerIsValid(Outlook.Explorer explorer)
        {
            var result = true;
            if ((explorer == null) || (explorer.CurrentFolder == null) || (string.IsNullOrEmpty(explorer.CurrentFolder.EntryID)))
            {
                result = false;
            }
            return result;
        }
        public Folder GetFolderFromEntryId(string entryId)
        {
            return m_syncerCore.GetFolderFromEntryId(m_lastPopupFolder);
        }
        public void SetLastSelection(Outlook.Selection selection)
        {
            m_lastSelection = selection;
        }
        public bool EverythingFullyDownloaded()
        {
            return ExplorerHandler.EverythingFullyDownloaded(m_lastSelection, m_syncerCore);
        }

        #endregion
        #region IUpdateController
        public void ShowUpdateIsAvailable(UpdatePackage updatePackage, string currentVersion)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<UpdatePackage, string>((s, t) =>
                {
                    ShowUpdateIsAvailable(s, t);
                }), new object[] { updatePackage, currentVersion });
            }
            else
            {
                m_formUpdateAvailable.Initialize(currentVersion, updatePackage.Version);
                m_formUpdateAvailable.ShowDialog();
                switch (m_formUpdateAvailable.Result)
                {
                    case FormUpdateAvailable.UpdateResult.Dismiss:
                        UpdateManager.Instance.DismissCurrentUpdate();
                        DestroyUpdateIcon();
                        break;
                    case FormUpdateAvailable.UpdateResult.Download:
                        UpdateManager.Instance.DownloadUpdate();
                        ShowUpdateIcon(true);
                        break;
                    case FormUpdateAvailable.UpdateResult.RemindLater:
                        UpdateManager.Instance.RemindMeLater();
                        ShowUpdateIcon(true);
                        break;
                    default:
                        ShowUpdateIcon(true);
                        break;
                }
            }
        }
        public void QuitOutlook()
        {
            Application.Quit();
        }
        public void ShowUpdateIsCurrent()
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action(() =>
                {
                    ShowUpdateIsCurrent();
                }));
            }
            else
            {
                using (var form = new FormInfoBox(Localizer.Instance.GetText("UPDATE_CURRENT_CAPTION"), Localizer.Instance.GetText("UPDATE_CURRENT")))
                {
                    form.ShowDialog();
                }
            }
        }
        public void ShowUpdateReadyDialog(UpdatePackage updatePackage)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<UpdatePackage>((s) =>
                {
                    ShowUpdateReadyDialog(s);
                }), new object[] { updatePackage });
            }
            else
            {
                m_formUpdateReady.Initialize(updatePackage.Version);
                m_formUpdateReady.ShowDialog();

                switch (m_formUpdateReady.Result)
                {
                    case FormUpdateReady.UpdateResult.Cancel:
                        ShowUpdateIcon(true);
                        break;
                    case FormUpdateReady.UpdateResult.Install:
                        UpdateManager.Instance.InstallUpdate();
                        DestroyUpdateIcon();
                        break;
                    case FormUpdateReady.UpdateResult.Dismiss:
                        UpdateManager.Instance.DismissCurrentUpdate();
                        DestroyUpdateIcon();
                        break;
                }
            }
        }
        public void CreateUpdateIcon()
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action(() =>
                {
                    CreateUpdateIcon();
                }));
            }
            else
            {
                m_updateIcon = new NotifyIcon();
                m_updateIcon.Icon = ImageProvider.GetSyncIcon(ImageProvider.SyncIcon.Update_available);
                m_updateIcon.Visible = true;
                m_updateIcon.Click += OnUpdateIconClick;
                m_updateIcon.BalloonTipClicked += OnUpdateIconClick;
                m_updateIcon.BalloonTipIcon = ToolTipIcon.Info;
                m_updateIcon.BalloonTipText = Localizer.Instance.GetText("UPDATE_ICON_NEWAVAILABLE");
                m_updateIcon.BalloonTipTitle = Localizer.Instance.GetText("UPDATE_ICON_TITLE");
                m_updateIcon.ShowBalloonTip(20000);
            }
        }
        public void DisplayPercentage(int percentage)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<int>((s) =>
                {
                    DisplayPercentage(s);
                }), new object[] { percentage });
            }
            else
            {
                if (m_updateIcon != null)
                {
                    m_updateIcon.Text = string.Format("Download completed: {0}%", percentage);
                }
            }
        }
        public void ShowUpdateIcon(bool show)
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action<bool>((s) =>
                {
                    ShowUpdateIcon(s);
                }), new object[] { show });
            }
            else
            {
                if (m_updateIcon != null)
                {
                    m_updateIcon.Visible = show;
                }
            }
        }
        public void InvalidUpdate()
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action(() =>
                {
                    InvalidUpdate();
                }));
            }
            else
            {
                ShowMessageBox(Localizer.Instance.GetText("FRM_UPDATEFAILED_CAPTION"), Localizer.Instance.GetText("FRM_UPDATEFAILED_TEXT"));
            }
        }
        public void DestroyUpdateIcon()
        {
            if (m_dummyControl.InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_dummyControl.Invoke(new Action(() =>
                {
                    DestroyUpdateIcon();
                }));
            }
            else
            {
                if (m_updateIcon != null)
                {
                    m_updateIcon.Click -= OnUpdateIconClick;
                    m_updateIcon.BalloonTipClicked -= OnUpdateIconClick;
                    m_updateIcon.Dispose();
                    m_updateIcon = null;
                }
            }
        }
        private void OnUpdateIconClick(object sender, EventArgs e)
        {
            if (UpdateManager.Instance.IsCurrentPackageDownloaded)
            {
                ShowUpdateIcon(false);
                ShowUpdateReadyDialog(UpdateManager.Instance.CurrentPackage);
            }
            else
            {
                if (!UpdateManager.Instance.DownloadInProgress)
                {
                    ShowUpdateIcon(false);
                    ShowUpdateIsAvailable(UpdateManager.Instance.CurrentPackage, UpdateManager.Instance.CurrentVersion);
                }
            }
        }
        #endregion
        #region Certificates
        public CertificateValidationResult TrustCertificate(CertificateInfo certificateInfo)
        {
            if (m_dummyControl.InvokeRequired)
            {
                return (CertificateValidationResult)m_dummyControl.Invoke(new Func<CertificateInfo, CertificateValidationResult>((s) =>
                {
                    return TrustCertificate(s);
                }), new object[] { certificateInfo });
            }

            CertificateValidationResult result = null;
            using (var form = new FormInvalidCertificate(certificateInfo))
            {
                form.ShowDialog();
                result = form.Result;
            }
            return result;
        }
        #endregion
        #region Start-Shutdown
        private void LoaderStartup(object sender, EventArgs e)
        {
            string errorMessage;
            var result = InitializeLog(out errorMessage);
            try
            {
                InitializeServiceProviders();
                InitializeLocalizer("en");
                InitializeNotificationCenter();
                RegistryOperations.SetMaximumAttachmentSize();
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                if (!result)
                {
                    QuickFile.SaveStringToFile("connector log not initialised: " + errorMessage, Path.GetTempFileName());
                    DisplayError(Localizer.Instance.GetText("ERR_LOG_NOT_AVAILABLE") + errorMessage);
                }

                DetermineOutlookVersion();
                Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Current version is: {0}, {1}", ServerVersion.VersionStr, BuildDate.Date));
                


                m_canBindAccount = false;
                m_fullFunctional = true;
                ConnectorSettings.Instance.RegistryLocation = RegistryOperations.ReadRegistryLocation();
                Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Determined install location: {0}", ConnectorSettings.Instance.RegistryLocation.ToString()));
                ConnectorSettings.Instance.InstallLocation = RegistryOperations.ReadRegistryInstallLocation(ConnectorSettings.Instance.RegistryLocation);
                Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Install location: {0}",ConnectorSettings.Instance.InstallLocation));
                ConnectorSettings.Instance.HasAdministratorPrivilegesElevation = Permissions.CheckAdministratorRightsElevation();
                Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Has administrator privileges: {0}", ConnectorSettings.Instance.HasAdministratorPrivilegesElevation));
                ConnectorSettings.Instance.LoggedUserIsAdministrator = Permissions.LoggedUserIsAdministrator();
                Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Logged user is administrator: {0}", ConnectorSettings.Instance.LoggedUserIsAdministrator));

                var installLocation = ConnectorSettings.Instance.InstallLocationBackslash;
                RedemptionLoader.DllLocation32Bit = installLocation + "Redemption.dll";
                RedemptionLoader.DllLocation64Bit = installLocation + "Redemption64.dll";

                Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("DllLocation32Bit location: {0}", RedemptionLoader.DllLocation32Bit));
                Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("DllLocation64Bit location: {0}", RedemptionLoader.DllLocation64Bit));

                m_syncerCore = new SyncerCore();
                RootObjectsManagerOOM.Instance.Initialize(this, Application);

                if (string.IsNullOrEmpty(ConnectorSettings.Instance.InstallLocation))
                {
                    DisplayError("ConnectorSettings.Instance.InstallLocation is null or empty");
                }
                else if (!RdoSessionManager.Instance.Initialize(Application.Session.MAPIOBJECT))
                {
                    DisplayError("RdoSessionManager.Instance.Initialize failed");
                }
                else
                {
                    PrintRedemptionVersion();
                    InitializationError initializationResult;
                    string databasePath;
                    if (!InitializeSyncerCore(out initializationResult, out databasePath))
                    {
                        Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("MASTER ERROR: Unable to initialize syncer core."));
                        m_fullFunctional = false;
                        m_canBindAccount = false;
                        GuiChangeFunctionality(RibbonGuiHandler.Functionality.NotFunctional);

                        switch (initializationResult)
                        {
                            case InitializationError.AdodbError:
                                ShowMessageBox(Localizer.Instance.GetText("ERR_ERROR"), Localizer.Instance.GetText("ERR_INITIALIZATION_FAILED_ADODB"));
                                break;
                            case InitializationError.GeneralError:
                            case InitializationError.DatabaseInitError:
                            case InitializationError.DatabaseConvertError:
                                ShowMessageBox(Localizer.Instance.GetText("ERR_ERROR"), Localizer.Instance.GetText("ERR_INITIALIZATION_FAILED"));
                                break;
                        }
                    }
                    else
                    {
                        var msg = "";
                        ConnectorSettings.Instance.AntivirWarningText = "";

                        if (RegistryOperations.CheckAntivirusPlugin(ref msg))
                        {
                            if (ServerVersion.VersionStr != ConnectorSettings.Instance.AntivirWarning)
                            {
                                var form = new FormWrongServer("", string.Format(Localizer.Instance.GetText("ANTIVIRUS_DETECTED_CAPTION"), msg) + "!",
                                                               string.Format(Localizer.Instance.GetText("ANTIVIRUS_DETECTED_TEXT"), msg));
                                form.ShowDialog();
                            }
                            ConnectorSettings.Instance.AntivirWarning = ServerVersion.VersionStr;
                            ConnectorSettings.Instance.AntivirWarningText = string.Format(Localizer.Instance.GetText("ANTIVIRUS_DETECTED_CAPTION"), msg) + "!";
                            
                        }
                        Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Syncer core correctly initialized."));
                        ConnectorSettings.Instance.DatabasePath = databasePath;
                        if (m_syncerCore.SettingsIsEmpty())
                        {
                            Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("No connector profile."));
                            m_fullFunctional = false;
                            GuiChangeFunctionality(RibbonGuiHandler.Functionality.NotFunctional);
                            try
                            {
                                if (IsSupportedAccountType())
                                {
                                    Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Binding available."));
                                    m_canBindAccount = true;
                                    GuiChangeFunctionality(RibbonGuiHandler.Functionality.BindOnly);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.WriteLog(string.Format("Unable to verify if account is supported: {0}", ex.Message));
                            }
                        }
                    }
                    ConnectorSettings.Instance.InstallDate = InstallDateOperator.GetInstallDate(installLocation, ConnectorSettings.Instance.DatabasePath);
                    if (m_fullFunctional)
                    {
                        Logger.Instance.WriteLog(LogLevel.SystemLevel, string.Format("Sync is fully functional"));
                        LocalizeNotificationCenter();
                        TimezonesManager.Instance.Initialize(Application);
                        m_syncerCore.ResetPop3Port();
                        m_syncerCore.ResetSmtpPort();
                        GuiInitialize(m_syncerCore);
                        if (LicenseIsValid())
                        {
                            CertificateManager.Instance.Initialize(this);
                            ConnectorSettings.Instance.DisableTnef = RegistryOperations.TnefIsDisabled(RegistryOperations.GetOutlookVersionFromGlobals());
                            ConnectorSettings.Instance.Save();

                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Getting temporary folder"));
                            GetTemporaryFolder();
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Creating icon"));
                            CreateNotifyIcon();
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Getting default spam folder"));
                            GetDefaultFolders();
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Getting Outlook colors"));
                            GetOutlookColors();
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Gettings database categories"));
                            GetDBCategories();
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Running syncer core"));
                            RunSyncerCore();
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Installing handlers"));
                            InstallHandlers();
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Assigning notification center"));
                            NotificationCenter.Instance.InitializeDatabaseAccess(m_syncerCore, m_syncerCore.GetDatabase());
                            if (ConnectorSettings.Instance.UpdatesArePossible)
                            {
                                UpdateManager.Instance.Initialize(this, new UpdateStorage());
                            }

                            if (ConnectorSettings.Instance.DeleteLogs)
                            {
                                Logger.Instance.DeleteLogs(ConnectorSettings.Instance.DeleteAfterDays);
                            }
                            Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Running initial folder synchronization"));
                            m_syncerCore.EnqueueRequest(new FolderSynchronization());
                            if (ConnectorSettings.Instance.ApplyThresholdToAlreadyExistingMails)
                            {
                                m_syncerCore.EnqueueRequest(new ApplyThreshold());
                            }
                        }
                        else
                        {
                            GuiChangeFunctionality(RibbonGuiHandler.Functionality.NotFunctional);
                        }
                    }
                    else
                    {
                        Logger.Instance.WriteLog(LogLevel.WarningLevel, string.Format("Installing handlers, for bind"));
                        InstallHandlers();
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
                if (RegistryOperations.CheckMSOfficeDesktopApps())
                {
                    DisplayError(Localizer.Instance.GetText("DESKTOP_APPS_DETECTED") + "\r\n" + ex.Message);
                }
                else
                {
                    DisplayError(ex.Message);
                }
            }
        }
        private void LoaderShutdown(object sender, EventArgs e)
        {
            DoLog(LogLevel.SystemLevel, "Shutting down initiated");
            lock (m_locker)
            {
                if (!m_shutdownProceeded)
                {
                    UninstallHandlers();
                    m_mediaControl.Stop();
                    m_shutdownProceeded = true;
                    DoLog(LogLevel.SystemLevel, "Shutting down internal components");
                    ConnectorSettings.Instance.IsAborting = true;
                    System.Windows.Forms.Application.DoEvents();
                    CertificateManager.Instance.Uninitialize();
                    if (m_syncerCore != null)
                    {
                        DoLog(LogLevel.SystemLevel, "Syncer core termination initiated");
                        m_syncerCore.ShutDown();
                        m_syncerCore.Dispose();
                        m_syncerCore = null;
                    }
                    if (m_folderManager != null)
                    {
                        DoLog(LogLevel.SystemLevel, "Folder manager termination initiated");
                        m_folderManager.Dispose();
                        m_folderManager = null;
                    }
                    if (m_itemManager != null)
                    {
                        DoLog(LogLevel.SystemLevel, "Item manager termination initiated");
                        m_itemManager.Dispose();
                        m_itemManager = null;
                    }
                    DoLog(LogLevel.SystemLevel, "Destroying icon");
                    DestroyIcon();
                    DestroyUpdateIcon();
                    DoLog(LogLevel.SystemLevel, "Destroying progress");
                    DestroyProgress();
                    DoLog(LogLevel.SystemLevel, "Destroying RDO session");
                    RdoSessionManager.Instance.Destroy();

                    DoLog(LogLevel.SystemLevel, "Closing logs, no more entry possible");
                    DoLog(LogLevel.SystemLevel, "Outlook Sync reports that it successfuly terminated");
                    Logger.Instance.Close();
                }
            }
        }

        #region PrintVersion
        private void PrintRedemptionVersion()
        {
            try
            {
                Logger.Instance.WriteLog(string.Format("Redemption version: {0}", RdoSessionManager.Instance.GetSession().Version));
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(string.Format("Unable to print Redemption version: {0}", ex.Message));
            }
        }
        #endregion
        #endregion

        #region Debug Methods

        [Conditional("DEBUG")]
        private void DoDebugStartupPerformanceLog(string text)
        {
        }
        #endregion
        #region Application Globals
        private void OnFolderAdded(Zaltavex.OutlookConnectorObjects.Objects.Folder folder)
        {
            AddFolderGroup(folder);
        }
        private void OnFolderRemoved()
        {
            DeleteEmptyFolderGroups();
        }
        #endregion
        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(LoaderStartup);
            this.Shutdown += new System.EventHandler(LoaderShutdown);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        private object missing = System.Type.Missing;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, System.IServiceProvider serviceProvider) :
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize() {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
			Globals.ThisAddIn = this;
			System.Windows.Forms.Application.EnableVisualStyles();
            InitializeCachedData();
            InitializeControls();
            InitializeComponents();
            InitializeData();
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData() {
            if ((this.DataHost == null)) {
                return;
            }
            if (this.DataHost.IsCacheInitialized) {
                this.DataHost.FillCachedData(this);
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData() {
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName) {
            this.DataHost.StartCaching(this, MemberName);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName) {
            this.DataHost.StopCaching(this, MemberName);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName) {
            return this.DataHost.IsCached(this, MemberName);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization() {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization() {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls() {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents() {
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName) {
            return this.DataHost.NeedsFill(this, MemberName);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown() {
            ((System.IDisposable)(this.CustomTaskPanes)).Dispose();
            base.OnShutdown();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
        internal Microsoft.Office.Interop.Outlook.Application Application;
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
    #endregion
}
}
