/*
 * Keeps one hidden temporary folder for the add-in and remembers its entry id in the database,
 * creating the folder again whenever the stored id is empty or no longer resolves to a folder.
 * Initialize stores the database in RootObjectsManagerOOM, then fetches the folder once so that it
 * exists early. GetTempRDOFolder reads that stored database, so Initialize has to run first. Both
 * methods share m_locker, so lookup and creation never overlap and two callers cannot both create
 * a folder.
 */
using System.Runtime.InteropServices;
using Redemption;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorStorage;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn.Sessions
{
    /// <summary>
    /// Creates or finds the hidden temporary folder; its entry id is kept in the database (TEMPFOLDERID).
    /// </summary>
    public static class TempFolderManager
    {
        private const string c_tempFolderName = "ZaltaVex Outlook Sync Temporary";

        private static readonly object m_locker = new object();

        public static void Initialize(Outlook.Application application, Database database)
        {
            lock (m_locker)
            {
                RootObjectsManagerOOM.Instance.Database = database;
            }

            RDOFolder folder = GetTempRDOFolder();
            // The caller owns the returned COM object; Initialize only needs the lookup or
            // creation to happen, so it releases the folder straight away.
            if (folder != null && Marshal.IsComObject(folder))
            {
                Marshal.ReleaseComObject(folder);
            }
        }

        /// <summary>
        /// Gets the temporary folder, creating it when it does not exist.
        /// </summary>
        public static RDOFolder GetTempRDOFolder()
        {
            lock (m_locker)
            {
                Database database = RootObjectsManagerOOM.Instance.Database;
                string folderId = database.GetTempFolderId();
                RDOFolder folder = string.IsNullOrEmpty(folderId) ? null : FolderManager.GetFolderFromID(folderId);

                if (folder == null)
                {
                    folder = RootObjectsManagerOOM.Instance.FolderManager.CreateHiddenFolder(c_tempFolderName);
                    if (folder != null)
                    {
                        // Saving the new entry id lets the next call find this folder instead of
                        // creating another one.
                        database.UpdateTempFolderId(folder.EntryID);
                        Logger.Instance.WriteLog(LogLevel.Info, string.Format("Temporary folder created: {0}", folder.EntryID));
                    }
                    else
                    {
                        Logger.Instance.WriteLog(LogLevel.Error, "Unable to create temporary folder");
                    }
                }

                return folder;
            }
        }
    }
}
