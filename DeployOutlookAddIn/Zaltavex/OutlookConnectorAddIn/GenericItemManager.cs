/*
 * Shared base for item managers that move items between Outlook and an XML form exchanged with the
 * server, working mostly through Redemption RDO objects and, in a few places, the Outlook object
 * model. Subclasses implement adding, reading, displaying, flags and checksums per item type. This
 * class supplies the helpers for both directions: writing text, categories and base64 attachments
 * into XML, and reading bodies, attachments, categories and dates back into Outlook items. After
 * an item is written, UpdateItemFeatures copies Outlook's entry id, times, checksum and size into
 * the Item, and SetCustomProperties or SetCustomPropertiesOOM stamp the sync markers on the
 * Outlook item. COM objects taken in these helpers are mostly released in finally blocks with
 * Marshal.ReleaseComObject.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Redemption;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Common part of the item managers: converts Outlook items to and from the server's XML ("versit") form.
    /// </summary>
    public abstract class GenericItemManager
    {
        /// <summary>
        /// Name of the attachment that holds the picture of a contact.
        /// </summary>
        private const string c_contactPictureName = "ContactPicture.jpg";

        /// <summary>
        /// Tried in this order by DateConvert: the compact form with and without a trailing Z, the
        /// extended form with and without milliseconds and Z, and a date without time; text
        /// matching none of them falls through to a general parse.
        /// </summary>
        private static readonly string[] c_dateFormats =
        {
            "yyyyMMdd\\THHmmss\\Z",
            "yyyyMMdd\\THHmmss",
            "yyyy-MM-dd\\THH:mm:ss.fff\\Z",
            "yyyy-MM-dd\\THH:mm:ss\\Z",
            "yyyy-MM-dd\\THH:mm:ss.fff",
            "yyyy-MM-dd\\THH:mm:ss",
            "yyyyMMdd"
        };

        protected ILoader m_loader;
        protected FolderManager m_folderManager;
        /// <summary>
        /// Looks up messages by entry id, through RDO or through the Outlook object model, for the
        /// delete, move and custom-property helpers.
        /// </summary>
        protected ItemManager m_parentItemManager;
        /// <summary>
        /// Set by SetActiveFolder to the Item's parent folder, even when that folder cannot be
        /// found in Outlook.
        /// </summary>
        protected Folder m_activeFolder;

        /// <summary>
        /// The folder manager serves SetActiveFolder; the item manager serves the lookups by entry
        /// id.
        /// </summary>
        protected GenericItemManager(ILoader loader, FolderManager folderManager, ItemManager itemManager)
        {
            m_loader = loader;
            m_folderManager = folderManager;
            m_parentItemManager = itemManager;
        }

        public abstract bool AddItem(Item item);

        public abstract bool GetItem(string entryID, Item item);

        public abstract bool DisplayItem(Item mailItem, object oItem);

        public abstract bool DisplayItemFlags(Item mailItem, object oItem);

        /// <summary>
        /// Its result becomes Item.ContentHash in UpdateItemFeatures.
        /// </summary>
        public abstract string GetItemChecksum(RDOMail oItem);

        public abstract long GetItemFlag(RDOMail oItem);

        public abstract bool ChangeItemFlag(Item mailItem);

        /// <summary>
        /// The default does nothing and reports success; item types with attendees can override it.
        /// </summary>
        public virtual bool DisplayItemAttendees(Item mailItem)
        {
            return true;
        }

        /// <summary>
        /// By default the sync markers are written through the Outlook object model, looking the
        /// item up again by its entry id.
        /// </summary>
        public virtual void DisplayCustomPropertiesInOutlook(string entryId, Item item)
        {
            SetCustomPropertiesOOM(entryId, item);
        }

        /// <summary>
        /// An Item with a null or empty EntryID has no Outlook counterpart yet, so it is treated as
        /// newly created and receives Outlook's creation time.
        /// </summary>
        public void UpdateItemFeatures(Item item, RDOMail oItem)
        {
            UpdateItemFeatures(item, oItem, !string.IsNullOrEmpty(item.EntryID));
        }

        /// <summary>
        /// Takes the Outlook state of an item after it was read or written: entry id, modification time, checksum and size.
        /// </summary>
        /// <param name="item">item object</param>
        /// <param name="oItem">outlook item</param>
        /// <param name="update">true if the outlook item existed before, false if it was just created</param>
        public void UpdateItemFeatures(Item item, RDOMail oItem, bool update)
        {
            // The entry id is always taken from Outlook, so a newly saved item now carries the id
            // that later lookups, moves and deletes use.
            item.EntryID = oItem.EntryID;
            item.LastModificationTime = oItem.LastModificationTime;
            item.ContentHash = GetItemChecksum(oItem);
            item.ContentSize = oItem.Size;

            // CreateTime is replaced only for a new item or when it is still default(DateTime), so
            // an existing value survives later updates; Outlook's creation time first goes through
            // CalendarConvert.ConvertFromAlternativeCalendar.
            if (!update || item.CreateTime == default(DateTime))
            {
                item.CreateTime = CalendarConvert.ConvertFromAlternativeCalendar(oItem.CreationTime);
            }
        }

        /// <summary>
        /// Set custom properties using OOM object model
        /// </summary>
        /// <param name="entryId">ID of item</param>
        /// <param name="item">Item whose custom properties are set</param>
        public void SetCustomPropertiesOOM(string entryId, Item item)
        {
            // A missing item is only logged, and nothing is written.
            Outlook.MailItem mailItem = m_parentItemManager.GetMessageFromIDOOM(entryId);
            if (mailItem == null)
            {
                Logger.Instance.WriteLog(string.Format("Item {0} not found, unable to set custom properties", entryId));
                return;
            }

            Outlook.UserProperties userProperties = null;
            try
            {
                userProperties = mailItem.UserProperties;

                // The three sync markers are the Outlook id of the Item's parent folder, the
                // message's own entry id, and whether the Item was fully downloaded; the optional
                // Add arguments are left unspecified with Missing.Value.
                Outlook.UserProperty property = userProperties.Add(Item.OrigFolderEntryId, Outlook.OlUserPropertyType.olText, Missing.Value, Missing.Value);
                property.Value = item.ParentFolder.OutlookId;

                property = userProperties.Add(Item.OrigEntryId, Outlook.OlUserPropertyType.olText, Missing.Value, Missing.Value);
                property.Value = mailItem.EntryID;

                property = userProperties.Add(Item.FullDownloaded, Outlook.OlUserPropertyType.olYesNo, Missing.Value, Missing.Value);
                property.Value = item.FullyDownloaded;

                // A single Save stores all three properties on the item.
                mailItem.Save();
            }
            finally
            {
                // The collection is released first and the mail item last, in reverse order of
                // acquisition.
                if (userProperties != null && Marshal.IsComObject(userProperties))
                {
                    Marshal.ReleaseComObject(userProperties);
                    userProperties = null;
                }

                if (mailItem != null && Marshal.IsComObject(mailItem))
                {
                    Marshal.ReleaseComObject(mailItem);
                    mailItem = null;
                }
            }
        }

        public bool DeleteItem(Item item)
        {
            return DeleteItem(item.EntryID);
        }

        /// <summary>
        /// An item that is already absent counts as deleted, so deleting twice returns true both
        /// times; false comes only from an exception thrown by Delete.
        /// </summary>
        public bool DeleteItem(string entryId)
        {
            RDOMail oItem = m_parentItemManager.GetMessageFromID(entryId);
            if (oItem == null)
            {
                Logger.Instance.WriteLog(string.Format("Item {0} not found in Outlook, nothing to delete", entryId));
                return true;
            }

            try
            {
                oItem.Delete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException(string.Format("Unable to delete item {0}", entryId), ex);
                return false;
            }
            finally
            {
                if (oItem != null && Marshal.IsComObject(oItem))
                {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                }
            }
        }

        /// <summary>
        /// Returns false when the item or the target folder is missing, when Move throws, or when
        /// Move returns null; the moved object, the folder and the source item are released on
        /// every path.
        /// </summary>
        public bool MoveItem(string entryId, string folderId)
        {
            RDOMail oItem = null;
            RDOFolder folder = null;
            RDOMail moved = null;

            try
            {
                oItem = m_parentItemManager.GetMessageFromID(entryId);
                folder = FolderManager.GetFolderFromID(folderId);

                if (oItem == null || folder == null)
                {
                    Logger.Instance.WriteLog(string.Format("Unable to move item {0} to folder {1}: not found", entryId, folderId));
                    return false;
                }

                moved = oItem.Move(folder);
                return moved != null;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException(string.Format("Unable to move item {0} to folder {1}", entryId, folderId), ex);
                return false;
            }
            finally
            {
                if (moved != null && Marshal.IsComObject(moved))
                {
                    Marshal.ReleaseComObject(moved);
                    moved = null;
                }

                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }

                if (oItem != null && Marshal.IsComObject(oItem))
                {
                    Marshal.ReleaseComObject(oItem);
                    oItem = null;
                }
            }
        }

        /// <summary>
        /// Adds an element with the given text (characters XML cannot hold are left out).
        /// </summary>
        /// <returns>the added element</returns>
        protected XmlElement AddXmlTextElement(XmlDocument doc, XmlElement parent, string name, string value)
        {
            // Whatever the value, the element is appended to parent and returned, so callers can
            // nest further elements under it.
            XmlElement element = doc.CreateElement(name);

            // A null or empty value still adds an element, but with no text node.
            if (!string.IsNullOrEmpty(value))
            {
                StringBuilder text = new StringBuilder(value.Length);
                for (int i = 0; i < value.Length; i++)
                {
                    if (XmlConvert.IsXmlChar(value[i]))
                    {
                        text.Append(value[i]);
                    }
                    else if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
                    {
                        text.Append(value[i]).Append(value[i + 1]);
                        i++;
                    }
                }
                element.AppendChild(doc.CreateTextNode(text.ToString()));
            }

            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Makes the item's parent folder the active folder.
        /// </summary>
        /// <returns>the outlook folder of the item, null if not found</returns>
        protected RDOFolder SetActiveFolder(Item item)
        {
            // The active folder is recorded before the lookup, so it changes even when the lookup
            // fails.
            m_activeFolder = item.ParentFolder;

            // The returned RDO folder is not released here; the caller holds it and must handle
            // null.
            RDOFolder folder = m_folderManager.FindFolder(m_activeFolder);
            if (folder == null)
            {
                Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Folder {0} not found in Outlook", m_activeFolder != null ? m_activeFolder.FullPath : string.Empty));
            }

            return folder;
        }

        /// <summary>
        /// Writes the outlook categories as a Categories element with one Category element each.
        /// </summary>
        protected void CategoriesExport(XmlDocument doc, XmlElement parent, string categories)
        {
            // Null or empty input writes nothing at all, not even an empty Categories element.
            if (string.IsNullOrEmpty(categories))
            {
                return;
            }

            XmlElement categoriesElement = null;
            // Splits on commas and semicolons and trims each name; the Categories element is
            // created only when the first non-blank name appears, so "Work; Home," gives one
            // Categories element with the two Category elements Work and Home, while ", ;" writes
            // nothing.
            foreach (string category in categories.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = category.Trim();
                if (name.Length == 0)
                {
                    continue;
                }

                if (categoriesElement == null)
                {
                    categoriesElement = doc.CreateElement("Categories");
                    parent.AppendChild(categoriesElement);
                }

                AddXmlTextElement(doc, categoriesElement, "Category", name);
            }
        }

        /// <summary>
        /// Reads a Categories element into an outlook categories string.
        /// </summary>
        public static string CategoriesImport(XmlNode node)
        {
            // Joins the trimmed text of the element children with "; " and skips blank ones, so
            // Category children holding "Work" and " Home " give "Work; Home".
            StringBuilder categories = new StringBuilder();
            bool hasElements = false;

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                hasElements = true;
                string name = child.InnerText.Trim();
                if (name.Length == 0)
                {
                    continue;
                }

                if (categories.Length > 0)
                {
                    categories.Append("; ");
                }
                categories.Append(name);
            }

            // When the node has no element children at all, its own trimmed text is returned
            // unsplit, so a plain "A, B" stays "A, B".
            return hasElements ? categories.ToString() : node.InnerText.Trim();
        }

        /// <summary>
        /// Sets the body from a Body element (Data, and Type: 1 plain text, 2 HTML).
        /// </summary>
        protected bool AddBody(XmlNode node, RDOMail oItem)
        {
            string data = null;
            string type = null;

            // Children are matched by local name, so prefixes are ignored; if Data or Type appears
            // more than once, the last one wins.
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.LocalName)
                {
                    case "Data":
                        data = child.InnerText;
                        break;
                    case "Type":
                        type = child.InnerText.Trim();
                        break;
                }
            }

            // A missing Type fails even when Data is present, while a Type without Data sets an
            // empty body.
            if (type == null)
            {
                Logger.Instance.WriteLog("Body without type");
                return false;
            }

            try
            {
                // Only "2" selects HTML; "1" or any other value sets a plain-text body.
                if (type == "2")
                {
                    oItem.HTMLBody = data ?? string.Empty;
                }
                else
                {
                    oItem.Body = data ?? string.Empty;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to set body", ex);
                return false;
            }
        }

        protected int CountAttachments(RDOAttachments attachments)
        {
            // A null collection counts as no attachments, which lets GetAttachments skip its loop.
            if (attachments == null)
            {
                return 0;
            }
            return attachments.Count;
        }

        /// <summary>
        /// Writes the attachments as an Attachments element (Attachment: DisplayName, base64 Data);
        /// for a contact, its picture goes into a Picture element instead.
        /// </summary>
        protected void GetAttachments(RDOAttachments attachments, XmlDocument doc, XmlElement parent, bool isContact)
        {
            int count = CountAttachments(attachments);
            XmlElement attachmentsElement = null;

            // RDO collections are 1-based, so the indices run from 1 to count inclusive.
            for (int i = 1; i <= count; i++)
            {
                RDOAttachment attachment = null;
                string directory = null;
                try
                {
                    attachment = attachments.Item(i);
                    // Each attachment is saved to a fresh temporary directory under a fixed file
                    // name, read back as base64, and the directory is deleted in finally, whether
                    // or not the export succeeded.
                    directory = QuickFile.GetTempDirectory();
                    string path = Path.Combine(directory, "attachment");
                    attachment.SaveAsFile(path);
                    string data = QuickFile.LoadFileToBase64String(path);

                    // For a contact, the attachment named ContactPicture.jpg (compared without
                    // case) becomes a Picture element directly under parent instead of an
                    // Attachment; continue still runs the finally block, so the temporary
                    // directory and the COM object are cleaned up.
                    if (isContact && string.Equals(attachment.FileName, c_contactPictureName, StringComparison.OrdinalIgnoreCase))
                    {
                        AddXmlTextElement(doc, parent, "Picture", data);
                        continue;
                    }

                    // Created on the first ordinary attachment, so a contact whose only attachment
                    // is its picture gets no Attachments element.
                    if (attachmentsElement == null)
                    {
                        attachmentsElement = doc.CreateElement("Attachments");
                        parent.AppendChild(attachmentsElement);
                    }

                    XmlElement attachmentElement = doc.CreateElement("Attachment");
                    attachmentsElement.AppendChild(attachmentElement);
                    AddXmlTextElement(doc, attachmentElement, "DisplayName", attachment.FileName);
                    AddXmlTextElement(doc, attachmentElement, "Data", data);
                }
                catch (Exception ex)
                {
                    // A failing attachment is logged and skipped, so the XML can hold fewer
                    // attachments than the item.
                    Logger.Instance.WriteException(string.Format("Unable to export attachment {0}", i), ex);
                }
                finally
                {
                    if (directory != null && Directory.Exists(directory))
                    {
                        Directory.Delete(directory, true);
                    }

                    if (attachment != null && Marshal.IsComObject(attachment))
                    {
                        Marshal.ReleaseComObject(attachment);
                        attachment = null;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the attachments of an Attachments element to the item.
        /// </summary>
        protected bool AddAttachments(XmlNode node, RDOMail oItem)
        {
            // AttachmentsInfo reads the files out of the node; if its Parse fails, false is
            // returned before the item is touched.
            AttachmentsInfo attachmentsInfo = new AttachmentsInfo(node);
            RDOAttachments attachments = null;

            try
            {
                if (!attachmentsInfo.Parse())
                {
                    return false;
                }

                attachments = oItem.Attachments;
                foreach (var file in attachmentsInfo.Files)
                {
                    // Each file is added with file.Value as the source and file.Key as the display
                    // name, and the returned attachment is released at once.
                    RDOAttachment attachment = attachments.Add(file.Value, Missing.Value, Missing.Value, file.Key);
                    if (attachment != null && Marshal.IsComObject(attachment))
                    {
                        Marshal.ReleaseComObject(attachment);
                        attachment = null;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to add attachments", ex);
                return false;
            }
            finally
            {
                // Cleanup runs on every path, including the early return after a failed parse and
                // the exception path.
                attachmentsInfo.Cleanup();

                if (attachments != null && Marshal.IsComObject(attachments))
                {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }
        }

        /// <summary>
        /// Adds parsed attachments to an Outlook (OOM) item.
        /// </summary>
        protected bool AddAttachmentsOOM(AttachmentsInfo attachmentsInfo, Outlook.Attachments attachments)
        {
            // Expects attachmentsInfo to be parsed already; neither Cleanup nor the release of the
            // attachments collection happens here, so both stay with the caller.
            try
            {
                foreach (var file in attachmentsInfo.Files)
                {
                    Outlook.Attachment attachment = attachments.Add(file.Value, Outlook.OlAttachmentType.olByValue, Missing.Value, file.Key);
                    if (attachment != null && Marshal.IsComObject(attachment))
                    {
                        Marshal.ReleaseComObject(attachment);
                        attachment = null;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to add attachments", ex);
                return false;
            }
        }

        /// <summary>
        /// A date without a trailing Z is read as local time.
        /// </summary>
        public static DateTime DateConvert(string value)
        {
            return DateConvert(value, false);
        }

        /// <summary>
        /// Converts a date of the item's XML (yyyyMMddTHHmmssZ or yyyy-MM-ddTHH:mm:ss.fffZ).
        /// </summary>
        /// <param name="value">date text</param>
        /// <param name="universal">true if a date without 'Z' is in UTC too, false if it is local time</param>
        /// <returns>the date, in UTC when the text is</returns>
        public static DateTime DateConvert(string value, bool universal)
        {
            string text = value.Trim();
            // A trailing Z, or universal set to true, makes the text count as UTC and keeps the
            // result in UTC (Kind Utc); otherwise AssumeLocal yields a local time with Kind Local
            // and no conversion.
            DateTimeStyles styles = (universal || text.EndsWith("Z", StringComparison.OrdinalIgnoreCase))
                ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal
                : DateTimeStyles.AssumeLocal;

            DateTime result;
            if (DateTime.TryParseExact(text, c_dateFormats, CultureInfo.InvariantCulture, styles, out result))
            {
                return result;
            }
            // When no listed format matches, a general invariant-culture parse is tried, and it
            // throws FormatException on text it cannot read; a null value already throws at Trim.
            return DateTime.Parse(text, CultureInfo.InvariantCulture, styles);
        }

        /// <summary>
        /// Sets the custom properties that mark the item as synchronized (folder, entry id, fully downloaded).
        /// </summary>
        protected void SetCustomProperties(RDOMail oItem, Item item)
        {
            if (oItem == null)
            {
                Logger.Instance.WriteLog("Item not found, unable to set custom properties");
                return;
            }

            // Writes the same three markers as SetCustomPropertiesOOM, but through RDO; each
            // property is created, set and released by SetUserProperty, then one Save stores them
            // all.
            RDOUserProperties userProperties = oItem.UserProperties;
            try
            {
                SetUserProperty(userProperties, Item.OrigFolderEntryId, rdoUserPropertyType.olText, item.ParentFolder.OutlookId);
                SetUserProperty(userProperties, Item.OrigEntryId, rdoUserPropertyType.olText, oItem.EntryID);
                SetUserProperty(userProperties, Item.FullDownloaded, rdoUserPropertyType.olYesNo, item.FullyDownloaded);
                oItem.Save();
            }
            finally
            {
                if (userProperties != null && Marshal.IsComObject(userProperties))
                {
                    Marshal.ReleaseComObject(userProperties);
                    userProperties = null;
                }
            }
        }

        /// <summary>
        /// The property is released in finally even if setting Value or Printable throws; the
        /// exception then still reaches the caller.
        /// </summary>
        private static void SetUserProperty(RDOUserProperties userProperties, string name, rdoUserPropertyType type, object value)
        {
            RDOUserProperty property = userProperties.Add(name, type, Missing.Value, Missing.Value);
            try
            {
                property.Value = value;
                property.Printable = false;
            }
            finally
            {
                if (property != null && Marshal.IsComObject(property))
                {
                    Marshal.ReleaseComObject(property);
                    property = null;
                }
            }
        }

        /// <summary>
        /// Returns the shared temporary folder kept by TempFolderManager; releasing it is up to the
        /// caller.
        /// </summary>
        protected RDOFolder GetTempFolder()
        {
            return TempFolderManager.GetTempRDOFolder();
        }

        /// <summary>
        /// Finds a child node by its name (with or without prefix).
        /// </summary>
        protected XmlNode FindNode(XmlNode node, string name)
        {
            // Only direct children are searched, and the first child whose qualified or local name
            // equals name is returned, so a prefixed Body and a plain Body both match "Body"; null
            // when none match.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == name || child.LocalName == name)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Brings a date into the range Outlook accepts, without its time of day.
        /// </summary>
        protected DateTime SanitizeDateTime(DateTime value)
        {
            // Years above 4500 map to the first day of year 4500, and years below 1601 to the
            // first day of year 1601, so DateTime.MaxValue becomes the start of 4500; these
            // clamped values have Kind Unspecified.
            if (value.Year > 4500)
            {
                return new DateTime(4500, 1, 1);
            }
            if (value.Year < 1601)
            {
                return new DateTime(1601, 1, 1);
            }
            // Within range, only the time of day is dropped, and Kind is kept.
            return value.Date;
        }
    }
}
