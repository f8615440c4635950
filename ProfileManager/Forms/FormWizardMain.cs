/*
 * Runs a setup wizard that shows the current page from PageManager in the central panel, mirrors
 * that page's caption and button states, and turns Next, Back and Cancel into page navigation. The
 * constructor installs the first page, then subscribes to the events of every available page, so
 * any page can refresh the buttons or ask for a page switch. Next either validates and advances,
 * or, on an action page, runs the page's action and advances once ActionCompleted fires without a
 * retry request. On the last page, Next becomes Finish, which completes a successful new install
 * or new profile and closes the form. m_isTerminating marks closes that are already confirmed, so
 * OnFormClosing does not ask again.
 */
using Setup.Core;
using Setup.Forms.WizardPages;
using Setup.Forms.WizardPages.Base;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Setup.Forms
{
	public class FormWizardMain: Form, ILocalizable
	{
		/// <summary>
		/// Set by SetButtons when it meets a page with IsLastPage and never cleared, so after that
		/// MoveNext finishes and closes instead of advancing.
		/// </summary>
		private bool m_isLastPage = false;

		/// <summary>
		/// Set just before each confirmed Close, and read by OnFormClosing to skip the abort
		/// prompt.
		/// </summary>
		private volatile bool m_isTerminating = false;

		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanel2;
		private Button btnCancel;
		private Button btnBack;
		private Button btnNext;
		private Panel panel1;
		private Panel panel2;
		private Panel panel3;
		private Panel panel4;
		private TableLayoutPanel tableLayoutPanel3;
		private Label lbCaption;
		private PictureBox pbLogo;

		public FormWizardMain()
		{
			InitializeComponent();

			// Page events raised during this first Init reach no handler here, because
			// InitializeHandlers subscribes only afterwards.
			InstallCurrentPage();

			InitializeHandlers();

			pbLogo.Image = GetImageFromResources("ProfileManager.Resources.newset_logo_64x64.png");
			this.Icon = GetIconFromResources("ProfileManager.Resources.newset_idle.ico");

			Localizer.Instance.RegisterForLocalization(this);
			Localize();

			ForegroundUtils.ToForeground(Handle);
		}

		private void InitializeHandlers()
		{
			// Subscribes once per page rather than on each install, so a page revisited through
			// Back is not subscribed twice; only PageProgress pages feed InstallationFinished.
			foreach(Page page in PageManager.Instance.AvailablePages())
			{
				page.ButtonsChanged += OnButtonsChanged;
				page.PageSwitchRequested += OnPageSwitchRequested;

				if(page is PageProgress)
				{
					page.InstallationFinished += OnInstallationFinished;
				}
			}
		}

		private void OnPageSwitchRequested()
		{
			InstallCurrentPage();
		}

		private void InstallCurrentPage()
		{
			Page page = PageManager.Instance.CurrentPage;

			// Reassigned on every install so that Enter always triggers Next.
			AcceptButton = btnNext;

			page.Init();

			InstallPage(page);

			page.Focus();
		}

		private void InstallPage(Page page)
		{
			//fill it
			page.Dock = DockStyle.Fill;

			//and install
			panel1.Controls.Clear();
			panel1.Controls.Add(page);

			SetButtons(page);
			lbCaption.Text = page.Caption;
		}

		private void SetButtons(Page page)
		{
			// Page events may be raised off the UI thread, so the call is marshalled with a
			// blocking Invoke before any control is touched.
			if(this.InvokeRequired)
			{
				this.Invoke(new Action<Page>((s) => { SetButtons(s); }), page);
				return;
			}
					
			btnBack.Enabled = page.BtnBack;
			btnNext.Enabled = page.BtnNext;
			btnCancel.Enabled = page.BtnCancel;

			// Hiding Cancel and Back is never undone, which matches m_isLastPage never being
			// reset.
			if(page.IsLastPage)
			{
				btnCancel.Visible = false;
				btnBack.Visible = false;
				btnNext.Text = Localizer.Instance.GetText("MAIN_BTN_FINISH");
				m_isLastPage = true;
			}

			//focus it!
			if((btnNext.Enabled) && (btnNext.Visible))
			{
				btnNext.Focus();
			}

		}

		static private Image GetImageFromResources(string imageName) 
		{
			Image image = null;
			// A resource name that is not found gives a null stream, so the method returns null
			// instead of throwing.
			Assembly assembly = Assembly.GetCallingAssembly();

			if(assembly != null)
			{
				Stream imageStream = assembly.GetManifestResourceStream(imageName);

				if(imageStream != null)
				{
					image = new Bitmap(imageStream);
				}
			}

			return image;
		}

		static public Icon GetIconFromResources(string iconName)
		{
			Assembly assembly = Assembly.GetCallingAssembly();
			Icon icon = null;

			if(assembly != null)
			{
				Stream imageStream = assembly.GetManifestResourceStream(iconName);

				if(imageStream != null)
				{
					icon = new Icon(imageStream);
				}
			}

			return icon;
		}

		private void OnBtnNextClick(object sender, EventArgs e)
		{
			if(PageManager.Instance.CurrentPage.IsAction)
			{
				if(PageManager.Instance.CurrentPage.ValidatePage())
				{
					// Subscribing before Action() catches completions that fire synchronously
					// inside Action.
					PageManager.Instance.CurrentPage.ActionCompleted += OnCurrentPageActionCompleted;
					PageManager.Instance.CurrentPage.Action();
				}
			}
			else
			{
				MoveNext();
			}
		}

		private void OnCurrentPageActionCompleted()
		{
			// Unsubscribes before anything else, so each run of Action triggers this handler only
			// once.
			PageManager.Instance.CurrentPage.ActionCompleted -= OnCurrentPageActionCompleted;

			// While the page sets RetryAction, the handler resubscribes and runs Action again.
			if(PageManager.Instance.CurrentPage.RetryAction)
			{
				PageManager.Instance.CurrentPage.ActionCompleted += OnCurrentPageActionCompleted;
				PageManager.Instance.CurrentPage.Action();
			}
			else
			{
				MoveNext();
			}
		}

		private void MoveNext()
		{
			if(!m_isLastPage)
			{
				//validate current page
				if(PageManager.Instance.CurrentPage.ValidatePage())
				{
					//notify current page, it is closing...
					PageManager.Instance.CurrentPage.Next();

					//go ahead
					InstallCurrentPage();
				}
			}
			else
			{
				// FinishInstallation runs only on Success for a new install or new profile without
				// ArgNoProfile, and a failure shows its error text. The form closes in every
				// branch.
				if(Installer.Instance.Installation.Result == InstallationResult.Success)
				{

					if((Installer.Instance.InitializeAs == Installer.Initialization.NewInstall) ||
						(Installer.Instance.InitializeAs == Installer.Initialization.NewProfile))
					{
						string err;
						if(!Installer.Instance.Arguments.ArgNoProfile)
						{
							if(!Installer.Instance.FinishInstallation(out err))
							{
								using(FormAskQuestion frm = new FormAskQuestion(Localizer.Instance.GetText("GENERIC_ERROR"), Tools.SafeStringFormat(Localizer.Instance.GetText("UNABLE_RUN_OUTLOOK"), err), true))
								{
									frm.ShowDialog();
								}
							}
						}
					}

				}

				//and quit!
				m_isTerminating = true;
				Close();
			}
		}

		private void OnBtnBackClick(object sender, EventArgs e)
		{
			// The page is refreshed before InstallCurrentPage calls its Init.
			PageManager.Instance.PageHistoryGoBack();

			//first refresh the page
			PageManager.Instance.CurrentPage.RefreshPage();

			InstallCurrentPage();
		}

		private void OnBtnCancelClick(object sender, EventArgs e)
		{
			// btnCancel is also the form's CancelButton, so Esc leads here too.
			using(FormAskQuestion askFrm = new FormAskQuestion(Localizer.Instance.GetText("ABORT_PROFMAN"), Localizer.Instance.GetText("ABORT_PROFMAN_TEXT")))
			{
				if(askFrm.ShowDialog() == DialogResult.OK)
				{
					m_isTerminating = true;

					Installer.Instance.Installation.Aborted();

					Close();
				}
			}
		}

		private void OnInstallationFinished()
		{
			// In passive mode the final page is skipped, and OnFormClosing raises no prompt
			// because ArgPassive is set.
			if(Installer.Instance.Arguments.ArgPassive)
			{
				Close();
			}
			else
			{
				PageManager.Instance.CurrentPage.Next();
				InstallCurrentPage();
			}
		}

		private void OnButtonsChanged()
		{
			SetButtons(PageManager.Instance.CurrentPage);
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// Catches closes that no confirmed path started, such as the title-bar close.
			// Declining sets e.Cancel and keeps the form open.
			if(!m_isTerminating && !Installer.Instance.Arguments.ArgPassive)
			{
				using(FormAskQuestion form = new FormAskQuestion(Localizer.Instance.GetText("ABORT_SETUP"), Localizer.Instance.GetText("ABORT_SETUP_TEXT")))
				{
					if(form.ShowDialog() == DialogResult.OK)
					{
						m_isTerminating = true;
						Installer.Instance.Installation.Aborted();
						Close();
					}
					else
					{
						e.Cancel = true;
					}
				}
			}
		}

		#region ILocalizable behavior

		public void Localize()
		{
			btnNext.Text = Tools.SafeStringFormat("{0} >>>", Localizer.Instance.GetText("MAIN_BTN_NEXT"));
			btnBack.Text = Tools.SafeStringFormat("<<< {0}", Localizer.Instance.GetText("MAIN_BTN_BACK"));
			btnCancel.Text = Localizer.Instance.GetText("MAIN_BTN_CANCEL");
			lbCaption.Text = PageManager.Instance.CurrentPage.Caption;

			// BuildYear fills the first placeholder of the localized caption.
			this.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("MAIN_CAPTION"), Constants.BuildYear);
		}

		#endregion

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout rows from top to bottom: an 80 px header with the logo and caption, a 2 px
		/// separator, the page panel that takes the remaining height, a second separator, and a 35
		/// px button bar.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.btnCancel = new Button();
			this.btnBack = new Button();
			this.btnNext = new Button();
			this.panel1 = new Panel();
			this.panel2 = new Panel();
			this.panel3 = new Panel();
			this.panel4 = new Panel();
			this.tableLayoutPanel3 = new TableLayoutPanel();
			this.lbCaption = new Label();
			this.pbLogo = new PictureBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.panel4.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			((ISupportInitialize)(this.pbLogo)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.panel3, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel4, 0, 0);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 5;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 80F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
			this.tableLayoutPanel1.Size = new Size(519, 357);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 4;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
			this.tableLayoutPanel2.Controls.Add(this.btnCancel, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnBack, 2, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnNext, 3, 0);
			this.tableLayoutPanel2.Dock = DockStyle.Fill;
			this.tableLayoutPanel2.Location = new Point(3, 325);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new Size(513, 29);
			this.tableLayoutPanel2.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Dock = DockStyle.Top;
			this.btnCancel.Location = new Point(186, 3);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(104, 23);
			this.btnCancel.TabIndex = 802;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new EventHandler(this.OnBtnCancelClick);
			// 
			// btnBack
			// 
			this.btnBack.Dock = DockStyle.Top;
			this.btnBack.Location = new Point(296, 3);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new Size(104, 23);
			this.btnBack.TabIndex = 801;
			this.btnBack.Text = "< Back";
			this.btnBack.UseVisualStyleBackColor = true;
			this.btnBack.Click += new EventHandler(this.OnBtnBackClick);
			// 
			// btnNext
			// 
			this.btnNext.Dock = DockStyle.Top;
			this.btnNext.Location = new Point(406, 3);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new Size(104, 23);
			this.btnNext.TabIndex = 800;
			this.btnNext.Text = "Next >";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new EventHandler(this.OnBtnNextClick);
			// 
			// panel1
			// 
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new Point(3, 85);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(513, 232);
			this.panel1.TabIndex = 1;
			// 
			// panel2
			// 
			this.panel2.BackColor = SystemColors.ControlDark;
			this.panel2.Dock = DockStyle.Fill;
			this.panel2.Location = new Point(3, 323);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(513, 1);
			this.panel2.TabIndex = 2;
			// 
			// panel3
			// 
			this.panel3.BackColor = SystemColors.ControlDark;
			this.panel3.Dock = DockStyle.Fill;
			this.panel3.Location = new Point(3, 83);
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size(513, 1);
			this.panel3.TabIndex = 3;
			// 
			// panel4
			// 
			this.panel4.BackColor = SystemColors.ControlLightLight;
			this.panel4.Controls.Add(this.tableLayoutPanel3);
			this.panel4.Dock = DockStyle.Fill;
			this.panel4.Location = new Point(3, 3);
			this.panel4.Name = "panel4";
			this.panel4.Size = new Size(513, 74);
			this.panel4.TabIndex = 4;
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.ColumnCount = 2;
			this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
			this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel3.Controls.Add(this.lbCaption, 1, 0);
			this.tableLayoutPanel3.Controls.Add(this.pbLogo, 0, 0);
			this.tableLayoutPanel3.Dock = DockStyle.Fill;
			this.tableLayoutPanel3.Location = new Point(0, 0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 1;
			this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 74F));
			this.tableLayoutPanel3.Size = new Size(513, 74);
			this.tableLayoutPanel3.TabIndex = 0;
			// 
			// lbCaption
			// 
			this.lbCaption.Anchor = AnchorStyles.Left;
			this.lbCaption.AutoSize = true;
			this.lbCaption.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lbCaption.Location = new Point(153, 29);
			this.lbCaption.Name = "lbCaption";
			this.lbCaption.Size = new Size(45, 16);
			this.lbCaption.TabIndex = 0;
			this.lbCaption.Text = "label1";
			// 
			// pbLogo
			// 
			this.pbLogo.Dock = DockStyle.Fill;
			this.pbLogo.Location = new Point(0, 0);
			this.pbLogo.Margin = new Padding(0);
			this.pbLogo.Name = "pbLogo";
			this.pbLogo.Size = new Size(150, 74);
			this.pbLogo.SizeMode = PictureBoxSizeMode.CenterImage;
			this.pbLogo.TabIndex = 1;
			this.pbLogo.TabStop = false;
			// 
			// FormWizardMain
			// 
			this.AcceptButton = this.btnNext;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(519, 357);
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimumSize = new Size(525, 385);
			this.Name = "FormWizardMain";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Outlook Sync Setup (2011 ZaltaVex Ltd.)";
			this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			((ISupportInitialize)(this.pbLogo)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
