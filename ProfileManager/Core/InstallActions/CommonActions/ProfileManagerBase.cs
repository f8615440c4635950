/*
 * Shared helpers for install actions that remove files, empty folders and Start menu shortcuts;
 * each subclass still supplies Commit. Most deletions log or swallow failures instead of throwing,
 * so one locked or missing item does not stop the action. RemoveAllLinks ties them together: it
 * picks the per-user or all-users Start menu from the installer's selected type, deletes the
 * shortcuts in the program's subfolder, then removes that subfolder if no files remain.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Setup.Core.InstallActions.Base;

namespace Setup.Core.InstallActions.CommonActions
{
    public abstract class ProfileManagerBase: InstallAction
    {
        /// <summary>
        /// Windows shell call; it writes the folder into path and returns 0 (S_OK) on success, any
        /// other HRESULT on failure.
        /// </summary>
        [DllImport("shfolder.dll", CharSet = CharSet.Unicode)]
        protected static extern Int32 SHGetFolderPath(IntPtr owner, Int32 folder, IntPtr token, Int32 flags, StringBuilder path);
        public ProfileManagerBase(string initMessage) : base(initMessage)  { }
        protected void DeleteFile(string fullPath)
        {
            try
            {
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Deletes filePath, then deletes dirPath only if it holds no files; a non-empty folder is
        /// logged and kept, and a failing Directory.Delete is logged, not thrown.
        /// </summary>
        protected void DeleteFolder(string dirPath,string filePath)
        {
            if (dirPath != null && filePath != null)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                string[] files = System.IO.Directory.GetFiles(dirPath);
                if (files != null && files.Length > 0)
                {
                    Log.Instance.Write(String.Format("Folder {0} is not empty", dirPath));
                    return;

                }
                try
                {
                    System.IO.Directory.Delete(dirPath);
                }
                catch (Exception x)
                {
                    Log.Instance.Write(String.Format("{0}", x.Message));
                }
            }
            else
            {
                Log.Instance.Write(String.Format("Unable to delete folder {0}, {1}",dirPath,filePath));
            }
        }
        protected void DeleteFolder(string folder)
        {
            try
            {
                if (System.IO.Directory.Exists(folder))
                {
                    string[] files = System.IO.Directory.GetFiles(folder);

                    // Only files are counted; Directory.Delete is non-recursive, so a folder
                    // holding only subfolders throws and the exception is swallowed.
                    if (files == null || files.Length == 0)
                    {
                        System.IO.Directory.Delete(folder);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        protected string GetStartMenuFolder(bool allUsers)
        {
            if (allUsers)
            {
                // 260 characters is the Windows MAX_PATH buffer size.
                StringBuilder path = new StringBuilder(260);
                if (SHGetFolderPath(IntPtr.Zero, (int)CSIDL.COMMON_PROGRAMS, IntPtr.Zero, (Int32)SHGFP.TYPE_CURRENT, path) == 0)
                {
                    return path.ToString();
                }
                else
                {
                    // Falls back to the current user's Start menu when the all-users query fails.
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu);
                }
            }
            else
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu);
            }
        }
        protected void RemoveAllLinks()
        {
            string menuFolder = GetStartMenuFolder(Installer.Instance.SelectedInstallationType == Enums.InstallationType.LocalMachine);
            string shortcutFolder = String.Format("{0}\\ZaltaVex Outlook Sync", menuFolder);

            Log.Instance.Write(String.Format("Removing links in {0}", shortcutFolder));

            try
            {
                // A missing shortcut folder throws here and is caught below; DeleteFolder then
                // finds it absent and does nothing.
                string[] files = Directory.GetFiles(shortcutFolder);

                foreach (string name in files)
                {
                    // Upper-casing makes the match case-insensitive, so "App.lnk" and "APP.LNK"
                    // are both removed, while other files stay and keep the folder.
                    if (name.ToUpperInvariant().EndsWith(".LNK"))
                    {
                        Log.Instance.Write(String.Format("Deleting link {0}", name));
                        DeleteFile(name);
                    }
                }
            }
            catch (Exception)
            {
            }

            DeleteFolder(shortcutFolder);
        }

    }
}
