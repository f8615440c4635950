/*
 * Shows a license dialog that either activates the product with a typed key or deactivates a
 * license that is already active. The constructor builds the controls and fills in localized text
 * and the product code. It then reads the stored license XML and puts the form into one of three
 * states: not activated, activated and still valid, or activated but expired. The OK button's
 * DialogResult holds that state, and the click handler reads it to choose between Activate and
 * Deactivate on the shared LicensePlugin.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DeployOutlookAddIn.License;
using Setup.Controls;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    public class FormLicenseDialog : Form
    {
        #region Private variable

        /// <summary>
        /// Used at every step: Localize reads its product code, CheckActivatedLicense parses the
        /// stored license into it, and the OK handler activates or deactivates through it.
        /// </summary>
        private LicensePlugin m_license = new LicensePlugin();
        /// <summary>
        /// Static, so these strings are shared across instances; each constructor sets them again
        /// in Localize before CheckActivatedLicense reads them.
        /// </summary>
        private static string m_btnDeactive;
        private static string m_textDescriptionDeactive;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tbControlPanel;
        private Button btnLicenseCancel;
        private TableLayoutPanel tableLayoutPanel3;
        private TextBox tbLicenseIntro;
        private TableLayoutPanel tableLayoutPanel5;
        private Label lbReferenceKey;
        private Label lbActivationKey;
        private TextBox tbReferenceKey;
        private CustomTextBox tbActivationKey;
        private Button btnLicenseOk;
       
        #endregion

        #region Constructor
        public FormLicenseDialog()
        {
            InitializeComponent();
            // Localize must run before CheckActivatedLicense, which uses the deactivate strings
            // filled here and may overwrite the intro text set here.
            Localize();
            CheckActivatedLicense();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Return the entered activation key
        /// </summary>
        /// <returns>Activation key</returns>
        public string GetActivateKey()
        {
            return tbActivationKey.Text;
        }        
        #endregion

        #region Private Methods
        /// <summary>
        /// Localize UI elements in current form.
        /// </summary>
        private void Localize()
        {
            btnLicenseOk.Text       = Localizer.Instance.GetText("FRM_BTN_ACTIVATE");
            btnLicenseCancel.Text   = Localizer.Instance.GetText("FRM_BTN_CANCEL");

            m_btnDeactive               = Localizer.Instance.GetText("FRM_BTN_DEACTIVATE");
            // The format argument is two line breaks, so placeholder {0} in the localized text
            // becomes a blank line.
            tbLicenseIntro.Text         = string.Format(Localizer.Instance.GetText("FRM_TEXT_DESCRIPTION_FOR_ACTIVATE"), 
                                                        Environment.NewLine + Environment.NewLine);
            m_textDescriptionDeactive   = string.Format(Localizer.Instance.GetText("FRM_TEXT_DESCRIPTION_FOR_DEACTIVATE"), 
                                                        Environment.NewLine + Environment.NewLine);
            lbReferenceKey.Text         = Localizer.Instance.GetText("FRM_LABLE_REFERENCE_KEY") + ":";
            lbActivationKey.Text        = Localizer.Instance.GetText("FRM_LABLE_ACTIVATION_KEY") + ":";
            tbReferenceKey.Text         = m_license.ProductCode;
        }
        /// <summary>
        /// Close Form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLicenseCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Close this form on the UI thread.
        /// </summary>
        /// <param name="enabled"></param>
        private void EnableForm(bool enabled)
        {
            // When called from another thread, it repeats the same call on the form's UI thread
            // and returns, and that second call closes the form there.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<bool>((s) =>
                {
                    EnableForm(s);
                }), enabled);
                return;
            }
            
            Close();
        }
        /// <summary>
        /// Activate or deactivate license with current key.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLicenseOk_Click(object sender, EventArgs e)
        {   
            // OK is the designer value and means activate. CheckActivatedLicense changes it to
            // Abort for a valid active license, so any other value means deactivate.
            if (btnLicenseOk.DialogResult == DialogResult.OK)
            {
                // An empty key shows an error on the text box and skips Activate.
                if (TextFieldsVerified())
                {
                    string activateKey = tbActivationKey.Text;                    
                    m_license.Activate(activateKey, false);
                }
            }
            else
            {
                m_license.Deactivate();
            }           
        }
        /// <summary>
        /// Check all fields before activation
        /// </summary>
        private bool TextFieldsVerified()
        {
            string errorCanntBenEmpty = Localizer.Instance.GetText("FRM_CHANGEPASS_CANNOT_BE_EMPTY");
            string errorNotSameValues = Localizer.Instance.GetText("FRM_CHANGEPASS_NOT_SAME_VALUES");

            bool isVerified = true;
              
            if (string.IsNullOrEmpty(tbActivationKey.Text))
            {
                isVerified = false;
                tbActivationKey.ShowError(errorCanntBenEmpty);
            } 
            return isVerified;
        }
        /// <summary>
        /// Check if license is activated
        /// </summary>
        private void CheckActivatedLicense()
        {
            // The license XML is looked up by the same product code shown in the reference field.
            var licenseActions  = new LicenseActions(m_license.ProductCode);
            string licenseXml   = licenseActions.LicenseXml;
            m_license.Parse(licenseXml);

            // A positive ExpiredDay counts as still valid: the button becomes Deactivate, the key
            // box turns read-only and the intro shows the deactivation text. A license that is not
            // activated leaves the form in activate mode.
            if (m_license.IsActivated && m_license.ExpiredDay > 0)
            {
                btnLicenseOk.Text           = m_btnDeactive;
                tbLicenseIntro.Text         = m_textDescriptionDeactive;
                btnLicenseOk.DialogResult   = DialogResult.Abort;
                tbActivationKey.ReadOnly    = true;
            }
            else if (m_license.IsActivated && m_license.ExpiredDay <= 0)
            {
                // ExpiredDay is added to today, so a value of -3 gives the date three days ago.
                // That date is shown in the intro followed by a blank line.
                string expiredDate = DateTime.Today.AddDays(m_license.ExpiredDay).ToString();
                tbLicenseIntro.Text         = string.Format(Localizer.Instance.GetText("FRM_TEXT_EXPIRED_LICENSE"),
                                                            expiredDate, Environment.NewLine + Environment.NewLine);
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tbControlPanel = new TableLayoutPanel();
            this.btnLicenseCancel = new Button();
            this.btnLicenseOk = new Button();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.tbLicenseIntro = new TextBox();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.lbReferenceKey = new Label();
            this.lbActivationKey = new Label();
            this.tbReferenceKey = new TextBox();
            this.tbActivationKey = new CustomTextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.tbControlPanel.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.tbControlPanel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 89.55224F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 10.44776F));
            this.tableLayoutPanel1.Size = new Size(380, 268);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tbControlPanel
            // 
            this.tbControlPanel.AutoSize = true;
            this.tbControlPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tbControlPanel.ColumnCount = 3;
            this.tbControlPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            this.tbControlPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.tbControlPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.tbControlPanel.Controls.Add(this.btnLicenseCancel, 1, 0);
            this.tbControlPanel.Controls.Add(this.btnLicenseOk, 2, 0);
            this.tbControlPanel.Dock = DockStyle.Fill;
            this.tbControlPanel.Location = new Point(0, 239);
            this.tbControlPanel.Margin = new Padding(0, 0, 5, 0);
            this.tbControlPanel.Name = "tbControlPanel";
            this.tbControlPanel.RowCount = 1;
            this.tbControlPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tbControlPanel.Size = new Size(375, 29);
            this.tbControlPanel.TabIndex = 1;
            // 
            // btnLicenseCancel
            // 
            this.btnLicenseCancel.DialogResult = DialogResult.Cancel;
            this.btnLicenseCancel.Dock = DockStyle.Top;
            this.btnLicenseCancel.Location = new Point(153, 3);
            this.btnLicenseCancel.Name = "btnLicenseCancel";
            this.btnLicenseCancel.Size = new Size(106, 21);
            this.btnLicenseCancel.TabIndex = 1;
            this.btnLicenseCancel.Text = "button3";
            this.btnLicenseCancel.UseVisualStyleBackColor = true;
            this.btnLicenseCancel.Click += new EventHandler(this.btnLicenseCancel_Click);
            // 
            // btnLicenseOk
            // 
            this.btnLicenseOk.DialogResult = DialogResult.OK;
            this.btnLicenseOk.Dock = DockStyle.Top;
            this.btnLicenseOk.Location = new Point(265, 3);
            this.btnLicenseOk.Name = "btnLicenseOk";
            this.btnLicenseOk.Size = new Size(107, 21);
            this.btnLicenseOk.TabIndex = 0;
            this.btnLicenseOk.Text = "button1";
            this.btnLicenseOk.UseVisualStyleBackColor = true;
            this.btnLicenseOk.Click += new EventHandler(this.btnLicenseOk_Click);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel3.Controls.Add(this.tbLicenseIntro, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel5, 0, 1);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(3, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 46.42857F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 53.57143F));
            this.tableLayoutPanel3.Size = new Size(374, 233);
            this.tableLayoutPanel3.TabIndex = 2;
            // 
            // tbLicenseIntro
            // 
            this.tbLicenseIntro.Dock = DockStyle.Fill;
            this.tbLicenseIntro.Location = new Point(3, 3);
            this.tbLicenseIntro.Multiline = true;
            this.tbLicenseIntro.Name = "tbLicenseIntro";
            this.tbLicenseIntro.ReadOnly = true;
            this.tbLicenseIntro.Size = new Size(368, 102);
            this.tbLicenseIntro.TabIndex = 0;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 27.07182F));
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 72.92818F));
            this.tableLayoutPanel5.Controls.Add(this.lbReferenceKey, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.lbActivationKey, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.tbReferenceKey, 1, 1);
            this.tableLayoutPanel5.Controls.Add(this.tbActivationKey, 1, 0);
            this.tableLayoutPanel5.Dock = DockStyle.Fill;
            this.tableLayoutPanel5.Location = new Point(3, 111);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 2;
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 79.48718F));
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 20.51282F));
            this.tableLayoutPanel5.Size = new Size(368, 119);
            this.tableLayoutPanel5.TabIndex = 2;
            // 
            // lbReferenceKey
            // 
            this.lbReferenceKey.AutoSize = true;
            this.lbReferenceKey.Location = new Point(3, 97);
            this.lbReferenceKey.Margin = new Padding(3);
            this.lbReferenceKey.Name = "lbReferenceKey";
            this.lbReferenceKey.Size = new Size(35, 13);
            this.lbReferenceKey.TabIndex = 2;
            this.lbReferenceKey.Text = "label3";
            // 
            // lbActivationKey
            // 
            this.lbActivationKey.AutoSize = true;
            this.lbActivationKey.Location = new Point(3, 3);
            this.lbActivationKey.Margin = new Padding(3);
            this.lbActivationKey.Name = "lbActivationKey";
            this.lbActivationKey.Size = new Size(35, 13);
            this.lbActivationKey.TabIndex = 1;
            this.lbActivationKey.Text = "label1";
            // 
            // tbReferenceKey
            // 
            this.tbReferenceKey.Dock = DockStyle.Fill;
            this.tbReferenceKey.Location = new Point(102, 97);
            this.tbReferenceKey.Name = "tbReferenceKey";
            this.tbReferenceKey.ReadOnly = true;
            this.tbReferenceKey.Size = new Size(263, 20);
            this.tbReferenceKey.TabIndex = 4;
            // 
            // tbActivationKey
            // 
            this.tbActivationKey.Dock = DockStyle.Fill;
            this.tbActivationKey.Location = new Point(102, 3);
            this.tbActivationKey.Multiline = true;
            this.tbActivationKey.Name = "tbActivationKey";
            this.tbActivationKey.Size = new Size(263, 88);
            this.tbActivationKey.TabIndex = 5;
            // 
            // FormLicenseDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(380, 268);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FormLicenseDialog";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FormLicenseDialog";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tbControlPanel.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
