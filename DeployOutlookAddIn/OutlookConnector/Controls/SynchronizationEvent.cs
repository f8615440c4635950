using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorStorage;

namespace OutlookConnector.Controls
{
    /// <summary>
    /// One progress row of the notification center: caption, last message and progress bar of a synchronization job.
    /// </summary>
    public class SynchronizationEvent : UserControl, IProgress
    {
        #region Constants

        /// <summary>
        /// How long a finished row stays visible, in milliseconds.
        /// </summary>
        private const int c_hideDelay = 3000;

        #endregion

        #region Fields

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbCaption;
        private Label lbMessage;
        private ProgressBar pbProgress;

        private System.Threading.Timer m_hideTimer;
        /// <summary>
        /// Both are captured in the constructor, so the row must be created on the GUI thread.
        /// Without a synchronization context, RunOnGui runs actions on the calling thread.
        /// </summary>
        private readonly Thread m_guiThread = Thread.CurrentThread;
        private readonly SynchronizationContext m_guiContext = SynchronizationContext.Current;
        private ProgressStatus m_status = ProgressStatus.Info;

        #endregion

        #region Properties

        /// <summary>
        /// Last status set by the job.
        /// </summary>
        public ProgressStatus Status
        {
            get { return m_status; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Progress of a job whose size is not known.
        /// </summary>
        public SynchronizationEvent()
        {
            InitializeComponent();
            pbProgress.Style = ProgressBarStyle.Marquee;
        }

        /// <summary>
        /// Progress of a job of the given size.
        /// </summary>
        /// <param name="maxProgressValue">Value of the progress bar when the job is done.</param>
        public SynchronizationEvent(int maxProgressValue)
        {
            InitializeComponent();
            pbProgress.Style = ProgressBarStyle.Continuous;
            // A negative Maximum would throw, and 0 leaves no range, so 0 or -5 becomes 1.
            pbProgress.Maximum = Math.Max(maxProgressValue, 1);
        }

        #endregion

        #region Implementation of IProgress

        public void ChangeProgressBar(ProgressBarStyle style, int maxValue)
        {
            RunOnGui(() =>
            {
                pbProgress.Style = style;
                // Restarts the bar from empty for the new size.
                pbProgress.Value = pbProgress.Minimum;
                pbProgress.Maximum = Math.Max(maxValue, 1);
            });
        }

        public void SetCaption(string caption)
        {
            RunOnGui(() => lbCaption.Text = caption);
        }

        public void ReportProgress(string message)
        {
            RunOnGui(() => lbMessage.Text = message);
        }

        public void UpdateProgressBar(int value)
        {
            RunOnGui(() =>
            {
                // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped. With
                // Maximum 10, 12 becomes 10 and -3 becomes 0.
                if (value > pbProgress.Maximum)
                {
                    value = pbProgress.Maximum;
                }
                if (value < pbProgress.Minimum)
                {
                    value = pbProgress.Minimum;
                }
                pbProgress.Value = value;
            });
        }

        public void SetStatus(ProgressStatus status)
        {
            // Stored on the calling thread, so Status shows the new value even when the GUI update
            // is queued or dropped.
            m_status = status;
            RunOnGui(() =>
            {
                switch (status)
                {
                    case ProgressStatus.Warning:
                        lbMessage.ForeColor = Color.DarkOrange;
                        break;
                    case ProgressStatus.Error:
                        lbMessage.ForeColor = Color.Red;
                        // Error and Completed leave marquee style so the bar stops animating;
                        // Completed also fills it.
                        pbProgress.Style = ProgressBarStyle.Continuous;
                        break;
                    case ProgressStatus.Completed:
                        lbMessage.ForeColor = Color.Green;
                        pbProgress.Style = ProgressBarStyle.Continuous;
                        pbProgress.Value = pbProgress.Maximum;
                        break;
                    default:
                        lbMessage.ForeColor = SystemColors.ControlText;
                        break;
                }
            });

            // The timer is started outside RunOnGui, so the row is still hidden when the GUI
            // update is dropped. It is one-shot, and a later Completed or Error while it is
            // pending does not restart it.
            if (status == ProgressStatus.Completed || status == ProgressStatus.Error)
            {
                if (m_hideTimer == null)
                {
                    m_hideTimer = new System.Threading.Timer(OnHideTimer, null, c_hideDelay, Timeout.Infinite);
                }
            }
        }

        public void RemoveAndDestroyImmediately()
        {
            // The pending hide is stopped first, so it cannot act on a row that is being removed.
            StopHideTimer();
            ILoader loader = ServiceProvider.Instance.GuiProvider;
            if (loader != null)
            {
                loader.RemoveProgress(this);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on a thread-pool thread. An exception escaping here would end the process, so it is
        /// logged instead.
        /// </summary>
        private void OnHideTimer(object state)
        {
            // Clears the field, which lets a later SetStatus start a new hide timer.
            StopHideTimer();
            try
            {
                ILoader loader = ServiceProvider.Instance.GuiProvider;
                if (loader != null)
                {
                    loader.HideProgress(this);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to hide progress: {0}", ex.Message));
            }
        }

        private void StopHideTimer()
        {
            // The timer callback, RemoveAndDestroyImmediately and Dispose can race; the exchange
            // lets only one of them dispose the timer.
            System.Threading.Timer timer = Interlocked.Exchange(ref m_hideTimer, null);
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Runs the action on the thread that created the control; jobs report from their own threads. (InvokeRequired
        /// can't tell: it is false while the row has no handle, as in a notification center never shown.)
        /// </summary>
        private void RunOnGui(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            // Cross-thread calls are posted to the GUI thread and not waited for. While aborting
            // they are dropped.
            if (Thread.CurrentThread != m_guiThread && m_guiContext != null)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                m_guiContext.Post(state =>
                {
                    // The row may be disposed between the Post and this call, so the check is
                    // repeated.
                    if (!IsDisposed)
                    {
                        action();
                    }
                }, null);
                return;
            }
            action();
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the hide timer so its callback never reaches a disposed row.
                StopHideTimer();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lbCaption = new Label();
            this.lbMessage = new Label();
            this.pbProgress = new ProgressBar();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lbCaption, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbMessage, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.pbProgress, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 18F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 18F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbCaption
            // 
            this.lbCaption.AutoEllipsis = true;
            this.lbCaption.Dock = DockStyle.Fill;
            this.lbCaption.Font = new Font(this.Font, FontStyle.Bold);
            this.lbCaption.Name = "lbCaption";
            this.lbCaption.TabIndex = 0;
            // 
            // lbMessage
            // 
            this.lbMessage.AutoEllipsis = true;
            this.lbMessage.Dock = DockStyle.Fill;
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.TabIndex = 1;
            // 
            // pbProgress
            // 
            this.pbProgress.Dock = DockStyle.Fill;
            this.pbProgress.Margin = new Padding(3, 2, 3, 4);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.TabIndex = 2;
            // 
            // SynchronizationEvent
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new Padding(3);
            this.Name = "SynchronizationEvent";
            this.Size = new Size(380, 64);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
