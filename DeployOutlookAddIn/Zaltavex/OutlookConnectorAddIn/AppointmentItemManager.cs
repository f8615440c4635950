/*
 * Synchronizes calendar appointments between an XML event file on disk and the Outlook store.
 * AddItem parses the file into an EventInfo and hands it to the loader through item.SpecialData.
 * On success it writes any HTML body left in SpecialData, moves the new appointment into the
 * target folder, and deletes the previous version when updating. DisplayItemAttendees creates that
 * appointment by importing a generated iCalendar file through the Outlook object model;
 * AddAppointmentOOM and AddExceptionsOOM then copy the event's fields, recurrence and exceptions
 * onto it. GetItem goes the other way: it reads an appointment through Redemption and writes an
 * ApplicationData XML document back to item.FileName, releasing the COM objects it obtains along
 * the way.
 */
using System;
using System.Text;
using System.Xml;
using System.Linq;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorStorage;
using System.IO;
using Microsoft.Win32;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorObjects.Objects;
using Marshal = System.Runtime.InteropServices.Marshal;
using FileAccess = System.IO.FileAccess;
using Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Appointment-specific overrides of GenericItemManager. They use m_parentItemManager to look
    /// messages up by entry ID and to reach the Outlook Application, and m_loader to run the
    /// Outlook-side creation step.
    /// </summary>
    public class AppointmentItemManager : GenericItemManager
    {       
        /// <summary>
        /// Passes the loader, folder manager and item manager to the base; no appointment-specific
        /// state is kept.
        /// </summary>
        public AppointmentItemManager(OutlookConnectorDefs.Interfaces.Core.ILoader loader, FolderManager folderManager, ItemManager itemManager)
            : base(loader, folderManager, itemManager)
        {

        }
        /// <summary>
        /// Creates or replaces the Outlook appointment described by the XML file at item.FileName,
        /// and returns true only if the loader reported success. Failures are logged, not thrown.
        /// An update creates the new appointment first and deletes the old one only after the new
        /// one exists.
        /// </summary>
        public override bool AddItem(Item item)
        {
            bool result = false;
            // Declared before the try so the cleanup blocks after it can delete, clean up and
            // release whatever was created, even after an exception.
            EventInfo eventInfo = null;
            Redemption.RDOAppointmentItem added = null;
            Redemption.RDOAppointmentItem old = null;
            try
            {

                Logger.Instance.WriteLog(LogLevel.INFO, string.Format("Adding item, folder {0}", item.ParentFolder.FullPath));

                // Resolves the Redemption folder the item belongs in; the Move below targets it,
                // and the ignored-entry registration reads m_activeFolder.
                Redemption.RDOFolder folder = SetActiveFolder(item);
                if (folder == null)
                {
                    Logger.Instance.WriteLog("[Add Event] Assure folder failed");
                }
                else
                {
                    // Created only once the folder is known, so the Cleanup call further down runs
                    // exactly when this object exists.
                    eventInfo = new EventInfo();
                    // Parse reads the event XML from item.FileName. A false result leaves result
                    // false, which sends control to the failure cleanup below.
                    if (!eventInfo.Parse(item.FileName))
                    {
                        Logger.Instance.WriteLog("[Add Event] Parsing failed");
                    }
                    else
                    {
                        string entryID = item.EntryID;

                        // Undisclosed events keep their timing but set Permissions to 1 on the
                        // item and replace the subject with a localized text.
                        if (eventInfo.Undisclosed)
                        {
                            Logger.Instance.WriteLog("[Add Event] Item is undisclosed");

                            item.Permissions = 1;
                            eventInfo.Subject = Setup.Core.Localizer.Instance.GetText("EVENT_UNDISCLOSED");
                        }

                        // A non-empty EntryID means the item already exists in Outlook, so this is
                        // an update. The existing message is fetched so its global ID can be
                        // reused and so it can be deleted once the replacement is in place.
                        if (!string.IsNullOrEmpty(entryID))
                        {
                            Logger.Instance.WriteLog("[Add Event] Item is being updated");

                            old = (Redemption.RDOAppointmentItem)m_parentItemManager.GetMessageFromID(entryID);
                        }

                        else
                        {
                            Logger.Instance.WriteLog("[Add Event] Item is brand new");
                        }
                        //if we are updating an item, we need to retrieve the Global ID so that we can get a message from it
                        if (old != null)
                        {
                            Logger.Instance.WriteLog("[Add Event] Retrieving global appointment ID");
                            // Copying GlobalAppointmentID into eventInfo.Uid makes the generated
                            // iCalendar carry that UID, so the replacement keeps the same
                            // identity. An empty global ID leaves the parsed Uid untouched.
                            string globalID = old.GlobalAppointmentID;

                            if (!string.IsNullOrEmpty(globalID))
                            {
                                eventInfo.Uid = globalID;
                            }
                        }
                        // Creation, body write, move and cleanup registration all run while
                        // holding SynchronizedCleanup's lock, so they do not interleave with other
                        // code that takes the same lock.
                        lock (SynchronizedCleanup.Instance.Locker)
                        {
                            // The loader's call receives the EventInfo only through SpecialData;
                            // DisplayItemAttendees below reads it from that property.
                            item.SpecialData = eventInfo;
                            result = m_loader.DisplayItemAttendeesInOutlook(item);

                            if (result)
                            {
                                // Success is expected to leave item.EntryID pointing at the newly
                                // created appointment, which is reopened here through Redemption.
                                added = (Redemption.RDOAppointmentItem)m_parentItemManager.GetMessageFromID(item.EntryID);

                                // A string here is the event body, because AddAppointmentOOM
                                // replaces the EventInfo in SpecialData with eventInfo.Body. The
                                // body is written as HTMLBody and saved before the move. When the
                                // event had no body, SpecialData stays an EventInfo and this step
                                // is skipped.
                                if (item.SpecialData is string)
                                {
                                    added.HTMLBody = (string)item.SpecialData;
                                    added.Save();
                                }

                                // The item is registered as an expirable ignored entry, tagged
                                // with the active folder's Outlook ID, before the move is made.
                                m_parentItemManager.PushIgnoredEntryId(new Tools.ExpirableItem(item,m_activeFolder.OutlookId));
                                // The appointment is created wherever the import placed it, so it
                                // is moved into the resolved target folder here.
                                added.Move(folder);

                                // Registers item.EntryID as it stood before the move, paired with
                                // a null value.
                                SynchronizedCleanup.Instance.Add(item.EntryID, null);
                            }
                            else
                            {
                                Logger.Instance.WriteLog(LogLevel.INFO, "mloader.DisplayItemAttendeesInOutlook failed");
                            }
                        }

                        // Feature updates run outside the lock on the Redemption object opened
                        // above; the false argument is passed through as given.
                        if (result)
                        {
                            Logger.Instance.WriteLog("[Add Event] Updating item features");
                            UpdateItemFeatures(item, added,false);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception here leaves result as it was. If it is thrown after a successful
                // creation, for example in UpdateItemFeatures, result stays true and the old item
                // is still deleted below.
                Logger.Instance.WriteException(string.Format("Exception in EventItemManager", new object[] { }), e);
            }

            try
            {
                // On success an update is completed by deleting the superseded appointment; a
                // brand-new item has no old one to delete.
                if (result)
                {
                    if (old != null)
                    {
                        Logger.Instance.WriteLog("[Add Event] Item updated, deleting old event");

                        old.Delete();
                    }
                }
                else
                {
                    try
                    {
                        // On failure any appointment created so far is removed; when it was never
                        // reopened, it is looked up by the current item.EntryID.
                        if (added == null)
                        {
                            added = (Redemption.RDOAppointmentItem)m_parentItemManager.GetMessageFromID(item.EntryID);
                        }

                        if (added != null)
                        {
                            added.Delete();
                        }

                        // The source XML is logged for diagnosis. Because this follows the
                        // deletion inside the same try, a failing delete skips the log and goes to
                        // the inner catch.
                        string xml = Zaltavex.GarviTra.Other.QuickFile.LoadFileToUTF8String(item.FileName);
                        Logger.Instance.WriteLog(LogLevel.WARNING, string.Format("Add Appointment failed, Xml: {0}", xml ));
                    }
                    catch(System.Exception e)
                    {
                        Logger.Instance.WriteException(string.Format("Exception in EventItemManager", new object[] { }), e);
                    }
                }

                // Cleanup runs on both the success and failure paths whenever an EventInfo was
                // created.
                if (eventInfo != null)
                {
                    eventInfo.Cleanup();
                }
            }
            catch (System.Exception e)
            {
                Logger.Instance.WriteException(string.Format("Exception in EventItemManager", new object[] { }), e);
            }

            // Releases the Redemption wrappers. The IsComObject checks skip objects that are not
            // runtime callable wrappers.
            if (added != null && Marshal.IsComObject(added))
            {            
                Marshal.ReleaseComObject(added);
                added = null;
            }

            if (old != null && Marshal.IsComObject(old))
            {
                Marshal.ReleaseComObject(old);
                old = null;
            }

            // True only when the loader's Outlook-side creation succeeded, even if a later step
            // threw.
            return result;
        }

        /// <summary>
        /// Exports the appointment with the given entry ID as an ApplicationData XML document saved
        /// to item.FileName. Returns false without writing anything when entryID is null or empty
        /// or the lookup throws. Once the appointment is open, the method returns true, and
        /// exceptions from the export itself propagate to the caller.
        /// </summary>
        public override bool GetItem(string entryID, Item item)
        {                       
            // EntryID is assigned before validation, so even a failed call leaves the item
            // carrying the requested ID.
            item.EntryID = entryID;

            Redemption.RDOAppointmentItem appointment;

            if(!string.IsNullOrEmpty(entryID))
            {
                try
                {
                    // A lookup failure is logged and reported as false; no XML is produced for
                    // that item.
                    appointment = (Redemption.RDOAppointmentItem)m_parentItemManager.GetMessageFromID(item.EntryID);
                }
                catch (System.Exception e)
                {
                    Logger.Instance.WriteException(string.Format("Exception in GetItem", new object[] { }), e);
                    return false;
                }
            }
            else
            {
                return false;
            }

            // The item is marked fully downloaded and its features refreshed before the XML is
            // built.
            item.FullyDownloaded = true;
            UpdateItemFeatures(item, appointment);

            // Timed values are written as UTC with a literal Z, so a start at 09:30 UTC renders as
            // the date followed by T093000Z. All-day values use local wall-clock time, and a Z is
            // appended separately where needed.
            const string timeFormat       = "yyyyMMdd\\THHmmss\\Z";
            const string timeFormatAllDay = "yyyyMMdd\\THHmmss";

            var xmlDocument = new XmlDocument();
            // ApplicationData is the single root; every element below is appended to it or to one
            // of its child containers.
            var applicationDataElement = xmlDocument.CreateElement("ApplicationData");
            xmlDocument.AppendChild(applicationDataElement);

            // The Robin element gets a default namespace attribute of Cal:, set as a plain
            // attribute after the element is created.
            XmlElement calendarNameSpace = AddXmlTextElement(xmlDocument, applicationDataElement, "Robin", "Outlook");
            calendarNameSpace.SetAttribute("xmlns", "Cal:");

            // Written as 1 or 0 on every export, before the dates whose form depends on it.
            AddXmlTextElement(xmlDocument, applicationDataElement, "AllDayEvent", appointment.AllDayEvent? "1" : "0" );

            // All-day events take Start and End in their stored local form and append Z, so a
            // midnight start becomes the date followed by T000000Z with no UTC shift. Timed events
            // use StartUTC and EndUTC instead.
            if (appointment.AllDayEvent)
            {
                AddXmlTextElement(xmlDocument, applicationDataElement, "Start", string.Format("{0}Z", CalendarConvert.ConvertFromAlternativeCalendar(appointment.Start).ToString(timeFormatAllDay)));     // yyyyMMddTHHmmssZ
                AddXmlTextElement(xmlDocument, applicationDataElement, "End", string.Format("{0}Z", CalendarConvert.ConvertFromAlternativeCalendar(appointment.End).ToString(timeFormatAllDay)));          // yyyyMMddTHHmmssZ
            }
            else
            {
                AddXmlTextElement(xmlDocument, applicationDataElement, "Start", CalendarConvert.ConvertFromAlternativeCalendar(appointment.StartUTC).ToString(timeFormat));     // yyyyMMddTHHmmssZ
                AddXmlTextElement(xmlDocument, applicationDataElement, "End", CalendarConvert.ConvertFromAlternativeCalendar(appointment.EndUTC).ToString(timeFormat));          // yyyyMMddTHHmmssZ
            }

            // The start time zone wins. The end zone is used only when the start zone is missing,
            // and with neither no TimeZone elements are written. GetEASTimezone receives the zone
            // together with the start or end expressed in that zone.
            if (appointment.StartTimeZone != null)
            {
                AddXmlTextElement(xmlDocument, applicationDataElement, "TimeZone", TimezonesManager.Instance.GetEASTimezone(appointment.StartTimeZone, appointment.StartInStartTimeZone));
                AddXmlTextElement(xmlDocument, applicationDataElement, "TimeZoneID", appointment.StartTimeZone.ID);
            }
            else if(appointment.EndTimeZone != null)
            {
                AddXmlTextElement(xmlDocument, applicationDataElement, "TimeZone", TimezonesManager.Instance.GetEASTimezone(appointment.EndTimeZone, appointment.EndInEndTimeZone));
                AddXmlTextElement(xmlDocument, applicationDataElement, "TimeZoneID", appointment.EndTimeZone.ID);
            }

            // Attachments are appended by the base class helper; false is passed through as given.
            GetAttachments(appointment.Attachments, xmlDocument, applicationDataElement, false);

            // Attendees is created lazily on the first recipient that is kept, so an appointment
            // whose recipients are all skipped gets no Attendees element.
            if (appointment.Recipients.Count > 0)
            {
                XmlElement attendeesNode = null;
                foreach (Redemption.RDORecipient recipient in appointment.Recipients)
                {
                    try
                    {
                        // Recipients whose flag property reads 3 are skipped. If the property
                        // cannot be read, the failure is logged and the recipient is exported
                        // anyway.
                        int OrganizerFlag = (int)recipient.get_Fields("http://schemas.microsoft.com/mapi/proptag/0x5FFD0003");
                        if (OrganizerFlag == 3) continue;
                    }
                    catch (System.Exception e) { Logger.Instance.WriteException("Organizer Flag", e); }
                    if (attendeesNode == null)
                    {
                        attendeesNode = xmlDocument.CreateElement("Attendees");
                        applicationDataElement.AppendChild(attendeesNode);
                    }
                    var attendeeNode = xmlDocument.CreateElement("Attendee");
                    attendeesNode.AppendChild(attendeeNode);

                    // Type and MeetingResponseStatus are written in their ToString forms; email
                    // and name are copied as they are.
                    AddXmlTextElement(xmlDocument, attendeeNode, "AttendeeType", recipient.Type.ToString());
                    AddXmlTextElement(xmlDocument, attendeeNode, "Email", recipient.Address);
                    AddXmlTextElement(xmlDocument, attendeeNode, "Name", recipient.Name);
                    AddXmlTextElement(xmlDocument, attendeeNode, "Status", recipient.MeetingResponseStatus.ToString());
                }
            }

            // The main Body element is always emitted, with the HTML body as Data and a fixed Type
            // of 2, even when the body is empty.
            var bodyNode = xmlDocument.CreateElement("Body");
            applicationDataElement.AppendChild(bodyNode);

            AddXmlTextElement(xmlDocument, bodyNode, "Data", appointment.HTMLBody);
            AddXmlTextElement(xmlDocument, bodyNode, "Type", "2");

            // BusyStatus and MeetingStatus are cast to int before formatting, so they appear as
            // numbers.
            AddXmlTextElement(xmlDocument, applicationDataElement, "BusyStatus", ((int)appointment.BusyStatus).ToString());

            CategoriesExport(xmlDocument, applicationDataElement, appointment.Categories);

            // DTStamp comes from the last modification time converted to UTC.
            AddXmlTextElement(xmlDocument, applicationDataElement, "DTStamp", CalendarConvert.ConvertFromAlternativeCalendar(appointment.LastModificationTime).ToUniversalTime().ToString(timeFormat));  // yyyyMMddTHHmmssZ            
            AddXmlTextElement(xmlDocument, applicationDataElement, "Location", appointment.Location);
            AddXmlTextElement(xmlDocument, applicationDataElement, "MeetingStatus", ((int)appointment.MeetingStatus).ToString());
            // Organizer details come from the sender address and the Organizer display name.
            AddXmlTextElement(xmlDocument, applicationDataElement, "OrganizerEmail", appointment.SenderEmailAddress);
            AddXmlTextElement(xmlDocument, applicationDataElement, "OrganizerName", appointment.Organizer);

            // Recurrence fields are exported as raw numbers from the pattern. Until is added only
            // when the pattern has an end date.
            if (appointment.IsRecurring)
            {
                Redemption.RDORecurrencePattern recurrencePattern = appointment.GetRecurrencePattern();


                var recurrenceNode = xmlDocument.CreateElement("Recurrence");
                applicationDataElement.AppendChild(recurrenceNode);

                AddXmlTextElement(xmlDocument, recurrenceNode, "RecurrenceType", ((int)recurrencePattern.RecurrenceType).ToString());
                AddXmlTextElement(xmlDocument, recurrenceNode, "DayOfMonth", recurrencePattern.DayOfMonth.ToString());
                AddXmlTextElement(xmlDocument, recurrenceNode, "DayOfWeekMask", recurrencePattern.DayOfWeekMask.ToString());
                AddXmlTextElement(xmlDocument, recurrenceNode, "Interval", recurrencePattern.Interval.ToString());
                AddXmlTextElement(xmlDocument, recurrenceNode, "Instance", recurrencePattern.Instance.ToString());                
                AddXmlTextElement(xmlDocument, recurrenceNode, "MonthOfYear", recurrencePattern.MonthOfYear.ToString());

                
                // A series without an end date gets no Until element.
                if (!recurrencePattern.NoEndDate)
                {
                    AddXmlTextElement(xmlDocument, recurrenceNode, "Until", CalendarConvert.ConvertFromAlternativeCalendar(recurrencePattern.PatternEndDate).ToUniversalTime().ToString(timeFormat));
                }

                // Exceptions are appended to ApplicationData, not under Recurrence, and only when
                // there is at least one.
                var exceptions = recurrencePattern.Exceptions;                
                if (exceptions.Count > 0)
                {
                    var exceptionsNode = xmlDocument.CreateElement("Exceptions");
                    applicationDataElement.AppendChild(exceptionsNode);

                    // Redemption collections are 1-based, so i runs from 1 to Count inclusive.
                    for (int i = 1; i <= exceptions.Count; i++)
                    {
                        Redemption.RDOException redemptionException = exceptions[i];
                        if (redemptionException != null)
                        {
                            var exceptionNode = xmlDocument.CreateElement("Exception");
                            exceptionsNode.AppendChild(exceptionNode);

                            // OriginalDate, the occurrence's slot in the series, is written even
                            // for deleted occurrences; AddExceptionsOOM uses this value to find
                            // the occurrence again.
                            AddXmlTextElement(xmlDocument, exceptionNode, "ExceptionStartTime", CalendarConvert.ConvertFromAlternativeCalendar(redemptionException.OriginalDate).ToUniversalTime().ToString(timeFormat));

                            AddXmlTextElement(xmlDocument, exceptionNode, "IsDeleted", redemptionException.Deleted ? "1" : "0");

                            // Deleted occurrences carry only the start time and the IsDeleted
                            // flag. The other fields come from the exception's own appointment,
                            // when Item yields one.
                            if (!redemptionException.Deleted)
                            {

                                var aex = redemptionException.Item as Redemption.RDOAppointmentItem;

                                if (aex != null)
                                {
                                    //The AllDayEvent element may not exist. The default value of the AllDayEvent element on creation of a new event object is 0.
                                    AddXmlTextElement(xmlDocument, exceptionNode, "AllDayEvent", aex.AllDayEvent ? "1" : "0");

                                    // The same all-day and timed formats as the main event decide
                                    // how this exception's Start and End are written.
                                    if (aex.AllDayEvent)
                                    {
                                        AddXmlTextElement(xmlDocument, exceptionNode, "Start", CalendarConvert.ConvertFromAlternativeCalendar(aex.Start).ToString(timeFormatAllDay));
                                        AddXmlTextElement(xmlDocument, exceptionNode, "End", CalendarConvert.ConvertFromAlternativeCalendar(aex.End).ToString(timeFormatAllDay));
                                    }
                                    else
                                    {
                                        AddXmlTextElement(xmlDocument, exceptionNode, "Start", CalendarConvert.ConvertFromAlternativeCalendar(aex.StartUTC).ToString(timeFormat));          // yyyyMMddTHHmmssZ
                                        AddXmlTextElement(xmlDocument, exceptionNode, "End", CalendarConvert.ConvertFromAlternativeCalendar(aex.EndUTC).ToString(timeFormat));              // yyyyMMddTHHmmssZ 
                                    }                                    

                                    // bodyNode is reused for the exception's own Body element. The
                                    // main Body was already appended, so the reassignment does not
                                    // affect it.
                                    bodyNode = xmlDocument.CreateElement("Body");
                                    exceptionNode.AppendChild(bodyNode);
                                    AddXmlTextElement(xmlDocument, bodyNode, "Data", aex.HTMLBody);
                                    AddXmlTextElement(xmlDocument, bodyNode, "Type", "2");

                                    // http://msdn.microsoft.com/en-us/library/documentcode/jj634553%28v=exchg.140%29.aspx
                                    AddXmlTextElement(xmlDocument, exceptionNode, "BusyStatus", ((int)aex.BusyStatus).ToString());

                                    CategoriesExport(xmlDocument, exceptionNode, aex.Categories);
                                    
                                    AddXmlTextElement(xmlDocument, exceptionNode, "Location", aex.Location);

                                    // Reminder is written only when the exception has one set,
                                    // matching how the main event is handled below.
                                    if (aex.ReminderSet)
                                    {
                                        AddXmlTextElement(xmlDocument, exceptionNode, "Reminder", aex.ReminderMinutesBeforeStart.ToString());
                                    }

                                    // Sensitivity must be equal to respective value of the parent event!
                                    AddXmlTextElement(xmlDocument, exceptionNode, "Sensitivity", aex.Sensitivity.ToString());

                                    AddXmlTextElement(xmlDocument, exceptionNode, "Subject", aex.Subject);
                                                                 

                                    // Each exception's appointment and the exception object are
                                    // released inside the loop, so at most one of each is held at
                                    // a time.
                                    if (Marshal.IsComObject(aex))
                                    {
                                        Marshal.ReleaseComObject(aex);
                                        aex = null;
                                    }
                                }
                            }                            

                            if (Marshal.IsComObject(redemptionException))
                            {
                                Marshal.ReleaseComObject(redemptionException);                                
                                redemptionException = null;
                            }
                        }
                    }
                }

                // The collection and the pattern are released after the loop.
                if (exceptions != null && Marshal.IsComObject(exceptions))
                {
                    Marshal.ReleaseComObject(exceptions);
                    exceptions = null;
                }
                if (recurrencePattern != null && Marshal.IsComObject(recurrencePattern))
                {
                    Marshal.ReleaseComObject(recurrencePattern);
                    recurrencePattern = null;
                }
            }

            // ReminderDueBy is skipped for folders shared to or from another user; those folders
            // get only the Reminder element.
            if (appointment.ReminderSet)
            {            
                AddXmlTextElement(xmlDocument, applicationDataElement, "Reminder", appointment.ReminderMinutesBeforeStart.ToString());
                
                if(item.ParentFolder.ShareType != ShareType.SHARED_TO &&
                   item.ParentFolder.ShareType != ShareType.SHARED_FROM)
                {
                    AddXmlTextElement(xmlDocument, applicationDataElement, "ReminderDueBy", CalendarConvert.ConvertFromAlternativeCalendar(appointment.FlagDueBy).ToUniversalTime().ToString(timeFormat));  // yyyyMMddTHHmmssZ            
                }
            }

            object sequence = null;
            try
            {
                // Sequence is read from a named MAPI property. Any failure, including a null value
                // that makes ToString throw, is logged and the element is left out.
                sequence = appointment.get_Fields("http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/82010003");

                AddXmlTextElement(xmlDocument, applicationDataElement, "Sequence", sequence.ToString());
            }
            catch (System.Exception e) { Logger.Instance.WriteException("Sequence", e);  }

            AddXmlTextElement(xmlDocument, applicationDataElement, "Sensitivity", appointment.Sensitivity.ToString());
            // Sensitivity and Subject are always written, even when empty.
            AddXmlTextElement(xmlDocument, applicationDataElement, "Subject", appointment.Subject);
            //global appointment ID, unlike Outlook entryID, does not change from client to client,  globalappointmentid is good a candidate for an UID
            string globalID = GlobalIdParser.GetId(appointment.GlobalAppointmentID);
            AddXmlTextElement(xmlDocument, applicationDataElement, "UID", globalID);
            // The same parsed ID is stored on the item as VersitUid, so it matches the exported
            // UID.
            item.VersitUid = globalID;
            // Save overwrites item.FileName, the same path AddItem parses from.
            xmlDocument.Save(item.FileName);


            return true;
        }

        /// <summary>
        /// Creates the Outlook appointment for the EventInfo in mailItem.SpecialData by importing a
        /// generated iCalendar file, then applies the event's fields through AddAppointmentOOM.
        /// Returns false when SpecialData is not an EventInfo, when the import yields no
        /// appointment, or on any exception. On success mailItem.EntryID holds the new
        /// appointment's ID.
        /// </summary>
        public override bool DisplayItemAttendees(Item mailItem)
        {
            EventInfo eventInfo = mailItem.SpecialData as EventInfo;

            AppointmentItem appointment = null;
            bool ret = false;

            if (eventInfo != null)
            {
                try
                {
                    NameSpace outlookNamespace = m_parentItemManager.Application.GetNamespace("MAPI");

                    // organizerFlag becomes the OlMeetingStatus applied later. It is 0
                    // (olNonMeeting) by default, olMeeting when the configured account organizes
                    // an event with attendees, and olMeetingReceived when that account appears as
                    // an attendee but not as organizer.
                    int                  organizerFlag = 0;
                    // Becomes true when the account is an attendee whose response is neither
                    // accepted nor declined, which later makes the appointment tentative.
                    bool                 statusIsOk    = false;
                    
                    var serverCalendarFolderAddresses = new StringBuilder();

                    if (eventInfo.Attendees != null)
                    {
                        if (eventInfo.Attendees.Attendees.Count > 0 && eventInfo.OrganizerEmail == ConnectorSettings.Instance.Email)
                        {
                            // Requires both a non-empty attendee list and the organizer email
                            // equal to the configured account.
                            organizerFlag = (int)OlMeetingStatus.olMeeting;
                        }

                        foreach (AttendeeInfo attendee in eventInfo.Attendees.Attendees)
                        {
                            // Attendees without an email are left out of the iCalendar; the rest
                            // are joined with CRLF. A missing name is replaced by the email, which
                            // also changes the AttendeeInfo itself.
                            if (!string.IsNullOrEmpty(attendee.Email))
                            {
                                if (serverCalendarFolderAddresses.Length > 0)
                                {
                                    serverCalendarFolderAddresses.Append("\r\n");
                                }

                                if (string.IsNullOrEmpty(attendee.Name))
                                {
                                    attendee.Name = attendee.Email;
                                }

                                // Each attendee becomes a required participant with RSVP
                                // requested, whatever its own type; the actual type and status are
                                // applied after the import.
                                serverCalendarFolderAddresses.Append(string.Format("ATTENDEE;CN={0};ROLE=REQ-PARTICIPANT;RSVP=TRUE:mailto:{1}", attendee.Name, attendee.Email));

                                if (attendee.Email == ConnectorSettings.Instance.Email && attendee.Email != eventInfo.OrganizerEmail)
                                {
                                    // A later matching attendee entry overwrites statusIsOk, so
                                    // the last entry for the account decides it.
                                    organizerFlag = (int)OlMeetingStatus.olMeetingReceived;

                                    statusIsOk = attendee.Status != (int)OlResponseStatus.olResponseAccepted &&
                                                 attendee.Status != (int)OlResponseStatus.olResponseDeclined;
                                }
                            }
                        }
                    }

                    // A missing organizer email falls back to the folder owner, and a missing name
                    // to the email, so the ORGANIZER line is always filled in.
                    if (string.IsNullOrEmpty(eventInfo.OrganizerEmail))
                    {
                        eventInfo.OrganizerEmail = mailItem.ParentFolder.Owner;
                    }

                    if (string.IsNullOrEmpty(eventInfo.OrganizerName))
                    {
                        eventInfo.OrganizerName = eventInfo.OrganizerEmail;
                    }

                    // The UID line is added only when a Uid is known, such as the global ID
                    // AddItem copies from the item being replaced.
                    bool hasGlobalID = !string.IsNullOrEmpty(eventInfo.Uid);

                    // Only the organizer, attendees and UID come from the event here. The fixed
                    // DTSTART, DTEND and SUMMARY in this text are overwritten by AddAppointmentOOM
                    // when the event supplies a start, end and subject.
                    string content = string.Format("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nORGANIZER;CN={0}:mailto:{1}\r\n{2}\r\nDTSTART:20110904T153000Z\r\nDTEND:20110904T170000Z{3}\r\nSUMMARY:OSYNC_INTERNAL_SRV_EVENT \r\nEND:VEVENT\r\nEND:VCALENDAR", eventInfo.OrganizerName, eventInfo.OrganizerEmail, serverCalendarFolderAddresses.ToString(), hasGlobalID ? string.Format("\r\nUID:{0}", eventInfo.Uid) : string.Empty);                    
                    string directory = Zaltavex.GarviTra.Other.QuickFile.GetTempDirectory();
                    string filename = Path.Combine(directory, "data.ics");

                    // The file is written to a temporary directory, which is deleted recursively
                    // only when the import returns an appointment.
                    Zaltavex.GarviTra.Other.QuickFile.SaveStringToFile(content, filename);

                    // OpenSharedItem imports the file. Any result that is not an AppointmentItem
                    // becomes null, and the method then returns false.
                    appointment = outlookNamespace.OpenSharedItem(filename) as AppointmentItem;

                    if (appointment != null)
                    {
                        // Saved first so the appointment exists in the store before its recipients
                        // are edited.
                        appointment.Save();

                        // Recipients are matched to attendees by exact email string. The first
                        // match sets TrackingStatus and Type when they are present; unmatched
                        // recipients keep what the import gave them.
                        for (int i = 1; i <= appointment.Recipients.Count; i++)
                        {
                            object unknownObject = appointment.Recipients[i];
                            Recipient recipient = unknownObject as Recipient;                          

                            if (recipient != null && eventInfo.Attendees != null)
                            {
                                foreach (AttendeeInfo attendee in eventInfo.Attendees.Attendees)
                                {
                                    if (attendee.Email == recipient.Address)
                                    {
                                        if (attendee.Status != null)
                                        {                                            
                                            recipient.TrackingStatus = (OlTrackingStatus)attendee.Status.Value;                                            
                                        }
                                        if (attendee.AttendeeType != null)
                                        {
                                            recipient.Type = attendee.AttendeeType.Value;
                                        }

                                        break;
                                    }
                                }
                            }                                                        

                            // Each recipient wrapper is released inside the loop.
                            if (unknownObject != null && Marshal.IsComObject(unknownObject))
                            {
                                Marshal.ReleaseComObject(unknownObject);
                                unknownObject = null;
                            }
                        }

                        Directory.Delete(directory, true);
                    }

                    if (appointment != null)
                    {
                        // Saved again so the recipient changes persist, then the entry ID is
                        // copied into mailItem for AddItem to reopen.
                        appointment.Save();
                        mailItem.EntryID = appointment.EntryID;

                        // Applies the status worked out while scanning the attendees; 0 when
                        // neither the organizer nor the attendee case matched.
                        appointment.MeetingStatus = (OlMeetingStatus)organizerFlag;

                        // A pending response shows as tentative. Otherwise BusyStatus comes from
                        // the event, defaulting to 0 when the event has none.
                        if (statusIsOk)
                        {
                            appointment.BusyStatus = OlBusyStatus.olTentative;
                        }
                        else
                        {
                            appointment.BusyStatus = (OlBusyStatus)(eventInfo.BusyStatus != null ? eventInfo.BusyStatus.Value : 0);
                        }

                        // The method's result is AddAppointmentOOM's result; an appointment
                        // created up to this point remains even if that call fails.
                        ret = AddAppointmentOOM(mailItem, eventInfo, appointment);
                    }


                  
                }
                catch(System.Exception e)
                {
                    Logger.Instance.WriteException("DisplayItemAttendees", e);
                }
            }

            return ret;
        }

        /// <summary>
        /// Always returns true without touching the item.
        /// </summary>
        public override bool DisplayItemFlags(Item mailItem, object oItem)
        {           
            return true;
        }

        /// <summary>
        /// Always returns true and changes nothing.
        /// </summary>
        public override bool DisplayItem(Item mailItem, object oItem)
        {                       
            return true;
        }

        /// <summary>
        /// The checksum is LastModificationTime in ticks, as a decimal string, so any save that
        /// updates the modification time changes it.
        /// </summary>
        public override string GetItemChecksum(Redemption.RDOMail oItem)
        {
            return Convert.ToString(oItem.LastModificationTime.Ticks);
        }

        /// <summary>
        /// Appointments carry no flags here: the result is always 0.
        /// </summary>
        public override long GetItemFlag(Redemption.RDOMail oItem)
        {
            return 0;
        }

        /// <summary>
        /// Always returns true; no change is made.
        /// </summary>
        public override bool ChangeItemFlag(Zaltavex.OutlookConnectorObjects.Objects.Item mailItem)
        {
            return true;
        }
        /// <summary>
        /// Copies the parsed event onto the imported Outlook appointment through the object model.
        /// Returns false on any exception, or when attachments or exceptions fail to apply. A
        /// non-null body is not set here; it is stored in item.SpecialData for AddItem to write as
        /// HTML.
        /// </summary>
        private bool AddAppointmentOOM(Item item, EventInfo eventInfo, AppointmentItem outlookAppointment)
        {
            Logger.Instance.WriteLog(LogLevel.DEBUG, "OOM AddAppointment started");

            // noleap stays true unless a yearly series starts or ends on 29 February; in that case
            // DayOfMonth, MonthOfYear and DayOfWeekMask are not set.
            bool noleap = true;
            try
            {                
                // Recurrence is cleared and categories, body and reminder are reset and saved
                // first. Fields the event does not provide therefore end up empty instead of
                // keeping what the import set.
                outlookAppointment.ClearRecurrencePattern();                
                outlookAppointment.Save();

                outlookAppointment.Categories         = string.Empty;
                outlookAppointment.Body               = string.Empty;
                outlookAppointment.ReminderSet        = false;
                outlookAppointment.ReminderMinutesBeforeStart = 0;

                outlookAppointment.Save();

                if (eventInfo.AllDayEvent != null)
                {
                    outlookAppointment.AllDayEvent = eventInfo.AllDayEvent.Value;
                }

                if (eventInfo.Body != null)
                {
                    // Replaces the EventInfo in SpecialData with the body string; AddItem checks
                    // for a string there after the loader returns.
                    item.SpecialData = eventInfo.Body;
                }

                if (eventInfo.Categories != null)
                {
                    outlookAppointment.Categories = eventInfo.Categories;
                }

                // Start and end zones are set to the same Outlook zone, chosen from the event's
                // TimeZone and TimeZoneID.
                if (eventInfo.TimeZone != null)
                {
                    outlookAppointment.StartTimeZone = TimezonesManager.Instance.GetOutlookTimezone(eventInfo.TimeZone,eventInfo.TimeZoneID);
                    outlookAppointment.EndTimeZone = outlookAppointment.StartTimeZone;
                }

                // All-day start and end are converted without ToLocalTime, which keeps the
                // calendar date; timed values are converted to local time first. AllDayEvent is
                // set above, so this branch sees the event's own value.
                if (outlookAppointment.AllDayEvent)
                {
                    if (eventInfo.Start != null)
                    {
                        outlookAppointment.Start = CalendarConvert.ConvertToAlternativeCalendar(eventInfo.Start.Value);
                    }

                    if (eventInfo.End != null)
                    {
                        outlookAppointment.End = CalendarConvert.ConvertToAlternativeCalendar(eventInfo.End.Value);
                    }
                }
                else
                {
                    if (eventInfo.Start != null)
                    {
                        outlookAppointment.Start = CalendarConvert.ConvertToAlternativeCalendar(eventInfo.Start.Value).ToLocalTime();
                    }
                    if (eventInfo.End != null)
                    {
                        outlookAppointment.End = CalendarConvert.ConvertToAlternativeCalendar(eventInfo.End.Value).ToLocalTime();
                    }
                }

                if (eventInfo.Location != null)
                {
                    outlookAppointment.Location = eventInfo.Location;
                }

                if (eventInfo.Reminder != null)
                {
                    // A reminder in the event turns the reminder back on after the reset above.
                    outlookAppointment.ReminderSet = true;
                    outlookAppointment.ReminderMinutesBeforeStart = eventInfo.Reminder.Value;
                }

                if (eventInfo.Sensitivity != null)
                {
                    // The numeric sensitivity is cast straight to OlSensitivity.
                    outlookAppointment.Sensitivity = (OlSensitivity)eventInfo.Sensitivity.Value;
                }

                if (eventInfo.Sequence != null)
                {
                    // Sequence is written to the same named property GetItem reads it from.
                    outlookAppointment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/82010003", eventInfo.Sequence);
                }

                if (eventInfo.Subject != null)
                {
                    outlookAppointment.Subject = eventInfo.Subject;
                }

                Logger.Instance.WriteLog(LogLevel.DEBUG,string.Format("Event subject: {0}, {1}, {2}", eventInfo.Subject, item.Uid, item.ParentFolder.FullPath));

                // Saved before the recurrence is built, so GetRecurrencePattern works on an
                // appointment whose start, end and zone are already set.
                outlookAppointment.Save();

                if (eventInfo.Recurrence != null && eventInfo.Recurrence.RecurrenceType != null)
                {
                    RecurrencePattern recurrencePattern = outlookAppointment.GetRecurrencePattern();

                    recurrencePattern.RecurrenceType = (OlRecurrenceType)eventInfo.Recurrence.RecurrenceType.Value;

                    // Types below olRecursYearly take Interval as it is. Yearly types express it
                    // in months, so an interval of 2 years becomes 24.
                    if (eventInfo.Recurrence.RecurrenceType.Value < (int)OlRecurrenceType.olRecursYearly)
                    {
                        if (eventInfo.Recurrence.Interval != null)
                        {
                            recurrencePattern.Interval  = eventInfo.Recurrence.Interval.Value;
                        }
                    }
                    else
                    {
                        if (eventInfo.Recurrence.Interval != null)
                        {
                            recurrencePattern.Interval = eventInfo.Recurrence.Interval.Value*12;
                        }                       

                        try
                        {
                            DateTime start = outlookAppointment.Start;
                            DateTime end = outlookAppointment.End;

                            // A yearly series anchored on 29 February clears noleap. If reading
                            // Start or End fails, noleap stays true and the failure is only
                            // logged.
                            noleap = !(start.Day == 29 && start.Month == 2 ||
                                       end.Day == 29 && end.Month == 2);

                        }
                        catch (System.Exception e)
                        {
                            Logger.Instance.WriteLog(LogLevel.DEBUG,string.Format("Incorrect Start/End: {0}", e.Message));
                        }
                    }               

                    if (noleap)
                    {
                        if (eventInfo.Recurrence.DayOfMonth != null)
                        {
                            recurrencePattern.DayOfMonth = eventInfo.Recurrence.DayOfMonth.Value;
                        }

                        if (eventInfo.Recurrence.MonthOfYear != null)
                        {
                            recurrencePattern.MonthOfYear = eventInfo.Recurrence.MonthOfYear.Value;
                        }

                        // weekly recurrence
                        if (eventInfo.Recurrence.RecurrenceType != (int)OlRecurrenceType.olRecursDaily && eventInfo.Recurrence.DayOfWeekMask != null)
                        {
                            recurrencePattern.DayOfWeekMask = (OlDaysOfWeek)eventInfo.Recurrence.DayOfWeekMask.Value;
                        }
                    }                    

                    // Instance and Occurrences are applied for every recurrence type whenever they
                    // are present.
                    if (eventInfo.Recurrence.Instance != null)
                    {
                        recurrencePattern.Instance = eventInfo.Recurrence.Instance.Value;
                    }

                    if (eventInfo.Recurrence.Occurrences != null)
                    {
                        recurrencePattern.Occurrences = eventInfo.Recurrence.Occurrences.Value;
                    }

                    if (eventInfo.Recurrence.Until != null)
                    {
                        // Until is capped at year 4500: a requested year of 9999 is stored back
                        // into the event as 1 January 4500. An Until earlier than the
                        // appointment's UTC start removes the recurrence altogether.
                        DateTime requestedUntil = eventInfo.Recurrence.Until.Value;
                        if (requestedUntil.Year > 4500)
                        {
                            eventInfo.Recurrence.Until = new DateTime(4500, 1, 1);
                        }

                        if (eventInfo.Recurrence.Until.Value >= outlookAppointment.StartUTC)                        
                        {
                            DateTime until = eventInfo.Recurrence.Until.Value;
                            until = until.ToLocalTime();
                            // The end is moved to local time and then one minute earlier, so an
                            // Until at 00:00 local gives a pattern end of 23:59 on the previous
                            // day.
                            DateTime patternEndDate = until.AddSeconds(-60);

                            try
                            {
                                recurrencePattern.PatternEndDate = CalendarConvert.ConvertToAlternativeCalendar(patternEndDate);
                            }
                            catch (System.Exception)
                            {
                                // If Outlook rejects the date, SanitizeDateTime adjusts the same
                                // value and the assignment is retried once.
                                recurrencePattern.PatternEndDate = SanitizeDateTime(CalendarConvert.ConvertToAlternativeCalendar(patternEndDate));
                            }
                        }
                        else
                        {
                            // Clearing here leaves a single appointment; the Save below persists
                            // that.
                            outlookAppointment.ClearRecurrencePattern();
                        }                        
                    }
                    outlookAppointment.Save();
                }

                // Attachments are added through AddAttachmentsOOM. A failure returns false after
                // the appointment has already been saved with the fields above.
                if (eventInfo.Attachments != null)
                {
                    if (!AddAttachmentsOOM(eventInfo.Attachments, outlookAppointment.Attachments))
                    {
                        Logger.Instance.WriteLog("AddAppointment end, err1");
                        return false;
                    }

                    outlookAppointment.Save();
                }

                // Exceptions are applied only for recurring events, after the pattern has been
                // saved.
                if (eventInfo.Recurrence != null && eventInfo.Exceptions != null)
                {
                    if (!AddExceptionsOOM(eventInfo.Exceptions, outlookAppointment))
                    {
                        Logger.Instance.WriteLog("AddAppointment end, err2");
                        return false;
                    }

                    outlookAppointment.Save();
                }

                // The appointment is reopened through the session by item.EntryID, and the
                // reminder next-time property is set. Folders shared to or from another user get 1
                // January 4500. Other folders get LastAcknowledge when the event has one; without
                // it the property is left alone.
                if (eventInfo.Reminder != null)
                {
                    var entryitem = (AppointmentItem)m_parentItemManager.Application.Session.GetItemFromID(item.EntryID);

                    if (item.ParentFolder.ShareType == ShareType.SHARED_TO ||
                        item.ParentFolder.ShareType == ShareType.SHARED_FROM)
                    {
                        entryitem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/85600040", new DateTime(4500, 1, 1)); // PidLidReminderNextTime
                        entryitem.Save();
                    }
                    else
                    {
                        if (eventInfo.LastAcknowledge != null)
                        {
                            DateTime lastacknowledge = eventInfo.LastAcknowledge.Value;

                            // Years past 4500 are capped at that date without conversion; other
                            // values go through ConvertToAlternativeCalendar.
                            if (lastacknowledge.Year > 4500)
                            {
                                lastacknowledge = new DateTime(4500, 1, 1);
                            }
                            else
                            {
                                lastacknowledge = CalendarConvert.ConvertToAlternativeCalendar(lastacknowledge);
                            }

                            entryitem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/85600040", lastacknowledge); // PidLidReminderNextTime
                            entryitem.Save();
                        }
                    }

                    if (entryitem != null && Marshal.IsComObject(entryitem))
                    {
                        Marshal.ReleaseComObject(entryitem);
                        entryitem = null;
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception from Outlook aborts with false; changes already saved stay on the
                // appointment.
                Logger.Instance.WriteException(string.Format("EventItemManager Addappointment Exception", new object[] { }), e);

                return false;
            }

            Logger.Instance.WriteLog(LogLevel.DEBUG, "AddAppointment ended");

            return true;
        }
        /// <summary>
        /// Applies each exception to its occurrence in the saved series, found by the original
        /// start time converted to local time. A failure on one exception is logged and the loop
        /// moves on. False is returned only when the pattern itself cannot be read or the
        /// enumeration throws.
        /// </summary>
        private bool AddExceptionsOOM(ExceptionsInfo exceptions, AppointmentItem outlookAppointment)
        {
            RecurrencePattern recurrencePattern = null;
            try
            {
                recurrencePattern = outlookAppointment.GetRecurrencePattern();

                AppointmentItem item = null;
            
                foreach (ExceptionInfo exception in exceptions.Exceptions)
                {
                    // Exceptions without a start time cannot be located and are skipped.
                    if (exception.ExceptionStartTime != null)
                    {
                        try
                        {
                            DateTime startTime = CalendarConvert.ConvertToAlternativeCalendar(exception.ExceptionStartTime.Value).ToLocalTime();
                           
                            // GetOccurrence looks for the occurrence at that exact local time. A
                            // deleted exception removes it; otherwise only the fields present in
                            // the exception are changed.
                            item = recurrencePattern.GetOccurrence(startTime);

                            if (item != null)
                            {
                                //delete
                                if (exception.IsDeleted != null && exception.IsDeleted.Value)
                                {
                                    item.Delete();
                                }
                                else
                                {
                                    if (exception.AllDayEvent != null)
                                    {
                                        item.AllDayEvent = exception.AllDayEvent.Value;
                                    }

                                    // All-day dates keep their calendar value; timed ones are
                                    // converted to local time, as in AddAppointmentOOM.
                                    if (item.AllDayEvent)
                                    {
                                        if (exception.Start != null)
                                        {
                                            item.Start = CalendarConvert.ConvertToAlternativeCalendar(exception.Start.Value);
                                        }

                                        if (exception.End != null)
                                        {
                                            item.End = CalendarConvert.ConvertToAlternativeCalendar(exception.End.Value);
                                        }
                                    }
                                    else
                                    {
                                        if (exception.Start != null)
                                        {
                                            item.Start = CalendarConvert.ConvertToAlternativeCalendar(exception.Start.Value).ToLocalTime();
                                        }
                                        if (exception.End != null)
                                        {
                                            item.End = CalendarConvert.ConvertToAlternativeCalendar(exception.End.Value).ToLocalTime();
                                        }
                                    }

                                    // Unlike the main event, the exception body is set directly as
                                    // plain Body.
                                    if (exception.Body != null)
                                    {
                                        item.Body = exception.Body;
                                    }

                                    if (exception.BusyStatus != null)
                                    {
                                        // BusyStatus goes through Convert.ToInt32 before the enum
                                        // cast.
                                        item.BusyStatus = (OlBusyStatus)Convert.ToInt32(exception.BusyStatus);
                                    }

                                    if (exception.Location != null)
                                    {
                                        item.Location = exception.Location;
                                    }

                                    if (exception.Reminder != null)
                                    {
                                        item.ReminderSet = true;
                                        // Setting a reminder minute count also switches the
                                        // reminder on for that occurrence.
                                        item.ReminderMinutesBeforeStart = exception.Reminder.Value;
                                    }

                                    if (exception.Subject != null)
                                    {
                                        item.Subject = exception.Subject;
                                    }

                                    //save
                                    item.Save();
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            Logger.Instance.WriteLog(string.Format(
                                                         "EventItemManager AddExceptions: {0}\n\n{1}\n",
                                                         e.Message,
                                                         e.StackTrace
                                                         ));
                        }
                        finally
                        {
                            // Released in finally whether or not the update succeeded, and reset
                            // to null so a failure on the next exception cannot release it twice.
                            if (item != null && Marshal.IsComObject(item))
                            {
                                Marshal.ReleaseComObject(item);
                                item = null;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.WriteLog(string.Format(
                    "EventItemManager AddExceptions general exception: {0}, {1}",
                    ex.Message,
                    ex.StackTrace));
                return false;
            }
            finally
            {
                // The pattern is released on both the success and the failure paths.
                if (recurrencePattern != null && Marshal.IsComObject(recurrencePattern))
                {
                    Marshal.ReleaseComObject(recurrencePattern);
                    recurrencePattern = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Calls to this method are omitted unless the DEBUG symbol is defined where they are made,
        /// so the message is logged only in such builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugLog(string msg)
        {
            Logger.Instance.WriteLog(LogLevel.DEBUG, msg);
        }

    }
}
