/*
 * Removes the Outlook add-in registration under Installer.Instance.RegistryLocation. An exception
 * is logged and its raw message kept in m_lastError, but the installation is not failed.
 */
using System;

namespace Setup.Core.InstallActions
{
    public class DeregisterOutlook : Base.InstallAction
    {
        public DeregisterOutlook() : base(Localizer.Instance.GetText("DEREGISTER_OUTLOOK"))
        {
        }

        public override void Commit()
        {
            try
            {
                RegistryOperations.DeregisterOutlookAddIn(Installer.Instance.RegistryLocation);
            }
            catch (Exception exc)
            {
                Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
                m_lastError = exc.Message;
            }
        }
    }
}
