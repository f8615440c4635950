using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace OutlookConnector.Forms
{
    /// <summary>
    /// Asks the user a question; Yes gives DialogResult.OK, No gives DialogResult.Cancel. With okOnly it only informs and has a single OK button.
    /// </summary>
    public class FormAskQuestion : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pbIcon;
        private Label lbText;
        private FlowLayoutPanel flpButtons;
        private Button btnYes;
        private Button btnNo;

        public FormAskQuestion(string caption, string message)
            : this(caption, message, false)
        {
        }

        public FormAskQuestion(string caption, string message, bool okOnly)
        {
            InitializeComponent();
            // Must run before the okOnly branch, which overwrites the Yes text with OK.
            Localize();
            Text = caption;
            lbText.Text = message;
            if (okOnly)
            {
                btnYes.Text = Localizer.Instance.GetText("FRM_BTN_OK");
                btnNo.Visible = false;
                // With No hidden, Escape maps to the Yes button, so it also closes with
                // DialogResult.OK.
                CancelButton = btnYes;
                // Replaces the question icon set in InitializeComponent.
                pbIcon.Image = SystemIcons.Information.ToBitmap();
            }
            this.Icon = DeployOutlookAddIn.Core.Images.ImageProvider.GetSyncIcon(DeployOutlookAddIn.Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            btnYes.Text = Localizer.Instance.GetText("FRM_BTN_YES");
            btnNo.Text = Localizer.Instance.GetText("FRM_BTN_NO");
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
            this.btnYes = new Button();
            this.btnNo = new Button();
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
            this.flpButtons.Controls.Add(this.btnNo);
            this.flpButtons.Controls.Add(this.btnYes);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.WrapContents = false;
            this.flpButtons.TabIndex = 1;
            // 
            // btnYes
            // 
            this.btnYes.DialogResult = DialogResult.OK;
            this.btnYes.AutoSize = true;
            this.btnYes.MinimumSize = new Size(90, 23);
            this.btnYes.Name = "btnYes";
            this.btnYes.TabIndex = 0;
            this.btnYes.UseVisualStyleBackColor = true;
            // 
            // btnNo
            // 
            this.btnNo.DialogResult = DialogResult.Cancel;
            this.btnNo.AutoSize = true;
            this.btnNo.MinimumSize = new Size(90, 23);
            this.btnNo.Name = "btnNo";
            this.btnNo.TabIndex = 1;
            this.btnNo.UseVisualStyleBackColor = true;
            // 
            // FormAskQuestion
            // 
            this.AcceptButton = this.btnYes;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnNo;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAskQuestion";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormAskQuestion";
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
