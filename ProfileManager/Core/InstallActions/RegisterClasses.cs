/*
 * Registers the class DLL that matches the selected bitness, Redemption64.dll for 64-bit and
 * Redemption.dll otherwise, from Installer.Instance.SelectedFolder. Rollback deregisters the same
 * file, chosen by the same flag, unless the run is a repair, in which case the registration is
 * kept. Commit errors are logged, stored as localized messages and fail the installation. Rollback
 * errors are only logged. Commit and Rollback must pick the file in the same way, or Rollback
 * would deregister a DLL that was never registered.
 */
using System;
using System.IO;

namespace Setup.Core.InstallActions
{
	public class RegisterClasses : Base.InstallAction
	{
		public RegisterClasses() : base(Localizer.Instance.GetText("REGISTER_CLASSES"))
		{
		}

		public override void Commit()
		{
			try
			{
				if (Installer.Instance.InstallationSelectedAs64Bit)
				{
					RegistryOperations.RegisterClass(String.Format(@"{0}\Redemption64.dll", Installer.Instance.SelectedFolder));
				}
				else
				{
					RegistryOperations.RegisterClass(String.Format(@"{0}\Redemption.dll", Installer.Instance.SelectedFolder));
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
				// A repair keeps the existing registration, because it was present before this
				// run.
				if (Installer.Instance.InitializeAs != Installer.Initialization.Repair)
				{
					if (Installer.Instance.InstallationSelectedAs64Bit)
					{
						RegistryOperations.DeregisterClass(String.Format(@"{0}\Redemption64.dll", Installer.Instance.SelectedFolder));
					}
					else
					{
						RegistryOperations.DeregisterClass(String.Format(@"{0}\Redemption.dll", Installer.Instance.SelectedFolder));
					}
				}
			}
			catch (Exception exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
			}
		}
	}
}
