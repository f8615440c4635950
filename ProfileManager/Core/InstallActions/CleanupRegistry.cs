/*
 * Removes the installer, install-value and configuration-location registry entries under
 * Installer.Instance.RegistryLocation. Any exception is logged and its raw message kept in
 * m_lastError, without failing the installation.
 */
using System;

namespace Setup.Core.InstallActions
{
	public class CleanupRegistry : Base.InstallAction
	{
		public CleanupRegistry() : base(Localizer.Instance.GetText("CLEANUP_REGISTRY"))
		{
		}

		public override void Commit()
		{
			try
			{
				// A throw from any of these calls skips the calls after it.
				RegistryOperations.DeregisterInstaller(Installer.Instance.RegistryLocation);
				RegistryOperations.DeregisterInstallValues(Installer.Instance.RegistryLocation);
				RegistryOperations.DeregisterConfigurationLocation(Installer.Instance.RegistryLocation);
			}
			catch (Exception exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
				m_lastError = exc.Message;
			}
		}
	}
}
