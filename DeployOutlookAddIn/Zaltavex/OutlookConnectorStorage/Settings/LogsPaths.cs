/*
 * Builds log folder paths under the user's local application data folder: an old location (a
 * parent folder plus an "Outlook Sync" subfolder) and a new one. Each path getter returns null
 * when the folder path it builds on is null. DeleteLogsDirectory removes only files that
 * LogNamesRepository recognises as log names, then asks Tools.DeleteEmptyDirectory to remove the
 * folder and returns its result.
 */
using System;
using System.IO;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.GarviTra.Log;


namespace Zaltavex.OutlookConnectorStorage.Settings
{
    public static class LogsPaths
    {
        public static string GetOldLogsDirectory()
        {
            string directory = null;

            var parentDirectory = GetOldLogsParentDirectory();
            // A null parent passes through as a null result, so callers must check before using
            // the path.
            if(parentDirectory != null)
            {
                directory = string.Format(@"{0}\Outlook Sync", parentDirectory);
            }

            return directory;
        }

        public static string GetOldLogsParentDirectory()
        {
            string directory = null;

            var localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if(localApplicationDataPath != null)
            {
                directory = string.Format(@"{0}\IceWarp Ltd", localApplicationDataPath);
            }

            return directory;
        }

        public static string GetNewLogsDirectory()
        {
            string directory = null;

            var localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (localApplicationDataPath != null)
            {
                directory = string.Format(@"{0}\IceWarp Outlook Sync\Logs", localApplicationDataPath);
            }

            return directory;
        }

        public static bool DeleteLogsDirectory(string logPath)
        {
            // A directory that does not exist counts as already deleted.
            if (!Directory.Exists(logPath))
            {
                return true;
            }

            try
            {
                var filePaths = Directory.GetFiles(logPath);
                foreach(var filePath in filePaths)
                {
                    // Files that do not look like logs stay in place, so the directory may not be
                    // empty when its removal is attempted below.
                    if(LogNamesRepository.IsLogFileName(Path.GetFileName(filePath)))
                    {
                        Setup.Core.Tools.DeleteFile(filePath);
                    }
                }

                return Setup.Core.Tools.DeleteEmptyDirectory(logPath);
            }
            catch (Exception ex)
            {
                // Any exception while listing or deleting is logged and reported as false rather
                // than thrown.
                Logger.WriteEx("Failed to delete logs directory", ex);
                return false;
            }
        }
    }
}
