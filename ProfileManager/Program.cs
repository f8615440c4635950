/*
 * Entry point of the setup and profile manager. It opens a log in the temp folder and picks a UI
 * language, falling back to "en". It optionally waits for Outlook to quit, then initializes the
 * Installer with the newest Outlook found in the registry. Depending on the arguments it either
 * creates a new profile or prepares an installation, then installs silently or runs the wizard. It
 * returns the installation result as the exit code. An exception is logged, shown in a message box
 * unless the run is silent, and turned into Failure, and the log is closed on every path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Setup.Core;
using Setup.Forms;
using Zaltavex.GarviTra.Log;
using ZaltaVex.OutlookConnectorTools.Version;

namespace Setup
{
	/// <summary>
	/// Setup and profile manager (ProfileManager.exe)
	/// <para>ProfileManager.exe [--silent | --passive] [--repair | --uninstall | --administrative] [--noprofile]</para>
	/// <para>ProfileManager.exe --newprofile [--wait]  (started so by the add-in)</para>
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// How long --wait waits for Outlook to quit, in seconds
		/// </summary>
		private const int OutlookQuitTimeout = 120;

		[STAThread]
		private static int Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			Logger.Instance.CreateLog(Path.Combine(Path.GetTempPath(), "ZaltaVex Outlook Sync Setup"));
			Logger.Instance.Enabled = true;

			Installer installer = Installer.Instance;
			Arguments arguments = installer.Arguments;
			Log.Instance.Write(string.Format("{0} {1} started: {2}", Constants.FullSyncName, ServerVersion.VersionStr, Environment.CommandLine));

			try
			{
				Localizer.Instance.InitialiseLangList("ProfileManager.Lang", Assembly.GetExecutingAssembly());
				// Example: a German UI gives "de"; if no resource language "de" is available, "en"
				// is used.
				string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				if (!Localizer.Instance.AvailableLangs.Contains(language))
				{
					language = "en";
				}

				// The wait happens before Initialize, so Outlook is closed before the installer
				// starts its work.
				if (arguments.ArgWait)
				{
					WaitForOutlookToQuit();
				}

				installer.Initialize(language, DetectOutlookType());
				if (arguments.ArgNewProfile)
				{
					installer.CreateNewProfile();
				}
				else
				{
					installer.InitializeInstallation();
				}
				// From here on texts follow the installer's InstallLanguage, which is not
				// necessarily the language passed to Initialize.
				Localizer.Instance.SetLanguage(installer.InstallLanguage);
				Log.Instance.Write(string.Format("Initialized as {0}, Outlook {1}, folder {2}", installer.InitializeAs, installer.DetectedOutlookTypeString, installer.SelectedFolder));

				if (arguments.ArgSilent)
				{
					installer.Install(false);
				}
				else
				{
					// Passive mode opens the wizard on the progress page, whose Init starts the
					// installation without any user input.
					if (arguments.ArgPassive)
					{
						PageManager.Instance.SetCurrentPage(PageManager.Pages.Progress);
					}
					Application.Run(new FormWizardMain());
				}

				Log.Instance.Write(string.Format("Finished with {0} {1}", installer.Installation.Result, installer.LastError));
				// The result of the run becomes the process exit code.
				return installer.Installation.Result;
			}
			catch (Exception ex)
			{
				Log.Instance.WriteException("Setup", ex);
				if (!arguments.ArgSilent)
				{
					MessageBox.Show(ex.Message, Constants.FullSyncName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// Any exception, including one from localization or registry access, ends with
				// Failure.
				return InstallationResult.Failure;
			}
			finally
			{
				// Runs after the return value is computed, so the final log lines above are
				// written before the log closes.
				Logger.Instance.Close();
			}
		}

		/// <summary>
		/// The add-in starts the profile manager and quits Outlook; the profile is imported only into a closed Outlook
		/// </summary>
		private static void WaitForOutlookToQuit()
		{
			// Polls once a second; it returns as soon as no Outlook is running, or after 120
			// checks, and setup then carries on either way.
			for (int second = 0; second < OutlookQuitTimeout && Installer.OutlookIsRunningOnAnyUser(); second++)
			{
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Newest installed Outlook and its bitness
		/// </summary>
		private static Installer.OutlookType DetectOutlookType()
		{
			// Newest first, so the first key found decides the result.
			string[] versions = { "16.0", "15.0", "14.0", "12.0" };
			foreach (string version in versions)
			{
				// The 64-bit view is checked before the 32-bit view for each version.
				foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
				{
					using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
					using (RegistryKey key = hive.OpenSubKey(string.Format(@"Software\Microsoft\Office\{0}\Outlook", version), false))
					{
						if (key == null)
						{
							continue;
						}

						// A missing or non-string Bitness value counts as 32-bit; the comparison
						// ignores case.
						bool x64 = string.Equals(key.GetValue("Bitness") as string, "x64", StringComparison.OrdinalIgnoreCase);
						switch (version)
						{
							case "16.0":
								return x64 ? Installer.OutlookType.Outlook2016_64 : Installer.OutlookType.Outlook2016_32;
							case "15.0":
								return x64 ? Installer.OutlookType.Outlook2013_64 : Installer.OutlookType.Outlook2013_32;
							case "14.0":
								return x64 ? Installer.OutlookType.Outlook2010_64 : Installer.OutlookType.Outlook2010_32;
							// The last listed version maps to a single type whatever its bitness.
							default:
								return Installer.OutlookType.Outlook2007;
						}
					}
				}
			}
			// Unknown is returned when none of the listed keys exists in either view.
			return Installer.OutlookType.Unknown;
		}
	}
}
