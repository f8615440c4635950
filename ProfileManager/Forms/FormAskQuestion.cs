/*
 * Shows a modal dialog with a caption and a message, offering OK and Cancel, or OK alone when
 * infoOnly is set. The buttons carry DialogResult.OK and DialogResult.Cancel, so a click, Enter or
 * Escape sets the dialog result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace Setup.Forms
{
	/// <summary>
	/// Question (OK / Cancel) or information (OK only) of the setup
	/// </summary>
	public class FormAskQuestion : Form
	{
		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanel2;
		private Label lbText;
		private Button btnOk;
		private Button btnCancel;

		public FormAskQuestion(string caption, string text)
			: this(caption, text, false)
		{
		}

		public FormAskQuestion(string caption, string text, bool infoOnly)
		{
			InitializeComponent();

			this.Text = caption;
			lbText.Text = text;
			btnOk.Text = Localizer.Instance.GetText("BTN_OK");
			btnCancel.Text = Localizer.Instance.GetText("BTN_CANCEL");

			// In info mode Escape is routed to OK, so every way of closing returns
			// DialogResult.OK.
			if (infoOnly)
			{
				btnCancel.Visible = false;
				this.CancelButton = btnOk;
			}
		}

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
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.lbText = new Label();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.lbText, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
			this.tableLayoutPanel1.Size = new Size(384, 161);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lbText
			// 
			this.lbText.Dock = DockStyle.Fill;
			this.lbText.Location = new Point(3, 3);
			this.lbText.Margin = new Padding(10);
			this.lbText.Name = "lbText";
			this.lbText.Size = new Size(364, 106);
			this.lbText.TabIndex = 0;
			this.lbText.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 3;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
			this.tableLayoutPanel2.Controls.Add(this.btnOk, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnCancel, 2, 0);
			this.tableLayoutPanel2.Dock = DockStyle.Fill;
			this.tableLayoutPanel2.Location = new Point(3, 129);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new Size(378, 29);
			this.tableLayoutPanel2.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Dock = DockStyle.Top;
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(104, 23);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Dock = DockStyle.Top;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(104, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// FormAskQuestion
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(384, 161);
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAskQuestion";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
