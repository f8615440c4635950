/*
 * Reports a downloaded version that is ready to install and returns the user's choice through
 * Result. Callers construct it, call Initialize with the version, show it and then read Result.
 * Closing without a button leaves Cancel, the enum's first value. Escape also gives Cancel because
 * btnCancel is the CancelButton, and Enter picks Install. Initialize resets the choice and
 * relocalizes, so an instance can be reused.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Tells the user that a downloaded version is ready: install it now, later (cancel) or dismiss it.
    /// </summary>
    public class FormUpdateReady : Form
    {
        /// <summary>
        /// Choice of the user.
        /// </summary>
        public enum UpdateResult
        {
            /// <summary>
            /// Cancel has value 0, the enum's default. It serves both as the later button's choice
            /// and as the result when the window is closed any other way.
            /// </summary>
            Cancel,
            Install,
            Dismiss
        }

        private UpdateResult m_result = UpdateResult.Cancel;

        /// <summary>
        /// Choice of the user; Cancel when the window was closed without one.
        /// </summary>
        public UpdateResult Result
        {
            get { return m_result; }
        }

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pbIcon;
        private Label lbText;
        private FlowLayoutPanel flpButtons;
        private Button btnInstall;
        private Button btnCancel;
        private Button btnDismiss;

        public FormUpdateReady()
        {
            InitializeComponent();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        /// <summary>
        /// Prepares the window for the downloaded version.
        /// </summary>
        public void Initialize(string version)
        {
            // The reset to Cancel keeps a choice from an earlier showing from leaking into the
            // next one when the same instance is reused.
            m_result = UpdateResult.Cancel;
            Localize();
            lbText.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("UPDATE_READY_TEXT"), version);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("UPDATE_READY_CAPTION"));
            btnInstall.Text = Localizer.Instance.GetText("UPDATE_BTN_INSTALL");
            // The Cancel button carries the "later" text, so a Cancel result means the user chose
            // later, while Dismiss is a separate choice with its own button.
            btnCancel.Text = Localizer.Instance.GetText("UPDATE_BTN_LATER");
            btnDismiss.Text = Localizer.Instance.GetText("UPDATE_BTN_DISMISS");
        }

        private void OnBtnInstallClick(object sender, EventArgs e)
        {
            m_result = UpdateResult.Install;
            Close();
        }

        private void OnBtnCancelClick(object sender, EventArgs e)
        {
            m_result = UpdateResult.Cancel;
            Close();
        }

        private void OnBtnDismissClick(object sender, EventArgs e)
        {
            m_result = UpdateResult.Dismiss;
            Close();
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
            this.btnInstall = new Button();
            this.btnCancel = new Button();
            this.btnDismiss = new Button();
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
            this.flpButtons.Controls.Add(this.btnDismiss);
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btnInstall);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.WrapContents = false;
            this.flpButtons.TabIndex = 1;
            // 
            // btnInstall
            // 
            this.btnInstall.AutoSize = true;
            this.btnInstall.MinimumSize = new Size(90, 23);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.TabIndex = 0;
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new EventHandler(this.OnBtnInstallClick);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.MinimumSize = new Size(90, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 1;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.OnBtnCancelClick);
            // 
            // btnDismiss
            // 
            this.btnDismiss.AutoSize = true;
            this.btnDismiss.MinimumSize = new Size(90, 23);
            this.btnDismiss.Name = "btnDismiss";
            this.btnDismiss.TabIndex = 2;
            this.btnDismiss.UseVisualStyleBackColor = true;
            this.btnDismiss.Click += new EventHandler(this.OnBtnDismissClick);
            // 
            // FormUpdateReady
            // 
            this.AcceptButton = this.btnInstall;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpdateReady";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormUpdateReady";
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
