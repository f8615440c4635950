/*
 * Reads the settings dialog's controls back into the shared ConnectorSettings singleton, fills
 * every caption and combo list from Localizer, and handles a few buttons. Localize builds each
 * combo box in a fixed item order, and OnBtnOkClick maps each SelectedIndex back to an enum by
 * that same order, so the two must change together. On OK the text fields go through TryParse, so
 * input that fails to parse keeps the old value. SetCheckBoxes copies the folder tree's check
 * states onto Folder objects, and the settings are saved before the dialog closes with OK. The
 * Logger and m_syncerCore are also touched when the log level or the apply-threshold option
 * changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorCore;
using Zaltavex.GarviTra.Log;
using Setup.Core;
using Zaltavex.OutlookConnectorDefs.Interfaces;

namespace OutlookConnector.Forms
{
    public partial class FormSettings : Form
    {
        #region Event Handlers

        /// <summary>
        /// Copies every control into ConnectorSettings.Instance, then sets DialogResult to OK and
        /// closes. Numeric fields only overwrite the stored value when they parse: for example, a
        /// port box holding "99x" fails Int32.TryParse and the old port stays. Combo boxes with
        /// SelectedIndex -1, or with an index no switch lists, leave the matching setting
        /// untouched.
        /// </summary>
        private void OnBtnOkClick( object sender, EventArgs e )
        {
            // Stops the sound the test button may have started, so it does not keep playing after
            // the dialog closes.
            m_testMedia.Stop();

            //Log Credentials 
            ConnectorSettings.Instance.RememberPassword = cbLogCredRememberPassword.Checked;
            ConnectorSettings.Instance.UseOutlookSyncTime = cbSubUseOutlookSyncTime.Checked;

            // Text boxes are stored exactly as typed, including empty strings; nothing is trimmed
            // or checked here.
            ConnectorSettings.Instance.Hostname = tbLogCredHostname.Text;
            ConnectorSettings.Instance.Password = tbLogCredPassword.Text;
            ConnectorSettings.Instance.Username = tbLogCredUsername.Text;
            ConnectorSettings.Instance.Email = tbLogCredEmailAddress.Text;

            // Shared out target for every Int32.TryParse below; each parse overwrites it, so it is
            // only read inside the branch whose parse just succeeded.
            Int32 number;

            //Sub Automatic Sync
            if( Int32.TryParse( tbSubSyncFolderStructure.Text, out number ) )
                ConnectorSettings.Instance.SynchronizeFolderStructureInterval = number;
            if( Int32.TryParse( tbSubSynchronizeInterval.Text, out number ) )
                ConnectorSettings.Instance.SynchronizePrioritySyncInterval = number;
            if( Int32.TryParse( tbSubNonDefaultSynchronizeInterval.Text, out number ) )
                ConnectorSettings.Instance.SynchronizeStandardSyncInterval = number;

            ConnectorSettings.Instance.SynchronizeImmediately = cbSubSynchronizeImmediately.Checked;
            
            ConnectorSettings.Instance.CheckForUpdates = cbLogCheckForUpdates.Checked;
            ConnectorSettings.Instance.SyncSignatures = cbSybSignatureSync.Checked;


            //Advanced
            if( Int32.TryParse( tbLogCredPort.Text, out number ) )
                ConnectorSettings.Instance.Port = number;
            //Advanced
            if( Int32.TryParse( tbLogCredSmtpPort.Text, out number ) )
                ConnectorSettings.Instance.ServerSmtpPort = number;
            
            ConnectorSettings.Instance.NewMailPlaySound = cbNewMailPlaySound.Checked;
            ConnectorSettings.Instance.NewMailPlayDefaultSound = cbNewMailPlayDefault.Checked;
            ConnectorSettings.Instance.NewMailSoundPath = tbNewMailSoundPath.Text;
            // The notification delay follows the same rule: only a whole number replaces the
            // stored delay, so "2.5" fails Int32.TryParse and the old delay is kept.
            if( Int32.TryParse( tbNewMailNotificationDelay.Text, out number ) )
                ConnectorSettings.Instance.NewMailNotificationDelay = number;
            ConnectorSettings.Instance.NewMailShowNotification = cbNewMailShowNotification.Checked;
            ConnectorSettings.Instance.DoNotShowConnectErrors = cbLogDoNotShowConnectErrors.Checked;
            ConnectorSettings.Instance.DoNotShowLoginErrors = cbLogDoNotShowLoginErrors.Checked;

            ConnectorSettings.Instance.SkipTrashFolderCheck = cbAdvSkipTrashFolderCheck.Checked;

            ConnectorSettings.Instance.DoNotShowProgress = cbSubDoNotShowProgress.Checked;

            // Index order must match the three items Localize adds to
            // comboReadReceiptSendingMethod: ask (0) becomes Manual, always (1) becomes Always,
            // never (2) becomes Never.
            switch( comboReadReceiptSendingMethod.SelectedIndex )
            {
                case 0:
                    ConnectorSettings.Instance.ReadReceiptSendingMethod = ConnectorSettings.ReadReceiptHandling.Manual;
                    break;
                case 1:
                    ConnectorSettings.Instance.ReadReceiptSendingMethod = ConnectorSettings.ReadReceiptHandling.Always;
                    break;
                case 2:
                    ConnectorSettings.Instance.ReadReceiptSendingMethod = ConnectorSettings.ReadReceiptHandling.Never;
                    break;
            }

            // m_readReceiptText is a form field, not a control, so the custom text saved is
            // whatever that field holds when OK is pressed.
            ConnectorSettings.Instance.ReadReceiptCustomText = m_readReceiptText;
            ConnectorSettings.Instance.ReadReceiptHandle = cbHandleReadReceipts.Checked;

            // The four cases mirror the four items Localize adds in the same order; an item added
            // there needs a case here, or choosing it leaves the setting unchanged.
            switch (comboAddressBooksNamesHandling.SelectedIndex)
            {
                case 0:
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.Hierarchical;
                    break;
                case 1:
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.NamesOnly;
                    break;
                case 2:
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.DisplayPath;
                    break;
                case 3:
                    ConnectorSettings.Instance.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.Manual;
                    break;
            }

            //Synchronization
            ConnectorSettings.Instance.ServerWins = comboAdvConflictResolution.SelectedIndex == 0;
            // ServerWins just above is true only for index 0 (server wins); client wins and no
            // selection (-1) both store false.
            if( Int32.TryParse( tbAdvFullSynchronizationThreshold.Text, out number ) )
                ConnectorSettings.Instance.FullSyncThreshold = number;
            // Decimal.TryParse uses the current culture. With a German culture, "1,5" gives 1.5,
            // while "1.5" can be read with the dot as a group separator, giving 15. The parsed
            // decimal is cast to double for MessageSyncThresholdMultiplier.
            if( Decimal.TryParse( tbAdvThresholdForFullDownload.Text, out decimal ratio ) )
                ConnectorSettings.Instance.MessageSyncThresholdMultiplier = (double)ratio;
            if( Int32.TryParse( tbAdvPauseBetweenProcessing.Text, out number ) )
                ConnectorSettings.Instance.ProcessingSleep = number;
            
            //Server Settings
            string sSyncForNDays = tbAdvSyncForNDays.Text;
            // The change check compares the stored number's text with the raw box text. Against a
            // stored 30, "30" counts as unchanged, while "030" counts as changed even though both
            // parse to 30.
            if( Int32.TryParse( tbAdvSyncForNDays.Text, out number ) )
            {
                if (ConnectorSettings.Instance.SyncForNDays.ToString() != sSyncForNDays)
                {
                    // When the day count changes, ChangedSyncFolderForNDays is set to "," and
                    // saved at once, before SyncForNDays itself is updated. The new count is only
                    // persisted by the later Save, which this method runs only when no new profile
                    // is being bound.
                    ConnectorSettings.Instance.ChangedSyncFolderForNDays = ",";
                    ConnectorSettings.Instance.Save();
                }

                ConnectorSettings.Instance.SyncForNDays = number;
            }

            //Look
            ConnectorSettings.Instance.Language = cbLookLanguage.SelectedValue as string;

            // Language, read just above, is null when nothing is selected or when the selected
            // value is not a string. It is compared with m_originalLanguage further down.
            ConnectorSettings.Instance.DisableTnef = cbDisableTnef.Checked;

            //Logs
            ConnectorSettings.Instance.DeleteLogs = cbDeleteLogs.Checked;
            // DeleteLogs above is stored either way, but DeleteAfterDays changes only when the box
            // parses. Deletion can therefore be switched on while the day count keeps its old
            // value.
            if( Int32.TryParse( tbDeleteLogs.Text, out number ) )
                ConnectorSettings.Instance.DeleteAfterDays = number;

            //Subscription
            ConnectorSettings.Instance.UseOutlookSyncTime = cbSubUseOutlookSyncTime.Checked;
            ConnectorSettings.Instance.SynchronizeGals = cbSubSynchronizeGals.Checked;
            ConnectorSettings.Instance.AutoRevertReadOnlyFolders = cbSubAutoRevertChangesInReadOnlyFolders.Checked;
            ConnectorSettings.Instance.DownloadFilesFully = cbSubDownloadFilesFully.Checked;
            // Index 0, 1 and 2 map to Custom, Headers and Full, the order in which Localize fills
            // cbAdvThresholdForDownload.
            switch( cbAdvThresholdForDownload.SelectedIndex )
            {
                case 0:
                    ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Custom;
                    break;
                case 1:
                    ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Headers;
                    break;
                case 2:
                    ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Full;
                    break;
            }

            // The IMAP authentication type is set to username/password login on every OK, whatever
            // the controls show; single sign-on is carried separately by UseSso below.
            ConnectorSettings.Instance.ImapAuthenticationType = ImapAuthentication.UsernamePasswordLogin;

            // When Language no longer equals m_originalLanguage, a modal notice asks for a
            // restart. The new value is already in the settings, and saving continues once the
            // notice is closed.
            if( m_originalLanguage != ConnectorSettings.Instance.Language )
            {
                using( FormCustomMessageBox custBox =
                    new FormCustomMessageBox( Localizer.Instance.GetText( "LANG_RESTART_REQUIRED" ),
                        Localizer.Instance.GetText( "LANG_RESTART_REQUIRED_INFO" ) ) )
                {
                    custBox.ShowDialog();
                }
            }

            // Only index 1 (single sign-on) enables SSO; index 0 and no selection both store
            // false.
            ConnectorSettings.Instance.UseSso = comboAuthenticationType.SelectedIndex == 1;
            

            // Both security combos share the Plain, StartTls, Tls order that Localize adds, once
            // for the IMAP line and once for SMTP.
            switch( comboLineSecurityLevel.SelectedIndex )
            {
                case 0:
                    ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
                    break;
                case 1:
                    ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.StartTls;
                    break;
                case 2:
                    ConnectorSettings.Instance.LineSecurityLevel = ConnectorSettings.LineSecurity.Tls;
                    break;
            }

            switch( comboSmtpLineSecurityLevel.SelectedIndex )
            {
                case 0:
                    ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
                    break;
                case 1:
                    ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.StartTls;
                    break;
                case 2:
                    ConnectorSettings.Instance.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Tls;
                    break;
            }

            // The logger is switched at once and the level is also stored in the settings. Only
            // the two levels Localize lists are handled; any other index changes neither.
            switch( cbLogsLogLevel.SelectedIndex )
            {
                case 0:
                    Logger.Instance.SetLogLevel( LogLevel.Startup );
                    ConnectorSettings.Instance.LogLevel = LogLevel.Startup;
                    break;
                case 1:
                    Logger.Instance.SetLogLevel( LogLevel.Debug );
                    ConnectorSettings.Instance.LogLevel = LogLevel.Debug;
                    break;
            }

            // While a new profile is being bound, the threshold request, the folder subscription
            // update and the final Save are all skipped. The only save this method can then make
            // is the one for a changed day count.
            if( !ConnectorSettings.Instance.BindingNewProfile )
            {
                ConnectorSettings.Instance.ApplyThresholdToAlreadyExistingMails = cbAdvApplyThreshold.Checked;
                // ApplyThreshold is queued on the syncer core only when the box is checked now and
                // m_applyThreshold is false; when m_applyThreshold is already true, nothing is
                // queued.
                if( cbAdvApplyThreshold.Checked && !m_applyThreshold )
                {
                    m_syncerCore.EnqueueRequest( new ApplyThreshold() );
                }

                // Copies the tree's check states onto the Folder objects first, then hands
                // folderSubscription.SubscriptionTree to SetDBSyncList, then saves.
                SetCheckBoxes( folderSubscription.Nodes );
                ConnectorSettings.Instance.SetDBSyncList( folderSubscription.SubscriptionTree );
                ConnectorSettings.Instance.Save();
            }

            // Setting DialogResult to OK before Close lets the caller of ShowDialog tell a
            // confirmed dialog from a dismissed one.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Opens Windows Explorer at the application data folder; nothing happens when that path is
        /// null or empty.
        /// </summary>
        private void OnBtnShowFolderClick( object sender, EventArgs e )
        {
            String appDataPath = ConnectorSettings.Instance.ApplicationDataPath;
            if (!String.IsNullOrEmpty(appDataPath))
                Process.Start("explorer", appDataPath);
        }

        /// <summary>
        /// Logger.CleanLog reports failure through its return value: false shows a modal error box,
        /// and true shows nothing.
        /// </summary>
        private void OnBtnCleanLogsClick( object sender, EventArgs e )
        {
            if( !Logger.Instance.CleanLog() )
            {
                using( FormCustomMessageBox m = new FormCustomMessageBox( "Error", "Unable to clean logs" ) )
                {
                    m.ShowDialog();
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Sets every caption from Localizer keys. Each combo box is emptied before its items are
        /// added, so repeated calls do not duplicate entries. Clearing the items also resets
        /// SelectedIndex to -1, so any selection must be set again after this runs. The item order
        /// here is the index order OnBtnOkClick switches on.
        /// </summary>
        private void Localize()
        {
            Text = string.Format( "{0} {1}", Localizer.Instance.GetText( "MAIN_SYNC_WINDOWCAPTION" ), Localizer.Instance.GetText( "SET_CAPTION" ) );
            tabLogin.Text = Localizer.Instance.GetText( "SET_LC" );
            tabAdvanced.Text = Localizer.Instance.GetText( "SET_ADV" );
            tabSubscription.Text = Localizer.Instance.GetText( "SET_SUB" );
            tabLicense.Text = Localizer.Instance.GetText( "SET_LIC" );
            tabLogs.Text = Localizer.Instance.GetText( "SET_LOGS" );
            tabAbout.Text = Localizer.Instance.GetText( "SET_ABOUT" );
            tabLook.Text = Localizer.Instance.GetText( "SET_APP" );

            //Login & Credentials
            gbLogCredLogin.Text = Localizer.Instance.GetText( "SET_LOGIN" );
            lbLogCredEmailAddress.Text = Tools.Colon( Localizer.Instance.GetText( "SET_EMAIL" ) );
            lbLogCredAuthenticationType.Text = Tools.Colon( Localizer.Instance.GetText( "SET_AUTHENTICATION_TYPE" ) );
            // Index 0 is username and password and index 1 is single sign-on; OnBtnOkClick sets
            // UseSso only for index 1.
            comboAuthenticationType.Items.Clear();
            comboAuthenticationType.Items.Add( Localizer.Instance.GetText( "USERNAME_AND_PASSWORD" ) );
            comboAuthenticationType.Items.Add( Localizer.Instance.GetText( "SINGLE_SIGN_ON" ) );
            lbLogCredUsername.Text = Tools.Colon( Localizer.Instance.GetText( "SET_USERNAME" ) );
            lbLogCredPassword.Text = Tools.Colon( Localizer.Instance.GetText( "SET_PASSWORD" ) );
            cbLogCredRememberPassword.Text = Localizer.Instance.GetText( "SET_REMEMBER" );
            btnChangePassword.Text = Localizer.Instance.GetText( "SET_CHANGE_PASSWORD" );
            cbLogDoNotShowLoginErrors.Text = Localizer.Instance.GetText( "SET_DONOTSHOW_LOGIN_ERRORS" );

            //Connection
            gbLogCredConnection.Text = Localizer.Instance.GetText( "SET_CONNECTION" );
            lbLogCredHostname.Text = Tools.Colon( Localizer.Instance.GetText( "SET_HOSTNAME" ) );
            lbLogCredPort.Text = Tools.Colon( Localizer.Instance.GetText( "SET_PORT" ) );
            // The same three entries are added to both line security combos, in the order Plain,
            // STARTTLS, TLS.
            comboLineSecurityLevel.Items.Clear();
            comboLineSecurityLevel.Items.Add( Localizer.Instance.GetText( "SET_LINE_SECURITY_LEVEL_PLAIN" ) );
            comboLineSecurityLevel.Items.Add( Localizer.Instance.GetText( "SET_LINE_SECURITY_LEVEL_STARTTLS" ) );
            comboLineSecurityLevel.Items.Add( Localizer.Instance.GetText( "SET_LINE_SECURITY_LEVEL_TLS" ) );
            lbLogCredSmtpPort.Text = Tools.Colon( Localizer.Instance.GetText( "SET_SMTP_PORT" ) );
            comboSmtpLineSecurityLevel.Items.Clear();
            comboSmtpLineSecurityLevel.Items.Add( Localizer.Instance.GetText( "SET_LINE_SECURITY_LEVEL_PLAIN" ) );
            comboSmtpLineSecurityLevel.Items.Add( Localizer.Instance.GetText( "SET_LINE_SECURITY_LEVEL_STARTTLS" ) );
            comboSmtpLineSecurityLevel.Items.Add( Localizer.Instance.GetText( "SET_LINE_SECURITY_LEVEL_TLS" ) );
            btnManageCertificates.Text = Localizer.Instance.GetText( "SET_CERTIFICATE_MANAGER" );
            cbLogDoNotShowConnectErrors.Text = Localizer.Instance.GetText( "SET_DONOTSHOW_CONNECT_ERRORS" );

            //Advanced
            gbAdvSynchronization.Text = Localizer.Instance.GetText( "SET_ADV_SYNCHRONIZATION" );
            lbAdvConflictResolution.Text = Tools.Colon( Localizer.Instance.GetText( "SET_ADV_CONFLICT" ) );
            // Server wins must stay first, because OnBtnOkClick sets ServerWins only for index 0.
            comboAdvConflictResolution.Items.Clear();
            comboAdvConflictResolution.Items.Add( Localizer.Instance.GetText( "SERVER_WINS" ) );
            comboAdvConflictResolution.Items.Add( Localizer.Instance.GetText( "CLIENT_WINS" ) );
            lbAdvFullSyncThreshold.Text = Tools.Colon( Localizer.Instance.GetText( "SET_ADV_FULLSYNC" ) );
            lbAdvThresholdFullDownload.Text = Tools.Colon( Localizer.Instance.GetText( "SET_ADV_THRESHOLD" ) );
            // Custom, headers and full become ThresholdSettings indexes 0 to 2 when OK is pressed.
            cbAdvThresholdForDownload.Items.Clear();
            cbAdvThresholdForDownload.Items.Add( Localizer.Instance.GetText( "DOWNLOAD_CUSTOM" ) );
            cbAdvThresholdForDownload.Items.Add( Localizer.Instance.GetText( "DOWNLOAD_HEADERS" ) );
            cbAdvThresholdForDownload.Items.Add( Localizer.Instance.GetText( "DOWNLOAD_FULL" ) );
            cbAdvApplyThreshold.Text = Localizer.Instance.GetText( "SET_ADV_BTN_APPLYTHRESHOLD" );
            cbSubDownloadFilesFully.Text = Localizer.Instance.GetText( "SET_SUB_DOWNLOADFILESFULLY" );
            lbAdvPauseBetweenProcessing.Text = Tools.Colon( Localizer.Instance.GetText( "SET_ADV_SLEEPTIME" ) );
            lbAdvSyncForNDays.Text = Tools.Colon( Localizer.Instance.GetText( "SET_ADV_SYNC_N_DAYS" ) );
            cbAdvSkipTrashFolderCheck.Text = Localizer.Instance.GetText( "SET_ADV_SKIP_TRASHFOLDER_CHECK" );

            //Service Utilities
            gbAdvPop3Server.Text = Localizer.Instance.GetText( "SET_ADV_POP" );
            lbAdvServerPort.Text = Tools.Colon( Localizer.Instance.GetText( "SET_ADV_PORT" ) );
            lbAdvSmtpPort.Text = Tools.Colon( Localizer.Instance.GetText( "SET_ADV_SMTP_PORT" ) );
            btnAdvPopStart.Text = Localizer.Instance.GetText( "SET_ADV_START" );
            btnAdvPopStop.Text = Localizer.Instance.GetText( "SET_ADV_STOP" );
            gbAdvOutlookSettings.Text = Localizer.Instance.GetText( "SET_ADV_SERVERRULES" );
            btnAdvOpenRulesDialog.Text = Localizer.Instance.GetText( "RIBBON_RULES" );
            cbDisableTnef.Text = Localizer.Instance.GetText( "SET_DISABLE_TNEF" );
            cbLogCheckForUpdates.Text = Localizer.Instance.GetText( "SET_CHECK" );

            //Look
            gbNewMail.Text = Localizer.Instance.GetText( "SET_APP_NEWMAIL" );
            lbLookLanguage.Text = Tools.Colon( Localizer.Instance.GetText( "SET_APP_LANGUAGE_LABEL" ) );
            gbLookLanguage.Text = Localizer.Instance.GetText( "SET_APP_LANGUAGE_CAPTION" );
            btnTestSound.Text = Localizer.Instance.GetText( "SET_APP_BTN_TESTSOUND" );
            cbNewMailPlayDefault.Text = Localizer.Instance.GetText( "SET_APP_BTN_DEFAULTSOUND" );
            cbNewMailPlaySound.Text = Localizer.Instance.GetText( "SET_APP_CB_NEWMAIL_PLAY" );
            cbNewMailShowNotification.Text = Localizer.Instance.GetText( "SET_APP_CB_SHOW_NOTIFICATION" );
            lbDisplayNotification.Text = Tools.Colon( Localizer.Instance.GetText( "SET_APP_SHOWNOTIFY_DELAY" ) );
            lbSelectSound.Text = Tools.Colon( Localizer.Instance.GetText( "SET_APP_SELECT_SOUND_PATH" ) );
            gbReadReceipts.Text = Localizer.Instance.GetText( "SET_APP_RR" );
            cbHandleReadReceipts.Text = Localizer.Instance.GetText( "SET_APP_HANDLE_RR" );
            lbHandleReadReceiptsHow.Text = Tools.Colon( Localizer.Instance.GetText( "SET_APP_HANDLING_RR" ) );
            // Ask is index 0 and is saved as Manual; always and never follow at 1 and 2.
            comboReadReceiptSendingMethod.Items.Clear();
            comboReadReceiptSendingMethod.Items.Add( Localizer.Instance.GetText( "SET_APP_ASK_RR" ) );
            comboReadReceiptSendingMethod.Items.Add( Localizer.Instance.GetText( "SET_APP_ALWAYS_RR" ) );
            comboReadReceiptSendingMethod.Items.Add( Localizer.Instance.GetText( "SET_APP_NEVER_RR" ) );
            lbReadReceiptContent.Text = Tools.Colon( Localizer.Instance.GetText( "SET_APP_CONTENT_RR" ) );
            btnReadReceiptContent.Text = Localizer.Instance.GetText( "SET_APP_EDIT_RR" );

            //Subscription
            gbSubFoldersAutomatic.Text = Localizer.Instance.GetText( "SET_SUB_FOLDERS" );
            gbSubSynchronization.Text = Localizer.Instance.GetText( "SET_SUB_SYNC" );
            lbSubSyncFolders.Text = Tools.Colon( Localizer.Instance.GetText( "SET_SUB_SYNCSELECTEDPRIORITY" ) );
            lbSubSyncNonDefaultFolders.Text = Tools.Colon( Localizer.Instance.GetText( "SET_SUB_SYNCSELECTEDSTANDARD" ) );
            lbSubSyncFolderStruct.Text = Localizer.Instance.GetText( "SET_SUB_SYNCFOLDER" );
            cbSubSynchronizeImmediately.Text = Localizer.Instance.GetText( "SET_SUB_SYNCIMMEDIATELY" );
            cbSubUseOutlookSyncTime.Text = Localizer.Instance.GetText( "SET_SUB_USE_OUTLOOKSYNCTIME" );
            gbSubSynchronizationExceptions.Text = Localizer.Instance.GetText( "SET_SUB_SYNCEXCEPTIONS" );
            cbSubSynchronizeGals.Text = Localizer.Instance.GetText( "SET_SUB_SYNCHRONIZEGALS" );
            cbSubAutoRevertChangesInReadOnlyFolders.Text = Localizer.Instance.GetText( "SET_SUB_AUTOREVERTOFREADONLYFOLDERS" );
            gbMailboxSettings.Text = Localizer.Instance.GetText( "SET_MAILBOX_SETTINGS" );
            cbSybSignatureSync.Text = Localizer.Instance.GetText( "SET_SYNC_SIGNATURES" );

            //License
            gbLicLicenseInformation.Text = Localizer.Instance.GetText( "SET_LIC_INFO" );
            lbLicExpiresOn.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LIC_EXPIRESON" ) );
            gbLicLicenseDialog.Text = Localizer.Instance.GetText( "SET_LIC_LICENSEDIALOG" );
            lbLicLicenseDialog.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LIC_LICENSEDIALOG_LABEL" ) );
            btnLicOpenLicenseDialog.Text = Localizer.Instance.GetText( "SET_LIC_OPENLICENSEDIALOG" );

            //update check
            gbUpdateCheck.Text = Localizer.Instance.GetText( "SET_LIC_GB_UPDATES" );
            lbCurrentVersionText.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LIC_CURRENTVERSION" ) );
            // The version label is the only value in this method not taken from Localizer.
            lbCurrentVersionValue.Text = ZaltaVex.OutlookConnectorTools.Version.ServerVersion.VersionStr;
            btnCheckForUpdate.Text = Localizer.Instance.GetText( "SET_LIC_CHECKFORUPDATES" );
            gbAvailableUpdate.Text = Localizer.Instance.GetText( "SET_LIC_GB_AVAILABLE_UPDATE" );
            btnUpdateAction.Text = Localizer.Instance.GetText( "SET_LIC_NOACTION" );
            lbAvailableUpdateVersion.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LIC_OFFERED_VERSION" ) );
            lbAvailableUpdateVersionText.Text = Localizer.Instance.GetText( "SET_LIC_UPDATE_UPTODATE" );

            gbAddressBooks.Text = Localizer.Instance.GetText( "SET_APP_GB_ADDRESS_BOOKS" );
            lbAddressBooksNamesHandling.Text = Tools.Colon( Localizer.Instance.GetText( "SET_APP_LB_ADDRESS_BOOKS_NAMES_HANDLING" ) );
            // Four entries for address book name handling, in index order: Hierarchical,
            // NamesOnly, DisplayPath, Manual.
            comboAddressBooksNamesHandling.Items.Clear();
            comboAddressBooksNamesHandling.Items.Add( Localizer.Instance.GetText( "SET_APP_ADDRESS_BOOKS_NAMES_HANDLING_HIERARCHICAL" ) );
            comboAddressBooksNamesHandling.Items.Add( Localizer.Instance.GetText( "SET_APP_ADDRESS_BOOKS_NAMES_HANDLING_NAMES_ONLY" ) );
            comboAddressBooksNamesHandling.Items.Add( Localizer.Instance.GetText( "SET_APP_ADDRESS_BOOKS_NAMES_HANDLING_DISPLAY_PATH" ) );
            comboAddressBooksNamesHandling.Items.Add( Localizer.Instance.GetText( "SET_APP_ADDRESS_BOOKS_NAMES_HANDLING_MANUAL" ) );

            //Logs
            cbLogsLogLevel.Items.Clear();
            cbLogsLogLevel.Items.Add( Localizer.Instance.GetText( "LOG_LEVEL_STARTUP" ) );
            cbLogsLogLevel.Items.Add( Localizer.Instance.GetText( "LOG_LEVEL_DBG" ) );
            gbLogsAdministration.Text = Localizer.Instance.GetText( "SET_LOGS_ADMINISTRATION" );
            lbLogsLevelOfLogging.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LOGS_LEVEL" ) );
            gbLogsMaintenance.Text = Localizer.Instance.GetText( "SET_LOGS_MAINTENANCE" );
            lbLogsShow.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LOGS_SHOW" ) );
            btnLogsShowLogs.Text = Tools.Dots( Localizer.Instance.GetText( "SET_LOGS_BTN_SHOW" ) );
            lbLogsClearLogs.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LOGS_CLEAR" ) );
            btnLogsCleanLogs.Text = Tools.Dots( Localizer.Instance.GetText( "SET_LOGS_BTNCLEAR" ) );
            cbDeleteLogs.Text = Localizer.Instance.GetText( "SET_LOGS_DELETE" );
            lbDeleteLogs.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LOGS_DELETE_DAYS" ) );
            lbPrepare.Text = Tools.Colon( Localizer.Instance.GetText( "SET_LOGS_PREPARE" ) );
            btnPrepare.Text = Tools.Dots( Localizer.Instance.GetText( "SET_LOGS_PREPARE_BTN" ) );

            //other items
            cbSubDoNotShowProgress.Text = Localizer.Instance.GetText( "SET_SUB_DONOT_SHOW_PROGRESS" );
            btnClose.Text = Localizer.Instance.GetText( "SET_CLOSE" );
            btnOk.Text = Localizer.Instance.GetText( "SET_OK" );
        }

        /// <summary>
        /// Walks the tree depth first and writes each node's Checked flag to
        /// IsAutomaticallySynchronized on the Folder stored in its Tag. Every node's Tag must be a
        /// Folder: a null Tag throws NullReferenceException, and another type throws
        /// InvalidCastException. A null collection ends the recursion, and leaf nodes have an empty
        /// Nodes collection, so the loop body never runs for their children.
        /// </summary>
        private void SetCheckBoxes( TreeNodeCollection nodes )
        {
            if( nodes != null )
            {
                foreach( TreeNode node in nodes )
                {
                    ( ( Zaltavex.OutlookConnectorObjects.Objects.Folder )node.Tag ).IsAutomaticallySynchronized = node.Checked;
                    // Recursion reaches nested folders at any depth, so a checked subfolder under
                    // an unchecked parent keeps its own flag.
                    SetCheckBoxes( node.Nodes );
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows the license dialog modally and then closes the settings form too, unless the
        /// license dialog returned Cancel.
        /// </summary>
        private void OnBtnLicOpenLicenseDialogClick( object sender, EventArgs e )
        {
            using (DeployOutlookAddIn.Forms.FormLicenseDialog dialog = new DeployOutlookAddIn.Forms.FormLicenseDialog( ))
            {
                dialog.ShowDialog( );
                if (dialog.DialogResult != DialogResult.Cancel)
                   this.Close( );
            }
        }



    }
}
