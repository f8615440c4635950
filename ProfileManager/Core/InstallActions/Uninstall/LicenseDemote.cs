/*
 * Uninstall action with a localized title whose Commit override is empty, so running it changes
 * nothing.
 */
namespace Setup.Core.InstallActions.Uninstall
{
    using Setup.Core.InstallActions.Base;
    
    public class LicenseDemote : InstallAction
    {

        public LicenseDemote()
            : base(Localizer.Instance.GetText("LICENSE_DEMOTE"))
        {
        }

        public override void Commit()
        {
        }
    }
}
