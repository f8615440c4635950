/*
 * Lets the user choose between modifying an existing installation and uninstalling it. The first
 * Init records the mode the Installer detected. Modify is preselected and enabled unless that mode
 * is Uninstall. Next writes the chosen mode back to Installer.InitializeAs. Uninstall jumps
 * straight to the progress page, and any other choice goes on to the folder page. Localize labels
 * the texts according to the recorded mode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace Setup.Forms.WizardPages
{
	/// <summary>
	/// The connector is installed already: repair or update it (as the versions decide), or uninstall it
	/// </summary>
	public class PageReinstall : Base.Page
	{
		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private Label lbText;
		private RadioButton rbModify;
		private RadioButton rbUninstall;

		/// <summary>
		/// What the installer chose from the installed version
		/// </summary>
		private Installer.Initialization m_detected = Installer.Initialization.NotDetermined;

		public PageReinstall()
		{
			InitializeComponent();
			m_btnBack = false;
			m_caption = "Installed ...";
		}

		public override void Init()
		{
			// Only the first Init records the detected mode and sets the radio buttons, so later
			// calls keep both the user's choice and the original mode, even after Next has set
			// InitializeAs to Uninstall.
			if (m_detected == Installer.Initialization.NotDetermined)
			{
				m_detected = Installer.Instance.InitializeAs;
				rbModify.Checked = m_detected != Installer.Initialization.Uninstall;
				rbUninstall.Checked = !rbModify.Checked;
			}
			// When uninstall is the only detected option, the modify button stays visible but
			// cannot be chosen.
			rbModify.Enabled = m_detected != Installer.Initialization.Uninstall;

			base.Init();
		}

		public override void Next()
		{
			if (rbUninstall.Checked)
			{
				Installer.Instance.InitializeAs = Installer.Initialization.Uninstall;
				PageManager.Instance.SetCurrentPage(PageManager.Pages.Progress);
			}
			else
			{
				// Restores the detected mode, which undoes an Uninstall written by an earlier
				// Next.
				Installer.Instance.InitializeAs = m_detected;
				PageManager.Instance.SetCurrentPage(PageManager.Pages.Folder);
			}
		}

		public override void Localize()
		{
			m_caption = Dots(Localizer.Instance.GetText("PR_CAPTION"));
			switch (m_detected)
			{
				case Installer.Initialization.Update:
					lbText.Text = Localizer.Instance.GetText("PR_UPDATE_TEXT");
					rbModify.Text = Localizer.Instance.GetText("PR_UPDATE");
					break;
				// A detected Uninstall still labels the disabled modify button as repair.
				case Installer.Initialization.Uninstall:
					lbText.Text = Localizer.Instance.GetText("PR_UNINSTALL_TEXT");
					rbModify.Text = Localizer.Instance.GetText("PR_REPAIR");
					break;
				default:
					lbText.Text = Localizer.Instance.GetText("PR_REPAIR_TEXT");
					rbModify.Text = Localizer.Instance.GetText("PR_REPAIR");
					break;
			}
			rbUninstall.Text = Localizer.Instance.GetText("PR_UNINSTALL");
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
			this.lbText = new Label();
			this.rbModify = new RadioButton();
			this.rbUninstall = new RadioButton();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.lbText, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.rbModify, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.rbUninstall, 0, 3);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 5;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new Size(513, 232);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lbText
			// 
			this.lbText.Dock = DockStyle.Fill;
			this.lbText.Name = "lbText";
			this.lbText.TabIndex = 0;
			this.lbText.Text = "ZaltaVex Outlook Sync is installed already.";
			this.lbText.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// rbModify
			// 
			this.rbModify.Anchor = AnchorStyles.Left;
			this.rbModify.AutoSize = true;
			this.rbModify.Name = "rbModify";
			this.rbModify.Size = new Size(150, 17);
			this.rbModify.TabIndex = 1;
			this.rbModify.Text = "Repair";
			this.rbModify.UseVisualStyleBackColor = true;
			// 
			// rbUninstall
			// 
			this.rbUninstall.Anchor = AnchorStyles.Left;
			this.rbUninstall.AutoSize = true;
			this.rbUninstall.Name = "rbUninstall";
			this.rbUninstall.Size = new Size(150, 17);
			this.rbUninstall.TabIndex = 2;
			this.rbUninstall.Text = "Uninstall";
			this.rbUninstall.UseVisualStyleBackColor = true;
			// 
			// PageReinstall
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "PageReinstall";
			this.Size = new Size(513, 232);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
