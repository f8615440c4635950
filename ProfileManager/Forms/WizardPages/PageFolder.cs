/*
 * Lets the user choose the install folder and, except for administrative installs, whether to
 * install for the current user or for all users. Init sets the radio buttons and the folder from
 * the shared Installer instance. Switching the type updates the installer's type and registry
 * location and resets the folder. The folder is stored on Next and SkipBack, and Next continues to
 * SmartDiscover for new installs and to Progress otherwise.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Setup.Controls;
using Setup.Core;

namespace Setup.Forms.WizardPages
{
	/// <summary>
	/// Install folder and for whom the connector is installed (only me / all users)
	/// </summary>
	public class PageFolder : Base.Page
	{
		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanel2;
		private Label lbOutlook;
		private RadioButton rbCurrentUser;
		private RadioButton rbLocalMachine;
		private Label lbFolder;
		private CustomTextBox tbFolder;
		private Button btnBrowse;

		public PageFolder()
		{
			InitializeComponent();
			m_caption = "Installation folder ...";
		}

		public override void Init()
		{
			base.Init();

			Installer.Initialization init = Installer.Instance.InitializeAs;
			bool newInstall = init == Installer.Initialization.NewInstall;

			rbCurrentUser.Visible = init != Installer.Initialization.AdministrativeInstall;
			rbLocalMachine.Visible = init != Installer.Initialization.AdministrativeInstall;
			rbCurrentUser.Enabled = newInstall;
			// Both choices are locked for any install other than a new one, and "all users" also
			// needs admin rights.
			rbLocalMachine.Enabled = newInstall && Installer.Instance.IsAdmin;
			// Checking here fires OnInstallationTypeCheckedChanged, which ignores disabled buttons
			// and an unchanged type, so re-checking the stored type changes nothing.
			rbLocalMachine.Checked = Installer.Instance.SelectedInstallationType == Setup.Enums.InstallationType.LocalMachine;
			rbCurrentUser.Checked = !rbLocalMachine.Checked;

			// An empty stored folder is replaced by the default path for the selected type before
			// it is shown.
			if (string.IsNullOrEmpty(Installer.Instance.SelectedFolder))
			{
				Installer.Instance.SelectedFolder = Installer.Instance.GetInstallationPath(Installer.Instance.SelectedInstallationType);
			}
			tbFolder.Text = Installer.Instance.SelectedFolder;
			tbFolder.HideError();
		}

		public override void Next()
		{
			CaptureSettings();

			if (Installer.Instance.InitializeAs == Installer.Initialization.NewInstall)
			{
				PageManager.Instance.SetCurrentPage(PageManager.Pages.SmartDiscover);
			}
			else
			{
				PageManager.Instance.SetCurrentPage(PageManager.Pages.Progress);
			}
		}

		public override bool SkipBack()
		{
			CaptureSettings();
			return base.SkipBack();
		}

		public override bool ValidatePage()
		{
			string folder = tbFolder.Text.Trim();
			if (string.IsNullOrEmpty(folder))
			{
				tbFolder.ShowError(Localizer.Instance.GetText("EMPTY_VALUE"));
				return false;
			}
			// Rejects relative paths, characters listed by Path.GetInvalidPathChars, and any '..'
			// anywhere in the text, even inside a name such as 'a..b'.
			if (!Path.IsPathRooted(folder) || folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || folder.Contains(".."))
			{
				tbFolder.ShowError(Localizer.Instance.GetText("PF_INVALID_FOLDER"));
				return false;
			}
			return true;
		}

		public override void Localize()
		{
			m_caption = Dots(Localizer.Instance.GetText("PF_CAPTION"));
			lbOutlook.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("PF_OUTLOOK"), Installer.Instance.DetectedOutlookTypeString);
			rbCurrentUser.Text = Localizer.Instance.GetText("PF_CURRENT_USER");
			rbLocalMachine.Text = Localizer.Instance.GetText("PF_LOCAL_MACHINE");
			lbFolder.Text = Colon(Localizer.Instance.GetText("PF_FOLDER"));
			btnBrowse.Text = Dots(Localizer.Instance.GetText("PF_BROWSE"));
		}

		private void CaptureSettings()
		{
			Installer.Instance.SelectedFolder = tbFolder.Text.Trim();
		}

		private void OnInstallationTypeCheckedChanged(object sender, EventArgs e)
		{
			RadioButton radioButton = (RadioButton)sender;
			// Unchecking the other button fires this handler too, so only the newly checked,
			// enabled button acts.
			if (!radioButton.Checked || !radioButton.Enabled)
			{
				return;
			}

			Setup.Enums.InstallationType installationType = (radioButton == rbLocalMachine) ? Setup.Enums.InstallationType.LocalMachine : Setup.Enums.InstallationType.CurrentUser;
			// Only a real change of type resets the folder to that type's default path, which also
			// replaces any folder the user typed.
			if (Installer.Instance.SelectedInstallationType != installationType)
			{
				Installer.Instance.SelectedInstallationType = installationType;
				Installer.Instance.RegistryLocation = (installationType == Setup.Enums.InstallationType.LocalMachine) ? RegistryOperations.Location.LocalMachine : RegistryOperations.Location.CurrentUser;
				tbFolder.Text = Installer.Instance.GetInstallationPath(installationType);
			}
		}

		private void OnBtnBrowseClick(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				// The dialog opens at the current text, and cancelling it leaves the text
				// unchanged.
				dialog.SelectedPath = tbFolder.Text;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					tbFolder.Text = dialog.SelectedPath;
				}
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
			this.lbOutlook = new Label();
			this.rbCurrentUser = new RadioButton();
			this.rbLocalMachine = new RadioButton();
			this.lbFolder = new Label();
			this.tbFolder = new CustomTextBox();
			this.btnBrowse = new Button();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.lbOutlook, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.rbCurrentUser, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.rbLocalMachine, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.lbFolder, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 5);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 7;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new Size(513, 232);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lbOutlook
			// 
			this.lbOutlook.Anchor = AnchorStyles.Left;
			this.lbOutlook.AutoSize = true;
			this.lbOutlook.Name = "lbOutlook";
			this.lbOutlook.Size = new Size(100, 13);
			this.lbOutlook.TabIndex = 0;
			this.lbOutlook.Text = "Outlook:";
			// 
			// rbCurrentUser
			// 
			this.rbCurrentUser.Anchor = AnchorStyles.Left;
			this.rbCurrentUser.AutoSize = true;
			this.rbCurrentUser.Name = "rbCurrentUser";
			this.rbCurrentUser.Size = new Size(150, 17);
			this.rbCurrentUser.TabIndex = 1;
			this.rbCurrentUser.Text = "Install only for me";
			this.rbCurrentUser.UseVisualStyleBackColor = true;
			this.rbCurrentUser.CheckedChanged += new EventHandler(this.OnInstallationTypeCheckedChanged);
			// 
			// rbLocalMachine
			// 
			this.rbLocalMachine.Anchor = AnchorStyles.Left;
			this.rbLocalMachine.AutoSize = true;
			this.rbLocalMachine.Name = "rbLocalMachine";
			this.rbLocalMachine.Size = new Size(150, 17);
			this.rbLocalMachine.TabIndex = 2;
			this.rbLocalMachine.Text = "Install for all users";
			this.rbLocalMachine.UseVisualStyleBackColor = true;
			this.rbLocalMachine.CheckedChanged += new EventHandler(this.OnInstallationTypeCheckedChanged);
			// 
			// lbFolder
			// 
			this.lbFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lbFolder.AutoSize = true;
			this.lbFolder.Name = "lbFolder";
			this.lbFolder.Size = new Size(100, 13);
			this.lbFolder.TabIndex = 3;
			this.lbFolder.Text = "Folder:";
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
			this.tableLayoutPanel2.Controls.Add(this.tbFolder, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnBrowse, 1, 0);
			this.tableLayoutPanel2.Dock = DockStyle.Fill;
			this.tableLayoutPanel2.Margin = new Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new Size(513, 32);
			this.tableLayoutPanel2.TabIndex = 4;
			// 
			// tbFolder
			// 
			this.tbFolder.Dock = DockStyle.Top;
			this.tbFolder.Name = "tbFolder";
			this.tbFolder.Size = new Size(397, 20);
			this.tbFolder.TabIndex = 0;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Dock = DockStyle.Top;
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new Size(104, 23);
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Text = "Browse ...";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new EventHandler(this.OnBtnBrowseClick);
			// 
			// PageFolder
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "PageFolder";
			this.Size = new Size(513, 232);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
