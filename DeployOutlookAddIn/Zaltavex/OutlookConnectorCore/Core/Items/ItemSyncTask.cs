using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core.Items.Enums;
using Zaltavex.OutlookConnectorCore.Notifications;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Setup.Core;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zaltavex.OutlookConnectorCore.Core.Items
{
  /// <summary>
  /// Tracks one folder's item sync. It counts the queued item operations, reports progress, and
  /// commits the target sync markers to the folder when the last item completes.
  /// </summary>
  public class ItemSyncTask
  {
    private int m_completedCount = 0;
    private int m_totalUnreadItemsProcessed = 0;

    private Database m_database;

    private long m_targetModSeq;
    private long m_targetUIDValidity;
    private long m_targetLastEvnId;
    private DateTime m_targetLastSyncTime;

    private IProgress m_progress;

    private Folder m_folder;

    private int m_originalUnreadCount;

    public int Count
    {
      get
      {
        return m_itemTasks.Count;
      }
    }

    public SyncStatus SyncState
    {
      get
      {
        return m_syncStatus;
      }
      set
      {
        m_syncStatus = value;

        if (m_progress != null)
        {
          m_progress.SetCaption(GetProgress());
        }

        if (m_syncStatus == SyncStatus.AsyncRequests && m_progress != null)
        {
          m_progress.ChangeProgressBar(ProgressBarStyle.Continuous, m_itemTasks.Count);
        }

        if (m_syncStatus == SyncStatus.Finished &&
            m_progress != null)
        {
          m_progress.ReportProgress(string.Format(Localizer.Instance.GetText("SYNC_STATUS_COMPLETED"), m_folder.DisplayPath));
          m_progress.SetStatus(ProgressStatus.Completed);
        }
      }
    }

    private SyncStatus m_syncStatus;

    public DateTime TargetLastSyncTime
    {
      set
      {
        m_targetLastSyncTime = value;
      }
    }

    public long TargetLastEvnId
    {
      set
      {
        m_targetLastEvnId = value;
      }
    }

    public long TargetUIDValidity
    {
      set
      {
        m_targetUIDValidity = value;
      }
    } 

    public long TargetModSeq
    {
      set
      {
        m_targetModSeq = value;
      }
    }

    public string AnotherFolder
    {
      get
      {
        return m_anotherFolder;
      }
      set
      {
        m_anotherFolder = value;
      }
    }
    public bool MoreItems
    {
      get
      {
        return m_moreItems;
      }
      set
      {
        m_moreItems = value;
      }
    }

    private ThreadSafeList<ItemSyncTaskFailureCode> m_failures;
    private ThreadSafeCollection<Item, SyncOperationType> m_itemTasks;
    /// <summary>
    /// Keeps track of operations performed - operation type, count
    /// </summary>
    private ThreadSafeCollection <SyncOperationType, int> m_operationsCompleted ;
    /// <summary>
    /// Keeps track of operations comming from Remote server - operation type, count
    /// To know how many unread Items are comming
    /// </summary>
    private ThreadSafeCollection <SyncOperationType, int> m_operationsTotal;
    /// <summary>
    /// Keeps track of operations performed in imap client (when an operation is asynchronously processed the value will be different from operationsTotal)
    /// </summary>
    private ThreadSafeCollection <SyncOperationType, int> m_realOperationsTotal;

    private bool m_moreItems;
    private string m_anotherFolder;

    public ItemSyncTask(Database database, IProgress progress, Folder folder)
    {
      m_database = database;
      m_progress = progress;
      m_folder = folder;
      
      // Set through the property so the caption shows the initial status. This runs before the
      // counters exist, which works because GetProgress reads them only in AsyncRequests.
      SyncState = SyncStatus.Initial;

      m_operationsCompleted = new ThreadSafeCollection<SyncOperationType, int>();
      m_operationsTotal = new ThreadSafeCollection<SyncOperationType, int>();
      m_realOperationsTotal = new ThreadSafeCollection<SyncOperationType, int>();

      // Every enum value gets a zero entry, so the indexer increments in AddItem and the reads in
      // GetProgress never meet a missing key.
      foreach (SyncOperationType item in Enum.GetValues(typeof(SyncOperationType)))
      {
          m_operationsCompleted.Add(item, 0);
          m_operationsTotal.Add(item, 0);
          m_realOperationsTotal.Add(item, 0);
      }

      m_failures = new ThreadSafeList<ItemSyncTaskFailureCode>();
      m_itemTasks = new ThreadSafeCollection<Item, SyncOperationType>();

      // Snapshot of the Outlook unread count before the sync starts; it is 0 when the folder
      // cannot be found by its Outlook id.
      m_originalUnreadCount = GetUnreadCount();

      m_moreItems = false;
      m_anotherFolder = "";
    }

    public void SetFailure(ItemSyncTaskFailureCode code)
    {
      m_failures.Add(code);
    }

    /// <summary>
    /// Always returns true. Each call adds one to the expected total for its operation type.
    /// </summary>
    public bool AddItem(Item item, SyncOperationType syncType)
    {
      m_operationsTotal[syncType]++;

      m_itemTasks.Add(item, syncType);
      return true;
    }

    /// <summary>
    /// Overwrites rather than adds. This is the IMAP client's own count for the type, which differs
    /// from the queued count when requests are processed asynchronously.
    /// </summary>
    public void SetRealOperationsTotal(int realOperationsTotal, SyncOperationType syncType)
    {
      m_realOperationsTotal[syncType] = realOperationsTotal;
    }

    public string GetProgress()
    {
      string result = string.Empty;

      switch (SyncState)
      {
        case SyncStatus.Initial:
          result = Localizer.Instance.GetText("SYNC_STATUS_INITIAL");
          break;
        case SyncStatus.RemoteChanges:
          result = Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES");
          break;
        case SyncStatus.LocalChanges:
          result = Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES");
          break;
        case SyncStatus.RemoteFlagChanges:
          result = Localizer.Instance.GetText("SYNC_STATUS_LOCAL_APPLYING_FLAG_CHANGES");
          break;
        case SyncStatus.LocalFlagChanges:
          result = Localizer.Instance.GetText("SYNC_STATUS_REMOTE_APPLYING_FLAG_CHANGES");
          break;
        case SyncStatus.RemoteDelete:
          result = Localizer.Instance.GetText("SYNC_STATUS_LOCAL_APPLYING_DELETE");
          break;
        case SyncStatus.LocalDelete:
          result = Localizer.Instance.GetText("SYNC_STATUS_REMOTE_APPLYING_DELETE");
          break;
        case SyncStatus.LocalMove:
          result = Localizer.Instance.GetText("SYNC_STATUS_REMOTE_APPLYING_MOVE");
          break;
        case SyncStatus.AsyncRequests:
          string msg = string.Empty;
          // The extra text appears only when the client reports more fetches than were queued. For
          // example, 50 queued against 120 real puts 120 into the message.
          if (m_operationsTotal[SyncOperationType.Fetch] < m_realOperationsTotal[SyncOperationType.Fetch])
          {
            msg = string.Format(Localizer.Instance.GetText("SYNC_STATUS_DOWNLOAD_MORE"), m_realOperationsTotal[SyncOperationType.Fetch]);
          }
          // Arguments in order: fetched and total fetches, appended and total appends, completed
          // and all queued items, then the optional extra text.
          result = string.Format(
            Localizer.Instance.GetText("SYNC_STATUS DOWNLOAD"),
            m_operationsCompleted[SyncOperationType.Fetch], m_operationsTotal[SyncOperationType.Fetch], m_operationsCompleted[SyncOperationType.Append], m_operationsTotal[SyncOperationType.Append],
            m_completedCount, m_itemTasks.Count,
            msg);
          break;
      }

      return result;
    }

    public bool ItemCompleted(Item item, out bool last)
    {
      bool result = false;
      last = false;
      // An item that was not queued in this task returns false and leaves every counter unchanged.
      if (m_itemTasks.ContainsKey(item))
      {
        result = true;
        ++m_completedCount;

        // Only fetched items that are still unread count toward the new-message notification.
        if (m_itemTasks[item] == SyncOperationType.Fetch && !item.IsSeen)
        {
          ++m_totalUnreadItemsProcessed;
        }

        if (m_progress != null)
        {
          m_progress.SetCaption(GetProgress());
          m_progress.UpdateProgressBar(1);
        }

        // Completion is an exact match with the queued count. The item's parent folder is the one
        // whose markers get committed.
        if (m_completedCount == m_itemTasks.Count)
        {
          last = true;
          TaskCompleted(item.ParentFolder);
        }
      }
      return result;
    }

    public bool ItemImapOperationCompleted(Item item)
    {
      // Always returns false. Only the per-type completed counter changes.
      bool result = false;
      SyncOperationType op;
      if(m_itemTasks.TryGetValue(item, out op))
      {
        //update general status
        m_operationsCompleted[op]++;

        // The caption refreshes only on every 20th completion of a type (20, 40, 60…) to limit UI
        // updates.
        if (m_operationsCompleted[op] % 20 == 0 && m_progress != null)
        {
          //update info
          m_progress.SetCaption(GetProgress());
        }
      }

      return result;
    }

    /// <summary>
    /// On success, the folder takes the target mod-seq, sync time and UID validity, its events up
    /// to the target event id are cleared, and it is saved. Any recorded failure leaves the folder
    /// markers untouched and returns false.
    /// </summary>
    public bool TaskCompleted(Folder folder)
    {
      if (m_failures.Count == 0)
      {
        folder.HighestModSeq = m_targetModSeq;
        folder.LastSyncTime = m_targetLastSyncTime;
        folder.UidValidity = m_targetUIDValidity;
        SyncState = SyncStatus.Finished;
        m_database.ClearFolderEvents(folder, m_targetLastEvnId);

        TriggerNewMessageLocal();

        NotificationCenter.Instance.AddNotificationLog(
                  new NotificationLog(
                    string.Format("Item synchronization of {0} succeeded", folder.DisplayName), null, NotificationLog.NotificationTypes.ItemSync
                    ));
        return m_database.UpdateFolder(folder);
      }
      else
      {
        SyncState = SyncStatus.Finished;

        Logger.Instance.WriteLog(string.Format("Itemsync of {0} failed", folder.DisplayName));

        List<string> failureMessages = null;
        if (m_failures.Count > 0)
        {
          int cnt = 0;
          failureMessages = new List<string>();

          foreach (var failure in m_failures.ToArray())
          {
            string fail = TranslateFailureCode(failure);
            Logger.Instance.WriteLog(string.Format("Failure: {0}",fail));

            // The first ten failures become messages and the eleventh adds one extra localized
            // line. Later failures are only logged.
            if (cnt < 10)
            {
                failureMessages.Add(fail);
            }
            else if (cnt == 10)
	        {
                failureMessages.Add(Localizer.Instance.GetText("NOTIFICATION_GAL_EXPECTED"));
	        }

            cnt++;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Releases the COM folder object right after reading the count so no reference is held.
    /// Returns 0 if the folder is not found.
    /// </summary>
    private int GetUnreadCount()
    {
      int count = 0;
      Redemption.RDOFolder rdoFolder = FolderManager.GetFolderFromID(m_folder.OutlookId);
      if (rdoFolder != null)
      {
        count = rdoFolder.UnReadItemCount;
        if (rdoFolder != null && System.Runtime.InteropServices.Marshal.IsComObject(rdoFolder))
        {
          System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoFolder);
        }
      }

      return count;
    }

    private void TriggerNewMessage()
    {
      int newCount = GetUnreadCount();
      int unreadDifference = 0;

      if ((unreadDifference = newCount - m_originalUnreadCount) > 0)
      {
        //unread difference - but could be also the moreover change but that doesn't matter we have checked that number is bigger
        ServiceProvider.Instance.GuiProvider.NewMessage(m_folder.DisplayName, unreadDifference);
      }
    }

    private void TriggerNewMessageLocal()
    {
      //no need to check the unread count => new messages would pop up even if they are already there
      if (m_totalUnreadItemsProcessed > 0)     
      {
        ServiceProvider.Instance.GuiProvider.NewMessage(m_folder.DisplayName, m_totalUnreadItemsProcessed);
      }
    }

    /// <summary>
    /// Codes not listed here translate to an empty string.
    /// </summary>
    private string TranslateFailureCode(ItemSyncTaskFailureCode code)
    {
      string result = string.Empty;

      switch (code)
      {
        case ItemSyncTaskFailureCode.GetLocalChangesList:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_LOCAL_CHANGES_LIST_FAILED");
          break;
        case ItemSyncTaskFailureCode.GetRemoteChangesList:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_REMOTE_CHANGES_LIST_FAILED");
          break;
        case ItemSyncTaskFailureCode.UserSkipped:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_USER_SKIPPED");
          break;
        case ItemSyncTaskFailureCode.LocalDeleteItems:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_COULDNOT_DELETE");
          break;
        case ItemSyncTaskFailureCode.RemoteFlagsChange:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_COULDNOT_CHANGEFLAG_REMOTE");
          break;
        case ItemSyncTaskFailureCode.RemoteDeleteItems:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_COULDNOT_DELETE_REMOTE");
          break;
        case ItemSyncTaskFailureCode.ItemAppendFailed:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_APPEND_FAILED");
          break;
        case ItemSyncTaskFailureCode.ItemAppendUpdateFailed:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_APPEND_UPDATE_FAILED");
          break;
        case ItemSyncTaskFailureCode.ItemDownloadFailed:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_DOWNLOAD_FAILED"); 
          break;
        case ItemSyncTaskFailureCode.AddingItemToOutlookFailed:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_ADD_TO_OUTLOOK_FAILED"); 
          break;
        case ItemSyncTaskFailureCode.MessageTooLarge:
          result = Localizer.Instance.GetText("SYNCTASK_FAILURE_MESSAGE_TOO_LARGE");
          break;
      }

      return result;
    }
  }
}
