/*
 * Lets the user enter incoming, outgoing and, for groupware-only profiles, POP3 server settings in
 * a four-column grid. Init fills each field from the shared Installer instance, falling back to
 * the email address's domain or to the incoming column. CaptureSettings writes the fields back on
 * both Next and SkipBack. Choosing a security level moves a port box between its two well-known
 * ports unless the user typed another port.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Setup.Controls;
using Setup.Core;

namespace Setup.Forms.WizardPages
{
	/// <summary>
	/// Server settings entered by hand: incoming (IMAP), outgoing (SMTP) and, for groupware-only profiles, POP3
	/// </summary>
	public class PageCredentials : Base.Page
	{
		/// <summary>
		/// Default ports per protocol: DefaultPort picks the Tls one when the security level is Tls
		/// and the other one for every other level.
		/// </summary>
		private const int ImapPort = 143;
		private const int ImapTlsPort = 993;
		private const int SmtpPort = 587;
		private const int SmtpTlsPort = 465;
		private const int PopPort = 110;
		private const int PopTlsPort = 995;

		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private Label lbIncoming;
		private Label lbOutgoing;
		private Label lbPop;
		private Label lbServer;
		private Label lbPort;
		private Label lbUsername;
		private Label lbPassword;
		private Label lbSecurity;
		private CustomTextBox tbInHostname;
		private CustomTextBox tbOutHostname;
		private CustomTextBox tbPopHostname;
		private NumericUpDown nudInPort;
		private NumericUpDown nudOutPort;
		private NumericUpDown nudPopPort;
		private CustomTextBox tbInUsername;
		private CustomTextBox tbOutUsername;
		private CustomTextBox tbPopUsername;
		private CustomTextBox tbInPassword;
		private CustomTextBox tbOutPassword;
		private CustomTextBox tbPopPassword;
		private ComboBox cbInSecurity;
		private ComboBox cbOutSecurity;
		private ComboBox cbPopSecurity;

		public PageCredentials()
		{
			InitializeComponent();
			m_caption = "Server settings ...";
		}

		public override void Init()
		{
			base.Init();

			Installer installer = Installer.Instance;
			string domain = GetDomain(installer.EmailAddress);
			// Without an email address the suggested username becomes the login default, and
			// GetDomain returns an empty hostname default.
			string login = string.IsNullOrEmpty(installer.EmailAddress) ? installer.SuggestedUsername : installer.EmailAddress;

			tbInHostname.Text = string.IsNullOrEmpty(installer.InHostname) ? domain : installer.InHostname;
			tbInUsername.Text = string.IsNullOrEmpty(installer.InUsername) ? login : installer.InUsername;
			tbInPassword.Text = installer.InPassword;
			// Setting SelectedIndex raises OnSecuritySelectedIndexChanged when the index changes,
			// which can move nudInPort before SetNud runs. The enum value is used directly as the
			// item index, so the entries in NewSecurity must follow the enum order.
			cbInSecurity.SelectedIndex = (int)installer.InLineSecurityLevel;
			SetNud(nudInPort, installer.InPort, DefaultPort(installer.InLineSecurityLevel, ImapPort, ImapTlsPort));

			// Outgoing defaults copy the incoming text boxes, so the incoming fields must be
			// filled first. A blank outgoing password falls back to the stored incoming password.
			tbOutHostname.Text = string.IsNullOrEmpty(installer.OutHostname) ? tbInHostname.Text : installer.OutHostname;
			tbOutUsername.Text = string.IsNullOrEmpty(installer.OutUsername) ? tbInUsername.Text : installer.OutUsername;
			tbOutPassword.Text = string.IsNullOrEmpty(installer.OutPassword) ? installer.InPassword : installer.OutPassword;
			cbOutSecurity.SelectedIndex = (int)installer.OutLineSecurityLevel;
			SetNud(nudOutPort, installer.OutPort, DefaultPort(installer.OutLineSecurityLevel, SmtpPort, SmtpTlsPort));

			// POP controls are hidden for other profiles, and CaptureSettings then leaves the
			// installer's POP values untouched.
			bool groupwareOnly = installer.GroupwareOnlyProfile;
			lbPop.Visible = groupwareOnly;
			tbPopHostname.Visible = groupwareOnly;
			nudPopPort.Visible = groupwareOnly;
			tbPopUsername.Visible = groupwareOnly;
			tbPopPassword.Visible = groupwareOnly;
			cbPopSecurity.Visible = groupwareOnly;
			if (groupwareOnly)
			{
				tbPopHostname.Text = string.IsNullOrEmpty(installer.PopHostname) ? tbInHostname.Text : installer.PopHostname;
				tbPopUsername.Text = string.IsNullOrEmpty(installer.PopUsername) ? tbInUsername.Text : installer.PopUsername;
				tbPopPassword.Text = string.IsNullOrEmpty(installer.PopPassword) ? installer.InPassword : installer.PopPassword;
				cbPopSecurity.SelectedIndex = (int)installer.PopLineSecurityLevel;
				SetNud(nudPopPort, installer.PopPort, DefaultPort(installer.PopLineSecurityLevel, PopPort, PopTlsPort));
			}
		}

		public override void Next()
		{
			CaptureSettings();
			PageManager.Instance.SetCurrentPage(PageManager.Pages.Progress);
		}

		public override bool SkipBack()
		{
			CaptureSettings();
			return base.SkipBack();
		}

		public override bool ValidatePage()
		{
			bool valid = true;
			// The POP boxes count only for groupware-only profiles, matching their visibility.
			// Ports and security need no check here, because the port box is bounded and each
			// combo allows only list entries.
			CustomTextBox[] required = Installer.Instance.GroupwareOnlyProfile
				? new CustomTextBox[] { tbInHostname, tbInUsername, tbInPassword, tbOutHostname, tbOutUsername, tbOutPassword, tbPopHostname, tbPopUsername, tbPopPassword }
				: new CustomTextBox[] { tbInHostname, tbInUsername, tbInPassword, tbOutHostname, tbOutUsername, tbOutPassword };

			// The loop does not stop at the first gap, so every empty box shows its error at once.
			// Text made only of whitespace counts as empty.
			foreach (CustomTextBox textBox in required)
			{
				if (string.IsNullOrEmpty(textBox.Text.Trim()))
				{
					textBox.ShowError(Localizer.Instance.GetText("EMPTY_VALUE"));
					valid = false;
				}
			}
			return valid;
		}

		public override void Localize()
		{
			m_caption = Dots(Localizer.Instance.GetText("PC_CAPTION"));
			lbIncoming.Text = Localizer.Instance.GetText("PC_INCOMING");
			lbOutgoing.Text = Localizer.Instance.GetText("PC_OUTGOING");
			lbPop.Text = Localizer.Instance.GetText("PC_POP");
			lbServer.Text = Colon(Localizer.Instance.GetText("PC_SERVER"));
			lbPort.Text = Colon(Localizer.Instance.GetText("PC_PORT"));
			lbUsername.Text = Colon(Localizer.Instance.GetText("PC_USERNAME"));
			lbPassword.Text = Colon(Localizer.Instance.GetText("PC_PASSWORD"));
			lbSecurity.Text = Colon(Localizer.Instance.GetText("PC_SECURITY"));
		}

		/// <summary>
		/// Hostnames and usernames are trimmed, but passwords are kept exactly as typed. This runs
		/// from both Next and SkipBack, so edits survive going back.
		/// </summary>
		private void CaptureSettings()
		{
			Installer installer = Installer.Instance;
			installer.InHostname = tbInHostname.Text.Trim();
			installer.InUsername = tbInUsername.Text.Trim();
			installer.InPassword = tbInPassword.Text;
			installer.InPort = (int)nudInPort.Value;
			installer.InLineSecurityLevel = (Installer.LineSecurity)cbInSecurity.SelectedIndex;

			installer.OutHostname = tbOutHostname.Text.Trim();
			installer.OutUsername = tbOutUsername.Text.Trim();
			installer.OutPassword = tbOutPassword.Text;
			installer.OutPort = (int)nudOutPort.Value;
			installer.OutLineSecurityLevel = (Installer.LineSecurity)cbOutSecurity.SelectedIndex;

			if (installer.GroupwareOnlyProfile)
			{
				installer.PopHostname = tbPopHostname.Text.Trim();
				installer.PopUsername = tbPopUsername.Text.Trim();
				installer.PopPassword = tbPopPassword.Text;
				installer.PopPort = (int)nudPopPort.Value;
				installer.PopLineSecurityLevel = (Installer.LineSecurity)cbPopSecurity.SelectedIndex;
			}
		}

		/// <summary>
		/// Returns the text after the last '@', e.g. 'a@b@srv' gives 'srv'. A null address, one
		/// with no '@' or one ending in '@' gives an empty string.
		/// </summary>
		private static string GetDomain(string emailAddress)
		{
			int at = (emailAddress != null) ? emailAddress.LastIndexOf('@') : -1;
			return (at >= 0) ? emailAddress.Substring(at + 1) : string.Empty;
		}

		private static int DefaultPort(Installer.LineSecurity lineSecurity, int port, int tlsPort)
		{
			return (lineSecurity == Installer.LineSecurity.Tls) ? tlsPort : port;
		}

		/// <summary>
		/// The well-known port follows the chosen security, unless another port was entered
		/// </summary>
		private void OnSecuritySelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the three combos built by NewSecurity subscribe, so any combo that is neither
			// the incoming nor the outgoing one is taken as the POP one.
			ComboBox comboBox = (ComboBox)sender;
			Installer.LineSecurity lineSecurity = (Installer.LineSecurity)comboBox.SelectedIndex;
			if (comboBox == cbInSecurity)
			{
				ChangePort(nudInPort, lineSecurity, ImapPort, ImapTlsPort);
			}
			else if (comboBox == cbOutSecurity)
			{
				ChangePort(nudOutPort, lineSecurity, SmtpPort, SmtpTlsPort);
			}
			else
			{
				ChangePort(nudPopPort, lineSecurity, PopPort, PopTlsPort);
			}
		}

		/// <summary>
		/// Moves the port only while it shows one of the two defaults. Example: IMAP at 143 becomes
		/// 993 when switched to Tls, and 143 again when switched back; a typed 10143 stays as it
		/// is.
		/// </summary>
		private void ChangePort(NumericUpDown nud, Installer.LineSecurity lineSecurity, int port, int tlsPort)
		{
			if (nud.Value == port || nud.Value == tlsPort)
			{
				nud.Value = DefaultPort(lineSecurity, port, tlsPort);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private static Label NewLabel(string name, string text, int tabIndex)
		{
			Label label = new Label();
			label.Anchor = AnchorStyles.Left;
			label.AutoSize = true;
			label.Name = name;
			label.TabIndex = tabIndex;
			label.Text = text;
			return label;
		}

		private static CustomTextBox NewTextBox(string name, int tabIndex, bool password)
		{
			CustomTextBox textBox = new CustomTextBox();
			textBox.Dock = DockStyle.Top;
			textBox.Name = name;
			textBox.TabIndex = tabIndex;
			if (password)
			{
				textBox.PasswordChar = '*';
			}
			return textBox;
		}

		/// <summary>
		/// Bounds the port to 1..65535 and starts at 1, outside every default pair, so ChangePort
		/// leaves it alone until it holds a default port.
		/// </summary>
		private static NumericUpDown NewPort(string name, int tabIndex)
		{
			NumericUpDown nud = new NumericUpDown();
			nud.Dock = DockStyle.Top;
			nud.Minimum = 1;
			nud.Maximum = 65535;
			nud.Value = 1;
			nud.Name = name;
			nud.TabIndex = tabIndex;
			return nud;
		}

		/// <summary>
		/// DropDownList limits the choice to the three entries, whose index is cast straight to
		/// Installer.LineSecurity.
		/// </summary>
		private ComboBox NewSecurity(string name, int tabIndex)
		{
			ComboBox comboBox = new ComboBox();
			comboBox.Dock = DockStyle.Top;
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Items.AddRange(new object[] { "None", "STARTTLS", "SSL/TLS" });
			comboBox.Name = name;
			comboBox.TabIndex = tabIndex;
			comboBox.SelectedIndexChanged += new EventHandler(this.OnSecuritySelectedIndexChanged);
			return comboBox;
		}

		/// <summary>
		/// Tab indices run 0-4 down the incoming column, 10-14 down the outgoing column and 20-24
		/// down the POP column, so Tab walks one column at a time. Column 0 holds the row labels,
		/// and the 50% rows 0 and 7 centre the grid vertically.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.lbIncoming = NewLabel("lbIncoming", "Incoming (IMAP)", 100);
			this.lbOutgoing = NewLabel("lbOutgoing", "Outgoing (SMTP)", 101);
			this.lbPop = NewLabel("lbPop", "POP3", 102);
			this.lbServer = NewLabel("lbServer", "Server:", 103);
			this.lbPort = NewLabel("lbPort", "Port:", 104);
			this.lbUsername = NewLabel("lbUsername", "User name:", 105);
			this.lbPassword = NewLabel("lbPassword", "Password:", 106);
			this.lbSecurity = NewLabel("lbSecurity", "Security:", 107);
			this.tbInHostname = NewTextBox("tbInHostname", 0, false);
			this.nudInPort = NewPort("nudInPort", 1);
			this.tbInUsername = NewTextBox("tbInUsername", 2, false);
			this.tbInPassword = NewTextBox("tbInPassword", 3, true);
			this.cbInSecurity = NewSecurity("cbInSecurity", 4);
			this.tbOutHostname = NewTextBox("tbOutHostname", 10, false);
			this.nudOutPort = NewPort("nudOutPort", 11);
			this.tbOutUsername = NewTextBox("tbOutUsername", 12, false);
			this.tbOutPassword = NewTextBox("tbOutPassword", 13, true);
			this.cbOutSecurity = NewSecurity("cbOutSecurity", 14);
			this.tbPopHostname = NewTextBox("tbPopHostname", 20, false);
			this.nudPopPort = NewPort("nudPopPort", 21);
			this.tbPopUsername = NewTextBox("tbPopUsername", 22, false);
			this.tbPopPassword = NewTextBox("tbPopPassword", 23, true);
			this.cbPopSecurity = NewSecurity("cbPopSecurity", 24);
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 4;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
			this.tableLayoutPanel1.Controls.Add(this.lbIncoming, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.lbOutgoing, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.lbPop, 3, 1);
			this.tableLayoutPanel1.Controls.Add(this.lbServer, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.lbPort, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.lbUsername, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.lbPassword, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.lbSecurity, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.tbInHostname, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.nudInPort, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.tbInUsername, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this.tbInPassword, 1, 5);
			this.tableLayoutPanel1.Controls.Add(this.cbInSecurity, 1, 6);
			this.tableLayoutPanel1.Controls.Add(this.tbOutHostname, 2, 2);
			this.tableLayoutPanel1.Controls.Add(this.nudOutPort, 2, 3);
			this.tableLayoutPanel1.Controls.Add(this.tbOutUsername, 2, 4);
			this.tableLayoutPanel1.Controls.Add(this.tbOutPassword, 2, 5);
			this.tableLayoutPanel1.Controls.Add(this.cbOutSecurity, 2, 6);
			this.tableLayoutPanel1.Controls.Add(this.tbPopHostname, 3, 2);
			this.tableLayoutPanel1.Controls.Add(this.nudPopPort, 3, 3);
			this.tableLayoutPanel1.Controls.Add(this.tbPopUsername, 3, 4);
			this.tableLayoutPanel1.Controls.Add(this.tbPopPassword, 3, 5);
			this.tableLayoutPanel1.Controls.Add(this.cbPopSecurity, 3, 6);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 8;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new Size(513, 232);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// PageCredentials
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "PageCredentials";
			this.Size = new Size(513, 232);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
