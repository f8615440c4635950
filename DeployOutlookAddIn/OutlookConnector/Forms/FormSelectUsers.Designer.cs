namespace OutlookConnector.Forms
{
    partial class FormSelectUsers
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cbSelectSuggestion = new System.Windows.Forms.ComboBox();
            this.tvSearchResult = new System.Windows.Forms.TreeView();
            this.tbSelection = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tbSearchBox = new System.Windows.Forms.TextBox();
            this.lbSearchBox = new System.Windows.Forms.Label();
            this.lbSelected = new System.Windows.Forms.Label();
            this.btnSelectFromAddressBook = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.cbSelectSuggestion, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tvSearchResult, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tbSelection, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbSelected, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.btnSelectFromAddressBook, 0, 3);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 64.70588F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 35.29412F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(373, 374);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // cbSelectSuggestion
            // 
            this.cbSelectSuggestion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbSelectSuggestion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSelectSuggestion.FormattingEnabled = true;
            this.cbSelectSuggestion.Items.AddRange(new object[] {
            "Suggested contacts",
            "Subscribed contacts"});
            this.cbSelectSuggestion.Location = new System.Drawing.Point(3, 3);
            this.cbSelectSuggestion.Name = "cbSelectSuggestion";
            this.cbSelectSuggestion.Size = new System.Drawing.Size(367, 21);
            this.cbSelectSuggestion.TabIndex = 0;
            this.cbSelectSuggestion.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            // 
            // tvSearchResult
            // 
            this.tvSearchResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvSearchResult.FullRowSelect = true;
            this.tvSearchResult.HideSelection = false;
            this.tvSearchResult.Location = new System.Drawing.Point(3, 63);
            this.tvSearchResult.Name = "tvSearchResult";
            this.tvSearchResult.ShowLines = false;
            this.tvSearchResult.ShowPlusMinus = false;
            this.tvSearchResult.ShowRootLines = false;
            this.tvSearchResult.Size = new System.Drawing.Size(367, 144);
            this.tvSearchResult.TabIndex = 2;
            this.tvSearchResult.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseDoubleClick);
            this.tvSearchResult.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvUsers_MouseDown);
            // 
            // tbSelection
            // 
            this.tbSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbSelection.Location = new System.Drawing.Point(3, 260);
            this.tbSelection.Multiline = true;
            this.tbSelection.Name = "tbSelection";
            this.tbSelection.Size = new System.Drawing.Size(367, 75);
            this.tbSelection.TabIndex = 3;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel2.Controls.Add(this.btnSelect, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnOk, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnCancel, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.progressBar, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 341);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(367, 30);
            this.tableLayoutPanel2.TabIndex = 4;
            // 
            // btnSelect
            // 
            this.btnSelect.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnSelect.Location = new System.Drawing.Point(130, 3);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(74, 23);
            this.btnSelect.TabIndex = 0;
            this.btnSelect.Text = "Select";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.OnBtnSelectClick);
            // 
            // btnOk
            // 
            this.btnOk.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnOk.Location = new System.Drawing.Point(210, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(74, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.OnBtnOkClick);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnCancel.Location = new System.Drawing.Point(290, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(74, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.OnBtnCancelClick);
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.progressBar.Location = new System.Drawing.Point(3, 3);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(121, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 3;
            this.progressBar.Visible = false;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.tbSearchBox, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.lbSearchBox, 0, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(2, 32);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(369, 26);
            this.tableLayoutPanel3.TabIndex = 5;
            // 
            // tbSearchBox
            // 
            this.tbSearchBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbSearchBox.Location = new System.Drawing.Point(63, 3);
            this.tbSearchBox.Name = "tbSearchBox";
            this.tbSearchBox.Size = new System.Drawing.Size(303, 20);
            this.tbSearchBox.TabIndex = 1;
            this.tbSearchBox.TextChanged += new System.EventHandler(this.OnSearchedTextChanged);
            // 
            // lbSearchBox
            // 
            this.lbSearchBox.AutoSize = true;
            this.lbSearchBox.Location = new System.Drawing.Point(3, 3);
            this.lbSearchBox.Margin = new System.Windows.Forms.Padding(3);
            this.lbSearchBox.Name = "lbSearchBox";
            this.lbSearchBox.Size = new System.Drawing.Size(44, 13);
            this.lbSearchBox.TabIndex = 2;
            this.lbSearchBox.Text = "Search:";
            // 
            // lbSelected
            // 
            this.lbSelected.AutoSize = true;
            this.lbSelected.Location = new System.Drawing.Point(3, 240);
            this.lbSelected.Margin = new System.Windows.Forms.Padding(3);
            this.lbSelected.Name = "lbSelected";
            this.lbSelected.Size = new System.Drawing.Size(52, 13);
            this.lbSelected.TabIndex = 6;
            this.lbSelected.Text = "Selected:";
            // 
            // btnSelectFromAddressBook
            // 
            this.btnSelectFromAddressBook.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnSelectFromAddressBook.Location = new System.Drawing.Point(3, 213);
            this.btnSelectFromAddressBook.Name = "btnSelectFromAddressBook";
            this.btnSelectFromAddressBook.Size = new System.Drawing.Size(367, 21);
            this.btnSelectFromAddressBook.TabIndex = 7;
            this.btnSelectFromAddressBook.Text = "Select From Address Book";
            this.btnSelectFromAddressBook.UseVisualStyleBackColor = true;
            this.btnSelectFromAddressBook.Click += new System.EventHandler(this.OnBtnSelectFromAddressBook_Click);
            // 
            // FormSelectUsers
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(373, 374);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(389, 412);
            this.Name = "FormSelectUsers";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select Users";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox cbSelectSuggestion;
        private System.Windows.Forms.TextBox tbSearchBox;
        private System.Windows.Forms.TreeView tvSearchResult;
        private System.Windows.Forms.TextBox tbSelection;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Label lbSearchBox;
        private System.Windows.Forms.Label lbSelected;
        private System.Windows.Forms.Button btnSelectFromAddressBook;

        public enum SelectType
        {
            SharedAccount,
            FolderRights,
        }
    }
}
