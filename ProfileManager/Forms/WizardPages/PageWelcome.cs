/*
 * First wizard page: it disables Back, lists each available language in a combo box and preselects
 * the one stored on the installer. Choosing an entry switches the localizer and writes the
 * resulting language back to the installer. When the installer is initialized for a new profile,
 * Localize hides the language picker and shows profile-specific text. Next then goes to the
 * discovery page instead of the license page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Setup.Forms.WizardPages.Base;
using Setup.Core;

namespace Setup.Forms.WizardPages
{
	public partial class PageWelcome : Page
	{
		#region Private data members

		/// <summary>
		/// Maps a combo box position to a language code, because the box shows translated names
		/// rather than codes.
		/// </summary>
		private Dictionary<int, string> m_indexes = new Dictionary<int, string>();

		#endregion

		#region Public functions

		public PageWelcome() 
		{
			InitializeComponent();

			base.m_btnBack = false;

			m_caption = "Welcome ...";

			Initialize();

			// Runs after Initialize, so the texts follow the language the preselection may have
			// just applied.
			Localize();
		}

		#endregion

		#region Private functions

		private void Initialize()
		{
			// Available languages
			foreach (string lang in Localizer.Instance.AvailableLangs)
			{
				// Items.Count before the Add is the index the new item will take, which keeps key
				// and position aligned.
				this.m_indexes.Add(cbSelectLanguage.Items.Count, lang);

				this.cbSelectLanguage.Items.Add(Localizer.Instance.Translate(lang));

				if (Installer.Instance.InstallLanguage == lang)
				{
					// Setting SelectedIndex raises the change handler wired in
					// InitializeComponent, so the localizer switches during construction as well.
					this.cbSelectLanguage.SelectedIndex = this.m_indexes.Count - 1;
				}
			}
		}

		#endregion

		#region Events functions

		/// <summary>
		/// Stores the localizer's CurrentLang rather than the chosen code, so the installer keeps
		/// whatever language was actually applied.
		/// </summary>
		private void OnCbSelectLanguageSelectedIndexChanged(object sender, EventArgs e)
		{
			// Select Language
			Localizer.Instance.SetLanguage(this.m_indexes[this.cbSelectLanguage.SelectedIndex]);

			// Store Selected Language
			Installer.Instance.InstallLanguage = Localizer.Instance.CurrentLang;
		}	
		#endregion


		public override void Next ()
		{
			Installer.Initialization initType = Installer.Instance.InitializeAs;

			if (initType == Installer.Initialization.NewProfile)
			{
				PageManager.Instance.SetCurrentPage (PageManager.Pages.SmartDiscover);
			}
			else
			{
				PageManager.Instance.SetCurrentPage (PageManager.Pages.License);
			}
		}

		public override void Localize ()
		{
			Installer.Initialization initType = Installer.Instance.InitializeAs;

			if (initType== Installer.Initialization.NewProfile)
			{
				this.lbSelectLang.Visible = false;
				this.cbSelectLanguage.Visible = false;

				this.lbText.Text = Localizer.Instance.GetText("PW_PRF_TEXT");
				m_caption = Dots(Localizer.Instance.GetText("PW_PRF_CAPTION"));
			}
			else
			{
			// Localization
			this.lbSelectLang.Text = Colon(Localizer.Instance.GetText("PW_SELECT_LANG"));
			this.lbText.Text = Localizer.Instance.GetText("PW_TEXT");
			m_caption = Dots(Localizer.Instance.GetText("PW_CAPTION"));
			}
		}
	}
}
