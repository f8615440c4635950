/*
 * Shows a licence notice whose caption, text, buttons and icon depend on a mode string and a day
 * count. The shorter constructors chain to the four-argument one. It builds the layout, sets the
 * default OK and Cancel labels, then lets the switch override text, visibility and icon for the
 * mode. Any mode other than the three constants falls into the default branch, which formats the
 * caller's message into the not-verifiable text. The caller reads the outcome from DialogResult:
 * OK from btnOk, Cancel from btnCancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Licence notice: trial days left (Continue or Cancel; Cancel stops the connector), licence activated, deactivated or not verifiable.
    /// </summary>
    public class FormLicenseExpired : Form
    {
        /// <summary>
        /// The switch compares these strings exactly and case-sensitively, so "Trial" or a null
        /// mode takes the default branch.
        /// </summary>
        private const string c_modeTrial = "trial";
        private const string c_modeActivate = "activate";
        private const string c_modeDeactivate = "deactivate";

        /// <summary>
        /// Nothing in this class adds to this container, so it stays null and Dispose skips it.
        /// </summary>
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pbIcon;
        private Label lbText;
        private FlowLayoutPanel flpButtons;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// Chains with firstRun false and a null message, so in the default branch the text is
        /// formatted with null.
        /// </summary>
        public FormLicenseExpired(int daysLeft, string mode)
            : this(daysLeft, mode, false, null)
        {
        }

        public FormLicenseExpired(int daysLeft, string mode, bool firstRun)
            : this(daysLeft, mode, firstRun, null)
        {
        }

        /// <summary>
        /// Licence notice.
        /// </summary>
        /// <param name="daysLeft">Days left of the trial or licence.</param>
        /// <param name="mode">"trial", "activate", "deactivate" or "invalid".</param>
        /// <param name="firstRun">The trial notice is shown for the first time.</param>
        /// <param name="message">Reason why the licence could not be verified.</param>
        public FormLicenseExpired(int daysLeft, string mode, bool firstRun, string message)
        {
            // Localize writes to the buttons, so it must run after InitializeComponent. It must
            // also run before the switch, because the trial branch replaces the OK label with
            // Continue.
            InitializeComponent();
            Localize();

            switch (mode)
            {
                case c_modeTrial:
                    Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("LIC_TRIAL_CAPTION"));
                    // Zero or negative days counts as expired. With daysLeft 5 the days-left text
                    // gets 5 and the OK button reads Continue; with 0 or -3 the expired text is
                    // shown instead.
                    if (daysLeft > 0)
                    {
                        lbText.Text = Tools.SafeStringFormat(Localizer.Instance.GetText(firstRun ? "LIC_TRIAL_FIRST_RUN" : "LIC_TRIAL_DAYS_LEFT"), daysLeft);
                        btnOk.Text = Localizer.Instance.GetText("LIC_BTN_CONTINUE");
                    }
                    else
                    {
                        // nothing left to continue with: the only way out is Cancel
                        lbText.Text = Localizer.Instance.GetText("LIC_TRIAL_EXPIRED");
                        btnOk.Visible = false;
                        // AcceptButton still points at the hidden OK button from the designer, so
                        // Enter is moved to Cancel.
                        AcceptButton = btnCancel;
                        pbIcon.Image = SystemIcons.Warning.ToBitmap();
                    }
                    break;
                case c_modeActivate:
                    Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("LIC_ACTIVATED_CAPTION"));
                    lbText.Text = Localizer.Instance.GetText("LIC_ACTIVATED_TEXT");
                    // Activation only informs the user, so OK is the only visible button.
                    btnCancel.Visible = false;
                    break;
                case c_modeDeactivate:
                    Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("LIC_DEACTIVATED_CAPTION"));
                    lbText.Text = Localizer.Instance.GetText("LIC_DEACTIVATED_TEXT");
                    btnCancel.Visible = false;
                    break;
                default:
                    Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("LIC_INVALID_CAPTION"));
                    // The message is null when one of the shorter constructors was used.
                    lbText.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("LIC_INVALID_TEXT"), message);
                    btnCancel.Visible = false;
                    pbIcon.Image = SystemIcons.Warning.ToBitmap();
                    break;
            }
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        /// <summary>
        /// Sets only the generic button labels; the caption and text come from the mode switch.
        /// </summary>
        private void Localize()
        {
            btnOk.Text = Localizer.Instance.GetText("FRM_BTN_OK");
            btnCancel.Text = Localizer.Instance.GetText("FRM_BTN_CANCEL");
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.pbIcon = new PictureBox();
            this.lbText = new Label();
            this.flpButtons = new FlowLayoutPanel();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.pbIcon)).BeginInit();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.Controls.Add(this.pbIcon, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbText, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.flpButtons, 0, 1);
            this.tableLayoutPanel1.SetColumnSpan(this.flpButtons, 2);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // pbIcon
            // 
            this.pbIcon.Image = SystemIcons.Information.ToBitmap();
            this.pbIcon.Margin = new Padding(6);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new Size(32, 32);
            this.pbIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pbIcon.TabStop = false;
            // 
            // lbText
            // 
            this.lbText.AutoSize = true;
            this.lbText.Margin = new Padding(6, 6, 6, 12);
            this.lbText.MaximumSize = new Size(420, 0);
            this.lbText.MinimumSize = new Size(260, 0);
            this.lbText.Name = "lbText";
            this.lbText.TabIndex = 0;
            // 
            // flpButtons
            // 
            this.flpButtons.AutoSize = true;
            this.flpButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btnOk);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.WrapContents = false;
            this.flpButtons.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.AutoSize = true;
            this.btnOk.MinimumSize = new Size(90, 23);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 0;
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.AutoSize = true;
            this.btnCancel.MinimumSize = new Size(90, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 1;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormLicenseExpired
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLicenseExpired";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormLicenseExpired";
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)(this.pbIcon)).EndInit();
            this.flpButtons.ResumeLayout(false);
            this.flpButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
