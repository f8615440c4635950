/*
 * Shows a warning dialog with a bold header, a message and a single OK button, with all text
 * supplied by the caller. The constructor localizes first and then applies the arguments, so a
 * caller's caption replaces the localized window caption. Header and message are set exactly as
 * given, and Enter or Escape closes the dialog with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Warns about the server (wrong version, groupware unreachable) or the environment at startup.
    /// </summary>
    public class FormWrongServer : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pbIcon;
        private Label lbHeader;
        private Label lbText;
        private FlowLayoutPanel flpButtons;
        private Button btnOk;

        public FormWrongServer(string caption, string header, string message)
        {
            InitializeComponent();
            Localize();
            // Localize has already set Text, so skipping a null or empty caption keeps the
            // localized window caption instead of blanking the title bar.
            if (!string.IsNullOrEmpty(caption))
            {
                Text = caption;
            }
            lbHeader.Text = header;
            lbText.Text = message;
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            Text = Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION");
            btnOk.Text = Localizer.Instance.GetText("FRM_BTN_OK");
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
            this.lbHeader = new Label();
            this.lbText = new Label();
            this.flpButtons = new FlowLayoutPanel();
            this.btnOk = new Button();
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
            this.tableLayoutPanel1.Controls.Add(this.lbHeader, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbText, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.flpButtons, 0, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.flpButtons, 2);
            this.tableLayoutPanel1.SetRowSpan(this.pbIcon, 2);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // pbIcon
            // 
            this.pbIcon.Image = SystemIcons.Warning.ToBitmap();
            this.pbIcon.Margin = new Padding(6);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new Size(32, 32);
            this.pbIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pbIcon.TabStop = false;
            // 
            // lbHeader
            // 
            this.lbHeader.AutoSize = true;
            this.lbHeader.Font = new Font(this.Font, FontStyle.Bold);
            this.lbHeader.Margin = new Padding(6, 6, 6, 6);
            this.lbHeader.MaximumSize = new Size(420, 0);
            this.lbHeader.Name = "lbHeader";
            this.lbHeader.TabIndex = 0;
            // 
            // lbText
            // 
            this.lbText.AutoSize = true;
            this.lbText.Margin = new Padding(6, 6, 6, 12);
            this.lbText.MaximumSize = new Size(420, 0);
            this.lbText.MinimumSize = new Size(260, 0);
            this.lbText.Name = "lbText";
            this.lbText.TabIndex = 1;
            // 
            // flpButtons
            // 
            this.flpButtons.AutoSize = true;
            this.flpButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flpButtons.Controls.Add(this.btnOk);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.WrapContents = false;
            this.flpButtons.TabIndex = 2;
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
            // FormWrongServer
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnOk;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormWrongServer";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormWrongServer";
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
