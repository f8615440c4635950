/*
 * Reflects IMAP-style mail items into Outlook through the Outlook object model and reads them
 * back. Import writes the item's MIME file into the active folder (AddItem), then AddMail applies
 * read state, custom properties, flags and categories, saves, and moves the item. Export (GetItem)
 * filters out configuration and system message classes, writes the item's MIME to item.FileName
 * and reads its flags back. Flags move both ways as Item.Flags: GetItemFlagInternal builds them
 * from MAPI properties, while ChangeItemFlagInternal and DisplayItemFlags compare a baseline
 * against the desired Item and write only the properties that differ, saving only when something
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using MAPIAccess = Zaltavex.OutlookConnectorAddIn.Tools.MAPIAccess;
using PropTags = Zaltavex.OutlookConnectorAddIn.Tools.PropTags;
using System.Runtime.InteropServices;
using System.Text;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Forms;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.GarviTra.Extensions;
using Zaltavex.GarviTra.Parsers;

namespace Zaltavex.OutlookConnectorAddIn
{
    class MailItemManagerOOM : GenericItemManagerOOM
    {
        #region Static Constants
        /// <summary>
        /// Values of the last-verb property that GetItemFlagInternal maps to IsAnswered (102 and
        /// 103) and IsForwarded (104), and that AnalyzeFlagChanges writes back.
        /// </summary>
        static int EXCHIVERB_REPLYTOALL = 103;
        static int EXCHIVERB_REPLYTOSENDER = 102;
        static int EXCHIVERB_FORWARD = 104;
        #endregion

        #region Constructors

        public MailItemManagerOOM()
            : base()
        {
        }
        #endregion

        #region Private

        /// <summary>
        /// Items carrying the "X-ZaltaVex-IMIP-Type: Task" marker are rewritten in place before
        /// import. Their calendar REQUEST content type becomes text/plain and the
        /// alternative-representation preamble line is removed, so the imported part is no longer a
        /// text/calendar part. Files without the marker are left untouched.
        /// </summary>
        private void CorrectForTaskRequest(string filename)
        {
            if (File.ReadAllText(filename).Contains("X-ZaltaVex-IMIP-Type: Task"))
            {
                string filecontent = File.ReadAllText(filename);
                filecontent = filecontent.Replace("Content-Type: text/calendar; charset=\"utf-8\"; method=\"REQUEST\"", "Content-Type: text/plain; charset=\"utf-8\"; method=\"REQUEST\"");
                filecontent = filecontent.Replace("This is an alternative representation of a text/calendar MIME object\r\n\r\n", "");
                File.WriteAllText(filename, filecontent);
            }
        }

        /// <summary>
        /// Builds Item.Flags from three MAPI properties on the Outlook item and its UnRead state. A
        /// temporary Item is used only to turn the boolean flags into RawFlags, and it is disposed
        /// before returning.
        /// </summary>
        private Zaltavex.OutlookConnectorObjects.Objects.Item.Flags GetItemFlagInternal(OutlookItem mItem)
        {
            Item dummyMail = new Item
            {
            };
            Logger.Instance.WriteLog(LogLevel.DEBUG, string.Format("Getting internal flags"));
            // init
            double? flagStatus = 0;
            int? iconIndex = 0;
            int? lastVerb = 0;

            try
            {
                flagStatus = mItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81020005") as double?;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog("GetItemFlag Exception ->" + ex.Message + ex.StackTrace);
            }

            try
            {
                iconIndex = mItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10950003") as int?;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog("GetItemFlag Exception ->" + ex.Message + ex.StackTrace);
            }

            try
            {
                lastVerb = mItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10810003") as int?;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog("GetItemFlag Exception ->" + ex.Message + ex.StackTrace);
            }

            // Example: a last verb of 103 gives IsAnswered true and IsForwarded false, while 104
            // gives the reverse. Any other value, including 0, sets neither.
            dummyMail.IsAnswered = lastVerb == EXCHIVERB_REPLYTOSENDER || lastVerb == EXCHIVERB_REPLYTOALL;
            dummyMail.IsSeen = !mItem.UnRead;
            dummyMail.IsFlagged = iconIndex != 0;
            dummyMail.IsFlaggedAsCompleted = flagStatus == 1;
            dummyMail.IsForwarded = lastVerb == EXCHIVERB_FORWARD;

            Zaltavex.OutlookConnectorObjects.Objects.Item.Flags mailItemFlags = dummyMail.RawFlags;
            dummyMail.Dispose();
            return mailItemFlags;
        }

        /// <summary>
        /// Produces the tags hash for the item's current Outlook categories, using
        /// Item.CreatedTagsHash. ChangeItemFlag passes this hash to ChangeItemFlagInternal as the
        /// baseline for the categories comparison.
        /// </summary>
        private string GetItemTagsInternalOOM(OutlookItem oItem)
        {
            Item dummyMail = new Item();
            Logger.Instance.WriteLog(LogLevel.DEBUG, string.Format("Getting internal tags"));
            if (!string.IsNullOrEmpty(oItem.Categories))
            {
                dummyMail.OutlookTags = oItem.Categories;
            }
            else
            {
                dummyMail.OutlookTags = "";
            }

            string hash = dummyMail.CreatedTagsHash;
            dummyMail.Dispose();
            return hash;
        }

        /// <summary>
        /// Brings the Outlook item in line with item, the desired state. The baselines are rawFlags
        /// and tagsHash, which describe what Outlook is assumed to hold now. Property writes happen
        /// only for fields that differ from the baseline, and Save runs only if at least one write
        /// happened. The method returns false when there is no underlying Outlook item or when any
        /// step throws; otherwise it returns true, even when nothing needed changing. AddMail and
        /// DisplayItem pass Flags 0/None and an empty hash as the baseline, so every flag set on
        /// item is treated as a change.
        /// </summary>
        private bool ChangeItemFlagInternal(OutlookItem oItem, Item.Flags rawFlags, string tagsHash, Item item)
        {
            // fake item for flags
            bool result = false;
            if (oItem.OOMItem == null)
                return result;
            bool internalFlagChange = false;

            try
            {
                if (item.RawFlags != rawFlags)
                {
                    // The temporary Item turns the baseline rawFlags back into booleans so they
                    // can be compared field by field with item.
                    using (Item dummyMail = new Item())
                    {
                        dummyMail.RawFlags = rawFlags;
                        if (item.IsSeen != dummyMail.IsSeen)
                        {
                            oItem.UnRead = !item.IsSeen;
                            internalFlagChange = true;
                        }

                        int? lastVerb, iconIndex;

                        lastVerb = iconIndex = null;
                        // Works out the last-verb and icon values for answered or forwarded
                        // changes. Both stay null when neither changed.
                        AnalyzeFlagChanges(item, dummyMail, out lastVerb, out iconIndex);

                        if (item.IsFlagged != dummyMail.IsFlagged || item.IsFlaggedAsCompleted != dummyMail.IsFlaggedAsCompleted)
                        {
                            // Three flag states are written as one consistent group of five
                            // properties: not flagged, flagged but open, and flagged and
                            // completed. IsFlagged is checked first, so an unflagged item clears
                            // everything even if IsFlaggedAsCompleted is set.
                            if (!item.IsFlagged)
                            {
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10900003", OlFlagStatus.olNoFlag);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10950003", OlFlagIcon.olNoFlagIcon);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 0);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);

                            }
                            else if (!item.IsFlaggedAsCompleted)
                            {
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10900003", OlFlagStatus.olFlagMarked);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10950003", OlFlagIcon.olRedFlagIcon);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);
                            }
                            else
                            {
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10900003", OlFlagStatus.olFlagComplete);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10950003", OlFlagIcon.olNoFlagIcon);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", true);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 2);
                            }
                            internalFlagChange = true;

                        }

                        if (lastVerb != null)
                        {
                            oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10810003", lastVerb);
                            internalFlagChange = true;
                        }
                        if (iconIndex != null)
                        {
                            oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10800003", iconIndex);
                            internalFlagChange = true;
                        }
                    }
                }

                // Each server tag is registered through CategoryManager before Categories is
                // assigned, so the category list can contain every tag the item uses.
                if (item.CreatedTagsHash != tagsHash)
                {
                    foreach (string tag in item.Tags)
                    {
                        CategoryManager.AddCategoryFromServer(tag);
                    }
                    oItem.Categories = item.OutlookTags;
                    internalFlagChange = true;
                }

                // After saving, the item's modification and creation times are copied back from
                // Outlook, so the stored times match what Outlook now reports.
                if (internalFlagChange)
                {
                    oItem.Save();
                    item.LastModificationTime = oItem.LastModificationTime;
                    item.CreateTime = oItem.CreationTime;
                }
                result = true;
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("MailItem Manager - ChangeItemFlag", e);
            }

            return result;
        }

        /// <summary>
        /// Hands the flag update to the loader instead of writing it here. The current Outlook
        /// flags travel in SpecialData, and DisplayItemFlags casts SpecialData back to Item.Flags
        /// and uses it as its baseline, so the value stored here must be an Item.Flags.
        /// </summary>
        private bool ChangeItemFlag(Item mailItem, Item.Flags rawFlags)
        {
            bool result = false;
            try
            {
                mailItem.SpecialData = rawFlags;
                result = m_loader.DisplayItemFlagsInOutlook(mailItem);
            }
            catch (System.Exception e)
            {
                Logger.Instance.WriteException("ChangeItemFlagOOM", e);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Finishes an item that has just been imported. It sets the body placeholder, read state,
        /// received-by address and custom properties, saves, then applies flags and tags. INBOX
        /// items also go through SaveAs, and finally the item is moved to activeFolder. Failures in
        /// SaveAs or Move are logged and do not change the result, so true means the earlier steps
        /// succeeded.
        /// </summary>
        private bool AddMail(Item item, OutlookItem oItem, Microsoft.Office.Interop.Outlook.Folder activeFolder)
        {
            bool result = false;
            Logger.Instance.WriteLog(String.Format("Add mail uid={0} {1}, messageClass", item.Uid, item.FileName, oItem.MessageClass));
            try
            {
                // An item not yet fully downloaded gets a localized plain-text notice as its body
                // in place of its real content.
                if (!item.FullyDownloaded)
                {
                    oItem.Body = Zaltavex.Setup.Core.Localizer.Instance.GetText("MESSAGE_NOT_DOWNLOADED_YET");
                    oItem.BodyFormat = OlBodyFormat.olFormatPlain;
                }

                oItem.UnRead = !item.IsSeen;

                // The received-by address is set to the configured account email only for items
                // whose folder is not shared.
                if(item.ParentFolder.ShareType == ShareType.None)
                    MAPIAccess.SetProperty(oItem.MAPIOBJECT, PropTags.PR_RECEIVED_BY_EMAIL_ADDRESS_W ,ConnectorSettings.Instance.Email);

                // set the custom properties

                SetCustomPropertiesOOM(oItem, item);

                // The item is saved before the flag pass. That pass saves a second time only if it
                // actually changed flags or tags.
                oItem.Save();
                ChangeItemFlagInternal(oItem, 0, "", item);

                if (item.ParentFolder != null && item.ParentFolder.Name.Equals("INBOX"))
                {
                    try
                    {
                        // If SaveAs throws, a plain Save runs instead, so the item is still
                        // persisted.
                        oItem.SaveAs("", OlSaveAsType.olMSG);
                    }
                    catch(Exception e)
                    {
                        Logger.Instance.WriteLog(string.Format("Unable to save message with rules", e.Message));
                        oItem.Save();
                    }
                }

                try
                {
                    oItem.Move(activeFolder);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(string.Format("Unable to move message to active folder", ex.Message));
                }
                result = true;
            }
            catch (Exception e)
            {
                Logger.Instance.WriteLog("Could not Add Mail Item " + e.Message);
            }

            return result;
        }

        #endregion

        #region Internal & Private

        /// <summary>
        /// Converts differences in answered or forwarded state into a last-verb and icon pair, and
        /// leaves both null when neither differs. The forwarded check runs second and overrides the
        /// answered result. For example, if both become true, the answered branch is skipped
        /// because IsForwarded is true, and the forwarded branch sets 104 and 262. Clearing
        /// answered while the item is still forwarded, with forwarded unchanged, sets nothing.
        /// </summary>
        void AnalyzeFlagChanges(Item mailItem, Item dummyItem, out int? lastVerb, out int? iconIndex)
        {
            lastVerb = iconIndex = null;
            if (mailItem.IsAnswered != dummyItem.IsAnswered)
            {
                if (!mailItem.IsAnswered)
                {
                    if (!mailItem.IsForwarded)
                    {
                        iconIndex = 0; // icon no answer
                        lastVerb = 0;  // set none
                    }
                }
                else
                {
                    if (!mailItem.IsForwarded)
                    {
                        lastVerb = EXCHIVERB_REPLYTOSENDER;
                        iconIndex = 261;  // icon answer
                    }
                }
            }

            if (mailItem.IsForwarded != dummyItem.IsForwarded)
            {
                if (!mailItem.IsForwarded)
                {
                    lastVerb = 0;
                    iconIndex = 0;
                }
                else
                {
                    lastVerb = EXCHIVERB_FORWARD;
                    iconIndex = 262;  // icon forward
                }
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Exports an Outlook item into item. It returns false for filtered message classes, for
        /// items Outlook cannot open, when the MIME text is empty, and when any export step throws.
        /// On success it writes the MIME text to item.FileName and fills in the creation time and
        /// flags.
        /// </summary>
        public override bool GetItem(string entryID, Item item)
        {
            bool gotItem = false;
            OutlookItem oItem = new OutlookItem(entryID);
            if (oItem.OOMItem != null)
            {
                try
                {
                    Logger.Instance.WriteLog("Getting ->" + oItem.MessageClass + " " + oItem.Subject);

                    // Returning here still runs the finally block, so the Outlook item is disposed
                    // on these early exits as well.
                    switch (oItem.MessageClass.ToLowerInvariant())
                    {
                        case "ipm.configuration.conversationprefs":
                            return false;
                        case "ipm.configuration.rssrule":
                            return false;
                        case "ipm.configuration.tcprefs":
                            return false;
                        case "ipm.configuration.autocomplete":
                            return false;
                        case "ipm.microsoft.migrationstatus":
                            return false;
                        case "ipm.ruleorganizer":
                            return false;
                        case "ipm.message":
                            return false;
                        case "ipm.messagemanager":
                            return false;

                    }

                    // Any class under the ipm.configuration. prefix is skipped as well, not only
                    // the configuration classes listed above.
                    if (oItem.MessageClass.ToLowerInvariant().StartsWith("ipm.configuration."))
                        return false;

                    try
                    {
                        // FullyDownloaded is set first, ahead of the calls below that read item
                        // state.
                        item.FullyDownloaded = true;

                        m_loader.DisplayCustomPropertiesInOutlook(oItem.EntryID, item);
                        UpdateItemFeaturesOOM(item, oItem, !string.IsNullOrEmpty(item.EntryID));
                        string mime = MAPIAccess.GetItem(oItem.OOMItem);
                        if (string.IsNullOrEmpty(mime))
                        {
                            return false;
                        }
                        else
                        {
                            File.WriteAllText(item.FileName, mime);
                            item.CreateTime = CalendarConvert.ConvertFromAlternativeCalendar(oItem.ReceivedTime);
							// The minimal download request is made after the MIME file has been
							// written to item.FileName.
							item.RequestDownload(Zaltavex.OutlookConnectorDefs.Enums.ItemPart.Minimal);
                            item.RawFlags = this.GetItemFlagInternal(oItem);
                        }

                        gotItem = true;
                    }
                    catch (System.Exception e_upperpart)
                    {
                        Logger.Instance.WriteLog(e_upperpart.Message);
                    }

                }
                finally
                {
                    if (oItem.OOMItem != null)
                        oItem.Dispose();
                }
            }

            return gotItem;
        }

        /// <summary>
        /// Imports an item into the folder chosen by SetActiveFolder. An item that already has an
        /// EntryID is handed to the loader as an update of the existing Outlook item. Otherwise the
        /// MIME file is imported as a new PostItem and completed by AddMail. If AddMail fails, the
        /// new Outlook item is deleted, so a failed import leaves nothing in the folder.
        /// </summary>
        public override bool AddItem(Item item)
        {
            bool result = false;

            Microsoft.Office.Interop.Outlook.Folder activeFolder;

            if ((activeFolder = SetActiveFolder(item)) == null)
                return false;

            if (!string.IsNullOrEmpty(item.EntryID))
                return m_loader.DisplayItemInOutlook(item);

            // The task-request rewrite must come before MAPIAccess.AddItem, because that call
            // imports the file from disk.
            CorrectForTaskRequest(item.FileName);

            try
            {
                Logger.Instance.WriteLog("Add item: MailItem");
                Microsoft.Office.Interop.Outlook.PostItem postItem = (Microsoft.Office.Interop.Outlook.PostItem)MAPIAccess.AddItem(activeFolder, item.FileName);
                OutlookItem oItem = new OutlookItem(postItem);
                if (oItem.OOMItem == null)
                {
                    Logger.Instance.WriteLog(string.Format("Could not Import MIME to Mail Item: {0}!", item.FileName));
                    return false;
                }

                result = AddMail(item, oItem, activeFolder);

                try
                {
                    if (result)
                        UpdateItemFeaturesOOM(item, oItem, false);
                    else
                    {
                        oItem.Delete();
                    }
                }
                finally
                {
                    // The wrapper and the raw PostItem are released separately, whether the import
                    // succeeded or failed.
                    if (oItem.OOMItem != null)
                        oItem.Dispose();
                    if (postItem != null && Marshal.IsComObject(postItem))
                    {
                        Marshal.ReleaseComObject(postItem);
                        postItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("MailItem Manager - AddItem", ex);
            }
            return result;
        }

        /// <summary>
        /// Builds a change-detection string from the HTML body followed by "FileName-Size" for each
        /// attachment. For example, one attachment named a.pdf of 2048 bytes appends "a.pdf-2048".
        /// The string is passed through Conversions.EncryptMd5. An attachment that throws is logged
        /// and left out, so it does not contribute to the checksum.
        /// </summary>
        public override string GetItemChecksum(OutlookItem oItem)
        {
            Logger.Instance.WriteLog("Getting MailItem checksum");
            StringBuilder checksumString = new StringBuilder();
            checksumString.Append(oItem.HTMLBody);
            Attachments attachments = oItem.Attachments;
            try
            {
                if (attachments != null)
                {
                    Logger.Instance.WriteLog(string.Format("Found attachments: {0}", attachments.Count));
                    foreach (Attachment attachment in attachments)
                    {
                        try
                        {
                            checksumString.Append(string.Format("{0}-{1}", attachment.FileName, attachment.Size));
                        }
                        catch (System.Exception oom)
                        {
                            Logger.Instance.WriteLog(LogLevel.ERROR, string.Format("[Source item failure] Incorrect attachment - attachment recorded but its data is missing in body: {0}", oom.Message));
                        }
                        finally
                        {
                            // Each attachment COM object is released inside the loop, as soon as
                            // it has been read.
                            if (attachment != null && Marshal.IsComObject(attachment))
                                Marshal.ReleaseComObject(attachment);
                        }
                    }
                }
                else
                    Logger.Instance.WriteLog("There are no attachments");
            }
            finally
            {
                if (attachments != null && Marshal.IsComObject(attachments))
                {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }
            return Conversions.EncryptMd5(checksumString.ToString());
        }

        /// <summary>
        /// Applies mailItem's flags to the Outlook item identified by its EntryID. The current
        /// Outlook flags and tags hash are read first. If the answered and forwarded states already
        /// match, the update goes through the loader path, whose DisplayItemFlags writes no
        /// last-verb or icon properties. Otherwise ChangeItemFlagInternal is used, because it also
        /// writes those verb properties. Items without an EntryID return false.
        /// </summary>
        public override bool ChangeItemFlag(Item mailItem)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(mailItem.EntryID))
            {
                try
                {
                    var oItem = new OutlookItem(mailItem.EntryID);
                    Logger.Instance.WriteLog(string.Format("Change item flag {0}", oItem.MessageClass));

                    try
                    {
                        var itemFlags = GetItemFlagInternal(oItem);
                        var currentTags = GetItemTagsInternalOOM(oItem);
                        Item dummyItem = new Item();
                        dummyItem.RawFlags = itemFlags;
                        if(dummyItem.IsForwarded == mailItem.IsForwarded  && dummyItem.IsAnswered == mailItem.IsAnswered)
                        {
                            Logger.Instance.WriteLog(string.Format("ITEM_RECOGNITION {0}",oItem.MessageClass));
                            result = ChangeItemFlag(mailItem, itemFlags); 

                        }
                        else { 
                            result = ChangeItemFlagInternal(oItem, itemFlags, currentTags, mailItem);
                        }
                        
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
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("MailItem Manager - ChangeItemFlag", ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Item.Flags value as a number, widened to long.
        /// </summary>
        public override long GetItemFlag(OutlookItem oItem)
        {
            Item.Flags flags = this.GetItemFlagInternal(oItem);
            return (int)flags;
        }

        /// <summary>
        /// Drafts and Outbox items get only SetCustomPropertiesOOM. Every other item gets three
        /// user properties: the active folder's EntryID, its own EntryID, and the FullyDownloaded
        /// state. The active folder is released in the finally block; "Unable to set custom
        /// properties" is logged only when the item has no UserProperties collection.
        /// </summary>
        public override void DisplayCustomPropertiesInOutlook(string entryId, Item item)
        {
            Logger.Instance.WriteLog(string.Format("Setting custom properties {0}", entryId));
            if(item != null
                && item.ParentFolder != null
                && (item.ParentFolder.DefaultFolderType == DefaultFolderType.DRAFTS || item.ParentFolder.DefaultFolderType == DefaultFolderType.OUTBOX))
            {
                SetCustomPropertiesOOM(new OutlookItem(entryId), item);
                return;
            }

            OutlookItem item_oom = new OutlookItem(entryId);
            Microsoft.Office.Interop.Outlook.Folder activeFolder = null;
            try
            {
                if (item_oom.OOMItem == null)
                {
                    Logger.Instance.WriteLog("Mail not found, unable to set custom properties");
                    return;
                }
                activeFolder = SetActiveFolder(item);

                var userProperties = item_oom.UserProperties;
                if(userProperties != null)
                {
                    UserProperty customProperty = item_oom.UserProperties.Add("origFolderEntryId", OlUserPropertyType.olText, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    customProperty.Value = activeFolder.EntryID;
                    item_oom.UserProperty = customProperty;
					customProperty = item_oom.UserProperties.Add("origEntryId", OlUserPropertyType.olText, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    customProperty.Value = item_oom.EntryID;
                    item_oom.UserProperty = customProperty;
                    customProperty = item_oom.UserProperties.Add("fullyDownloaded", OlUserPropertyType.olYesNo, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    customProperty.Value = item.FullyDownloaded;
                    item_oom.UserProperty = customProperty;
                    return;
                }
                Logger.Instance.WriteLog("Unable to set custom properties");
            }
            finally
            {
                if (activeFolder != null && Marshal.IsComObject(activeFolder))
                {
                    Marshal.ReleaseComObject(activeFolder);
                    activeFolder = null;
                }
            }
        }

        /// <summary>
        /// Loader-side counterpart of ChangeItemFlag. The baseline flags come from SpecialData and
        /// the baseline tags come from the item's current Outlook categories. It writes read state,
        /// the three-state flag group and categories only where they differ, and saves only when
        /// something changed. Answered and forwarded state are not written here. It returns false
        /// if anything throws.
        /// </summary>
        public override bool DisplayItemFlags(Item mailItem, object myItem)
        {
            bool result = false;

            try
            {
                OutlookItem oItem = new OutlookItem(myItem);
                if (oItem.OOMItem != null)
                {
                    try{
                        // fake item for flags
                        var rawFlags = (Item.Flags)mailItem.SpecialData;
                        Item dummyMail = new Item();
                        dummyMail.RawFlags = rawFlags;
                        dummyMail.OutlookTags = oItem.Categories;
                        bool internalFlagChange = false;
                        if (mailItem.IsSeen != dummyMail.IsSeen)
                        {
                            oItem.UnRead = !mailItem.IsSeen;
                            internalFlagChange = true;
                        }

                        if (mailItem.IsFlagged != dummyMail.IsFlagged || mailItem.IsFlaggedAsCompleted != dummyMail.IsFlaggedAsCompleted)
                        {
                            if (!mailItem.IsFlagged)
                            {
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10900003", OlFlagStatus.olNoFlag);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10950003", OlFlagIcon.olNoFlagIcon);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 0);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);
                                
                            } else if ( !mailItem.IsFlaggedAsCompleted)
                            {
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10900003", OlFlagStatus.olFlagMarked);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10950003", OlFlagIcon.olRedFlagIcon);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);
                                
                            }
                            else
                            {
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10900003", OlFlagStatus.olFlagComplete);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10950003", OlFlagIcon.olNoFlagIcon);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", true);
                                oItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 2);
                            }
                            internalFlagChange = true;

                        }

                        if (mailItem.CreatedTagsHash != dummyMail.CreatedTagsHash)
                        {
                            foreach (string tag in mailItem.Tags)
                            {
                                Zaltavex.OutlookConnectorAddIn.Sessions.CategoryManager.AddCategoryFromServer(tag);
                            }
                            oItem.Categories = mailItem.OutlookTags;
                            internalFlagChange = true;
                        }

                        if (internalFlagChange)
                        {
                            oItem.Save();
                            // Only the modification time is copied back here; unlike
                            // ChangeItemFlagInternal, the creation time is not updated.
                            mailItem.LastModificationTime = oItem.LastModificationTime;
                            
                        }
                        result = true;
                    }
                    finally
                    {
                        if (oItem.OOMItem != null)
                            oItem.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("DisplayItemFlags", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Rewrites an existing Outlook mail item from mailItem's MIME file, keeping its
        /// recipients. The recipients' names and types are captured and all of them removed before
        /// MAPIAccess.UpdateItem. After the update the item is saved, custom properties, flags
        /// (from a None baseline) and features are applied, the recipients are re-added with their
        /// original types, and the item is closed with save.
        /// </summary>
        public override bool DisplayItem(Item mailItem, object oItem)
        {
            bool result = false;
            if (String.IsNullOrEmpty(mailItem.EntryID))
                return result;

            List<KeyValuePair<string, int>> recipients = new List<KeyValuePair<string, int>>();
            var item = (MailItem)oItem;
            foreach (Recipient rec in item.Recipients)
            {
                recipients.Add(new KeyValuePair<string, int>(rec.Name, rec.Type));
                Marshal.ReleaseComObject(rec);
            }
            // Removal runs from Count down to 1 because Recipients indexes start at 1 and shift
            // after each removal. Counting down keeps every remaining index valid.
            for (int i = item.Recipients.Count; i > 0; i--)
                item.Recipients.Remove(i);

            if (!MAPIAccess.UpdateItem(item, mailItem.FileName)) return false;
            OutlookItem origItem = null;
            try
            {
                item.Save();

                origItem = new OutlookItem(item);

                SetCustomPropertiesOOM(origItem, mailItem);

                this.ChangeItemFlagInternal(origItem, OutlookConnectorObjects.Objects.Item.Flags.None, "", mailItem);

                this.UpdateItemFeaturesOOM(mailItem, origItem, true);

                // Each recipient is re-added by its captured name and given back its original
                // type, such as To or CC.
                foreach (var rec in recipients)
                {
                    var newRec = item.Recipients.Add(rec.Key);
                    newRec.Type = rec.Value;
                    Marshal.ReleaseComObject(newRec);
                }

                origItem.Close(OlInspectorClose.olSave);
                result = true;
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("MailItem Manager - DisplayItem", e);
                return false;
            }
            finally
            {
                if (item != null && Marshal.IsComObject(item))
                {
                    Marshal.ReleaseComObject(item);
                    item = null;
                }
                if (origItem != null && origItem.OOMItem != null)
                    origItem.Dispose();
            }

            return true;
        }
        #endregion

    }
}
