/*
 * Shows the stored server certificates from the injected certificate manager in a details list and
 * lets the user view or remove the selected one. FillCertificates rebuilds the whole list from
 * StoredCertificates, keeps each StoredCertificate in its item's Tag and then refreshes the button
 * state. SelectedCertificate reads that Tag back, so every handler works on the stored object
 * rather than on the displayed text. Removal asks for confirmation, calls the manager and refills
 * the list whatever the outcome.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using OutlookConnector.Forms;
using Setup.Core;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Lists the server certificates the user decided about; they can be viewed and removed.
    /// </summary>
    public class FormCertificateManager : Form
    {
        /// <summary>
        /// Source of the listed certificates and target of removals; it is set once in the
        /// constructor and read by FillCertificates before the form is shown.
        /// </summary>
        private readonly ICertificateManager m_certificateManager;

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbCertificates;
        private ListView lvCertificates;
        private ColumnHeader chHostname;
        private ColumnHeader chTrusted;
        private ColumnHeader chIssuedBy;
        private ColumnHeader chExpires;
        private FlowLayoutPanel flpButtons;
        private Button btnView;
        private Button btnRemove;
        private Button btnClose;

        /// <summary>
        /// The manager must be stored before FillCertificates reads it, and InitializeComponent
        /// must run before Localize and FillCertificates write to the controls.
        /// </summary>
        public FormCertificateManager(ICertificateManager certificateManager)
        {
            m_certificateManager = certificateManager;
            InitializeComponent();
            Localize();
            FillCertificates();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("CM_CAPTION"));
            lbCertificates.Text = Localizer.Instance.GetText("CM_TEXT");
            chHostname.Text = Localizer.Instance.GetText("CM_HOSTNAME");
            chTrusted.Text = Localizer.Instance.GetText("CM_TRUSTED");
            chIssuedBy.Text = Localizer.Instance.GetText("CM_ISSUED_BY");
            chExpires.Text = Localizer.Instance.GetText("CM_EXPIRES");
            btnView.Text = Localizer.Instance.GetText("CM_BTN_VIEW");
            btnRemove.Text = Localizer.Instance.GetText("CM_BTN_REMOVE");
            btnClose.Text = Localizer.Instance.GetText("SET_CLOSE");
        }

        private void FillCertificates()
        {
            // Repainting is suspended while items are cleared and re-added; the finally block
            // repaints the list even if reading a certificate throws.
            lvCertificates.BeginUpdate();
            try
            {
                lvCertificates.Items.Clear();
                foreach (StoredCertificate stored in m_certificateManager.StoredCertificates)
                {
                    // Cells follow the header order: hostname (empty when null), a localized yes
                    // or no for the trust flag, issuer name and expiry date.
                    ListViewItem item = new ListViewItem(stored.Hostname ?? string.Empty);
                    item.SubItems.Add(Localizer.Instance.GetText(stored.IsTrusted ? "CM_YES" : "CM_NO"));
                    // Passing true asks GetNameInfo for the issuer's simple name. Entries without
                    // a certificate get empty issuer and expiry cells.
                    item.SubItems.Add(stored.Certificate != null ? stored.Certificate.GetNameInfo(X509NameType.SimpleName, true) : string.Empty);
                    item.SubItems.Add(stored.Certificate != null ? stored.Certificate.NotAfter.ToShortDateString() : string.Empty);
                    item.Tag = stored;
                    lvCertificates.Items.Add(item);
                }
            }
            finally
            {
                lvCertificates.EndUpdate();
            }
            // Clearing the items drops the selection, so the button state is recomputed after
            // every refill.
            EnableButtons();
        }

        /// <summary>
        /// Returns null when nothing is selected. Because MultiSelect is off, at most one item is
        /// selected, and a Tag that is not a StoredCertificate also yields null.
        /// </summary>
        private StoredCertificate SelectedCertificate()
        {
            if (lvCertificates.SelectedItems.Count == 0)
            {
                return null;
            }
            return lvCertificates.SelectedItems[0].Tag as StoredCertificate;
        }

        private void EnableButtons()
        {
            StoredCertificate stored = SelectedCertificate();
            // View needs an actual certificate, while Remove only needs an entry, so an entry with
            // a null certificate can be removed but not viewed.
            btnView.Enabled = stored != null && stored.Certificate != null;
            btnRemove.Enabled = stored != null;
        }

        private void OnLvCertificatesSelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        /// <summary>
        /// This handler is also wired to double-clicks on the list, so it checks the selection
        /// itself instead of relying on the button being enabled.
        /// </summary>
        private void OnBtnViewClick(object sender, EventArgs e)
        {
            StoredCertificate stored = SelectedCertificate();
            if (stored == null || stored.Certificate == null)
            {
                return;
            }

            try
            {
                using (X509Chain chain = new X509Chain())
                {
                    // The result of Build is ignored; the chain is handed to the viewer as it is,
                    // together with SslPolicyErrors.None.
                    chain.Build(stored.Certificate);
                    CertificateInfo info = new CertificateInfo(stored.Certificate, chain, SslPolicyErrors.None, stored.Hostname);
                    using (FormViewCertificate form = new FormViewCertificate(info))
                    {
                        form.ShowDialog(this);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the chain or showing the viewer is only logged; the
                // user sees no message.
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to display certificate of {0}: {1}", stored.Hostname, ex.Message));
            }
        }

        private void OnBtnRemoveClick(object sender, EventArgs e)
        {
            StoredCertificate stored = SelectedCertificate();
            if (stored == null)
            {
                return;
            }

            using (FormAskQuestion form = new FormAskQuestion(Localizer.Instance.GetText("CM_REMOVE_CAPTION"),
                                                              Tools.SafeStringFormat(Localizer.Instance.GetText("CM_REMOVE_QUESTION"), stored.Hostname)))
            {
                // Any result other than OK, including closing the question box, cancels the
                // removal.
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }

            // A failed removal is only logged. The list is refilled in either case, so it shows
            // what the manager holds now.
            if (!m_certificateManager.RemoveCertificate(stored))
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to remove certificate of {0}", stored.Hostname));
            }
            FillCertificates();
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
        /// Close has DialogResult.Cancel and is the CancelButton, so both it and Escape close the
        /// dialog without a handler. The buttons flow right to left, so Close ends up rightmost.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lbCertificates = new Label();
            this.lvCertificates = new ListView();
            this.chHostname = new ColumnHeader();
            this.chTrusted = new ColumnHeader();
            this.chIssuedBy = new ColumnHeader();
            this.chExpires = new ColumnHeader();
            this.flpButtons = new FlowLayoutPanel();
            this.btnView = new Button();
            this.btnRemove = new Button();
            this.btnClose = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lbCertificates, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lvCertificates, 0, 1);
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
            // lbCertificates
            // 
            this.lbCertificates.AutoSize = true;
            this.lbCertificates.Margin = new Padding(3);
            this.lbCertificates.MaximumSize = new Size(480, 0);
            this.lbCertificates.Name = "lbCertificates";
            this.lbCertificates.TabIndex = 0;
            // 
            // lvCertificates
            // 
            this.lvCertificates.Columns.AddRange(new ColumnHeader[] { this.chHostname, this.chTrusted, this.chIssuedBy, this.chExpires });
            this.lvCertificates.Dock = DockStyle.Fill;
            this.lvCertificates.FullRowSelect = true;
            this.lvCertificates.HideSelection = false;
            this.lvCertificates.MultiSelect = false;
            this.lvCertificates.Name = "lvCertificates";
            this.lvCertificates.TabIndex = 1;
            this.lvCertificates.UseCompatibleStateImageBehavior = false;
            this.lvCertificates.View = View.Details;
            this.lvCertificates.SelectedIndexChanged += new EventHandler(this.OnLvCertificatesSelectedIndexChanged);
            this.lvCertificates.DoubleClick += new EventHandler(this.OnBtnViewClick);
            // 
            // chHostname
            // 
            this.chHostname.Width = 160;
            // 
            // chTrusted
            // 
            this.chTrusted.Width = 60;
            // 
            // chIssuedBy
            // 
            this.chIssuedBy.Width = 150;
            // 
            // chExpires
            // 
            this.chExpires.Width = 90;
            // 
            // flpButtons
            // 
            this.flpButtons.Controls.Add(this.btnClose);
            this.flpButtons.Controls.Add(this.btnRemove);
            this.flpButtons.Controls.Add(this.btnView);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Margin = new Padding(0);
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.TabIndex = 2;
            // 
            // btnView
            // 
            this.btnView.Name = "btnView";
            this.btnView.Size = new Size(90, 23);
            this.btnView.TabIndex = 0;
            this.btnView.UseVisualStyleBackColor = true;
            this.btnView.Click += new EventHandler(this.OnBtnViewClick);
            // 
            // btnRemove
            // 
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new Size(90, 23);
            this.btnRemove.TabIndex = 1;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.OnBtnRemoveClick);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(90, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // FormCertificateManager
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(500, 300);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(400, 250);
            this.Name = "FormCertificateManager";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FormCertificateManager";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
