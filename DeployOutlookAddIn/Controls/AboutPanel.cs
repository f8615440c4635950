using System.Drawing;
using System.Windows.Forms;
using Setup.Core;
using ZaltaVex.OutlookConnectorTools.Version;

namespace DeployOutlookAddIn.Controls
{
    /// <summary>
    /// Panel of the settings dialog showing the product, its version and build date.
    /// </summary>
    public class AboutPanel : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbProduct;
        private Label lbVersionText;
        private Label lbVersionValue;
        private Label lbBuildDateText;
        private Label lbBuildDateValue;
        private Label lbCopyright;

        public AboutPanel()
        {
            InitializeComponent();
            Localize();
        }

        private void Localize()
        {
            lbProduct.Text = Localizer.Instance.GetText("ABOUT_PRODUCT");
            lbVersionText.Text = Tools.Colon(Localizer.Instance.GetText("ABOUT_VERSION"));
            lbVersionValue.Text = ServerVersion.VersionStr;
            lbBuildDateText.Text = Tools.Colon(Localizer.Instance.GetText("ABOUT_BUILD_DATE"));
            lbBuildDateValue.Text = BuildDate.Date;
            lbCopyright.Text = Localizer.Instance.GetText("ABOUT_COPYRIGHT");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The fifth row holds no control; its 100% style takes up the remaining height, so the
        /// four filled rows keep their fixed sizes when the panel grows.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lbProduct = new Label();
            this.lbVersionText = new Label();
            this.lbVersionValue = new Label();
            this.lbBuildDateText = new Label();
            this.lbBuildDateValue = new Label();
            this.lbCopyright = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lbProduct, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbVersionText, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbVersionValue, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbBuildDateText, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lbBuildDateValue, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lbCopyright, 0, 3);
            this.tableLayoutPanel1.SetColumnSpan(this.lbProduct, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.lbCopyright, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(10);
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbProduct
            // 
            this.lbProduct.AutoSize = true;
            this.lbProduct.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.lbProduct.Margin = new Padding(3, 6, 3, 3);
            this.lbProduct.Name = "lbProduct";
            this.lbProduct.TabIndex = 0;
            // 
            // lbVersionText
            // 
            this.lbVersionText.AutoSize = true;
            this.lbVersionText.Margin = new Padding(3);
            this.lbVersionText.Name = "lbVersionText";
            this.lbVersionText.TabIndex = 1;
            // 
            // lbVersionValue
            // 
            this.lbVersionValue.AutoSize = true;
            this.lbVersionValue.Margin = new Padding(3);
            this.lbVersionValue.Name = "lbVersionValue";
            this.lbVersionValue.TabIndex = 2;
            // 
            // lbBuildDateText
            // 
            this.lbBuildDateText.AutoSize = true;
            this.lbBuildDateText.Margin = new Padding(3);
            this.lbBuildDateText.Name = "lbBuildDateText";
            this.lbBuildDateText.TabIndex = 3;
            // 
            // lbBuildDateValue
            // 
            this.lbBuildDateValue.AutoSize = true;
            this.lbBuildDateValue.Margin = new Padding(3);
            this.lbBuildDateValue.Name = "lbBuildDateValue";
            this.lbBuildDateValue.TabIndex = 4;
            // 
            // lbCopyright
            // 
            this.lbCopyright.AutoSize = true;
            this.lbCopyright.Margin = new Padding(3, 12, 3, 3);
            this.lbCopyright.Name = "lbCopyright";
            this.lbCopyright.TabIndex = 5;
            // 
            // AboutPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "AboutPanel";
            this.Size = new Size(400, 250);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
