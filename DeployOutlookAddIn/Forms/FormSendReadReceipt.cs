/*
 * Yes/No dialog asking whether to send a read receipt, with the sender and subject filled into a
 * localized template. Send returns Yes and answers Enter; Do not send returns No and answers
 * Escape. Closing with the title bar gives Cancel, so callers treat any result other than Yes as
 * not sending.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Asks whether to send the read receipt the sender of a message asked for; Send gives DialogResult.Yes.
    /// </summary>
    public class FormSendReadReceipt : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pbIcon;
        private Label lbText;
        private FlowLayoutPanel flpButtons;
        private Button btnSend;
        private Button btnDoNotSend;

        public FormSendReadReceipt(string from, string subject)
        {
            InitializeComponent();
            Localize();
            // Localize handles only the caption and buttons, so the body is set here. The sender
            // fills the first placeholder and the subject the second.
            lbText.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("RR_SEND_TEXT"), from, subject);
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("RR_SEND_CAPTION"));
            btnSend.Text = Localizer.Instance.GetText("RR_SEND_BTN_SEND");
            btnDoNotSend.Text = Localizer.Instance.GetText("RR_SEND_BTN_DONOT_SEND");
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
            this.btnSend = new Button();
            this.btnDoNotSend = new Button();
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
            this.pbIcon.Image = SystemIcons.Question.ToBitmap();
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
            this.flpButtons.Controls.Add(this.btnDoNotSend);
            this.flpButtons.Controls.Add(this.btnSend);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.WrapContents = false;
            this.flpButtons.TabIndex = 1;
            // 
            // btnSend
            // 
            this.btnSend.DialogResult = DialogResult.Yes;
            this.btnSend.AutoSize = true;
            this.btnSend.MinimumSize = new Size(90, 23);
            this.btnSend.Name = "btnSend";
            this.btnSend.TabIndex = 0;
            this.btnSend.UseVisualStyleBackColor = true;
            // 
            // btnDoNotSend
            // 
            this.btnDoNotSend.DialogResult = DialogResult.No;
            this.btnDoNotSend.AutoSize = true;
            this.btnDoNotSend.MinimumSize = new Size(90, 23);
            this.btnDoNotSend.Name = "btnDoNotSend";
            this.btnDoNotSend.TabIndex = 1;
            this.btnDoNotSend.UseVisualStyleBackColor = true;
            // 
            // FormSendReadReceipt
            // 
            this.AcceptButton = this.btnSend;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnDoNotSend;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSendReadReceipt";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormSendReadReceipt";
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
