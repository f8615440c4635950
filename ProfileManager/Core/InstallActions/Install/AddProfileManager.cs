/*
 * Copies the running setup executable, and the assemblies beside it that it references directly or
 * indirectly, into a "Profile Manager" subfolder of the selected installation folder. It then
 * creates a start menu shortcut to that copy which passes the new-profile argument. In Commit a
 * copy failure is fatal: it logs, sets the error text and fails the whole installation, while a
 * failed link is only logged. File operations go through the one FsManip kept in a field, whose
 * Rollback is called on rollback together with deleting the link. A repair skips that rollback.
 */
namespace Setup.Core.InstallActions.Install
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Setup.Core.InstallActions.CommonActions;

    /// <summary>
    /// Installs the profile manager: itself as "Profile Manager\ProfileManager.exe" (started by the add-in to create
    /// new profiles) and its link in the start menu; RemoveProfileManager removes the links again
    /// </summary>
    public class AddProfileManager : ProfileManagerBase
    {
        private const string ProfileManagerFolder = "Profile Manager";
        private const string ProfileManagerExe = "ProfileManager.exe";

        private FsManip m_fsManip = new FsManip();
        private string m_linkFile;

        public AddProfileManager()
            : base(Localizer.Instance.GetText("ADD_PROFILE_MANAGER"))
        {
        }

        public override void Commit()
        {
            // Assigned only inside the first try; the return in its catch keeps AddLink from
            // running without it.
            string profileManager;
            try
            {
                profileManager = CopyProfileManager();
            }
            catch (Exception exc)
            {
                Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

                m_lastError = Localizer.Instance.GetText("EXCP_IOPROBLEM");
                Installer.Instance.Installation.Fail();
                return;
            }

            try
            {
                AddLink(profileManager);
            }
            catch (Exception exc)
            {
                // A missing link leaves m_lastError unset, so the installation carries on with
                // only a log entry.
                Log.Instance.Write(String.Format("Unable to create the profile manager link: {0}", exc.Message));
            }
        }

        public override void Rollback()
        {
            // During a repair nothing is undone, so the copied files and the link stay even when a
            // later action fails.
            if (Installer.Instance.InitializeAs != Installer.Initialization.Repair)
            {
                m_fsManip.Rollback();
                // m_linkFile is set only after the shortcut was saved, so it is still null when
                // AddLink returned early or threw.
                DeleteFile(m_linkFile);
            }
        }

        /// <summary>
        /// Copies the running setup, with the assemblies beside it that it needs, into the profile manager folder
        /// </summary>
        private string CopyProfileManager()
        {
            // The folder is created through m_fsManip, the same instance whose Rollback is called
            // when the action is rolled back.
            string folder = m_fsManip.CreateDir(Installer.Instance.SelectedFolder, ProfileManagerFolder);
            string target = String.Format(@"{0}\{1}", folder, ProfileManagerExe);
            string source = Installer.Instance.ExeName;

            // Full paths are compared ignoring case, so "C:\Inst\Profile
            // Manager\ProfileManager.exe" and "c:\inst\x\..\profile manager\profilemanager.exe"
            // match. In that case neither the executable nor any assembly is copied.
            if (String.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
            {
                Log.Instance.Write(String.Format("Profile manager {0} runs from its place", target));
                return target;
            }

            m_fsManip.CopyFile(source, target);
            CopyAssemblies(m_fsManip, source, folder);

            return target;
        }

        /// <summary>
        /// Copies the assemblies beside the program that it needs (those it references, and theirs) into the folder of its copy
        /// </summary>
        internal static void CopyAssemblies(FsManip fsManip, string source, string folder)
        {
            string sourceFolder = Path.GetDirectoryName(source);
            List<string> copied = new List<string>();
            // Breadth-first walk starting at the executable. Reflection-only loading reads
            // metadata without running the assembly's code.
            Queue<Assembly> assemblies = new Queue<Assembly>();
            assemblies.Enqueue(Assembly.ReflectionOnlyLoadFrom(source));
            while (assemblies.Count > 0)
            {
                foreach (AssemblyName reference in assemblies.Dequeue().GetReferencedAssemblies())
                {
                    // A reference maps only to "<Name>.dll" in the source folder; references not
                    // found there are skipped. This includes framework assemblies and those
                    // shipped with another extension.
                    string library = Path.Combine(sourceFolder, reference.Name + ".dll");
                    // The copied list stops duplicates and cycles: if the exe references A and B
                    // and A references B, then B is copied and queued once.
                    if (!copied.Contains(library) && File.Exists(library))
                    {
                        copied.Add(library);
                        fsManip.CopyFile(library, String.Format(@"{0}\{1}", folder, Path.GetFileName(library)));
                        assemblies.Enqueue(Assembly.ReflectionOnlyLoadFrom(library));
                    }
                }
            }
        }

        /// <summary>
        /// Start menu link "ZaltaVex Outlook Sync\Profile Manager" starting a new profile (Windows shell)
        /// </summary>
        private void AddLink(string profileManager)
        {
            // The base class picks the all-users or the per-user start menu, depending on whether
            // the installation is machine-wide.
            string menuFolder = GetStartMenuFolder(Installer.Instance.SelectedInstallationType == Enums.InstallationType.LocalMachine);
            // The shell object is used late bound by ProgID. A null type means it is not
            // registered, and that case is logged rather than thrown.
            Type shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (String.IsNullOrEmpty(menuFolder) || shellType == null)
            {
                Log.Instance.Write("No start menu, profile manager link not created");
                return;
            }

            string shortcutFolder = String.Format("{0}\\ZaltaVex Outlook Sync", menuFolder);
            Directory.CreateDirectory(shortcutFolder);

            string linkFile = String.Format("{0}\\Profile Manager.lnk", shortcutFolder);
            object shell = Activator.CreateInstance(shellType);
            // InvokeMember calls the COM members by name. The shortcut is written only by the
            // final Save call.
            object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { linkFile });
            Type linkType = link.GetType();
            linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { profileManager });
            linkType.InvokeMember("Arguments", BindingFlags.SetProperty, null, link, new object[] { Arguments.NewProfile });
            linkType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { Path.GetDirectoryName(profileManager) });
            linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
            // Recorded only after a successful Save, so rollback deletes only a link this action
            // created.
            m_linkFile = linkFile;

            Log.Instance.Write(String.Format("Created link {0}", linkFile));
        }
    }
}
