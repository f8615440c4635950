/*
 * Grants the built-in Everyone group read, write, attribute and delete rights on a Licenses folder
 * under the all-users profile, inherited by its subfolders and files, as an install step. Commit
 * creates the folder if needed, adds the rule, and keeps both the folder and the rule in fields so
 * Rollback can remove that same rule. Failures are logged and turned into a localized message in
 * m_lastError instead of being thrown.
 */
namespace Setup.Core.InstallActions.Install
{
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Setup.Core.InstallActions.Base;


    public class LicensePrivileges : InstallAction
    {
        private FileSystemAccessRule m_accessRule;
        private DirectoryInfo m_dirInfo;

        public LicensePrivileges()
            : base(Localizer.Instance.GetText("LICENSE_PRIVILEGES"))
        {
        }

        /// <summary>
        /// Reads ALLUSERSPROFILE and returns false when the variable is unset or empty.
        /// </summary>
        private bool AllUsersProfile(out string profilePath)
        {
            bool retVal = false;
            profilePath = null;

            profilePath = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            if (!string.IsNullOrEmpty(profilePath))
            {
                return true;
            }
            else
			{
                return retVal;
			}
        }

        public override void Commit()
        {
            try
            {
				string profilePath;
				if (AllUsersProfile(out profilePath))
				{
                    string dirPath = String.Format("{0}\\ZaltaVex\\Licenses\\", profilePath);
                    
                    Log.Instance.Write(String.Format("Setting ACL on {0}", dirPath));
					// CreateDirectory returns the existing folder when it is already there, so a
					// repeated Commit reuses it instead of failing.
					m_dirInfo = Directory.CreateDirectory(dirPath);

					DirectorySecurity ds = m_dirInfo.GetAccessControl();

					SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
					// The rule is stored in m_accessRule as it is added, and Rollback checks that
					// field to decide whether there is anything to undo. ContainerInherit |
					// ObjectInherit with PropagationFlags.None applies the rule to the folder and
					// to everything created below it.
					ds.AddAccessRule(
						m_accessRule = new FileSystemAccessRule(everyone, FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit , PropagationFlags.None, AccessControlType.Allow)
					);

					m_dirInfo.SetAccessControl(ds);

					Log.Instance.Write(String.Format("ACLs set"));
				}
				else
				{
                    Log.Instance.Write(String.Format("Profile path not found"));
				}
            }
            catch (DirectoryNotFoundException de)
            {
                // This handler must stay ahead of the IOException one. DirectoryNotFoundException
                // derives from IOException and would otherwise get the generic I/O message.
                Log.Instance.Write(String.Format("{0} {1}", de.Message, de.StackTrace));
                m_lastError = Localizer.Instance.GetText("EXCP_DIRNOTFOUND");
            }
            catch (IOException ioe)
            {
                Log.Instance.Write(String.Format("{0} {1}", ioe.Message, ioe.StackTrace));
                m_lastError = Localizer.Instance.GetText("EXCP_IOPROBLEM");
            }
            catch (NotSupportedException nse)
            {
                Log.Instance.Write(String.Format("{0} {1}", nse.Message, nse.StackTrace));
                m_lastError = Localizer.Instance.GetText("EXCP_NOTSUPPORTED");
            }
            catch (UnauthorizedAccessException ute)
            {
                Log.Instance.Write(String.Format("{0} {1}", ute.Message, ute.StackTrace));
                m_lastError = Localizer.Instance.GetText("EXCP_UNAUTHORIZED");
            }
            catch (Exception e)
            {
                Log.Instance.Write(String.Format("{0} {1}", e.Message, e.StackTrace));
                m_lastError = Localizer.Instance.GetText("EXCP_GENERAL");
            }
        }

        public override void Rollback()
        {
			try
			{
                // Nothing is removed in repair mode, or when Commit never reached AddAccessRule.
                // Any failure here is only logged.
                if (Installer.Instance.InitializeAs != Installer.Initialization.Repair && m_accessRule != null)
				{
					DirectorySecurity ds = m_dirInfo.GetAccessControl();
					ds.RemoveAccessRule(m_accessRule);
					m_dirInfo.SetAccessControl(ds);
				}
			}
			catch (Exception e)
			{
                Log.Instance.Write(String.Format("{0} {1}", e.Message, e.StackTrace));
			}
        }
    }
}
