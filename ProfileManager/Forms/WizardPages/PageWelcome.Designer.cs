using System.Windows.Forms;

namespace Setup.Forms.WizardPages
{
	partial class PageWelcome
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label lbText;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.Label lbSelectLang;
		private System.Windows.Forms.ComboBox cbSelectLanguage;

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
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.lbText = new System.Windows.Forms.Label();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.lbSelectLang = new System.Windows.Forms.Label();
			this.cbSelectLanguage = new System.Windows.Forms.ComboBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.lbText, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 49.99999F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.00001F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(379, 307);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lbText
			// 
			this.lbText.AutoSize = true;
			this.lbText.Location = new System.Drawing.Point(3, 3);
			this.lbText.Margin = new System.Windows.Forms.Padding(3);
			this.lbText.Name = "lbText";
			this.lbText.Size = new System.Drawing.Size(371, 26);
			this.lbText.TabIndex = 0;
			this.lbText.Text = "Welcome. This installer let you walk through the ZaltaVex Outlook Sync installation in a few simple step.";
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 4;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tableLayoutPanel2.Controls.Add(this.lbSelectLang, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.cbSelectLanguage, 2, 0);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 135);
			this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(379, 35);
			this.tableLayoutPanel2.TabIndex = 1;
			// 
			// lbSelectLang
			// 
			this.lbSelectLang.AutoSize = true;
			this.lbSelectLang.Location = new System.Drawing.Point(53, 3);
			this.lbSelectLang.Margin = new System.Windows.Forms.Padding(3);
			this.lbSelectLang.Name = "lbSelectLang";
			this.lbSelectLang.Size = new System.Drawing.Size(87, 13);
			this.lbSelectLang.TabIndex = 0;
			this.lbSelectLang.Text = "Select language:";
			// 
			// cbSelectLanguage
			// 
			this.cbSelectLanguage.Dock = System.Windows.Forms.DockStyle.Top;
			this.cbSelectLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSelectLanguage.FormattingEnabled = true;
			this.cbSelectLanguage.Location = new System.Drawing.Point(153, 3);
			this.cbSelectLanguage.Name = "cbSelectLanguage";
			this.cbSelectLanguage.Size = new System.Drawing.Size(173, 21);
			this.cbSelectLanguage.TabIndex = 1;
			this.cbSelectLanguage.SelectedIndexChanged += new System.EventHandler(this.OnCbSelectLanguageSelectedIndexChanged);
			// 
			// PageWelcome
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "PageWelcome";
			this.Size = new System.Drawing.Size(379, 307);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
