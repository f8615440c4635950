namespace DeployOutlookAddIn.Forms
{
    partial class FormChangePassword
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.btnChangePassword = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.lbGroupFormatPass = new System.Windows.Forms.GroupBox();
            this.tablePasswordFoarmat = new System.Windows.Forms.TableLayoutPanel();
            this.tablePasswordFoarmatTitle = new System.Windows.Forms.TableLayoutPanel();
            this.lbFormatLabel1 = new System.Windows.Forms.Label();
            this.lbFormatLabel2 = new System.Windows.Forms.Label();
            this.lbFormatLabel3 = new System.Windows.Forms.Label();
            this.lbFormatLabel4 = new System.Windows.Forms.Label();
            this.lbFormatLabel5 = new System.Windows.Forms.Label();
            this.tablePasswordFoarmatValue = new System.Windows.Forms.TableLayoutPanel();
            this.lbFormatLabelValue1 = new System.Windows.Forms.Label();
            this.lbFormatLabelValue2 = new System.Windows.Forms.Label();
            this.lbFormatLabelValue3 = new System.Windows.Forms.Label();
            this.lbFormatLabelValue4 = new System.Windows.Forms.Label();
            this.lbFormatLabelValue5 = new System.Windows.Forms.Label();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.tbOldPassword = new Setup.Controls.CustomTextBox();
            this.tbNewPassword1 = new Setup.Controls.CustomTextBox();
            this.tbNewPassword2 = new Setup.Controls.CustomTextBox();
            this.lbOldPassword = new System.Windows.Forms.Label();
            this.lbNewPassword1 = new System.Windows.Forms.Label();
            this.lbNewPassword2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.lbGroupFormatPass.SuspendLayout();
            this.tablePasswordFoarmat.SuspendLayout();
            this.tablePasswordFoarmatTitle.SuspendLayout();
            this.tablePasswordFoarmatValue.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 31F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(380, 296);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel2.Controls.Add(this.progressBar1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.pbProgress, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnChangePassword, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnCancel, 2, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 265);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(375, 31);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.progressBar1.Location = new System.Drawing.Point(78, 3);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(69, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 3;
            this.progressBar1.Visible = false;
            // 
            // pbProgress
            // 
            this.pbProgress.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbProgress.Location = new System.Drawing.Point(3, 3);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(69, 23);
            this.pbProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pbProgress.TabIndex = 2;
            this.pbProgress.Visible = false;
            // 
            // btnChangePassword
            // 
            this.btnChangePassword.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnChangePassword.Location = new System.Drawing.Point(265, 3);
            this.btnChangePassword.Name = "btnChangePassword";
            this.btnChangePassword.Size = new System.Drawing.Size(107, 23);
            this.btnChangePassword.TabIndex = 0;
            this.btnChangePassword.Text = "button1";
            this.btnChangePassword.UseVisualStyleBackColor = true;
            this.btnChangePassword.Click += new System.EventHandler(this.OnBtnChangePasswordClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnCancel.Location = new System.Drawing.Point(153, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(106, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "button2";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.OnBtnCancelClick);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.lbGroupFormatPass, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 0, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 116F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(374, 259);
            this.tableLayoutPanel3.TabIndex = 1;
            // 
            // lbGroupFormatPass
            // 
            this.lbGroupFormatPass.AutoSize = true;
            this.lbGroupFormatPass.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.lbGroupFormatPass.Controls.Add(this.tablePasswordFoarmat);
            this.lbGroupFormatPass.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbGroupFormatPass.Location = new System.Drawing.Point(5, 121);
            this.lbGroupFormatPass.Margin = new System.Windows.Forms.Padding(5);
            this.lbGroupFormatPass.Name = "lbGroupFormatPass";
            this.lbGroupFormatPass.Padding = new System.Windows.Forms.Padding(3, 8, 3, 3);
            this.lbGroupFormatPass.Size = new System.Drawing.Size(364, 133);
            this.lbGroupFormatPass.TabIndex = 5;
            this.lbGroupFormatPass.TabStop = false;
            this.lbGroupFormatPass.Text = "groupBox1";
            // 
            // tablePasswordFoarmat
            // 
            this.tablePasswordFoarmat.AutoSize = true;
            this.tablePasswordFoarmat.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablePasswordFoarmat.ColumnCount = 2;
            this.tablePasswordFoarmat.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 72.90503F));
            this.tablePasswordFoarmat.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.09497F));
            this.tablePasswordFoarmat.Controls.Add(this.tablePasswordFoarmatTitle, 0, 0);
            this.tablePasswordFoarmat.Controls.Add(this.tablePasswordFoarmatValue, 1, 0);
            this.tablePasswordFoarmat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tablePasswordFoarmat.Location = new System.Drawing.Point(3, 21);
            this.tablePasswordFoarmat.Margin = new System.Windows.Forms.Padding(0);
            this.tablePasswordFoarmat.Name = "tablePasswordFoarmat";
            this.tablePasswordFoarmat.RowCount = 1;
            this.tablePasswordFoarmat.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmat.Size = new System.Drawing.Size(358, 109);
            this.tablePasswordFoarmat.TabIndex = 24;
            // 
            // tablePasswordFoarmatTitle
            // 
            this.tablePasswordFoarmatTitle.AutoSize = true;
            this.tablePasswordFoarmatTitle.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablePasswordFoarmatTitle.ColumnCount = 1;
            this.tablePasswordFoarmatTitle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tablePasswordFoarmatTitle.Controls.Add(this.lbFormatLabel1, 0, 0);
            this.tablePasswordFoarmatTitle.Controls.Add(this.lbFormatLabel2, 0, 1);
            this.tablePasswordFoarmatTitle.Controls.Add(this.lbFormatLabel3, 0, 2);
            this.tablePasswordFoarmatTitle.Controls.Add(this.lbFormatLabel4, 0, 3);
            this.tablePasswordFoarmatTitle.Controls.Add(this.lbFormatLabel5, 0, 4);
            this.tablePasswordFoarmatTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tablePasswordFoarmatTitle.Location = new System.Drawing.Point(0, 3);
            this.tablePasswordFoarmatTitle.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.tablePasswordFoarmatTitle.Name = "tablePasswordFoarmatTitle";
            this.tablePasswordFoarmatTitle.RowCount = 5;
            this.tablePasswordFoarmatTitle.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatTitle.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatTitle.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatTitle.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatTitle.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatTitle.Size = new System.Drawing.Size(258, 103);
            this.tablePasswordFoarmatTitle.TabIndex = 24;
            // 
            // lbFormatLabel1
            // 
            this.lbFormatLabel1.AutoSize = true;
            this.lbFormatLabel1.Location = new System.Drawing.Point(3, 2);
            this.lbFormatLabel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabel1.Name = "lbFormatLabel1";
            this.lbFormatLabel1.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabel1.TabIndex = 0;
            this.lbFormatLabel1.Text = "label1";
            // 
            // lbFormatLabel2
            // 
            this.lbFormatLabel2.AutoSize = true;
            this.lbFormatLabel2.Location = new System.Drawing.Point(3, 19);
            this.lbFormatLabel2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabel2.Name = "lbFormatLabel2";
            this.lbFormatLabel2.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabel2.TabIndex = 1;
            this.lbFormatLabel2.Text = "label2";
            // 
            // lbFormatLabel3
            // 
            this.lbFormatLabel3.AutoSize = true;
            this.lbFormatLabel3.Location = new System.Drawing.Point(3, 36);
            this.lbFormatLabel3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabel3.Name = "lbFormatLabel3";
            this.lbFormatLabel3.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabel3.TabIndex = 2;
            this.lbFormatLabel3.Text = "label3";
            // 
            // lbFormatLabel4
            // 
            this.lbFormatLabel4.AutoSize = true;
            this.lbFormatLabel4.Location = new System.Drawing.Point(3, 53);
            this.lbFormatLabel4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabel4.Name = "lbFormatLabel4";
            this.lbFormatLabel4.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabel4.TabIndex = 3;
            this.lbFormatLabel4.Text = "label4";
            // 
            // lbFormatLabel5
            // 
            this.lbFormatLabel5.AutoSize = true;
            this.lbFormatLabel5.Location = new System.Drawing.Point(3, 70);
            this.lbFormatLabel5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabel5.Name = "lbFormatLabel5";
            this.lbFormatLabel5.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabel5.TabIndex = 4;
            this.lbFormatLabel5.Text = "label5";
            // 
            // tablePasswordFoarmatValue
            // 
            this.tablePasswordFoarmatValue.AutoSize = true;
            this.tablePasswordFoarmatValue.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablePasswordFoarmatValue.ColumnCount = 1;
            this.tablePasswordFoarmatValue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tablePasswordFoarmatValue.Controls.Add(this.lbFormatLabelValue1, 0, 0);
            this.tablePasswordFoarmatValue.Controls.Add(this.lbFormatLabelValue2, 0, 1);
            this.tablePasswordFoarmatValue.Controls.Add(this.lbFormatLabelValue3, 0, 2);
            this.tablePasswordFoarmatValue.Controls.Add(this.lbFormatLabelValue4, 0, 3);
            this.tablePasswordFoarmatValue.Controls.Add(this.lbFormatLabelValue5, 0, 4);
            this.tablePasswordFoarmatValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tablePasswordFoarmatValue.Location = new System.Drawing.Point(264, 3);
            this.tablePasswordFoarmatValue.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.tablePasswordFoarmatValue.Name = "tablePasswordFoarmatValue";
            this.tablePasswordFoarmatValue.RowCount = 5;
            this.tablePasswordFoarmatValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablePasswordFoarmatValue.Size = new System.Drawing.Size(94, 103);
            this.tablePasswordFoarmatValue.TabIndex = 25;
            // 
            // lbFormatLabelValue1
            // 
            this.lbFormatLabelValue1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbFormatLabelValue1.AutoSize = true;
            this.lbFormatLabelValue1.Location = new System.Drawing.Point(56, 2);
            this.lbFormatLabelValue1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabelValue1.Name = "lbFormatLabelValue1";
            this.lbFormatLabelValue1.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabelValue1.TabIndex = 0;
            this.lbFormatLabelValue1.Text = "label1";
            this.lbFormatLabelValue1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbFormatLabelValue2
            // 
            this.lbFormatLabelValue2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbFormatLabelValue2.AutoSize = true;
            this.lbFormatLabelValue2.Location = new System.Drawing.Point(56, 19);
            this.lbFormatLabelValue2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabelValue2.Name = "lbFormatLabelValue2";
            this.lbFormatLabelValue2.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabelValue2.TabIndex = 1;
            this.lbFormatLabelValue2.Text = "label2";
            this.lbFormatLabelValue2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbFormatLabelValue3
            // 
            this.lbFormatLabelValue3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbFormatLabelValue3.AutoSize = true;
            this.lbFormatLabelValue3.Location = new System.Drawing.Point(3, 36);
            this.lbFormatLabelValue3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabelValue3.Name = "lbFormatLabelValue3";
            this.lbFormatLabelValue3.Size = new System.Drawing.Size(88, 13);
            this.lbFormatLabelValue3.TabIndex = 2;
            this.lbFormatLabelValue3.Text = "label3";
            this.lbFormatLabelValue3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbFormatLabelValue4
            // 
            this.lbFormatLabelValue4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbFormatLabelValue4.AutoSize = true;
            this.lbFormatLabelValue4.Location = new System.Drawing.Point(56, 53);
            this.lbFormatLabelValue4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabelValue4.Name = "lbFormatLabelValue4";
            this.lbFormatLabelValue4.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabelValue4.TabIndex = 3;
            this.lbFormatLabelValue4.Text = "label4";
            this.lbFormatLabelValue4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lbFormatLabelValue5
            // 
            this.lbFormatLabelValue5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbFormatLabelValue5.AutoSize = true;
            this.lbFormatLabelValue5.Location = new System.Drawing.Point(56, 70);
            this.lbFormatLabelValue5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lbFormatLabelValue5.Name = "lbFormatLabelValue5";
            this.lbFormatLabelValue5.Size = new System.Drawing.Size(35, 13);
            this.lbFormatLabelValue5.TabIndex = 4;
            this.lbFormatLabelValue5.Text = "label5";
            this.lbFormatLabelValue5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel4.Controls.Add(this.tbOldPassword, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.tbNewPassword1, 1, 2);
            this.tableLayoutPanel4.Controls.Add(this.tbNewPassword2, 1, 3);
            this.tableLayoutPanel4.Controls.Add(this.lbOldPassword, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.lbNewPassword1, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.lbNewPassword2, 0, 3);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel4.MaximumSize = new System.Drawing.Size(0, 116);
            this.tableLayoutPanel4.MinimumSize = new System.Drawing.Size(0, 116);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 4;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(368, 116);
            this.tableLayoutPanel4.TabIndex = 2;
            // 
            // tbOldPassword
            // 
            this.tbOldPassword.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbOldPassword.Location = new System.Drawing.Point(150, 3);
            this.tbOldPassword.Name = "textBox1";
            this.tbOldPassword.PasswordChar = '*';
            this.tbOldPassword.Size = new System.Drawing.Size(215, 20);
            this.tbOldPassword.TabIndex = 0;
            // 
            // tbNewPassword1
            // 
            this.tbNewPassword1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbNewPassword1.Location = new System.Drawing.Point(150, 58);
            this.tbNewPassword1.Name = "textBox2";
            this.tbNewPassword1.PasswordChar = '*';
            this.tbNewPassword1.Size = new System.Drawing.Size(215, 20);
            this.tbNewPassword1.TabIndex = 1;
            // 
            // tbNewPassword2
            // 
            this.tbNewPassword2.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbNewPassword2.Location = new System.Drawing.Point(150, 83);
            this.tbNewPassword2.Name = "textBox3";
            this.tbNewPassword2.PasswordChar = '*';
            this.tbNewPassword2.Size = new System.Drawing.Size(215, 20);
            this.tbNewPassword2.TabIndex = 2;
            // 
            // lbOldPassword
            // 
            this.lbOldPassword.AutoSize = true;
            this.lbOldPassword.Location = new System.Drawing.Point(3, 3);
            this.lbOldPassword.Margin = new System.Windows.Forms.Padding(3);
            this.lbOldPassword.Name = "lbOldPassword";
            this.lbOldPassword.Size = new System.Drawing.Size(35, 13);
            this.lbOldPassword.TabIndex = 3;
            this.lbOldPassword.Text = "label1";
            // 
            // lbNewPassword1
            // 
            this.lbNewPassword1.AutoSize = true;
            this.lbNewPassword1.Location = new System.Drawing.Point(3, 58);
            this.lbNewPassword1.Margin = new System.Windows.Forms.Padding(3);
            this.lbNewPassword1.Name = "lbNewPassword1";
            this.lbNewPassword1.Size = new System.Drawing.Size(35, 13);
            this.lbNewPassword1.TabIndex = 4;
            this.lbNewPassword1.Text = "label2";
            // 
            // lbNewPassword2
            // 
            this.lbNewPassword2.AutoSize = true;
            this.lbNewPassword2.Location = new System.Drawing.Point(3, 83);
            this.lbNewPassword2.Margin = new System.Windows.Forms.Padding(3);
            this.lbNewPassword2.Name = "lbNewPassword2";
            this.lbNewPassword2.Size = new System.Drawing.Size(35, 13);
            this.lbNewPassword2.TabIndex = 5;
            this.lbNewPassword2.Text = "label3";
            // 
            // FormChangePassword
            // 
            this.AcceptButton = this.btnChangePassword;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(380, 296);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(371, 39);
            this.Name = "FormChangePassword";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormChangePassword";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.lbGroupFormatPass.ResumeLayout(false);
            this.lbGroupFormatPass.PerformLayout();
            this.tablePasswordFoarmat.ResumeLayout(false);
            this.tablePasswordFoarmat.PerformLayout();
            this.tablePasswordFoarmatTitle.ResumeLayout(false);
            this.tablePasswordFoarmatTitle.PerformLayout();
            this.tablePasswordFoarmatValue.ResumeLayout(false);
            this.tablePasswordFoarmatValue.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.GroupBox lbGroupFormatPass;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private Setup.Controls.CustomTextBox tbOldPassword;
        private Setup.Controls.CustomTextBox tbNewPassword1;
        private Setup.Controls.CustomTextBox tbNewPassword2;
        private System.Windows.Forms.Label lbOldPassword;
        private System.Windows.Forms.Label lbNewPassword1;
        private System.Windows.Forms.Label lbNewPassword2;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button btnChangePassword;
        private System.Windows.Forms.TableLayoutPanel tablePasswordFoarmat;
        private System.Windows.Forms.TableLayoutPanel tablePasswordFoarmatTitle;
        private System.Windows.Forms.TableLayoutPanel tablePasswordFoarmatValue;
        private System.Windows.Forms.Label lbFormatLabel1;
        private System.Windows.Forms.Label lbFormatLabel2;
        private System.Windows.Forms.Label lbFormatLabel3;
        private System.Windows.Forms.Label lbFormatLabel4;
        private System.Windows.Forms.Label lbFormatLabel5;
        private System.Windows.Forms.Label lbFormatLabelValue1;
        private System.Windows.Forms.Label lbFormatLabelValue2;
        private System.Windows.Forms.Label lbFormatLabelValue3;
        private System.Windows.Forms.Label lbFormatLabelValue4;
        private System.Windows.Forms.Label lbFormatLabelValue5;
    }
}
