/*
 * Acts as the notification window for synchronization: one tab shows live job progress controls,
 * one shows the session log and one shows the ignore list per folder. m_progresses mirrors the
 * progress controls placed in flpProgress, and lbNoProgress is shown only when that list is empty.
 * The INotificationCenterDisplay methods may be called from any thread. They re-post themselves
 * onto the UI thread with BeginInvoke, which works before the window is first shown because the
 * constructor creates the handle. The progress methods touch controls directly, so they must be
 * called on the UI thread. Clearing a folder's ignore list is only raised as
 * ClearIgnoreListClicked; row removal happens later, when IgnoreListDeleted is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DeployOutlookAddIn.Controls;
using OutlookConnector.Controls;
using Setup.Core;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Interfaces.Notifications;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Notification center: progress of the running synchronization jobs, session log and ignore list.
    /// </summary>
    public class FormSynchronization : Form, INotificationCenterDisplay
    {
        #region Fields

        /// <summary>
        /// Holds the progress controls in display order; each one is also a child of flpProgress,
        /// and the placeholder label is never added here.
        /// </summary>
        private readonly List<SynchronizationEvent> m_progresses = new List<SynchronizationEvent>();

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private TabControl tabControl1;
        private TabPage tabProgress;
        private TabPage tabSessionLog;
        private TabPage tabIgnoreList;
        private FlowLayoutPanel flpProgress;
        private Label lbNoProgress;
        private SessionLog sessionLog;
        private TableLayoutPanel tableLayoutPanel2;
        private ListView lvIgnoreList;
        private ColumnHeader chFolder;
        private ColumnHeader chCount;
        private Label lbIgnoreList;
        private Button btnClearIgnoreList;
        private TableLayoutPanel tableLayoutPanel3;
        private Button btnClearSessionLog;
        private Button btnHide;

        #endregion

        #region Events

        /// <summary>
        /// The user asked to clear the ignore list of a folder.
        /// </summary>
        public event ClearIgnoreListClickedDelegate ClearIgnoreListClicked;

        #endregion

        #region Properties

        /// <summary>
        /// Number of progress rows shown.
        /// </summary>
        public int ProgressCount
        {
            get { return m_progresses.Count; }
        }

        #endregion

        #region Constructors

        public FormSynchronization()
        {
            InitializeComponent();
            Localize();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);

            // jobs report from their own threads before the window is shown first: it needs its handle to marshal them
            CreateHandle();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Public, so it can be called again to refresh every caption.
        /// </summary>
        public void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("NC_CAPTION"));
            tabProgress.Text = Localizer.Instance.GetText("NC_TAB_PROGRESS");
            tabSessionLog.Text = Localizer.Instance.GetText("NC_TAB_SESSION_LOG");
            tabIgnoreList.Text = Localizer.Instance.GetText("NC_TAB_IGNORE_LIST");
            lbNoProgress.Text = Localizer.Instance.GetText("NC_NO_PROGRESS");
            lbIgnoreList.Text = Localizer.Instance.GetText("NC_IGNORE_LIST_INFO");
            chFolder.Text = Localizer.Instance.GetText("NC_IGNORE_LIST_FOLDER");
            chCount.Text = Localizer.Instance.GetText("NC_IGNORE_LIST_COUNT");
            btnClearIgnoreList.Text = Localizer.Instance.GetText("NC_CLEAR_IGNORE_LIST");
            btnClearSessionLog.Text = Localizer.Instance.GetText("NC_CLEAR_SESSION_LOG");
            btnHide.Text = Localizer.Instance.GetText("NC_HIDE");
        }

        /// <summary>
        /// Shows the progress of a new job.
        /// </summary>
        public void AddProgress(SynchronizationEvent progress)
        {
            // The width is set before the control is added, so the new row lines up with the rows
            // already shown.
            progress.Width = ProgressWidth();
            m_progresses.Add(progress);
            flpProgress.Controls.Add(progress);
            lbNoProgress.Visible = false;
        }

        /// <summary>
        /// Removes the progress of a job at once.
        /// </summary>
        public void RemoveProgress(IProgress progress)
        {
            // Behaves the same as HideProgress: both drop the control right away.
            DropProgress(progress);
        }

        /// <summary>
        /// Removes the progress of a finished job.
        /// </summary>
        public void HideProgress(IProgress progress)
        {
            DropProgress(progress);
        }

        #endregion

        #region Implementation of INotificationCenterDisplay

        public void AddNotificationLog(NotificationLog notification)
        {
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                // BeginInvoke queues the call and returns, so the reporting thread does not wait
                // for the UI.
                BeginInvoke(new Action<NotificationLog>(AddNotificationLog), notification);
                return;
            }

            sessionLog.AddSessionLog(notification);
        }

        public void AddIgnoreListContent(FolderIgnoreListContent content)
        {
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                BeginInvoke(new Action<FolderIgnoreListContent>(AddIgnoreListContent), content);
                return;
            }

            // The row key decides whether this report updates an existing row or adds a new one.
            string key = GetIgnoreListKey(content);

            // Looks the row up by its Name; null means this folder has no row yet.
            ListViewItem item = lvIgnoreList.Items[key];
            if (item == null)
            {
                // An empty count sub-item is added at once so SubItems[1] below always exists.
                item = new ListViewItem(content.FolderName) { Name = key };
                item.SubItems.Add(string.Empty);
                lvIgnoreList.Items.Add(item);
            }
            // Existing rows are overwritten with the latest name, count and content, so repeated
            // reports for one folder keep a single row.
            item.Text = content.FolderName;
            item.SubItems[1].Text = content.Count.ToString();
            // The clear button reads this content back from Tag to raise ClearIgnoreListClicked.
            item.Tag = content;
        }

        public void ItemIgnored(FolderIgnoreListContent ignoredItem)
        {
            AddIgnoreListContent(ignoredItem);
        }

        public void IgnoreListDeleted(string folderEntryId)
        {
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                BeginInvoke(new Action<string>(IgnoreListDeleted), folderEntryId);
                return;
            }

            // A null id leaves the list unchanged.
            if (folderEntryId != null)
            {
                lvIgnoreList.Items.RemoveByKey(folderEntryId);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Prefers the Outlook id of the folder and falls back to its name. For example, a folder
        /// object with an empty OutlookId is keyed by its FolderName.
        /// </summary>
        private static string GetIgnoreListKey(FolderIgnoreListContent content)
        {
            if (content.FolderObject != null && !string.IsNullOrEmpty(content.FolderObject.OutlookId))
            {
                return content.FolderObject.OutlookId;
            }
            return content.FolderName;
        }

        private int ProgressWidth()
        {
            // Leaves room for the vertical scroll bar plus 8 pixels and never goes below 100. A
            // client width of 440 with a 17-pixel scroll bar gives 415, while a width of 110 gives
            // 85, which is raised to 100.
            return Math.Max(flpProgress.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8, 100);
        }

        /// <summary>
        /// Only a SynchronizationEvent that is still in m_progresses is removed and disposed, so a
        /// repeated or unknown progress only updates the placeholder label.
        /// </summary>
        private void DropProgress(IProgress progress)
        {
            SynchronizationEvent control = progress as SynchronizationEvent;
            if (control != null && m_progresses.Remove(control))
            {
                flpProgress.Controls.Remove(control);
                control.Dispose();
            }
            lbNoProgress.Visible = m_progresses.Count == 0;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Keeps every progress row as wide as the panel after a resize, using the same width rule
        /// as AddProgress.
        /// </summary>
        private void OnFlpProgressResize(object sender, EventArgs e)
        {
            int width = ProgressWidth();
            foreach (SynchronizationEvent progress in m_progresses)
            {
                progress.Width = width;
            }
        }

        private void OnBtnClearIgnoreListClick(object sender, EventArgs e)
        {
            // The selection is copied first so the loop does not walk SelectedItems while a
            // handler removes rows from the list.
            List<FolderIgnoreListContent> selected = new List<FolderIgnoreListContent>();
            foreach (ListViewItem item in lvIgnoreList.SelectedItems)
            {
                selected.Add((FolderIgnoreListContent)item.Tag);
            }

            // Read into a local once, so a handler that unsubscribes during the loop does not
            // leave the loop with a null delegate.
            ClearIgnoreListClickedDelegate handler = ClearIgnoreListClicked;
            if (handler != null)
            {
                foreach (FolderIgnoreListContent content in selected)
                {
                    // Each folder is handled on its own: a handler exception is logged, and the
                    // remaining folders are still raised.
                    try
                    {
                        handler(this, new ClearIgnoreListEventArgs(content));
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to clear ignore list of {0}: {1}", content.FolderName, ex.Message));
                    }
                }
            }
        }

        private void OnLvIgnoreListSelectedIndexChanged(object sender, EventArgs e)
        {
            // The clear button is enabled only while at least one row is selected; it starts out
            // disabled in the designer code.
            btnClearIgnoreList.Enabled = lvIgnoreList.SelectedItems.Count > 0;
        }

        private void OnBtnClearSessionLogClick(object sender, EventArgs e)
        {
            sessionLog.ClearSessionLog();
        }

        private void OnBtnHideClick(object sender, EventArgs e)
        {
            Hide();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // the window lives as long as the add-in: closing it only hides it
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Other close reasons, such as a shutdown, are not cancelled, and the form really
                // closes.
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        #endregion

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
            this.tabControl1 = new TabControl();
            this.tabProgress = new TabPage();
            this.flpProgress = new FlowLayoutPanel();
            this.lbNoProgress = new Label();
            this.tabSessionLog = new TabPage();
            this.sessionLog = new SessionLog();
            this.tabIgnoreList = new TabPage();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lbIgnoreList = new Label();
            this.lvIgnoreList = new ListView();
            this.chFolder = new ColumnHeader();
            this.chCount = new ColumnHeader();
            this.btnClearIgnoreList = new Button();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.btnClearSessionLog = new Button();
            this.btnHide = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabProgress.SuspendLayout();
            this.flpProgress.SuspendLayout();
            this.tabSessionLog.SuspendLayout();
            this.tabIgnoreList.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tabControl1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabProgress);
            this.tabControl1.Controls.Add(this.tabSessionLog);
            this.tabControl1.Controls.Add(this.tabIgnoreList);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabIndex = 0;
            // 
            // tabProgress
            // 
            this.tabProgress.Controls.Add(this.flpProgress);
            this.tabProgress.Name = "tabProgress";
            this.tabProgress.Padding = new Padding(3);
            this.tabProgress.TabIndex = 0;
            this.tabProgress.UseVisualStyleBackColor = true;
            // 
            // flpProgress
            // 
            this.flpProgress.AutoScroll = true;
            this.flpProgress.Controls.Add(this.lbNoProgress);
            this.flpProgress.Dock = DockStyle.Fill;
            this.flpProgress.FlowDirection = FlowDirection.TopDown;
            this.flpProgress.Name = "flpProgress";
            this.flpProgress.TabIndex = 0;
            this.flpProgress.WrapContents = false;
            this.flpProgress.Resize += new EventHandler(this.OnFlpProgressResize);
            // 
            // lbNoProgress
            // 
            this.lbNoProgress.AutoSize = true;
            this.lbNoProgress.Margin = new Padding(6);
            this.lbNoProgress.Name = "lbNoProgress";
            this.lbNoProgress.TabIndex = 0;
            // 
            // tabSessionLog
            // 
            this.tabSessionLog.Controls.Add(this.sessionLog);
            this.tabSessionLog.Name = "tabSessionLog";
            this.tabSessionLog.Padding = new Padding(3);
            this.tabSessionLog.TabIndex = 1;
            this.tabSessionLog.UseVisualStyleBackColor = true;
            // 
            // sessionLog
            // 
            this.sessionLog.Dock = DockStyle.Fill;
            this.sessionLog.Name = "sessionLog";
            this.sessionLog.TabIndex = 0;
            // 
            // tabIgnoreList
            // 
            this.tabIgnoreList.Controls.Add(this.tableLayoutPanel2);
            this.tabIgnoreList.Name = "tabIgnoreList";
            this.tabIgnoreList.Padding = new Padding(3);
            this.tabIgnoreList.TabIndex = 2;
            this.tabIgnoreList.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160F));
            this.tableLayoutPanel2.Controls.Add(this.lbIgnoreList, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.lvIgnoreList, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.btnClearIgnoreList, 1, 2);
            this.tableLayoutPanel2.SetColumnSpan(this.lbIgnoreList, 2);
            this.tableLayoutPanel2.SetColumnSpan(this.lvIgnoreList, 2);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // lbIgnoreList
            // 
            this.lbIgnoreList.Dock = DockStyle.Fill;
            this.lbIgnoreList.Name = "lbIgnoreList";
            this.lbIgnoreList.TabIndex = 0;
            // 
            // lvIgnoreList
            // 
            this.lvIgnoreList.Columns.AddRange(new ColumnHeader[] { this.chFolder, this.chCount });
            this.lvIgnoreList.Dock = DockStyle.Fill;
            this.lvIgnoreList.FullRowSelect = true;
            this.lvIgnoreList.HideSelection = false;
            this.lvIgnoreList.Name = "lvIgnoreList";
            this.lvIgnoreList.TabIndex = 1;
            this.lvIgnoreList.UseCompatibleStateImageBehavior = false;
            this.lvIgnoreList.View = View.Details;
            this.lvIgnoreList.SelectedIndexChanged += new EventHandler(this.OnLvIgnoreListSelectedIndexChanged);
            // 
            // chFolder
            // 
            this.chFolder.Width = 300;
            // 
            // chCount
            // 
            this.chCount.TextAlign = HorizontalAlignment.Right;
            this.chCount.Width = 80;
            // 
            // btnClearIgnoreList
            // 
            this.btnClearIgnoreList.Dock = DockStyle.Top;
            this.btnClearIgnoreList.Enabled = false;
            this.btnClearIgnoreList.Name = "btnClearIgnoreList";
            this.btnClearIgnoreList.TabIndex = 2;
            this.btnClearIgnoreList.UseVisualStyleBackColor = true;
            this.btnClearIgnoreList.Click += new EventHandler(this.OnBtnClearIgnoreListClick);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 3;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel3.Controls.Add(this.btnClearSessionLog, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnHide, 2, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Margin = new Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.TabIndex = 1;
            // 
            // btnClearSessionLog
            // 
            this.btnClearSessionLog.Dock = DockStyle.Top;
            this.btnClearSessionLog.Name = "btnClearSessionLog";
            this.btnClearSessionLog.TabIndex = 0;
            this.btnClearSessionLog.UseVisualStyleBackColor = true;
            this.btnClearSessionLog.Click += new EventHandler(this.OnBtnClearSessionLogClick);
            // 
            // btnHide
            // 
            this.btnHide.Dock = DockStyle.Top;
            this.btnHide.Name = "btnHide";
            this.btnHide.TabIndex = 1;
            this.btnHide.UseVisualStyleBackColor = true;
            this.btnHide.Click += new EventHandler(this.OnBtnHideClick);
            // 
            // FormSynchronization
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnHide;
            this.ClientSize = new Size(460, 400);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new Size(400, 300);
            this.Name = "FormSynchronization";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormSynchronization";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabProgress.ResumeLayout(false);
            this.flpProgress.ResumeLayout(false);
            this.flpProgress.PerformLayout();
            this.tabSessionLog.ResumeLayout(false);
            this.tabIgnoreList.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
