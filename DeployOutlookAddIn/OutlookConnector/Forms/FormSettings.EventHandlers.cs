/*
 * Backs the settings form's controls, covering several areas. One group starts, stops and re-ports
 * the local POP3 and SMTP servers. Another packs the log folder while logging is paused. A third
 * plays a test sound until a window message or a second click stops it. The rest keep dependent
 * controls enabled, filled or filtered as combo boxes, check boxes and text boxes change. The test
 * player (m_testMedia) and the m_currentlyPlaying flag are shared by the sound handlers, WndProc
 * and the close button. m_sectionEntered ties OnClosing to the settings CriticalSection lock.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using DeployOutlookAddIn;
using DeployOutlookAddIn.Forms;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;
using Zaltavex.OutlookConnectorCommunication.PopServer;
using Zaltavex.OutlookConnectorCommunication.SmtpServer;
using Zaltavex.OutlookConnectorCommunication.Updates;
using Zaltavex.OutlookConnectorCore.Core;
using ZaltaVex.OutlookConnectorCommunication.Certificates;
using Setup.Core;

#endregion

namespace OutlookConnector.Forms
{
  public partial class FormSettings : Form
  {
    #region Event handlers

    private void OnBtnCloseClick(object sender, EventArgs e)
    {
      // Stops any test sound still playing, so it does not outlive the form.
      m_testMedia.Stop();
      Close();
    }

    private void OnBtnPopStartClick(object sender, EventArgs e)
    {
      int port;
      // A port box that fails to parse is skipped, so both the stored setting and the server keep
      // their previous port.
      if (int.TryParse(this.tbAdvPop3Port.Text, out port))
      {
        Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.Pop3Port = port;
        Pop3Server.Instance.Port = port;
      }
      if (int.TryParse(this.tbAdvSmtpPort.Text, out port))
      {
        Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.SmtpPort = port;
        Zaltavex.OutlookConnectorCommunication.SmtpServer.SmtpServer.Instance.Port = port;
      }

      // Stopping a running server and then starting it makes a newly set port take effect;
      // starting alone would leave a running server on its old port.
      if (Pop3Server.Instance.IsRunning)
        Pop3Server.Instance.Stop();

      if (Zaltavex.OutlookConnectorCommunication.SmtpServer.SmtpServer.Instance.IsRunning)
        Zaltavex.OutlookConnectorCommunication.SmtpServer.SmtpServer.Instance.Stop();

      Pop3Server.Instance.Start();
      Zaltavex.OutlookConnectorCommunication.SmtpServer.SmtpServer.Instance.Start();

      // The port boxes and Start button stay locked while the servers run; OnBtnPopStopClick
      // restores them.
      this.tbAdvPop3Port.Enabled = false;
      this.tbAdvSmtpPort.Enabled = false;
      this.btnAdvPopStart.Enabled = false;
      this.btnAdvPopStop.Enabled = true;
    }

    private void OnBtnPopStopClick(object sender, EventArgs e)
    {
      // Each server is stopped only if running, so this is harmless when the servers were never
      // started.
      if (Pop3Server.Instance.IsRunning)
        Pop3Server.Instance.Stop();

      if (Zaltavex.OutlookConnectorCommunication.SmtpServer.SmtpServer.Instance.IsRunning)
        Zaltavex.OutlookConnectorCommunication.SmtpServer.SmtpServer.Instance.Stop();

      this.tbAdvPop3Port.Enabled = true;
      this.tbAdvSmtpPort.Enabled = true;
      this.btnAdvPopStart.Enabled = true;
      this.btnAdvPopStop.Enabled = false;
    }

    private void OnBtnOpenRulesDialogClick(object sender, EventArgs e)
    {
      // Passes the stored language, install date and install location straight from the settings
      // singleton.
      DeployOutlookAddIn.ZaltavexPlugin.OpenRulesDialog(Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.Language,
        Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.InstallDate,
        Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.InstallLocation);
    }

    private void OnCbAdvThresholdForDownloadSelectedIndexChanged(object sender, EventArgs e)
    {
      int index = this.cbAdvThresholdForDownload.SelectedIndex;

      switch (index)
      {
        // Index 0 is the only choice that lets the user edit the threshold. A stored multiplier of
        // 0 is replaced by MessageSyncThresholdMultiplierDefault, so the box never opens showing
        // 0.
        case 0:
          this.tbAdvThresholdForFullDownload.Enabled = true;
          double multiplier = Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.MessageSyncThresholdMultiplier;
          if (multiplier == 0)
            multiplier = Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.MessageSyncThresholdMultiplierDefault;
          this.tbAdvThresholdForFullDownload.Text = ((decimal)multiplier).ToString();
          this.cbSubDownloadFilesFully.Enabled = true;
          this.cbAdvApplyThreshold.Enabled = true;
          break;
        // Index 1 clears and locks the threshold and also unchecks cbAdvApplyThreshold.
        // Downloading files fully stays available.
        case 1:
          this.tbAdvThresholdForFullDownload.Enabled = false;
          this.tbAdvThresholdForFullDownload.Text = "0";
          this.cbSubDownloadFilesFully.Enabled = true;
          this.cbAdvApplyThreshold.Enabled = false;
          this.cbAdvApplyThreshold.Checked = false;
          break;
        // Index 2 clears and locks the threshold and unchecks cbSubDownloadFilesFully.
        // cbAdvApplyThreshold is left enabled.
        case 2:
          this.tbAdvThresholdForFullDownload.Enabled = false;
          this.tbAdvThresholdForFullDownload.Text = "0";
          this.cbSubDownloadFilesFully.Enabled = false;
          this.cbSubDownloadFilesFully.Checked = false;
          this.cbAdvApplyThreshold.Enabled = true;
          break;
      }
    }

    private void OnCbSubUseOutlookSyncTimeCheckedChanged(object sender, EventArgs e)
    {
      // The interval boxes and their labels are shown only while the Outlook sync time is not
      // used.
      this.tbSubSynchronizeInterval.Visible = !this.cbSubUseOutlookSyncTime.Checked;
      this.lbSubSyncFolders.Visible = !this.cbSubUseOutlookSyncTime.Checked;
      this.tbSubNonDefaultSynchronizeInterval.Visible = !this.cbSubUseOutlookSyncTime.Checked;
      this.lbSubSyncNonDefaultFolders.Visible = !this.cbSubUseOutlookSyncTime.Checked;
    }

    private void OnBtnPrepareClick(object sender, EventArgs e)
    {
      using (var openDialog = new FolderBrowserDialog())
      {
        if (openDialog.ShowDialog() == DialogResult.OK)
        {
          string sDir = openDialog.SelectedPath;
          progressBar.Visible = true;

          //Disable logging while generating
          Logger.Instance.Enabled = false;
          Logger.Instance.Close();
          this.Enabled = false;

          //Compress log file in targetDir
          m_packer = new LogPacker(Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.ApplicationDataPath, 2, sDir);
          m_packer.LogPackerCompleted += OnLogPackerCompleted;
          m_packer.BeginLogPacker();
        }
      }
    }

    private void OnLogPackerCompleted(object sender, LogPacker.LogPackerAsyncCompletedEventArgs e)
    {
      // A null Error selects the success caption and a text naming m_packer.TargetFile; otherwise
      // the error caption and the exception message are shown.
      using (var form =
        new FormCustomMessageBox(
          Localizer.Instance.GetText(e.Error == null ? "SET_PREPARE_CONTENT_CAPTION" : "ERR_ERROR"),
          e.Error == null ? Tools.SafeStringFormat(Localizer.Instance.GetText("SET_PREPARE_CONTENT_TEXT"), m_packer.TargetFile) : e.Error.Message))
      {
        form.ShowDialog();
      }

      //Enable logging
      Logger.Instance.Open();
      Logger.Instance.Enabled = true;
      progressBar.Visible = false;
      this.Enabled = true;
    }

    private void OnDeleteLogsCheckedChanged(object sender, EventArgs e)
    {
      this.tbDeleteLogs.Enabled = this.cbDeleteLogs.Checked;
    }

    private void OnBtnSelectSoundClick(object sender, EventArgs e)
    {
      using (var dialog = new OpenFileDialog())
      {
        // The localized label is joined with the "*.wav" pattern, so only WAV files are offered.
        dialog.Filter = Tools.SafeStringFormat("{0} (*.wav)|*.wav", Localizer.Instance.GetText("SET_APP_SOUNDFILEFILTER"));
        dialog.CheckFileExists = true;
        dialog.CheckPathExists = true;
        dialog.Multiselect = false;

        if (dialog.ShowDialog() == DialogResult.OK)
          this.tbNewMailSoundPath.Text = dialog.FileName;
      }
    }

    private void OnDisplayNotificationCheckedChanged(object sender, EventArgs e)
    {
      this.tbNewMailNotificationDelay.Enabled = this.cbNewMailShowNotification.Checked;
    }

    private void OnPlaySoundCheckedChanged(object sender, EventArgs e)
    {
      // The custom path box and its Browse button are usable only when a sound is played and the
      // default sound is not chosen.
      if (cbNewMailPlaySound.Checked)
      {
        tbNewMailSoundPath.Enabled = !cbNewMailPlayDefault.Checked;
        btnSelectSound.Enabled = !cbNewMailPlayDefault.Checked;
      }
      else
      {
        tbNewMailSoundPath.Enabled = false;
        btnSelectSound.Enabled = false;
      }

      btnTestSound.Enabled = cbNewMailPlaySound.Checked;
      cbNewMailPlayDefault.Enabled = cbNewMailPlaySound.Checked;
    }

    private void OnBtnTestSoundClick(object sender, EventArgs e)
    {
      // m_currentlyPlaying makes this button a toggle: a click while playing stops the sound and
      // restores the caption.
      if (m_currentlyPlaying)
      {
          btnTestSound.Text = Localizer.Instance.GetText("SET_APP_BTN_TESTSOUND");
        m_testMedia.Stop();
        m_currentlyPlaying = false;
      }
      else
      {
        btnTestSound.Text = Localizer.Instance.GetText("SET_APP_BTN_TESTSOUNDPLAYING");
        // The default sound path is built by joining InstallLocationBackslash and
        // DefaultSoundFile. Passing this.Handle lets the player post messages to this form, which
        // WndProc handles.
        if (cbNewMailPlayDefault.Checked)
          m_testMedia.Play(String.Format("{0}{1}", Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.InstallLocationBackslash, Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.DefaultSoundFile), this.Handle);
        else
          m_testMedia.Play(this.tbNewMailSoundPath.Text, this.Handle);
        m_currentlyPlaying = true;
      }
    }

    #region MediaInterfaceControl windows message handler

    /// <summary>
    /// Windows message callback.
    /// </summary>
    /// <param name="m">Message received.</param>
    protected override void WndProc(ref Message m)
    {
      // Message 953 gets the same reset as the stop branch of OnBtnTestSoundClick: caption
      // restored, player stopped, flag cleared. Every other message goes to the base handler
      // unchanged.
      if (m.Msg == 953)
      {
        btnTestSound.Text = Localizer.Instance.GetText("SET_APP_BTN_TESTSOUND");
        m_testMedia.Stop();
        m_currentlyPlaying = false;
      }
      // Allow normal processing to happen
      base.WndProc(ref m);
    }
    #endregion

    #endregion Event handlers

    /// <summary>
    /// Applies only the default-sound rule; OnPlaySoundCheckedChanged also accounts for whether a
    /// sound is played at all.
    /// </summary>
    private void OnNewMailPlayDefaultCheckedChanged(object sender, EventArgs e)
    {
      tbNewMailSoundPath.Enabled = !cbNewMailPlayDefault.Checked;
      btnSelectSound.Enabled = !cbNewMailPlayDefault.Checked;
    }

    private void cbHandleReadReceipts_CheckedChanged(object sender, EventArgs e)
    {
      this.btnReadReceiptContent.Enabled = this.cbHandleReadReceipts.Checked;
      this.comboReadReceiptSendingMethod.Enabled = this.cbHandleReadReceipts.Checked;
    }

    private void btnReadReceiptContent_Click(object sender, EventArgs e)
    {
      // The edited text replaces m_readReceiptText only when the dialog returns OK; cancelling
      // keeps the previous text.
      using (DeployOutlookAddIn.Forms.FormEditReadReceipt form = new DeployOutlookAddIn.Forms.FormEditReadReceipt(m_readReceiptText))
      {
        if (form.ShowDialog() == DialogResult.OK)
          m_readReceiptText = form.ReadReceiptText;
      }
    }

    private void OnBtnCheckForUpdatesClick(object sender, EventArgs e)
    {
      // Passes true to the update check.
      UpdateManager.Instance.CheckForUpdates(true);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // Clearing m_sectionEntered before Monitor.Exit means a repeated close cannot exit the lock
      // twice; Monitor.Exit throws SynchronizationLockException when the lock is not held.
      if (m_sectionEntered)
      {
        m_sectionEntered = false;
        Monitor.Exit(Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.CriticalSection);
      }

      base.OnClosing(e);
    }

    private void comboAuthenticationType_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Index 0 is the only selection that enables the user name, password, remember-password and
      // change-password controls.
      if (this.comboAuthenticationType.SelectedIndex == 0)
      {
        this.tbLogCredUsername.Enabled = true;
        this.tbLogCredPassword.Enabled = true;
        this.cbLogCredRememberPassword.Enabled = true;
        this.btnChangePassword.Enabled = true;
      }
      else
      {
        this.tbLogCredUsername.Enabled = false;
        this.tbLogCredPassword.Enabled = false;
        this.cbLogCredRememberPassword.Enabled = false;
        this.btnChangePassword.Enabled = false;
      }
    }
    private void comboLineSecurityLevel_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Index 2 loads m_securePort and every other level loads m_plainPort. The port box is
      // rewritten on each change, overwriting any port typed before.
      if (this.comboLineSecurityLevel.SelectedIndex == 2)
      {
        this.tbLogCredPort.Text = m_securePort.ToString();
      }
      else
      {
        this.tbLogCredPort.Text = m_plainPort.ToString();
      }

    }

    private void comboSmtpLineSecurityLevel_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Follows the same rule as the POP line security combo, using the SMTP secure and plain
      // ports.
      if (this.comboSmtpLineSecurityLevel.SelectedIndex == 2)
      {
        this.tbLogCredSmtpPort.Text = m_smtpSecurePort.ToString();
      }
      else
      {
        this.tbLogCredSmtpPort.Text = m_smtpPlainPort.ToString();
      }
    }

    private void OnBtnCertificateManagerClick(object sender, EventArgs e)
    {
      using (var form = new DeployOutlookAddIn.Forms.FormCertificateManager(CertificateManager.Instance))
      {
        form.ShowDialog();
      }
    }

    private void OnBtnChangePasswordClick(object sender, EventArgs e)
    {
      using (var form = new DeployOutlookAddIn.Forms.FormChangePassword())
      {
        form.ShowDialog();
        // Nothing is stored unless the dialog reports a change. The new password is saved to the
        // settings, mirrored into the password box and then persisted. The SMTP password is
        // updated through m_syncerCore only when the dialog asks for it.
        if (form.PasswordChanged)
        {
          var newPassword = form.NewPassword;
          Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.Password = newPassword;
          this.tbLogCredPassword.Text = newPassword;
          Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.Save();
          if (form.ChangeSmtp)
            this.m_syncerCore.ChangeSmtpPassword(newPassword);
        }
      }
    }

    #region Textbox controls handler
    private void tbInt_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Control characters such as Backspace pass through, and any non-digit is swallowed.
      if(!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar))
      {
        e.Handled = true;
      }
    }

    private void tbDecimal_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && e.KeyChar != m_decimalSeparator)
      {
        e.Handled = true;
      }
      // A separator is rejected when the box already contains one. For example, with "1.5" in the
      // box, typing the separator again leaves "1.5".
      if (e.KeyChar == m_decimalSeparator && (sender as TextBox).Text.IndexOf(m_decimalSeparator) > -1)
      {
        e.Handled = true;
      }
    }

    private void tbPort_TextChanged(object sender, EventArgs e)
    {
      // An empty or unparsable text, or one below 1, becomes "1". Setting Text raises TextChanged
      // again, which then parses 1 and stops. Likewise "70000" is clamped to "65535".
      if(!int.TryParse((sender as TextBox).Text, out var portNumber) || portNumber < 1)
      {
        (sender as TextBox).Text = "1";
        return;
      }
      if(portNumber > UInt16.MaxValue)
      {
        (sender as TextBox).Text = UInt16.MaxValue.ToString();
      }
    }

    private void tbNotEmpty_TextChanged(object sender, EventArgs e)
    {
      // Keeps the box from ever being empty by writing "0" back.
      if(String.IsNullOrEmpty((sender as TextBox).Text))
      {
        (sender as TextBox).Text = "0";
      }
    }

    #endregion
    #region Component Designer generated code

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      // Disposes designer components only on an explicit Dispose, not when called from a
      // finalizer.
      if( disposing && ( components != null ) )
        components.Dispose();

      base.Dispose( disposing );
    }
    #endregion Component Designer generated code
  }
}
