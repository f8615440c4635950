/*
 * Shows the read-only licence text with an accept box. The box drives both the Next button and
 * ValidatePage, and Next goes to the Folder page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace Setup.Forms.WizardPages
{
	/// <summary>
	/// Licence agreement; Next only once it is accepted
	/// </summary>
	public class PageLicense : Base.Page
	{
		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private TextBox tbLicense;
		private CheckBox cbAccept;

		public PageLicense()
		{
			InitializeComponent();
			m_caption = "License agreement ...";
		}

		public override void Init()
		{
			base.Init();
			// Next follows the checkbox on every visit, so a box already ticked keeps Next enabled
			// on return.
			m_btnNext = cbAccept.Checked;
		}

		public override void Next()
		{
			PageManager.Instance.SetCurrentPage(PageManager.Pages.Folder);
		}

		public override bool ValidatePage()
		{
			return cbAccept.Checked;
		}

		public override void Localize()
		{
			m_caption = Dots(Localizer.Instance.GetText("PL_CAPTION"));
			tbLicense.Text = Localizer.Instance.GetText("PL_LICENSE_TEXT");
			cbAccept.Text = Localizer.Instance.GetText("PL_ACCEPT");
		}

		private void OnCbAcceptCheckedChanged(object sender, EventArgs e)
		{
			// Toggles Next with the box while passing the current Back state through unchanged.
			ChangeButtons(cbAccept.Checked, m_btnBack);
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
			this.tbLicense = new TextBox();
			this.cbAccept = new CheckBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.tbLicense, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.cbAccept, 0, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
			this.tableLayoutPanel1.Size = new Size(513, 232);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// tbLicense
			// 
			this.tbLicense.BackColor = SystemColors.Window;
			this.tbLicense.Dock = DockStyle.Fill;
			this.tbLicense.Location = new Point(3, 3);
			this.tbLicense.Multiline = true;
			this.tbLicense.Name = "tbLicense";
			this.tbLicense.ReadOnly = true;
			this.tbLicense.ScrollBars = ScrollBars.Vertical;
			this.tbLicense.Size = new Size(507, 196);
			this.tbLicense.TabIndex = 1;
			this.tbLicense.TabStop = false;
			// 
			// cbAccept
			// 
			this.cbAccept.AutoSize = true;
			this.cbAccept.Anchor = AnchorStyles.Left;
			this.cbAccept.Location = new Point(3, 208);
			this.cbAccept.Name = "cbAccept";
			this.cbAccept.Size = new Size(200, 17);
			this.cbAccept.TabIndex = 0;
			this.cbAccept.Text = "I accept the license agreement";
			this.cbAccept.UseVisualStyleBackColor = true;
			this.cbAccept.CheckedChanged += new EventHandler(this.OnCbAcceptCheckedChanged);
			// 
			// PageLicense
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "PageLicense";
			this.Size = new Size(513, 232);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
