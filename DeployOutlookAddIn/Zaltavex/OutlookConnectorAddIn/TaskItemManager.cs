/*
 * Moves Outlook tasks in both directions between a Redemption task item and the XML file named by
 * Item.FileName. AddItem either opens the task whose EntryID the Item already carries or creates
 * one in the folder chosen by SetActiveFolder. AddTask then resets that task and fills it from the
 * file's elements. GetItem does the reverse, writing the task's fields, attachments and recurrence
 * to the file. Dates pass through CalendarConvert both ways and are kept in the file as UTC text,
 * and a date equal to 1 January 4501 is treated as no date on both paths. Redemption objects are
 * released with Marshal.ReleaseComObject once their work is done.
 */
using System;

using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using System.Diagnostics;

using System.Xml;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Parsers;
using Redemption;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using System.Runtime.InteropServices;
using Zaltavex.OutlookConnectorDefs.Interfaces;
using Zaltavex.OutlookConnectorAddIn.Tools;

namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Task-specific item manager: the display and flag overrides do nothing and report success,
    /// and the checksum comes from the modification time.
    /// </summary>
    public class TaskItemManager : GenericItemManager
    {
        /// <summary>
        /// Constructor for the item manager
        /// </summary>
        /// <param name="loader">Instance of the core loader</param>
        /// <param name="folderManager">Instance of the folder manager</param>
        /// <param name="itemManager">Instance of the item manager</param>
        public TaskItemManager(ILoader loader, FolderManager folderManager, ItemManager itemManager)
            : base(loader, folderManager, itemManager)
        {
        }

        /// <summary>
        /// Adds an item to the folder
        /// </summary>
        /// <param name="item">The item to be added to the Outlook folder</param>
        /// <returns>True if successfull, false if not</returns>
        public override bool AddItem(Item item)
        {
            bool bOk = false;

            Redemption.RDOFolder oFolder;

            // SetActiveFolder resolves the target folder for the item; with no folder nothing is
            // written and the call fails.
            oFolder = SetActiveFolder(item);
            if (oFolder == null)
                return false;
            

            // A non-empty EntryID means the task already exists in the store, so it is opened and
            // updated in place (isNewItem false) instead of a new one being created.
            if (!String.IsNullOrEmpty(item.EntryID))
            {
                Redemption.RDOTaskItem outlookTask = null;
                try
                {
                    // The cast throws if the entry is not a task; the catch logs it and AddItem
                    // returns false.
                    outlookTask = (Redemption.RDOTaskItem)m_parentItemManager.GetMessageFromID(item.EntryID);

                    if (AddTask(item.FileName, outlookTask, false))
                    {
                        bOk = true;
                        // UpdateItemFeatures runs only after AddTask succeeded, with true on this
                        // existing-item path and false on the new-item path below.
                        UpdateItemFeatures(item, (Redemption.RDOMail)outlookTask, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("TaskItem Manager - AddItem", ex);
                }
                finally
                {
                    // Released in finally, on success and failure alike, so the COM reference is
                    // not held after the call.
                    if (outlookTask != null && System.Runtime.InteropServices.Marshal.IsComObject(outlookTask))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookTask);
                        outlookTask = null;
                    }
                }                
            }
            else
            {
                Redemption.RDOTaskItem oTaskItem = null;
                try
                {
                    // Creates a task in the active folder; AddTask is told it is new so it can
                    // delete it again if filling it fails.
                    oTaskItem = (Redemption.RDOTaskItem)oFolder.Items.Add(Redemption.rdoItemType.olTaskItem);

                    if (AddTask(item.FileName, oTaskItem, true))
                    {
                        bOk = true;
                        UpdateItemFeatures(item, (Redemption.RDOMail)oTaskItem, false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("TaskItem Manager - AddItem2", ex);
                }
                finally
                {
                    if (oTaskItem != null && System.Runtime.InteropServices.Marshal.IsComObject(oTaskItem))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(oTaskItem);
                        oTaskItem = null;
                    }                    
                }
            }

            return bOk;
        }

        /// <summary>
        /// Retrieves an item from Outlook
        /// </summary>
        /// <param name="item">The item to be retrieved from Outlook</param>
        /// <returns>True if successfull, false if not</returns>
        public override bool GetItem(string entryID, Item item)
        {
            Redemption.RDOTaskItem oItem = null;
            // EntryID is copied onto the Item before the check, so it is set even when the call
            // then returns false.
            item.EntryID = entryID;

            // An empty EntryID cannot be looked up, so false is returned and the file is not
            // written.
            if (!String.IsNullOrEmpty(entryID))
            {
                try
                {
                    oItem = (Redemption.RDOTaskItem)m_parentItemManager.GetMessageFromID(item.EntryID);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("TaskItem Manager -GetItem", ex);

                    return false;
                }
            }
            else
                return false;

            item.FullyDownloaded = true;

            // The third argument is always true here, because the empty-EntryID case has already
            // returned.
            UpdateItemFeatures(item, (Redemption.RDOMail)oItem, !String.IsNullOrEmpty(item.EntryID));


            //Serialize item to XML Format
            //======================================================
            string strDateFormat = "yyyy-MM-dd\\THH:mm:ss.fff\\Z";
            // AddTask writes this value into cleared start and due dates, and fields equal to it
            // are left out of the file below. The format above writes times with a literal T,
            // milliseconds and a literal Z.
            DateTime invalidDate = new DateTime(4501, 1, 1);

            XmlDocument doc = new XmlDocument();

            //Application Data
            XmlElement root = doc.CreateElement("ApplicationData");
            doc.AppendChild(root);


            // Writes an Alex element with the text Outlook and an xmlns attribute of Tasks:, while
            // the other fields are appended to the root without a prefix.
            XmlElement task_element = AddXmlTextElement(doc, root, "Alex", "Outlook");
            task_element.SetAttribute("xmlns", "Tasks:");

            //Attachments if any
            Redemption.RDOAttachments oAttachments = oItem.Attachments;

            // Attachments are serialised first, and the collection is released straight after,
            // before the other fields are read.
            GetAttachments(oAttachments, doc, root, false);

            if (oAttachments != null && System.Runtime.InteropServices.Marshal.IsComObject(oAttachments))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oAttachments);
                oAttachments = null;
            }


            //Body
            XmlElement xmlBody = doc.CreateElement("Body");
            root.AppendChild(xmlBody);

            // The body is written from HTMLBody with Type 2, whereas AddTask reads body text from
            // a Tasks:Body element or passes an AirSyncBase:Body element to AddBody.
            AddXmlTextElement(doc, xmlBody, "Data", oItem.HTMLBody);
            AddXmlTextElement(doc, xmlBody, "Type", "2");

            //Categories
            CategoriesExport(doc, root, oItem.Categories);


            //Complete
            AddXmlTextElement(doc, root, "Complete", oItem.Complete ? "1" : "0");
            
            //Date completed
            if (oItem.Complete)
                AddXmlTextElement(doc, root, "DateCompleted", CalendarConvert.ConvertFromAlternativeCalendar(oItem.DateCompleted).ToUniversalTime().ToString(strDateFormat));

            AddXmlTextElement(doc, root, "Importance", oItem.Importance.ToString());
            AddXmlTextElement(doc, root, "PercentComplete", oItem.PercentComplete.ToString());

            //Recurrence
            if (oItem.IsRecurring)
            {
                // Written only for recurring tasks, with one child element per pattern field; the
                // pattern object is released as soon as its fields are copied.
                XmlElement xmlRecurrence = doc.CreateElement("Recurrence");
                root.AppendChild(xmlRecurrence);

                RDORecurrencePattern oRecurrencePattern = oItem.GetRecurrencePattern();

                AddXmlTextElement(doc, xmlRecurrence, "RecurrenceType", Convert.ToInt32(oRecurrencePattern.RecurrenceType).ToString());
                AddXmlTextElement(doc, xmlRecurrence, "DayOfMonth", oRecurrencePattern.DayOfMonth.ToString());
                AddXmlTextElement(doc, xmlRecurrence, "DayOfWeekMask", oRecurrencePattern.DayOfWeekMask.ToString());
                AddXmlTextElement(doc, xmlRecurrence, "Interval", oRecurrencePattern.Interval.ToString());
                AddXmlTextElement(doc, xmlRecurrence, "Instance", oRecurrencePattern.Instance.ToString());
                AddXmlTextElement(doc, xmlRecurrence, "MonthOfYear", oRecurrencePattern.MonthOfYear.ToString());
                AddXmlTextElement(doc, xmlRecurrence, "Occurrences", oRecurrencePattern.Occurrences.ToString());

                // Pattern start and end go through the calendar conversion and then to UTC;
                // AddTask reverses this with ToLocalTime.
                AddXmlTextElement(doc, xmlRecurrence, "Start", CalendarConvert.ConvertFromAlternativeCalendar(oRecurrencePattern.PatternStartDate).ToUniversalTime().ToString(strDateFormat));
                AddXmlTextElement(doc, xmlRecurrence, "Until", CalendarConvert.ConvertFromAlternativeCalendar(oRecurrencePattern.PatternEndDate).ToUniversalTime().ToString(strDateFormat));

                if (oRecurrencePattern != null && System.Runtime.InteropServices.Marshal.IsComObject(oRecurrencePattern))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecurrencePattern);
                    oRecurrencePattern = null;
                }
            }


            // ReminderTime is written only when a reminder is set, and unlike the other dates it
            // is turned into UTC without CalendarConvert.
            AddXmlTextElement(doc, root, "ReminderSet", oItem.ReminderSet ? "1" : "0");
            if (oItem.ReminderSet)
                AddXmlTextElement(doc, root, "ReminderTime", oItem.ReminderTime.ToUniversalTime().ToString(strDateFormat));

            AddXmlTextElement(doc, root, "Sensitivity", oItem.Sensitivity.ToString());
            // Status is stored as the integer value of the enum.
            AddXmlTextElement(doc, root, "Status", ((int)oItem.Status).ToString());
            AddXmlTextElement(doc, root, "Subject", oItem.Subject);

            // Due and start dates equal to the year-4501 value are omitted, so a task without them
            // produces a file without these elements.
            if (oItem.DueDate != invalidDate)
                AddXmlTextElement(doc, root, "UTCDueDate", CalendarConvert.ConvertFromAlternativeCalendar(oItem.DueDate).ToUniversalTime().ToString(strDateFormat));

            if (oItem.StartDate != invalidDate)
                AddXmlTextElement(doc, root, "UTCStartDate", CalendarConvert.ConvertFromAlternativeCalendar(oItem.StartDate).ToUniversalTime().ToString(strDateFormat));

            // XmlDocument.Save overwrites any existing file at this path.
            doc.Save(item.FileName);


            if (oItem != null && System.Runtime.InteropServices.Marshal.IsComObject(oItem))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oItem);
                oItem = null;
            }

            return true;
        }

        /// <summary>
        /// Displays the item's flag(s) inside the header of the external UI form (if Flag Email Addin is installed)
        /// </summary>
        /// <param name="mailItem"></param>
        /// <param name="oItem"></param>
        /// <returns></returns>
        public override bool DisplayItemFlags(Item mailItem, object oItem)
        {
            return true;
        }

        /// <summary>
        /// Displays an item in the external window (triggers open mail event)
        /// </summary>
        /// <param name="mailItem">Specifies the item to be displayed</param>
        /// <param name="oItem">Outlook reference to the item to display</param>
        /// <returns>True if successfull, false if it was not</returns>
        public override bool DisplayItem(Item mailItem, Object oItem)
        {
            return true;
        }

        /// <summary>
        /// Calculates the checksum of an item
        /// </summary>
        /// <param name="oItem">The item whose checksum will be calculated</param>
        /// <returns>The checksum for the item</returns>
        public override string GetItemChecksum(Redemption.RDOMail oItem)
        {
            // Uses the tick count of the last modification time, so any saved change to the task
            // alters the checksum, whichever field changed.
            return Convert.ToString(oItem.LastModificationTime.Ticks);
        }

        /// <summary>
        /// Gets the flag for an item
        /// </summary>
        /// <param name="oItem">The item whose flag we need</param>
        /// <returns>The item's flag</returns>
        public override long GetItemFlag(Redemption.RDOMail oItem)
        {            
            // No flag is tracked for tasks; 0 is returned for every item.
            return 0; 
        }

        /// <summary>
        /// Changes the flag for an item
        /// </summary>
        /// <param name="mailItem">The item whose flag is to be changed</param>
        /// <returns>True if the flag was changed, false if it was not</returns>
        public override bool ChangeItemFlag(Item mailItem)
        {
            return true;
            
        }

        /// <summary>
        /// Calls to this method are compiled only into DEBUG builds; elsewhere the call and the
        /// evaluation of its argument are removed.
        /// </summary>
        [Conditional("DEBUG")]
        void DebugLog(string msg)
        {
            Logger.Instance.WriteLog(msg);
        }

        /// <summary>
        /// Adds a task item to the current item
        /// </summary>
        /// <remarks>Can be used both to add and update an existing item</remarks>
        /// <param name="taskFilename">The file holding the task data</param>
        /// <param name="outlookTask">The task object in which the item will be added</param>
        /// <param name="isNewItem">True if the task object was just created (it is deleted again when the task can't be written), false if it already existed</param>
        /// <returns>True if successfull, false if not</returns>
        private bool AddTask(string taskFilename, Redemption.RDOTaskItem outlookTask , bool isNewItem)
        {
            // Declared outside the try so the catch can add the loaded XML to the log message.
            XmlDocument doc = null;
            // Becomes true once the recurrence has been cleared and saved; the catch deletes a new
            // task only after that point.
            bool bClearedRecurrence = false;
            DateTime invalidDate = new DateTime(4501, 1, 1);
            Redemption.RDORecurrencePattern oRecurrencePattern = null;

            Logger.Instance.WriteLog("AddTask begin:" + taskFilename);
            try
            {
                XmlNode xmlAttachments = null; 
                XmlNode xmlBody = null;
                XmlNode xmlRecurrence = null;

                // Starting value; it reaches the task only when a DateCompleted element sets
                // DtCompletedImport.
                DateTime dtDateCompleted = DateTime.Now;
                bool DtCompletedImport = false;


                doc = new XmlDocument();
                // The file is loaded before the task is touched, so an unreadable file fails with
                // the task unchanged.
                doc.Load(taskFilename);

                // Clear recurrence pattern
                outlookTask.ClearRecurrencePattern();
                // Saved at once; from here on a new task that fails to import is deleted by the
                // catch.
                outlookTask.Save();

                bClearedRecurrence = true;


                // The task is reset before import: categories are emptied, start and due are set
                // to the year-4501 value and attachments are removed, each followed by a Save, so
                // fields missing from the file do not keep old values.
                outlookTask.Categories = "";

                outlookTask.StartDate = invalidDate;
                outlookTask.DueDate = invalidDate;
                outlookTask.Save();


                //Clear attachments first
                if (CountAttachments(outlookTask.Attachments) > 0)
                {
                    // Clear runs only when there is at least one attachment, which avoids a Save
                    // when there is nothing to remove.
                    outlookTask.Attachments.Clear();
                    outlookTask.Save();
                }



                String strSection;

                // Only direct children of the root that have a first child are handled, so an
                // empty element leaves the field at its reset value.
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.FirstChild == null)
                        continue;

                    strSection = node.Name;
                

                    switch (strSection)
                    {
                        // Attachments, AirSyncBase body and recurrence nodes are only remembered
                        // here, and are applied after the main fields have been saved.
                        case "Attachments":
                            xmlAttachments = node;
                            break;
                        // Names are matched as they appear, prefixes included: every field except
                        // Attachments and Status needs its Tasks: or AirSyncBase: prefix, and
                        // unknown names are ignored.
                        case "Tasks:Body":
                            outlookTask.Body = node.FirstChild.Value;
                            break;
                        case "AirSyncBase:Body":
                            xmlBody = node;
                            break;
                        case "Tasks:Categories":
                            outlookTask.Categories = CategoriesImport(node);
                            break;
                        case "Tasks:Complete":
                            // Any value other than 1 marks the task as not complete.
                            outlookTask.Complete = node.FirstChild.Value == "1";
                            break;
                        case "Tasks:DateCompleted":
                            // DateTime.Parse throws on malformed text, which ends the import
                            // through the catch.
                            DateTime dateCompleted = DateTime.Parse(node.FirstChild.Value);
                            dtDateCompleted = CalendarConvert.ConvertToAlternativeCalendar(dateCompleted);
                            // The completion date is applied only after the loop, so it follows
                            // Complete whatever order the elements come in.
                            DtCompletedImport = true;
                            break;
                        case "Tasks:Importance":
                            outlookTask.Importance = Convert.ToInt32(node.FirstChild.Value);
                            break;
                        case "Tasks:PercentComplete":
                            outlookTask.PercentComplete = Convert.ToInt32(node.FirstChild.Value);
                            break;
                        case "Tasks:Recurrence":
                            xmlRecurrence = node;
                            break;
                        case "Tasks:ReminderSet":
                            outlookTask.ReminderSet = node.FirstChild.Value == "1";
                            break;
                        case "Tasks:ReminderTime":
                            DateTime reminderTime = DateTime.Parse(node.FirstChild.Value);
                            outlookTask.ReminderTime = CalendarConvert.ConvertToAlternativeCalendar(reminderTime);
                            break;
                        case "Tasks:Sensitivity":
                            outlookTask.Sensitivity = Convert.ToInt32(node.FirstChild.Value);
                            break;
                        case "Status":
                            outlookTask.Status = (Redemption.rdoTaskStatus)Convert.ToInt32(node.FirstChild.Value);
                            break;
                        case "Tasks:Subject":
                            outlookTask.Subject = node.FirstChild.Value;
                            break;
                        case "Tasks:UTCDueDate":
                            // Parsed dates go through CalendarConvert before being stored, but
                            // unlike the recurrence dates they are not moved to local time.
                            DateTime dueDate = DateTime.Parse( node.FirstChild.Value); 
                            outlookTask.DueDate = CalendarConvert.ConvertToAlternativeCalendar(dueDate);
                            break;
                        case "Tasks:UTCStartDate":
                            DateTime startDate = DateTime.Parse(node.FirstChild.Value);
                            outlookTask.StartDate = CalendarConvert.ConvertToAlternativeCalendar(startDate);
                            break;
                    }
                }

                if (DtCompletedImport)
                    outlookTask.DateCompleted = dtDateCompleted;

                // Main fields are saved before the recurrence, body and attachments are applied.
                outlookTask.Save();



                // Handle recurrence
                if (xmlRecurrence != null)
                {
                    // Taken from the task itself and released in the finally block whatever
                    // happens.
                    oRecurrencePattern = outlookTask.GetRecurrencePattern();

                    foreach (XmlNode node in xmlRecurrence.ChildNodes)
                    {
                        if (node.FirstChild == null)
                            continue;

                        strSection = node.Name;

                        switch (strSection)
                        {
                            case "RecurrenceType":
                                // Each pattern field is set as its element is met, in the order
                                // the file lists them.
                                oRecurrencePattern.RecurrenceType = (Redemption.rdoRecurrenceType)Convert.ToInt32(node.FirstChild.Value);
                                break;
                            case "DayOfMonth":
                                oRecurrencePattern.DayOfMonth = Convert.ToInt32(node.FirstChild.Value);
                                break;
                            case "DayOfWeekMask":
                                oRecurrencePattern.DayOfWeekMask = Convert.ToInt32(node.FirstChild.Value);
                                break;
                            case "Interval":
                                oRecurrencePattern.Interval = Convert.ToInt32(node.FirstChild.Value);
                                break;
                            case "Instance":
                                oRecurrencePattern.Instance = Convert.ToInt32(node.FirstChild.Value);
                                break;
                            case "MonthOfYear":
                                oRecurrencePattern.MonthOfYear = Convert.ToInt32(node.FirstChild.Value);
                                break;
                            case "Occurrences":
                                oRecurrencePattern.Occurrences = Convert.ToInt32(node.FirstChild.Value);
                                break;
                            case "Start":
                                DateTime start = DateTime.Parse(node.FirstChild.Value);
                                // Pattern dates are converted back and then moved to local time,
                                // the reverse of the UTC conversion GetItem applies.
                                oRecurrencePattern.PatternStartDate = CalendarConvert.ConvertToAlternativeCalendar(start).ToLocalTime();
                                break;
                            case "Until":
                                DateTime end = DateTime.Parse(node.FirstChild.Value);
                                oRecurrencePattern.PatternEndDate = CalendarConvert.ConvertToAlternativeCalendar(end).ToLocalTime();
                                break;

                        }
                    }

                    outlookTask.Save();                    
                }

                // Handle body attachment
                if (xmlBody != null)
                {
                    // A failure here deletes a task created by this call and returns false; an
                    // existing task keeps the fields already saved.
                    if( !AddBody( xmlBody, (Redemption.RDOMail)outlookTask ))
                    {
                        if (isNewItem)
                            outlookTask.Delete(0);
                        Logger.Instance.WriteLog("AddTask end");
                        return false;
                    }
                    outlookTask.Save();
                }

                // Handle each attachment
                if (xmlAttachments != null)
                {
                    // Attachments are added last, after the body, with the same delete-if-new
                    // handling on failure.
                    if (!AddAttachments(xmlAttachments, (Redemption.RDOMail)outlookTask))
                    {
                        if (isNewItem)
                            outlookTask.Delete(0);
                        Logger.Instance.WriteLog("AddTask end");
                        return false;
                    }
                    outlookTask.Save();
                }
                //======================================================
            }
            catch (Exception ex)
            {
                // Deletes a new task only if the reset had already begun; an existing task is left
                // as far as the import got.
                if(bClearedRecurrence && isNewItem)
                    outlookTask.Delete(0);

                // The XML is read back for the log, and any error while doing so is ignored so the
                // original exception is still logged.
                string strXml = string.Empty;
                try
                {
                    if (doc != null)
                        strXml = doc.CreateNavigator().OuterXml;

                }
                catch (Exception)
                {
                }

                Logger.Instance.WriteLog(" TaskItemManager Exception:" + ex.Message + ex.StackTrace + strXml);

                return false;
            }
            finally
            {
                // Releases the recurrence pattern on every path, including the early returns and
                // the catch.
                if (oRecurrencePattern != null && System.Runtime.InteropServices.Marshal.IsComObject(oRecurrencePattern))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecurrencePattern);
                    oRecurrencePattern = null;
                }
            }

            // Reached only when every step succeeded.
            Logger.Instance.WriteLog("AddTask end");
            return true;
        }
    }
}
