/*
 * Registers the Outlook add-in under Installer.Instance.RegistryLocation, then the installer and
 * install values. For a LocalMachine installation it also re-enables the add-in. If the add-in
 * registration returns false, the installation is failed with a fixed message and nothing further
 * is written. Other errors map to localized messages and fail the installation. Rollback, unless
 * the run is a repair, deregisters the add-in and then the installer, each in its own try, so a
 * failure in the first step does not stop the second.
 */
using System;
using System.IO;
using Setup.Enums;

namespace Setup.Core.InstallActions
{
	public class UpdateRegistry : Base.InstallAction
	{
		public UpdateRegistry() : base(Localizer.Instance.GetText("UPDATE_REGISTRY"))
		{
		}

		public override void Commit()
		{
			try
			{
				// Register the upper key and add-in to outlook
				if (!RegistryOperations.RegisterOutlookAddIn(Installer.Instance.RegistryLocation))
				{
					// The return skips the installer and install-value registration, so this
					// action leaves nothing more behind.
					Installer.Instance.Installation.Fail();
					m_lastError = "Unable to register install key";
					return;
				}

				Log.Instance.Write(String.Format("Writing install values: {0}", Installer.Instance.RegistryLocation));
				Log.Instance.Write(String.Format("Registering installer values"));
				RegistryOperations.RegisterInstaller(Installer.Instance.InstallationSelectedAs64Bit, Installer.Instance.RegistryLocation);
				Log.Instance.Write(String.Format("Writing install values"));
				RegistryOperations.RegisterInstallValues(Installer.Instance.RegistryLocation);

				// Re enables the outlook addin settings after an update from existent configuration, but
				// only to local machine since user logon registration is corrected on outlook startup.
				if (Installer.Instance.SelectedInstallationType == InstallationType.LocalMachine)
				{
					RegistryOperations.ReenableOutlookAddIn();
				}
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
			// A repair keeps the existing registration, because it was present before this run.
			if (Installer.Instance.InitializeAs != Installer.Initialization.Repair)
			{
				try
				{
					RegistryOperations.DeregisterOutlookAddIn(Installer.Instance.RegistryLocation);
				}
				catch (Exception exc)
				{
					Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
				}

				// This step has its own handler so that it still runs when the add-in
				// deregistration throws.
				try
				{
					RegistryOperations.DeregisterInstaller(Installer.Instance.RegistryLocation);
				}
				catch (Exception exc)
				{
					Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
				}
			}
		}
	}
}
