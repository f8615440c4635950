/*
 * Synchronizes items between local Outlook folders, a local Database of known items and an IMAP
 * server, one folder pass at a time. SyncItems(folder, type) runs the whole pass. It gathers local
 * changes from Outlook and stored folder events, and gathers remote changes through the
 * synchronous IMAP client. It then resolves permissions and conflicts and applies deletes, flag
 * changes, moves and copies directly. Item downloads and uploads are built as requests and queued
 * on the asynchronous client. Each running pass is kept in m_syncInProgress as an ItemSyncTask;
 * completion callbacks reach it through ItemDone, which ends the pass when its last queued item
 * reports back.
 */
using System;
using System.Collections.Generic;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCommunication.RequestResults;
using Zaltavex.OutlookConnectorCommunication.Requests;
using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using Zaltavex.OutlookConnectorCore.Core.Items;
using Zaltavex.OutlookConnectorCore.Core.Items.Enums;
using Zaltavex.OutlookConnectorCore.Notifications;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorStorage.Settings;
using Redemption;
using Setup.Core;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorCore.Core.FastDatabase;

namespace Zaltavex.OutlookConnectorCore.Core
{
	using Zaltavex.GarviTra.Other;

	/// <summary>
	/// One instance serves every folder pass and shares its IMAP clients, database and Outlook
	/// request queue among them. The lock m_locker guards only the inbox/default-calendar
	/// exclusion.
	/// </summary>
	public class ItemSync : IModule
	{
		/// <summary>
		/// Sleep length for DelayExecution; with zero, Thread.Sleep only gives up the rest of the
		/// current time slice.
		/// </summary>
		private const int c_delayTime = 0;

		/// <summary>
		/// Used to ask the user before reverting read-only changes and to show the refused-move
		/// message; also handed to SyncInProgress.
		/// </summary>
		private ILoader m_loader;

		/// <summary>
		/// Selects which eligible folders SyncItems(kind) passes on, by each folder's PrioritySync
		/// flag; StandardSync and PrioritySync together cover what Everything covers.
		/// </summary>
		public enum SynchronizeItemsKind {
			StandardSync,
			PrioritySync,
			Everything
		};
		public enum SynchronizationType
		{
			/// <summary>
			/// Normal item syncing
			/// </summary>
			NormalSync,
			/// <summary>
			/// Full re-download
			/// </summary>
			FullSync
		}

		public enum SynchronizationSubtype
		{
			/// <summary>
			/// GetDeleteEvents/GetCopyEvents/GetAddEvents/GetMoveEvents sync
			/// </summary>
			Events,

			/// <summary>
			/// LastModificationTime sync
			/// </summary>
			LastModification
		}

		/// <summary>
		/// Round count derived from the priority sync interval: intervals of 20 or more give 1,
		/// smaller ones give 20 / log10(100 × interval) truncated to int.
		/// </summary>
		private int SyncRoundThreshold
		{
			get
			{
				int threshold = 1;

				int priorityInterval = ConnectorSettings.Instance.SynchronizePrioritySyncInterval;

				if (priorityInterval < 20)
				{
					// Examples: interval 1 gives 20 / 2 = 10, interval 5 gives 20 / 2.7 = 7,
					// interval 10 gives 20 / 3 = 6, interval 19 gives 20 / 3.28 = 6, and interval
					// 0 gives 20 / −∞, which truncates to 0.
					threshold = (int)(20 / Math.Log10(100 * priorityInterval));
				}

				return threshold;
			}
		}

		/// <summary>
		/// Guards reads and writes of m_mutuallyExclusiveSyncInProgress, so the check-then-claim in
		/// SyncItems and the resets at the end of a pass do not interleave.
		/// </summary>
		private readonly object m_locker = new object();

		private Database m_database;

		private FolderManager m_folderManager;
		/// <summary>
		/// m_asyncIMAPClient receives queued download and upload requests whose results arrive
		/// through events; m_syncIMAPClient is called directly and blocks inside SyncItems for
		/// select, fetch, flag, delete, copy and quota work.
		/// </summary>
		private ImapClient m_asyncIMAPClient;
		private ImapClient m_syncIMAPClient;

		/// <summary>
		/// Running folder passes keyed by folder OutlookId. An entry stays until
		/// SynchronizationDone, or, when asynchronous requests were queued, until ItemDone sees the
		/// task finish.
		/// </summary>
		private SyncInProgress m_syncInProgress;

		/// <summary>
		/// Outlook-side work produced by finished downloads and uploads is enqueued here per parent
		/// folder OutlookId, with a priority lane for single-item property syncs.
		/// </summary>
		private FolderBasedQueue<IRequest> m_outlookRequestQueue;

		/// <summary>
		/// Tracks entry IDs of single-item property syncs started by SyncItem, so a request for an
		/// entry already being synced returns early.
		/// </summary>
		private PropertySyncTask m_propertySyncTask;

		private ItemManager m_itemManager;
		private SyncerCore m_syncerCore;

		/// <summary>
		/// Snapshots of the download settings taken by RememberDownloadThresholds at the start of
		/// each folder pass, so ShouldDoFullDownload answers consistently for the whole pass.
		/// </summary>
		private int m_currentMessageSyncThreshold;
		private ConnectorSettings.ThresholdSettings m_currentDownloadThresholdSettings;

		/// <summary>
		/// OutlookId of the inbox or default calendar whose pass holds the exclusion; empty or null
		/// means free. Written only under m_locker.
		/// </summary>
		private volatile string m_mutuallyExclusiveSyncInProgress;

		/// <summary>
		/// FetchFast results left over when a window trimmed the remote change lists, keyed by
		/// folder FullPath. GetModSeq and MergeFetchFastResults read them on the next NormalSync
		/// pass of that folder.
		/// </summary>
		private Dictionary<string, FetchFastResult> m_fetchFastHash;

		public string Name
		{
			get { return "ItemSync"; }
		}

		/// <summary>
		/// Set only by Stop and never cleared. SyncItems, GetLocalChangeslist and
		/// GetRemoteChangesList poll it between phases and jump to their exit labels.
		/// </summary>
		public bool IsAborting
		{
			get;
			private set;
		}

		/// <summary>
		/// Cooperative abort: the running pass stops at its next IsAborting check, and later calls
		/// to SyncItems return during preflight.
		/// </summary>
		public void Stop()
		{
			IsAborting = true;
		}

		/// <summary>
		/// Stores the shared collaborators and creates the per-instance trackers; no
		/// synchronization starts until SyncItems or SyncItem is called.
		/// </summary>
		public ItemSync(SyncerCore syncerCore, ILoader loader, Database database, FolderManager folderManager, ImapClient syncClient, ImapClient asyncClient, FolderBasedQueue<IRequest> outlookRequestQueue,ItemManager itemManager)
		{
			m_syncerCore = syncerCore;
			m_loader = loader;
			m_database = database;
			m_folderManager = folderManager;
			m_asyncIMAPClient = asyncClient;
			m_syncIMAPClient = syncClient;

			m_outlookRequestQueue = outlookRequestQueue;

			m_syncInProgress = new SyncInProgress(m_loader);

			m_propertySyncTask = new PropertySyncTask(database);
			m_itemManager = itemManager;

			m_fetchFastHash = new Dictionary<string, FetchFastResult>();
		}

		/// <summary>
		/// Both wrappers return what ItemDone reports from the folder's ItemSyncTask, which is
		/// false when no pass for the item's folder is running.
		/// </summary>
		public bool ItemFailed(Item item, ItemSyncTaskFailureCode reason)
		{
			return this.ItemDone(item, false, reason);
		}

		public bool ItemCompleted(Item item)
		{
			return this.ItemDone(item, true, ItemSyncTaskFailureCode.NoError);
		}

		/// <summary>
		/// Forwards per-item progress to the pass that owns the item, found by its parent folder
		/// OutlookId; items whose folder has no running pass are ignored.
		/// </summary>
		public void ItemImapOperationCompleted(Item item)
		{
			ItemSyncTask itemSyncTask = null;

			string parentOutlookId = item.ParentFolder.OutlookId;

			if (m_syncInProgress.TryGetValue(parentOutlookId, out itemSyncTask))
			{
				itemSyncTask.ItemImapOperationCompleted(item);
			}
		}

		/// <summary>
		/// Synchronize item
		/// </summary>
		/// <param name="entryID">Outlook item entry ID</param>
		public void SyncItem(string entryID, bool force)
		{
			Logger.Instance.WriteLog(string.Format("Propertysync:{0}, force={1}", entryID, force));

			// A property sync for this entry is still pending, so a second request would only
			// duplicate the priority download.
			if (m_propertySyncTask.BeingSynced(entryID))
			{
				Logger.Instance.WriteLog("Propertysync: already running - finishing");
				
				return;
			}

			Item item = m_database.GetItemGlobal(entryID);
			
			if (item == null)
			{
				Logger.Instance.WriteLog("Propertysync: item not in our DB - finishing");
			
				return;
			}

			// Items recorded as ignored for this folder and UID are not fetched by property sync.
			if (m_database.ItemIsIgnored(item.ParentFolder.OutlookId, item.Uid))
			{
				Logger.Instance.WriteLog(string.Format("Item {0} is ignored", item.Uid));
				
				return;
			}

			// When the database already marks the item complete, Outlook's own fullyDownloaded
			// user property decides: only a missing or false property lets the download go ahead.
			// With force the check is skipped.
			if (item.FullyDownloaded && !force)
			{
				Logger.Instance.WriteLog("Propertysync: DB says that this item is already fully downloaded");
				
				bool fullyDownloadedProperty = false;

				RDOMail mail = m_itemManager.GetMessageFromID(entryID);

				try
				{
					if (mail == null)
					{
						Logger.Instance.WriteLog("Propertysync: Item could not be found in OL");
						
						return;
					}

					// GetBoolProp returning false means the property could not be read, which is
					// treated the same as not fully downloaded.
					if (!m_itemManager.GetBoolProp(mail, "fullyDownloaded", out fullyDownloadedProperty) || !fullyDownloadedProperty)
					{
						Logger.Instance.WriteLog("Propertysync: But OL says this item was not fully downloaded");
					} 
					else
					{
						Logger.Instance.WriteLog("Propertysync: and OL says the same");
						return;
					}
				}
				finally
				{
					// The RDO mail object is a COM wrapper; releasing it in finally frees it on
					// each return above.
					if (mail != null && System.Runtime.InteropServices.Marshal.IsComObject(mail))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(mail);
						mail = null;
					}
				}
			}

			// Registered before the request is queued so BeingSynced sees it for repeat requests;
			// ItemDone later passes the outcome to m_propertySyncTask by entry ID.
			m_propertySyncTask.AddItem(entryID);

			// After download, OnAsyncPriorityRequestItemCompleted sends the item through
			// AddItemsToOutlook with the Add action, which sets FullyDownloaded from
			// DownloadOrder, and onto the priority lane of the Outlook queue.
			item.RequestPropertyDownload();

			GetPriorityItems getItems = new GetPriorityItems(item);
			getItems.ItemCompleted += OnAsyncPriorityRequestItemCompleted;
			getItems.RequestCompleted += OnAsyncRequestCompleted;

			// The asynchronous client returns before the download happens. This runs outside any
			// folder pass; ItemDone finds a folder task for the item only if a pass of its folder
			// is running at that time.
			m_asyncIMAPClient.AddRequest(getItems);
		}

		/// <summary>
		/// Entry point that syncs every eligible folder.
		/// </summary>
		public void SyncItems()
		{
			SyncItems(SynchronizeItemsKind.Everything);
		}

		/// <summary>
		/// Walks all database folders and starts a pass (NormalSync, possibly upgraded later) on
		/// each selected one, in turn on the calling thread; a folder whose previous pass is still
		/// running is skipped inside SyncItems(folder, type).
		/// </summary>
		public void SyncItems(SynchronizeItemsKind itemsKind)
		{
			List<Folder> folders = m_database.GetFolders();

			if (folders != null)
			{
				foreach (Folder folder in folders)
				{
					// Eligible folders are the automatically synchronized ones, plus GAL folders
					// when GAL sync is enabled; the kind then splits them by PrioritySync.
					if ((folder.IsAutomaticallySynchronized) || (ConnectorSettings.Instance.SynchronizeGals && folder.IsGal))
					{
						switch (itemsKind)
						{

							case SynchronizeItemsKind.Everything:
								this.SyncItems(folder, SynchronizationType.NormalSync);
								break;
							case SynchronizeItemsKind.StandardSync:
								if (!folder.PrioritySync)
								{
									this.SyncItems(folder, SynchronizationType.NormalSync);
								}
								break;

							case SynchronizeItemsKind.PrioritySync:
								if (folder.PrioritySync)
								{
									this.SyncItems(folder, SynchronizationType.NormalSync);
								}
								break;

							default:
								break;
						}
					}
				}
			}
			else
			{
				Logger.Instance.WriteLog(LogLevel.Error, string.Format("ERROR: Unable to get folders"));
			}
		}

		/// <summary>
		/// Single-folder entry point for a normal pass.
		/// </summary>
		public void SyncItems(Folder folder) 
		{
			SyncItems(folder,SynchronizationType.NormalSync);
		}

		/// <summary>
		/// Runs one folder pass. Preflight checks may end it early. Local changes are collected,
		/// and those the user lacked rights for are reverted. Remote changes are fetched and
		/// conflicts settled by the ServerWins setting. Remote flag changes and deletes, local flag
		/// changes, moves, deletes and copies are then applied directly. Downloads and uploads are
		/// built as requests and only queued at the end; if the task holds pending operations the
		/// method returns with the task registered and ItemDone finishes the pass. Otherwise
		/// control reaches SynchronizationDone.
		/// </summary>
		public void SyncItems(Folder folder, SynchronizationType type)
		{
			// Set when a shared calendar resync is forced; passed to GetRemoteChangesList so every
			// remote groupware item matched by IWId is listed as changed and downloaded again.
			bool autoRevert = false;
			ItemSyncTask syncTask = null;
			Logger.Instance.WriteLog(String.Format("Syncing folder {0}, {1}", folder.FullPath, folder.OutlookId));

			DateTime startSyncTime = DateTime.Now;

			// Snapshot of the download mode and size threshold for this pass; see
			// ShouldDoFullDownload.
			RememberDownloadThresholds();
			
			DateTime momentStart;

			// Database writers that collect items through Add and write them on Flush; the
			// conflict, remote delete and move steps below each flush what they added.
			FastItemDelete fastDelete = new FastItemDelete(m_database, 20);
			FastUpdateItemAfterMove fastMove = new FastUpdateItemAfterMove(m_database, 20);

			momentStart = DateTime.Now;

			// Groupware-only profiles skip plain mail folders, with a user notification besides
			// the log entry.
			if (ConnectorSettings.Instance.GroupwareOnly && !folder.IsGroupware)
			{
				NotificationCenter.Instance.AddNotificationLog(new NotificationLog(Setup.Core.Tools.SafeStringFormat(Localizer.Instance.GetText("NOTIFICATION_ITEM_SYNCHRONIZATION_SKIPPED"), folder.Name), new List<string>() { Localizer.Instance.GetText("NOTIFICATION_GROUPWARE_ONLY_PROFILE") }, NotificationLog.NotificationTypes.Information));
				Logger.Instance.WriteLog("Synchronization of mail items is disabled");
				return;
			}

			m_syncInProgress.ContainsKey(folder.OutlookId);

			// Only one pass per folder may run. The entry is added further down once preflight
			// passes, and removed at SynchronizationDone or by ItemDone.
			if (m_syncInProgress.ContainsKey(folder.OutlookId))
			{
				Logger.Instance.WriteLog(String.Format("Previous sync of {0} is still running", folder.FullPath));
				return;
			}

			// The inbox and the default calendar are kept from syncing at the same time. The first
			// to arrive claims m_mutuallyExclusiveSyncInProgress; a later request for the other
			// records itself as AnotherFolder on the running task, which enqueues it when that
			// task ends, and returns.
			if (folder.IsDefaultCalendar || folder.IsInbox)
			{
				lock (m_locker)
				{
					if (!string.IsNullOrEmpty(m_mutuallyExclusiveSyncInProgress))
					{
						ItemSyncTask task;
						if (m_syncInProgress.TryGetValue(m_mutuallyExclusiveSyncInProgress, out task))
						{
							// Only one waiting folder is remembered; a second waiter overwrites
							// the first.
							task.AnotherFolder = folder.OutlookId;
						}

						Logger.Instance.WriteLog("Mutually exclusive synchronization in progress");
						return;
					}
					else
					{
						m_mutuallyExclusiveSyncInProgress = folder.OutlookId;
					}
				}
			}

			// GAL folders sync at most once per hour after the time stored by
			// SetFolderLastItemSyncTime. Example: last sync 10:20 and a request at 10:50 give an
			// earliest time of 11:20, so the request is skipped with a notification; a request at
			// 11:30 proceeds.
			if (folder.IsGal)
			{
				DateTime momentCT = DateTime.Now;

				DateTime momentLastFolderSync = m_syncerCore.GetFolderLastItemSyncTime(folder.OutlookId);
				DateTime momentLastFolderSync_orig = momentLastFolderSync;

				momentLastFolderSync = momentLastFolderSync.AddHours(1);

				if (momentLastFolderSync > momentCT)
				{
					NotificationCenter.Instance.AddNotificationLog(new NotificationLog(Localizer.Instance.GetText("NOTIFICATION_GAL_SKIPPED"), new List<string>() { Localizer.Instance.GetText("NOTIFICATION_GAL_TOOSOON"), Setup.Core.Tools.SafeStringFormat(Localizer.Instance.GetText("NOTIFICATION_GAL_LAST"), momentLastFolderSync_orig), Setup.Core.Tools.SafeStringFormat(Localizer.Instance.GetText("NOTIFICATION_GAL_EXPECTED"), momentLastFolderSync) }, NotificationLog.NotificationTypes.Information));
					Logger.Instance.WriteLog(string.Format("[GalSync] GAL synchronization requested too soon, LastFolderSync:{0}, ExpectedNotBefore:{1}, CurrentTime:{2}", momentLastFolderSync_orig, momentLastFolderSync, momentCT));
					return;
				}
				else
				{
					Logger.Instance.WriteLog(string.Format("[GalSync] GAL synchronization requested and approved, LastFolderSync:{0}, ExpectedNotBefore:{1}, CurrentTime:{2}", momentLastFolderSync_orig, momentLastFolderSync, momentCT));
				}

			}

			// Folders marked non-selectable cannot be SELECTed on the IMAP server, so no item list
			// can be fetched for them.
			if (folder.IsNoSelect)
			{
				Logger.Instance.WriteLog(String.Format("Folder {0} cannot be selected", folder.FullPath));
				return;
			}

			if (folder.IsDrafts)
			{
				Logger.Instance.WriteLog(string.Format("Drafts is never synced, skipping item sync"));
				return;
			}

			if (folder.IsOutbox)
			{
				Logger.Instance.WriteLog(string.Format("Outbox is never synced, skipping item sync"));
				return;
			}

			// Received or own shares whose session rights are still Undefined are skipped before
			// any work starts.
			if (folder.ShareType == ShareType.ReceivedShare || folder.ShareType == ShareType.SharedByMe)
			{
				if (folder.FolderSessionRights == SessionRights.Undefined)
				{
					Logger.Instance.WriteLog("Insufficient permissions to operate this folder");
					return;
				}
			}

			// Checked after the preflight, so an abort requested before the pass starts leaves no
			// task registered.
			if (IsAborting)
			{
				Logger.Instance.WriteLog("Outlook is terminating, item sync is aborting");
				return;
			}

			Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #1 preflight checks took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

			// determine synchronization plan
			SynchronizationDriver.Instance.EstablishSyncPlan(folder);

			// NormalSync becomes FullSync when the driver planned a slow sync for this folder, or,
			// for shared calendars, when a resync was requested or the user's administer right
			// differs from the one stored at the end of the last completed pass.
			if (type == SynchronizationType.NormalSync)
			{
				if (SynchronizationDriver.Instance.IsSlowSyncPlanned(folder))
				{
					type = SynchronizationType.FullSync;
				}
				else
				{
					if (folder.IsShared)
					{
						if (folder.DefaultFolderType == DefaultFolderType.Calendar)
						{
							bool wasAdministered = m_database.CalendarResyncIsAdministered(folder.FolderId);
							bool resyncRequired = m_database.CalendarResyncIsRequested(folder.FolderId);
							if (!resyncRequired)
							{
								resyncRequired = (folder.CanAdministerFolder != wasAdministered);
							}
							if (resyncRequired)
							{
								m_database.CalendarResyncIsRequested(folder.FolderId);
								type = SynchronizationType.FullSync;
								// autoRevert makes GetRemoteChangesList list every matched
								// calendar item as changed, so the items are fetched again under
								// the new rights.
								autoRevert = true;
							}
						}
					}
				}
			}

			momentStart = DateTime.Now;

			// Quota is refreshed only when syncing the default inbox; a failure is logged and the
			// pass continues.
			if (folder.IsDefault && folder.DefaultFolderType == DefaultFolderType.Inbox)
			{
				try
				{
					m_syncIMAPClient.GetQuota();
				}
				catch (Exception e)
				{
					Logger.Instance.WriteLog(string.Format("Unable to obtain quota from the server {0}", e.Message));
				}
			}

			Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #2 getting quota took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

			Logger.Instance.WriteLog("Acquiring progress");

			IProgress progress = null;

			// progress stays null when progress display is off; every later use checks for null.
			if (!ConnectorSettings.Instance.DoNotShowProgress)
			{
				progress = ServiceProvider.Instance.GuiProvider.AddProgress();
			}

			Logger.Instance.WriteLog("Progress acquired");

			if (progress != null)
			{
				progress.ReportProgress(string.Format(Localizer.Instance.GetText("SYNC_STATUS_CAPTION"), folder.DisplayPath));
			}

			// From here the task is visible to ItemDone and ItemImapOperationCompleted; every exit
			// below goes through SynchronizationDone or leaves the task for ItemDone to finish.
			m_syncInProgress.Add(folder.OutlookId, syncTask = new ItemSyncTask(m_database, progress, folder));

			momentStart = DateTime.Now;

			Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Clearing buffers"));
			// Local change buffers keyed by Outlook entry ID; the remote buffers below are keyed
			// by server UID, so the conflict step maps between EntryID and Uid.
			Dictionary<string, Item> localDeletedHash = new Dictionary<string, Item>();
			Dictionary<string, Tuple<Item, Folder>> localMovedOutHash = new Dictionary<string, Tuple<Item, Folder>>();
			Dictionary<string, Tuple<Item, Item.Flags>> localFlagChangedHash = new Dictionary<string, Tuple<Item, Item.Flags>>();
			Dictionary<string, Item> localContentChangedHash = new Dictionary<string, Item>();
			Dictionary<string, Item> localAddedHash = new Dictionary<string, Item>();
			Dictionary<string, Item> localMovedInHash = new Dictionary<string, Item>();
			Dictionary<string, Item> localCopiedInHash = new Dictionary<string, Item>();

			syncTask.SyncState = SyncStatus.LocalChanges;

			Logger.Instance.WriteLog("Getting list of local changes");

			DateTime maxModificationTime;
			long maxEventId;

			// False means the Outlook folder or its items could not be read, or a header-only item
			// was moved to an unsynced folder; the pass then fails with GetLocalChangesList. An
			// abort inside still returns true, so the IsAborting check after Cleanup catches it.
			if (GetLocalChangeslist(folder, localDeletedHash, localMovedOutHash, localFlagChangedHash, localContentChangedHash, localAddedHash, localMovedInHash, localCopiedInHash, out maxModificationTime,out maxEventId, type, progress))
			{
				SynchronizedCleanup.Instance.Cleanup(folder, localDeletedHash, localMovedOutHash, localAddedHash, localMovedInHash, localCopiedInHash);

				if (IsAborting)
				{
					Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
					goto SynchronizationDone;
				}

				Logger.Instance.WriteLog(string.Format("Getting list of local changes - end deleted={0}, movedout={1}, flagchanged={2}, contentchanged={3}, added={4}, movedin={5}, copiedin={6}", localDeletedHash.Count, localMovedOutHash.Count, localFlagChangedHash.Count, localContentChangedHash.Count, localAddedHash.Count, localMovedInHash.Count, localCopiedInHash.Count));

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current buffer status: deleted={0}, movedout={1}, flagchanged={2}, contentchanged={3}, added={4}, movedin={5}, copiedin={6}", localDeletedHash.Count, localMovedOutHash.Count, localFlagChangedHash.Count, localContentChangedHash.Count, localAddedHash.Count, localMovedInHash.Count, localCopiedInHash.Count));

				// maxEventId is the highest folder event read; maxModificationTime is the newest
				// Outlook modification time, or the current time in event-based mode.
				syncTask.TargetLastSyncTime = maxModificationTime;
				syncTask.TargetLastEvnId = maxEventId;

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #3 getting local changes took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				// Counts local changes the user lacked rights to make, for the revert prompt. Flag
				// changes, adds, copies and moves-in count in full; content changes, deletes and
				// moves-out count only for items the user did not create. Example: 3 flag changes
				// and 2 foreign deletions in a folder with neither change nor delete rights give
				// 5.
				int anomalies = 0;

				if (!folder.CanChangeItem)
				{
					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current user has no permissions to change items in folder {0}", folder.FullPath));
					anomalies += localFlagChangedHash.Count;
					foreach (KeyValuePair<string, Item> item in localContentChangedHash)
					{
						if (!item.Value.UserIsCreator)
						{
							anomalies++;
						}
					}
				}
				if (!folder.CanAddItem)
				{
					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current user has no permissions to add items in folder {0}", folder.FullPath));
					anomalies += localAddedHash.Count;
					anomalies += localCopiedInHash.Count;
					anomalies += localMovedInHash.Count;
				}
				if (!folder.CanDeleteItem)
				{
					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current user has no permissions to delete items in folder {0}", folder.FullPath));
					foreach (KeyValuePair<string, Item> item in localDeletedHash)
					{
						if (!item.Value.UserIsCreator)
						{
							anomalies++;
						}
					}
					foreach (KeyValuePair<string, Tuple<Item, Folder>> item in localMovedOutHash)
					{
						if (!item.Value.Item1.UserIsCreator)
						{
							anomalies++;
						}
					}
				}

				if (anomalies > 0)
				{
					Logger.Instance.WriteLog("Asking user if we can revert");

					// Without the auto-revert setting the user must confirm; any answer other than
					// OK records UserSkipped and ends the pass with nothing reverted.
					if (!ConnectorSettings.Instance.AutoRevertReadOnlyFolders)
					{
						System.Windows.Forms.DialogResult result = m_loader.AskQuestion(Localizer.Instance.GetText("READONLY_REVERT_WARNING_CAPTION"), string.Format(Localizer.Instance.GetText("READONLY_REVERT_WARNING"), anomalies, folder.DisplayName));
						if (result != System.Windows.Forms.DialogResult.OK)
						{
							Logger.Instance.WriteLog("User choosed to not sync now");
							syncTask.SetFailure(ItemSyncTaskFailureCode.UserSkipped);
							goto SynchronizationDone;
						}
						else
						{
							Logger.Instance.WriteLog("User choosed to revert");
						}
					} else
					{
						Logger.Instance.WriteLog("Revert is automatic");
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #4 reverting readonlys took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Resolving permissions in folder {0}", folder.FullPath));

				// Reverting drops the item from the database (and, for flag and content changes,
				// from Outlook) and switches to FullSync, so the full server listing finds those
				// UIDs missing locally and downloads the server version again. Without change
				// rights every flag change and each non-creator content change is reverted; in a
				// SharedByMe folder only items marked IsReadOnly are.
				if (!folder.CanChangeItem)
                {
                    if (localFlagChangedHash.Count > 0)
                    {
                        CleanLocalFlagChangedHash(localFlagChangedHash);
                        type = SynchronizationType.FullSync;
                    }
                    if (localContentChangedHash.Count > 0)
                    {
						CleanLocalContentChangedHash(
							localContentChangedHash,
							delegate(Item i) { return i != null && !i.UserIsCreator;});
                        type = SynchronizationType.FullSync;
                    }

				}
                else if (folder.ShareType == ShareType.SharedByMe)
                {
                    if (localFlagChangedHash.Count > 0)
                    {
						CleanLocalFlagChangedHash(
							localFlagChangedHash,
							delegate(Item i) { return i != null && i.IsReadOnly; });
                        type = SynchronizationType.FullSync;
                    }
                    if (localContentChangedHash.Count > 0)
                    {
						CleanLocalContentChangedHash(
							localContentChangedHash,
							delegate(Item i) { return i != null && i.IsReadOnly; });
						type = SynchronizationType.FullSync;
                    }

                }

				if (IsAborting)
				{
					Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
					goto SynchronizationDone;
				}

				// Adds, copies and moves-in into a folder without add rights are undone in Outlook
				// only: added and copied items are deleted by entry ID, and moved-in items go back
				// to the folder their database record names. These do not switch the pass to
				// FullSync.
				if (!folder.CanAddItem)
                {
                    if (localAddedHash.Count > 0)
                    {
						CleanLocalAddedHash(localAddedHash);
                    }
                    if (localCopiedInHash.Count > 0)
                    {
						CleanLocalCopiedInHash(localCopiedInHash);
                    }
                    if (localMovedInHash.Count > 0)
                    {
						CleanLocalMovedInHash(localMovedInHash);
                    }
                }
                else if (folder.ShareType == ShareType.SharedByMe)
                {
                    if (localAddedHash.Count > 0)
                    {
						CleanLocalAddedHash(
							localAddedHash,
							delegate(Item i) { return i != null && i.IsReadOnly; });
                    }
                    if (localCopiedInHash.Count > 0)
                    {
						CleanLocalCopiedInHash(
							localCopiedInHash,
							delegate(Item i) { return i != null && i.IsReadOnly; });
                    }
                    if (localMovedInHash.Count > 0)
                    {
						CleanLocalMovedInHash(
							localMovedInHash,
							delegate(Item i) { return i != null && i.IsReadOnly; });
                    }

                }

				if (IsAborting)
				{
					Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
					goto SynchronizationDone;
				}

				// Deletions and moves-out by non-creators (or of read-only items in SharedByMe
				// folders) are undone by dropping their database records; the FullSync listing
				// then offers the server copies as remote adds of this folder.
				if (!folder.CanDeleteItem)
				{
					if (localDeletedHash.Count > 0)
					{
						CleanLocalDeletedHash(
							localDeletedHash,
							delegate(Item i) { return i != null && !i.UserIsCreator; });
						type = SynchronizationType.FullSync;
					}
					if (localMovedOutHash.Count > 0)
					{
						CleanLocalMovedOutHash(
							localMovedOutHash,
							delegate(Item i) { return i != null && !i.UserIsCreator; });
						type = SynchronizationType.FullSync;
					}

				}
				else if (folder.ShareType == ShareType.SharedByMe)
				{
					if (localDeletedHash.Count > 0)
					{
						CleanLocalDeletedHash(
							localDeletedHash,
							delegate(Item i) { return i != null && i.IsReadOnly; });
						type = SynchronizationType.FullSync;
					}
					if (localMovedOutHash.Count > 0)
					{
						CleanLocalMovedOutHash(
							localMovedOutHash,
							delegate(Item i) { return i != null && i.IsReadOnly; });
						type = SynchronizationType.FullSync;
					}
				}

				if (IsAborting)
				{
					Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
					goto SynchronizationDone;
				}

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Permissions in folder {0} solved", folder.FullPath));

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current buffer status: deleted={0}, movedout={1}, flagchanged={2}, contentchanged={3}, added={4}, movedin={5}, copiedin={6}", localDeletedHash.Count, localMovedOutHash.Count, localFlagChangedHash.Count, localContentChangedHash.Count, localAddedHash.Count, localMovedInHash.Count, localCopiedInHash.Count));

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #5 solving permissions took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				// Remote change buffers keyed by server UID.
				Dictionary<long, Item> remoteDeletedHash = new Dictionary<long, Item>();
				Dictionary<long, Item> remoteChangedHash = new Dictionary<long, Item>();
				Dictionary<long, Item> remoteAddedHash = new Dictionary<long, Item>();

				syncTask.SyncState = SyncStatus.RemoteChanges;

				Logger.Instance.WriteLog("Getting list of remote changes-start");

				long modSeq, UIDValidity;
				int totalRemoteItems, totalUnreadItems;

				// Selects the folder and fills the three buffers, possibly trimmed to a window;
				// when trimmed, modSeq stays 0 and the task's MoreItems is set.
				if (!GetRemoteChangesList(folder, remoteDeletedHash, remoteChangedHash, remoteAddedHash, out modSeq, out UIDValidity, type, progress, autoRevert, out totalRemoteItems,out totalUnreadItems,syncTask))
				{
					Logger.Instance.WriteLog("Getting list of remote changes- failure");
					syncTask.SetFailure(ItemSyncTaskFailureCode.GetRemoteChangesList);
					goto SynchronizationDone;
				}

				if (IsAborting)
				{
					Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
					goto SynchronizationDone;
				}

				Logger.Instance.WriteLog(string.Format("Getting list of remote changes-end - RemoteDeletes={0}, RemoteChanges={1}, RemoteAdds={2}", remoteDeletedHash.Count, remoteChangedHash.Count, remoteAddedHash.Count));

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current buffer status: deleted={0}, movedout={1}, flagchanged={2}, contentchanged={3}, added={4}, movedin={5}, copiedin={6}", localDeletedHash.Count, localMovedOutHash.Count, localFlagChangedHash.Count, localContentChangedHash.Count, localAddedHash.Count, localMovedInHash.Count, localCopiedInHash.Count));

				// modSeq is 0 here when the remote lists were trimmed.
				syncTask.TargetModSeq = modSeq;
				syncTask.TargetUIDValidity = UIDValidity;

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #6 getting remote changes took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Solving conflicts in folder {0}", folder.FullPath));

				// With ServerWins the server's change beats the local one for the same item;
				// otherwise the local change wins. In both modes, content conflicts in groupware
				// calendars are settled by comparing sequence numbers.
				if (ConnectorSettings.Instance.ServerWins)
				{
					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Server wins"));

					List<long> removeList = new List<long>();

					// Item deleted on the server: a matching local delete means both sides agree,
					// so both entries are dropped; local moves-out, flag changes and content
					// changes of that item are dropped so the remote delete applies. Matching uses
					// the remote item's EntryID against the local buffers.
					foreach (KeyValuePair<long, Item> item in remoteDeletedHash)
					{
						if (localDeletedHash.ContainsKey(item.Value.EntryID))
						{
							localDeletedHash.Remove(item.Value.EntryID);
							removeList.Add(item.Key);
						}
						if (localMovedOutHash.ContainsKey(item.Value.EntryID))
						{
							localMovedOutHash.Remove(item.Value.EntryID);
						}
						if (localFlagChangedHash.ContainsKey(item.Value.EntryID))
						{
							localFlagChangedHash.Remove(item.Value.EntryID);
						}
						if (localContentChangedHash.ContainsKey(item.Value.EntryID))
						{
							localContentChangedHash.Remove(item.Value.EntryID);
						}
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}

					// Keys are collected first and removed after the loop because a Dictionary
					// cannot be modified while it is enumerated.
					foreach(long removeKey in removeList)
					{
						remoteDeletedHash.Remove(removeKey);
					}

					removeList.Clear();

					// Item changed on the server but deleted or moved out locally: the local
					// action is cancelled, the item is queued as a remote add to be downloaded
					// again, its old record goes to fastDelete, it leaves the changed list, and
					// its EntryID is cleared. The cleared EntryID keeps the later checks in this
					// loop from matching it.
					foreach (KeyValuePair<long, Item> remoteChanged in remoteChangedHash)
					{
						if (localDeletedHash.ContainsKey(remoteChanged.Value.EntryID))
						{
							localDeletedHash.Remove(remoteChanged.Value.EntryID);
							if (!SafeDictionaryAdd(remoteAddedHash, remoteChanged.Key, remoteChanged.Value))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("SyncItems, failure of remoteAddedHash, key already exists"));
							}
							fastDelete.Add(remoteChanged.Value);
							removeList.Add(remoteChanged.Key);
							remoteChanged.Value.EntryID = "";
						}
						if (localMovedOutHash.ContainsKey(remoteChanged.Value.EntryID))
						{
							localMovedOutHash.Remove(remoteChanged.Value.EntryID);
							if (!SafeDictionaryAdd(remoteAddedHash, remoteChanged.Key, remoteChanged.Value))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("SyncItems, failure of remoteAddedHash, localMovedOutHash, key already exists"));
							}
							fastDelete.Add(remoteChanged.Value);
							remoteChanged.Value.EntryID = "";
							removeList.Add(remoteChanged.Key);
						}
						if (localFlagChangedHash.ContainsKey(remoteChanged.Value.EntryID))
						{
							localFlagChangedHash.Remove(remoteChanged.Value.EntryID);
						}
						if (localContentChangedHash.ContainsKey(remoteChanged.Value.EntryID))
						{
							// For groupware calendars the local appointment's sequence field is
							// read from Outlook; -1 means unavailable, and a read error is only
							// logged.
							int remoteSequence = -1;

							if (folder.IsGroupware && folder.DefaultFolderType == DefaultFolderType.Calendar)
							{
								RDOAppointmentItem calendarItem = m_itemManager.GetMessageFromID(remoteChanged.Value.EntryID) as RDOAppointmentItem;

								if (null != calendarItem)
								{
									try
									{
										remoteSequence = (int)calendarItem.get_Fields("http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/82010003");

									}
									catch (Exception e)
									{
										Logger.Instance.WriteException("Item Sync Get Sequence", e);
									}

									if (calendarItem != null && System.Runtime.InteropServices.Marshal.IsComObject(calendarItem))
									{
										System.Runtime.InteropServices.Marshal.ReleaseComObject(calendarItem);
									}
								}
							}

							// Exception to server-wins: when both sequences are known and the
							// server's ImipSequence is lower than the local one, the local edit
							// stays and the remote change is dropped. Example: server 2, local 3
							// keeps the local edit; server 3, local 3 drops it.
							if (remoteChanged.Value.ImipSequence != -1 && remoteSequence != -1 && remoteChanged.Value.ImipSequence < remoteSequence)
							{
								removeList.Add(remoteChanged.Key);
								Logger.Instance.WriteLog(string.Format("Calendar sync conflict detected (content changed on both sides): folder: {0}, client wins, server sequence: {1}, client sequence: {2}!", folder.FullPath, remoteChanged.Value.ImipSequence, remoteSequence));
							}
							else
							{
								localContentChangedHash.Remove(remoteChanged.Value.EntryID);
							}
						}
					}
					// Writes the deletes of records whose items were queued for a fresh download.
					fastDelete.Flush();

					foreach (long removeKey in removeList)
					{
						remoteChangedHash.Remove(removeKey);
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}

				}
				else
				{
					// Client wins: keys here are local entry IDs, matched to the remote buffers
					// through each item's Uid.
					List<string> removeList = new List<string>();

					// Deleted on both sides: both entries are dropped. A local delete also beats a
					// remote change of the same UID.
					foreach (KeyValuePair<string, Item> item in localDeletedHash)
					{
						if (remoteDeletedHash.ContainsKey(item.Value.Uid))
						{
							remoteDeletedHash.Remove(item.Value.Uid);
							removeList.Add(item.Key);
						}

						if (remoteChangedHash.ContainsKey(item.Value.Uid))
						{
							remoteChangedHash.Remove(item.Value.Uid);
						}
					}

					foreach (string removeKey in removeList)
					{
						localDeletedHash.Remove(removeKey);
					}

					removeList.Clear();

					// Local moves-out and flag changes cancel the remote delete or change of the
					// same UID, so the local action reaches the server.
					foreach (KeyValuePair<string, Tuple<Item, Folder>> item in localMovedOutHash)
					{
						if (remoteDeletedHash.ContainsKey(item.Value.Item1.Uid))
						{
							remoteDeletedHash.Remove(item.Value.Item1.Uid);
						}

						if (remoteChangedHash.ContainsKey(item.Value.Item1.Uid))
						{
							remoteChangedHash.Remove(item.Value.Item1.Uid);
						}
					}

					foreach (KeyValuePair<string, Tuple<Item, Item.Flags>> item in localFlagChangedHash)
					{
						if (remoteDeletedHash.ContainsKey(item.Value.Item1.Uid))
						{
							remoteDeletedHash.Remove(item.Value.Item1.Uid);
						}

						if (remoteChangedHash.ContainsKey(item.Value.Item1.Uid))
						{
							remoteChangedHash.Remove(item.Value.Item1.Uid);
						}
					}

					Item remoteChangedItem;

					// Local content changes cancel a remote delete. Against a remote change,
					// groupware calendars compare sequences: when the local sequence is lower than
					// the server's ImipSequence the local edit is dropped and the server version
					// kept; in every other case the remote change is dropped. Example: local 2,
					// server 4 takes the server version.
					foreach (KeyValuePair<string, Item> item in localContentChangedHash)
					{
						if (remoteDeletedHash.ContainsKey(item.Value.Uid))
						{
							remoteDeletedHash.Remove(item.Value.Uid);
						}

						if (remoteChangedHash.TryGetValue(item.Value.Uid, out remoteChangedItem))
						{
							int remoteSequence = -1;

							if (folder.IsGroupware && folder.DefaultFolderType == DefaultFolderType.Calendar)
							{
								RDOAppointmentItem calendarItem = m_itemManager.GetMessageFromID(item.Value.EntryID) as RDOAppointmentItem;
								if (null != calendarItem)
								{
									try
									{
										remoteSequence = (int)calendarItem.get_Fields("http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/82010003");
									}
									catch (Exception e)
									{
										Logger.Instance.WriteException("Item Sync Get Sequence", e);
									}

									if (calendarItem != null && System.Runtime.InteropServices.Marshal.IsComObject(calendarItem))
									{
										System.Runtime.InteropServices.Marshal.ReleaseComObject(calendarItem);
									}
								}
							}

							if (remoteChangedItem.ImipSequence != -1 && remoteSequence != -1 && remoteSequence < remoteChangedItem.ImipSequence)
							{
								removeList.Add(item.Key);
								Logger.Instance.WriteLog(string.Format("Calendar sync conflict detected (content changed on both sides): folder: {0}, server wins, server sequence: {1}, client sequence: {2}!", folder.FullPath, remoteChangedItem.ImipSequence, remoteSequence));									
							}
							else
							{
								remoteChangedHash.Remove(item.Value.Uid);
							}
						}
					}

					foreach (string removeKey in removeList)
					{
						localContentChangedHash.Remove(removeKey);
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current buffer status: deleted={0}, movedout={1}, flagchanged={2}, contentchanged={3}, added={4}, movedin={5}, copiedin={6}", localDeletedHash.Count, localMovedOutHash.Count, localFlagChangedHash.Count, localContentChangedHash.Count, localAddedHash.Count, localMovedInHash.Count, localCopiedInHash.Count));

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #7 solving conflicts took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				// Groupware calendars may hold the same meeting added on both sides. Pairs are
				// matched by the remote item's IMIP UID against the UID parsed from the local
				// appointment's GlobalAppointmentID, and one side of each pair is deleted so the
				// meeting is not duplicated.
				if (folder.IsGroupware && folder.DefaultFolderType == DefaultFolderType.Calendar)
				{
                    Logger.Instance.WriteLog(LogLevel.Debug, "[MERGE] Event folder, merge started");

                    if (remoteAddedHash.Count > 0 && localAddedHash.Count > 0)
                    {
                        Dictionary<string, KeyValuePair<long,Item>> remoteMap = new Dictionary<string, KeyValuePair<long,Item>>();

                        // Remote adds without a valid IMIP UID stay out of the map; a duplicate
                        // UID keeps the first entry.
                        foreach (KeyValuePair<long, Item> item in remoteAddedHash)
                        {
                            Item item1 = item.Value;

                            if (null != item1 && item1.ImipUidIsValid)
                            {
                                SafeDictionaryAdd(remoteMap, item1.ImipUid, item);
                            } 
                            else
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] IMIP UID is not available: {0}", item1.ImipUid));
                            }
                        }

                        if (remoteMap.Count > 0)
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, "[MERGE] Remote server provided valid IMIP UIDs, examining possible couples");

                            List<long> removeKeysS = new List<long>();
                            List<string> removeKeysC = new List<string>();

                            foreach (KeyValuePair<string, Item> item in localAddedHash)
                            {
                                string entryID = item.Key;

                                RDOAppointmentItem addedItem = m_itemManager.GetMessageFromID(entryID) as RDOAppointmentItem;

                                if (null != addedItem)
                                {
                                    string localUid = GlobalIdParser.GetId(addedItem.GlobalAppointmentID);

                                    KeyValuePair<long, Item> remoteItem;

                                    if (!string.IsNullOrEmpty(localUid) && remoteMap.TryGetValue(localUid, out remoteItem))
                                    {
                                        Item item1 = remoteItem.Value;
                                        long uid = remoteItem.Key;

                                        if (null != item1 && item1.ImipUidIsValid && item1.ImipUid == localUid)
                                        {
                                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] Couple for merge found, Remote:[IMIP={0},UID={1}], Local:[IMIP={2},ENTRYID={3}]", item1.ImipUid, uid, localUid, addedItem.EntryID));

                                            // If the server copy requires a response, it is
                                            // deleted from the server and the local copy stays
                                            // queued for upload; otherwise the local copy is
                                            // deleted from Outlook and the server copy stays
                                            // queued for download.
                                            if (item1.ResponseRequired)
                                            {
                                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] Item UID:{0}, deleting from the server", uid));

                                                removeKeysS.Add(uid);

                                                // A failed server delete is only logged; the UID
                                                // still leaves the remote adds.
                                                if (!m_syncIMAPClient.DeleteItems(folder, new List<Item>() { item1 }))
                                                {
                                                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("[MERGE] Unable to delete message on remote server"));
                                                }
                                            } 
                                            else
                                            {
                                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] Item {0}, deleting locally", localUid));

                                                removeKeysC.Add(entryID);

                                                if (!m_itemManager.DeleteItem(entryID))
                                                {
                                                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("[MERGE] Unable to delete message on local machine"));
                                                }
                                            }
                                        } 
                                        else
                                        {
                                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] Remote UID not available"));
                                        }
                                    } 
                                    else
                                    {
                                        Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] Local item has no remote pair"));
                                    }

                                    if (addedItem != null && System.Runtime.InteropServices.Marshal.IsComObject(addedItem))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(addedItem);
                                    }
                                } else
                                {
                                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] Local item is not available (unknown reason)"));
                                }

                                if (IsAborting)
                                {
                                    Logger.Instance.WriteLog("[MERGE] Stopping itemsync due to Outlook stop");
                                    goto SynchronizationDone;
                                }
                            }

                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] Removing items from further processing, removing remote:{0}, removing locally:{1}", removeKeysS.Count, removeKeysC.Count));

                            // Applied after the loop because the buffers cannot change while
                            // enumerated; an abort during the loop skips this and ends the pass.
                            foreach(long removeKey in removeKeysS)
                            {
                                remoteAddedHash.Remove(removeKey);
                            }

                            foreach (string removeKey in removeKeysC)
                            {
                                localAddedHash.Remove(removeKey);
                            }
                        }
                        else
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] No remote items with valid UIDs"));
                        }
                    } 
                    else
                    {
                        Logger.Instance.WriteLog(LogLevel.Debug, string.Format("[MERGE] No counterparts for merge, Remote:{0}, Local:{1}", remoteAddedHash.Count, localAddedHash.Count));
                    }
                                    
                    Logger.Instance.WriteLog(LogLevel.Debug,"[MERGE] Merge finished");
				}
				momentStart = DateTime.Now;

				GetItems itemAddRequest = null;

				// Each remote add is marked for header-only or full download and registered as a
				// Fetch on the task; the GetItems request is only built here and is queued at the
				// end of the pass.
				if (remoteAddedHash.Count > 0)
				{
					Item[] itemListToDownload = new Item[remoteAddedHash.Count];
					int itemListCounter = 0;

					foreach (KeyValuePair<long, Item> item in remoteAddedHash)
					{
						itemListToDownload[itemListCounter] = item.Value;

						// Groupware contacts follow the size threshold and all other groupware
						// items are fetched whole. Mail is fetched whole when the item asks for it
						// or its size passes ShouldDoFullDownload, otherwise headers only.
						if (folder.IsGroupware)
						{
							if (folder.DefaultFolderType == DefaultFolderType.Contacts)
							{
								if (ShouldDoFullDownload(item.Value.NormalizedExpectedSize))
								{
									item.Value.RequestDownload(ItemPart.BODY);
								}
								else
								{
									item.Value.RequestDownload(ItemPart.HEADER);
								}
							}
							else
							{
								item.Value.RequestDownload(ItemPart.BODY);
							}
						}
						else
						{
							if (item.Value.IsFullDownload || ShouldDoFullDownload(item.Value.NormalizedExpectedSize))
							{
								item.Value.RequestDownload(ItemPart.BODY);
							}
							else
							{
								item.Value.RequestDownload(ItemPart.HEADER);
							}
						}

						syncTask.AddItem(item.Value, SyncOperationType.Fetch);

						++itemListCounter;
					}

					if (itemListToDownload.Length > 0)
					{
						itemAddRequest = new GetItems(itemListToDownload);
						itemAddRequest.ItemCompleted += OnAsyncRequestItemCompleted;
						itemAddRequest.RequestCompleted += OnAsyncRequestCompleted;
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #8 remote adds took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				syncTask.SyncState = SyncStatus.RemoteFlagChanges;

				GetItems itemChangedRequest = null;

				// Remote changes to mail are flag changes, applied to the Outlook item and batched
				// into the database; groupware changes are downloaded again through a GetItems
				// request.
				if (remoteChangedHash.Count > 0)
				{
					if (!folder.IsGroupware)
					{
						FastItemUpdateFlags fastFlagUpdater = new FastItemUpdateFlags(m_database, 10,folder);

						foreach (KeyValuePair<long, Item> item in remoteChangedHash)
						{
							// Only items whose Outlook flags were changed get their database flags
							// updated.
							if (m_itemManager.ChangeItemFlag(item.Value))
							{
								fastFlagUpdater.Add(item.Value);
							}
						}

						fastFlagUpdater.Flush();
						fastFlagUpdater.Destruct();
					}
					else
					{
						Item[] itemListToDownload = new Item[remoteChangedHash.Count];
						int itemListCounter = 0;

						foreach (KeyValuePair<long, Item> item in remoteChangedHash)
						{
							itemListToDownload[itemListCounter] = item.Value;

							if (folder.DefaultFolderType == DefaultFolderType.Contacts)
							{
								// Contacts are fetched whole again only if they were fully
								// downloaded before; otherwise headers only.
								if (item.Value.FullyDownloaded)
								{
									item.Value.RequestDownload(ItemPart.BODY);
								}
								else
								{
									item.Value.RequestDownload(ItemPart.HEADER);
								}
							}
							else
							{
								item.Value.RequestDownload(ItemPart.BODY);
							}


							syncTask.AddItem(item.Value,SyncOperationType.Fetch);
							++itemListCounter;
						}

						if (itemListToDownload.Length > 0)
						{
							itemChangedRequest = new GetItems(itemListToDownload);
							itemChangedRequest.ItemCompleted += OnAsyncRequestItemCompleted;
							itemChangedRequest.RequestCompleted += OnAsyncRequestCompleted;
						}
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #9 remote flag change took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				syncTask.SyncState = SyncStatus.RemoteDelete;

				// Deletes each removed item from Outlook and queues its record for removal. A
				// failed Outlook delete leaves the record in place without failing the task; a
				// failed record queue or flush marks LocalDeleteItems.
				if (remoteDeletedHash.Count > 0)
				{
					bool operationSucceeded = true;

					bool individualSuccess = true;

					foreach (KeyValuePair<long, Item> item in remoteDeletedHash)
					{
						if (m_itemManager.DeleteItem(item.Value))
						{
							// individualSuccess stays false once any Add fails, so
							// operationSucceeded is cleared from then on.
							individualSuccess &= fastDelete.Add(item.Value);
						}

						if (!individualSuccess)
						{
							operationSucceeded = false;
						}
					}

					// The non-short-circuit & makes Flush run even after an earlier failure.
					operationSucceeded = fastDelete.Flush() & operationSucceeded;

					if (!operationSucceeded)
					{
						syncTask.SetFailure(ItemSyncTaskFailureCode.LocalDeleteItems);
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #10 remote delete took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				syncTask.SyncState = SyncStatus.LocalFlagChanges;

				// Local flag and tag changes go to the server in one call; only after it succeeds
				// are categories registered and the new flags written to the database, so a server
				// failure leaves the database unchanged.
				if (localFlagChangedHash.Count > 0)
				{
					List<Tuple<Item, Item.Flags>> changedItems = new List<Tuple<Item, Item.Flags>>(localFlagChangedHash.Values);

					bool operationSucceeded = false;
					if (m_syncIMAPClient.SetFlags(folder, changedItems))
					{
						List<Item> flagChangedItemsToDb = new List<Item>();
						// update outlook tags before writing tags to the database
						foreach (Tuple<Item, Item.Flags> item in changedItems)
						{
							// When the item's tag hash differs from the database one, each tag is
							// registered as an Outlook category before the database write.
							if (item.Item1.CreatedTagsHash != item.Item1.DBTagsHash) 
							{
								foreach (string tag in item.Item1.Tags)
								{
									CategoryManager.AddCategoryFromOutlook(tag);
								}
							}

							// RawFlags takes the flags read from Outlook, so the database stores
							// the state just sent to the server.
							item.Item1.RawFlags = item.Item2;
							flagChangedItemsToDb.Add(item.Item1);
						}

						operationSucceeded = m_database.UpdateItemFlags(folder, flagChangedItemsToDb);
					}

					if (!operationSucceeded)
					{
						syncTask.SetFailure(ItemSyncTaskFailureCode.RemoteFlagsChange);
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #11 local flag change took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				syncTask.SyncState = SyncStatus.LocalMove;

				// Moves out of this folder become server copies with move into the target. Items
				// the user may not remove from here (no delete right and not creator), or whose
				// target lacks add rights, are moved back into this folder in Outlook and skipped.
				if (localMovedOutHash.Count > 0)
				{
					List<Tuple<Item, Folder>> movedItems = new List<Tuple<Item, Folder>>(localMovedOutHash.Values);

					foreach (Tuple<Item, Folder> item in localMovedOutHash.Values)
					{
						if ((!folder.CanDeleteItem && !item.Item1.UserIsCreator) || !item.Item2.CanAddItem)
						{
							m_itemManager.MoveItem(item.Item1,folder.OutlookId);
							// movedItems is a separate list, so it can shrink while
							// localMovedOutHash.Values is enumerated.
							movedItems.Remove(item);
						}
					}

					if (movedItems.Count > 0)
					{
						Dictionary<Item, long> okItems = new Dictionary<Item, long>();
						// okItems receives the items the server moved; each success updates the
						// record's folder through fastMove, and each failure becomes a delete of
						// this folder's server copy in the next step.
						m_syncIMAPClient.CopyOut(folder, movedItems, true, okItems);

						foreach (Tuple<Item, Folder> item in movedItems)
						{
							if (okItems.ContainsKey(item.Item1))
							{
								fastMove.Add(item.Item1);
							} 
							else
							{
								if (!SafeDictionaryAdd(localDeletedHash, item.Item1.EntryID, item.Item1))
								{
									Logger.Instance.WriteLog(LogLevel.Debug, string.Format("SyncItems, failure of localDeletedHash, okItems, key already exists"));
								}
							}

							if (IsAborting)
							{
								Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
								goto SynchronizationDone;
							}
						}

						fastMove.Flush();
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #12 local moved took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				syncTask.SyncState = SyncStatus.LocalDelete;

				// Server delete first, database second; a failed server call leaves the records
				// and marks the task RemoteDeleteItems.
				if (localDeletedHash.Count > 0)
				{
					bool operationSucceeded = false;

					List<Item> deletedItems = new List<Item>(localDeletedHash.Values);

					if (m_syncIMAPClient.DeleteItems(folder, deletedItems))
					{
						operationSucceeded = m_database.DeleteItems(folder, deletedItems);
					}

					if (!operationSucceeded)
					{
						syncTask.SetFailure(ItemSyncTaskFailureCode.RemoteDeleteItems);
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #13 local delete took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				// Moves into this folder go through the server's CopyIn with move set; items the
				// server could not move are uploaded as new items by adding them to localAddedHash
				// before the add step runs.
				if (localMovedInHash.Count > 0)
				{
					List<Item> movedItemsIn = new List<Item>(localMovedInHash.Values);

					Dictionary<Item, long> okItems = new Dictionary<Item, long>();

					m_syncIMAPClient.CopyIn(folder, movedItemsIn, true, okItems);

					foreach (Item item in movedItemsIn)
					{
						if (!okItems.ContainsKey(item))
						{
							if (!SafeDictionaryAdd(localAddedHash, item.EntryID, item))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("SyncItems, failure of localAddedHash, not success, put to append, key already exists"));
							}
						} 
						else
						{
							fastMove.Add(item);
						}

						if (IsAborting)
						{
							Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
							goto SynchronizationDone;
						}
					}

					fastMove.Flush();
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #14 local moved in took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				syncTask.SyncState = SyncStatus.LocalCopied;

				// Copies made in Outlook: the first list carries each original item's EntryID and
				// the second the new copy's entry ID (the buffer key). Passing both makes
				// HandleItemCopy copy on the server and record the new instance without copying in
				// Outlook again.
				if (localCopiedInHash.Count > 0)
				{
					List<string> entryIDs = new List<string>();
					List<string> origEntryIDs = new List<string>();
					List<string> notHandledOrigIds = new List<string>();

					foreach (KeyValuePair<string, Item> item in localCopiedInHash)
					{
						entryIDs.Add(item.Value.EntryID);
						origEntryIDs.Add(item.Key);                        
					}

					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Calling item copy {0}", folder.OutlookId));

					this.HandleItemCopy(folder.OutlookId, entryIDs, origEntryIDs, notHandledOrigIds);

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}

					// IDs HandleItemCopy reports as not handled are added to the local adds for
					// upload; their null value is fine because the add step reads items from
					// Outlook by key.
					foreach (string unhandledItem in notHandledOrigIds)
					{
						if (!SafeDictionaryAdd(localAddedHash,unhandledItem,null))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("SyncItems, failure of localAddedHash, items which could not be handled, key already exists"));
						}
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #15 local copied took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				AddItems itemAppendRequest = null;

				// Each local add is read from Outlook into a fresh Item and queued for upload as
				// an Append; entries whose Outlook item cannot be read are skipped. Buffer values
				// are not used, which is why earlier steps may store null.
				if (localAddedHash.Count > 0)
				{
					List<Item> addItems = new List<Item>();    
					
					foreach (KeyValuePair<string, Item> item in localAddedHash)
					{
						Item appendItem = new Item(folder);

						appendItem.CreateInternalBuffer();

						if (m_itemManager.GetItem(item.Key, appendItem))
						{
							appendItem.ResetReading();
							appendItem.OpenWithFile(appendItem.FileName);
							// Marks the uploaded item as created by the current user; the
							// permission checks of this class read this flag.
							appendItem.UserIsCreator = true;

							addItems.Add(appendItem);
							syncTask.AddItem(appendItem, SyncOperationType.Append);
						}

						if (IsAborting)
						{
							Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
							goto SynchronizationDone;
						}
					}

					if (addItems.Count > 0)
					{							
						itemAppendRequest = new AddItems(addItems);
						itemAppendRequest.ItemCompleted += new ItemCompletedHandler(this.OnAsyncAppendRequestItemCompleted);
						itemAppendRequest.RequestCompleted += new RequestCompletedHandler(this.OnAsyncRequestCompleted);
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #16 local add took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - momentStart));

				momentStart = DateTime.Now;

				AddItems itemUpdateRequest = null;

				// Local content changes refill the database Item object from Outlook and upload
				// it; completions come back through OnAsyncUpdateRequestItemCompleted as
				// RemoteUpdate actions.
				if (localContentChangedHash.Count > 0)
				{
					List<Item> updateItems = new List<Item>();

					foreach (KeyValuePair<string, Item> item in localContentChangedHash)
					{
						Item updateItem = item.Value;

						updateItem.CreateInternalBuffer();

						if (m_itemManager.GetItem(item.Key, updateItem))
						{
							updateItem.ResetReading();
							updateItem.OpenWithFile(updateItem.FileName);

							updateItems.Add(updateItem);
							syncTask.AddItem(updateItem, SyncOperationType.Append);
						}

						if (IsAborting)
						{
							Logger.Instance.WriteLog("Stopping itemsync due to Outlook stop");
							goto SynchronizationDone;
						}
					}

					if (updateItems.Count > 0)
					{
						itemUpdateRequest = new AddItems(updateItems);
						itemUpdateRequest.ItemCompleted += this.OnAsyncUpdateRequestItemCompleted;
						itemUpdateRequest.RequestCompleted += this.OnAsyncRequestCompleted;
					}
				}

				Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #17 local content change took time {2}",folder.FullPath,folder.OutlookId,DateTime.Now-momentStart));

				// Stores the administer right seen in this pass and clears the resync request, so
				// the next pass's FullSync decision compares against these values.
				if (folder.IsShared)
				{
					if (folder.DefaultFolderType == DefaultFolderType.Calendar)
					{
						Logger.Instance.WriteLog("Resolving shared calendar folder");

						m_database.CalendarResyncSetAdministered(folder.FolderId, folder.CanAdministerFolder);
						m_database.CalendarResyncSetResyncRequested(folder.FolderId, false);

					}
				}

				momentStart = DateTime.Now;

				// With pending fetches or uploads, the requests are queued on the asynchronous
				// client and the method returns without reaching SynchronizationDone; ItemDone
				// unregisters the task and releases the exclusion once the last item reports back.
				if (syncTask.Count > 0)
				{
					syncTask.SyncState = SyncStatus.AsyncRequests;

					if (itemAddRequest != null)
					{
						m_asyncIMAPClient.AddRequest(itemAddRequest);
					}

					if (itemAppendRequest != null)
					{
						m_asyncIMAPClient.AddRequest(itemAppendRequest);
					}

					if (itemChangedRequest != null)
					{
						m_asyncIMAPClient.AddRequest(itemChangedRequest);
					}

					if (itemUpdateRequest != null)
					{
						m_asyncIMAPClient.AddRequest(itemUpdateRequest);
					}

					return;
				}
				else
				{
					Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} #18 proceeding requests took time {2}",folder.FullPath,folder.OutlookId,DateTime.Now-momentStart));

					// there are no items to sync
					if (type == SynchronizationType.FullSync) {

						// reset full resync attributes
						SynchronizationDriver.Instance.DismissSlowSync(folder);
						// With nothing left to do, a FullSync pass clears the slow-sync plan and
						// stamps the date checked by the once-a-day rule below.
						SynchronizationDriver.Instance.SetLastSlowSyncDate(folder, DateTime.Now);

					}
                    else
                    {
                        // After a normal pass with nothing pending, Outlook's item count is
                        // compared with the server's EXISTS count from the select; a mismatch
                        // schedules a slow sync unless the last one has the same day and month as
                        // now. Example: 120 items locally, 118 on the server and a last slow sync
                        // yesterday schedules one.
                        RDOFolder rdoFolder = FolderManager.GetFolderFromID(folder.OutlookId);

                        if (rdoFolder != null)
                        {
                            if (rdoFolder.Items.Count != totalRemoteItems)
                            {
                                DateTime lastSlowSync = SynchronizationDriver.Instance.GetLastSlowSyncDate(folder);
                                DateTime currentTime = DateTime.Now;

                                if (lastSlowSync.Day == currentTime.Day && lastSlowSync.Month == currentTime.Month)
                                {
                                    Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Slow sync of folder {0} already performed", folder.FullPath));
                                }
                                else
                                {
                                    SynchronizationDriver.Instance.ScheduleSlowSync(folder); // schedule slow sync only once per day
                                }
                            }
							else if (m_itemManager.NothingIsIgnored() && (totalUnreadItems != -1) && (rdoFolder.UnReadItemCount != totalUnreadItems))
							{
								Logger.Instance.WriteLog("Slow sync planning disabled, on purpose");
							}

							if (rdoFolder != null && System.Runtime.InteropServices.Marshal.IsComObject(rdoFolder))
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoFolder);
							}

                        }
                    }
                }
			}
			else
			{
				Logger.Instance.WriteLog("Getting list of local changes - failure");
				syncTask.SetFailure(ItemSyncTaskFailureCode.GetLocalChangesList);
			}

			// Common exit for passes that queued nothing, failed or aborted: unregisters the
			// folder, lets the task finish, and enqueues the waiting exclusive folder and, when a
			// window left more items, another pass of this folder. The last sync time read by the
			// GAL throttle is stored only when nothing was left over.
			SynchronizationDone:

			m_syncInProgress.Remove(folder.OutlookId);

			if (syncTask != null)
			{
				syncTask.TaskCompleted(folder);

				if (!String.IsNullOrEmpty(syncTask.AnotherFolder))
				{
					m_syncerCore.EnqueueRequest(new ItemSynchronization(syncTask.AnotherFolder));
				}

				if (syncTask.MoreItems)
				{
					m_syncerCore.EnqueueRequest(new ItemSynchronization(folder.OutlookId));
				} else
				{
					m_syncerCore.SetFolderLastItemSyncTime(folder.OutlookId, DateTime.Now);
				}
			}

			// Releases the inbox/default-calendar exclusion.
			lock (m_locker)
			{
				m_mutuallyExclusiveSyncInProgress = "";
			}

			Logger.Instance.WriteLog(string.Format("Syncing folder {0}, {1} took time {2}", folder.FullPath, folder.OutlookId, DateTime.Now - startSyncTime));
		}

		/// <summary>
		/// Overload that treats every entry as matching.
		/// </summary>
		private void CleanLocalMovedOutHash(Dictionary<string, Tuple<Item, Folder>> localMovedOutHash)
		{
			CleanLocalMovedOutHash(localMovedOutHash,delegate(Item f) { return true; });
		}
		/// <summary>
		/// Drops the database record of each matching moved-out item and removes it from the
		/// buffer; the Outlook item in its new folder is left alone. Keys are removed whether or
		/// not the record delete succeeded.
		/// </summary>
		private void CleanLocalMovedOutHash(Dictionary<string, Tuple<Item, Folder>> localMovedOutHash, Func<Item, bool> condition)
		{
			List<string> removeList = new List<string>();

			foreach (KeyValuePair<string, Tuple<Item, Folder>> item in localMovedOutHash)
			{
				Item i = item.Value.Item1;

				if (condition(i))
				{
					m_database.DeleteItem(i);
					removeList.Add(item.Key);
				}
			}

			CleanDictionary(localMovedOutHash, removeList);
		}

		private void CleanLocalFlagChangedHash(Dictionary<string, Tuple<Item, Item.Flags>> localFlagChangedHash)
		{
			CleanLocalFlagChangedHash(localFlagChangedHash,delegate(Item f) { return true; });
		}
		/// <summary>
		/// Deletes each matching item from the database and, only if that succeeds, from Outlook;
		/// only those entries leave the buffer.
		/// </summary>
		private void CleanLocalFlagChangedHash(Dictionary<string, Tuple<Item, Item.Flags>> localFlagChangedHash, Func<Item, bool> condition)
		{
			List<string> removeList = new List<string>();

			foreach (KeyValuePair<string, Tuple<Item, Item.Flags>> item in localFlagChangedHash)
			{
				Item i = item.Value.Item1;
				if (condition(i))
				{
					if (m_database.DeleteItem(i))
					{
						m_itemManager.DeleteItem(i);
						removeList.Add(item.Key);
					}
				}
			}

			CleanDictionary(localFlagChangedHash, removeList);
		}

		/// <summary>
		/// Removes the collected keys, clearing the whole dictionary when they are as many as it
		/// holds. Every caller collects keys from the same dictionary, so equal counts mean every
		/// key was collected.
		/// </summary>
		private void CleanDictionary(System.Collections.IDictionary dict, List<string> keys)
		{
			if (dict.Count == keys.Count)
			{
				dict.Clear();
				return;
			}

			foreach (string key in keys)
			{
				dict.Remove(key);
			}
		}

		/// <summary>
		/// Shared body for the single-Item buffers: an entry leaves only when condition matches and
		/// action reports success; &amp;&amp; skips action when condition fails.
		/// </summary>
		private void CleanDictionaryHash(Dictionary<string, Item> dictionaryHash, Func<Item, bool> condition, Func<string, Item, bool> action)
		{
			List<string> removeList = new List<string>();

			foreach (KeyValuePair<string, Item> item in dictionaryHash)
			{
				Item i = item.Value;
				if (condition(i) && action(item.Key, i))
				{
					removeList.Add(item.Key);
				}
			}

			CleanDictionary(dictionaryHash, removeList);
		}

		private void CleanLocalDeletedHash(Dictionary<string, Item> localDeletedHash)
		{
			CleanLocalDeletedHash(localDeletedHash, delegate(Item f) { return true; });
		}
		/// <summary>
		/// Removes matching deleted entries whose database record could be deleted; Outlook and the
		/// server are not touched.
		/// </summary>
		private void CleanLocalDeletedHash(Dictionary<string, Item> localDeletedHash, Func<Item, bool> condition)
		{
			CleanDictionaryHash(localDeletedHash, condition, delegate(string key, Item item)
				 {
					 return m_database.DeleteItem(item);
				 });
		}

		private void CleanLocalMovedInHash(Dictionary<string, Item> localMovedInHash)
		{
			CleanLocalMovedInHash(localMovedInHash, delegate(Item f) { return true; });
		}
		/// <summary>
		/// Moves each matching item back in Outlook to the folder its database record names;
		/// entries whose move fails stay in the buffer.
		/// </summary>
		private void CleanLocalMovedInHash(Dictionary<string, Item> localMovedInHash, Func<Item, bool> condition)
		{
			CleanDictionaryHash(localMovedInHash, condition, delegate(string key, Item item)
				{
					return m_itemManager.MoveItem(item, item.ParentFolder.OutlookId);
				});    
		}

		private void CleanLocalCopiedInHash(Dictionary<string, Item> localCopiedInHash)
		{
			CleanLocalCopiedInHash(localCopiedInHash, delegate(Item f) { return true; });
		}
		/// <summary>
		/// Deletes the Outlook copy by its entry ID, which is the buffer key, not the original
		/// item.
		/// </summary>
		private void CleanLocalCopiedInHash(Dictionary<string, Item> localCopiedInHash, Func<Item, bool> condition)
		{
			CleanDictionaryHash(localCopiedInHash, condition, delegate(string key, Item item)
				{
					return m_itemManager.DeleteItem(key);
				});
		}

		private void CleanLocalAddedHash(Dictionary<string, Item> localAddedHash)
		{
			CleanLocalAddedHash(localAddedHash, delegate(Item f) { return true; });
		}
		/// <summary>
		/// Deletes the added Outlook item by entry ID; the value may be null, which the SharedByMe
		/// condition delegates treat as not matching.
		/// </summary>
		private void CleanLocalAddedHash(Dictionary<string, Item> localAddedHash, Func<Item, bool> condition)
		{
			CleanDictionaryHash(localAddedHash, condition, delegate(string key, Item item)
				{
					return m_itemManager.DeleteItem(key);
				});
		}

		private void CleanLocalContentChangedHash(Dictionary<string, Item> localContentChangedHash)
		{
			CleanLocalContentChangedHash(localContentChangedHash, delegate(Item f) { return true; });
		}
		/// <summary>
		/// Database first, Outlook only after the record delete succeeded; that result decides
		/// whether the entry leaves the buffer.
		/// </summary>
		private void CleanLocalContentChangedHash(Dictionary<string, Item> localContentChangedHash, Func<Item, bool> condition)
		{
			CleanDictionaryHash(localContentChangedHash, condition, delegate(string key, Item item)
				{
					bool r;
					if (r = m_database.DeleteItem(item))
					{
						m_itemManager.DeleteItem(item);
					}
					return r;
				});
		}

		/// <summary>
		/// Outlook first, database only when Outlook confirms; any exception is logged and
		/// swallowed, so callers get no failure signal.
		/// </summary>
		public void DeleteItem(Item item)
		{

			try
			{
				if (m_itemManager.DeleteItem(item))
				{
					m_database.DeleteItem(item);
				}
			}
			catch (Exception e)
			{
				Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unable to delete item, because {0}", e.Message));                          
			}
		}

		/// <summary>
		/// Uses the snapshot taken at the start of the pass. Below-threshold mode fetches whole
		/// items whose normalized size is at most the threshold: with a threshold of 50000, size
		/// 50000 gets the body and 50001 only headers. Unknown modes fall back to headers only.
		/// </summary>
		private bool ShouldDoFullDownload(int size)
		{
			switch (m_currentDownloadThresholdSettings)
			{
				case ConnectorSettings.ThresholdSettings.DownloadFullItems:
					return true;
				case ConnectorSettings.ThresholdSettings.DownloadBelowThreshold:
					return size <= m_currentMessageSyncThreshold;
				case ConnectorSettings.ThresholdSettings.DownloadHeadersOnly:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Size limit handed to FetchFast: the current MessageSyncThreshold in below-threshold mode
		/// with 0 raised to 1, a very large value for full items, and 1 for headers-only or unknown
		/// modes. The mode comes from the snapshot, the threshold value from current settings.
		/// </summary>
		private long GetDownloadLimit()
		{
			long limit = 0;

			switch (m_currentDownloadThresholdSettings)
			{
				case ConnectorSettings.ThresholdSettings.DownloadBelowThreshold:
					limit = ConnectorSettings.Instance.MessageSyncThreshold;
					if (limit == 0)
					{
						limit = 1;
					}
					break;
				case ConnectorSettings.ThresholdSettings.DownloadFullItems:
					limit = 100000000000;
					break;
				case ConnectorSettings.ThresholdSettings.DownloadHeadersOnly:
					limit = 1;
					break;
				default:
					limit = 1;
					break;
			}

			return limit;
		}

		/// <summary>
		/// Called at the start of each folder pass, before any download decision.
		/// </summary>
		private void RememberDownloadThresholds()
		{
			m_currentMessageSyncThreshold = ConnectorSettings.Instance.MessageSyncThreshold;
			m_currentDownloadThresholdSettings = ConnectorSettings.Instance.DownloadThresholdSettings;
		}

		/// <summary>
		/// Overloads that default newids and nothandleduids to null and move to false; a null
		/// newids makes the main overload perform the copy or move in Outlook itself.
		/// </summary>
		public void HandleItemCopy(string targetEntryId, List<string> origids)
		{
			this.HandleItemCopy(targetEntryId, origids, null, false);
		}

		public void HandleItemCopy(string targetEntryId, List<string> origids, bool move)
		{
			this.HandleItemCopy(targetEntryId, origids, null, move);
		}

		public void HandleItemCopy(string targetEntryId, List<string> origids, List<string> newids, bool move)
		{
			this.HandleItemCopy(targetEntryId, origids, newids, null, move);
		}

		public void HandleItemCopy(string targetEntryId, List<string> origids, List<string> newids)
		{
			this.HandleItemCopy(targetEntryId, origids, newids, null, false);
		}

		public void HandleItemCopy(string targetEntryId, List<string> origids, List<string> newids, List<string> nothandleduids) 
		{
			this.HandleItemCopy(targetEntryId, origids, newids, nothandleduids, false);
		}

		/// <summary>
		/// Mirrors an Outlook copy or move into targetEntryId on the server. Originals known to the
		/// database go through CopyIn; successes update the database and, when newids is null, the
		/// Outlook copy or move is done here too. Originals unknown to the database or refused by
		/// the server are reported through nothandleduids and, with newids null, copied or moved in
		/// Outlook unless their fullyDownloaded property reads false. newids, when given, must
		/// align index by index with origids.
		/// </summary>
		public void HandleItemCopy(string targetEntryId, List<string> origids, List<string> newids, List<string> nothandleduids, bool move)
		{
			Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Handling item copy (is move {0})",move));

			if ((origids != null) && (origids.Count > 0))
			{
				bool newIdsMissing = (null == newids);

				int readOnlyCollissions = 0;

				RDOFolder rdoFolder = FolderManager.GetFolderFromID(targetEntryId);

				try
				{
					if (rdoFolder != null)
					{

						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Target folder {0}, {1}", rdoFolder.Name, targetEntryId));

						Folder dbFolder = m_database.GetFolder(targetEntryId);

						// Drafts is never synced, so copies into it are not mirrored; the return
						// still releases rdoFolder in finally.
						if (dbFolder != null && dbFolder.IsDrafts)
						{
							Logger.Instance.WriteLog(LogLevel.Debug,string.Format("Operations on drafts folder are supressed"));
							return;
						}

						List<string> lonelyOrigIDs = new List<string>();

						if (dbFolder != null)
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Target folder in our DB {0}", dbFolder.FullPath));

							List<Item> copiedItems = new List<Item>();
							List<string> phisicalInstances = new List<string>();

							// Each known original becomes a server copy candidate; with move,
							// read-only items are refused and counted for the message at the end.
							// phisicalInstances grows together with copiedItems, so both share
							// indices.
							for (int index = 0; index < origids.Count; index++)
							{
								string origItemID = origids[index];

								Item item = m_database.GetItemGlobal(origItemID);

								if (item != null)
								{
									if (move && item.IsReadOnly)
									{
										++readOnlyCollissions;
									}
									else
									{

										copiedItems.Add(item);

										if (newids != null)
										{
											phisicalInstances.Add(newids[index]);
										}
									}
								}
								else
								{
									lonelyOrigIDs.Add(origItemID);
								}
							}

							if (copiedItems.Count > 0)
							{
								Dictionary<Item, long> okItems = new Dictionary<Item, long>();

								// okItems receives the items the server accepted; each is checked
								// below.
								m_syncIMAPClient.CopyIn(dbFolder, copiedItems,move, okItems);

								FastUpdateItemAfterMove fastMove = new FastUpdateItemAfterMove(m_database, 10);

								for (int index = 0; index < copiedItems.Count; ++index)
								{
									Item item = copiedItems[index];

									if (okItems.ContainsKey(item))
									{
										RDOMail email;

										if (newIdsMissing)
										{										
											email = m_itemManager.GetMessageFromID(item.EntryID);

											if (email != null)
											{
												if (move)
												{
													// The ignored entry is pushed before Move, so it is
													// already in place when Outlook reports the move.
													m_itemManager.PushIgnoredEntryId(new ExpirableItem(item, rdoFolder.EntryID));
													email.Move(rdoFolder);
													fastMove.Add(item);
												}
												else
												{
													// A copy is built as a new post item in the target,
													// saved to obtain an entry ID and filled with
													// CopyTo. Its origEntryId is set to its own entry
													// ID, which CheckCopy does not treat as a copy; the
													// database Item is re-pointed to the new entry ID
													// and added to the target folder.
													RDOMail copy = rdoFolder.Items.Add(rdoItemType.olPostItem);

													copy.Save();

													email.CopyTo(copy);

													m_itemManager.SetStringProp(copy, "origEntryId", copy.EntryID);

													m_itemManager.UpdateItemFeatures(item, copy, false);

													item.EntryID = copy.EntryID;

													m_database.AddItem(dbFolder, item);

													if (copy != null && System.Runtime.InteropServices.Marshal.IsComObject(copy))
													{
														System.Runtime.InteropServices.Marshal.ReleaseComObject(copy);
													}
													copy = null;
												}

												if (null != email && System.Runtime.InteropServices.Marshal.IsComObject(email))
												{
													System.Runtime.InteropServices.Marshal.ReleaseComObject(email);
													email = null;
												}
											}
										}
										else
										{
											// newids given: the Outlook instance already exists,
											// so only the database changes; a move re-points the
											// record, and a copy adds a record for the new
											// instance and stamps its origEntryId with its own ID.
											string entryID = phisicalInstances[index];

											item.EntryID = entryID;
											if (move)
											{
												fastMove.Add(item);
											}
											else
											{
												email = m_itemManager.GetMessageFromID(entryID);

												if (email != null)
												{
													m_database.AddItem(dbFolder, item);
													m_itemManager.SetStringProp(email, "origEntryId", email.EntryID);

													m_itemManager.PushIgnoredEntryId(new ExpirableItem(item, dbFolder.OutlookId));

													if (email != null && System.Runtime.InteropServices.Marshal.IsComObject(email))
													{
														System.Runtime.InteropServices.Marshal.ReleaseComObject(email);
													}
													email = null;
												}
											}
										}
									}
									else
									{
										// Items the server did not accept fall back to the lonely
										// path below.
										lonelyOrigIDs.Add(item.EntryID);
									}
								}

								fastMove.Flush();
							}
						}
						else
						{
							lonelyOrigIDs.AddRange(origids);
						}

						// Lonely items are reported to the caller and, when newids is null, copied
						// or moved in Outlook only; errors of that operation are logged per item.
						if (lonelyOrigIDs.Count > 0)
						{
							foreach (string uid in lonelyOrigIDs)
							{

								if (null != nothandleduids)
								{
									nothandleduids.Add(uid);
								}

								RDOMail email = m_itemManager.GetMessageFromID(uid);

								try
								{
									if (null != email)
									{
										bool fullDownload;

										if (m_itemManager.GetBoolProp(email, "fullyDownloaded",out fullDownload) && !fullDownload)
										{
											// continue still runs the finally block, so the mail
											// object is released.
											continue;
										}

										if (newIdsMissing)
										{

											try
											{
												if (move)
												{
													email.Move(rdoFolder);

												}
												else
												{
													email.CopyTo(rdoFolder);
												}
											}
											catch (Exception e)
											{
												Logger.Instance.WriteLog(LogLevel.Error, string.Format("DoPhysical: {0}", e.Message));
											}
										}
									}
								}
								finally
								{
									if (null != email && System.Runtime.InteropServices.Marshal.IsComObject(email))
									{
										System.Runtime.InteropServices.Marshal.ReleaseComObject(email);
										email = null;
									}
								}
							}
						}

						// One message summarizes all refused moves, with singular or plural text
						// by count.
						if (readOnlyCollissions > 0)
						{
							m_loader.ShowMessageBox(Localizer.Instance.GetText("READONLY_CANNOT_MOVE_CAPTION"), readOnlyCollissions == 1 ? Localizer.Instance.GetText("READONLY_CANNOT_MOVE_TEXT_SINGLE") : Localizer.Instance.GetText("READONLY_CANNOT_MOVE_TEXT"));
						}
					}
				}
				finally
				{
					if (rdoFolder != null && System.Runtime.InteropServices.Marshal.IsComObject(rdoFolder))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoFolder);
						rdoFolder = null;
					}
				}
			}
		}

		/// <summary>
		/// Adds only when the key is absent and returns whether it did; a duplicate keeps the
		/// existing value and is logged, not thrown. Takes the non-generic IDictionary, so generic
		/// dictionaries pass through their IDictionary implementation.
		/// </summary>
		private bool SafeDictionaryAdd(System.Collections.IDictionary dictionary, object key, object value)
		{
			bool retVal = false;

			if (!dictionary.Contains(key))
			{
				dictionary.Add(key, value);
				retVal = true;
			}
			else
			{
                string message;

                if (value is Item)
                {
                    Item item = (Item)value;
                    message = string.Format("Key {0} related to item UID:{1} already added", key, item.Uid);
                }
                else
                {
                    message = string.Format("Key {0} already added",key);
                }

				Logger.Instance.WriteLog(LogLevel.Debug, message);
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Decides what happened to an item missing from this folder. Not found in Outlook: local
		/// delete. Found in a folder the database knows: move-out to that folder. Found in an
		/// unknown folder: local delete if fully downloaded, else false, which makes the caller
		/// schedule a folder sync. movedFolder caches the last resolved parent across calls.
		/// </summary>
		private bool CheckDelete(Folder folder, Item item, Dictionary<string, Tuple<Item, Folder>> localMovedOutHash, Dictionary<string, Item> localDeletedHash, ref Folder movedFolder)
		{
			bool retVal = true;

			RDOMail email = m_itemManager.GetMessageFromID(item.EntryID);

			try
			{
				if (null != email)
				{
					// The database lookup repeats only when the parent differs from the cached
					// folder or none is cached.
					if (null == movedFolder
						||
						movedFolder.OutlookId != ((RDOFolder)email.Parent).EntryID)
					{
						movedFolder = m_database.GetFolder(((RDOFolder)email.Parent).EntryID);
					}
				}
				else
				{
					if (!SafeDictionaryAdd(localDeletedHash, item.EntryID, item))
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckDelete, failure of localDeletedHash, key already exists"));
					}
					return retVal;
				}

				if (null != movedFolder)
				{
					if (!SafeDictionaryAdd(localMovedOutHash, item.EntryID, new Tuple<Item, Folder>(item, movedFolder)))
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckDelete, failure of localMovedOutHash, key already exists"));
					}
				}
				else if (folder.OutlookId != ((RDOFolder)email.Parent).EntryID)
				{
					// The item now lives in a folder the database does not know; a fully
					// downloaded item is treated as deleted from this folder.
					if (item.FullyDownloaded)
					{
						if (!SafeDictionaryAdd(localDeletedHash, item.EntryID, item))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckDelete, failure of localDeletedHash when item is fully downloaded, key already exists"));
						}
					}
					else
					{
						// A header-only item in an unknown folder returns false;
						// GetLocalChangeslist then stops, queues a folder sync and another item
						// sync, and fails the pass.
						retVal = false;
					}
				}
			}
			finally
			{
				if (null != email && System.Runtime.InteropServices.Marshal.IsComObject(email))
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(email);
					email = null;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Classifies a new Outlook item as copy or add. A copy carries an origEntryId property
		/// that differs from its own entry ID and names an item the database knows in a folder of
		/// the same groupware kind; it goes to localCopiedInHash with the original Item as value.
		/// Everything else, including items of Notes folders or missing from Outlook, goes to
		/// localAddedHash with a null value.
		/// </summary>
		private void CheckCopy(Folder folder, string entryId, Dictionary<string, Item> localCopiedInHash, Dictionary<string, Item> localAddedHash)
		{
			PerformanceTimer t = new PerformanceTimer("Check copy");

			Item item = null;

			RDOMail email = m_itemManager.GetMessageFromID(entryId);

			if (null != email && folder.DefaultFolderType != DefaultFolderType.Notes)
			{
				Logger.Instance.WriteLog(string.Format("CheckCopy: {0}", email.MessageClass));

				t.Reset();
				RDOUserProperty property = email.UserProperties.Find("origEntryId");
				t.DoPerformanceLog("RDO Property find");

				if (null != property && ((string)property.Value != email.EntryID))
				{
					t.Reset();
					item = m_database.GetItemGlobal((string)property.Value);
					t.DoPerformanceLog("Database get item global");
					if (property != null && System.Runtime.InteropServices.Marshal.IsComObject(property))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(property);
					}
				}
			}
		
			if (null != item && item.ParentFolder.IsGroupware == folder.IsGroupware)
			{
				if (!SafeDictionaryAdd(localCopiedInHash, entryId, item))
				{
					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckCopy, failure of localCopiedInHash, when we have the original, key already exists"));
				}
			}
			else
			{
				if (!SafeDictionaryAdd(localAddedHash, entryId, null))
				{
					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckCopy, failure of localAddedHash, key already exists"));
				}
			}

			if (null != email && System.Runtime.InteropServices.Marshal.IsComObject(email))
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(email);
				email = null;
			}
		}

		/// <summary>
		/// Compares one known item against Outlook. Groupware items other than contacts compare the
		/// content checksum; mail compares flags and categories. A content change goes to
		/// localContentChangedHash; otherwise the stored modification time is refreshed, including
		/// when only flags changed. Items missing from Outlook are skipped.
		/// </summary>
		private void CheckChange(Item item, Dictionary<string, Item> localContentChangedHash, Dictionary<string, Tuple<Item, Item.Flags>> localFlagChangedHash, bool quickCheck)
		{
			RDOMail email = m_itemManager.GetMessageFromID(item.EntryID);

			if (null != email)
			{
				Logger.Instance.WriteLog(string.Format("Checking - quick={1} Entry={0}, ", email.EntryID, quickCheck));

				bool contentChanged = false;

				if (item.ParentFolder.IsGroupware && item.ParentFolder.DefaultFolderType != DefaultFolderType.Contacts)
				{
					bool froceFullCheck = false;

					// In quick mode a size difference alone marks the change and skips the
					// checksum; equal sizes still fall through to the checksum comparison.
					if (quickCheck)
					{
						froceFullCheck = (item.ContentSize != email.Size);

						if (froceFullCheck)
						{
							Logger.Instance.WriteLog("different size");
						}
					}
					else
					{
						froceFullCheck = false;
					}

					if (froceFullCheck || (!string.Equals(m_itemManager.GetItemChecksum(email), item.ContentHash)))
					{
						Logger.Instance.WriteLog("Item has different hash, records do not match");

						if (!SafeDictionaryAdd(localContentChangedHash,email.EntryID,item))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckChange, failure of localContentChangedHash, key already exists"));
						}

						contentChanged = true;
					}
				}

				// Mail only: flags and the category string are compared with the database;
				// groupware contacts get neither check.
				if (!contentChanged && !item.ParentFolder.IsGroupware)
				{

					long Flags = m_itemManager.GetItemFlag(email);

					if (!string.IsNullOrEmpty(email.Categories))
					{
						// Assigned before the hash comparison below so it sees the current Outlook
						// categories; an empty category list is stored as an empty string.
						item.OutlookTags = email.Categories;
					}
					else
					{
						item.OutlookTags = "";
					}

					if (Flags != item.FlagsNum || item.CreatedTagsHash != item.DBTagsHash)
					{
						Logger.Instance.WriteLog("Item has different flags");

						Tuple<Item, Item.Flags> change = new Tuple<Item, Item.Flags>(item, (Item.Flags)Flags);
						if (!SafeDictionaryAdd(localFlagChangedHash, email.EntryID, change))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckChange, failure of localFlagChangedHash, key already exists"));
						}
					}
				}

				// Refreshing the stored time keeps the next modification-time comparison from
				// picking the same item again.
				if (!contentChanged)
				{
					Logger.Instance.WriteLog("Item has same flags");

					m_database.UpdateItemLastModificationTime(item,email.LastModificationTime);
				}

				if (email != null && System.Runtime.InteropServices.Marshal.IsComObject(email))
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(email);
				}
				email = null;
			}
		}

        /// <summary>
        /// Writes each event entry at debug level; null or empty dictionaries write nothing.
        /// </summary>
        private void LogEvents(Dictionary<string, bool> events,string name)
        {
            if (events != null && events.Count > 0)
            {
                foreach(var evnt in events)
                {
                    Logger.Instance.WriteLog(LogLevel.Debug,string.Format("{0}: {1}, {2}", name,evnt.Key,evnt.Value));                    
                }
            }
        }

        private void LogEvents(Dictionary<string, string> events, string name)
        {
            if (events != null && events.Count > 0)
            {
                foreach (var evnt in events)
                {
                    Logger.Instance.WriteLog(LogLevel.Debug,string.Format("{0}: {1}, {2}", name, evnt.Key, evnt.Value));
                }
            }
        }
		#region RESTRICT_WINDOW

        /// <summary>
        /// Keeps the first limit keys in enumeration order and removes the rest, returning true
        /// when nothing was removed. Example: 250 entries with limit 200 lose 50 and return false.
        /// </summary>
        private bool ApplyWindowsSizeToLocalChanges(Dictionary<string, Item> hashTable, int limit)
        {
 			int remains = hashTable.Count;

			if (remains <= limit) 
			{ 
				return true; 
			}

			List<string> itemList = new List<string>();

			foreach(string key in hashTable.Keys)
			{
				itemList.Add(key);
			}

			for (int i = limit; i < remains; i++)
			{
				hashTable.Remove(itemList[i]);
			}

			return false;
        }
        /// <summary>
        /// Same trimming for moved-out buffers.
        /// </summary>
        private bool ApplyWindowsSizeToLocalChanges(Dictionary<string, Tuple<Item,Folder>> hashTable, int limit)
        {
 			int remains = hashTable.Count;

			if (remains <= limit) 
			{ 
				return true; 
			}

			List<string> itemList = new List<string>();

			foreach(string key in hashTable.Keys)
			{
				itemList.Add(key);
			}

			for (int i = limit; i < remains; i++)
			{
				hashTable.Remove(itemList[i]);
			}

			return false;
        }
        /// <summary>
        /// Same trimming for flag-change buffers.
        /// </summary>
        private bool ApplyWindowsSizeToLocalChanges(Dictionary<string, Tuple<Item,Item.Flags>> hashTable, int limit)
        {
 			int remains = hashTable.Count;

			if (remains <= limit) 
			{ 
				return true; 
			}

			List<string> itemList = new List<string>();

			foreach(string key in hashTable.Keys)
			{
				itemList.Add(key);
			}

			for (int i = limit; i < remains; i++)
			{
				hashTable.Remove(itemList[i]);
			}

			return false;
        }

        /// <summary>
        /// Trims each local buffer to its window (100 for adds and content changes, 200 for the
        /// rest) and returns true only when none was trimmed; the non-short-circuit &amp; makes
        /// every buffer get trimmed.
        /// </summary>
        private bool ApplyWindowSizeToLocalChanges(
            Dictionary<string, Item> addedHash,
            Dictionary<string, Item> changedHash,
            Dictionary<string, Item> deletedHash,
            Dictionary<string, Item> copiedInHash,
            Dictionary<string, Item> movedInHash,
            Dictionary<string, Tuple<Item, Folder>> movedOutHash,
            Dictionary<string, Tuple<Item, Item.Flags>> flagChangedHash
            )
        {
			int windowAdd = 100;
			int windowChange = 100;
			int windowDeleted = 200;
			int windowCopiedIn = 200;
			int windowMovedIn = 200;
			int windowMovedOut = 200;
			int windowFlagChanged = 200;

			bool retVal = ApplyWindowsSizeToLocalChanges(addedHash,windowAdd);
			retVal = ApplyWindowsSizeToLocalChanges(changedHash,windowChange) & retVal;
			retVal = ApplyWindowsSizeToLocalChanges(deletedHash,windowDeleted) & retVal;
			retVal = ApplyWindowsSizeToLocalChanges(copiedInHash,windowCopiedIn) & retVal;
			retVal = ApplyWindowsSizeToLocalChanges(movedInHash,windowMovedIn) & retVal;
			retVal = ApplyWindowsSizeToLocalChanges(movedOutHash,windowMovedOut) & retVal;
			retVal = ApplyWindowsSizeToLocalChanges(flagChangedHash,windowFlagChanged) & retVal;

			return retVal;
        }

		#endregion RESTRICT_WINDOW

		/// <summary>
		/// Fills the local change buffers of one folder. For a large folder (more items than
		/// FullSyncThreshold) in a NormalSync with no slow sync pending, only items named in stored
		/// folder events are examined; otherwise every Outlook item is compared with every database
		/// record. Both modes build candidate lists that CheckChange, CheckCopy and CheckDelete
		/// resolve into the buffers. Returns false when the Outlook folder is missing, its items
		/// cannot be read, or CheckDelete fails; an abort returns true with partial buffers.
		/// </summary>
		private bool GetLocalChangeslist(Folder folder, Dictionary<string, Item> localDeletedHash, Dictionary<string, Tuple<Item, Folder>> localMovedOutHash,
				Dictionary<string, Tuple<Item, Item.Flags>> localFlagChangedHash, Dictionary<string, Item> localContentChangedHash,
				Dictionary<string, Item> localAddedHash, Dictionary<string, Item> localMovedInHash, Dictionary<string, Item> localCopiedInHash,
			out DateTime maxModificationTime, out long maxEventId, ItemSync.SynchronizationType forceFull, IProgress progress)
		{
			bool retVal = true;
		
			localDeletedHash.Clear();
			localMovedOutHash.Clear();
			localFlagChangedHash.Clear();
			localContentChangedHash.Clear();
			localAddedHash.Clear();
			localMovedInHash.Clear();

			PerformanceTimer t = new PerformanceTimer("Getting local changes");

			// Starting points for the max tracking; the event-based mode overwrites
			// maxModificationTime with the current time, and GetFolderEvents sets maxEventId.
			maxModificationTime = new System.DateTime(0);
			maxEventId = 0;

			RDOFolder rdofolder = m_folderManager.FindFolder(folder);

			t.DoPerformanceLog("finding folder");

			if (rdofolder != null)
			{
				List<Item> listOfMessagesToCheck = new List<Item>();
				List<string> listOfCopiesToCheck = new List<string>();
				List<Item> listOfMessagesToCheck2 = new List<Item>();


                Dictionary<string, bool> evAdd = new Dictionary<string, bool>();
                Dictionary<string, bool> evChange = new Dictionary<string, bool>();
                Dictionary<string, bool> evDelete = new Dictionary<string, bool>();
                Dictionary<string, bool> evCopiedIn = new Dictionary<string, bool>();
                Dictionary<string, string> evMovedIn = new Dictionary<string, string>();
                Dictionary<string, string> evMovedOut = new Dictionary<string, string>();
				Folder lastMoveOutFolder = null;

				string infoFunctionTemplate = Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES") + " {0}";

				if (null != progress)
				{
					progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_GET_EVENTS")));
				}

                // Reads the folder's recorded events keyed by entry ID; move-out events carry the
                // target folder's OutlookId as value. These lists feed both modes.
                m_database.GetFolderEvents(folder, evAdd, evChange, evDelete, evCopiedIn, evMovedIn, evMovedOut, out maxEventId);

                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("addEvents:{0}, changeEvents:{1}, deleteEvents:{2}, copiedInEvents:{3}, movedInEvents:{4}, moverOutEvents:{5}", evAdd.Count, evChange.Count, evDelete.Count, evCopiedIn.Count, evMovedIn.Count, evMovedOut.Count));

                LogEvents(evAdd, "addEvents");
                LogEvents(evChange, "changeEvents");
                LogEvents(evDelete, "deleteEvents");
                LogEvents(evCopiedIn, "copiedInEvents");
                LogEvents(evMovedIn, "movedInEvents");
                LogEvents(evMovedOut, "movedOutEvents");
				// Event-based mode. Example: with FullSyncThreshold 5000, a folder of 8000 items
				// in a NormalSync reads only event entries; a folder of 3000 items, a FullSync or
				// a pending slow sync takes the full comparison below.
				if (!SynchronizationDriver.Instance.NextSyncIsSlowSync && rdofolder.Items.Count > ConnectorSettings.Instance.FullSyncThreshold && forceFull == ItemSync.SynchronizationType.NormalSync)
				{
					Logger.Instance.WriteLog(string.Format("[Event based sync] Fast synchronization, because there are more items in the folder [InFolder:{0}>Threshold:{1}]", rdofolder.Items.Count, ConnectorSettings.Instance.FullSyncThreshold));
                    maxModificationTime = DateTime.Now;

                    List<string> entryList = new List<string>();

                    entryList.AddRange(evAdd.Keys);
                    entryList.AddRange(evChange.Keys);
                    entryList.AddRange(evDelete.Keys);
                    entryList.AddRange(evCopiedIn.Keys);
                    entryList.AddRange(evMovedIn.Keys);
                    entryList.AddRange(evMovedOut.Keys);

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Entrylist size: {0}", entryList.Count));

					if (null != progress)
					{
						progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_GET_DB_GLOBAL")));
					}

                    // One global database lookup for every event entry ID, indexed by EntryID; a
                    // duplicate EntryID throws inside Add and is only logged.
                    List<Item> dbList = m_database.GetItemsGlobal(entryList);
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Database lookup: {0}", dbList.Count));
                    
                    Dictionary<string, Item> dbHash = new Dictionary<string, Item>();

                    foreach (Item item in dbList)
                    {
                        try
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Adding items, found in database, to the list - dbHash.Add({0})", item.EntryID));
                            dbHash.Add(item.EntryID, item);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.WriteException("Unable to add item hash", e);
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Found items in database - dbHash count={0}", dbHash.Count));

					if (null != progress)
					{
						progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_GET_OL")));
					}

                    Dictionary<string, Tuple<bool, DateTime, DateTime>> olHash = null;

                    try
                    {
						// if the entryID list consists of more than 10k items, get all items in the folder, otherwise just the items that have events
                        if (entryList.Count > 10000)
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Entry list count exceeded 10000, getting all items in the folder"));
                            olHash = m_itemManager.GetHashOfExistingItems(rdofolder);
                        }
                        else
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Getting hash of existing items (only items where we have some events)"));
                            olHash = m_itemManager.GetHashOfExistingItems2(rdofolder, entryList);
                        }

                        Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Items found in Outlook - olHash size {0}", olHash.Count));

                        foreach (var iid in olHash)
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item: {0}", iid.Key));
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure reading Outlook items fails the whole pass.
                        Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to serious exception " + e.Message + e.StackTrace);
                        retVal = false;
                        goto ExitFunction;
                    }

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
						goto ExitFunction;
					} 

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Added events processing"));

                    // Add events: an item known in this folder becomes a change candidate if
                    // Outlook's time is newer, by adding it to evChange, which is processed
                    // further down; one known in another folder is a move-in; an unknown one goes
                    // to the copy check. Items no longer in Outlook are ignored.
                    foreach(var evnt in evAdd)
                    {
                        Tuple<bool, DateTime, DateTime> olTuple;

                        if (olHash.TryGetValue(evnt.Key,out olTuple))
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug,string.Format("Item {0} found in outlook hash array",evnt.Key));

                            Item dbItem = null;

                            if (dbHash.TryGetValue(evnt.Key,out dbItem))
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug,string.Format("Folder location {0} == {1}, (UID: {2})", dbItem.ParentFolder.OutlookId, folder.OutlookId, dbItem.Uid));
                                if (dbItem.ParentFolder.OutlookId == folder.OutlookId)
                                {
                                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item is in the same folder"));
                                    if (olTuple.Item2 > dbItem.LastModificationTime)
                                    {
                                        Logger.Instance.WriteLog(LogLevel.Debug, string.Format("And has been changed"));

                                        if (!SafeDictionaryAdd(evChange,evnt.Key,true))
                                        {
                                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetLocalChangesList, failure of changeEvents, key already exists"));
                                        }
                                    }
                                }
                                else
                                {
                                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} is in different folder", evnt.Key));

                                    if (!SafeDictionaryAdd(localMovedInHash, evnt.Key, dbItem))
                                    {
                                        Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetLocalChangesList, failure of localMovedInHash, key already exists"));
                                    }
                                }
                            }
                            else
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} must be closely checked", evnt.Key));
                                listOfCopiesToCheck.Add(evnt.Key);
                            }
                        }
                        else
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} not found in the outlook hash array", evnt.Key));
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Moved in events processing"));

                    // Move-in events: known items recorded in another folder become move-ins,
                    // unknown ones become local adds, and items already recorded here need
                    // nothing.
                    foreach(var evnt in evMovedIn)
                    {
                        Tuple<bool, DateTime, DateTime> olTuple;

                        if (olHash.TryGetValue(evnt.Key, out olTuple))
                        {
                            Item dbItem = null;

                            if (dbHash.TryGetValue(evnt.Key, out dbItem))
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Folder location {0} != {1}, item {2} (UID: {3})", dbItem.ParentFolder.OutlookId, folder.OutlookId, evnt.Key,dbItem.Uid));
                                if (dbItem.ParentFolder.OutlookId != folder.OutlookId)
                                {
                                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} moved in", evnt.Key));

                                    if (!SafeDictionaryAdd(localMovedInHash, evnt.Key, dbItem))
                                    {
                                        Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetLocalChangesList, failure of localMovedInHash, OutlookId mismatch, key already exists"));
                                    }
                                }
                            }
                            else
                            {
					            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} has not been found", evnt.Key));

                                if (!SafeDictionaryAdd(localAddedHash, evnt.Key, null))
                                {
                                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetLocalChangesList, failure of localAddedHash, key already exists"));
                                }
                            }
                        }
                        else
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug,string.Format("Item {0} not found in olHash", evnt.Key));
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Copied in events processing"));

                    // Copy-in events of items the database does not know go to the copy check;
                    // known ones are skipped.
                    foreach(var evnt in evCopiedIn)
                    {
                        Tuple<bool, DateTime, DateTime> olTuple;

                        if  (olHash.TryGetValue(evnt.Key,out olTuple))
                        {  
                            if (!dbHash.ContainsKey(evnt.Key))
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} is suggested to be checked for copy",evnt.Key));
                                listOfCopiesToCheck.Add(evnt.Key);
                            }
                        }
                        else
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug,string.Format("Item {0} not found in olHash", evnt.Key));
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Changed events processing"));

                    // Change events of items recorded in this folder and still in Outlook go to
                    // CheckChange.
                    foreach(var evnt in evChange)
                    {
                        Tuple<bool, DateTime, DateTime> olTuple;

                        if (olHash.TryGetValue(evnt.Key,out olTuple))
                        {
                            Item dbItem = null;

                            if (dbHash.TryGetValue(evnt.Key, out dbItem))
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Folder location {0} == {1}, (UID: {2})", dbItem.ParentFolder.OutlookId, folder.OutlookId,dbItem.Uid));
                                if (dbItem.ParentFolder.OutlookId == folder.OutlookId)
                                {
                                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} suggested for change check",evnt.Key));
                                    listOfMessagesToCheck2.Add(dbItem);
                                }
                            }
                        }
                        else
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} not in olHash",evnt.Key));
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Deleted events processing"));

                    // Delete events count only when the item is gone from Outlook and known to the
                    // database.
                    foreach(var evnt in evDelete)
                    {
                        if (!olHash.ContainsKey(evnt.Key))
                        {
                            Item dbItem = null;

                            if (dbHash.TryGetValue(evnt.Key, out dbItem))
                            {
                                if (!SafeDictionaryAdd(localDeletedHash, evnt.Key, dbItem))
                                {
                                    Logger.Instance.WriteLog(LogLevel.Error, string.Format("GetLocalChangesList, failure of localDeletedHash, key already exists"));
                                }
                            }
                        } 
                        else
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} is still present", evnt.Key));
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Moved out events processing"));

                    // Move-out events are not checked against Outlook. The target folder is looked
                    // up again only when it differs from the previous one; an unsynced target
                    // turns the item into a candidate for CheckDelete.
                    lastMoveOutFolder = null;

                    foreach(var evnt in evMovedOut)
                    {
                        Item dbItem = null;

                        if (dbHash.TryGetValue(evnt.Key,out dbItem))
                        {
                            if (lastMoveOutFolder == null || lastMoveOutFolder.OutlookId != evnt.Value)
                            {
                                lastMoveOutFolder = m_database.GetFolder(evnt.Value);
                            }

                            if (lastMoveOutFolder != null)
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Item {0} moved out (UID: {1})", evnt.Key, dbItem.Uid));

                                if (!SafeDictionaryAdd(localMovedOutHash, dbItem.EntryID, new Tuple<Item, Folder>(dbItem, lastMoveOutFolder)))
                                {
                                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetLocalChangesList, failure of localMovedOutHash, moved folder is not null, key already exists"));
                                }
                            }
                            else
                            {
                                Logger.Instance.WriteLog(LogLevel.Debug,string.Format("Suggesting delete {0}",dbItem.Uid));
                                listOfMessagesToCheck.Add(dbItem);
                            }
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Fast synchronization ended"));
				}
				else
				{
					// Full comparison. A pending slow sync is consumed here, so the next pass
					// returns to the size-based choice.
					Logger.Instance.WriteLog("Slow synchronization started");

					if (SynchronizationDriver.Instance.NextSyncIsSlowSync)
					{
						Logger.Instance.WriteLog("Slow sync was scheduled because read/unread numbers were mismatched");
						SynchronizationDriver.Instance.NextSyncIsSlowSync = false;
					}

					List<string> listOfMessagesToAdd = new List<string>();

					if (null != progress)
					{
						progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_GET_DB")));
					}

					t.Reset();
					// All database records of this folder keyed by entry ID; entries are removed
					// from this map when items are deleted below.
					Dictionary<string, Item> localItemsHash = m_database.GetItems(folder);
					t.DoPerformanceLog("getting items from database");

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
						goto ExitFunction;
					}

					if (null != progress)
					{
						progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_GET_OL")));
					}

					Dictionary<string, Tuple<bool, DateTime, DateTime>> outlookItemsHash;

					try
					{
						t.Reset();
						// Every Outlook item keyed by entry ID; its tuple holds a flag compared
						// with IsSeen, the last modification time, and a date tested by
						// IsSyncForNDays.
						outlookItemsHash = m_itemManager.GetHashOfExistingItems(rdofolder);
						t.DoPerformanceLog("getting hash of existing items");
					}
					catch (Exception e)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchangesB due to serious exception " + e.Message + e.StackTrace);
						retVal = false;
						goto ExitFunction;
					}

					// For each Outlook item: track the newest modification time, send unknown
					// items to the add list, and pick changed ones for CheckChange. Groupware
					// items are picked when newer than the record or named in a change event.
					foreach(var item in outlookItemsHash)
					{	
						Item itemInDB = null;

						if (item.Value.Item2 > maxModificationTime)
						{
							maxModificationTime = item.Value.Item2;
						}

						if (!localItemsHash.TryGetValue(item.Key,out itemInDB))
						{
							listOfMessagesToAdd.Add(item.Key);
						}
						else if (folder.IsGroupware)
						{
							if (item.Value.Item2 > itemInDB.LastModificationTime || evChange.ContainsKey(item.Key))
							{
								listOfMessagesToCheck2.Add(itemInDB);
							}
						} 
						else
						{
							// Mail outside the configured N-days window is removed from the
							// database and Outlook and dropped from localItemsHash, so the scan
							// below ignores it; a failure is logged and the item stays.
							if (!ConnectorSettings.Instance.IsSyncForNDays(item.Value.Item3))
							{
								try
								{
									m_database.DeleteItem(itemInDB);
									m_itemManager.DeleteItem(item.Key);
									localItemsHash.Remove(item.Key);
								}
								catch (Exception e)
								{
									Logger.Instance.WriteException("Delete Item", e);
								}
							}

							// Read status modified OR LastModificationTime modified
							else if (item.Value.Item1 != !itemInDB.IsSeen || item.Value.Item2 > itemInDB.LastModificationTime || evChange.ContainsKey(item.Key))
							{       
								listOfMessagesToCheck2.Add(itemInDB);
							}
						}
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
						goto ExitFunction;
					}

					t.Reset();
					// A record missing from Outlook becomes a delete, move-out or CheckDelete
					// candidate when it has a move-out event or lies within the N-days window.
					// Records outside the window with no move-out event, found in Outlook or not,
					// only lose their database record.
					foreach(var item in localItemsHash)
					{
						if (!outlookItemsHash.ContainsKey(item.Key))
						{
							if (evMovedOut.ContainsKey(item.Key) || ConnectorSettings.Instance.IsSyncForNDays(item.Value.CreateTime))
							{
								// there is a delete event, so it was removed
								if (evDelete.ContainsKey(item.Key))
								{
									if (!SafeDictionaryAdd(localDeletedHash, item.Key, item.Value))
									{
										Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetLocalChangesList, failure of localDeletedHash, deleteEvents contains this key too, key already exists"));
									}
									continue;
								}

								string moveOutFolderEntryId;
							
								if (evMovedOut.TryGetValue(item.Key, out moveOutFolderEntryId))
								{
									// database should contain folder from where we moved it
									if (null == lastMoveOutFolder || lastMoveOutFolder.OutlookId != moveOutFolderEntryId)
									{
										lastMoveOutFolder = m_database.GetFolder(moveOutFolderEntryId);
									}

									// folder might be moved to place that is not synced
									if (null != lastMoveOutFolder)
									{
										if (!SafeDictionaryAdd(localMovedOutHash, item.Value.EntryID, new Tuple<Item, Folder>(item.Value, lastMoveOutFolder)))
										{
											Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetLocalChangesList, failure of localMovedOutHash, moved folder is not null, key already exists"));
										}
									}
									else
									{
										listOfMessagesToCheck.Add(item.Value);                                   
									}
								} 
								else
								{
									listOfMessagesToCheck.Add(item.Value);
								}

								continue;
							}
						}

						if (!ConnectorSettings.Instance.IsSyncForNDays(item.Value.CreateTime))
						{
							 m_database.DeleteItem(item.Value);
						}
					}
					t.DoPerformanceLog("search deleted");
					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
						goto ExitFunction;
					}

					// Outlook items unknown to this folder's records are looked up globally: a
					// record in another folder means a move-in; no record but a move-in event
					// means a plain add; anything else goes to the copy check.
					if (listOfMessagesToAdd.Count > 0)
					{
						t.Reset();

						if (null != progress)
						{
							progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_GET_DB_ADD")));
						}

						List<Item> items = m_database.GetItemsGlobal(listOfMessagesToAdd);
						Dictionary<string, Item> dbHash = new Dictionary<string, Item>();

						foreach (Item item in items)
						{
							try
							{
								dbHash.Add(item.EntryID, item);
							}
							catch (Exception e)
							{
								Logger.Instance.WriteException("Unable to add global hash", e);
							}
						}

						foreach (string eid in listOfMessagesToAdd)
						{
							Item item;

							if (dbHash.TryGetValue(eid, out item))
							{
								if (item.ParentFolder.OutlookId != folder.OutlookId)
								{
									localMovedInHash.Add(eid, item);
								}
							} 
							else
							{
								if (evMovedIn.ContainsKey(eid))
								{
									localAddedHash.Add(eid, null);
								} 
								else
								{
									listOfCopiesToCheck.Add(eid);
								}
							}

							if (IsAborting)
							{
								Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
								goto ExitFunction;
							}
						}

						t.DoPerformanceLog("suggested add processing");
					}
				}

				int processed = 0;
				infoFunctionTemplate = Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES") +" "+ Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_CHECKING_CHANGES");

				// More than 20 change candidates switch CheckChange to quick mode.
				bool forceChangeQuick = listOfMessagesToCheck2.Count > 20;

				t.Reset();
				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Suggested check mails: {0}", listOfMessagesToCheck2.Count));

				foreach (Item item in listOfMessagesToCheck2)
				{
					CheckChange(item, localContentChangedHash, localFlagChangedHash,forceChangeQuick);

					// Every 20 items the caption is updated and the thread sleeps 5 ms.
					if ((++processed % 20) == 0)
					{
						if (null != progress)
						{
							progress.SetCaption(string.Format(infoFunctionTemplate, processed, listOfMessagesToCheck2.Count));
						}
						System.Threading.Thread.Sleep(5);
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
						goto ExitFunction;
					}
				}
				t.DoPerformanceLog("suggested check change");
				processed = 0;
				infoFunctionTemplate = Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES") + " " + Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_CHECKING_COPY");
				foreach (string item in listOfCopiesToCheck)
				{

					CheckCopy(folder, item, localCopiedInHash, localAddedHash);

					if ((++processed % 20) == 0)
					{
						if (null != progress)
						{
							progress.SetCaption(string.Format(infoFunctionTemplate, processed, listOfCopiesToCheck.Count));
						}
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
						goto ExitFunction;
					}
				}

				t.DoPerformanceLog("suggested check copy");
                // The cached parent folder is reset so the delete checks start without a stale
                // value.
                lastMoveOutFolder = null;
				processed = 0;
				infoFunctionTemplate = Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES") + " " + Localizer.Instance.GetText("SYNC_STATUS_GETTING_LOCAL_CHANGES_CHECKING_DELETES");
				foreach (Item item in listOfMessagesToCheck)
				{
					// A header-only item moved to an unsynced folder stops the scan; a folder sync
					// and a new item sync of this folder are queued and the pass fails.
					if (!CheckDelete(folder, item, localMovedOutHash, localDeletedHash, ref lastMoveOutFolder))
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to detection of move operation to non synchronized folder, instead, foldersync will be scheduled");
						m_syncerCore.EnqueueRequest(new FolderSynchronization());
						m_syncerCore.EnqueueRequest(new ItemSynchronization(folder.OutlookId));
						retVal = false;
						goto ExitFunction;
					}

					if ((++processed % 20) == 0)
					{
						if (null != progress)
						{
							progress.SetCaption(string.Format(infoFunctionTemplate, processed, listOfMessagesToCheck.Count));
						}
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges due to Outlook stop");
						goto ExitFunction;
					}
				}

				t.DoPerformanceLog("missing elements");
			}
			else
			{
				Logger.Instance.WriteLog("Stopping itemsync-getlocalchanges - could not find outlook folder ");
				retVal = false;
			}

		// Releases the Outlook folder on every path, including aborts and failures.
		ExitFunction:

			if (rdofolder != null && System.Runtime.InteropServices.Marshal.IsComObject(rdofolder))
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(rdofolder);
				rdofolder = null;
			}

			// A full garbage collection runs after inbox scans only.
			if (folder.IsInbox)
			{
				System.GC.Collect();
			}

			return retVal;
		}

		/// <summary>
		/// Keeps limit items and removes the rest, returning true when nothing was removed. With
		/// sortByDate the newest InternalDate comes first, so the newest are kept: 150 adds with
		/// limit 100 keep the 100 newest and drop 50. Removal is by each item's Uid.
		/// </summary>
		private bool ApplyWindowsSize(Dictionary<long,Item> hashTable, int limit, bool sortByDate)
		{
			int remains = hashTable.Count;

			if (remains <= limit) { return true; }

			List<Item> itemList = new List<Item>();

			foreach(var item in hashTable)
			{
				itemList.Add(item.Value);
			}

			if (sortByDate)
			{
				itemList.Sort(delegate(Item item1, Item item2)
				{
					return item2.InternalDate.CompareTo(item1.InternalDate);
				});
			}

			for (int i = limit; i < remains; i++)
			{
				hashTable.Remove(itemList[i].Uid);
			}

			return false;
		}

		/// <summary>
		/// Trims remote adds and changes to 100 and deletes to 200; the non-short-circuit &amp;
		/// trims all three even after an earlier one was trimmed.
		/// </summary>
		private bool ApplyWindowSize(Dictionary<long, Item> addedHash, Dictionary<long, Item> changedHash, Dictionary<long, Item> deletedHash, bool sortByDate)
		{
			int windowAdd = 100;
			int windowChange = 100;
			int windowDeleted = 200;

			bool retVal = ApplyWindowsSize(addedHash, windowAdd, sortByDate);
			retVal = ApplyWindowsSize(changedHash, windowChange, sortByDate) & retVal;
			retVal = ApplyWindowsSize(deletedHash, windowDeleted, sortByDate) & retVal;

			return retVal;
		}

		/// <summary>
		/// Forgets the cached leftover result of this folder, if any.
		/// </summary>
		private void RemoveFetchFastResults(Folder folder)
		{
			if (m_fetchFastHash.ContainsKey(folder.FullPath))
			{
				m_fetchFastHash.Remove(folder.FullPath);
			}
		}

		/// <summary>
		/// Replaces any cached result of the folder, since Dictionary.Add throws on an existing
		/// key.
		/// </summary>
		private void UpdateFetchFastResults(Folder folder, FetchFastResult fetchFast)
		{
			RemoveFetchFastResults(folder);
			m_fetchFastHash.Add(folder.FullPath, fetchFast);
		}

		/// <summary>
		/// ModSeq stored with the cached leftover result, or 0 when none is cached.
		/// </summary>
		private long GetModSeq(Folder folder)
		{
			FetchFastResult r;
			if (! m_fetchFastHash.TryGetValue(folder.FullPath,out r))
			{
				return 0;
			}

			return r.ModSeq;
		}

		/// <summary>
		/// Folds the leftover of the previous trimmed pass into the new fetch: cached items first,
		/// then UIDs in the new vanished list removed, then new items replacing cached ones with
		/// the same UID. The merged items and the combined vanished list end up in newFetchFast,
		/// and the cached object is emptied. Example: cached UIDs 5, 6, 7, new vanished "6:7" and
		/// new item 8 give items 5 and 8 with vanished "6:7".
		/// </summary>
		private void MergeFetchFastResults(Folder folder, ref FetchFastResult newFetchFast)
		{
			FetchFastResult oldFetchFast;
			if (!m_fetchFastHash.TryGetValue(folder.FullPath,out oldFetchFast))
			{
				return;
			}

			if (null == oldFetchFast || null == newFetchFast)
			{
				return;
			}



			Dictionary<long, Item> list = new Dictionary<long,Item>();

			for (int i = 0; i < oldFetchFast.Items.Count; i++)
			{
				if (!list.ContainsKey(oldFetchFast.Items[i].Uid))
				{
					list.Add(oldFetchFast.Items[i].Uid, oldFetchFast.Items[i]);
				}
			}

			// merge vanished
			if (!string.IsNullOrEmpty(newFetchFast.Vanished))
			{
				// Vanished is a comma list of single UIDs or low:high ranges; each UID in a range
				// is visited, so a wide range takes as many lookups as it spans.
				string[] vanishes = newFetchFast.Vanished.Split(new char[] { ',' });

				foreach (string item in vanishes)
				{
					if (item.IndexOf(":") < 0)
					{

						long itemId = Convert.ToInt64(item);

						if (list.ContainsKey(itemId))
						{
							list.Remove(itemId);
						}
					}
					else
					{
						
						string[] range = item.Split(new char[] {':'});

						if (range != null && range.Length == 2)
						{
							long minId = Convert.ToInt64(range[0]);
							long maxId = Convert.ToInt64(range[1]);

							for (long i = minId; i <= maxId; i ++)
							{
								if (list.ContainsKey(i))
								{
									list.Remove(i);
								}
							}
						}
					}
				}

				// The cached vanished list is extended rather than replaced, so deletions from the
				// previous trimmed pass still apply.
				if (string.IsNullOrEmpty(oldFetchFast.Vanished))
				{
					oldFetchFast.Vanished = newFetchFast.Vanished;
				}
				else
				{
					oldFetchFast.Vanished += "," + newFetchFast.Vanished;
				}
			}

			// merge items

			for (int i = 0; i < newFetchFast.Items.Count; i ++)
			{
				if (list.ContainsKey(newFetchFast.Items[i].Uid))
				{
					list.Remove(newFetchFast.Items[i].Uid);
				}

				list.Add(newFetchFast.Items[i].Uid, newFetchFast.Items[i]);
			}

			oldFetchFast.Items.Clear();

			newFetchFast.Items.Clear();

			foreach(KeyValuePair<long, Item> iitem in list)
			{
				newFetchFast.Items.Add(iitem.Value);
			}

			newFetchFast.Vanished = oldFetchFast.Vanished;
			oldFetchFast.Vanished = "";
		}

		/// <summary>
		/// Fetches what changed on the server for one folder and fills the three buffers keyed by
		/// UID. Returns false when select or fetch fails, and true otherwise, including when
		/// nothing changed or an abort cut it short. A changed UIDVALIDITY triggers a full re-match
		/// by IWId; otherwise NormalSync fetches since the last known modseq and FullSync from 0.
		/// Results beyond the windows are cached for the next pass and MoreItems is set.
		/// </summary>
		private bool GetRemoteChangesList(Folder folder, Dictionary<long, Item> deletedHash, Dictionary<long, Item> changedHash, Dictionary<long, Item> addedHash,out long modSeq, out long UIDValidity,ItemSync.SynchronizationType forcefull, IProgress progress, bool calendarResyncForced, out int totalItems, out int totalUnseen, ItemSyncTask syncTask)
		{
			bool retVal = true;

			modSeq = 0;
			UIDValidity = 0;

			totalItems = 0;
			// -1 tells the caller the server gave no unread count.
			totalUnseen = -1;

			Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Entering GetRemoteChangesList, clearing dictionaries (3)"));
			deletedHash.Clear();
			changedHash.Clear();
			addedHash.Clear();

			string infoFunctionTemplate = Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES") + " {0}";


			if (null != progress)
			{
				progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_FOLDER_STATUS")));
			}

			Folder info = null;

			Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Selecting folder {0}", folder == null ? "null" : folder.DisplayName));
			ImapClient.SelectFolderResult result;

			// The select result supplies the UIDVALIDITY, HIGHESTMODSEQ, EXISTS and unread count
			// used below.
			if ((result = m_syncIMAPClient.SelectWithStatus(folder)) != null)
			{
				info = result.GatheredInformation;
			}
			if (null == info)
			{
				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Folder info of {0} is null", folder == null ? "null" : folder.DisplayName));
				return false;
			}

			if (IsAborting)
			{
				Logger.Instance.WriteLog("Outlook is terminating, aborting getremotechanges operation immediately");
				goto SynchronizationDone;
			}

			UIDValidity = info.UidValidity;

			totalItems = info.Exists;
			if (info.Unread.HasValue)
			{
				totalUnseen = info.Unread.Value;
			}

			// create initial sync setting in case user is using faster sync
			if (!ConnectorSettings.Instance.ChangedSyncFolderForNDays.Contains("," + folder.OutlookId + ",") && !folder.IsGroupware)
			{
				// A mail folder not yet in the comma-separated ChangedSyncFolderForNDays list is
				// added and its HighestModSeq set to 1, so the nothing-changed shortcut below does
				// not apply unless the server also reports 1, and the fetch starts at modseq 1.
				ConnectorSettings.Instance.ChangedSyncFolderForNDays += folder.OutlookId + ",";
				ConnectorSettings.Instance.Save();
				folder.HighestModSeq = 1;
			}

			// Nothing changed: same UIDVALIDITY and HIGHESTMODSEQ as stored and no full sync
			// requested; modSeq is passed on and all buffers stay empty.
			if (info.UidValidity == folder.UidValidity && info.HighestModSeq == folder.HighestModSeq && forcefull == ItemSync.SynchronizationType.NormalSync)
			{
				modSeq = info.HighestModSeq;
				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Nothing changed in {0}", folder.DisplayName));
				goto SynchronizationDone;
			}
			
			FetchFastResult fetchFast;

			long downloadLimit = 0;

			// Contacts with full download enabled get the same large limit GetDownloadLimit uses
			// for full items.
			if (folder.DefaultFolderType == DefaultFolderType.Contacts && ConnectorSettings.Instance.DownloadFilesFully)
			{
				downloadLimit = 100000000000;
			}
			else
			{
				downloadLimit = GetDownloadLimit();
			}

			// UIDVALIDITY changed since a previous sync (stored value not 0), so stored UIDs no
			// longer identify server messages. Everything is fetched again and items are matched
			// by IWId: matches get their UID updated and, if flags or tags differ, are listed as
			// changed; unmatched local items are deleted from Outlook and the database; unmatched
			// remote items are listed as added.
			if (info.UidValidity != folder.UidValidity && folder.UidValidity != 0)
			{
				// there are some deleted, changed and added items, get all UIDs and FLAGS and solve

				if (null != progress)
				{
					progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_UID_VALIDITY_FETCH")));
				}

				Logger.Instance.WriteLog("UID violation detected - smart solving");

				fetchFast = m_syncIMAPClient.FetchFast(folder, 0, downloadLimit, progress,
					Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_UID_VALIDITY_FETCH") + ":" + Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_FETCH_PROGRESS"));

				if (fetchFast == null)
				{
					Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Fetch result of {0} is null, aborting", folder.DisplayName));
					return false;
				}

                // The folder's ignored-item list is cleared before re-matching.
                m_database.DeleteIgnoredHash(folder);
                
                if (null != progress)
				{
					progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_UID_VALIDITY")));
				}

				List<Item> localItems = new List<Item>(m_database.GetItems(folder).Values);

				Dictionary<string, Item> localItemsHash = new Dictionary<string, Item>();

				foreach (Item item in localItems)
				{
					try
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Adding localItemsHash {0}", item.IWId));
						if (!SafeDictionaryAdd(localItemsHash, item.IWId, item))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of localItemsHash, key already exists"));
						}
					}
					catch (Exception e)
					{
						Logger.Instance.WriteLog(LogLevel.Error, e.Message);
					}
				}

				Dictionary<string, Item> remoteItemsHash = new Dictionary<string, Item>();

				foreach (Item item in fetchFast.Items)
				{
					try
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Adding remoteItemsHash {0}", item.IWId));
						if (!SafeDictionaryAdd(remoteItemsHash, item.IWId, item))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of remoteItemsHash, key already exists"));
						}
					}
					catch (Exception e)
					{
						Logger.Instance.WriteLog(LogLevel.Error, e.Message);
					}
				}

				Item remoteItem;

				int significancedDelete = 0;
				int matched = 0;

				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Updating UID of each local item"));

				foreach (KeyValuePair<string, Item> localItem in localItemsHash)
				{
					if (remoteItemsHash.TryGetValue(localItem.Key, out remoteItem))
					{
						if (remoteItem.Uid != localItem.Value.Uid)
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("UID {0} != {1}, changing database",remoteItem.Uid,localItem.Value.Uid));
							m_database.UpdateItemUid(folder, localItem.Value, remoteItem.Uid);
						}

						if (remoteItem.FlagsNum != localItem.Value.FlagsNum || remoteItem.CreatedTagsHash != localItem.Value.DBTagsHash)
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("FLAGSNUM {0} != {1}, changing database", remoteItem.FlagsNum, localItem.Value.FlagsNum));
							remoteItem.EntryID = localItem.Value.EntryID;
							remoteItem.FullyDownloaded = localItem.Value.FullyDownloaded;

							if (!SafeDictionaryAdd(changedHash, remoteItem.Uid, remoteItem))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of changedHash, key already exists"));
							}
						}

						++matched;
					}
					else
					{
						// The record is removed only after a successful Outlook delete;
						// significancedDelete counts those for the log.
						if (m_itemManager.DeleteItem(localItem.Value))
						{
							m_database.DeleteItem(localItem.Value);
							++significancedDelete;
						}
					}

					if (IsAborting)
					{
						Logger.Instance.WriteLog("Stopping itemsync-getremotechanges due to Outlook stop");
						goto SynchronizationDone;
					}
				}

				foreach (KeyValuePair<string, Item> remoteFetchedItem in remoteItemsHash)
				{
					Item item = remoteFetchedItem.Value;
					if (!localItemsHash.ContainsKey(remoteFetchedItem.Key))
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Going through remote items not existing locally: addedHash.Add({0})", item.Uid));
						if (!SafeDictionaryAdd(addedHash, item.Uid, item))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of addedHash, key already exists"));
						}
					}
				}

				// Tells the task how many fetches to expect: adds, plus changes in groupware
				// folders, whose changes are downloaded again.
				syncTask.SetRealOperationsTotal((addedHash.Count + (folder.IsGroupware ? changedHash.Count : 0)), SyncOperationType.Fetch);

				// Trimmed or not, the new UIDVALIDITY is stored, so the next pass takes the normal
				// path and continues from the cached result.
				if (ApplyWindowSize(addedHash, changedHash, deletedHash, !folder.IsGroupware))
				{
					modSeq = info.HighestModSeq;
					RemoveFetchFastResults(folder);
				}
				else
				{
					syncTask.MoreItems = true;
					fetchFast.ModSeq = info.HighestModSeq;
					UpdateFetchFastResults(folder, fetchFast);
				}

				m_database.UpdateFolderUidValidity(folder, info.UidValidity);

				Logger.Instance.WriteLog(string.Format("Smart uid violation resolver finished, matches={0}, deletes={1}, adds={2}", matched, significancedDelete, addedHash.Count));
				return true;
			}

			if (IsAborting)
			{
				Logger.Instance.WriteLog("Stopping itemsync-getremotechanges due to Outlook stop");
				return retVal;
			}

			if (null != progress)
			{
				progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_FOLDER_CONTENTS")));
			}

			fetchFast = null;

			switch (forcefull)
			{

				case ItemSync.SynchronizationType.NormalSync:

					// NormalSync fetches from the higher of the stored HIGHESTMODSEQ and the
					// modseq cached with a leftover result, then merges the leftover in. Example:
					// stored 900 and cached 1200 fetch changes since 1200 plus the cached items
					// not yet processed.
					long previousModSeq = GetModSeq(folder);

					fetchFast = m_syncIMAPClient.FetchFast(folder, folder.HighestModSeq > previousModSeq ? folder.HighestModSeq : previousModSeq, downloadLimit, progress,
						Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_FOLDER_CONTENTS") + ":" + Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_FETCH_PROGRESS"));

					MergeFetchFastResults(folder, ref fetchFast);

					break;

				case ItemSync.SynchronizationType.FullSync:

					// FullSync lists everything from modseq 0 and does not merge any cached
					// leftover.
					fetchFast = m_syncIMAPClient.FetchFast(folder, 0, downloadLimit, progress,
						Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_FOLDER_CONTENTS") + ":" + Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_FETCH_PROGRESS"));
					break;
			}

			if (!folder.IsGroupware && fetchFast != null)
			{
				m_database.UpdateSubmitTimeItems(fetchFast.Items, folder);

			}

			if (fetchFast == null)
			{
				Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Remote changes were requested but server did not deliver them, abort is imminent"));
				return false;
			}

			// nonDeleteHash protects local UIDs of groupware items the server now holds under a
			// new UID, so the old UID in the vanished list does not delete them.
			Dictionary<long, bool> nonDeleteHash = new Dictionary<long, bool>();
			Dictionary<long, Item> localItemsByUid = new Dictionary<long, Item>();
			Dictionary<string, Item> localGWItemsHash = new Dictionary<string, Item>();

			if (fetchFast.Items.Count > 0)
			{

				if (null != progress)
				{
					progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_DB_CONTENTS")));
				}

				List<Item> localGWItems = null;

				// Local records are loaded only for the fetched items: by UID for mail, by IWId
				// for groupware.
				if (!folder.IsGroupware)
				{
					List<long> uidList = new List<long>();

					foreach (Item remoteItem in fetchFast.Items)
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Folder is not groupware, uidList.Add({0})", remoteItem.Uid));
						uidList.Add(remoteItem.Uid);
					}

					localGWItems = m_database.GetItems(folder, uidList);
				}
				else
				{

					List<string> remoteItem = new List<string>();

					foreach (Item remoteFetchedItem in fetchFast.Items)
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Folder is groupware, remoteItem.Add({0})", remoteFetchedItem.IWId));
						remoteItem.Add(remoteFetchedItem.IWId);
					}

					localGWItems = m_database.GetItems(folder, remoteItem);
				}

				foreach (Item localGWItem in localGWItems)
				{
					try
					{
						if (folder.IsGroupware)
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Folder is groupware, localItem.Add({0})", localGWItem.IWId));
							if (!SafeDictionaryAdd(localGWItemsHash, localGWItem.IWId, localGWItem))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of localGWItems, key already exists"));
							}
						} 
						else
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Folder is not groupware, localiItem.Add({0})", localGWItem.Uid));
							if (!SafeDictionaryAdd(localItemsByUid, localGWItem.Uid, localGWItem))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("CheckDelete, failure of localItems, key already exists"));
							}
						}
					}
					catch (Exception e)
					{
						Logger.Instance.WriteLog(LogLevel.Error, e.Message);
					}
				}
			}

			if (null != progress)
			{
				progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_PROCESSING_ADD_CHANGE")));
			}

			// Groupware items are matched by IWId; a different UID lists the item as changed under
			// the local UID. Without an IWId match, a record with the same UID but no IWId only
			// gets its IWId filled in, and every other case is an add. Mail is matched by UID;
			// differing flags or tags make a change, no match makes an add.
			foreach (Item remoteItem in fetchFast.Items)
			{
				if (folder.IsGroupware)
				{
					Item localGWItem;
					if (localGWItemsHash.TryGetValue(remoteItem.IWId, out localGWItem))
					{
						if (localGWItem.Uid != remoteItem.Uid)
						{
							remoteItem.EntryID = localGWItem.EntryID;

							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("UIDs does not match, {0} != {1}, remote entry ID: {2}", localGWItem.Uid, remoteItem.Uid, remoteItem.EntryID));

							remoteItem.FullyDownloaded = localGWItem.FullyDownloaded;

							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Server updated this item, changedHash.Add({0})", remoteItem.Uid));
							// Keyed by the local UID while carrying the remote item, with the
							// local EntryID and download state copied onto it.
							if (! SafeDictionaryAdd(changedHash, localGWItem.Uid, remoteItem))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of changedHash, uids mismatch, key already exists"));
							}

							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Delete prevention, NonDeleteHash.Add({0})", localGWItem.Uid));
							if (!SafeDictionaryAdd(nonDeleteHash, localGWItem.Uid, true))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of NonDeleteHash, uids mismatch, key already exists"));
							}
						}

						// A forced calendar resync lists every IWId-matched item as changed under
						// its remote UID, so it is downloaded again.
						if (calendarResyncForced)
						{
							remoteItem.EntryID = localGWItem.EntryID;
							remoteItem.FullyDownloaded = localGWItem.FullyDownloaded;
							SafeDictionaryAdd(changedHash,remoteItem.Uid,remoteItem);
						}

					}
					else
					{
						// no suitable entry found in database, get item from database using the uid
						localGWItem = m_database.GetItem(folder, remoteItem.Uid);

						if (localGWItem != null)
						{
							// Records created without an IWId are linked to the server item here
							// and not fetched again.
							if (string.IsNullOrEmpty(localGWItem.IWId))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Updating item IWId, {0}", remoteItem.IWId));
								m_database.UpdateItemIWId(folder, localGWItem, remoteItem.IWId);
							}
							else
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Add list safeguard, addedHash.Add({0})", remoteItem.Uid));
								if (!SafeDictionaryAdd(addedHash , remoteItem.Uid, remoteItem))
								{
									Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of addedHash, IWId is empty, key already exists"));
								}
							}
						}
						else
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("No DB entry, add list safeguard, addedHash.Add({0})", remoteItem.Uid));
							if (!SafeDictionaryAdd(addedHash, remoteItem.Uid, remoteItem))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of addedHash, local item is null, key already exists"));
							}
						}
					}
				}
				else
				{
					Item localItem = null;
					if (localItemsByUid.TryGetValue(remoteItem.Uid, out localItem))
					{
						if (localItem.FlagsNum != remoteItem.FlagsNum || localItem.DBTagsHash != remoteItem.CreatedTagsHash)
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Flags are not in place, {0} != {1}", localItem.FlagsNum, remoteItem.FlagsNum));
							remoteItem.EntryID = localItem.EntryID;

							remoteItem.FullyDownloaded = localItem.FullyDownloaded;

							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("changedHash.Add({0})", remoteItem.Uid));
							if (!SafeDictionaryAdd(changedHash, remoteItem.Uid, remoteItem))
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of changedHash, FlagsNum mismatch, key already exists"));
							}
						}
					}
					else
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Remote server change, changedHash.Add({0})", remoteItem.Uid));
						if (!SafeDictionaryAdd(addedHash, remoteItem.Uid, remoteItem))
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of addedHash, key already exists"));
						}
					}
				}

				if (IsAborting)
				{
					Logger.Instance.WriteLog("Stopping itemsync-getremotechanges due to Outlook stop");
					goto SynchronizationDone;
				}
			}
		
		
			// Vanished UIDs become inclusive ranges for one database query; a single UID n becomes
			// the range n to n.
			if (!String.IsNullOrEmpty(fetchFast.Vanished))
			{
				if (null != progress)
				{
					progress.SetCaption(string.Format(infoFunctionTemplate, Localizer.Instance.GetText("SYNC_STATUS_GETTING_REMOTE_CHANGES_PROCESSING_DELETE")));
				}

				List<Tuple<long, long>> deleteConditions = new List<Tuple<long, long>>();
				string[] vanishedArray = fetchFast.Vanished.Split(new char[] { ',' });

				foreach (string vanishedUID in vanishedArray)
				{
					if (vanishedUID.IndexOf(":") < 0)
					{
						Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Constructing SQL condition {0}", Convert.ToInt64(vanishedUID)));

						Tuple<long, long> item = new Tuple<long, long>(Convert.ToInt64(vanishedUID), Convert.ToInt64(vanishedUID));

						deleteConditions.Add(item);
					}
					else
					{
						string[] range = vanishedUID.Split(':');

						if (range != null && range.Length == 2)
						{
							Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Constructing SQL condition {0}:{1}", Convert.ToInt64(range[0]), Convert.ToInt64(range[1])));

							Tuple<long, long> item = new Tuple<long, long>(Convert.ToInt64(range[0]), Convert.ToInt64(range[1]));

							deleteConditions.Add(item);
						}
					}
				}

				List<Item> deletedItems = m_database.GetItems(folder, deleteConditions);

				if (deletedItems != null)
				{
					foreach (Item deletedMessage in deletedItems)
					{
						// Deleted records are listed unless nonDeleteHash protects their UID.
						if (!nonDeleteHash.ContainsKey(deletedMessage.Uid))
						{
							try
							{
								Logger.Instance.WriteLog(LogLevel.Debug, string.Format("deletedHash.Add({0})", deletedMessage.Uid));
								if (!SafeDictionaryAdd(deletedHash, deletedMessage.Uid, deletedMessage))
								{
									Logger.Instance.WriteLog(LogLevel.Debug, string.Format("GetRemoteChangesList, failure of deletedHash, key already exists"));
								}
							}
							catch (Exception e)
							{
								Logger.Instance.WriteLog(LogLevel.Error, e.Message);
							}
						}
					}
				}
			}

			// The ignored-item lookup is limited to the added UIDs; any UID it returns is removed
			// from all three buffers.
			List<long> restrictListToSQL = new List<long>();

			foreach (KeyValuePair<long, Item> item in addedHash)
			{
				restrictListToSQL.Add(item.Key);
			}

			Dictionary<long, bool> ignoredHash = m_database.GetIgnoredHash(folder, restrictListToSQL);

			foreach (var item in ignoredHash)
			{
				try
				{
					if (addedHash.ContainsKey(item.Key))
					{
						addedHash.Remove(item.Key);
					}
					if (changedHash.ContainsKey(item.Key))
					{
						changedHash.Remove(item.Key);
					}
					if (deletedHash.ContainsKey(item.Key))
					{
						deletedHash.Remove(item.Key);
					}
				}
				catch (Exception e)
				{
					Logger.Instance.WriteException("Unable to remove hashes", e);
				}
			}

			// Counted after ignored items were removed.
			syncTask.SetRealOperationsTotal((addedHash.Count + (folder.IsGroupware ? changedHash.Count : 0)), SyncOperationType.Fetch);

			// Trimmed: modSeq stays 0, MoreItems asks for another pass, and the fetch result is
			// cached with the server's HIGHESTMODSEQ, so the next NormalSync starts there and
			// merges the leftover. Not trimmed: modSeq is reported and any cache is dropped.
			if (ApplyWindowSize(addedHash, changedHash, deletedHash, !folder.IsGroupware))
			{
				modSeq = info.HighestModSeq;
				RemoveFetchFastResults(folder);
			}
			else
			{
				syncTask.MoreItems = true;
				fetchFast.ModSeq = info.HighestModSeq;
				UpdateFetchFastResults(folder, fetchFast);
			}

		SynchronizationDone:
			return retVal;
		}

		#region IMAP Requests

		/// <summary>
		/// Disposes each finished IMAP request; other senders are ignored.
		/// </summary>
		private void OnAsyncRequestCompleted(object sender, RequestCompletedEventArgs e)
		{
			ImapRequest request = sender as ImapRequest;

			if (null != request)
			{
				request.Dispose();
			}
		}

		#endregion IMAP Requests

		#region Async IMAP Requests

		/// <summary>
		/// Uploaded content changes return to Outlook as RemoteUpdate actions.
		/// </summary>
		private void OnAsyncUpdateRequestItemCompleted(object sender, ItemCompletedEventArgs e)
		{
			this.AddItemsToOutlook(e.CompletedItem.Items, OutlookControllerAction.ActionType.RemoteUpdate, false);
		}

		/// <summary>
		/// Uploaded new items return to Outlook as RemoteAdd actions.
		/// </summary>
		private void OnAsyncAppendRequestItemCompleted(object sender, ItemCompletedEventArgs e)
		{
			this.AddItemsToOutlook(e.CompletedItem.Items, OutlookControllerAction.ActionType.RemoteAdd, false);
		}

		/// <summary>
		/// Downloads of a folder pass use the normal queue lane.
		/// </summary>
		private void OnAsyncRequestItemCompleted(object sender, ItemCompletedEventArgs e)
		{
			this.AddItemsToOutlook(e.CompletedItem.Items, OutlookControllerAction.ActionType.Add, false);
		}

		/// <summary>
		/// Property-sync downloads use the priority lane.
		/// </summary>
		private void OnAsyncPriorityRequestItemCompleted(object sender, ItemCompletedEventArgs e)
		{
			this.AddItemsToOutlook(e.CompletedItem.Items, OutlookControllerAction.ActionType.Add, true);
		}

		/// <summary>
		/// Handles one completed batch: for Add actions each item is marked fully downloaded
		/// exactly when its body was requested, each item is reported to its folder pass, and one
		/// OutlookControllerAction for the whole batch is enqueued under the first item's parent
		/// folder. Null or empty batches do nothing.
		/// </summary>
		private void AddItemsToOutlook(List<Item> items, OutlookControllerAction.ActionType actionType, bool priority)
		{
			if (items != null && items.Count > 0)
			{
				foreach (Item item in items)
				{
					if (actionType == OutlookControllerAction.ActionType.Add)
					{
						item.FullyDownloaded = (item.DownloadOrder == ItemPart.BODY);
					}

					this.ItemImapOperationCompleted(item);
				}

				OutlookControllerAction action = new OutlookControllerAction(items, actionType);

				string parentOutlookId = items[0].ParentFolder.OutlookId;

				if (priority)
				{
					m_outlookRequestQueue.EnqueuePriority(parentOutlookId, action);
				}
				else
				{
					m_outlookRequestQueue.Enqueue(parentOutlookId, action);
				}
			}
		}

		#endregion Async IMAP Requests

		/// <summary>
		/// Records one item's outcome. Property-sync tracking is updated by EntryID when the item
		/// has one; the folder pass, if running, records failures and counts the item. When the
		/// task reports done, the pass ends here: unregistered, follow-up passes enqueued and the
		/// exclusion released. TaskCompleted and SetFolderLastItemSyncTime are called only at
		/// SynchronizationDone.
		/// </summary>
		private bool ItemDone(Item item,bool success,ItemSyncTaskFailureCode reason)
		{
			ItemSyncTask itemSyncTask = null;

			string parentOutlookId = item.ParentFolder.OutlookId;

			bool mailDone = false;
			
			if (!string.IsNullOrEmpty(item.EntryID))
			{
				if (success)
				{
					m_propertySyncTask.ItemCompleted(item.EntryID);
				}
				else
				{
					m_propertySyncTask.ItemFailed(item.EntryID,reason);
				}
			}

			if (m_syncInProgress.TryGetValue(parentOutlookId, out itemSyncTask))
			{
				// An already deleted message does not count as a failure of the pass.
				if (!success && reason != ItemSyncTaskFailureCode.MessageAlreadyDeleted)
				{
					itemSyncTask.SetFailure(reason);
				}

				bool done;

				// mailDone is the task's per-item answer returned to ItemCompleted and ItemFailed
				// callers; done tells whether the whole pass has finished.
				mailDone = itemSyncTask.ItemCompleted(item,out done);

				if (done)
				{
					m_syncInProgress.Remove(parentOutlookId);

					if (!String.IsNullOrEmpty(itemSyncTask.AnotherFolder))
					{
						m_syncerCore.EnqueueRequest(new ItemSynchronization(itemSyncTask.AnotherFolder));
					}

					if (itemSyncTask.MoreItems)
					{
						m_syncerCore.EnqueueRequest(new ItemSynchronization(parentOutlookId));
					}

					lock (m_locker)
					{
						m_mutuallyExclusiveSyncInProgress = "";
					}
				}
			}
			else
			{
				mailDone = false;
			}

			return mailDone;
		}

		/// <summary>
		/// Calls to this method are dropped unless the DELAYED_EXECUTION symbol is defined; then it
		/// sleeps c_delayTime milliseconds.
		/// </summary>
		[System.Diagnostics.Conditional("DELAYED_EXECUTION")]
		private void DelayExecution()
		{
			System.Threading.Thread.Sleep(c_delayTime);
		}
	}
}
