using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace OutlookConnector.Forms
{
    /// <summary>
    /// Message box of the add-in: a caption, a text and an OK button.
    /// </summary>
    public class FormCustomMessageBox : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbText;
        private FlowLayoutPanel flpButtons;
        private Button btnOk;

        public FormCustomMessageBox(string caption, string text)
        {
            InitializeComponent();
            Localize();
            Text = caption;
            lbText.Text = text;
            this.Icon = DeployOutlookAddIn.Core.Images.ImageProvider.GetSyncIcon(DeployOutlookAddIn.Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            btnOk.Text = Localizer.Instance.GetText("FRM_BTN_OK");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Ok is both accept and cancel button, so Enter and Escape both close with
        /// DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lbText = new Label();
            this.flpButtons = new FlowLayoutPanel();
            this.btnOk = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.Controls.Add(this.lbText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flpButtons, 0, 1);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.TabIndex = 0;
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
            this.flpButtons.Controls.Add(this.btnOk);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(90, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // FormCustomMessageBox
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
            this.Name = "FormCustomMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormCustomMessageBox";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
