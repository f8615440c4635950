/*
 * Sets up an Outlook mail profile when Installer.Instance.CreateOutlookProfile is true. The HTML
 * mail format and TNEF registry tweaks are best-effort, and their errors are only logged. It then
 * records the Outlook executable path, points POP at the local host unless the profile is
 * groupware-only, creates the PRF file and writes the profile info. The path returned by
 * WriteProfileInfo is kept in m_targetFile so that Rollback can delete it. Rollback also calls
 * Profile.DeleteProfileInfo for the install folder.
 */
using System;
using System.IO;

namespace Setup.Core.InstallActions
{
	public class OutlookProfile : Base.InstallAction
	{
		/// <summary>
		/// Set only when WriteProfileInfo completes. It stays null if Commit failed earlier or
		/// skipped profile creation.
		/// </summary>
		private string m_targetFile;

		public OutlookProfile() : base(Localizer.Instance.GetText("OUTLOOK_PROFILE"))
		{
		}

		public override void Commit()
		{
			try
			{
				if (Installer.Instance.CreateOutlookProfile)
				{
					try
					{
						RegistryOperations.ChangeMailFormatToHTML();
					}
					catch(Exception exc)
					{
						Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
					}

					try
					{
						// EvaluateTnef(true) runs only when TnefIsDisabled reports false.
						if (!RegistryOperations.TnefIsDisabled())
						{
							RegistryOperations.EvaluateTnef(true);
						}
					}
					catch (Exception exc)
					{
						Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
					}

					Installer.Instance.OutlookExecutablePath = RegistryOperations.GetOutlookExecutablePath();
					if (!Installer.Instance.GroupwareOnlyProfile)
					{
						// The POP server is the loopback address with the user "Connector". These
						// values are set before CreatePrfFile and WriteProfileInfo run.
						Installer.Instance.PopHostname = "127.0.0.1";
						Installer.Instance.PopUsername = "Connector";
					}

					Installer.Instance.CreatePrfFile();

					m_targetFile = Profile.WriteProfileInfo();
				}
			}
			catch (DirectoryNotFoundException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_DIRNOTFOUND");
				Installer.Instance.Installation.Fail();
			}
			catch (IOException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_IOPROBLEM");
				Installer.Instance.Installation.Fail();
			}
			catch (NotSupportedException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_NOTSUPPORTED");
				Installer.Instance.Installation.Fail();
			}
			catch (UnauthorizedAccessException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_UNAUTHORIZED");
				Installer.Instance.Installation.Fail();
			}
			catch (Exception exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_GENERAL");
				Installer.Instance.Installation.Fail();
			}
		}

		public override void Rollback()
		{
			try
			{
				// This deletion is skipped when no profile info file was written.
				// DeleteProfileInfo below is still called in every case.
				if (!String.IsNullOrEmpty(m_targetFile))
				{
					File.Delete(m_targetFile);
				}

				Profile.DeleteProfileInfo(Installer.Instance.SelectedFolder);
			}
			catch (Exception exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
			}
		}
	}
}
