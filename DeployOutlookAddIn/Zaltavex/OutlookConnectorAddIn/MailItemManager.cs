/*
 * Moves e-mail between the sync engine's Item objects and the Outlook store, mostly through
 * Redemption RDO objects and in places through the Outlook object model. Downloads go through
 * GetItem, which exports a store message as an RFC822 file at item.FileName and reads its flags.
 * Uploads go through AddItem and AddMail, which import that file into a new message in the active
 * folder and then apply read state, custom properties, flags, tags and task-request fixes in that
 * order. Flag changes go through ChangeItemFlag, which either writes with Redemption or hands the
 * current flags to the loader in SpecialData, the field DisplayItemFlags reads back. DisplayItem
 * rebuilds an existing Outlook message from a re-downloaded file by way of a scratch copy in the
 * temp folder. Most methods release the COM references they obtain with Marshal.ReleaseComObject
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Parsers;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Redemption;
using Setup.Core;
using Other = Zaltavex.GarviTra.Other;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using UserProperty = Microsoft.Office.Interop.Outlook.UserProperty;
using OlFlagStatus = Microsoft.Office.Interop.Outlook.OlFlagStatus;
using OlFlagIcon = Microsoft.Office.Interop.Outlook.OlFlagIcon;

namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Handles e-mails for syncing process.
    /// </summary>
    internal class MailItemManager : GenericItemManager
    {
        /// <summary>
        /// Reply all exchange verb.
        /// </summary>
        private static int EXCHIVERB_REPLYTOALL = 103;

        /// <summary>
        /// Reply to sender exchange verb.
        /// </summary>
        private static int EXCHIVERB_REPLYTOSENDER = 102;

        /// <summary>
        /// Forward exchange verb.
        /// </summary>
        private static int EXCHIVERB_FORWARD = 104;

        /// <summary>
        /// Return receipt flag.
        /// </summary>
        private static int MSGFLAG_RN_PENDING = 256;

        /// <summary>
        /// Not return receipt flag.
        /// </summary>
        private static int MSGFLAG_NRN_PENDING = 512;

        /// <summary>
        /// Initializes a new instance of the <see cref="MailItemManager" /> class.
        /// </summary>
        /// <param name="loader">loader interface</param>
        /// <param name="folderManager">folder manager object</param>
        /// <param name="itemManager">Parent item manager</param>
        public MailItemManager(ILoader loader, FolderManager folderManager, ItemManager itemManager)
            : base(loader, folderManager, itemManager)
        {
        }

        /// <summary>
        /// Get item.
        /// </summary>
        /// <param name="entryID">outlook entry id</param>
        /// <param name="item">item object</param>
        /// <returns>true if everything is ok</returns>
        public override bool GetItem(string entryID, Item item)
        {
            // Returns true only after the message has been written to item.FileName and its flags
            // read. A missing message, a skipped message class or an exception during export gives
            // false; the exception is logged and not rethrown.
            bool retVal = false;

            // Get message from source folder by entryID.
            RDOMail myMail = m_parentItemManager.GetMessageFromID(entryID);
            // GetMessageFromID can return null for an entry ID that does not resolve; nothing is
            // exported then and false is returned.
            if (myMail != null)
            {
                try
                {
                    Logger.Instance.WriteLog("Getting ->" + myMail.MessageClass + " " + myMail.Subject);
                    // The class is lower-cased before matching, so "IPM.Message" and "ipm.message"
                    // take the same case; messages of these classes are never exported.
                    switch (myMail.MessageClass.ToLowerInvariant())
                    {
                        case "ipm.configuration.conversationprefs":
                        case "ipm.configuration.rssrule":
                        case "ipm.configuration.tcprefs":
                        case "ipm.configuration.autocomplete":
                        case "ipm.microsoft.migrationstatus":
                        case "ipm.ruleorganizer":
                        case "ipm.message":
                        case "ipm.messagemanager":
                            return false;
                    }

                    // Any other class under the configuration prefix is skipped too: for example
                    // "IPM.Configuration.Example" lower-cases to a match and the method returns
                    // false.
                    if (myMail.MessageClass.ToLowerInvariant().StartsWith("ipm.configuration."))
                    {
                        return retVal;
                    }

                    try
                    {
                        // FullyDownloaded is set before the next call because the object-model
                        // branch of DisplayCustomPropertiesInOutlook copies item.FullyDownloaded
                        // into the message's fullyDownloaded user property.
                        item.FullyDownloaded = true;
                        // Goes through m_loader with the message's own entry ID rather than
                        // calling this class's method directly; item supplies the parent folder
                        // that decides which branch that method takes.
                        m_loader.DisplayCustomPropertiesInOutlook(myMail.EntryID, item);

                        // Update item features.
                        UpdateItemFeatures(item, myMail, !string.IsNullOrEmpty(item.EntryID));

                        // Exports headers, body and attachments as an RFC822 file at
                        // item.FileName; AddMail and DisplayItem later import the same file with
                        // the same format constant, so the two sides must stay in step.
                        myMail.SaveAs(item.FileName, (int)rdoSaveAsType.olRFC822);

                        // Update CreateTime after SaveAs, as it changes the CreateTime and we have no control over the process.
                        item.CreateTime = CalendarConvert.ConvertFromAlternativeCalendar(myMail.ReceivedTime);

                        item.RequestDownload(ItemPart.Static);
                        // RawFlags packs the answered, forwarded, seen, flagged and completed
                        // states read from the message, the same encoding ChangeItemFlag later
                        // compares against.
                        item.RawFlags = this.GetItemFlagInternal(myMail);
                        retVal = true;
                    }
                    catch (Exception e)
                    {
                        // Any failure in the export steps is logged and leaves retVal false; the
                        // finally block below still releases the message.
                        Logger.Instance.WriteLog(e.Message);
                    }
                }
                finally
                {
                    // Releasing the runtime-callable wrapper drops this method's COM reference to
                    // the Redemption message instead of leaving it for garbage collection.
                    if (myMail != null)
                    {
                        if (Marshal.IsComObject(myMail))
                        {
                            Marshal.ReleaseComObject(myMail);
                            myMail = null;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Add item.
        /// </summary>
        /// <param name="item">item object</param>
        /// <returns>true if everything is ok</returns>
        public override bool AddItem(Item item)
        {
            // Returns true when an existing message was handed to the loader's display path or a
            // new message was created and filled; exceptions from any step are logged and give
            // false.
            bool retVal = false;
            // SetActiveFolder yields the folder the item belongs in; without one there is nowhere
            // to create a message, so the method returns at once.
            RDOFolder destFolder = this.SetActiveFolder(item);
            if (destFolder == null)
            {
                return false;
            }

            try
            {
                // An existing entry ID means the message already lives in the store, so only the
                // loader's display path runs and no new message is created.
                if (!string.IsNullOrEmpty(item.EntryID))
                {
                    // If item entry id is NOT empty -> means item forwarded or delegated -> only change folder
                    retVal = m_loader.DisplayItemInOutlook(item);
                }
                else
                {
                    //// ADD A NEW ITEM
                    RDOMail myMail = destFolder.Items.Add(rdoItemType.olPostItem);
                    // The new post item is filled by AddMail from the RFC822 file; this log
                    // records its class before that import replaces the content.
                    Logger.Instance.WriteLog($"Add item, olPostItem: {myMail.MessageClass}");

                    try
                    {
                        // When read receipts are not handled, both pending bits are preset in the
                        // MAPI property at that tag before the import: 256 | 512 gives 768.
                        if(!ConnectorSettings.Instance.ReadReceiptHandle)
                        { 
                            myMail.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0E070003", MSGFLAG_RN_PENDING | MSGFLAG_NRN_PENDING);
                        }

                        // AddMail imports the file, saves the message and applies read state,
                        // custom properties, flags and task fixes; it returns false only when an
                        // exception escapes its outer try block.
                        retVal = AddMail(item, myMail, true);

                        if (retVal)
                        {
                            // The third argument is false here, the value GetItem passes for items
                            // that had no entry ID.
                            this.UpdateItemFeatures(item, myMail, false);
                        }
                        else
                        {
                            // A message that failed to fill is deleted so no half-built item stays
                            // in the destination folder.
                            myMail.Delete();
                        }
                    }
                    finally
                    {
                        // The new message's wrapper is released whether AddMail succeeded or the
                        // message was just deleted.
                        if (myMail != null)
                        {
                            if (Marshal.IsComObject(myMail))
                            {
                                Marshal.ReleaseComObject(myMail);
                                myMail = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the loader, from AddMail or from Delete end here; retVal keeps
                // whatever value it had, which is false unless it was set before the failure.
                Logger.Instance.WriteException("MailItem Manager - AddItem", e);
            }

            return retVal;
        }

        /// <summary>
        /// Get calculated checksum.
        /// </summary>
        /// <param name="oItem">outlook item</param>
        /// <returns>hash</returns>
        public override string GetItemChecksum(RDOMail oItem)
        {
            // Builds one string from the HTML body followed by "FileName-FileSize" for each
            // attachment and hashes it, so a change to the body or to any attachment's name or
            // size changes the result. Example: body "<p>Hi</p>" with one attachment "a.pdf" of
            // 1200 bytes hashes the string "<p>Hi</p>a.pdf-1200".
            Logger.Instance.WriteLog("Getting item checksum");
            StringBuilder content = new StringBuilder();
            content.Append(oItem.HTMLBody);

            // Evaluate all attachments
            RDOAttachments atts = oItem.Attachments;
            try
            {
                // With no Attachments collection only the HTML body goes into the hash.
                if (atts != null)
                {
                    int nCount = 0;
                    try
                    {
                        // A failure while counting is logged and rethrown, so no checksum is
                        // produced; the outer finally still releases the collection.
                        nCount = this.CountAttachments(atts);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteLog($"Detailed error: {ex.Message}");
                        throw ex;
                    }

                    Logger.Instance.WriteLog($"Found attachments: {nCount}");
                    // Redemption collections are 1-based, so the index runs from 1 to nCount
                    // inclusive; a count of 0 skips the loop.
                    for (int i = 1; i <= nCount; i++)
                    {
                        RDOAttachment att = atts.Item(i);
                        try
                        {
                            // No separator is placed between entries: attachments "a"/1 and "b"/2
                            // append as "a-1b-2".
                            content.Append(String.Format("{0}-{1}", att.FileName, att.FileSize));
                        }
                        catch (Exception exception)
                        {
                            // An attachment whose name or size cannot be read is logged and left
                            // out of the string, so a checksum is still computed from the body and
                            // the other attachments.
                            Logger.Instance.WriteLog(
                                LogLevel.Patch,
                                "[Source item failure] Incorrect attachment - attachment recorded but its data is missing in body: " + exception.Message
                                );
                        }
                        finally
                        {
                            // Each attachment wrapper is released inside the loop, so references
                            // do not pile up on messages with many attachments.
                            if (att != null)
                            {
                                if (Marshal.IsComObject(att))
                                {
                                    Marshal.ReleaseComObject(att);
                                    att = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Logger.Instance.WriteLog("There are no attachments");
                }
            }
            finally
            {
                if (atts != null)
                {
                    if (Marshal.IsComObject(atts))
                    {
                        Marshal.ReleaseComObject(atts);
                        atts = null;
                    }
                }
            }

            // The built string is hashed with Conversions.EncryptMd5 and that value is returned.
            return Conversions.EncryptMd5(content.ToString());
        }

        /// <summary>
        /// Get internal flags from outlook item
        /// </summary>
        /// <param name="oItem">outlook item</param>
        /// <returns>item flags</returns>
        private OutlookConnectorObjects.Objects.Item.Flags GetItemFlagInternal(RDOMail oItem)
        {
            // A throwaway Item is used only to turn the five booleans below into its packed
            // RawFlags value; it is disposed before the method returns.
            OutlookConnectorObjects.Objects.Item dummyItem = new Item(null);
            Logger.Instance.WriteLog(LogLevel.Details, $"Getting internal flags");

            // Both start at 0 so that, if GetProps throws, no verb constant matches and the
            // message counts as neither answered nor forwarded.
            int? iconIndex = 0;
            int? lastVerb = 0;
            try
            {
                string[] propsVerb = {
                            "http://schemas.microsoft.com/mapi/proptag/0x10800003",
                            "http://schemas.microsoft.com/mapi/proptag/0x10810003" };
                // Both properties are fetched in one GetProps call; the values come back in the
                // order of propsVerb, so index 0 is the icon index and index 1 the last verb.
                Array propertiesVerb = oItem.GetProps(propsVerb);

                // "as int?" yields null for a missing or non-integer value, and null never equals
                // a verb constant, so such a message is treated as unanswered and unforwarded.
                iconIndex = propertiesVerb.GetValue(0) as int?;
                lastVerb = propertiesVerb.GetValue(1) as int?;
            }
            catch (Exception exception)
            {
                Logger.Instance.WriteLog("GetItemFlag Exception ->" + exception.Message + exception.StackTrace);
            }

            // Only reply-to-sender (102) and reply-all (103) count as answered; forward (104) sets
            // IsForwarded instead. Example: a last verb of 103 gives IsAnswered true and
            // IsForwarded false.
            dummyItem.IsAnswered = lastVerb == EXCHIVERB_REPLYTOSENDER || lastVerb == EXCHIVERB_REPLYTOALL;
            dummyItem.IsSeen = !oItem.UnRead;
            // Any flag status other than "no flag" counts as flagged, so a completed flag sets
            // both IsFlagged and IsFlaggedAsCompleted.
            dummyItem.IsFlagged = oItem.FlagStatus != (int)OlFlagStatus.olNoFlag;
            dummyItem.IsFlaggedAsCompleted = oItem.FlagStatus == (int)OlFlagStatus.olFlagComplete;
            dummyItem.IsForwarded = lastVerb == EXCHIVERB_FORWARD;

            // The packed value is read out before Dispose so it survives the throwaway item.
            OutlookConnectorObjects.Objects.Item.Flags flags = dummyItem.RawFlags;
            dummyItem.Dispose();
            return flags;
        }

        /// <summary>
        /// Get internal tags from outlook item
        /// </summary>
        /// <param name="oItem">outlook item</param>
        /// <returns>tags hash</returns>
        private string GetItemTagsInternal(RDOMail oItem)
        {
            // Produces the tag hash through the same CreatedTagsHash property that
            // ChangeItemFlagInternal reads on the server item, so the two strings can be compared
            // directly.
            OutlookConnectorObjects.Objects.Item dummyItem = new Item(null);
            Logger.Instance.WriteLog(LogLevel.Details, $"Getting internal tags");

            // Null and empty Categories both become "", so a message without categories hashes
            // like one with an explicitly empty list.
            if (!string.IsNullOrEmpty(oItem.Categories))
            {
                dummyItem.OutlookTags = oItem.Categories;
            }
            else
            {
                dummyItem.OutlookTags = "";
            }

            string tagsHash = dummyItem.CreatedTagsHash;

            dummyItem.Dispose();
            return tagsHash;
        }
        
        /// <summary>
        /// Get item flags for item
        /// </summary>
        /// <param name="oItem">outlook item</param>
        /// <returns>flag</returns>
        public override long GetItemFlag(RDOMail oItem)
        {
            // Same flags as GetItemFlagInternal, cast through int to the long the base signature
            // returns.
            OutlookConnectorObjects.Objects.Item.Flags flags = this.GetItemFlagInternal(oItem);
            return (int)flags;
        }

        /// <summary>
        /// Display custom properties in outlook - used in get item part for items not created by outlook
        /// </summary>
        /// <param name="entryId">outlook item entry id</param>
        /// <param name="item">item object</param>
        public override void DisplayCustomPropertiesInOutlook(string entryId, Item item)
        {
            // Two routes: messages in Sent Items or Drafts go through SetCustomProperties on the
            // Redemption message; all others, including a null item or a null parent folder, get
            // three user properties through the Outlook object model.
            Logger.Instance.WriteLog($"Setting custom properties {entryId}");

            // The null checks come first, so a null item or a folder-less item falls to the
            // object-model branch instead of throwing here.
            if (item != null && item.ParentFolder != null && (item.ParentFolder.DefaultFolderType == DefaultFolderType.SentItems || item.ParentFolder.DefaultFolderType == DefaultFolderType.Drafts))
            {
                this.SetCustomProperties(m_parentItemManager.GetMessageFromID(entryId), item);
            }
            else
            {
                // Object-model view of the same message; it may be null, in which case the
                // properties are not set and only a log line is written.
                MailItem mailItemOutlook = m_parentItemManager.GetMessageFromIDOOM(entryId);

                UserProperty mProperty;
                // The destination folder's entry ID is what gets stored as origFolderEntryId
                // below.
                RDOFolder destFolder = this.SetActiveFolder(item);
                try
                {
                    if (mailItemOutlook != null)
                    {
                        Microsoft.Office.Interop.Outlook.UserProperties mailItemUserProperties = mailItemOutlook.UserProperties;
                        if (mailItemUserProperties != null)
                        {
                            // Optional arguments are passed as Missing.Value; the three properties
                            // record the destination folder, the message's own entry ID and
                            // whether the full content was downloaded.
                            mProperty = mailItemUserProperties.Add("origFolderEntryId", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                            mProperty.Value = destFolder.EntryID;

                            mProperty = mailItemUserProperties.Add("origEntryId", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                            mProperty.Value = mailItemOutlook.EntryID;

                            mProperty = mailItemUserProperties.Add("fullyDownloaded", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olYesNo, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                            // DisplayItem later looks up fullyDownloaded by name, so the property
                            // name here and there must stay identical.
                            mProperty.Value = item.FullyDownloaded;

                            // A single Save persists all three properties.
                            mailItemOutlook.Save();
                        }
                        else
                        {
                            Logger.Instance.WriteLog("Unable to set custom properties");
                        }
                    }
                    else
                    {
                        Logger.Instance.WriteLog("Mail not found, unable to set custom properties");
                    }
                }
                finally
                {
                    // Only the object-model item is released here; destFolder is not touched by
                    // this block.
                    if (mailItemOutlook != null)
                    {
                        if (Marshal.IsComObject(mailItemOutlook))
                        {
                            Logger.Instance.WriteLog("Disposing resources in custom properties");
                            Marshal.ReleaseComObject(mailItemOutlook);
                            mailItemOutlook = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Change item flag inside OOM only
        /// </summary>
        /// <param name="mailItem">item object</param>
        /// <param name="rawFlags">current flags of the outlook item</param>
        /// <returns>true if success</returns>
        private bool ChangeItemFlagOOM(OutlookConnectorObjects.Objects.Item mailItem, OutlookConnectorObjects.Objects.Item.Flags rawFlags)
        {
            // Puts the current flags into SpecialData and hands the item to the loader;
            // DisplayItemFlags in this class casts SpecialData back to Flags as the state to
            // compare against. The loader's result is returned, and an exception gives false.
            bool retVal = false;
            try
            {
                mailItem.SpecialData = rawFlags;
                retVal = m_loader.DisplayItemFlagsInOutlook(mailItem);
            }
            catch (System.Exception e)
            {
                Logger.Instance.WriteException("ChangeItemFlagOOM", e);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Change item flag internally
        /// </summary>
        /// <param name="oItem">outlook item</param>
        /// <param name="rawFlags">current flags of the outlook item</param>
        /// <param name="tagsHash">current tags hash of the outlook item</param>
        /// <param name="mailItem">item object</param>
        /// <returns>true if success</returns>
        private bool ChangeItemFlagInternal(RDOMail oItem, OutlookConnectorObjects.Objects.Item.Flags rawFlags, string tagsHash, OutlookConnectorObjects.Objects.Item mailItem)
        {
            // Writes the wanted state held by mailItem onto oItem with Redemption, where rawFlags
            // and tagsHash describe oItem's current state, and saves only when something changed.
            // Returns false for a null oItem or an exception, and true otherwise.
            bool retVal = false;
            if (oItem == null)
            {
                return retVal;
            }

            bool changeProps = false;

            try
            {
                // Flag properties are touched only when the packed values differ; tags are checked
                // separately below, so a change in tags alone is still applied.
                if (mailItem.RawFlags != rawFlags)
                {
                    using (OutlookConnectorObjects.Objects.Item dummyItem = new Item(null))
                    {
                        // dummyItem decodes the current packed flags into booleans so each one can
                        // be compared with mailItem's.
                        dummyItem.RawFlags = rawFlags;

                        if (mailItem.IsSeen != dummyItem.IsSeen)
                        {
                            // UnRead is the inverse of IsSeen, so a seen item is written as not
                            // unread.
                            oItem.UnRead = !mailItem.IsSeen;
                            changeProps = true;
                        }

                        int? lastVerb = null;
                        int? iconIndex = null;
                        // Decides the last-verb and icon-index writes; null for either means that
                        // property is left as it is.
                        this.AnalyzeFlagChanges(mailItem, dummyItem, out lastVerb, out iconIndex);

                        // Three outcomes: no flag, flagged with a red icon, or completed with no
                        // icon. Each writes the same three MAPI properties with values for that
                        // state, so those values have to change together with FlagStatus and
                        // FlagIcon. Example: IsFlagged and IsFlaggedAsCompleted both true take the
                        // last branch and write 1, true and 2.
                        if (mailItem.IsFlagged != dummyItem.IsFlagged || mailItem.IsFlaggedAsCompleted != dummyItem.IsFlaggedAsCompleted)
                        {
                            // Remove flag.
                            if (!mailItem.IsFlagged)
                            {
                                oItem.FlagStatus = (int)OlFlagStatus.olNoFlag;
                                oItem.FlagIcon = (int)OlFlagIcon.olNoFlagIcon;
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 0);
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);
                            }
                            else if (!mailItem.IsFlaggedAsCompleted)

                            // Add flag.
                            {
                                oItem.FlagStatus = (int)OlFlagStatus.olFlagMarked;
                                oItem.FlagIcon = (int)OlFlagIcon.olRedFlagIcon;
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);
                            }
                            else
                            {
                                // Add as completed.
                                oItem.FlagStatus = (int)OlFlagStatus.olFlagComplete;
                                oItem.FlagIcon = (int)OlFlagIcon.olNoFlagIcon;
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", true);
                                oItem.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 2);
                            }

                            changeProps = true;
                        }

                        if (lastVerb != null)
                        {
                            // Written by numeric tag; these are the same two properties
                            // GetItemFlagInternal reads by URL, 0x10810003 into lastVerb and
                            // 0x10800003 into iconIndex.
                            oItem.set_Fields(0x10810003, lastVerb);
                            changeProps = true;
                        }

                        if (iconIndex != null)
                        {
                            oItem.set_Fields(0x10800003, iconIndex);
                            changeProps = true;
                        }
                    }
                }

                // Runs even when the flags matched. Each server tag is registered as an Outlook
                // category before the category string is assigned to the message.
                if (mailItem.CreatedTagsHash != tagsHash)
                {
                    foreach (string item in mailItem.Tags)
                    {
                        CategoryManager.AddCategoryFromServer(item);
                    }

                    oItem.Categories = mailItem.OutlookTags;
                    changeProps = true;
                }

                // One Save covers every change above; the message's new modification time is
                // copied back so the sync side holds the time of this save.
                if (changeProps)
                {
                    oItem.Save();
                    mailItem.LastModificationTime = oItem.LastModificationTime;
                }

                retVal = true;
            }
            catch (Exception e)
            {
                // An exception is logged and false returned; properties set before the failure are
                // not saved by this method.
                Logger.Instance.WriteException("MailItem Manager - ChangeItemFlag", e);
            }

            return retVal;
        }

        /// <summary>
        /// Change item flag.
        /// </summary>
        /// <param name="mailItem">item object</param>
        /// <returns>true if everything is ok</returns>
        public override bool ChangeItemFlag(OutlookConnectorObjects.Objects.Item mailItem)
        {
            // An item without an entry ID has no store message to change, so false is returned
            // without touching Outlook.
            bool retVal = false;
            if (!string.IsNullOrEmpty(mailItem.EntryID))
            {
                try
                {
                    // The message is opened through Redemption so its current flags and tags can
                    // be read before a route is chosen.
                    RDOMail oItem = m_parentItemManager.GetMessageFromID(mailItem.EntryID);
                    Logger.Instance.WriteLog($"Change item flag {oItem?.MessageClass}");
                    if (oItem != null)
                    {
                        try
                        {
                            // Current flags and tags hash are read from the store, then passed as
                            // the "current" state to whichever route runs.
                            OutlookConnectorObjects.Objects.Item.Flags rawFlags = this.GetItemFlagInternal(oItem);
                            string tagsHash = this.GetItemTagsInternal(oItem);

                            Item dummy = new Item(null);
                            dummy.RawFlags = rawFlags;

                            // When the answered and forwarded states already agree, the change
                            // goes through the object-model route in ChangeItemFlagOOM; only when
                            // one of them differs does the Redemption route run, the one that
                            // writes last verb and icon index. Example: the server marks a mail
                            // forwarded that Outlook shows as not forwarded, so
                            // ChangeItemFlagInternal runs.
                            if (dummy.IsForwarded == mailItem.IsForwarded && dummy.IsAnswered == mailItem.IsAnswered)
                            {
                                Logger.Instance.WriteLog($"ITEM_RECOGNITION {oItem.MessageClass}");
                                retVal = this.ChangeItemFlagOOM(mailItem, rawFlags);
                            }
                            else
                            {
                                retVal = this.ChangeItemFlagInternal(oItem, rawFlags, tagsHash, mailItem);
                            }
                        }
                        finally
                        {
                            // The Redemption message is released whichever route ran.
                            if (oItem != null)
                            {
                                if (Marshal.IsComObject(oItem))
                                {
                                    Marshal.ReleaseComObject(oItem);
                                    oItem = null;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.WriteException("MailItem Manager - ChangeItemFlag", e);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Add the mail.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="myMail">mail object to be filled with item data</param>
        /// <param name="junkAdd">true if could be added to junk folder</param>
        /// <returns>true if success</returns>
        private bool AddMail(Item item, RDOMail myMail, bool junkAdd)
        {
            // Fills a message that already exists in the folder: imports the file, fixes body and
            // read state, writes an account property for own folders, saves, then applies custom
            // properties, flags, task fixes and an inbox save. Most of these later steps have
            // their own catch blocks so one failing does not stop the rest; only a failure outside
            // them makes the result false.
            Logger.Instance.WriteLog($"Add mail uid={item.Uid} {item.FileName}, messageClass {myMail.MessageClass}");
            RDOFolder destFolder = null;
            bool retVal = false;
            try
            {
                Logger.Instance.WriteLog("Getting temp folder");
                // The temp folder is used only by the TaskRequest.Update branch below to hold a
                // scratch task.
                destFolder = this.GetTempFolder();

                Logger.Instance.WriteLog($"Import mail start");
                // Import replaces the message content with the RFC822 data at item.FileName, the
                // format GetItem writes.
                myMail.Import(item.FileName, (int)rdoSaveAsType.olRFC822);
                Logger.Instance.WriteLog($"Import mail end");

                if (!item.FullyDownloaded)
                {
                    // When only part of the message has been fetched, the body is replaced by a
                    // localized placeholder text.
                    myMail.Body = Localizer.Instance.GetText("MESSAGE_NOT_DOWNLOADED_YET");
                }

                // MarkRead(true) marks the message read while asking Redemption to suppress a read
                // receipt; it is skipped only for an unseen item that requests a receipt.
                if (!myMail.ReadReceiptRequested || item.IsSeen)
                {
                    myMail.MarkRead(true);
                }

                // UnRead is set from IsSeen afterwards, so the final read state always follows the
                // item. Example: no receipt requested and IsSeen false: MarkRead runs, then UnRead
                // becomes true.
                myMail.UnRead = !item.IsSeen;

                // For folders whose ShareType is Own, the configured account address is written
                // into the MAPI property at that tag.
                if (item.ParentFolder.ShareType == ShareType.Own)
                {
                    myMail.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0076001F", ConnectorSettings.Instance.Email);
                }

                // Saved before the later steps, which include reopening the message by
                // myMail.EntryID in the task-request branches.
                myMail.Save();

                Logger.Instance.WriteLog($"Save after Import mail end {myMail.MessageClass}");

                /* custom properties */
                try
                {
                    // A failure here is only logged; the message is still saved and the remaining
                    // steps run.
                    this.SetCustomProperties(myMail, item);
                }
                catch (Exception es)
                {
                    Logger.Instance.WriteLog("Could not SetCustomProperties in Add Mail Item");
                }

                /* custom properties set */
                myMail.Save();

                // Set flag and execute pending actions.
                try
                {
                    // Zero flags and an empty hash are passed as the current state, so
                    // ChangeItemFlagInternal compares the item's wanted flags and tags against
                    // that and writes whatever differs.
                    this.ChangeItemFlagInternal(myMail, (OutlookConnectorObjects.Objects.Item.Flags)0, string.Empty, item);
                }
                catch
                {
                    Logger.Instance.WriteLog("Could not ChangeItemFlagInternal in Add Mail Item");
                }

                // Handle delegation/task request.
                if (myMail.MessageClass == "IPM.TaskRequest")
                {
                    // The message is reopened by entry ID and cast to RDOTaskRequestItem to reach
                    // its associated task.
                    Logger.Instance.WriteLog("Processing task request");

                    RDOTaskRequestItem oTaskReq = null;
                    RDOTaskItem oTask = null;

                    try
                    {
                        //// In the Task Request item: all fields for the delegate are correct and all
                        //// fields for the "owner" point to the delegator. Unfortunately, the "owner"
                        //// mailbox (receiving new email) is the delegate. So, we need to update the
                        //// task object with the original "owner" names in order to fix e.g. the
                        //// restructuring.
                        oTaskReq = (RDOTaskRequestItem)m_parentItemManager.GetMessageFromID(myMail.EntryID);

                        // The value read from the task at that property tag, when non-empty,
                        // becomes both StatusOnCompletionRecipients and StatusUpdateRecipients and
                        // the task is saved.
                        oTask = oTaskReq.GetAssociatedTask(true);
                        string statUpdRec = oTask.get_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C1F001F") as string;
                        if (!string.IsNullOrEmpty(statUpdRec))
                        {
                            oTask.StatusOnCompletionRecipients = statUpdRec;
                            oTask.StatusUpdateRecipients = statUpdRec;
                            oTask.Save();
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures in the task fix are logged only; AddMail continues and can
                        // still return true.
                        Logger.Instance.WriteLog("Exception: adding Task Request " + e.Message + " " + e.StackTrace);
                    }
                    finally
                    {
                        if (oTaskReq != null)
                        {
                            if (Marshal.IsComObject(oTaskReq))
                            {
                                Marshal.ReleaseComObject(oTaskReq);
                                oTaskReq = null;
                            }
                        }

                        if (oTask != null)
                        {
                            if (Marshal.IsComObject(oTask))
                            {
                                Marshal.ReleaseComObject(oTask);
                                oTask = null;
                            }
                        }
                    }
                }

                // Handle task request response.
                if (myMail.MessageClass == "IPM.TaskRequest.Accept" || myMail.MessageClass == "IPM.TaskRequest.Decline")
                {
                    // For an accepted or declined request, the associated task is fetched with
                    // false; when none is found, nothing is changed.
                    RDOTaskRequestItem oTaskReq = null;
                    RDOTaskItem oTask = null;
                    try
                    {
                        oTaskReq = (RDOTaskRequestItem)m_parentItemManager.GetMessageFromID(myMail.EntryID);
                        oTask = oTaskReq.GetAssociatedTask(false);
                        if (oTask != null)
                        {
                            // A string and the httpmail date are copied from the request onto two
                            // named properties of the task; respTime is null when the field is not
                            // a DateTime.
                            string statUpdRec = oTaskReq.get_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C1F001F") as string;
                            DateTime? respTime = oTaskReq.get_Fields("urn:schemas:httpmail:date") as DateTime?;

                            oTask.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/8122001F", statUpdRec);
                            oTask.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81150040", respTime);

                            // Accept writes olTaskDelegationAccepted and 1 to the named property;
                            // decline writes olTaskDelegationDeclined and 2.
                            if (myMail.MessageClass == "IPM.TaskRequest.Accept")
                            {
                                oTask.DelegationState = rdoTaskDelegationState.olTaskDelegationAccepted;
                                oTask.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811A0003", 1);
                            }
                            else
                            {
                                // Only done from History.
                                oTask.DelegationState = rdoTaskDelegationState.olTaskDelegationDeclined;
                                oTask.set_Fields("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811A0003", 2);
                            }

                            oTask.Save();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.WriteLog("Exception: adding Task Request " + e.Message + " " + e.StackTrace);
                    }
                    finally
                    {
                        if (oTaskReq != null)
                        {
                            if (Marshal.IsComObject(oTaskReq))
                            {
                                Marshal.ReleaseComObject(oTaskReq);
                                oTaskReq = null;
                            }
                        }

                        if (oTask != null)
                        {
                            if (Marshal.IsComObject(oTask))
                            {
                                Marshal.ReleaseComObject(oTask);
                                oTask = null;
                            }
                        }
                    }
                }

                // Handle TaskRequest.Update.
                if (myMail.MessageClass == "IPM.TaskRequest.Update")
                {
                    // Four COM references are held here and all are released in the finally block,
                    // whichever step fails.
                    RDOTaskRequestItem taskRequest = null;
                    RDOAttachment attachment = null;
                    RDOTaskItem tempTask = null;
                    RDOTaskItem recTask = null;

                    try
                    {
                        taskRequest = (RDOTaskRequestItem)m_parentItemManager.GetMessageFromID(myMail.EntryID);
                        // Runs only when the update carries exactly one attachment; that
                        // attachment is treated as the task item.
                        if (taskRequest != null && this.CountAttachments(taskRequest.Attachments) == 1)
                        {
                            attachment = taskRequest.Attachments.Item(1);

                            // Extract the attached TaskItem to a temp folder and import it.
                            string temporaryFolder = Other.QuickFile.GetTempDirectory();
                            // The attachment name is reduced to a file name inside a fresh temp
                            // directory; a name that does not resolve to a file there throws and
                            // is logged by the catch below.
                            string temporaryPath = GetTemporaryAttachmentPath(temporaryFolder, attachment.FileName);
                            attachment.SaveAsFile(temporaryPath);

                            // A scratch task in the temp folder is filled from the saved
                            // attachment in MSG format and saved.
                            tempTask = (RDOTaskItem)destFolder.Items.Add(rdoItemType.olTaskItem);
                            tempTask.Import(temporaryPath, (int)rdoSaveAsType.olMSG);
                            tempTask.Save();
                            // The temp directory is removed once the import is done, since the
                            // data now lives in tempTask.
                            Directory.Delete(temporaryFolder, true);

                            // Fix 'Complete' and 'Percent Complete'.
                            recTask = taskRequest.GetAssociatedTask(false);
                            // Only Complete and PercentComplete are copied from the scratch task
                            // onto the associated task.
                            if (recTask != null)
                            {
                                recTask.Complete = tempTask.Complete;
                                recTask.PercentComplete = tempTask.PercentComplete;
                                recTask.Save();
                            }

                            // The scratch task is deleted after its values have been copied.
                            tempTask.Delete();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.WriteLog("Exception in IPM.TaskRequest.Update " + e.Message + e.StackTrace);
                    }
                    finally
                    {
                        if (taskRequest != null)
                        {
                            if (Marshal.IsComObject(taskRequest))
                            {
                                Marshal.ReleaseComObject(taskRequest);
                                taskRequest = null;
                            }
                        }

                        if (attachment != null)
                        {
                            if (Marshal.IsComObject(attachment))
                            {
                                Marshal.ReleaseComObject(attachment);
                                attachment = null;
                            }
                        }

                        if (tempTask != null)
                        {
                            if (Marshal.IsComObject(tempTask))
                            {
                                Marshal.ReleaseComObject(tempTask);
                                tempTask = null;
                            }
                        }

                        if (recTask != null)
                        {
                            if (Marshal.IsComObject(recTask))
                            {
                                Marshal.ReleaseComObject(recTask);
                                recTask = null;
                            }
                        }
                    }
                }

                try
                {
                    // The subject is read in its own try block so a failure reading it cannot
                    // abort the save below.
                    Logger.Instance.WriteLog($"Saving with flags {myMail.Subject}");
                }
                catch (Exception exception)
                {
                    Logger.Instance.WriteLog("Unable to read subject of the message");
                }

                // Save in outlook rule processing mode.
                if (item.ParentFolder != null && item.ParentFolder.Name.Equals("INBOX"))
                {
                    // Applies only to a folder named exactly "INBOX" (String.Equals is
                    // case-sensitive); if SaveAs with 6146 throws, a plain Save is done instead.
                    try
                    {
                        myMail.SaveAs(string.Empty, 6146);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.WriteLog($"Unable to save message with rules {e.Message}");
                        myMail.Save();
                    }
                }

                // True once the outer steps complete, even when inner steps failed and were only
                // logged.
                retVal = true;
            }
            catch (Exception e)
            {
                // The message stays in the folder here; AddItem deletes it when this method
                // returns false.
                Logger.Instance.WriteLog("Could not Add Mail Item " + e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Builds the path of an attachment file inside the given temporary folder.
        /// </summary>
        /// <param name="folder">temporary folder</param>
        /// <param name="fileName">attachment file name</param>
        /// <returns>full path of the file inside the folder</returns>
        private static string GetTemporaryAttachmentPath(string folder, string fileName)
        {
            // Normalizes the folder to an absolute path ending in exactly one separator, so
            // "C:\Temp\x" and "C:\Temp\x\" both become "C:\Temp\x\".
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Path.GetFileName drops any directory part, so "..\a.txt" becomes "a.txt"; a null
            // name becomes "".
            string path = Path.GetFullPath(Path.Combine(root, Path.GetFileName(fileName ?? string.Empty)));
            // Rejects any result outside the root (prefix compared case-insensitively) and an
            // empty name: Path.Combine(root, "") yields root itself, the lengths match, and the
            // method throws.
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase) || path.Length == root.Length)
            {
                throw new InvalidOperationException("Attachment name does not resolve to a file in the temporary folder.");
            }

            return path;
        }

        /// <summary>
        /// Analyze flag changes and create new flags based on it
        /// </summary>
        /// <param name="mailItem">item object with the new flags</param>
        /// <param name="dummyItem">item object with the current flags</param>
        /// <param name="lastVerb">last verb executed to set, null if unchanged</param>
        /// <param name="iconIndex">icon index to set, null if unchanged</param>
        private void AnalyzeFlagChanges(OutlookConnectorObjects.Objects.Item mailItem, OutlookConnectorObjects.Objects.Item dummyItem, out int? lastVerb, out int? iconIndex)
        {
            // Both outputs start null, meaning no write. The answered change is handled first,
            // then the forwarded change, which overwrites both outputs whenever it applies.
            lastVerb = null;
            iconIndex = null;
            if (mailItem.IsAnswered != dummyItem.IsAnswered)
            {
                // Clearing answered resets verb and icon to 0 only on an item that is not
                // forwarded; a forwarded item gets nothing from this branch.
                if (!mailItem.IsAnswered)
                {
                    if (!mailItem.IsForwarded)
                    {
                        iconIndex = 0;
                        lastVerb = 0;
                    }
                }
                else
                {
                    // Setting answered on an item that is not forwarded writes verb 102 with icon
                    // 261; a forwarded item gets nothing from this branch.
                    if (!mailItem.IsForwarded)
                    {
                        // reply to sender always in this case, as we don't have information about reply to all ...
                        lastVerb = EXCHIVERB_REPLYTOSENDER;
                        iconIndex = 261;
                    }
                }
            }

            // Runs after the answered block and wins. Example: the item is now answered and
            // forwarded while Outlook shows neither; the first block writes nothing because the
            // item is forwarded, and this block writes 104 and 262.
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
                    iconIndex = 262;
                }
            }
        }

        /// <summary>
        /// Displays item flags inside outlook
        /// </summary>
        /// <param name="mailItem">item object</param>
        /// <param name="oItem">outoutlook item</param>
        /// <returns>true if success </returns>
        public override bool DisplayItemFlags(OutlookConnectorObjects.Objects.Item mailItem, object oItem)
        {
            // Object-model counterpart of ChangeItemFlagInternal: applies the seen, flag and tags
            // state to an Outlook MailItem without touching last verb or icon index. Returns false
            // when oItem is not a MailItem or an exception occurs.
            bool retVal = false;

            try
            {
                // Anything that is not a MailItem yields null here, and the method returns false
                // without changes.
                Microsoft.Office.Interop.Outlook.MailItem message = oItem as MailItem;

                if (message != null)
                {
                    try
                    {
                        // SpecialData must hold a Flags value, as ChangeItemFlagOOM sets it; any
                        // other value makes the cast throw, and the catch below returns false.
                        OutlookConnectorObjects.Objects.Item.Flags rawFlags = (OutlookConnectorObjects.Objects.Item.Flags)mailItem.SpecialData;
                        Item dummy = new Item(null);
                        dummy.RawFlags = rawFlags;
                        // The current tags hash is built from the message's own categories, not
                        // taken from the caller.
                        dummy.OutlookTags = message.Categories;

                        bool changeProps = false;
                        if (mailItem.IsSeen != dummy.IsSeen)
                        {
                            message.UnRead = !mailItem.IsSeen;
                            changeProps = true;
                        }

                        // Same three-branch mapping as ChangeItemFlagInternal but written through
                        // PropertyAccessor; the values here must stay in step with that method.
                        if (mailItem.IsFlagged != dummy.IsFlagged || mailItem.IsFlaggedAsCompleted != dummy.IsFlaggedAsCompleted)
                        {
                            // Remove flag.
                            if (!mailItem.IsFlagged)
                            {
                                message.FlagStatus = OlFlagStatus.olNoFlag;
                                message.FlagIcon = OlFlagIcon.olNoFlagIcon;
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 0);
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);
                            }
                            else if (!mailItem.IsFlaggedAsCompleted)

                            // Add flag.
                            {
                                message.FlagStatus = OlFlagStatus.olFlagMarked;
                                message.FlagIcon = OlFlagIcon.olRedFlagIcon;
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", false);
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 0);
                            }
                            else
                            {
                                // Add as completed.
                                message.FlagStatus = OlFlagStatus.olFlagComplete;
                                message.FlagIcon = OlFlagIcon.olNoFlagIcon;
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E2B0003", 1);
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", true);
                                message.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/81010003", 2);
                            }

                            changeProps = true;
                        }

                        // Each server tag is registered as a category before the category string
                        // is assigned to the message.
                        if (mailItem.CreatedTagsHash != dummy.CreatedTagsHash)
                        {
                            foreach (string item in mailItem.Tags)
                            {
                                CategoryManager.AddCategoryFromServer(item);
                            }

                            message.Categories = mailItem.OutlookTags;
                            changeProps = true;
                        }

                        if (changeProps)
                        {
                            // One Save covers all changes, and the new modification time is copied
                            // back to the item.
                            message.Save();
                            mailItem.LastModificationTime = message.LastModificationTime;
                        }

                        retVal = true;
                    }
                    finally
                    {
                        // This releases the wrapper for the oItem the caller passed in, so the
                        // caller should not use that reference afterwards.
                        if (message != null)
                        {
                            if (Marshal.IsComObject(message))
                            {
                                Marshal.ReleaseComObject(message);
                                message = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("DisplayItemFlags", e);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Display item in outlook
        /// </summary>
        /// <param name="mailItem">item object</param>
        /// <param name="oItem">outlook item</param>
        /// <returns>true if success</returns>
        public override bool DisplayItem(OutlookConnectorObjects.Objects.Item mailItem, object oItem)
        {
            // Rebuilds an existing Outlook message from item.FileName: imports it into a temporary
            // message, opens that through the object model, replaces attachments, body and
            // subject, then copies the temporary message over the stored one with Redemption and
            // deletes it. Requires an entry ID; otherwise returns false.
            bool retVal = false;
            if (!string.IsNullOrEmpty(mailItem.EntryID))
            {
                MailItem mailItemOutlook = null, converted = null;
                RDOMail tempMail = null;
                RDOFolder destFolder = null;
                try
                {
                    // oItem must be a MailItem; a failed cast is caught below and gives false.
                    mailItemOutlook = (MailItem)oItem;

                    Logger.Instance.WriteLog("Getting temp folder");
                    destFolder = this.GetTempFolder();

                    Logger.Instance.WriteLog("Adding message to temp folder");
                    // The temporary post item in the temp folder receives the RFC822 content.
                    tempMail = destFolder.Items.Add(rdoItemType.olPostItem);
                    tempMail.Import(mailItem.FileName, (int)rdoSaveAsType.olRFC822);
                    // Saved so it has an entry ID for the object-model lookup that follows.
                    tempMail.Save();

                    Logger.Instance.WriteLog("Temporary accessor");
                    // Opened through the same Application's MAPI namespace so its attachments and
                    // body can be read as object-model types.
                    converted = (MailItem)mailItemOutlook.Application.GetNamespace("MAPI").GetItemFromID(tempMail.EntryID);

                    // Remove all old attachments.
                    for (int i = mailItemOutlook.Attachments.Count; i > 0; i--)
                    {
                        // Removal runs from the last index down because the collection is 1-based
                        // and renumbers after each removal; with Count 3 it removes 3, 2, then 1.
                        mailItemOutlook.Attachments.Remove(i);
                    }

                    // if downloaded - insert whole body and save binary attachments (inline attachments would be referenced to base64 url in html)
                    if (converted.Attachments.Count > 0)
                    {
                        Logger.Instance.WriteLog("Attachments obtained");
                        string contentIDPropTag = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";

                        foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in converted.Attachments)
                        {
                            // Each attachment is copied by way of a file on disk, keeping its
                            // content ID so inline references in the HTML body keep pointing at
                            // it.
                            Microsoft.Office.Interop.Outlook.PropertyAccessor propAccessor = attachment.PropertyAccessor;

                            // Preserve "cid" url.
                            string cid = propAccessor.GetProperty(contentIDPropTag) as string;

                            // Create temp folder, copy attachment, cid there.
                            string temporaryFolder = Other.QuickFile.GetTempDirectory();
                            // Every attachment gets its own temp directory, and its name is
                            // reduced to a file name inside it by GetTemporaryAttachmentPath.
                            string temporaryFilePath = GetTemporaryAttachmentPath(temporaryFolder, attachment.FileName);
                            attachment.SaveAsFile(temporaryFilePath);
                            Logger.Instance.WriteLog(LogLevel.Patch, $"Attachment name: {attachment.FileName}");

                            // Create outlook attachment to the message and set CID in it.
                            Microsoft.Office.Interop.Outlook.Attachment outlookAttachment = mailItemOutlook.Attachments.Add(temporaryFilePath, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, 1, attachment.FileName);
                            // The copy is added by value at position 1 under the source
                            // attachment's display name.
                            Logger.Instance.WriteLog(LogLevel.Patch, $"Attachment added and is not null: {outlookAttachment != null}");

                            try
                            {
                                // The content ID is copied only when the source has one; plain
                                // attachments carry none.
                                if (!string.IsNullOrEmpty(cid))
                                {
                                    Microsoft.Office.Interop.Outlook.PropertyAccessor propAccessor2 = outlookAttachment.PropertyAccessor;
                                    propAccessor2.SetProperty(contentIDPropTag, cid);
                                }
                            }
                            finally
                            {
                                if (outlookAttachment != null)
                                {
                                    if (Marshal.IsComObject(outlookAttachment))
                                    {
                                        Marshal.ReleaseComObject(outlookAttachment);
                                        outlookAttachment = null;
                                    }
                                }
                            }

                            Logger.Instance.WriteLog(LogLevel.Patch, $"Deleting temporary directory");
                            // The temp directory is removed once the attachment has been added to
                            // the message.
                            Directory.Delete(temporaryFolder, true);
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Patch, $"Assigning properties");
                    // The body format is copied first because it decides which body is set: plain
                    // format takes Body, any other format takes HTMLBody.
                    mailItemOutlook.BodyFormat = converted.BodyFormat;
                    if (mailItemOutlook.BodyFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatPlain)
                    {
                        mailItemOutlook.Body = converted.Body;
                    }
                    else
                    {
                        mailItemOutlook.HTMLBody = converted.HTMLBody;
                    }

                    mailItemOutlook.Subject = converted.Subject;

                    // Need to ensure that inline attachments are fetched again (not only the first time):
                    Logger.Instance.WriteLog(LogLevel.Patch, $"Request download status");

                    // The fullyDownloaded user property, created by
                    // DisplayCustomPropertiesInOutlook, is updated only if it exists on the
                    // message.
                    UserProperty prop = mailItemOutlook.UserProperties.Find("fullyDownloaded");
                    if (prop != null)
                    {
                        prop.Value = mailItem.FullyDownloaded;
                    }

                    mailItemOutlook.Save();

                    // Ensure property re-set
                    Logger.Instance.WriteLog($"Ensure property re-set");
                    // The same message is reopened through Redemption by entry ID for the copy
                    // step.
                    RDOMail outlookMail = m_parentItemManager.GetMessageFromID(mailItem.EntryID);
                    if (outlookMail != null)
                    {
                        try
                        {
                            Logger.Instance.WriteLog(LogLevel.Patch, $"Copying item");
                            // Custom properties, the unread state read from the object-model item
                            // and the item features are set after CopyTo, so they are the last
                            // values written.
                            tempMail.CopyTo(outlookMail);
                            Logger.Instance.WriteLog(LogLevel.Patch, $"Setting custom properties");
                            this.SetCustomProperties(outlookMail, mailItem);
                            outlookMail.UnRead = mailItemOutlook.UnRead;
                            Logger.Instance.WriteLog(LogLevel.Patch, $"Updating item features");
                            this.UpdateItemFeatures(mailItem, outlookMail, true);
                        }
                        finally
                        {
                            if (outlookMail != null)
                            {
                                if (Marshal.IsComObject(outlookMail))
                                {
                                    Marshal.ReleaseComObject(outlookMail);
                                    outlookMail = null;
                                }
                            }
                        }
                    }

                    Logger.Instance.WriteLog(LogLevel.Patch, $"Deleting temp item");
                    // The temporary message is deleted only after the copy has been made.
                    tempMail.Delete();
                    retVal = true;
                }
                catch (Exception e)
                {
                    Logger.Instance.WriteLog(
                        "Exception in MailItemManager.Add method: " +
                        e.Message +
                        e.StackTrace);
                    retVal = false;
                }
                finally
                {
                    Logger.Instance.WriteLog(LogLevel.Patch, $"Releasing items");

                    // Releases the temporary message, the converted view and the wrapper for the
                    // oItem passed in; destFolder is not released here.
                    if (tempMail != null)
                    {
                        if (Marshal.IsComObject(tempMail))
                        {
                            Marshal.ReleaseComObject(tempMail);
                            tempMail = null;
                        }
                    }

                    if (mailItemOutlook != null)
                    {
                        if (Marshal.IsComObject(mailItemOutlook))
                        {
                            Marshal.ReleaseComObject(mailItemOutlook);
                            mailItemOutlook = null;
                        }
                    }

                    if (converted != null)
                    {
                        if (Marshal.IsComObject(converted))
                        {
                            Marshal.ReleaseComObject(converted);
                            converted = null;
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
