/*
 * Routes item operations to one manager per item kind, choosing by a folder's default type. It
 * also reads the contents of a folder through Redemption into a dictionary that maps each entry ID
 * to its unread flag and two timestamps. One path does this with a MAPI table SQL query, the other
 * opens items one ID at a time. Entry IDs whose add events are to be ignored live in an expiring
 * dictionary. When an entry expires, the ItemExpired event is raised. m_syncRoot guards that
 * dictionary and m_handlerLocker guards the event handlers. COM objects the class fetches are
 * released with Marshal.ReleaseComObject once read.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using System;
using System.Collections.Generic;
using Zaltavex.OutlookConnectorObjects.Objects;
using Microsoft.Office;
using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;
using System.Runtime.InteropServices;
using Zaltavex.OutlookConnectorStorage;
using Exception = System.Exception;
using ADODB;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorCommunication;

namespace Zaltavex.OutlookConnectorAddIn
{
	using Zaltavex.GarviTra.Other;

	/// <summary>
	/// Carries the expired entry from the ignore dictionary to ItemExpired subscribers.
	/// </summary>
	public class ItemIntegrityCheckEventArgs : EventArgs
	{
		public ExpirableItem Item { get; private set; }

		public ItemIntegrityCheckEventArgs(ExpirableItem expiredItem)
		{
			Item = expiredItem;
		}
	}

    public class ItemManager : IDisposable
    {
        FolderManager m_folderManager;
        protected readonly Object m_handlerLocker = new Object();
        readonly Object m_syncRoot = new Object();

        private bool m_isDisposed = false;

        ILoader m_loader = null;
        Outlook.Application m_application = null;
        public Outlook.Application Application
        {
            get
            {
                return m_application;
            }
        }


        /// <summary>
        /// This backing delegate is changed and read only under m_handlerLocker.
        /// OnItemIntegrityCheck takes a snapshot under the lock and invokes it outside, so handlers
        /// may unsubscribe while running.
        /// </summary>
        protected ItemIntegrityCheckHandler m_itemIntegrityCheck;
        public event ItemIntegrityCheckHandler ItemExpired
        {
            add
            {
                lock (m_handlerLocker)
                {
                    m_itemIntegrityCheck += value;
                }
            }
            remove
            {
                lock (m_handlerLocker)
                {
                    m_itemIntegrityCheck -= value;
                }
            }
        }

		MailItemManager m_mailItemManager;
		ContactItemManager m_contactItemManager;
		NoteItemManager m_noteItemManager;
		FileItemManager m_fileItemManager;
		JournalItemManager m_journalItemManager;
		AppointmentItemManager m_appointmentItemManager;
 	    TaskItemManager m_taskItemManager;
		ExpirableDictionaryWithSearch m_ignoreAddEvents;


		/// <summary>
		/// Every per-kind manager gets this instance, the loader and the folder manager. The expiry
		/// subscription made here is removed in Dispose.
		/// </summary>
		public ItemManager(ILoader loader, FolderManager folderManager, Outlook.Application application)
		{
			m_loader = loader;
			m_folderManager = folderManager;
            m_application = application;
			m_mailItemManager = new MailItemManager(loader, folderManager, this);
			m_contactItemManager = new ContactItemManager(loader, folderManager, this);
			m_noteItemManager = new NoteItemManager(loader, folderManager, this);
			m_fileItemManager = new FileItemManager(loader, folderManager, this);
			m_journalItemManager = new JournalItemManager(loader, folderManager, this);
			m_appointmentItemManager = new AppointmentItemManager(loader, folderManager, this);
			m_taskItemManager = new TaskItemManager(loader, folderManager, this);
			m_ignoreAddEvents = new ExpirableDictionaryWithSearch(20000);
			m_ignoreAddEvents.ObjectExpired += OnIgnoredObjectExpired;
		}

		/// <summary>
		/// item.ParentFolder must be set, because its DefaultFolderType picks the manager.
		/// </summary>
		public bool AddItem(Item item)
		{
			return GetProperManager(item.ParentFolder.DefaultFolderType).AddItem(item);
		}

		/// <summary>
		/// A failure to add is logged and swallowed, so the caller cannot tell whether the entry
		/// was recorded.
		/// </summary>
		public void PushIgnoredEntryId(ExpirableItem item)
		{
			lock (m_syncRoot)
			{
				try
				{
					m_ignoreAddEvents.Add(item, true);
				}
				catch (Exception ex)
				{
					Logger.Instance.WriteLog($"Unable to push ignored entry id: {ex.Message}");
				}
			}
        }

		public bool NothingIsIgnored()
		{
			lock (m_syncRoot)
			{
				return m_ignoreAddEvents.IsEmpty();
			}
		}

		/// <summary>
		/// The lookup runs under the same lock as PushIgnoredEntryId, so it cannot interleave with
		/// an add.
		/// </summary>
		public bool IsIgnoredEntryId(string entryId)
		{
			var isIgnored = false;
			lock (m_syncRoot)
			{
				if (m_ignoreAddEvents.ContainsId(entryId))
				{
					isIgnored = true;
				}
			}
			return isIgnored;
		}


		/// <summary>
		/// The inner handler logs and returns false for any failure in the manager call. The outer
		/// handler is reached only if the inner handler itself throws, for example while formatting
		/// the log text, and it also returns false.
		/// </summary>
		public bool GetItem(string entryID, Item item)
		{
			try
			{
			    try
			    {
	                return GetProperManager(item.ParentFolder.DefaultFolderType).GetItem(entryID, item);
	            }
	            catch (Exception ex)
			    {

			        Logger.Instance.WriteLog(string.Format("Exception in GetItem {0} -{1} - {2}", entryID, ex.Message, ex.StackTrace));
			        return false;
			    }
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteException(string.Format("Crazy Exception in GetItem {0} ", entryID), ex);
				return false;
			}
		}

	    /// <summary>
	    /// These RDO-based calls pick the manager from the item's parent folder through the private
	    /// GetProperManager overload.
	    /// </summary>
	    public long GetItemFlag(Redemption.RDOMail oItem)
	    {
	        return GetProperManager(oItem).GetItemFlag(oItem);
	    }

	    public string GetItemChecksum(Redemption.RDOMail oItem)
	    {
	        return GetProperManager(oItem).GetItemChecksum(oItem);
	    }

	    public void UpdateItemFeatures(Item item, Redemption.RDOMail myMail, bool update)
	    {
	        GetProperManager(myMail).UpdateItemFeatures(item, myMail, update);
	    }

		public bool ChangeItemFlag(Item item)
		{
			return GetProperManager(item.ParentFolder.DefaultFolderType).ChangeItemFlag(item);
		}

		/// <summary>
		/// Set custom properties using OOM object model
		/// </summary>
		/// <param name="entryId">ID of item</param>
		/// <param name="item">Item whose custom properties are set</param>
		public void SetCustomProperties(string entryId, Item item)
		{
			GetProperManager(item.ParentFolder.DefaultFolderType).SetCustomPropertiesOOM(entryId, item);
		}

		public bool DeleteItem(Item item)
		{
			return GetProperManager(item.ParentFolder.DefaultFolderType).DeleteItem(item);
		}

		public bool MoveItem(Item item, string folderEntryId)
		{
			return GetProperManager(item.ParentFolder.DefaultFolderType).MoveItem(item.EntryID, folderEntryId);
		}

		/// <summary>
		/// With no folder known, olUndef falls to the default branch of GetProperManager, so the
		/// mail manager handles the deletion.
		/// </summary>
		public bool DeleteItem(string entryId)
		{
			return GetProperManager(DefaultFolderType.olUndef).DeleteItem(entryId);
		}

		public bool DisplayItem(Item item, object oItem)
		{
			return GetProperManager(item.ParentFolder.DefaultFolderType).DisplayItem(item, oItem);
		}

		public bool DisplayItemFlags(Item item, object oItem)
		{
			return GetProperManager(item.ParentFolder.DefaultFolderType).DisplayItemFlags(item, oItem);
		}

		public bool DisplayItemAttendees(Item item)
		{
			return GetProperManager(item.ParentFolder.DefaultFolderType).DisplayItemAttendees(item);
		}

		public void DisplayCustomPropertiesInOutlook(string entryId, Item item)
		{
			GetProperManager(item.ParentFolder.DefaultFolderType).DisplayCustomPropertiesInOutlook(entryId, item);
		}

		/// <summary>
		/// Counts the items in the folder and, depth first, in every subfolder. RDO collections are
		/// indexed from 1, so the loop runs from 1 to Count. For example, a folder with 10 items
		/// and two subfolders of 3 and 5 gives 18. If an exception occurs, it is logged and the
		/// total counted so far is returned.
		/// </summary>
		public long GetTotalItemsCount(Redemption.RDOFolder rdoFolder)
		{
			long counter = 0;

			try
			{
				counter = rdoFolder.Items.Count;
				for (int i = 1; i <= rdoFolder.Folders.Count; i++)
				{
					Redemption.RDOFolder subFolder = rdoFolder.Folders[i];
					counter += GetTotalItemsCount(subFolder);
					// Each subfolder is released only after the recursive call has finished with
					// it.
					if (subFolder != null && Marshal.IsComObject(subFolder)) { Marshal.ReleaseComObject(subFolder); subFolder = null; }
				}
			}
			catch (System.Exception ex)
			{
				Logger.Instance.WriteLog("GetTotalItemsCount exception:" + ex.Message + ex.StackTrace);
			}

			return counter;
		}

		/// <summary>
		/// Starts the count at the IPM root folder of the session's default store.
		/// </summary>
		public long GetTotalItemsCount()
		{
			Redemption.RDOSession session = RdoSessionManager.Instance.GetSession();
			Redemption.RDOStore store = session.Stores.DefaultStore;
			Redemption.RDOFolder rdoRootFolder = store.IPMRootFolder;
			return GetTotalItemsCount(rdoRootFolder);
		}

		/// <summary>
		/// Passing null makes the SQL variant query the whole folder.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, Tuple<bool, DateTime, DateTime>> GetHashOfExistingItems(Redemption.RDOFolder rdoFolder)
		{
			return GetHashOfExistingItems(rdoFolder, null);
		}


		/// <summary>
		/// Opens each listed item by entry ID and keeps only those whose parent folder has the same
		/// entry ID as rdoFolder. The third tuple element here is CreationTime, whereas the SQL
		/// variant stores ReceivedTime. entryIds must not be null. A repeated ID is skipped before
		/// it is opened.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, Tuple<bool, DateTime, DateTime>> GetHashOfExistingItems2(Redemption.RDOFolder rdoFolder, List<string> entryIds)
		{
			var resultDictionary = new System.Collections.Generic.Dictionary<string, Tuple<bool, DateTime, DateTime>>();
			var checkedSubfolderEnrtyIds = new Dictionary<string, bool>();
			string folderEntryId = rdoFolder.EntryID;
			Logger.Instance.WriteLog(string.Format("Item fetching contents of folder {0}", rdoFolder.Name));
			var start = DateTime.Now;


			foreach (string entryId in entryIds)
			{
				if (checkedSubfolderEnrtyIds.ContainsKey(entryId))
				{
					Logger.Instance.WriteLog(LogLevel.DEVELOP, $"Hash {entryId} is duplicated, skip processing");
					continue;
				}
				checkedSubfolderEnrtyIds.Add(entryId, true);
				Redemption.RDOMail item = GetMessageFromID(entryId);
				try
				{
					if (item != null)
					{
						var folderParent = item.Parent as RDOFolder;
						if (folderParent == null)
						{
							// The continue still runs the finally block below, so the item is
							// released on every path.
							continue;
						}
						if (folderParent.EntryID == folderEntryId)
						{
							if (resultDictionary.ContainsKey(entryId))
							{
								continue;
							}
							Logger.Instance.WriteLog(LogLevel.DEVELOP, string.Format("Adding {0}", entryId));
							resultDictionary.Add(entryId, new Tuple<bool, DateTime, DateTime>(item.UnRead, item.LastModificationTime, item.CreationTime));
						}
						else
						{
							Logger.Instance.WriteLog(string.Format("Item {0} does not belong to this folder", item.EntryID));
						}
					}
					else
					{
						Logger.Instance.WriteLog(LogLevel.DEVELOP, string.Format($"Requested {entryId} item is null"));
					}
				}
				finally
				{
					if (item != null && Marshal.IsComObject(item))
					{
						Marshal.ReleaseComObject(item);
						item = null;
					}
				}

			}

			var duration = DateTime.Now.Subtract(start);
			Logger.Instance.WriteLog(string.Format("Duration = {0}ms", duration.TotalMilliseconds));
			return resultDictionary;
		}

		/// <summary>
		/// A bool is used as it is. For an int, 65536 or 1 gives true, while 65537, 0 or any other
		/// integer gives false. Any other type, including null, is logged and gives false.
		/// </summary>
		private bool ParseUnreadField(object unreadField)
        {
            var unread = false;
            try
            {
                if (unreadField is bool)
                {
                    unread = (bool)unreadField;

                }
                else if (unreadField is int)
                {

                    var unreadInt = (int)unreadField;
                    if (unreadInt == 65536 || unreadInt == 1)
                    {
                        unread = true;
                    }
                    else if (unreadInt == 65537 || unreadInt == 0)
                    {
                        unread = false;
                    }
                }
                else
                {
                    Logger.Instance.WriteLog("There is no acceptable type returned by ADODB");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog($"Unable to cast unread field correctly: {ex.Message}");
            }
            return unread;

        }

		/// <summary>
		/// When entryIds is null, a single empty condition produces one query with no WHERE clause.
		/// Otherwise Database.ListConditionOLEntryId splits the IDs into condition strings, and
		/// each one runs as its own query against the folder's MAPI table. Unlike the other methods
		/// here, a failure is logged and rethrown. That includes Dictionary.Add meeting the same
		/// entry ID twice across chunks. The recordset is released either way.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, Tuple<bool, DateTime, DateTime>> GetHashOfExistingItems(Redemption.RDOFolder rdoFolder, List<string> entryIds)
		{
			System.Collections.Generic.Dictionary<string, Tuple<bool, DateTime, DateTime>> resultDictionary = new System.Collections.Generic.Dictionary<string, Tuple<bool, DateTime, DateTime>>();
			Logger.Instance.WriteLog(string.Format("fetching contents of folder{0}", rdoFolder.Name));

			List<string> conditionsList = null;
			if (entryIds != null)
			{
				//Create chunks about 500 times max storage size
				conditionsList = Database.ListConditionOLEntryId(entryIds, 500);
			}
			else
			{
				conditionsList = new List<string>();
				conditionsList.Add("");
			}

			var start = DateTime.Now;
			foreach (string conditions in conditionsList)
			{
				string sqlQuery = $"SELECT EntryID,UnRead,LastModificationTime,ReceivedTime from Folder";
				if (!String.IsNullOrEmpty(conditions))
				{
					sqlQuery += $" where {conditions}";
				}
				Logger.Instance.WriteLog(sqlQuery);
				Recordset recordset = null;
				try
				{
					recordset = (Recordset)rdoFolder.Items.MAPITable.ExecSQL(sqlQuery);
					while (!recordset.EOF)
					{
						string entryId = (string)recordset.Fields["EntryID"].Value;
						var unread = ParseUnreadField(recordset.Fields["UnRead"].Value);
						DateTime lastModificationTime = (DateTime)recordset.Fields["LastModificationTime"].Value;
						DateTime receivedTime;
						// If ReceivedTime cannot be cast to DateTime, such as when it holds no
						// value, LastModificationTime is used for the third tuple element instead.
						try
						{
							receivedTime = (DateTime)recordset.Fields["ReceivedTime"].Value;
						}
						catch
						{
							receivedTime = (DateTime)recordset.Fields["LastModificationTime"].Value;
						}
						resultDictionary.Add(entryId, new Tuple<bool, DateTime, DateTime>(unread, lastModificationTime, receivedTime));
						recordset.MoveNext();
					}
					recordset.Close();
				}
				catch (Exception ex)
				{
					Logger.Instance.WriteLog("Exception in GetHashOfExistingItems:" + ex.Message + ex.StackTrace);
					try
					{
						// Logs the raw UnRead value for diagnosis. If the recordset is null or the
						// cast fails, the nested catch logs that instead.
						Logger.Instance.WriteLog("Exception in GetHashOfExistingItems:" + (string)recordset.Fields["UnRead"].Value);
					}
					catch (Exception ex2)
					{
						Logger.Instance.WriteLog("Exception in GetHashOfExistingItems:" + ex2.Message + ex2.StackTrace);
					}
					throw;
				}
				finally
				{
					if (recordset != null && Marshal.IsComObject(recordset))
					{
						Marshal.ReleaseComObject(recordset);
						recordset = null;
					}
				}
			}
			var duration = DateTime.Now.Subtract(start);
			Logger.Instance.WriteLog(string.Format("Duration = {0}ms", duration.TotalMilliseconds));
			return resultDictionary;
		}

		/// <summary>
		/// Returns true only when the named user property exists and its value casts to bool. On
		/// any other outcome the out value stays false. The property is released afterwards.
		/// </summary>
		public bool GetBoolProp(RDOMail mailItem, string propname, out bool value)
		{
			bool result = false;
			value = false;
			Redemption.RDOUserProperty property = null;
			try
			{
				property = mailItem.UserProperties.Find(propname, System.Reflection.Missing.Value);

				if (property != null)
				{
					value = (bool)property.Value;
					result = true;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteLog(string.Format("GetBoolProp, {0}", ex.Message));
			}
			if (property != null && Marshal.IsComObject(property))
			{
				Marshal.ReleaseComObject(property);
				property = null;
			}
			return result;
		}

		/// <summary>
		/// Adds a non-printable text user property with the given value and saves the whole item.
		/// Any exception is logged and gives false.
		/// </summary>
		public bool SetStringProp(RDOMail newItem, string propname, string value)
		{
			bool result = false;
			RDOUserProperty property = null;

			try
			{
				property = newItem.UserProperties.Add(propname, rdoUserPropertyType.olText, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
				property.Value = value;
				property.Printable = false;
				newItem.Save();
				result = true;
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteLog("Exception in SetStringProp: " + ex.Message + ex.StackTrace);
			}
			if (property != null && Marshal.IsComObject(property))
			{
				Marshal.ReleaseComObject(property);
				property = null;
			}

			return result;
		}

		/// <summary>
		/// Returns null when the lookup throws or when the item found is not an Outlook.MailItem.
		/// </summary>
		public Outlook.MailItem GetMessageFromIDOOM(string entryId)
		{
			Outlook.MailItem mailItem = null;
			try
			{
				mailItem = m_application.Session.GetItemFromID(entryId) as Outlook.MailItem;
			}
			catch (Exception)
			{
			}
			return mailItem;
		}

        public Redemption.RDOMail GetMessageFromID(string entryId)
        {
            return GetMessageFromID(entryId, -1);
        }

		/// <summary>
		/// A flags value of -1 leaves that argument as Missing.Value instead of passing a number.
		/// Any failure gives null. Callers in this class release the returned object themselves.
		/// </summary>
		public Redemption.RDOMail GetMessageFromID(string entryId, int flags)
		{
			RDOMail message = null;
			try
			{
				message = RdoSessionManager.Instance.GetSession().GetMessageFromID(entryId, System.Reflection.Missing.Value, flags == -1 ? System.Reflection.Missing.Value : (object)flags);
			}
			catch (System.Exception)
			{
				message = null;
			}
			return message;
		}

		protected virtual void OnItemIntegrityCheck(ItemIntegrityCheckEventArgs e)
		{
			ItemIntegrityCheckHandler handler = null;
			lock (m_handlerLocker)
			{
				handler = m_itemIntegrityCheck;
			}
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Each expired ignore entry is passed on as an ItemExpired notification.
		/// </summary>
		private void OnIgnoredObjectExpired(object sender, ObjectExpiredEventArgs<ExpirableItem> e)
		{
			OnItemIntegrityCheck(new ItemIntegrityCheckEventArgs(e.ExpiredObject));
		}

		/// <summary>
		/// olNoteFolderOOM selects the file manager. Every type not listed, including olUndef and
		/// mail folders, selects the mail manager.
		/// </summary>
		public GenericItemManager GetProperManager(DefaultFolderType type)
		{
			switch (type)
			{
				case DefaultFolderType.olContactFolder: return m_contactItemManager;
				case DefaultFolderType.olNoteFolder: return m_noteItemManager;
				case DefaultFolderType.olNoteFolderOOM: return m_fileItemManager;
				case DefaultFolderType.olJournalFolder: return m_journalItemManager;
				case DefaultFolderType.olAppointmentFolder: return m_appointmentItemManager;
				case DefaultFolderType.olTaskFolder: return m_taskItemManager;
				default: return m_mailItemManager;
			}
		}

		/// <summary>
		/// The item's parent is cast to RDOFolder, so a parent of another kind throws
		/// InvalidCastException. That folder's DefaultItemType is converted to a folder type before
		/// routing.
		/// </summary>
		private GenericItemManager GetProperManager(RDOMail oItem)
		{
			return GetProperManager(FolderManager.ConvertFolderType(((RDOFolder)oItem.Parent).DefaultItemType));
		}

		#region IDisposable Support
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		

		/// <summary>
		/// Unsubscribing before disposing the dictionary stops expiry callbacks into a disposed
		/// manager. Calling this again does nothing, because m_isDisposed is checked first.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_isDisposed)
			{
				if (disposing)
				{
					if (m_ignoreAddEvents != null)
					{
						m_ignoreAddEvents.ObjectExpired -= OnIgnoredObjectExpired;
						m_ignoreAddEvents.Dispose();
						m_ignoreAddEvents = null;
					}
				}

				// Indicate that the instance has been disposed.
				m_isDisposed = true;
			}
		}

		#endregion
	}
}
