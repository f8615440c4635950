/*
 * Collects file paths in a list and, on Attach, adds each one as an attachment to the mail item
 * open in Outlook's active inspector window. Add and Remove change the list and then call
 * EnableButtons. If no mail is open or Outlook throws, an error box appears and the form stays
 * open with its list intact; on success it closes with OK. The COM objects picked up during
 * attaching are released in the finally block.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OutlookConnector.Forms;
using Setup.Core;
using Zaltavex.GarviTra.Log;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Lets the user pick files and attaches them to the message being written in the active Outlook window.
    /// </summary>
    public class FormSmartAttach : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbFiles;
        private ListBox lbxFiles;
        private FlowLayoutPanel flpFileButtons;
        private Button btnAdd;
        private Button btnRemove;
        private FlowLayoutPanel flpButtons;
        private Button btnAttach;
        private Button btnCancel;

        public FormSmartAttach()
        {
            InitializeComponent();
            Localize();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("SA_CAPTION"));
            lbFiles.Text = Tools.Colon(Localizer.Instance.GetText("SA_FILES"));
            btnAdd.Text = Tools.Dots(Localizer.Instance.GetText("SA_BTN_ADD"));
            btnRemove.Text = Localizer.Instance.GetText("SA_BTN_REMOVE");
            btnAttach.Text = Localizer.Instance.GetText("SA_BTN_ATTACH");
            btnCancel.Text = Localizer.Instance.GetText("FRM_BTN_CANCEL");
        }

        /// <summary>
        /// Remove needs a selected row and Attach needs at least one file. The designer starts both
        /// disabled, which matches the empty list.
        /// </summary>
        private void EnableButtons()
        {
            btnRemove.Enabled = lbxFiles.SelectedIndex >= 0;
            btnAttach.Enabled = lbxFiles.Items.Count > 0;
        }

        private void OnBtnAddClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Localizer.Instance.GetText("DIALOG_SELECT_FILE");
                dialog.CheckFileExists = true;
                dialog.Multiselect = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (string file in dialog.FileNames)
                    {
                        // Contains compares strings exactly, so picking the same path twice adds
                        // it once, while the same path in different letter case is added again.
                        if (!lbxFiles.Items.Contains(file))
                        {
                            lbxFiles.Items.Add(file);
                        }
                    }
                }
            }
            // Also runs when the file dialog is cancelled, which leaves the state unchanged.
            EnableButtons();
        }

        private void OnBtnRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 with no selection, and RemoveAt(-1) would throw.
            if (lbxFiles.SelectedIndex >= 0)
            {
                lbxFiles.Items.RemoveAt(lbxFiles.SelectedIndex);
            }
            EnableButtons();
        }

        private void OnLbxFilesSelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        /// <summary>
        /// Attach has no DialogResult in the designer, so the form closes only from the success
        /// path below; the error paths return or fall through with the form still open.
        /// </summary>
        private void OnBtnAttachClick(object sender, EventArgs e)
        {
            Outlook.Inspector inspector = null;
            Outlook.MailItem mail = null;
            Outlook.Attachments attachments = null;
            try
            {
                inspector = Globals.ThisAddIn.Application.ActiveInspector();
                if (inspector != null)
                {
                    // The as cast yields null when the open item is not a mail, for example an
                    // appointment, which leads to the same no-message error as having no
                    // inspector.
                    mail = inspector.CurrentItem as Outlook.MailItem;
                }
                if (mail == null)
                {
                    using (FormCustomMessageBox msg = new FormCustomMessageBox(Localizer.Instance.GetText("FRM_ERROR"), Localizer.Instance.GetText("SA_NO_MESSAGE")))
                    {
                        msg.StartPosition = FormStartPosition.CenterParent;
                        msg.ShowDialog(this);
                    }
                    return;
                }

                attachments = mail.Attachments;
                // If Add throws partway, the files already added stay on the message and the rest
                // are skipped; the catch shows the error and the list is left unchanged.
                foreach (string file in lbxFiles.Items)
                {
                    // The display name is the file name without its folder, so C:\docs\a.pdf
                    // appears as a.pdf; Type.Missing leaves the position to Outlook.
                    attachments.Add(file, Outlook.OlAttachmentType.olByValue, Type.Missing, Path.GetFileName(file));
                }

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to attach files: {0}", ex.Message));
                using (FormCustomMessageBox msg = new FormCustomMessageBox(Localizer.Instance.GetText("FRM_ERROR"), ex.Message))
                {
                    msg.StartPosition = FormStartPosition.CenterParent;
                    msg.ShowDialog(this);
                }
            }
            finally
            {
                // Releases the references in the reverse order they were obtained, and skips any
                // that were never set or are not COM objects.
                if (attachments != null && Marshal.IsComObject(attachments))
                {
                    Marshal.ReleaseComObject(attachments);
                }
                if (mail != null && Marshal.IsComObject(mail))
                {
                    Marshal.ReleaseComObject(mail);
                }
                if (inspector != null && Marshal.IsComObject(inspector))
                {
                    Marshal.ReleaseComObject(inspector);
                }
            }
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
        /// The list row takes all spare height and the button row is fixed at 35 pixels, so
        /// resizing the window only grows the list.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lbFiles = new Label();
            this.lbxFiles = new ListBox();
            this.flpFileButtons = new FlowLayoutPanel();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.flpButtons = new FlowLayoutPanel();
            this.btnAttach = new Button();
            this.btnCancel = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flpFileButtons.SuspendLayout();
            this.flpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.Controls.Add(this.lbFiles, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbxFiles, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flpFileButtons, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.flpButtons, 0, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.lbFiles, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.flpButtons, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbFiles
            // 
            this.lbFiles.AutoSize = true;
            this.lbFiles.Margin = new Padding(3);
            this.lbFiles.Name = "lbFiles";
            this.lbFiles.TabIndex = 0;
            // 
            // lbxFiles
            // 
            this.lbxFiles.Dock = DockStyle.Fill;
            this.lbxFiles.HorizontalScrollbar = true;
            this.lbxFiles.IntegralHeight = false;
            this.lbxFiles.Name = "lbxFiles";
            this.lbxFiles.TabIndex = 1;
            this.lbxFiles.SelectedIndexChanged += new EventHandler(this.OnLbxFilesSelectedIndexChanged);
            // 
            // flpFileButtons
            // 
            this.flpFileButtons.AutoSize = true;
            this.flpFileButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flpFileButtons.Controls.Add(this.btnAdd);
            this.flpFileButtons.Controls.Add(this.btnRemove);
            this.flpFileButtons.FlowDirection = FlowDirection.TopDown;
            this.flpFileButtons.Margin = new Padding(0);
            this.flpFileButtons.Name = "flpFileButtons";
            this.flpFileButtons.TabIndex = 2;
            // 
            // btnAdd
            // 
            this.btnAdd.AutoSize = true;
            this.btnAdd.MinimumSize = new Size(100, 23);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.TabIndex = 0;
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new EventHandler(this.OnBtnAddClick);
            // 
            // btnRemove
            // 
            this.btnRemove.AutoSize = true;
            this.btnRemove.Enabled = false;
            this.btnRemove.MinimumSize = new Size(100, 23);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.TabIndex = 1;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.OnBtnRemoveClick);
            // 
            // flpButtons
            // 
            this.flpButtons.Controls.Add(this.btnCancel);
            this.flpButtons.Controls.Add(this.btnAttach);
            this.flpButtons.Dock = DockStyle.Fill;
            this.flpButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flpButtons.Margin = new Padding(0);
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.TabIndex = 3;
            // 
            // btnAttach
            // 
            this.btnAttach.AutoSize = true;
            this.btnAttach.Enabled = false;
            this.btnAttach.MinimumSize = new Size(90, 23);
            this.btnAttach.Name = "btnAttach";
            this.btnAttach.TabIndex = 0;
            this.btnAttach.UseVisualStyleBackColor = true;
            this.btnAttach.Click += new EventHandler(this.OnBtnAttachClick);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.MinimumSize = new Size(90, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 1;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormSmartAttach
            // 
            this.AcceptButton = this.btnAttach;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(440, 260);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(360, 220);
            this.Name = "FormSmartAttach";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormSmartAttach";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flpFileButtons.ResumeLayout(false);
            this.flpFileButtons.PerformLayout();
            this.flpButtons.ResumeLayout(false);
            this.flpButtons.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
