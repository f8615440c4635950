/*
 * Fills the settings form's controls from the shared connector settings and locks those the
 * provisioning policy forces. Initialize builds the language list, then, unless a new profile is
 * being bound, takes the settings critical-section lock and reloads the settings before copying
 * them into the controls. It then sets enabled and visible states that depend on other values and,
 * for existing profiles only, shows license status and applies provision locks. VerifyProvision
 * and ProvisionForced ask the provisions manager for each identifier. CheckAndSetLicense turns
 * parsed license data into a message, and SetNud clamps a value into a NumericUpDown's range.
 */
using Zaltavex.OutlookConnectorStorage;
using Setup.Core;
using System;
using System.Collections;
using System.Windows.Forms;
using Zaltavex.OutlookConnectorCommunication.PopServer;
using Zaltavex.OutlookConnectorCommunication.SmtpServer;
using Zaltavex.OutlookConnectorCore.Provisions;
using Zaltavex.GarviTra;
using Zaltavex.OutlookConnectorCore;
using static Zaltavex.OutlookConnectorStorage.ConnectorSettings;
using DeployOutlookAddIn.License;

namespace OutlookConnector.Forms;

public partial class FormSettings : Form {
	#region Initialization
	public void Initialize() {
		cbLookLanguage.Items.Clear();
		// Each entry pairs a language code (Key) with its translated name (Value), which the combo
		// box binds to through DisplayMember and ValueMember below.
		ArrayList languages = new();
		foreach (var lang in Localizer.Instance.AvailableLangs) {
			languages.Add(new DictionaryEntry(lang, Localizer.Instance.Translate(lang)));
		}
		cbLookLanguage.DataSource = languages;
		cbLookLanguage.DisplayMember = "Value";
		cbLookLanguage.ValueMember = "Key";
		// The first language is the default selection; it is replaced further down only if an
		// entry's key equals the saved language code.
		cbLookLanguage.SelectedIndex = 0;

		if (!ConnectorSettings.Instance.BindingNewProfile) {
			// The lock is taken before Load so the reload and the copy into controls happen while
			// holding the settings' critical section, and m_sectionEntered records that this
			// thread now holds it.
			System.Threading.Monitor.Enter(ConnectorSettings.Instance.CriticalSection);
			m_sectionEntered = true;
			ConnectorSettings.Instance.Load();
		}

		// A new profile being bound skips the lock and load and fills the form from the instance's
		// current values; otherwise the load must leave the settings both initialized and loaded,
		// or the method throws at its end.
		if (ConnectorSettings.Instance.BindingNewProfile || (ConnectorSettings.Instance.IsInitialized && ConnectorSettings.Instance.IsLoaded)) {
			if (!ConnectorSettings.Instance.BindingNewProfile) {
				gbUpdateCheck.Visible = ConnectorSettings.Instance.UpdatesArePossible;
				folderSubscription.Initialize();

				if (Pop3Server.Instance.IsRunning) {
					btnAdvPopStart.Enabled = false;
					btnAdvPopStop.Enabled = true;
				} else {
					btnAdvPopStart.Enabled = false;
					btnAdvPopStop.Enabled = true;
				}
				m_applyThreshold = ConnectorSettings.Instance.ApplyThresholdToAlreadyExistingMails;
				cbAdvApplyThreshold.Checked = ConnectorSettings.Instance.ApplyThresholdToAlreadyExistingMails;
				btnChangePassword.Enabled = ConnectorSettings.Instance.CanDoPasswordChange;
			}

			bool groupwareOnly = ConnectorSettings.Instance.GroupwareOnly;
			tbDeleteLogs.Enabled = ConnectorSettings.Instance.DeleteLogs;
			cbDeleteLogs.Checked = ConnectorSettings.Instance.DeleteLogs;
			tbDeleteLogs.Text = ConnectorSettings.Instance.DeleteAfterDays.ToString();
			cbSubUseOutlookSyncTime.Checked = ConnectorSettings.Instance.UseOutlookSyncTime;
			tbSubSynchronizeInterval.Visible = !ConnectorSettings.Instance.UseOutlookSyncTime;
			lbSubSyncFolders.Visible = !ConnectorSettings.Instance.UseOutlookSyncTime;
			tbNewMailSoundPath.Text = ConnectorSettings.Instance.NewMailSoundPath;
			bool playSound;
			// The chained assignment both ticks the box and keeps the value for the branches
			// below: sound off disables the path, picker, test button and default option; sound on
			// with default sound disables only the path and picker; sound on without default
			// enables them.
			cbNewMailPlaySound.Checked = playSound = ConnectorSettings.Instance.NewMailPlaySound;
			if (!playSound) {
				tbNewMailSoundPath.Enabled = false;
				btnSelectSound.Enabled = false;
				btnTestSound.Enabled = false;
				cbNewMailPlayDefault.Enabled = false;
			} else {
				cbNewMailPlayDefault.Checked = playSound = ConnectorSettings.Instance.NewMailPlayDefaultSound;
				if (playSound) {
					tbNewMailSoundPath.Enabled = false;
					btnSelectSound.Enabled = false;
				} else {
					tbNewMailSoundPath.Enabled = true;
					btnSelectSound.Enabled = true;
				}
			}
			tbNewMailNotificationDelay.Text = ConnectorSettings.Instance.NewMailNotificationDelay.ToString();
			bool showNotification;
			cbNewMailShowNotification.Checked = showNotification = ConnectorSettings.Instance.NewMailShowNotification;
			if (!showNotification) {
				tbNewMailNotificationDelay.Enabled = false;
			}

			// logon parameters
			cbLogCredRememberPassword.Checked = ConnectorSettings.Instance.RememberPassword;
			tbLogCredHostname.Text = ConnectorSettings.Instance.Hostname;
			tbLogCredPassword.Text = ConnectorSettings.Instance.Password;
			tbLogCredUsername.Text = ConnectorSettings.Instance.Username;
			tbLogCredEmailAddress.Text = ConnectorSettings.Instance.Email;
			// relay server
			tbAdvPop3Port.Text = ConnectorSettings.Instance.Pop3Port.ToString();
			tbAdvSmtpPort.Text = ConnectorSettings.Instance.SmtpPort.ToString();
			// The relay counts as running only when both the POP3 and SMTP servers run; with only
			// one running, the ports stay editable and Start stays enabled. For existing profiles
			// these assignments set the final button state.
			bool popRunning = Pop3Server.Instance.IsRunning && SmtpServer.Instance.IsRunning;
			tbAdvPop3Port.Enabled = !popRunning;
			tbAdvSmtpPort.Enabled = !popRunning;
			btnAdvPopStart.Enabled = !popRunning;
			btnAdvPopStop.Enabled = popRunning;
			// update
			cbLogCheckForUpdates.Checked = ConnectorSettings.Instance.CheckForUpdates;
			// sync
			cbSubSynchronizeImmediately.Checked = ConnectorSettings.Instance.SynchronizeImmediately;
			tbSubSyncFolderStructure.Text = ConnectorSettings.Instance.SynchronizeFolderStructureInterval.ToString();
			tbSubSynchronizeInterval.Text = ConnectorSettings.Instance.SynchronizePrioritySyncInterval.ToString();
			tbSubNonDefaultSynchronizeInterval.Text = ConnectorSettings.Instance.SynchronizeStandardSyncInterval.ToString();
			cbDisableTnef.Checked = ConnectorSettings.Instance.DisableTnef;
			cbSubDownloadFilesFully.Checked = ConnectorSettings.Instance.DownloadFilesFully;
			cbSubDoNotShowProgress.Checked = ConnectorSettings.Instance.DoNotShowProgress;
			// sync
			cbSubSynchronizeGals.Checked = ConnectorSettings.Instance.SynchronizeGals;
			// security
			cbSubAutoRevertChangesInReadOnlyFolders.Checked = ConnectorSettings.Instance.AutoRevertReadOnlyFolders;
			cbLogDoNotShowConnectErrors.Checked = ConnectorSettings.Instance.DoNotShowConnectErrors;
			cbLogDoNotShowLoginErrors.Checked = ConnectorSettings.Instance.DoNotShowLoginErrors;
			cbAdvSkipTrashFolderCheck.Checked = ConnectorSettings.Instance.SkipTrashFolderCheck;
			cbSybSignatureSync.Checked = ConnectorSettings.Instance.SyncSignatures;

			if (languages != null) {
				string language = ConnectorSettings.Instance.Language;
				int i = 0;
				// The index counts entries in list order, which matches the combo box items
				// because the list is its data source; with no match the earlier index 0 remains.
				foreach (System.Collections.DictionaryEntry item in languages) {
					if ((item.Key as string) == language) {
						cbLookLanguage.SelectedIndex = i;
						break;
					}
					i++;
				}
			}
			m_originalLanguage = ConnectorSettings.Instance.Language;

			// other options
			switch (ConnectorSettings.Instance.SelectedAddressBooksNamesHandling) {
				case AddressBooksNamesHandling.abhFirstAndLastName:
					comboAddressBooksNamesHandling.SelectedIndex = 0;
					break;
				case AddressBooksNamesHandling.abhSimple:
					comboAddressBooksNamesHandling.SelectedIndex = 1;
					break;
				case AddressBooksNamesHandling.abhLeaveAsIs:
					comboAddressBooksNamesHandling.SelectedIndex = 2;
					break;
				case AddressBooksNamesHandling.abhUnknown:
					comboAddressBooksNamesHandling.SelectedIndex = 3;
					break;
			}

			// Only the not-changed-mail mode leaves the full-download multiplier box enabled; a
			// value outside the three cases leaves both the selection and the box's enabled state
			// unchanged.
			switch (ConnectorSettings.Instance.DownloadThresholdSettings) {
				case ThresholdSettings.TSNotChangedMail:
					cbAdvThresholdForDownload.SelectedIndex = 0;
					tbAdvThresholdForFullDownload.Enabled = true;
					break;
				case ThresholdSettings.TSHalfMail:
					cbAdvThresholdForDownload.SelectedIndex = 1;
					tbAdvThresholdForFullDownload.Enabled = false;
					break;
				case ThresholdSettings.TSFullMail:
					cbAdvThresholdForDownload.SelectedIndex = 2;
					tbAdvThresholdForFullDownload.Enabled = false;
					break;
			}

			// Combo index 0 is Startup and index 1 is Debug; any other level leaves the combo's
			// selection as it was.
			switch (ConnectorSettings.Instance.LogLevel) {
				case Zaltavex.GarviTra.Log.LogLevel.Debug:
					cbLogsLogLevel.SelectedIndex = 1;
					break;
				case Zaltavex.GarviTra.Log.LogLevel.Startup:
					cbLogsLogLevel.SelectedIndex = 0;
					break;
			}

			switch (ConnectorSettings.Instance.ReadReceiptSendingMethod) {
				case ReadReceiptHandling.Default:
					comboReadReceiptSendingMethod.SelectedIndex = 0;
					break;
				case ReadReceiptHandling.Connector:
					comboReadReceiptSendingMethod.SelectedIndex = 1;
					break;
				case ReadReceiptHandling.Outlook:
					comboReadReceiptSendingMethod.SelectedIndex = 2;
					break;
			}

			// Index 1 stands for single sign-on and index 0 for the other authentication type.
			comboAuthenticationType.SelectedIndex = ConnectorSettings.Instance.UseSso ? 1 : 0;

			switch (ConnectorSettings.Instance.LineSecurityLevel) {
				case LineSecurity.Plain:
					comboLineSecurityLevel.SelectedIndex = 0;
					break;
				case LineSecurity.StartTls:
					comboLineSecurityLevel.SelectedIndex = 1;
					break;
				case LineSecurity.Tls:
					comboLineSecurityLevel.SelectedIndex = 2;
					break;
			}
			switch (ConnectorSettings.Instance.SmtpLineSecurityLevel) {
				case LineSecurity.Plain:
					comboSmtpLineSecurityLevel.SelectedIndex = 0;
					break;
				case LineSecurity.StartTls:
					comboSmtpLineSecurityLevel.SelectedIndex = 1;
					break;
				case LineSecurity.Tls:
					comboSmtpLineSecurityLevel.SelectedIndex = 2;
					break;
			}

			tbLogCredPort.Text = ConnectorSettings.Instance.Port.ToString();
			tbLogCredSmtpPort.Text = ConnectorSettings.Instance.ServerSmtpPort.ToString();

			if (ConnectorSettings.Instance.IsQuota) {
				// With UsedQuota 2048 and MaxQuota 10240 this gives 2 and 10 MB, so usedPercent is
				// 20 and the bar shows 20. A zero maximum divides by 1 instead, so the percentage
				// equals usedMegabytes times 100 and is then clamped to the bar's range.
				double usedMegabytes = ConnectorSettings.Instance.UsedQuota / 1024;
				double maxMegabytes = ConnectorSettings.Instance.MaxQuota / 1024;
				double usedPercent = (usedMegabytes * 100) / (maxMegabytes == 0 ? 1 : maxMegabytes);
				int pbvalue = Convert.ToInt32(usedPercent);
				if (pbvalue > pbMailboxQuota.Maximum)
					pbvalue = pbMailboxQuota.Maximum;
				if (pbvalue < pbMailboxQuota.Minimum)
					pbvalue = pbMailboxQuota.Minimum;
				pbMailboxQuota.Value = pbvalue;
				// The caption uses the rounded megabyte values, e.g. 2 of 10 MB, between the
				// localized quota texts.
				gbMailboxQuota.Text = $"{Localizer.Instance.GetText("SET_QUOTA")} ({Convert.ToInt32(usedMegabytes)} {Localizer.Instance.GetText("SET_QUOTA_OF")} {Convert.ToInt32(maxMegabytes)} MB)";
			}
			else {
				gbMailboxQuota.Visible = false;
			}

			bool handleReadReceipts;
			cbHandleReadReceipts.Checked = handleReadReceipts = ConnectorSettings.Instance.ReadReceiptHandle;
			// The read-receipt method combo and content button are usable only while read-receipt
			// handling is on.
			if (handleReadReceipts) {
				comboReadReceiptSendingMethod.Enabled = true;
				btnReadReceiptContent.Enabled = true;
			} else {
				comboReadReceiptSendingMethod.Enabled = false;
				btnReadReceiptContent.Enabled = false;
			}

			bool serverWins = ConnectorSettings.Instance.ServerWins;
			if (serverWins) {
				if (serverWins == true)
					comboAdvConflictResolution.SelectedIndex = 0;
			} else {
				comboAdvConflictResolution.SelectedIndex = 1;
			}

			m_readReceiptText = ConnectorSettings.Instance.ReadReceiptText;
			tbAdvFullSynchronizationThreshold.Text = ConnectorSettings.Instance.FullSyncThreshold.ToString();
			tbAdvThresholdForFullDownload.Text = (((decimal)ConnectorSettings.Instance.MessageSyncThresholdMultiplier).ToString());
			tbAdvPauseBetweenProcessing.Text = ConnectorSettings.Instance.ProcessingSleep.ToString();
			tbAdvSyncForNDays.Text = ConnectorSettings.Instance.SyncForNDays.ToString();

			// License status is read only for an existing profile; a new profile instead gets the
			// password, relay, certificate controls disabled and the Logs and License tabs
			// removed.
			if (!ConnectorSettings.Instance.BindingNewProfile) {
				CheckAndSetLicense();
			}
			if (ConnectorSettings.Instance.BindingNewProfile) {
				btnChangePassword.Enabled = false;
				gbAdvPop3Server.Enabled = false;
				btnManageCertificates.Enabled = false;
				tabControl1.TabPages.Remove(tabLogs);
				tabControl1.TabPages.Remove(tabLicense);
			}

			//zakazane
			if (!ConnectorSettings.Instance.BindingNewProfile) {
				//Folders
				VerifyProvision(tbSubSyncFolderStructure, "FOLDERSYNCINTERVAL");
				// VerifyProvision writes Enabled in both directions, so a control disabled earlier
				// by a setting, such as the default-sound box when sound is off, becomes enabled
				// again unless its provision is forced.
				VerifyProvision(tbSubSynchronizeInterval, "SYNCSELECTEDFOLDERS");
				// The Enabled guard makes the shared check cumulative: if SYNCSELECTEDFOLDERS is
				// forced the box is already disabled and the SYNCSELECTEDFOLDERSSTANDARD check is
				// skipped, so either forced provision leaves it disabled.
				if (cbSubUseOutlookSyncTime.Enabled) { VerifyProvision(cbSubUseOutlookSyncTime, "SYNCSELECTEDFOLDERS"); }

				VerifyProvision(tbSubNonDefaultSynchronizeInterval, "SYNCSELECTEDFOLDERSSTANDARD");
				if (cbSubUseOutlookSyncTime.Enabled) { VerifyProvision(cbSubUseOutlookSyncTime, "SYNCSELECTEDFOLDERSSTANDARD"); }

				//Synchronizaion
				VerifyProvision(cbSubSynchronizeGals, "SYNCHRONIZEGALS");
				//security
				VerifyProvision(cbSubSynchronizeImmediately, "SYNCIMMEDIATELY");
				VerifyProvision(comboAddressBooksNamesHandling, "SETADDRESSBOOKSNAMES");
				VerifyProvision(tbAdvFullSynchronizationThreshold, "FULLSYNCTHRESHOLD");
				VerifyProvision(cbAdvThresholdForDownload, "COMBINEDDOWNLOADTHRESHOLD");
				VerifyProvision(comboLineSecurityLevel, "LINESECURITY");
				VerifyProvision(tbLogCredPort, "LOGINPORT");
				// A forced combined threshold also locks the dependent multiplier box and the
				// full-download option, which VerifyProvision on the combo alone does not touch.
				if (ProvisionForced("COMBINEDDOWNLOADTHRESHOLD")) {
					tbAdvThresholdForFullDownload.Enabled = false;
					cbSubDownloadFilesFully.Enabled = false;
				}
				VerifyProvision(cbSubAutoRevertChangesInReadOnlyFolders, "AUTOREVERTCHANGES");
				VerifyProvision(cbDisableTnef, "DISABLETNEF");
				VerifyProvision(cbLogDoNotShowConnectErrors, "DONOTSHOWCONNECTIONERRORS");
				VerifyProvision(cbLogDoNotShowLoginErrors, "DONOTSHOWLOGINERRORS");
				VerifyProvision(cbSubDoNotShowProgress, "DONOTSHOWPROGRESS");
				VerifyProvision(cbLogCheckForUpdates, "CHECKFORUPDATES");
				VerifyProvision(cbLogsLogLevel, "LOGLEVEL");
				VerifyProvision(cbNewMailPlayDefault, "PLAYDEFAULTSOUND");
				VerifyProvision(cbAdvSkipTrashFolderCheck, "SLIPTRASHFOLDERSTARTUPCHECK");
				VerifyProvision(cbDeleteLogs, "DELETELOGS");
				if (ProvisionForced("DELETELOGS")) {
					tbDeleteLogs.Enabled = false;
					lbDeleteLogs.Enabled = false;
				}
				VerifyProvision(cbNewMailShowNotification, "SHOWDESKTOPNOTIFICATION");
				if (ProvisionForced("SHOWDESKTOPNOTIFICATION")) {
					tbNewMailNotificationDelay.Enabled = false;
					lbDisplayNotification.Enabled = false;
				}
			}
		} else {
			throw new InvalidOperationException("Database settings is not initialized or loaded");
		}
	}

	/// <summary>
	/// Sets the control enabled exactly when the identified provision is not in Forced mode.
	/// </summary>
	private void VerifyProvision(Control control, string provisionIdentifier) {
		control.Enabled = !ProvisionForced(provisionIdentifier);
	}

	/// <summary>
	/// Any mode other than Forced returns false, so only forced provisions lock controls.
	/// </summary>
	private bool ProvisionForced(string provisionIdentifier) {
		ProvisionMode state = ProvisionsManager.Instance.GetProvisionMode(provisionIdentifier);
		return state == ProvisionMode.Forced;
	}
	#endregion

	/// <summary>
	/// Reads the license XML for the plugin's product code and parses it into the plugin before the
	/// activation flag and ExpiredDay are read.
	/// </summary>
	private void CheckAndSetLicense() {
		var lp = new LicensePlugin();
		var la = new LicenseActions(lp.ProductCode);
		var xml = la.LicenseXml;
		lp.Parse(xml);

		if (lp.IsActivated) {
			// For an activated license ExpiredDay is taken as days remaining, so 30 shows today
			// plus 30 days in dd.MM.yyyy form.
			var date = DateTime.Today.AddDays(lp.ExpiredDay);
			lbLicLicense.Text = Tools.SafeStringFormat(string.Format(Localizer.Instance.GetText("FRM_LICENSE_WILL_BE_EXPIRED"), date.ToString("dd.MM.yyyy")));
		}
		else {
			// For a trial the raw ExpiredDay count is placed into the localized trial message
			// instead of a date.
			lbLicLicense.Text = Tools.SafeStringFormat(string.Format(Localizer.Instance.GetText("FRM_YOU_USED_TRIAL_LICENSE_VERSION"), lp.ExpiredDay.ToString()));
		}

	}

	/// <summary>
	/// Clamps value into the control's range before assigning it, e.g. with range 0 to 100, 150
	/// becomes 100 and -5 becomes 0.
	/// </summary>
	private void SetNud(NumericUpDown nud, decimal value) {
		if (nud.Maximum < value) {
			nud.Value = nud.Maximum;
		} else if (nud.Minimum > value) {
			nud.Value = nud.Minimum;
		} else {
			nud.Value = value;
		}
	}
}
