/*
 * Singleton holding the Outlook Application, its NameSpace and a FolderManager, all set together
 * by Initialize, which has to run before any of them is read. The setters are private, except
 * Database, which code inside the assembly sets. TempFolder looks up the Redemption temporary
 * folder on every read and reopens it through the Outlook session by its entry id.
 */
using System.Runtime.InteropServices;
using Redemption;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorStorage;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn.Sessions
{
    /// <summary>
    /// Holds the roots of the Outlook object model and the folder manager made over them.
    /// </summary>
    public class RootObjectsManagerOOM
    {
        private RootObjectsManagerOOM()
        {
        }

        public static RootObjectsManagerOOM Instance
        {
            get { return Nested.instance; }
        }

        public Outlook.Application Application
        {
            get;
            private set;
        }

        public Outlook.NameSpace Session
        {
            get;
            private set;
        }

        public FolderManager FolderManager
        {
            get;
            private set;
        }

        /// <summary>
        /// The connector's database, given with the temporary folder (TempFolderManager.Initialize).
        /// </summary>
        public Database Database
        {
            get;
            internal set;
        }

        /// <summary>
        /// The hidden temporary folder (TempFolderManager) as an Outlook folder.
        /// </summary>
        public Outlook.Folder TempFolder
        {
            get
            {
                // A fresh RDO folder is fetched on each read and released in finally, even when
                // the Outlook lookup throws.
                RDOFolder folder = TempFolderManager.GetTempRDOFolder();
                if (folder == null)
                {
                    return null;
                }

                try
                {
                    // The entry id links the two object models: the Outlook session returns its
                    // own object for the same folder, and the as-cast yields null if that object
                    // is not a Folder. The returned object is not released here.
                    return Session.GetFolderFromID(folder.EntryID) as Outlook.Folder;
                }
                finally
                {
                    if (Marshal.IsComObject(folder))
                    {
                        Marshal.ReleaseComObject(folder);
                    }
                }
            }
        }

        public void Initialize(ILoader loader, Outlook.Application application)
        {
            Application = application;
            // The NameSpace comes from the given application, and a new FolderManager is created
            // each time Initialize runs.
            Session = application.Session;
            FolderManager = new FolderManager();
        }

        private class Nested
        {
            static Nested()
            {
            }

            /// <summary>
            /// Created on first access of Instance, because the static constructor is explicit.
            /// </summary>
            internal static readonly RootObjectsManagerOOM instance = new RootObjectsManagerOOM();
        }
    }
}
