/*
 * Shows a small top-most window with a localized message and a marquee progress bar while Outlook
 * is taken offline. The window has no control box and is not shown in the taskbar, so the user
 * cannot close it from the title bar; closing it is left to whoever shows it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Shown while the connector takes Outlook offline.
    /// </summary>
    public class FormGoingOffline : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbText;
        private ProgressBar pbProgress;

        public FormGoingOffline()
        {
            InitializeComponent();
            // Localize must run after InitializeComponent, because it writes to lbText, which is
            // null until the designer code creates it.
            Localize();
            // The icon is set after the designer code, so it replaces any icon the designer might
            // assign.
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("GO_OFFLINE_CAPTION"));
            lbText.Text = Localizer.Instance.GetText("GO_OFFLINE_TEXT");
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
            this.lbText = new Label();
            this.pbProgress = new ProgressBar();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lbText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pbProgress, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbText
            // 
            this.lbText.Dock = DockStyle.Fill;
            this.lbText.Name = "lbText";
            this.lbText.TabIndex = 0;
            this.lbText.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pbProgress
            // 
            this.pbProgress.Dock = DockStyle.Fill;
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Style = ProgressBarStyle.Marquee;
            this.pbProgress.TabIndex = 1;
            // 
            // FormGoingOffline
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(360, 100);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGoingOffline";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormGoingOffline";
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
