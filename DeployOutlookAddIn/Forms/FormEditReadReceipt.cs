/*
 * Modal editor for the read receipt text. The constructor loads the given text into a multiline
 * box, with null becoming empty, and the caller reads ReadReceiptText after the dialog closes. OK
 * and Cancel only set DialogResult through their button properties, so the caller must check for
 * OK before using the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Edits the text of the read receipts the connector sends.
    /// </summary>
    public class FormEditReadReceipt : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbReadReceiptText;
        private TextBox tbReadReceiptText;
        private FlowLayoutPanel flpButtons;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// Text of the read receipts as edited by the user.
        /// </summary>
        public string ReadReceiptText
        {
            // Reads the text box directly, so it returns the edited text even after Cancel; the
            // form keeps no copy.
            get { return tbReadReceiptText.Text; }
        }

        public FormEditReadReceipt(string text)
        {
            InitializeComponent();
            Localize();
            tbReadReceiptText.Text = text ?? string.Empty;
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("RR_EDIT_CAPTION"));
            lbReadReceiptText.Text = Tools.Colon(Localizer.Instance.GetText("RR_EDIT_TEXT"));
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

        /// <summary>
        /// AcceptsReturn lets Enter insert new lines. The form sets no AcceptButton, so OK must be
        /// clicked.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lbReadReceiptText = new Label();
            this.tbReadReceiptText = new TextBox();
            this.flpButtons = new FlowLayoutPanel();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lbReadReceiptText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tbReadReceiptText, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flpButtons, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbReadReceiptText
            // 
            this.lbReadReceiptText.AutoSize = true;
            this.lbReadReceiptText.Margin = new Padding(3);
            this.lbReadReceiptText.Name = "lbReadReceiptText";
            this.lbReadReceiptText.TabIndex = 0;
            // 
            // tbReadReceiptText
            // 
            this.tbReadReceiptText.AcceptsReturn = true;
            this.tbReadReceiptText.Dock = DockStyle.Fill;
            this.tbReadReceiptText.Multiline = true;
            this.tbReadReceiptText.Name = "tbReadReceiptText";
            this.tbReadReceiptText.ScrollBars = ScrollBars.Vertical;
            this.tbReadReceiptText.TabIndex = 1;
            // 
            // flpButtons
            // 
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btnOk);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Margin = new Padding(0);
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.TabIndex = 2;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(90, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormEditReadReceipt
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(420, 260);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(320, 200);
            this.Name = "FormEditReadReceipt";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FormEditReadReceipt";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
