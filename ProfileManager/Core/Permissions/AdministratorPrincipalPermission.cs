/*
 * Builds a PrincipalPermission requiring membership in the built-in Administrators group, either
 * through a static factory or through a declarative security attribute. Both paths resolve the
 * group's account name from its well-known SID and pass a null user name.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Setup.Core.Permissions;

namespace Setup.Core.Permissions
{
    public sealed class AdministratorPrincipalPermission
    {
        public static PrincipalPermission CreatePermission()
        {
            SecurityIdentifier administratorsIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // Translating the SID gives the group name the machine itself uses, so the check does
            // not rely on a fixed English name.
            string administratorGroupName = administratorsIdentifier.Translate(typeof(NTAccount)).Value;

            // A null name lets any identity in this role satisfy the permission.
            return new PrincipalPermission(null, administratorGroupName);
        }
    }

    [SerializableAttribute]
    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    [ComVisibleAttribute(true)]
    public sealed class AdministratorPrincipalPermissionAttribute : CodeAccessSecurityAttribute
    {
        /// <summary>
        /// The action, such as Demand, tells the runtime how to apply the permission.
        /// </summary>
        public AdministratorPrincipalPermissionAttribute(SecurityAction action)
            : base(action)
        { }

        public override IPermission CreatePermission()
        {
            SecurityIdentifier administratorsIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            string administratorGroupName = administratorsIdentifier.Translate(typeof(NTAccount)).Value;

            return new PrincipalPermission(null, administratorGroupName);
        }
    }
}
