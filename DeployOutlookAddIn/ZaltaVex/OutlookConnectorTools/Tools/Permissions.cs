using System;
using System.Security.Claims;
using System.Security.Principal;
using Zaltavex.GarviTra.Log;

namespace ZaltaVex.OutlookConnectorTools.Tools
{
    /// <summary>
    /// Administrator rights of the process and of the logged user.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// True when the process runs with administrator rights (elevated).
        /// </summary>
        public static bool CheckAdministratorRightsElevation()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    // Under UAC an unelevated administrator's token has the group filtered out, so
                    // this is false until the process is elevated.
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                // Any failure reads as no administrator rights.
                Logger.WriteEx("Unable to check administrator rights elevation", ex);
                return false;
            }
        }

        /// <summary>
        /// True when the logged user is a member of the Administrators group, even when the process is not elevated.
        /// </summary>
        public static bool LoggedUserIsAdministrator()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    SecurityIdentifier administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    // Group membership covers an elevated token. The deny-only claim covers the
                    // filtered token of an unelevated administrator, where the group is present
                    // but disabled.
                    if ((identity.Groups != null && identity.Groups.Contains(administrators)) || identity.HasClaim(ClaimTypes.DenyOnlySid, administrators.Value))
                    {
                        return true;
                    }
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEx("Unable to check whether the logged user is administrator", ex);
                return false;
            }
        }
    }
}
