/*
 * Uninstall step that deletes the files of a previous installation and then removes its folder
 * tree. Commit rescans the packed data stream to rebuild the relative paths of the installed files
 * and deletes each one under the previous install location, moving it to the temp folder when
 * deletion fails. It then clears known leftovers by folder and extension, removes log folders, and
 * deletes folders from the inside out. Individual failures are logged and skipped; only an error
 * outside those guarded calls sets m_lastError.
 */
namespace Setup.Core.InstallActions.Uninstall
{
    using Setup.Core;
    using Setup.Core.InstallActions.Base;
    using Setup.Core.InstallActions.CommonActions;
    using System;
    using System.Collections.Generic;
    using System.IO;
	using System.Security.Permissions;
	using System.Windows.Forms;
	using System.ServiceProcess;

    public class DeleteFiles : InstallAction
    {
        private Stream m_selectedStream;
        /// <summary>
        /// Holds relative paths (target folder plus file name) gathered by Decompress, which
        /// appends to it on every call.
        /// </summary>
        private List<string> m_unpackedFiles = new List<string>();

        public DeleteFiles()
            : base(Localizer.Instance.GetText("DELETE_FILES"))
        {
        }

        public override void Commit()
        {
            Log.Instance.Write("Going to delete installed files.");

            try
            {
                string installPath = Installer.Instance.PreviousInstallLocation;

                m_selectedStream = Installer.Instance.DataStream;

                // Must run before the delete loop, since it is what fills m_unpackedFiles from the
                // packed data stream.
                Decompress();

                string sourceName = null;
                foreach (string file in m_unpackedFiles)
                {
                    try
                    {
                        sourceName = String.Format("{0}\\{1}", installPath, file);
                        Log.Instance.Write(String.Format("Delete file: {0}", sourceName));
                        File.Delete(sourceName);
                    }
                    catch (Exception e)
                    {
                        Log.Instance.Write(String.Format("Error: {0} {1}", e.Message, e.StackTrace));
                        if (!String.IsNullOrEmpty(sourceName))
                        {
                            // The fallback target is the same relative path under the temp folder.
                            // A failed move is only logged and the loop continues.
                            string targetName = String.Format("{0}\\{1}", Path.GetTempPath(), file);
                            Log.Instance.Write(String.Format("Move file {0} => {1}", sourceName, targetName));
                            try
                            {
                                File.Move(sourceName, targetName);
                            }
                            catch (Exception moveError)
                            {
                                Log.Instance.Write(String.Format("Error: {0} {1}", moveError.Message, moveError.StackTrace));
                            }
                        }
                    }
                }

                Profile.DeleteProfileInfo(installPath);

                // Folders are emptied before their parents are removed, because Directory.Delete
                // without the recursive flag throws on a non-empty folder. Each call removes only
                // the file type named here, so any other file keeps its folder in place.
                ClearFilesAndFolder(string.Format("{0}\\Profiles", installPath), ".zaltavexosp");
				DeleteFolder(string.Format("{0}\\Documentation\\en", installPath));
				DeleteFolder(string.Format("{0}\\Documentation\\fr", installPath));
				ClearFilesAndFolder(string.Format("{0}\\Documentation", installPath), ".lnk");
				ClearFilesAndFolder(string.Format("{0}\\Profile Manager", installPath), ".dll");
				ClearFilesAndFolder(string.Format("{0}\\Profile Manager", installPath), ".exe");
				ClearFilesAndFolder(string.Format("{0}\\Profile Manager", installPath), ".lnk");
				ClearFilesAndFolder(string.Format("{0}\\Sounds", installPath), ".wav");
                ClearPotentialFile(String.Format("{0}\\Redemption64.dbg", installPath));
                ClearPotentialFile(String.Format("{0}\\Redemption64.map", installPath));
				ClearPotentialFile(String.Format("{0}\\Redemption.map", installPath));
                ClearPotentialFile(String.Format("{0}\\internalreleasenotes.txt", installPath));

                // The old logs folder's parent is passed to DeleteEmptyDirectory only when
                // deleting the old logs folder reports success.
                if (Zaltavex.OutlookConnectorStorage.Settings.LogsPaths.DeleteLogsDirectory(Zaltavex.OutlookConnectorStorage.Settings.LogsPaths.GetOldLogsDirectory()))
                {
                    string logsDirParent = Zaltavex.OutlookConnectorStorage.Settings.LogsPaths.GetOldLogsParentDirectory();
                    Log.Instance.Write(String.Format("Delete empty old logs directory: {0}", logsDirParent));
                    Tools.DeleteEmptyDirectory(logsDirParent);
                }
                
                Zaltavex.OutlookConnectorStorage.Settings.LogsPaths.DeleteLogsDirectory((Zaltavex.OutlookConnectorStorage.Settings.LogsPaths.GetNewLogsDirectory()));

                //Delete PluginLang directory
				try
				{
                    string lang = string.Format("{0}\\PluginLang", installPath);
					// Each language subfolder is emptied of .xml files and removed before
					// PluginLang itself. A missing PluginLang folder makes GetDirectories throw,
					// which is logged here.
					foreach (string dir in Directory.GetDirectories(lang))
					{
						ClearFilesAndFolder(dir, ".xml");
					}
					DeleteFolder(lang);
				}
				catch (Exception e)
				{
					Log.Instance.Write(String.Format("{0} {1}", e.Message, e.StackTrace));
				}

                try
                {
                    string uninstallExe = string.Format("{0}\\Uninstall\\OutlookSync.exe", installPath);
                    // The uninstaller is moved out to a temp file named after the current tick
                    // count so the Uninstall folder below can be deleted, and the tick count keeps
                    // that name from clashing with an earlier move.
                    string movedExe = string.Format("{0}\\{1}", Path.GetTempPath(), DateTime.Now.Ticks);
                    Log.Instance.Write(String.Format("Move file: {0} => {1}", uninstallExe, movedExe));
                    File.Move(uninstallExe, movedExe);
                }
                catch (Exception e)
                {
                    Log.Instance.Write(String.Format("{0} {1}", e.Message, e.StackTrace));
                }

                try
                {
                    string uninstallFolder = string.Format("{0}\\Uninstall", installPath);
                    Log.Instance.Write(String.Format("Delete directory: {0}", uninstallFolder));
                    // This is the only recursive delete. The install folder after it is removed
                    // non-recursively, so it goes only if everything before it left the folder
                    // empty.
                    Directory.Delete(uninstallFolder, true);
                }
                catch (Exception e)
                {
                    Log.Instance.Write(String.Format("{0} {1}", e.Message, e.StackTrace));
                }

                DeleteFolder(installPath);
            }
			catch (Exception e)
			{
                Log.Instance.Write(String.Format("{0}, stack: {1}", e.Message, e.StackTrace));
                m_lastError = e.Message;
			}
        }

        private void ClearPotentialFile(string fullPath)
        {
            try
            {
                File.Delete(fullPath);
            }
            catch(Exception e)
            {
                Log.Instance.Write(String.Format("{0}, stack: {1}", e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Deletes the files whose extension equals the given one, then tries to remove the folder.
        /// The comparison is ordinal and case-sensitive, so ".dll" does not match "APP.DLL". Any
        /// remaining file or subfolder makes Directory.Delete throw, which is logged.
        /// </summary>
        private void ClearFilesAndFolder(string fullPath, string extension)
        {
            try
            {
                string[] files = Directory.GetFiles(fullPath);
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        if (Path.GetExtension(file) == extension)
                        {
                            Log.Instance.Write(String.Format("Clear file: {0}", file));
                            File.Delete(file);
                        }
                    }
                }
                Log.Instance.Write(String.Format("Clear directory: {0}", fullPath));
                Directory.Delete(fullPath);
            }
            catch(Exception e)
            {
            	Log.Instance.Write(String.Format("Error: {0}", e.ToString()));
            }
        }

        private void DeleteFolder(string fullPath)
        {
			try
			{
                Log.Instance.Write(String.Format("Delete folder: {0}", fullPath));
                Directory.Delete(fullPath);
			}
			catch (Exception e)
			{
				Log.Instance.Write(String.Format("Error: {0}", e.ToString()));
			}
        }

        /// <summary>
        /// Walks the packed data from the start: each header gives a size, that many payload bytes
        /// are skipped, and targetDir + fileName is recorded. Example: a header for "a.dll" with
        /// TD:bin and one for "b.txt" with no TD tag give "bin\a.dll" and "b.txt". The loop stops
        /// at the end of the stream or at the first header that does not parse.
        /// </summary>
        private void Decompress()
        {
            m_selectedStream.Seek(0, SeekOrigin.Begin);

            int fileSize;
            string fileName, releaseVersion, targetDir;

            while (Packer.ReadLine(m_selectedStream, out fileName, out releaseVersion, out targetDir, out fileSize))
            {
                m_selectedStream.Seek(fileSize, SeekOrigin.Current);
                m_unpackedFiles.Add(String.Format("{0}{1}", targetDir, fileName));
            }
        }
    }
}
