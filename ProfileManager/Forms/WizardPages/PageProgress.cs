/*
 * Runs the installation once, the first time the page is initialized, and shows its progress, then
 * turns itself into the wizard's last page showing the result. Init disables the buttons, attaches
 * handlers to the singleton Installer's three events and starts Install. The handlers can be
 * raised from another thread, so each one re-posts itself to the UI thread with BeginInvoke before
 * touching controls. When InstallFinished arrives, the handlers are detached and
 * OnInstallationFinished is called. Next and Localize then switch the caption and the action text
 * to success, abort or failure.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace Setup.Forms.WizardPages
{
	/// <summary>
	/// Runs the installation and shows its progress; once it is finished it shows the result as the last page
	/// </summary>
	public class PageProgress : Base.Page
	{
		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private Label lbAction;
		private ProgressBar pbProgress;
		private ListBox lbMessages;

		/// <summary>
		/// Set on the first Init so the installation and its subscriptions happen once, however
		/// often Init runs again.
		/// </summary>
		private bool m_started;
		/// <summary>
		/// Set only by Next; Localize uses it to choose between the running caption and the result
		/// captions.
		/// </summary>
		private bool m_finished;

		public PageProgress()
		{
			InitializeComponent();
			m_caption = "Installing ...";
		}

		public override void Init()
		{
			base.Init();

			if (!m_started)
			{
				m_started = true;
				// All buttons stay off while installing; Next turns the Next button back on once
				// the run has ended.
				m_btnNext = false;
				m_btnBack = false;
				m_btnCancel = false;

				if ((Installer.Instance.InitializeAs == Installer.Initialization.NewInstall || Installer.Instance.InitializeAs == Installer.Initialization.NewProfile) &&
					Installer.Instance.CreateOutlookProfile && !Installer.Instance.GroupwareOnlyProfile)
				{
					// port of the connector's local POP3 server the profile points Outlook to
					Installer.Instance.FindFreePort();
				}

				// the installation thread reports through this page's handle
				if (!IsHandleCreated)
				{
					CreateHandle();
				}

				// Handlers are attached before Install is called so its first reports already
				// reach the page.
				Installer.Instance.ProgressReport += OnProgressReport;
				Installer.Instance.ReportMessage += OnReportMessage;
				Installer.Instance.InstallFinished += OnInstallFinished;
				Installer.Instance.Install();
			}
		}

		/// <summary>
		/// The installation finished: this page becomes the last one, showing the result
		/// </summary>
		public override void Next()
		{
			m_isLastPage = true;
			m_btnNext = true;
			m_finished = true;
			Localize();
		}

		public override void Localize()
		{
			if (!m_finished)
			{
				m_caption = Dots(Localizer.Instance.GetText(Installer.Instance.InitializeAs == Installer.Initialization.Uninstall ? "PPR_UNINSTALL_CAPTION" : "PPR_CAPTION"));
			}
			else if (Installer.Instance.Installation.Result == InstallationResult.Success)
			{
				m_caption = Localizer.Instance.GetText("PPR_FINISHED_CAPTION");
			}
			else
			{
				m_caption = Localizer.Instance.GetText("PPR_FAILED_CAPTION");
				// On failure the action line shows either the abort text or the failure text
				// filled with the installer's LastAction and LastError.
				lbAction.Text = Installer.Instance.Installation.Result == InstallationResult.Abort
					? Localizer.Instance.GetText("PPR_ABORTED")
					: Tools.SafeStringFormat(Localizer.Instance.GetText("PPR_FAILED"), Installer.Instance.LastAction, Installer.Instance.LastError);
			}
		}

		/// <summary>
		/// Example: Value 95 plus a report of 10 gives Math.Min(100, 105) = 100; a report of
		/// int.MaxValue sets 100 directly.
		/// </summary>
		private void OnProgressReport(int progress)
		{
			if (InvokeRequired)
			{
				// BeginInvoke queues the same call on the UI thread and returns at once, so the
				// reporting thread is not held up; the queued call then passes the InvokeRequired
				// check.
				BeginInvoke(new Action<int>(OnProgressReport), progress);
				return;
			}

			// each action reports its share; the end reports int.MaxValue
			pbProgress.Value = (progress == int.MaxValue) ? pbProgress.Maximum : Math.Min(pbProgress.Maximum, pbProgress.Value + progress);
		}

		private void OnReportMessage(string message)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<string>(OnReportMessage), message);
				return;
			}

			lbAction.Text = message;
			lbMessages.Items.Add(message);
			// Keeps the newest message in view as the list grows.
			lbMessages.TopIndex = lbMessages.Items.Count - 1;
		}

		private void OnInstallFinished()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action(OnInstallFinished));
				return;
			}

			// Detached before OnInstallationFinished so the singleton Installer holds no reference
			// to this page after the run.
			Installer.Instance.ProgressReport -= OnProgressReport;
			Installer.Instance.ReportMessage -= OnReportMessage;
			Installer.Instance.InstallFinished -= OnInstallFinished;

			OnInstallationFinished();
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
			this.lbAction = new Label();
			this.pbProgress = new ProgressBar();
			this.lbMessages = new ListBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.lbAction, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.pbProgress, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.lbMessages, 0, 2);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 45F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new Size(513, 232);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lbAction
			// 
			this.lbAction.Dock = DockStyle.Fill;
			this.lbAction.Name = "lbAction";
			this.lbAction.TabIndex = 0;
			this.lbAction.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// pbProgress
			// 
			this.pbProgress.Dock = DockStyle.Top;
			this.pbProgress.Maximum = 100;
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new Size(507, 21);
			this.pbProgress.TabIndex = 1;
			// 
			// lbMessages
			// 
			this.lbMessages.Dock = DockStyle.Fill;
			this.lbMessages.IntegralHeight = false;
			this.lbMessages.Name = "lbMessages";
			this.lbMessages.TabIndex = 2;
			this.lbMessages.TabStop = false;
			// 
			// PageProgress
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "PageProgress";
			this.Size = new Size(513, 232);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
