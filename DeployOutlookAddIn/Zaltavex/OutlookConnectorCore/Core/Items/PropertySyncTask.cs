using System;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorCore.Core.Items.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorStorage;
using Setup.Core;

namespace Zaltavex.OutlookConnectorCore.Core.Items
{
    /// <summary>
    /// Container for hadnling property sync tasks.
    /// </summary>
    /// <remarks>
    /// Terminology: Item = message where property changed, Property = flags, folder etc.
    /// PropertySyncTask is application layer interface for propertysync.
    /// It does nothing more than transforms methods to its encapsulated structure. It handles information about its progress and logins. No other bussines logic here.
    /// Methods serves as callbacks for PropertyTask located in Core\Items subdirectory in same file. This class is part of AddIn since it has to deal with UI like progress panel.
    /// </remarks>
    public class PropertySyncTask
    {
        /// <summary>
        /// Keyed by EntryID. Only whether a key is present matters; the stored value is always
        /// true.
        /// </summary>
        private ThreadSafeCollection<string, bool> m_tasks;
        private Database m_database;
        /// <summary>
        /// Null whenever no panel is shown. It is created on the first tracked item and dropped
        /// after the last one finishes.
        /// </summary>
        private IProgress m_progress;

        /// <summary>
        /// Setups itself to work
        /// </summary>
        /// <param name="database">database</param>
        public PropertySyncTask(Database database)
        {
            m_database = database;
            m_progress = null;
            m_tasks = new ThreadSafeCollection<string, bool>();
        }

        /// <summary>
        /// Lookup item EntryID if it is being synced. Used during change event since item appear in event even if it is just changed, but still being synced. In case item is being synced, change is dropped. PropertyTask will handle this sync.
        /// </summary>
        /// <param name="entryId"></param>
        /// <returns>true item is being synce</returns>
        public bool BeingSynced(string entryId)
        {
            // True from AddItem until ItemCompleted or ItemFailed removes the entry.
            return (m_tasks.ContainsKey(entryId));
        }

        /// <summary>
        /// Add new item to propertysync task.
        /// </summary>
        /// <param name="entryId">EntryID of changed item</param>
        /// <returns>allways true</returns>
        public bool AddItem(string entryId)
        {
            // Any exception is logged and swallowed, so callers get true even if the item was not
            // tracked.
            try
            {
                m_tasks.Add(entryId, true);
                if (m_progress == null)
                {
                    // AddProgress may give null. Then no caption is shown, and creation is tried
                    // again on the next AddItem.
                    m_progress = ServiceProvider.Instance.GuiProvider.AddProgress();
                    if (m_progress != null)
                    {
                        m_progress.ReportProgress(Localizer.Instance.GetText("PROPERTY_SYNC_CAPTION"));
                    }
                }

                // The caption is refreshed on every add, so it shows the queue length including
                // this item.
                if (m_progress != null)
                {
                    m_progress.SetCaption(GetProgress());
                }
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("ItemSync-AddItem", e);
            }
            return true;
        }

        /// <summary>
        /// Notifies progress that item sync has failed
        /// </summary>
        /// <param name="entryId">EntryId of failed item</param>
        /// <param name="reason">Reason of faliure</param>
        /// <returns></returns>
        public bool ItemFailed(string entryId, ItemSyncTaskFailureCode reason)
        {
            return (ItemDone(entryId, false, reason));
        }

        /// <summary>
        /// Notifies controler that item sync is finished.
        /// </summary>
        /// <param name="entryId"></param>
        /// <returns></returns>
        public bool ItemCompleted(string entryId)
        {
            return (ItemDone(entryId, true, ItemSyncTaskFailureCode.NoError));
        }

        /// <summary>
        /// Notifies progress that item sync is finished
        /// </summary>
        /// <param name="entryId"></param>
        /// <param name="success">true success, false fail</param>
        /// <param name="reason">Reason of faliure</param>
        /// <returns>true if the item was being tracked</returns>
        private bool ItemDone(string entryId, bool success, ItemSyncTaskFailureCode reason)
        {
            var retValue = false;
            if (m_tasks != null)
            {
                // An unknown entryId returns false and leaves the progress panel untouched.
                if (m_tasks.ContainsKey(entryId))
                {
                    retValue = true;
                    m_tasks.Remove(entryId);
                    if (m_progress != null)
                    {
                        // The caption is rebuilt after the removal, so it shows the remaining
                        // count.
                        m_progress.SetCaption(GetProgress());
                    }
                    else
                    {
                        Logger.Instance.WriteLog("progress is null");
                    }
                    Logger.Instance.WriteLog("Propertysync: Finishing propertysync of " + entryId);
                    // Only the last finished item closes the panel. Clearing m_progress makes the
                    // next AddItem open a new one.
                    if ((m_tasks.Count == 0) && (m_progress != null))
                    {
                        //Progress tracking has finished! Kill it!
                        m_progress.SetStatus(Zaltavex.OutlookConnectorDefs.Enums.ProgressStatus.Complete);
                        m_progress.RemoveAndDestroyImmediately();
                        m_progress = null;
                    }
                }
                else
                {
                    Logger.Instance.WriteLog("m_tasks does not contain requested entryId");
                }
            }
            else
            {
                Logger.Instance.WriteLog("m_tasks null");
            }
            return retValue;
        }

        /// <summary>
        /// Constructs the caption for progress panel
        /// </summary>
        /// <returns></returns>
        private string GetProgress()
        {
            // m_tasks.Count fills the template's first placeholder, so the text reflects the queue
            // at the moment of the call.
            return String.Format(Localizer.Instance.GetText("PROPERTY_SYNC_QUEUE"), m_tasks.Count);
        }
    }
}
