using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.OutlookConnectorObjects.Objects;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NOutlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn
{
	public class FolderManagerOOM : IModule

	{
		/// <summary>
		/// Default outlook folders queried through the OOM 
		/// From MSDN:
		/// "use a literal value in a Visual Basic program, you must use the constant's underlying value. 
		/// You cannot use a literal value where a constant name is expected." 
		///
		/// When using the constant's underlying value, you must include the enumeration name when referring to the constant.
		/// 
		/// For example, take the Outlook constant olFolderInbox, whose underlying value is 6 
		/// (from the MAPI constant fdInbox). 
		/// To return a reference to the Inbox folder, you must pass the constant in a call to the method:
		///
		/// Set myOlFolderInbox = myNameSpace.GetDefaultFolder(olFolderInbox)
		/// 
		/// In the preceding example, olFolderInbox refers to the olDefaultFolders enumeration.
		/// You cannot use the numerical value (6) to return the Inbox folder. Rather, you must supply 
		/// both the parent (enumeration) name and the constant:
		///
		/// Set myOlFolderInbox = myNameSpace.GetDefaultFolder(olDefaultFolders_olFolderInbox)
		/// </summary>
		private enum ServerDefaultFolders
		{
			// from <Microsoft.Office.Interop.Outlook.OlDefaultFolders>, that is onwrapped microsoft.office.interop.outlook, in proper units
			// from <MSDN ActiveX SDK - Outlook Object Model - XP version> - check the "Items" entry of the "FOLDER" entity

			olFolderDeletedItems = 3, // The Microsoft Exchange Client Deleted Items folder ("Get items").
			olFolderOutbox = 4, // The Microsoft Exchange Client Outbox folder ("Get items").
			olFolderSentMail = 5, // The Microsoft Exchange Client Sent Items folder ("Get items"). 	
			olFolderInbox = 6, // The Microsoft Exchange Client Inbox folder ("Get items").
			olFolderCalendar = 9, //The Microsoft Exchange Client Calendar folder ("Get the Calendar folder. Returns an AppointmentItem object.").
			olFolderContacts = 10, // The Microsoft Exchange Client Contacts folder ("Get the Contacts folder. Returns a ContactItem object.").
			olFolderJournal = 11, // The Microsoft Exchange Client Journal folder ("Get the Journal folder. Returns a JournalItem object.").
			olFolderNotes = 12, // The Microsoft Exchange Client Notes folder ("Get the Notes folder. Returns a NoteItem object.").
			olFolderTasks = 13, // The Microsoft Exchange Client Tasks folder ("Get the Tasks folder. Returns a TaskItem object.").
			olFolderDrafts = 16, // The Microsoft Exchange Client Drafts folder.
			olFolderJunk = 23, // The Microsoft Exchange Client Junk E-Mail folder.
			olFolderRssSubscriptions = 25 // The RSS Subscriptions folder, a subfolder of the Inbox, that contains RSS feed items that have been downloaded to the user's computer by the RSS synchronization provider.
		}

		protected static object Locker
		{
			get { return m_locker; }
		}

		private static readonly object m_locker = new object();

		private Logger.Helper m_log = new Logger.Helper("FolderManager");

		private static NOutlook.Application m_application;

		private bool m_isDisposed;

		private Dictionary<string, DefaultFolderType> m_defaultFolders;

		/// <summary>
		/// FolderManager constructor
		/// </summary>
		public FolderManagerOOM()
		{
			// m_application is static and shared; each new instance sets it, and the static
			// methods need one instance built first.
			m_application = RootObjectsManagerOOM.Instance.Application;
			m_defaultFolders = new Dictionary<string, DefaultFolderType>();
		}
        #region public methods
			/// <summary>
		/// Adds the outlook folder to the "look up in Suggestions" list
		/// </summary>
		/// <param name="outlookId">id of the folder to set the "look up in Suggestions" property for</param>
		/// <param name="value">true if folder should be looked up in Suggestions ; false otherwise</param>
		/// <param name="change">set to true if value differs from the one already set; false otherwise</param>
		/// <returns>true if action succeeded, false otherwise</returns>
		public bool SetFolderShowAsAB(string outlookId, bool value, out bool change)
		{
			NOutlook.Folder folder = null;
			change = false;
			try
			{
				folder = GetFolderFromID(outlookId);
				if (folder == null)
					return false;

				Logger.Instance.WriteLog(LogLevel.INFO, String.Format("Folder manager: Set folder show as AB with id={0} from Outlook!", folder.EntryID));
				// Outlook is written only when the value differs, and change reports that write;
				// the result is true even when nothing changed.
				if (value == true)
				{
					if (!folder.ShowAsOutlookAB)
					{
						folder.ShowAsOutlookAB = true;
						change = true;
					}
				}
				else
				{
					if (folder.ShowAsOutlookAB)
					{
						folder.ShowAsOutlookAB = false;
						change = true;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, String.Format("Set folder show as AB {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
				return false;
			}
			finally
			{
				if (folder != null && Marshal.IsComObject(folder))
				{
					Marshal.ReleaseComObject(folder);
					folder = null;
				}
			}
		}

		/// <summary>
		/// Switches the folder between "look up in Suggestions" and not "look up in  Suggestions" 
		/// </summary>
		/// <param name="folder">folder to set the state for</param>
		public static void SwitchShowInSuggestions(Folder folder)
		{
			NOutlook.Folder savedFolder = null;
			try
			{
				// The static suggestion methods share Locker, so their read and toggle of
				// ShowAsOutlookAB do not interleave with each other.
				lock (Locker)
				{
					savedFolder = GetFolderFromID(folder.OutlookId);
					if (savedFolder != null)
					{
						savedFolder.ShowAsOutlookAB = !savedFolder.ShowAsOutlookAB;
					}
					else
					{
						Logger.Instance.WriteLog("Unable to switch suggestions, because folder is null.");
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteException("Unable to switch suggestions", ex);
			}
			finally
			{
				if (savedFolder != null && Marshal.IsComObject(savedFolder))
				{
					Marshal.ReleaseComObject(savedFolder);
				}
			}
		}

		/// <summary>
		/// Sets "look up in Suggestions" status for the folder
		/// </summary>
		/// <param name="folder">folder to set the state for</param>
		/// <param name="val">true if folder should be listed is Suggestions; false otherwise</param>
		public static void SetShowInSuggestionsStatus(Folder folder, bool val)
		{
			NOutlook.Folder savedFolder = null;
			try
			{
				lock (Locker)
				{
					savedFolder = GetFolderFromID(folder.OutlookId);
					// If the folder is not found this throws, and the catch only logs it.
					savedFolder.ShowAsOutlookAB = val;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteException("Unable to set suggestions", ex);
			}
			finally
			{
				if (savedFolder != null && Marshal.IsComObject(savedFolder))
				{
					Marshal.ReleaseComObject(savedFolder);
				}
			}
		}

		/// <summary>
		/// Gets "lookup in  Suggestions" value for the folder
		/// </summary>
		/// <param name="folder">folder to get value for</param>
		/// <returns>true if folder should be listed is Suggestions; false otherwise</returns>
		public static bool GetShowInSuggestionsStatus(Folder folder)
		{
			bool saveInSuggested = false;

			NOutlook.Folder savedFolder = null;
			try
			{
				lock (Locker)
				{
					savedFolder = GetFolderFromID(folder.OutlookId);
					// false on any failure, which cannot be told apart from a folder that is not
					// shown.
					saveInSuggested = savedFolder.ShowAsOutlookAB;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteException("Unable to get suggestions", ex);
			}
			finally
			{
				if (savedFolder != null && Marshal.IsComObject(savedFolder))
				{
					Marshal.ReleaseComObject(savedFolder);
				}
			}

			return saveInSuggested;
		}

		/// <returns>The searched folder or null if the folder is not found.</returns>
		public NOutlook.Folder FindFolder(Folder folder)
		{
			NOutlook.Folder ret = null;

			if (folder != null)
			{
				DoLog(LogLevel.INFO, string.Format("FindFolder by Outlook ID: {0}", folder.Name));
				ret = GetFolderFromID(folder.OutlookId);
			}

			return ret;
		}

		/// <summary>
		/// Finds the folder and return it as folder object model.
		/// </summary>
		/// <returns>The searched folder or null if the folder is not found.</returns>
		/// <param name="folderName">Folder name - ZaltaVex format.</param>
		public NOutlook.Folder FindFolder(string folderName)
		{
			DoLog(LogLevel.INFO, string.Format("FindFolder by name: {0}", folderName));

			NOutlook.Folder rootFolder = GetRoot();
			NOutlook.Folder result = null;
			try
			{
				result = FindFolder(folderName, rootFolder);
				return result;
			}
			finally
			{
				// The root is kept alive when it is the result itself, since the caller then owns
				// it.
				if (rootFolder != null && rootFolder != result && Marshal.IsComObject(rootFolder))
				{
					Marshal.ReleaseComObject(rootFolder);
				}
			}
		}

		/// <returns>The folder from ID.</returns>
		/// <param name="entryId">Entry identifier.</param>
		public static NOutlook.Folder GetFolderFromID(string entryId)
		{
			NOutlook.Folder folder = null;

			try
			{
				// Any failure, such as an unknown ID, is logged and gives null; the caller must
				// release a returned folder.
				folder = (NOutlook.Folder)m_application.Session.GetFolderFromID(entryId);
			}
			catch (Exception ex)
			{
                Logger.Instance.WriteLog($"GetFolderFromID failed: {ex.Message}; {ex.StackTrace}");
				folder = null;
			}

			return folder;
		}

		/// <summary>
		/// Checks the folder from its ID.
		/// </summary>
		/// <param name="outlookId">ID.</param>
		public bool CheckFolderFromId(string outlookId)
		{
			bool ret = false;
			NOutlook.Folder folder = null;

			try
			{
				folder = (NOutlook.Folder)m_application.Session.GetFolderFromID(outlookId);
				// Only checks that the ID resolves; the folder is released at once.
				ret = (folder != null);
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, String.Format("CheckFolderFromID failed: {0}; {1}", ex.Message, ex.StackTrace));
				ret = false;
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
						folder = null;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Gets the default folder.
		/// </summary>
		/// <returns>The default folder.</returns>
		/// <param name="defaultFolder">Default folder type from olDefaultFolders enumeration</param>
		public static NOutlook.Folder GetDefaultFolder(NOutlook.OlDefaultFolders defaultFolder)
		{
			NOutlook.Folder folder = null;
			try
			{
				// Failures are swallowed and give null.
				folder = (NOutlook.Folder)m_application.Session.GetDefaultFolder(defaultFolder);
			}
			catch (Exception)
			{
				folder = null;
			}
			return folder;
		}

		/// <summary>
		/// Gets the root folder - Mailbox (role account) - Hidden mailbox and its children appear to be not present
		/// </summary>
		/// <returns>The Root folder.</returns>
		public static NOutlook.Folder GetRoot()
		{
			NOutlook.Stores stores = m_application.Session.Stores;
			NOutlook.Folder root = null;
			// The first store whose IsDataFileStore is true supplies the root; null if there is
			// none. The caller releases it.
			foreach (NOutlook.Store store in stores)
			{
				if (store.IsDataFileStore)
				{
					root = (NOutlook.Folder)store.GetRootFolder();
					break;
				}
			}
			return root;
		}

		/// <summary>
		/// Gets the inbox.
		/// </summary>
		/// <returns>The inbox.</returns>
		public static NOutlook.Folder GetInbox()
		{
			return GetDefaultFolder(NOutlook.OlDefaultFolders.olFolderInbox);
		}

		/// <summary>
		/// Gets the outbox.
		/// </summary>
		/// <returns>The outbox.</returns>
		public static NOutlook.Folder GetOutbox()
		{
			return GetDefaultFolder(NOutlook.OlDefaultFolders.olFolderOutbox);
		}

		/// <summary>
		/// Gets the root entry identifier.
		/// </summary>
		/// <returns>The root entry identifier.</returns>
		public string GetRootEntryId()
		{
			// true releases the temporary folder once its ID is read.
			return (GetFolderEntryId(GetRoot(), true));
		}

		/// <summary>
		/// Gets the inbox entry identifier.
		/// </summary>
		/// <returns>The inbox entry identifier.</returns>
		public static string GetInboxEntryId()
		{
			return GetFolderEntryId(GetInbox(), true);
		}

		/// <summary>
		/// Gets the outbox entry identifier.
		/// </summary>
		/// <returns>The outbox entry identifier.</returns>
		public static string GetOutboxEntryId()
		{
			return GetFolderEntryId(GetOutbox(), true);
		}

		/// <summary>
		/// Determines if receiving folder has unread mails or not.
		/// </summary>
		/// <returns><c>True</c> if inbox has new mails; otherwise, <c>false</c>.</returns>
		public static bool InboxHasNewMails()
		{
			bool ret = false;
			NOutlook.Folder folder = null;
			try
			{
				folder = GetInbox();
				if (folder != null)
				{
					// true when the Inbox has at least one unread item; false also on any failure.
					ret = folder.UnReadItemCount > 0;
				}
			}
			catch (Exception ex)
			{
                Logger.Instance.WriteLog($"InboxHasNewMails failed: {ex.Message}; {ex.StackTrace}");
				ret = false;
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets the default folder name.
		/// </summary>
		/// <returns>The default folder name.</returns>
		/// <param name="defaultFolder">Outlook enumeration describing requested folder.</param>
		public static string GetDefaultFolderName(NOutlook.OlDefaultFolders defaultFolder)
		{
			string name = null;
			NOutlook.Folder folder = null;
			try
			{
				// null when the default folder cannot be fetched.
				folder = GetDefaultFolder(defaultFolder);
				if (folder != null)
				{
					name = folder.Name;
				}
			}
			catch (Exception ex)
			{
                Logger.Instance.WriteLog(LogLevel.ERROR, $"GetInboxId failed: {ex.Message}; {ex.StackTrace}");
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
						folder = null;
					}
				}
			}
			return name;
		}

		/// <summary>
		/// Gets the dynamic array of OL folders
		/// </summary>
		/// <param name="hiddenFoldersPathHash">Receives the hidden folders by their lower-case path.</param>
		/// <returns>The folders.</returns>
		public Folder GetFolders(out Dictionary<string, Folder> hiddenFoldersPathHash)
		{
			// This empty placeholder is the top of the tree; its empty DisplayPath marks the top
			// level in GetSubfolders.
			Folder folder = new Folder();
			hiddenFoldersPathHash = new Dictionary<string, Folder>();

			// First of all, let's identify the default folders. 
			GetDefaultFolders();

			Logger.Instance.WriteLog(LogLevel.INFO, "Starting subfolders acquire");
			NOutlook.Folder root = GetRoot();
			try
			{
				if (root != null)
				{
					GetSubfolders(root, folder, hiddenFoldersPathHash);
				}
			}
			finally
			{
				if (root != null && Marshal.IsComObject(root))
				{
					Marshal.ReleaseComObject(root);
				}
			}
			Logger.Instance.WriteLog(LogLevel.INFO, "Subfolders acquire ended");

			return folder;
		}

		/// <summary>
		/// Converts the Outlook item type to the ZaltaVex folder type
		/// </summary>
		/// <returns>ZaltaVex folder type</returns>
		/// <param name="type">Outlook item type</param>
		public static DefaultFolderType ConvertFolderType(NOutlook.OlItemType type)
		{
			switch (type)
			{
				case NOutlook.OlItemType.olContactItem:
					{
						return DefaultFolderType.OlFolderContacts;
					}
				case NOutlook.OlItemType.olAppointmentItem:
					{
						return DefaultFolderType.OlFolderCalendar;
					}
				case NOutlook.OlItemType.olJournalItem:
					{
						return DefaultFolderType.OlFolderJournal;
					}
				case NOutlook.OlItemType.olNoteItem:
					{
						return DefaultFolderType.OlFolderNotes;
					}
				case NOutlook.OlItemType.olTaskItem:
					{
						return DefaultFolderType.OlFolderTasks;
					}
			}
			//the rest
			return DefaultFolderType.OlFolderMail;
		}
        #endregion

		#region public FOLDERS methods

		public NOutlook.Folder CreateHiddenFolder(string folderName)
		{
			NOutlook.Folder root = null;
			try
			{
				//create folder in the Inbox
				NOutlook.Folder newFolder = (NOutlook.Folder)GetDefaultFolder(NOutlook.OlDefaultFolders.olFolderInbox).Folders.Add(folderName, NOutlook.OlDefaultFolders.olFolderInbox);
				//make the newly added folder hidden
				newFolder.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10F4000B", true);
				//move folder to the root folder
				root = GetRoot();
				if (root != null)
				{
					newFolder.MoveTo(root);
					return newFolder;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteLog(LogLevel.ERROR, String.Format("Unable to create hidden folder, {0}, {1}", folderName, ex.Message));
			}
			finally
			{
				if (root != null)
				{
					if (Marshal.IsComObject(root))
					{
						Marshal.ReleaseComObject(root);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the folder.
		/// </summary>
		/// <returns>EntryId of new folder</returns>
		/// <param name="outlookParentId">Where should the folder be created - NULL == root.</param>
		/// <param name="childFolderName">New folder name.</param>
		/// <param name="folderType">Folder type - one of default Zaltavex enum values.</param>
		public string AddFolderFromId(string outlookParentId, string childFolderName, DefaultFolderType folderType)
		{
			NOutlook.Folder parentFolder = null;
			NOutlook.Folder newFolder = null;

			try
			{
				if (String.IsNullOrEmpty(outlookParentId))
				{
					parentFolder = GetRoot();
				}
				else
				{
					parentFolder = GetFolderFromID(outlookParentId);
				}

				if (parentFolder == null)
					return null;

				switch (folderType)
				{
					case DefaultFolderType.OlFolderContacts:
						newFolder = (NOutlook.Folder)parentFolder.Folders.Add(childFolderName, NOutlook.OlDefaultFolders.olFolderContacts);
						break;
					case DefaultFolderType.OlFolderCalendar:
						newFolder = (NOutlook.Folder)parentFolder.Folders.Add(childFolderName, NOutlook.OlDefaultFolders.olFolderCalendar);
						break;
					// Files, Mail and Hotlist are all created as mail folders; any other type
					// leaves newFolder null and null is returned.
					case DefaultFolderType.OlFolderFiles:
						newFolder = (NOutlook.Folder)parentFolder.Folders.Add(childFolderName, NOutlook.OlDefaultFolders.olFolderInbox);
						break;
					case DefaultFolderType.OlFolderTasks:
						newFolder = (NOutlook.Folder)parentFolder.Folders.Add(childFolderName, NOutlook.OlDefaultFolders.olFolderTasks);
						break;
					case DefaultFolderType.OlFolderMail:
					case DefaultFolderType.OlFolderHotlist:
						newFolder = (NOutlook.Folder)parentFolder.Folders.Add(childFolderName, NOutlook.OlDefaultFolders.olFolderInbox);
						break;
					case DefaultFolderType.OlFolderNotes:
						newFolder = (NOutlook.Folder)parentFolder.Folders.Add(childFolderName, NOutlook.OlDefaultFolders.olFolderNotes);
						break;
					case DefaultFolderType.OlFolderJournal:
						newFolder = (NOutlook.Folder)parentFolder.Folders.Add(childFolderName, NOutlook.OlDefaultFolders.olFolderJournal);
						break;
				}

				if (newFolder != null)
				{
					// EntryID is read before the finally releases newFolder.
					return newFolder.EntryID;
				}

				return null;
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, String.Format("Add folder {0} to {1} failed due to {2} - {3}", childFolderName, outlookParentId, ex.Message, ex.StackTrace));
				return null;
			}
			finally
			{
				if (parentFolder != null)
				{
					if (Marshal.IsComObject(parentFolder))
					{
						Marshal.ReleaseComObject(parentFolder);
						parentFolder = null;
					}
				}

				if (newFolder != null)
				{
					if (Marshal.IsComObject(newFolder))
					{
						Marshal.ReleaseComObject(newFolder);
						newFolder = null;
					}
				}
			}
		}

		/// <summary>
		/// Deletes the folder.
		/// </summary>
		/// <returns><c>True</c>, if folder was deleted, <c>false</c> otherwise.</returns>
		/// <param name="folderName">Folder name - ZaltaVex format.</param>
		public bool DeleteFolder(string folderName)
		{
			NOutlook.Folder folder = null;
			try
			{
				// Throws to reach the catch below, which logs and returns false.
				if (folderName.Length == 0)
				{
					throw new Exception("Empty folder name!");
				}

				folder = FindFolder(folderName);
				if (folder == null)
				{
					// A folder that does not exist counts as deleted.
					return true;
				}

				// m_defaultFolders is empty until GetDefaultFolders has run, and its keys are bare
				// names, so only top-level default names are refused here.
				if (m_defaultFolders.ContainsKey(folderName))
				{
					throw new Exception("Try to delete default folder!");
				}

				Logger.Instance.WriteLog("DELETE OUTLOOK FOLDER:" + folderName + " / " + folder.EntryID);
				try
				{
					folder.Delete();
					return true;
				}
				catch 
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, String.Format("Delete folder {0} failed due to {1} - {2}", folderName, ex.Message, ex.StackTrace));
				return false;
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
						folder = null;
					}
				}
			}
		}

		/// <summary>
		/// Deletes the folder using its ID.
		/// </summary>
		/// <returns><c>True</c>, if folder was deleted, <c>false</c> otherwise.</returns>
		/// <param name="outlookId">Folder ID - Outlook format.</param>
		public bool DeleteFolderFromId(string outlookId)
		{
			bool ret = false;
			NOutlook.Folder folder = null;

			try
			{
				folder = GetFolderFromID(outlookId);
				if (folder != null)
				{
					Logger.Instance.WriteLog(LogLevel.INFO, String.Format("Folder manager: Delete folder with id={0} from Outlook!", folder.EntryID));
					// Up to 3 attempts with 2 s between, so a call can block about 4 s; only the
					// last failure is logged as an error.
					for (int attempt = 0; attempt < 3; ++attempt)
					{
						try
						{
							Logger.Instance.WriteLog(LogLevel.INFO, String.Format("Folder manager: {0}. attempt to delete folder.", attempt + 1));
							folder.Delete();
							ret = true;
							break;
						}
						catch (Exception ex)
						{
							if (attempt == 2)
							{
								DoLog(LogLevel.ERROR, String.Format("Delete folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
							}
							else
							{
								Logger.Instance.WriteLog(LogLevel.INFO, String.Format("Folder manager: MAPI provider is busy."));
								System.Threading.Thread.Sleep(2000);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, String.Format("Retrieving folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
				ret = false;
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
						folder = null;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Removes the contents of the folder.
		/// </summary>
		/// <returns><c>True</c> if contents of the folder was successfully removed, <c>false</c> otherwise.</returns>
		/// <param name="folderName">Folder name - ZaltaVex format.</param>
		/// <param name="deleteSubfolders">If TRUE subfolders are also removed.</param>
		public bool EmptyFolder(string folderName, bool deleteSubfolders)
		{
			NOutlook.Folder folder = null;
			try
			{
				// folderName must not be null; this method has no catch, so any exception reaches
				// the caller.
				if (folderName.Length == 0)
				{
					return false;
				}

				folder = FindFolder(folderName);
				if (folder == null)
				{
					return false;
				}
				NOutlook.Items items = m_application.Session.GetFolderFromID(folder.EntryID).Items;
				// Items are 1-based and shrink on each Remove, so index 1 is removed until Count
				// reaches 0.
				while (items.Count > 0)
				{
					items.Remove(1);
				}
				if (deleteSubfolders == true)
				{
					Logger.Instance.WriteLog("DELETE OUTLOOK SUBFOLDERS:" + folderName + " / " + folder.EntryID);
					NOutlook.Folders folders = m_application.Session.GetFolderFromID(folder.EntryID).Folders;
					while (folders.Count > 0)
					{
						folders.Remove(1);
					}
				}
				// false if anything is left after the removals.
				if (folder.Items.Count != 0 || (deleteSubfolders && folder.Folders.Count != 0))
				{
					return false;
				}
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Empty the folder.
		/// </summary>
		/// <returns><c>True</c>, if folder was emptied, <c>false</c> otherwise.</returns>
		/// <param name="outlookId">Folder ID - Outlook format.</param>
		public bool EmptyFolderFromId(string outlookId)
		{
			NOutlook.Folder folder = null;
			try
			{
				folder = GetFolderFromID(outlookId);
				if (folder == null)
				{
					return false;
				}

				NOutlook.Items items = m_application.Session.GetFolderFromID(folder.EntryID).Items;
				while (items.Count > 0)
				{
					items.Remove(1);
				}

				Logger.Instance.WriteLog(LogLevel.INFO, "Folder manager: Empty folder: " + folder.Name + " / " + folder.EntryID);
				return true;
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, String.Format("Empty folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
				return false;
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
						folder = null;
					}
				}
			}
		}
        /// <summary>
        /// Rename the folder.
        /// </summary>
        /// <returns><c>True</c>, if folder was renamed, <c>false</c> otherwise.</returns>
        /// <param name="outlookId">Folder ID - Outlook format.</param>
        /// <param name="folderName">Folder name - Outlook format.</param>
        public bool RenameFolderFromId(string outlookId, string folderName)
		{
			NOutlook.Folder folder = null;
			try
			{
				folder = GetFolderFromID(outlookId);
				if (folder == null)
				{
					return false;
				}
                folder.Name = folderName;
				return true;
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, String.Format("Rename folder {0} failed due to {1} - {2}", outlookId, ex.Message, ex.StackTrace));
				return false;
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
						folder = null;
					}
				}
			}
		}

		/// <summary>
		/// Moves ths folder under new parent folder
		/// </summary>
		/// <returns><c>True</c>, if folder moved - useful only for nonIMAP and nonPOP3 folders.</returns>
		/// <param name="outlookId">Folder ID - Outlook format - child folder to move.</param>
		/// <param name="outlookParentId">Parent folder ID - Outlook format- NULL == mailbox.</param>
		public bool MoveFolderFromId(string outlookId, string outlookParentId)
		{
			// Same ID for folder and parent returns true without touching Outlook.
			if (outlookId == outlookParentId)
			{
				// folder is already on a good place
				return true;
			}

			NOutlook.Folder folder = null;
			NOutlook.Folder parentFolder = null;
			try
			{
				folder = GetFolderFromID(outlookId);
				if (folder == null)
				{
					return false;
				}

				// A null or empty parent ID means the root of the data file store.
				if (string.IsNullOrEmpty(outlookParentId))
				{
					parentFolder = GetRoot();
				}
				else
				{
					parentFolder = GetFolderFromID(outlookParentId);
				}

				if (parentFolder == null)
				{
					return false;
				}
				try
				{
					folder.MoveTo(parentFolder);
				}
				catch
				{
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				DoLog(LogLevel.ERROR, string.Format("Move folder {0} to {1} failed due to {2} - {3}", outlookId, outlookParentId, ex.Message, ex.StackTrace));
				return false;
			}
			finally
			{
				if (folder != null)
				{
					if (Marshal.IsComObject(folder))
					{
						Marshal.ReleaseComObject(folder);
						folder = null;
					}
				}

				if (parentFolder != null)
				{
					if (Marshal.IsComObject(parentFolder))
					{
						Marshal.ReleaseComObject(parentFolder);
						parentFolder = null;
					}
				}
			}
		}

		public void GetParentChildFolderName(string folderName, out string parentFolderName, out string childFolderName)
		{
			int lIndex;

			// "a/b/c" gives parent "a/b" and child "c"; with no '/' after the first character the
			// parent is "".
			if ((lIndex = folderName.LastIndexOf('/')) > 0)
			{
				parentFolderName = folderName.Substring(0, lIndex);
				childFolderName = folderName.Substring(lIndex + 1);
				return;
			}
			parentFolderName = "";
			childFolderName = folderName;
		}

		#endregion

		/// <summary>
		/// Gets the default outlook folders.
		/// </summary>
		public void GetDefaultFolders()
		{
			NOutlook.Folder folder = null;

			Logger.Instance.WriteLog(LogLevel.INFO, "GetDefaultFolders started");
			// Cleared first so a repeated call does not make Add throw on keys left from the last
			// run.
			m_defaultFolders.Clear();

			foreach (ServerDefaultFolders type in Enum.GetValues(typeof(ServerDefaultFolders)))
			{
				// Each type has its own try so one default folder that cannot be fetched is logged
				// and the rest are still collected.
				try
				{
					// The cast relies on ServerDefaultFolders using the same numbers as
					// OlDefaultFolders.
					folder = (NOutlook.Folder)m_application.Session.GetDefaultFolder((NOutlook.OlDefaultFolders)type);
					// The key is the folder's own name, i.e. its path with the parent's path and
					// one separator cut off: parent "\\Store" (7 chars) and child "\\Store\Drafts"
					// give Substring(8) = "Drafts". Lookups at the tree walk use DisplayPath, so a
					// key only matches a folder whose DisplayPath equals its bare name, i.e. one
					// directly under the root.
					string folderName = folder.FolderPath.Substring(((NOutlook.Folder)folder.Parent).FolderPath.Length + 1);

					// Dictionary.Add throws if two default folders yield the same name; the catch
					// below logs it and that type is left out of the map.
					switch (type)
					{
						case ServerDefaultFolders.olFolderDeletedItems:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderDeletedItems);
								break;
							}
						case ServerDefaultFolders.olFolderSentMail:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderSentMail);
								break;
							}
						case ServerDefaultFolders.olFolderOutbox:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderOutbox);
								break;
							}
						case ServerDefaultFolders.olFolderInbox:
							{
								// The Inbox is keyed as "INBOX" whatever its localized name, to
								// match the DisplayPath that GetSubfolders gives the folder whose
								// entry ID equals the Inbox's.
								m_defaultFolders.Add("INBOX", DefaultFolderType.OlFolderInbox);
								break;
							}
						case ServerDefaultFolders.olFolderDrafts:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderDrafts);
								break;
							}
						case ServerDefaultFolders.olFolderJunk:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderJunk);
								break;
							}
						case ServerDefaultFolders.olFolderCalendar:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderCalendar);
								break;
							}
						case ServerDefaultFolders.olFolderContacts:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderContacts);
								break;
							}
						case ServerDefaultFolders.olFolderJournal:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderJournal);
								break;
							}
						case ServerDefaultFolders.olFolderNotes:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderNotes);
								break;
							}
						case ServerDefaultFolders.olFolderTasks:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderTasks);
								break;
							}
						case ServerDefaultFolders.olFolderRssSubscriptions:
							{
								m_defaultFolders.Add(folderName, DefaultFolderType.OlFolderHotlist);
								break;
							}
					}
				}
				catch (Exception ex)
				{
					DoLog(LogLevel.ERROR, String.Format("GetDefaultFolder failed: {0}; {1}; {2}", type.ToString(), ex.Message, ex.StackTrace));
				}
				finally
				{
					if (folder != null)
					{
						if (Marshal.IsComObject(folder))
						{
							Marshal.ReleaseComObject(folder);
							folder = null;
						}
					}
				}
			}
			Logger.Instance.WriteLog("GetDefaultFolders finished");
		}

		/// <summary>
		/// Get the subfolders of the given folder from OOM API (exchange)
		/// </summary>
		/// <param name="outlookFolder">OutlookFolder.</param>
		/// <param name="folder">Folder.</param>
		/// <param name="hiddenFoldersPathHash">Hidden folders path hash.</param>
		private void GetSubfolders(NOutlook.Folder outlookFolder, Folder folder, Dictionary<string, Folder> hiddenFoldersPathHash)
		{
			// Walks the Outlook tree depth first, adding a Folder for each child under folder, and
			// may rename Outlook folders along the way.
			try
			{
				// Reading Name or Folders.Count may throw; that is only logged and the walk goes
				// on.
				Logger.Instance.WriteLog($"Getting subfolders of folder {outlookFolder.Name}, I should find {outlookFolder.Folders.Count} items");
			}
			catch (Exception e)
			{
				Logger.Instance.WriteLog(LogLevel.ERROR, $"Getting subfolders failed {e.Message}");
			}

			foreach (NOutlook.Folder child in outlookFolder.Folders)
			{
				DefaultFolderType currentDefaultFolderType;
				Folder subFolder;
				string newFolderName;//whenever the folder name contains some forbiden character
				string currentFolderName;//we want to warn about it and touch it before we proceed
				bool renameError = false;

				try
				{
					try
					{
						Logger.Instance.WriteLog(LogLevel.DEBUG, $"Acquiring {child.Name}");
					}
					catch (Exception ex)
					{
						DoLog(LogLevel.ERROR, String.Format("GetSubfolders failed: {0}; {1}", ex.Message, ex.StackTrace));
						// A child whose name cannot be read is skipped; the finally still releases
						// it.
						continue;
					}
					Logger.Instance.WriteLog($"I found folder {child.Name}");

					subFolder = new Folder();

					subFolder.OutlookId = child.EntryID;
					// Compared by entry ID because the Inbox name may be localized.
					// GetInboxEntryId fetches and releases the Inbox each time.
					if (GetInboxEntryId() == child.EntryID)
					{
						subFolder.DisplayPath = "INBOX";
						subFolder.DisplayName = "INBOX";
					}
					else
					{
						currentFolderName = child.Name.Trim();
						// '/' separates levels in DisplayPath and in FindFolder paths, so it and
						// '\' are replaced in the real Outlook folder name: "A/B" becomes "A_B".
						newFolderName = currentFolderName.Replace('/', '_');
						newFolderName = newFolderName.Replace('\\', '_');

						try
						{
							// This writes the new name back to the folder in Outlook, not just to
							// the local copy; a refused rename is tolerated and the cleaned name
							// is still used for display.
							child.Name = newFolderName;
						}
						catch 
						{ 
							renameError = true; 
						}

						// Outlook accepted the rename without error but kept a different name, so
						// "name (1)", "name (2)", ... are tried. The loop stops only once Outlook
						// reports the tried name back.
						if (child.Name != newFolderName && !renameError)
						{
							//if folder already exists rename it with a running number
							if (Regex.IsMatch(newFolderName, "^.* \\([1-9][0-9]*\\)$"))
							{
								// Strips an existing running number so numbering restarts from the
								// base name: "Reports (3)" has '(' at index 8, so Substring(0, 7)
								// gives "Reports".
								newFolderName = newFolderName.Substring(0, newFolderName.LastIndexOf('(') - 1);
							}
							int num = 1;
							string tmpname;
							do
							{
								tmpname = newFolderName + " (" + num.ToString() + ")";
								child.Name = tmpname;
								num++;
							} while (child.Name != tmpname);
							newFolderName = tmpname;
						}
						// Normalized to Unicode form C so composed and decomposed spellings give
						// equal paths and hidden-folder keys.
						subFolder.DisplayName = newFolderName.Normalize();

						// An empty DisplayPath marks the placeholder passed in by GetFolders, so
						// only children of the root are checked for the hidden property.
						if (string.IsNullOrEmpty(folder.DisplayPath))
						{
							subFolder.DisplayPath = subFolder.DisplayName;

							//test if this is hidden folder
							bool hiddenFolder = false;
							try
							{
								hiddenFolder = (bool)child.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10F4000B");
							}
							catch { }

							if (hiddenFolder)
							{
								// Hidden folders are keyed by lower-case path and the first one
								// wins on a duplicate; they are left out of the tree and not
								// walked.
								if (!hiddenFoldersPathHash.ContainsKey(subFolder.DisplayPath.ToLower()))
								{
									hiddenFoldersPathHash.Add(subFolder.DisplayPath.ToLower(), subFolder);
								}

								Logger.Instance.WriteLog(LogLevel.DEBUG, String.Format("Skipping hidden folder {0}", child.Name));
								// continue still runs the finally below, so the child is released.
								continue;
							}
						}
						else
						{
							subFolder.DisplayPath = folder.DisplayPath + "/" + subFolder.DisplayName;
							subFolder.Parent = folder;
						}
					}

					// Copied after the cleanup and numbering above, so these hold the name Outlook
					// now has.
					subFolder.OutlookDisplayPath = subFolder.DisplayPath;
					subFolder.OutlookDisplayName = subFolder.DisplayName;

					// The item type gives a first guess; a match in m_defaultFolders overrides it
					// and marks the folder as default.
					subFolder.DefaultFolderType = ConvertFolderType(child.DefaultItemType);
					var path = subFolder.DisplayPath;
					if (m_defaultFolders.TryGetValue(path, out currentDefaultFolderType))
					{
						subFolder.DefaultFolderType = currentDefaultFolderType;
						subFolder.IsDefault = true;
					}
					else
					{
						subFolder.IsDefault = false;
					}

					folder.AddSubfolder(subFolder);
					Logger.Instance.WriteLog(LogLevel.INFO, "Jumping to the recurrsion");
					GetSubfolders(child, subFolder, hiddenFoldersPathHash);
				}
				catch (Exception ex)
				{
					string childName = "";
					string parentName = "";
					try
					{
						childName = child.Name;
						parentName = outlookFolder.Name;
					}
					catch (Exception)
					{
					}
					Logger.Instance.WriteLog(LogLevel.ERROR, String.Format("Exception in getsubfolders of {0} -> {1} {2} {3}", parentName, childName, ex.Message, ex.StackTrace));
					// Rethrown, so one failing child ends the whole walk; the finally still
					// releases it and GetFolders still releases the root.
					throw;
				}
				finally
				{
					try
					{
						Logger.Instance.WriteLog(LogLevel.DEBUG, $"Disposing {child.Name}");
					}
					catch (Exception)
					{
					}

					// Each enumerated child is released here as soon as it and its subtree are
					// done.
					Marshal.ReleaseComObject(child);
				}
			}
		}

		/// <summary>
		/// Finds the folder with the given path.
		/// </summary>
		/// <returns>The search whole tree recursively and return folder E.G.: "INBOX/Subfolder".</returns>
		/// <param name="folderName">Path.</param>
		/// <param name="parentFolder">Folder to start the search in.</param>
		private NOutlook.Folder FindFolder(string folderName, NOutlook.Folder parentFolder)
		{
			string firstInTheFolderNameFullPath;
			int firstFolderNameLenght;

			// An empty path returns the start folder itself, so FindFolder("") returns the root.
			if (string.IsNullOrEmpty(folderName))
				return parentFolder;

			//path is in a format "a/b/c"
			if ((firstFolderNameLenght = folderName.IndexOf('/')) > 0)
			{
				//get first name - it should be an account or subfolder
				firstInTheFolderNameFullPath = folderName.Substring(0, firstFolderNameLenght);
			}
			else
				firstInTheFolderNameFullPath = folderName;

			//INBOX under the root stands for the Outlook inbox folder, which may have a localized name
			if ((parentFolder.EntryID == GetRootEntryId()) && (firstInTheFolderNameFullPath == "INBOX"))
				firstInTheFolderNameFullPath = GetDefaultFolderName(NOutlook.OlDefaultFolders.olFolderInbox);

			foreach (NOutlook.Folder folder in parentFolder.Folders)
			{
				// Names are compared exactly, case included.
				if (folder.Name == firstInTheFolderNameFullPath)
				{
					// A trailing '/' leaves an empty rest, which returns the matched folder.
					if (firstFolderNameLenght > 0)
						return this.FindFolder(folderName.Substring(firstFolderNameLenght + 1), folder);

					return folder;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the folder entry identifier.
		/// </summary>
		/// <returns>The folder entry identifier.</returns>
		/// <param name="folder">folder.</param>
		/// <param name="releaseFolder">If set to <c>true</c> release folder.</param>
		private static string GetFolderEntryId(NOutlook.Folder folder, bool releaseFolder)
		{
			string id = null;
			try
			{
				if (folder != null)
				{
					id = folder.EntryID;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteLog(LogLevel.ERROR, String.Format("GetFolderEntryId failed: {0}; {1}", ex.Message, ex.StackTrace));
			}
			finally
			{
				if (releaseFolder)
				{
					if (folder != null)
					{
						if (Marshal.IsComObject(folder))
						{
							Marshal.ReleaseComObject(folder);
						}
					}
				}
			}
			return id;
		}

		/// <summary>
		/// Checks folder type
		/// </summary>
		/// <param name="folder">folder to check type of</param>
		/// <param name="type">type to check against</param>
		/// <returns>true if folder type equals the provided one; false otherwise</returns>
		private bool CheckFolderType(NOutlook.Folder folder, DefaultFolderType type)
		{
			NOutlook.OlItemType outlookType = folder.DefaultItemType;
			switch (type)
			{
				case DefaultFolderType.OlFolderDrafts:
					{
						return (outlookType == NOutlook.OlItemType.olMailItem);
					}
				case DefaultFolderType.OlFolderDeletedItems:
					{
						return (outlookType == NOutlook.OlItemType.olMailItem);
					}
				case DefaultFolderType.OlFolderSentMail:
					{
						return (outlookType == NOutlook.OlItemType.olMailItem);
					}
				case DefaultFolderType.OlFolderContacts:
					{
						return (outlookType == NOutlook.OlItemType.olContactItem);
					}
				case DefaultFolderType.OlFolderCalendar:
					{
						return (outlookType == NOutlook.OlItemType.olAppointmentItem);
					}
				case DefaultFolderType.OlFolderJournal:
					{
						return (outlookType == NOutlook.OlItemType.olJournalItem);
					}
				case DefaultFolderType.OlFolderNotes:
					{
						return (outlookType == NOutlook.OlItemType.olNoteItem);
					}
				case DefaultFolderType.OlFolderTasks:
					{
						return (outlookType == NOutlook.OlItemType.olTaskItem);
					}
			}

			// Types without a case here match any item type.
			return true;
		}

		private void DoLog(LogLevel level, string message)
		{
			// Logs nothing if m_log is null.
			if (m_log != null)
				m_log.WriteLog(level, message);
		}

		#region IModule implementation
		/// <summary>
		/// Name of module.
		/// </summary>
		/// <returns>The name of module needed for logging.</returns>
		public string Name
		{
			get
			{
				return "FolderManager";
			}
		}

		/// <summary>
		/// Indicate wether module in Abort state.
		/// </summary>
		/// <value><c>true</c> if this instance is aborting; otherwise, <c>false</c>.</value>
		public bool IsAborting { get; private set; }

		/// <summary>
		/// Terminate this instance (just in case when contacts are stucked).
		/// </summary>
		public void Stop()
		{
			IsAborting = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only marks the instance disposed; no COM object is released here.
			if (!m_isDisposed)
			{
				m_isDisposed = true;
			}
		}
		#endregion IModule implementation
	}
}
