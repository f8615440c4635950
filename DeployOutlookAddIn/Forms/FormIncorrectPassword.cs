/*
 * Asks the user to re-enter a password after the server refused it and stores the new value in
 * ConnectorSettings. Callers invoke Localize for the fixed texts and Initialize before each
 * showing, because the constructor sets neither. OK rejects an empty password, saves the entry and
 * returns DialogResult.OK. Both Cancel and Work offline return DialogResult.Cancel, and only the
 * WorkOffline flag tells them apart.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Controls;
using Setup.Core;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorStorage;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Asks for the password again after the server refused it; the user can also switch Outlook to offline work.
    /// </summary>
    public class FormIncorrectPassword : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbText;
        private TableLayoutPanel tableLayoutPanel2;
        private Label lbPassword;
        private CustomTextBox tbPassword;
        private FlowLayoutPanel flpButtons;
        private Button btnOk;
        private Button btnWorkOffline;
        private Button btnCancel;

        /// <summary>
        /// The user chose to work offline.
        /// </summary>
        public bool WorkOffline { get; private set; }

        /// <summary>
        /// Localize is not called here, so the caption and button texts keep their designer values
        /// until a caller invokes it; the buttons have no designer text.
        /// </summary>
        public FormIncorrectPassword()
        {
            InitializeComponent();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        /// <summary>
        /// Prepares the window before it is shown.
        /// </summary>
        public void Initialize()
        {
            // The flag, the password box and its error are reset on every showing, so a reused
            // instance carries over nothing from an earlier run.
            WorkOffline = false;
            tbPassword.Text = string.Empty;
            tbPassword.HideError();
            // The localized template is filled with the stored user name and host name, so the
            // message names the account that was refused.
            lbText.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("IP_TEXT"), ConnectorSettings.Instance.Username, ConnectorSettings.Instance.Hostname);
        }

        public void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("IP_CAPTION"));
            lbPassword.Text = Tools.Colon(Localizer.Instance.GetText("SET_PASSWORD"));
            btnOk.Text = Localizer.Instance.GetText("FRM_BTN_OK");
            btnWorkOffline.Text = Localizer.Instance.GetText("CC_WORK_OFFLINE");
            btnCancel.Text = Localizer.Instance.GetText("FRM_BTN_CANCEL");
        }

        private void OnBtnOkClick(object sender, EventArgs e)
        {
            // An empty password keeps the dialog open and shows an error under the box.
            if (string.IsNullOrEmpty(tbPassword.Text))
            {
                tbPassword.ShowError(Localizer.Instance.GetText("FRM_CHANGEPASS_CANNOT_BE_EMPTY"));
                return;
            }

            // If saving fails, the error is only logged and the dialog still returns OK, so the
            // result alone does not show whether the password was stored.
            try
            {
                ConnectorSettings.Instance.Password = tbPassword.Text;
                ConnectorSettings.Instance.Save();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to store the new password: {0}", ex.Message));
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnBtnWorkOfflineClick(object sender, EventArgs e)
        {
            WorkOffline = true;
            // This returns the same result as the Cancel button, so callers must read WorkOffline
            // to see which button closed the dialog.
            DialogResult = DialogResult.Cancel;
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
            this.lbText = new Label();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lbPassword = new Label();
            this.tbPassword = new CustomTextBox();
            this.flpButtons = new FlowLayoutPanel();
            this.btnOk = new Button();
            this.btnWorkOffline = new Button();
            this.btnCancel = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lbText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flpButtons, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbText
            // 
            this.lbText.Dock = DockStyle.Fill;
            this.lbText.Margin = new Padding(3, 6, 3, 3);
            this.lbText.Name = "lbText";
            this.lbText.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.lbPassword, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tbPassword, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Margin = new Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // lbPassword
            // 
            this.lbPassword.Anchor = AnchorStyles.Left;
            this.lbPassword.AutoSize = true;
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.TabIndex = 0;
            // 
            // tbPassword
            // 
            this.tbPassword.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.TabIndex = 1;
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // flpButtons
            // 
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btnWorkOffline);
            this.flpButtons.Controls.Add(this.btnOk);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Margin = new Padding(0);
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.TabIndex = 2;
            // 
            // btnOk
            // 
            this.btnOk.AutoSize = true;
            this.btnOk.MinimumSize = new Size(90, 23);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 0;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.OnBtnOkClick);
            // 
            // btnWorkOffline
            // 
            this.btnWorkOffline.AutoSize = true;
            this.btnWorkOffline.MinimumSize = new Size(90, 23);
            this.btnWorkOffline.Name = "btnWorkOffline";
            this.btnWorkOffline.TabIndex = 1;
            this.btnWorkOffline.UseVisualStyleBackColor = true;
            this.btnWorkOffline.Click += new EventHandler(this.OnBtnWorkOfflineClick);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.MinimumSize = new Size(90, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 2;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormIncorrectPassword
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(400, 160);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormIncorrectPassword";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormIncorrectPassword";
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.flpButtons.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
