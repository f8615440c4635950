/*
 * Shows another user's request to share a folder and, if the user accepts, subscribes that folder
 * and reports the outcome through the dialog result. Localize fills the labels from the request
 * details after the designer code has built the controls. Clicking Subscribe sets ActionSelected,
 * disables the form and starts a SubscribeContact operation. Its completion handler runs on the UI
 * thread: it sets IsError, shows a message box on failure and closes the dialog with Abort or OK.
 * Cancel closes the dialog with DialogResult.Cancel and never starts an operation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using OutlookConnector.Forms;
using Setup.Core;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Core.Items.Supportive;
using Zaltavex.OutlookConnectorCore.Core.Operations;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Shows a request of another user to share a folder; Subscribe subscribes the folder on the server.
    /// </summary>
    public class FormSubcsribeRequest : Form
    {
        private readonly SyncerCore m_syncerCore;
        private readonly Subscriber.Details m_details;
        /// <summary>
        /// Kept in a field so the completion handler can detach itself from the same operation
        /// instance that raised the event.
        /// </summary>
        private SubscribeContact m_subscribeContact;

        /// <summary>
        /// The subscription was asked for and failed.
        /// </summary>
        public bool IsError { get; private set; }

        /// <summary>
        /// The user chose to subscribe the folder.
        /// </summary>
        public bool ActionSelected { get; private set; }

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pbIcon;
        private Label lbHeader;
        private Label lbText;
        private FlowLayoutPanel flpButtons;
        private Button btnSubscribe;
        private Button btnCancel;

        /// <summary>
        /// details must not be null, because Localize reads it. InitializeComponent must run before
        /// Localize, since Localize writes into the controls it creates.
        /// </summary>
        public FormSubcsribeRequest(SyncerCore syncerCore, Subscriber.Details details)
        {
            m_syncerCore = syncerCore;
            m_details = details;
            InitializeComponent();
            Localize();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("SR_CAPTION"));
            // The requesting user and the folder are passed as the two format arguments of the
            // localized SR_TEXT template.
            lbHeader.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("SR_TEXT"), m_details.User, m_details.Folder);
            // Folder rights and item rights are shown on two separate lines.
            lbText.Text = string.Format("{0}{1}{2}", m_details.FolderRights, Environment.NewLine, m_details.ItemsRights);
            btnSubscribe.Text = Localizer.Instance.GetText("SR_BTN_SUBSCRIBE");
            btnCancel.Text = Localizer.Instance.GetText("FRM_BTN_CANCEL");
        }

        private void OnBtnSubscribeClick(object sender, EventArgs e)
        {
            // Set before the operation runs, so it stays true even when the subscription later
            // fails; callers check IsError to tell the two cases apart.
            ActionSelected = true;
            // Disabling the whole form blocks a second click and the Cancel button while the
            // operation is pending.
            Enabled = false;

            List<Subscription> subscriptions = new List<Subscription> { new Subscription(m_details.User, m_details.Folder) };
            m_subscribeContact = new SubscribeContact(subscriptions, false, false);
            // The handler is attached before Start so that a completion raised early is not
            // missed.
            m_subscribeContact.OperationCompleted += OnSubscribeContactOperationCompleted;
            m_subscribeContact.Start();
        }

        private void OnSubscribeContactOperationCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            // The event can arrive on a thread other than the UI thread, so it is re-dispatched
            // onto the form's thread before any control is touched.
            if (InvokeRequired)
            {
                // While the connector is aborting, a completion from another thread is dropped, so
                // the form stays disabled and open.
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                // Invoke waits until the handler has run on the UI thread.
                Invoke(new Action<object, ThreadOperationCompletedEventArgs>(OnSubscribeContactOperationCompleted), sender, e);
                return;
            }

            m_subscribeContact.OperationCompleted -= OnSubscribeContactOperationCompleted;

            SubscribeEventArgs args = e as SubscribeEventArgs;
            // A missing SubscribeEventArgs counts as a failure too: a plain
            // ThreadOperationCompletedEventArgs gives args null, so IsError is true.
            IsError = args == null || !args.Success;
            if (IsError)
            {
                using (FormCustomMessageBox msg = new FormCustomMessageBox(Localizer.Instance.GetText("FRM_ERROR"), Localizer.Instance.GetText("SR_UNABLE_TO_SUBSCRIBE")))
                {
                    msg.StartPosition = FormStartPosition.CenterParent;
                    msg.ShowDialog(this);
                }
            }

            // Failure closes with Abort and success with OK. The Cancel button's own DialogResult
            // gives Cancel, so callers can tell all three outcomes apart.
            DialogResult = IsError ? DialogResult.Abort : DialogResult.OK;
            Close();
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

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.pbIcon = new PictureBox();
            this.lbHeader = new Label();
            this.lbText = new Label();
            this.flpButtons = new FlowLayoutPanel();
            this.btnSubscribe = new Button();
            this.btnCancel = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.pbIcon)).BeginInit();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.Controls.Add(this.pbIcon, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbHeader, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbText, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.flpButtons, 0, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.flpButtons, 2);
            this.tableLayoutPanel1.SetRowSpan(this.pbIcon, 2);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // pbIcon
            // 
            this.pbIcon.Image = SystemIcons.Question.ToBitmap();
            this.pbIcon.Margin = new Padding(6);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new Size(32, 32);
            this.pbIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pbIcon.TabStop = false;
            // 
            // lbHeader
            // 
            this.lbHeader.AutoSize = true;
            this.lbHeader.Font = new Font(this.Font, FontStyle.Bold);
            this.lbHeader.Margin = new Padding(6, 6, 6, 6);
            this.lbHeader.MaximumSize = new Size(420, 0);
            this.lbHeader.Name = "lbHeader";
            this.lbHeader.TabIndex = 0;
            // 
            // lbText
            // 
            this.lbText.AutoSize = true;
            this.lbText.Margin = new Padding(6, 6, 6, 12);
            this.lbText.MaximumSize = new Size(420, 0);
            this.lbText.MinimumSize = new Size(260, 0);
            this.lbText.Name = "lbText";
            this.lbText.TabIndex = 1;
            // 
            // flpButtons
            // 
            this.flpButtons.AutoSize = true;
            this.flpButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btnSubscribe);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.WrapContents = false;
            this.flpButtons.TabIndex = 2;
            // 
            // btnSubscribe
            // 
            this.btnSubscribe.AutoSize = true;
            this.btnSubscribe.MinimumSize = new Size(90, 23);
            this.btnSubscribe.Name = "btnSubscribe";
            this.btnSubscribe.TabIndex = 0;
            this.btnSubscribe.UseVisualStyleBackColor = true;
            this.btnSubscribe.Click += new EventHandler(this.OnBtnSubscribeClick);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.AutoSize = true;
            this.btnCancel.MinimumSize = new Size(90, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 1;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormSubcsribeRequest
            // 
            this.AcceptButton = this.btnSubscribe;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSubcsribeRequest";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormSubcsribeRequest";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)(this.pbIcon)).EndInit();
            this.flpButtons.ResumeLayout(false);
            this.flpButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
