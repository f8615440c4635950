/*
 * A wizard page that collects an email address, password and profile name, and can run an
 * asynchronous account discovery that fills in mail server settings. Every field is mirrored into
 * the shared Installer.Instance state: RefreshPage copies that state into the controls, and
 * CaptureStrings copies the controls back before discovery starts and before the page moves on.
 * Action starts the discovery and locks the form. OnSmartDiscoverCompleted unlocks it, stores the
 * discovered incoming, outgoing and, for groupware-only profiles, POP settings, and may ask about
 * license activation. Next then routes to the progress or profile page, and the two checkboxes
 * decide whether validation and the action flag apply.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;
using Setup.Core.EccrHandler;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;
using Setup.Controls;


namespace Setup.Forms.WizardPages
{
    public class PageSmartDiscover : Base.Page
    {
        /// <summary>
        /// Holds the discovery started by the most recent Action call.
        /// </summary>
        private SmartDiscover m_smartDiscover = null;
        /// <summary>
        /// Set only when a discovery returns details; once true, Next skips the profile page and
        /// goes to progress with manual configuration off. Nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool m_automaticConfig = false;
        /// <summary>
        /// Limits the profile-name suggestion in OnEmailAddressLeave to once per page instance, so
        /// a name the user later clears is not filled in again.
        /// </summary>
        private bool m_suggestionOffered = false;

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel5;
        private ProgressBar pbSmartDiscover;
        private TableLayoutPanel tableLayoutPanel2;
        private Label lbEmailAddress;
        private Label lbPassword;
        private CustomTextBox tbEmailAddress;
        private CustomTextBox tbPassword;
        private CheckBox cbSkipSmartDiscover;
        private Label lbProfileName;
        private CustomTextBox tbProfileName;
        private CheckBox cbGroupwareOnlyProfile;
        private CheckBox cbCreateProfile;

        public PageSmartDiscover()
        {
            InitializeComponent();
            // Starts as an action page; ChangeSmartDiscoverTab later recomputes this flag from the
            // two checkboxes.
            m_isAction = true;
            m_caption = "Outlook Sync login credentials ...";
            // Although hidden, its Checked value, loaded by RefreshPage from installer state,
            // still drives validation, routing and the action flag.
            cbCreateProfile.Visible = false;
        }

        public override void Init()
        {
            RefreshPage();
        }

        public override void RefreshPage()
        {
            // Text fields are set before the checkboxes, so when a Checked change raises
            // ChangeSmartDiscoverTab and its CaptureStrings, the captured text already matches the
            // installer state.
            tbProfileName.Text = Installer.Instance.OutlookProfile;
            tbEmailAddress.Text = Installer.Instance.EmailAddress;
            tbPassword.Text = Installer.Instance.InPassword;
            cbGroupwareOnlyProfile.Checked = Installer.Instance.GroupwareOnlyProfile;
            cbCreateProfile.Checked = Installer.Instance.CreateOutlookProfile;
            cbSkipSmartDiscover.Checked = Installer.Instance.ConfigureManually;
        }

        public override void Next()
        {
            // Captured first so the next page reads the latest input from installer state.
            CaptureStrings();

            if (m_automaticConfig)
            {
                // m_automaticConfig is true on this branch, so ConfigureManually always ends up
                // false here, overriding the skip checkbox value just captured.
                Installer.Instance.ConfigureManually = !m_automaticConfig;
                PageManager.Instance.SetCurrentPage(PageManager.Pages.Progress);
            }
            else if (cbCreateProfile.Checked)
                PageManager.Instance.SetCurrentPage(PageManager.Pages.Profile);
            else
                PageManager.Instance.SetCurrentPage(PageManager.Pages.Progress);
        }

        public override void Action()
        {
            // Capturing first makes the GroupwareOnlyProfile passed to the constructor match the
            // current checkbox.
            CaptureStrings();
            m_smartDiscover = new SmartDiscover(tbEmailAddress.Text, tbPassword.Text, Installer.Instance.GroupwareOnlyProfile, this);
            // refresh UI accordingly
            m_smartDiscover.SmartDiscoverCompleted += OnSmartDiscoverCompleted;
            // Started only after the handler is attached, so a completion raised before
            // BeginSmartDiscover returns is still handled.
            m_smartDiscover.BeginSmartDiscover();

            // The marquee bar, disabled buttons and disabled fields stay until
            // OnSmartDiscoverCompleted reverses them.
            pbSmartDiscover.Visible = true;
            ChangeButtons(false);
            EnableForm(false);
        }

        /// <summary>
        /// Re-enables the page, then branches on the error type: None with details stores the
        /// settings, None without details or TrustCertificate shows the failure dialog, and any
        /// other value changes nothing. OnActionCompleted is called in every case.
        /// </summary>
        private void OnSmartDiscoverCompleted(Object sender, SmartDiscover.SmartDiscoverAsyncCompletedEventArgs e)
        {
            RetryAction = false;

            pbSmartDiscover.Visible = false;
            ChangeButtons(true);
            EnableForm(true);

            switch (e.ErrorType)
            {
                case SmartDiscover.SmartDiscoverError.None:
                    {
                        if (e.DataPack.SmartDiscoverDetails != null)
                        {
                            Installer.Instance.InHostname = e.DataPack.SmartDiscoverDetails.IncomingServer;
                            Installer.Instance.InUsername = e.DataPack.SmartDiscoverDetails.IncomingLogin;
                            Installer.Instance.InPort = e.DataPack.SmartDiscoverDetails.IncomingPort;
                            // Incoming and outgoing SSL flags map to Ssl or None, while the POP
                            // flag below maps to Ssl or Default.
                            Installer.Instance.InLineSecurityLevel = e.DataPack.SmartDiscoverDetails.IncomingUseSsl ? Installer.LineSecurity.Ssl : Installer.LineSecurity.None;
                            // The outgoing password reuses the incoming password captured from the
                            // form.
                            Installer.Instance.OutPassword = Installer.Instance.InPassword;

                            Installer.Instance.OutHostname = e.DataPack.SmartDiscoverDetails.OutgoingServer;
                            Installer.Instance.OutUsername = e.DataPack.SmartDiscoverDetails.OutgoingLogin;
                            Installer.Instance.OutPort = e.DataPack.SmartDiscoverDetails.OutgoingPort;
                            Installer.Instance.OutLineSecurityLevel = e.DataPack.SmartDiscoverDetails.OutgoingUseSsl ? Installer.LineSecurity.Ssl : Installer.LineSecurity.None;

                            // POP values are written only for groupware-only profiles; otherwise
                            // any earlier Pop settings stay as they were.
                            if (Installer.Instance.GroupwareOnlyProfile)
                            {
                                Installer.Instance.PopHostname = e.DataPack.SmartDiscoverDetails.PopServer;
                                Installer.Instance.PopUsername = e.DataPack.SmartDiscoverDetails.PopLogin;
                                Installer.Instance.PopPort = e.DataPack.SmartDiscoverDetails.PopPort;
                                Installer.Instance.PopLineSecurityLevel = e.DataPack.SmartDiscoverDetails.PopUseSsl ? Installer.LineSecurity.Ssl : Installer.LineSecurity.Default;
                            }

                            // Replaces the typed address with the discovered one, so a later
                            // RefreshPage shows the discovered value.
                            Installer.Instance.EmailAddress = e.DataPack.SmartDiscoverDetails.EmailAddress;
                            Installer.Instance.DisplayName = e.DataPack.SmartDiscoverDetails.DisplayName;

                            // The license key is stored whenever discovery returns one; the user's
                            // answer only sets ActivateLicense.
                            if (e.DataPack.SmartDiscoverLicense != null)
                            {
                                Installer.Instance.LicenseKey = e.DataPack.SmartDiscoverLicense.LicenseKey;
                                AskLicenseActivation();
                            }

                            m_automaticConfig = true;
                        }
                        else
                            SmartDiscoverFailed();

                        break;
                    }

                case SmartDiscover.SmartDiscoverError.TrustCertificate:
                    SmartDiscoverFailed();
                    break;
            }

            OnActionCompleted();
        }

        /// <summary>
        /// The single-argument form also toggles both checkboxes.
        /// </summary>
        private void EnableForm(bool enabled)
        {
            EnableForm(enabled, true);
        }

        private void EnableForm(bool enabled, bool all)
        {
            tbEmailAddress.Enabled = enabled;
            tbPassword.Enabled = enabled;
            tbProfileName.Enabled = enabled;
            cbGroupwareOnlyProfile.Enabled = enabled;

            // ChangeSmartDiscoverTab passes false here so the checkboxes that control this toggle
            // stay usable and the fields can be turned back on.
            if (all)
            {
                cbSkipSmartDiscover.Enabled = enabled;
                cbCreateProfile.Enabled = enabled;
            }
        }

        /// <summary>
        /// Checks run only when a profile is to be created and discovery is not skipped. Each field
        /// reports its first failing check, but fields are checked independently, so several errors
        /// can show at once.
        /// </summary>
        public override bool ValidatePage()
        {
            bool valid = true;

            if ((!cbSkipSmartDiscover.Checked)&&(cbCreateProfile.Checked))
            {
                if (String.IsNullOrEmpty(tbEmailAddress.Text))
                {
                    tbEmailAddress.ShowError(Localizer.Instance.GetText("EMPTY_VALUE"));
                    valid = false;
                }
                else if (!RgxEmail.IsMatch(tbEmailAddress.Text))
                {
                    tbEmailAddress.ShowError(Localizer.Instance.GetText("INVALID_EMAIL"));
                    valid = false;
                }

                if (String.IsNullOrEmpty(tbPassword.Text))
                {
                    tbPassword.ShowError(Localizer.Instance.GetText("EMPTY_VALUE"));
                    valid = false;
                }

                if (String.IsNullOrEmpty(tbProfileName.Text))
                {
                    tbProfileName.ShowError(Localizer.Instance.GetText("EMPTY_VALUE"));
                    valid = false;
                }
                else if (Profile.ProfileExists(tbProfileName.Text))
                {
                    tbProfileName.ShowError(Localizer.Instance.GetText("PROFILE_ALREADYEXISTS"));
                    valid = false;
                }
                else if (!Tools.CheckProfileChars(tbProfileName.Text))
                {
                    tbProfileName.ShowError(Localizer.Instance.GetText("PROFILE_INVALIDCHARS"));
                    valid = false;
                }
            }
            return valid;
        }

        /// <summary>
        /// Replaces the constructor caption and the designer texts with localized strings.
        /// </summary>
        public override void Localize()
        {
            m_caption = Dots(Localizer.Instance.GetText("PSM_CAPTION"));
            lbEmailAddress.Text = Colon(Localizer.Instance.GetText("PSM_EMAIL"));
            lbPassword.Text = Colon(Localizer.Instance.GetText("PSM_PASSWORD"));
            lbProfileName.Text = Colon(Localizer.Instance.GetText("PP_PROFILE_NAME"));
            cbSkipSmartDiscover.Text = Localizer.Instance.GetText("PSM_SKIP_SMARTDISCOVER");
            cbGroupwareOnlyProfile.Text = Localizer.Instance.GetText("PP_GW_ONLY_PROFILE");
            cbCreateProfile.Text = Localizer.Instance.GetText("PP_CREATE_PROFILE");
        }

        /// <summary>
        /// Called before discovery, on Next and on each checkbox change, so the shared installer
        /// state follows the form.
        /// </summary>
        private void CaptureStrings()
        {
            Installer.Instance.EmailAddress = tbEmailAddress.Text;
            Installer.Instance.InPassword = tbPassword.Text;
            Installer.Instance.OutlookProfile = tbProfileName.Text;
            Installer.Instance.GroupwareOnlyProfile = cbGroupwareOnlyProfile.Checked;
            Installer.Instance.CreateOutlookProfile = cbCreateProfile.Checked;
            Installer.Instance.ConfigureManually = cbSkipSmartDiscover.Checked;
        }

        private void ChangeSmartDiscoverTab()
        {
            CaptureStrings();

            // For example, with skip checked the fields are disabled and the page stops being an
            // action page, whatever the create-profile box says.
            bool bEnable = (cbCreateProfile.Checked)&&(!cbSkipSmartDiscover.Checked);

            m_isAction = bEnable;

            EnableForm(bEnable, false);

            // Errors left by an earlier ValidatePage are cleared whenever the mode changes.
            tbEmailAddress.HideError();
            tbPassword.HideError();
            tbProfileName.HideError();
        }

        private void OnCbCreateProfileCheckedChanged(object sender, EventArgs e)
        {
            ChangeSmartDiscoverTab();
        }

        private void OnCbSkipSmartDiscoverCheckedChanged(object sender, EventArgs e)
        {
            ChangeSmartDiscoverTab();
        }

        private void AskLicenseActivation()
        {
            // Invoke blocks, so a call from another thread waits until the dialog is answered.
            if (InvokeRequired)
            {
                Invoke(new Action(() => this.AskLicenseActivation()));
                return;
            }

            using (FormAskQuestion ask = new FormAskQuestion(Localizer.Instance.GetText("ACT_LICENSE_CAPTION"), Localizer.Instance.GetText("ACT_LICENSE_TEXT")))
            {
                if (ask.ShowDialog() == DialogResult.OK)
                {
                    Installer.Instance.ActivateLicense = true;
                }
                else
                {
                    Installer.Instance.ActivateLicense = false;
                }
            }
        }

        private void SmartDiscoverFailed()
        {
            // Same marshalling as AskLicenseActivation; the dialog only informs and its result is
            // ignored.
            if (InvokeRequired)
            {
                Invoke(new Action(() => this.SmartDiscoverFailed()));
                return;
            }

            using (FormAskQuestion ask = new FormAskQuestion(Localizer.Instance.GetText("ACT_SMARTFAIL_CAPTION"), Localizer.Instance.GetText("ACT_SMARTFAIL_TEXT"), true))
            {
                ask.ShowDialog();
            }
        }

        /// <summary>
        /// Suggests a profile name once, only while discovery is not skipped, the address is valid
        /// and the profile field is empty.
        /// </summary>
        private void OnEmailAddressLeave(object sender, EventArgs e)
        {
            if (cbSkipSmartDiscover.Checked == false)
            {
                if (RgxEmail.IsMatch(tbEmailAddress.Text))
                {
                    if ((String.IsNullOrEmpty(tbProfileName.Text) == true) && (m_suggestionOffered == false))
                    {
                        // For an address X the first candidate is "X Outlook Sync".
                        String sDefaultProfile = String.Format("{0}Outlook Sync", (String.IsNullOrEmpty(tbEmailAddress.Text) == true) ? "" : String.Format("{0} ", tbEmailAddress.Text));
                        String sTmpProfile = sDefaultProfile;

                        // Tries the base name, then the base name with suffixes 1, 2 and so on,
                        // stopping at the first name not found; if all are taken it ends on the
                        // name with suffix 99.
                        for (int n = 1; n < 100; n++)
                        {
                            if (Profile.ProfileExists(sTmpProfile) == false)
                                break;
                            sTmpProfile = String.Format("{0} {1}", sDefaultProfile, n);
                        }

                        // Written to installer state as well as the text box, so it holds even
                        // before the next CaptureStrings.
                        Installer.Instance.OutlookProfile = sTmpProfile;
                        tbProfileName.Text = sTmpProfile;
                        m_suggestionOffered = true;
                    }
                }
                else
                    if (!String.IsNullOrEmpty(tbEmailAddress.Text))
                        tbEmailAddress.ShowError(Localizer.Instance.GetText("INVALID_EMAIL"));
            }
        }

        /// <summary>
        /// Disposes the designer container only when managed resources are being released, then
        /// defers to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a two-column grid of fields whose 50% rows above and below centre the block, with
        /// the hidden marquee bar in the bottom row, and wires the Leave and CheckedChanged
        /// handlers the page relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.pbSmartDiscover = new ProgressBar();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lbEmailAddress = new Label();
            this.lbPassword = new Label();
            this.tbEmailAddress = new CustomTextBox();
            this.tbPassword = new CustomTextBox();
            this.cbSkipSmartDiscover = new CheckBox();
            this.lbProfileName = new Label();
            this.tbProfileName = new CustomTextBox();
            this.cbGroupwareOnlyProfile = new CheckBox();
            this.cbCreateProfile = new CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel5, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(414, 365);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 1;
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel5.Controls.Add(this.pbSmartDiscover, 0, 0);
            this.tableLayoutPanel5.Dock = DockStyle.Fill;
            this.tableLayoutPanel5.Location = new Point(3, 333);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.Size = new Size(408, 29);
            this.tableLayoutPanel5.TabIndex = 2;
            // 
            // pbSmartDiscover
            // 
            this.pbSmartDiscover.Dock = DockStyle.Top;
            this.pbSmartDiscover.Location = new Point(3, 3);
            this.pbSmartDiscover.Name = "pbSmartDiscover";
            this.pbSmartDiscover.Size = new Size(402, 21);
            this.pbSmartDiscover.Style = ProgressBarStyle.Marquee;
            this.pbSmartDiscover.TabIndex = 1;
            this.pbSmartDiscover.Visible = false;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70F));
            this.tableLayoutPanel2.Controls.Add(this.lbEmailAddress, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.lbPassword, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.tbEmailAddress, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.tbPassword, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.cbSkipSmartDiscover, 1, 5);
            this.tableLayoutPanel2.Controls.Add(this.lbProfileName, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.tbProfileName, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.cbGroupwareOnlyProfile, 1, 4);
            this.tableLayoutPanel2.Controls.Add(this.cbCreateProfile, 1, 6);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 7;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new Size(408, 324);
            this.tableLayoutPanel2.TabIndex = 3;
            // 
            // lbEmailAddress
            // 
            this.lbEmailAddress.AutoSize = true;
            this.lbEmailAddress.Location = new Point(3, 90);
            this.lbEmailAddress.Margin = new Padding(3);
            this.lbEmailAddress.Name = "lbEmailAddress";
            this.lbEmailAddress.Size = new Size(75, 13);
            this.lbEmailAddress.TabIndex = 0;
            this.lbEmailAddress.Text = "Email address:";
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new Point(3, 120);
            this.lbPassword.Margin = new Padding(3);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new Size(56, 13);
            this.lbPassword.TabIndex = 1;
            this.lbPassword.Text = "Password:";
            // 
            // tbEmailAddress
            // 
            this.tbEmailAddress.Dock = DockStyle.Top;
            this.tbEmailAddress.Location = new Point(125, 90);
            this.tbEmailAddress.Name = "tbEmailAddress";
            this.tbEmailAddress.Size = new Size(280, 20);
            this.tbEmailAddress.TabIndex = 1;
            this.tbEmailAddress.Leave += new EventHandler(this.OnEmailAddressLeave);
            // 
            // tbPassword
            // 
            this.tbPassword.Dock = DockStyle.Top;
            this.tbPassword.Location = new Point(125, 120);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new Size(280, 20);
            this.tbPassword.TabIndex = 2;
            // 
            // cbSkipSmartDiscover
            // 
            this.cbSkipSmartDiscover.AutoSize = true;
            this.cbSkipSmartDiscover.Location = new Point(125, 210);
            this.cbSkipSmartDiscover.Name = "cbSkipSmartDiscover";
            this.cbSkipSmartDiscover.Size = new Size(122, 17);
            this.cbSkipSmartDiscover.TabIndex = 5;
            this.cbSkipSmartDiscover.Text = "Skip Smart Discover";
            this.cbSkipSmartDiscover.UseVisualStyleBackColor = true;
            this.cbSkipSmartDiscover.CheckedChanged += new EventHandler(this.OnCbSkipSmartDiscoverCheckedChanged);
            // 
            // lbProfileName
            // 
            this.lbProfileName.AutoSize = true;
            this.lbProfileName.Location = new Point(3, 150);
            this.lbProfileName.Margin = new Padding(3);
            this.lbProfileName.Name = "lbProfileName";
            this.lbProfileName.Size = new Size(39, 13);
            this.lbProfileName.TabIndex = 6;
            this.lbProfileName.Text = "Profile:";
            // 
            // tbProfileName
            // 
            this.tbProfileName.Dock = DockStyle.Top;
            this.tbProfileName.Location = new Point(125, 150);
            this.tbProfileName.Name = "tbProfileName";
            this.tbProfileName.Size = new Size(280, 20);
            this.tbProfileName.TabIndex = 3;
            // 
            // cbGroupwareOnlyProfile
            // 
            this.cbGroupwareOnlyProfile.AutoSize = true;
            this.cbGroupwareOnlyProfile.Location = new Point(125, 180);
            this.cbGroupwareOnlyProfile.Name = "cbGroupwareOnlyProfile";
            this.cbGroupwareOnlyProfile.Size = new Size(80, 17);
            this.cbGroupwareOnlyProfile.TabIndex = 4;
            this.cbGroupwareOnlyProfile.Text = "checkBox1";
            this.cbGroupwareOnlyProfile.UseVisualStyleBackColor = true;
            // 
            // cbCreateProfile
            // 
            this.cbCreateProfile.AutoSize = true;
            this.cbCreateProfile.Location = new Point(125, 240);
            this.cbCreateProfile.Name = "cbCreateProfile";
            this.cbCreateProfile.Size = new Size(80, 17);
            this.cbCreateProfile.TabIndex = 6;
            this.cbCreateProfile.Text = "checkBox1";
            this.cbCreateProfile.UseVisualStyleBackColor = true;
            this.cbCreateProfile.CheckedChanged += new EventHandler(this.OnCbCreateProfileCheckedChanged);
            // 
            // PageSmartDiscover
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "PageSmartDiscover";
            this.Size = new Size(414, 365);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
