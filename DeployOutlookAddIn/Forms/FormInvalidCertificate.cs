/*
 * Shows a fixed-size, topmost warning dialog about a server certificate that failed validation,
 * and records what the user decides. The constructor stores the certificate details, builds the
 * controls, then fills the rich text warning from localized strings. It picks one of two
 * paragraphs depending on whether the host names differ. The Trust button stays disabled until the
 * acknowledgement box is checked. Trust and Do Not Trust set IsTrusted on the shared result object
 * and close the form, and the caller reads that object through Result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DeployOutlookAddIn.Controls;
using Zaltavex.OutlookConnectorDefs.Objects;
using Setup.Core;
using Font = System.Drawing.Font;

namespace DeployOutlookAddIn.Forms
{
    public class FormInvalidCertificate : Form 
    {
        /// <summary>
        /// Details of the rejected certificate, read by Localize for the host names and by the view
        /// button for the certificate itself.
        /// </summary>
        CertificateInfo m_certificateInfo;
        public CertificateValidationResult Result   { get { return m_result; } }
        /// <summary>
        /// Created up front so Result is never null. If the form is closed any other way than the
        /// two decision buttons, the object is returned as constructed.
        /// </summary>
        CertificateValidationResult m_result = new CertificateValidationResult();

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Button btnDoNotTrust;
        private Button btnTrust;
        private Button btnViewCertificate;
        private CheckBox cbUnderstand;
        private CustomRichTextBox rtbWarning;

        public FormInvalidCertificate(CertificateInfo certificateInfo)
        {
            // The controls must exist and the certificate info must be stored before Localize
            // runs, because it writes into the controls and reads m_certificateInfo.
            InitializeComponent();
            m_certificateInfo = certificateInfo;
            Localize();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);            
        }

        private void Localize()
        {
            this.Text = Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_CAPTION");

            rtbWarning.AppendText(Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_0"));

            // At this point the box holds only the first string, so selecting from 0 to TextLength
            // bolds just that heading.
            int length = rtbWarning.TextLength;
            rtbWarning.Select(0, length);
            
            rtbWarning.SelectionFont = new Font("Microsoft Sans Serif", 9.25f, FontStyle.Bold);
            rtbWarning.AppendText(Environment.NewLine);
            rtbWarning.AppendText(Environment.NewLine);

            // With no host name mismatch, 1a gets only the target host; with a mismatch, 1b also
            // gets the host name the certificate was issued for.
            if(!m_certificateInfo.HostnameMismatch)
                rtbWarning.AppendText(Tools.SafeStringFormat(Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_1a"),
                                                             m_certificateInfo.TargetSiteHostname));
            else
                rtbWarning.AppendText(Tools.SafeStringFormat(Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_1b"),
                                                             m_certificateInfo.TargetSiteHostname,
                                                             m_certificateInfo.CertificateHostname));

            rtbWarning.AppendText(Environment.NewLine);
            rtbWarning.AppendText(Environment.NewLine);
            rtbWarning.AppendText(Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_2"));
            rtbWarning.AppendText(Environment.NewLine);
            rtbWarning.AppendText(Environment.NewLine);
            rtbWarning.AppendText(Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_3"));
            rtbWarning.AppendText(Environment.NewLine);
            rtbWarning.AppendText(Environment.NewLine);
            rtbWarning.AppendText(Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_4"));

            btnTrust.Text = Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_BTN_TRUST");
            btnDoNotTrust.Text = Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_BTN_DONOT_TRUST");
            btnViewCertificate.Text = Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_BTN_VIEW");
            cbUnderstand.Text = Localizer.Instance.GetText("INCORRECT_CERTIFICATE_WARNING_UNDERSTAND");
        }

        private void OnUnderstandCheckedChanged(object sender, EventArgs e)
        {
            // Trust starts disabled in InitializeComponent, so it can be clicked only while the
            // box is checked, and unchecking disables it again.
            btnTrust.Enabled = cbUnderstand.Checked;
        }

        private void OnBtnViewCertificateClick(object sender, EventArgs e)
        {
            // Opens the standard Windows certificate viewer, owned by this form's window handle.
            System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate(m_certificateInfo.Certificate, Handle);
        }

        private void OnBtnDoNotTrustClick(object sender, EventArgs e)
        {
            m_result.IsTrusted = false;
            Close();
        }

        private void OnBtnTrustClick(object sender, EventArgs e)
        {
            m_result.IsTrusted = true;
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The warning text fills the top row, the checkbox sits in a 25 pixel row and the three
        /// buttons share a 35 pixel row. Equal minimum and maximum sizes keep the form at 450 by
        /// 335.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.btnDoNotTrust = new Button();
            this.btnTrust = new Button();
            this.btnViewCertificate = new Button();
            this.cbUnderstand = new CheckBox();
            this.rtbWarning = new CustomRichTextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.rtbWarning, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.cbUnderstand, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(434, 297);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.Controls.Add(this.btnDoNotTrust, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnTrust, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnViewCertificate, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(3, 265);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 29F));
            this.tableLayoutPanel2.Size = new Size(428, 29);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // btnDoNotTrust
            // 
            this.btnDoNotTrust.Dock = DockStyle.Top;
            this.btnDoNotTrust.Location = new Point(145, 3);
            this.btnDoNotTrust.Name = "btnDoNotTrust";
            this.btnDoNotTrust.Size = new Size(136, 23);
            this.btnDoNotTrust.TabIndex = 1;
            this.btnDoNotTrust.Text = "button2";
            this.btnDoNotTrust.UseVisualStyleBackColor = true;
            this.btnDoNotTrust.Click += new EventHandler(this.OnBtnDoNotTrustClick);
            // 
            // btnTrust
            // 
            this.btnTrust.Dock = DockStyle.Top;
            this.btnTrust.Enabled = false;
            this.btnTrust.Location = new Point(287, 3);
            this.btnTrust.Name = "btnTrust";
            this.btnTrust.Size = new Size(138, 23);
            this.btnTrust.TabIndex = 2;
            this.btnTrust.Text = "button3";
            this.btnTrust.UseVisualStyleBackColor = true;
            this.btnTrust.Click += new EventHandler(this.OnBtnTrustClick);
            // 
            // btnViewCertificate
            // 
            this.btnViewCertificate.Dock = DockStyle.Top;
            this.btnViewCertificate.Location = new Point(3, 3);
            this.btnViewCertificate.Name = "btnViewCertificate";
            this.btnViewCertificate.Size = new Size(136, 23);
            this.btnViewCertificate.TabIndex = 3;
            this.btnViewCertificate.Text = "button1";
            this.btnViewCertificate.UseVisualStyleBackColor = true;
            this.btnViewCertificate.Click += new EventHandler(this.OnBtnViewCertificateClick);
            // 
            // cbUnderstand
            // 
            this.cbUnderstand.AutoSize = true;
            this.cbUnderstand.Location = new Point(6, 240);
            this.cbUnderstand.Margin = new Padding(6, 3, 3, 3);
            this.cbUnderstand.Name = "cbUnderstand";
            this.cbUnderstand.Size = new Size(80, 17);
            this.cbUnderstand.TabIndex = 2;
            this.cbUnderstand.Text = "checkBox1";
            this.cbUnderstand.UseVisualStyleBackColor = true;
            this.cbUnderstand.CheckedChanged += new EventHandler(this.OnUnderstandCheckedChanged);
            // 
            // rtbWarning
            // 
            this.rtbWarning.BorderStyle = BorderStyle.None;
            this.rtbWarning.Dock = DockStyle.Fill;
            this.rtbWarning.Location = new Point(6, 3);
            this.rtbWarning.Margin = new Padding(6, 3, 6, 3);
            this.rtbWarning.Name = "rtbWarning";
            this.rtbWarning.Size = new Size(422, 231);
            this.rtbWarning.TabIndex = 3;
            this.rtbWarning.Text = "";
            // 
            // FormInvalidCertificate
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 297);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(450, 335);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(450, 335);
            this.Name = "FormInvalidCertificate";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FormInvalidCertificate";
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
