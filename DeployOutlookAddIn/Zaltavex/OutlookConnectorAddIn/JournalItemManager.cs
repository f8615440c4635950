/*
 * Moves journal entries between Outlook, through Redemption RDO objects, and XML files, in both
 * directions. AddItem either opens the stored item named by the Item's EntryID or creates a new
 * journal item in the folder returned by SetActiveFolder. AddJournal then copies the recognised
 * elements of the item's XML file onto that journal and saves it, and UpdateItemFeatures runs only
 * when that succeeds. GetItem does the reverse, writing an ApplicationData document to
 * item.FileName. Both paths release the COM journal object in a finally block, and the display and
 * flag overrides only return fixed values.
 */
#region

using System;
using System.Runtime.InteropServices;
using Zaltavex.GarviTra.Protocols;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Parsers;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Redemption;
using System.Xml;

#endregion

namespace Zaltavex.OutlookConnectorAddIn
{
    public class JournalItemManager : GenericItemManager
    {
        public JournalItemManager(ILoader loader, FolderManager folderManager, ItemManager itemManager)
            : base(loader, folderManager, itemManager)
        {
        }

        /// <summary>
        /// Returns false at once when no folder can be resolved; otherwise the result is
        /// AddJournal's, and any exception is logged and reported as false.
        /// </summary>
        public override bool AddItem(Item item)
        {
            bool success = false;

            RDOFolder rdoFolder;

            if ((rdoFolder = SetActiveFolder(item)) == null)
            {
                return false;
            }

            // A non-empty EntryID means the journal already exists and is updated in place; an
            // empty one means a new item is created in the resolved folder.
            if (!string.IsNullOrEmpty(item.EntryID))
            {
                RDOJournalItem outlookJournal = null;
                try
                {
                    // The cast throws if the stored message is not a journal item; the catch logs
                    // it and AddItem returns false.
                    outlookJournal = (RDOJournalItem)m_parentItemManager.GetMessageFromID(item.EntryID);

                    success = AddJournal(item.FileName, outlookJournal, false);
                    if (success)
                    {
                        UpdateItemFeatures(item, (RDOMail)outlookJournal, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("JournalItem Manager - AddItem", ex);
                }
                finally
                {
                    if (outlookJournal != null)
                    {
                        // Releasing here frees the Outlook reference right away instead of waiting
                        // for garbage collection, and it happens whether or not AddJournal
                        // succeeded.
                        if (Marshal.IsComObject(outlookJournal))
                        {
                            Marshal.ReleaseComObject(outlookJournal);
                            outlookJournal = null;
                        }
                    }
                }
            }
            else
            {
                RDOJournalItem outlookJournal = null;
                try
                {
                    // The new item lives only in memory until AddJournal calls Save, so a failure
                    // before that point leaves nothing in the folder.
                    outlookJournal = (RDOJournalItem)rdoFolder.Items.Add(rdoItemType.olJournalItem);

                    success = AddJournal(item.FileName, outlookJournal, true);
                    if (success)
                    {
                        UpdateItemFeatures(item, (RDOMail)outlookJournal, false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("JournalItem Manager - AddItem2", ex);
                }
                finally
                {
                    if (outlookJournal != null)
                    {
                        if (Marshal.IsComObject(outlookJournal))
                        {
                            Marshal.ReleaseComObject(outlookJournal);
                            outlookJournal = null;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// EntryID is copied onto the Item before the check, so even an empty ID is stored on it;
        /// an empty ID returns false without touching Outlook.
        /// </summary>
        public override bool GetItem(string entryID, Item item)
        {
            bool success = false;
            RDOJournalItem outlookJournal = null;

            item.EntryID = entryID;
            if (!string.IsNullOrEmpty(entryID))
            {
                try
                {
                    outlookJournal = (RDOJournalItem)m_parentItemManager.GetMessageFromID(item.EntryID);

                    item.FullyDownloaded = true;

                    // The third argument is always true here, because an empty EntryID never
                    // reaches this branch.
                    UpdateItemFeatures(item, (RDOMail)outlookJournal, !string.IsNullOrEmpty(item.EntryID));

                    XmlDocument fileXml = new XmlDocument();

                    XmlElement applicationData = fileXml.CreateElement("ApplicationData");
                    fileXml.AppendChild(applicationData);

                    XmlElement xmlnsAlex = AddXmlTextElement(fileXml, applicationData, "Alex", "Outlook");
                    xmlnsAlex.SetAttribute("xmlns", "Journal:");

                    GetAttachments(outlookJournal.Attachments, fileXml, applicationData, false);

                    XmlElement body = fileXml.CreateElement("Body");
                    applicationData.AppendChild(body);
                    AddXmlTextElement(fileXml, body, "Data", outlookJournal.HTMLBody);
                    AddXmlTextElement(fileXml, body, "Type", "2"); //HTML

                    CategoriesExport(fileXml, applicationData, outlookJournal.Categories);

                    // Dates go from the alternative calendar to UTC and then to a Zulu versit
                    // string; AddJournal reverses this with ConvertToAlternativeCalendar and
                    // ToLocalTime, so a round trip keeps the same instant.
                    AddXmlTextElement(fileXml, applicationData, "End", ProtocolUtils.GetVersitDateZulu(CalendarConvert.ConvertFromAlternativeCalendar(outlookJournal.End).ToUniversalTime()));
                    AddXmlTextElement(fileXml, applicationData, "OutlookCompany", outlookJournal.Companies);
                    AddXmlTextElement(fileXml, applicationData, "OutlookType", outlookJournal.Type);
                    // Sensitivity is written as an integer string, which AddJournal reads back
                    // with Convert.ToInt32.
                    AddXmlTextElement(fileXml, applicationData, "Sensitivity", Convert.ToString(outlookJournal.Sensitivity));
                    AddXmlTextElement(fileXml, applicationData, "Start", ProtocolUtils.GetVersitDateZulu(CalendarConvert.ConvertFromAlternativeCalendar(outlookJournal.Start).ToUniversalTime()));
                    AddXmlTextElement(fileXml, applicationData, "Subject", outlookJournal.Subject);

                    // Save overwrites any existing file at item.FileName, and success is set only
                    // after the write completes.
                    fileXml.Save(item.FileName);
                    success = true;
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("JournalItem Manager - GetItem", ex);
                    success = false;
                }
                finally
                {
                    if (outlookJournal != null)
                    {
                        if (Marshal.IsComObject(outlookJournal))
                        {
                            Marshal.ReleaseComObject(outlookJournal);
                            outlookJournal = null;
                        }
                    }
                }
            }
            else
            {
                success = false;
            }

            return success;
        }

        public override bool DisplayItemFlags(Item mailItem, object oItem)
        {
            return true;
        }

        public override bool DisplayItem(Item mailItem, object oItem)
        {
            return true;
        }

        /// <summary>
        /// Any change that moves LastModificationTime changes this checksum; a time of 1 tick past
        /// year 1 would give "1".
        /// </summary>
        public override string GetItemChecksum(RDOMail oItem)
        {
            return Convert.ToString(oItem.LastModificationTime.Ticks);
        }

        /// <summary>
        /// Journal items carry no flag, so zero is reported for every item.
        /// </summary>
        public override long GetItemFlag(RDOMail oItem)
        {
            return 0;
        }

        public override bool ChangeItemFlag(Item mailItem)
        {
            return true;
        }

        //loads item from file and saves it as an Outlook item
        private bool AddJournal(string journalFilename, RDOJournalItem outlookJournal, bool isNewItem)
        {
            bool updateSuccess = false;

            try
            {
                // Load throws on a missing or malformed file; the catch below turns that into a
                // false result without saving the journal.
                XmlDocument journalXml = new XmlDocument();

                journalXml.Load(journalFilename);

                // Existing attachments are removed first, so the file's Attachments element
                // replaces them rather than adding to them.
                if (CountAttachments(outlookJournal.Attachments) > 0)
                {
                    outlookJournal.Attachments.Clear();
                }

                // Categories are cleared up front, so a file with no Categories element leaves the
                // journal with none.
                outlookJournal.Categories = "";

                foreach (XmlNode child in journalXml.DocumentElement.ChildNodes)
                {
                    // Elements without any child node are skipped, so an empty element leaves that
                    // field as it was, except Categories, which was already cleared.
                    if (child.FirstChild != null)
                    {
                        // The switch keys on the value StrIndex derives from the element name,
                        // while the Body case also checks the full name to tell "AirSyncBase:Body"
                        // apart from other Body elements.
                        string nodeName = Conversions.StrIndex(child.Name, ':', 1);
                        switch (nodeName)
                        {
                            case "Attachments":
                                //Add attachments
                                if (!AddAttachments(child, (RDOMail)outlookJournal))
                                {
                                    // A failed attachment or body step returns before Save, so
                                    // none of this call's changes are written to the store.
                                    return false;
                                }
                                break;
                            case "Body":
                                // Only "AirSyncBase:Body" goes through AddBody; any other Body
                                // element sets the plain-text Body from its first child's text.
                                if (child.Name == "AirSyncBase:Body")
                                {
                                    if (!AddBody(child, (RDOMail)outlookJournal))
                                    {
                                        return false;
                                    }
                                    break;
                                }
                                outlookJournal.Body = child.FirstChild.Value;
                                break;
                            case "Categories":
                                outlookJournal.Categories = CategoriesImport(child);
                                break;
                            case "End":
                                {
                                    // The file's date string is parsed by DateConvert, moved into
                                    // the alternative calendar and then into local time before it
                                    // is assigned.
                                    var d = DateConvert(child.FirstChild.Value);
                                    outlookJournal.End = CalendarConvert.ConvertToAlternativeCalendar(d).ToLocalTime();
                                }
                                break;
                            case "OutlookCompany":
                                outlookJournal.Companies = child.FirstChild.Value;
                                break;
                            case "OutlookType":
                                outlookJournal.Type = child.FirstChild.Value;
                                break;
                            case "Sensitivity":
                                // Text that is not an integer throws a FormatException here, which
                                // the catch turns into a false result with the journal unsaved.
                                outlookJournal.Sensitivity = Convert.ToInt32(child.FirstChild.Value);
                                break;
                            case "Start":
                                {
                                    var d = DateConvert(child.FirstChild.Value);
                                    outlookJournal.Start = CalendarConvert.ConvertToAlternativeCalendar(d).ToLocalTime();
                                }
                                break;
                            case "Subject":
                                outlookJournal.Subject = child.FirstChild.Value;
                                break;
                        }
                    }
                }
                // Save runs only after every element has been applied, so the store sees either
                // the whole update or, on an early return or exception, none of it.
                outlookJournal.Save();
                updateSuccess = true;
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the method returns false.
                Logger.Instance.WriteLog(" journalitemmanager Exception" + e.Message);
            }
            return updateSuccess;
        }
    }
}
