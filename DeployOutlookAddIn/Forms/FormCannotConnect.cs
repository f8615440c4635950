/*
 * Shows a connection-failure dialog whose three buttons each close the form. Retry leaves
 * WorkOffline false, Work Offline sets it true, and Ignore sets a shared settings flag to ignore
 * connection issues. The constructor builds the controls, resets WorkOffline, then replaces the
 * designer placeholder texts with localized strings.
 */
namespace DeployOutlookAddIn.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FormCannotConnect : Form
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Label lbText;
        private TableLayoutPanel tableLayoutPanel4;
        private Button btnRetry;
        private Button btnWorkOffline;
        private Button btnIgnore;

        public bool WorkOffline { get; private set; }

        public FormCannotConnect()
        {
            InitializeComponent();

            Initialize();

            // Must follow InitializeComponent, which creates the controls Localize writes to.
            Localize();

            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        public void Initialize()
        {
            // Calling this before reusing the form clears an earlier Work Offline choice.
            WorkOffline = false;
        }

        void OnBtnRetryClick(object sender, EventArgs e)
        {
            Close();
        }

        void OnBtnWorkOfflineClick(object sender, EventArgs e)
        {
            WorkOffline = true;
            Close();
        }

        void OnBtnIgnoreClick(object sender, EventArgs e)
        {
            // This changes a shared setting rather than the form's state, so WorkOffline stays
            // false.
            Zaltavex.OutlookConnectorStorage.ConnectorSettings.Instance.IgnoreConnectionIssues = true;
            Close();
        }

        public void Localize()
        {
            // Joins the main window caption and the dialog caption with one space.
            Text = String.Format("{0} {1}", Setup.Core.Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Setup.Core.Localizer.Instance.GetText("CC_CAPTION"));
            lbText.Text = Setup.Core.Localizer.Instance.GetText("CC_TEXT");
            btnRetry.Text = Setup.Core.Localizer.Instance.GetText("CC_RETRY");
            btnWorkOffline.Text = Setup.Core.Localizer.Instance.GetText("CC_WORK_OFFLINE");
            btnIgnore.Text = Setup.Core.Localizer.Instance.GetText("CC_IGNORE");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The stretching first column pushes the buttons right, in Ignore, Work Offline, Retry
        /// order.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lbText = new Label();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.btnRetry = new Button();
            this.btnWorkOffline = new Button();
            this.btnIgnore = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel4, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.Size = new Size(355, 140);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.lbText, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new Size(349, 99);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // lbText
            // 
            this.lbText.AutoSize = true;
            this.lbText.Location = new Point(3, 3);
            this.lbText.Margin = new Padding(3);
            this.lbText.Name = "lbText";
            this.lbText.Size = new Size(322, 26);
            this.lbText.TabIndex = 1;
            this.lbText.Text = "Outlook Sync attempted to connect  to the target server but failed. Please review supplied settings.";
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 4;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel4.Controls.Add(this.btnRetry, 3, 0);
            this.tableLayoutPanel4.Controls.Add(this.btnWorkOffline, 2, 0);
            this.tableLayoutPanel4.Controls.Add(this.btnIgnore, 1, 0);
            this.tableLayoutPanel4.Dock = DockStyle.Fill;
            this.tableLayoutPanel4.Location = new Point(3, 108);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new Size(349, 29);
            this.tableLayoutPanel4.TabIndex = 1;
            // 
            // btnRetry
            // 
            this.btnRetry.Dock = DockStyle.Top;
            this.btnRetry.Location = new Point(252, 3);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.Size = new Size(94, 23);
            this.btnRetry.TabIndex = 0;
            this.btnRetry.Text = "Save";
            this.btnRetry.UseVisualStyleBackColor = true;
            this.btnRetry.Click += new EventHandler(this.OnBtnRetryClick);
            // 
            // btnWorkOffline
            // 
            this.btnWorkOffline.Dock = DockStyle.Top;
            this.btnWorkOffline.Location = new Point(152, 3);
            this.btnWorkOffline.Name = "btnWorkOffline";
            this.btnWorkOffline.Size = new Size(94, 23);
            this.btnWorkOffline.TabIndex = 1;
            this.btnWorkOffline.Text = "button1";
            this.btnWorkOffline.UseVisualStyleBackColor = true;
            this.btnWorkOffline.Click += new EventHandler(this.OnBtnWorkOfflineClick);
            // 
            // btnIgnore
            // 
            this.btnIgnore.Dock = DockStyle.Top;
            this.btnIgnore.Location = new Point(52, 3);
            this.btnIgnore.Name = "btnIgnore";
            this.btnIgnore.Size = new Size(94, 23);
            this.btnIgnore.TabIndex = 2;
            this.btnIgnore.Text = "button1";
            this.btnIgnore.UseVisualStyleBackColor = true;
            this.btnIgnore.Click += new EventHandler(this.OnBtnIgnoreClick);
            // 
            // FormCannotConnect
            // 
            this.AcceptButton = this.btnRetry;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(355, 140);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(371, 178);
            this.Name = "FormCannotConnect";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Outlook Sync Connection Problem";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

}
