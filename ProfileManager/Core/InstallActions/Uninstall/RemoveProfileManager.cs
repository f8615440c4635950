/*
 * Uninstall step that removes all links through the inherited RemoveAllLinks. Any exception is
 * discarded without logging, so the uninstall carries on regardless.
 */
namespace Setup.Core.InstallActions.Uninstall
{
	using System.Security.AccessControl;
	using System.Security.Principal;
	using Setup.Core.InstallActions.CommonActions;
	using System;

    public class RemoveProfileManager : ProfileManagerBase
    {
        public RemoveProfileManager()
            : base(Localizer.Instance.GetText("REMOVE_PROFILE_MANAGER"))
        {
        }

        public override void Commit()
        {
            try
            {
                RemoveAllLinks();
            }
            catch (Exception)
            {
            }
        }
    }
}
