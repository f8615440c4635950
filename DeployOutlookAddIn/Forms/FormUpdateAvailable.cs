/*
 * Offers a newer version and reports, through Result, which of three buttons closed the window.
 * Callers construct the form, call Initialize with the current and new versions, show it and then
 * read Result. Initialize resets the choice and relocalizes, so the same instance can be shown
 * again. Each click handler stores its choice before calling Close, so Result is already set when
 * the window closes. No CancelButton is set, so closing from the title bar leaves Result as
 * NotSet.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Offers a newer version of the connector: download it, be reminded later or dismiss it.
    /// </summary>
    public class FormUpdateAvailable : Form
    {
        /// <summary>
        /// Choice of the user.
        /// </summary>
        public enum UpdateResult
        {
            /// <summary>
            /// NotSet is 0, the default value of the enum, so an UpdateResult that was never
            /// assigned also reads as no choice.
            /// </summary>
            NotSet = 0,
            Dismiss = 1,
            Download = 2,
            RemindLater = 3,
        }

        private UpdateResult m_result = UpdateResult.NotSet;

        /// <summary>
        /// Choice of the user; NotSet when the window was closed without one.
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
        private Button btnDownload;
        private Button btnRemindLater;
        private Button btnDismiss;

        public FormUpdateAvailable()
        {
            InitializeComponent();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        /// <summary>
        /// Prepares the window for the offered version.
        /// </summary>
        public void Initialize(string currentVersion, string newVersion)
        {
            m_result = UpdateResult.NotSet;
            // Localization runs here rather than in the constructor, so the caption and button
            // texts keep their designer values until Initialize is called.
            Localize();
            // newVersion is passed before currentVersion, so the template's first placeholder
            // receives the new version and its second the current one. For example, "{0} replaces
            // {1}" with "2.1" and "2.0" gives "2.1 replaces 2.0".
            lbText.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("UPDATE_AVAILABLE_TEXT"), newVersion, currentVersion);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("UPDATE_AVAILABLE_CAPTION"));
            btnDownload.Text = Localizer.Instance.GetText("UPDATE_BTN_DOWNLOAD");
            btnRemindLater.Text = Localizer.Instance.GetText("UPDATE_BTN_REMIND_LATER");
            btnDismiss.Text = Localizer.Instance.GetText("UPDATE_BTN_DISMISS");
        }

        private void OnBtnDownloadClick(object sender, EventArgs e)
        {
            m_result = UpdateResult.Download;
            Close();
        }

        private void OnBtnRemindLaterClick(object sender, EventArgs e)
        {
            m_result = UpdateResult.RemindLater;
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
            this.btnDownload = new Button();
            this.btnRemindLater = new Button();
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
            this.flpButtons.Controls.Add(this.btnRemindLater);
            this.flpButtons.Controls.Add(this.btnDownload);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.WrapContents = false;
            this.flpButtons.TabIndex = 1;
            // 
            // btnDownload
            // 
            this.btnDownload.AutoSize = true;
            this.btnDownload.MinimumSize = new Size(90, 23);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.TabIndex = 0;
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new EventHandler(this.OnBtnDownloadClick);
            // 
            // btnRemindLater
            // 
            this.btnRemindLater.AutoSize = true;
            this.btnRemindLater.MinimumSize = new Size(90, 23);
            this.btnRemindLater.Name = "btnRemindLater";
            this.btnRemindLater.TabIndex = 1;
            this.btnRemindLater.UseVisualStyleBackColor = true;
            this.btnRemindLater.Click += new EventHandler(this.OnBtnRemindLaterClick);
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
            // FormUpdateAvailable
            // 
            this.AcceptButton = this.btnDownload;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpdateAvailable";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormUpdateAvailable";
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
