namespace Setup.Core.InstallActions.Install
{
    using System;
    using DeployOutlookAddIn.License;
    using Setup.Core.InstallActions.Base;

    /// <summary>
    /// Activates the licence key found for the profile (SmartDiscover) through the add-in's licensing client
    /// </summary>
    public class ActivateLicense : InstallAction
    {
        public ActivateLicense()
            : base(Localizer.Instance.GetText("ACTIVATE_LICENSE"))
        {
        }

        /// <summary>
        /// Neither a failed activation nor an exception fails the installation; both only set
        /// m_lastError, so the installation continues.
        /// </summary>
        public override void Commit()
        {
            try
            {
                if (!Installer.Instance.LicenseFound)
                {
                    Log.Instance.Write("No license key to activate");
                    return;
                }

                Log.Instance.Write("Activating license");

                // the add-in's own licence dialog is not shown from the installation thread; the result is logged here
                LicensePlugin licensePlugin = new LicensePlugin();
                if (licensePlugin.Activate(Installer.Instance.LicenseKey, true))
                {
                    Log.Instance.Write("License activated");
                }
                else
                {
                    Log.Instance.Write("License not activated");
                    m_lastError = Localizer.Instance.GetText("LICENSE_NOT_ACTIVATED");
                }
            }
            catch (Exception e)
            {
                Log.Instance.Write(String.Format("{0} {1}", e.Message, e.StackTrace));
                m_lastError = Localizer.Instance.GetText("EXCP_GENERAL");
            }
        }
    }
}
