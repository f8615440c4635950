/*
 * Loads a calendar appointment from XML and copies the child elements it recognises into public
 * fields. Matching is on the exact element name, prefix included. Parse(string) loads a file and
 * hands the root element to Parse(XmlNode); any exception on that path is logged and turned into
 * false. Nested elements for attendees, exceptions, recurrence and attachments go to their own
 * info types. An AirSyncBase body is read through AddBody. Cleanup releases whatever the parsed
 * attachments hold.
 */
using Zaltavex.GarviTra.Log;
using System;
using System.Xml;

namespace Zaltavex.OutlookConnectorAddIn
{
    public class EventInfo
    {
        /// <summary>
        /// The nullable fields stay null when their element is absent, so a caller can tell "not
        /// sent" apart from a default value such as false or 0.
        /// </summary>
        public Nullable<bool> AllDayEvent;
        public AttachmentsInfo Attachments;
        public AttendeesInfo Attendees;
        public string Body;

        public Nullable<int> BusyStatus;
        public string Categories;
        public Nullable<DateTime> End;
        public ExceptionsInfo Exceptions;
        public string Location;
        public Nullable<int> MeetingStatus;
        public string OrganizerEmail;
        public string OrganizerName;
        public string Uid; //Unique ID
        public RecurrenceInfo Recurrence;
        public Nullable<int> Reminder;
        public Nullable<DateTime> LastAcknowledge;
        /// <summary>
        /// Only SetZaltaVexFlags sets this, and only ever to true; parsing never clears it.
        /// </summary>
        public bool ResponseRequested;
        public Nullable<int> Sensitivity;
        public Nullable<int> Sequence;
        public Nullable<DateTime> Start;
        public string Subject;
        public string TimeZone;
        public string TimeZoneID;
        public bool Undisclosed;

        /// <summary>
        /// Loading and parsing share one try block. Malformed XML, a missing file, or a
        /// FormatException from Convert.ToInt32 in Parse(XmlNode) is logged and gives false. In
        /// that case the fields may be partly filled.
        /// </summary>
        public bool Parse(string appointmentFilename)
        {
            try
            {
                Logger.Instance.WriteLog("Parsing Appointment " + appointmentFilename);
                var document = new XmlDocument();
                document.Load(appointmentFilename);
                return Parse(document.DocumentElement);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to parse appointment file", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the AttachmentsInfo from the node and reports the result of its Parse through
        /// success. The object is returned even when parsing failed.
        /// </summary>
        public AttachmentsInfo AddAttachments(XmlNode node, out bool success)
        {
            var attachments = new AttachmentsInfo(node);
            success = attachments.Parse();
            return attachments;
        }

        /// <summary>
        /// Looks only at direct children named Data and Type, skipping any with no child node. It
        /// succeeds only when exactly two such elements were counted. With Data and Type both
        /// present it returns the Data text and success is true. With Data alone it returns "" and
        /// success is false. The count is per element, so two Data elements and no Type also reach
        /// 2, and the last Data wins.
        /// </summary>
        protected string AddBody(XmlNode xmlBody, out bool success)
        {
            var body = "";
            var type = "";
            var numberOfResults = 0;
            success = false;
            foreach (XmlNode child in xmlBody.ChildNodes)
            {
                if (child.FirstChild == null) continue;
                switch (child.Name)
                {
                    case "Data":
                        body = child.FirstChild.Value;
                        numberOfResults++;
                        break;
                    case "Type":
                        type = child.FirstChild.Value;
                        numberOfResults++;
                        break;
                }
            }
            if (numberOfResults != 2)
            {
                return "";
            }
            success = true;
            return body;
        }

        /// <summary>
        /// Each child is matched by name, and names not listed are ignored. A repeated element
        /// overwrites the earlier value. The value used is InnerText, which joins all descendant
        /// text. Non-numeric or empty text in an integer element makes Convert.ToInt32 throw, and
        /// this method does not catch it. The result starts as true and is changed only by
        /// AirSyncBase:Body and Attachments, so it reflects the last of those elements seen.
        /// </summary>
        public bool Parse(XmlNode xmlEvent)
        {
            var success = true;
            foreach (XmlNode child in xmlEvent.ChildNodes)
            {
                var value = child.InnerText;
                switch (child.Name)
                {
                    case "Cal:AllDayEvent":
                        // Only the exact text "1" gives true; any other text, including "true",
                        // gives false rather than null.
                        AllDayEvent = value == "1";
                        break;
                    case "Cal:Attendees":
                        Attendees = new AttendeesInfo(child);
                        break;
                    case "Cal:Body":
                        Body = value;
                        break;
                    // Both Cal:Body and AirSyncBase:Body write Body, so whichever comes later in
                    // the document wins.
                    case "AirSyncBase:Body":
                        Body = AddBody(child,out success);
                        break;
                    case "Cal:BusyStatus":
                        BusyStatus = Convert.ToInt32(value);
                        break;
                    case "Cal:Categories":
                        Categories = GenericItemManager.CategoriesImport(child);
                        break;
                    case "Cal:Start":
                        Start = GenericItemManager.DateConvert(value
                            , true);
                        break;
                    case "Cal:End":
                        End = GenericItemManager.DateConvert(value
                            , true);
                        break;
                    case "Cal:Exceptions":
                        Exceptions = new ExceptionsInfo(child);
                        break;
                    case "Cal:Location":
                        Location = value;
                        break;
                    case "Cal:MeetingStatus":
                        MeetingStatus = Convert.ToInt32(value);
                        break;
                    case "Cal:OrganizerEmail":
                        OrganizerEmail = value;
                        break;
                    case "Cal:OrganizerName":
                        OrganizerName = value;
                        break;
                    case "Cal:Recurrence":
                        Recurrence = new RecurrenceInfo(child);
                        break;
                    case "Cal:Reminder":
                        Reminder = Convert.ToInt32(value);
                        break;
                    case "Sequence":
                        Sequence = Convert.ToInt32(value);
                        break;
                    case "Cal:Subject":
                        Subject = value;
                        break;
                    case "Cal:UID":
                        Uid = value;
                        break;
                    // The ReminderDueBy element is stored in LastAcknowledge.
                    case "ReminderDueBy":
                        LastAcknowledge = GenericItemManager.DateConvert(value, true);
                        break;
                    case "Sensitivity":
                        Sensitivity = Convert.ToInt32(value);
                        break;
                    case "Undisclosed":
                        Undisclosed = value == "1";
                        break;
                    case "ZaltaVexFlags":
                       SetZaltaVexFlags(value);
                        break;
                    case "Attachments":
                        Attachments = AddAttachments(child,out success);
                        break;
                    case "Cal:TimeZone":
                        TimeZone = value;
                        break;
                    case "TimeZoneID":
                        TimeZoneID = value;
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Does nothing when no Attachments element was parsed.
        /// </summary>
        public void Cleanup()
        {
            if (Attachments != null)
            {
                Attachments.Cleanup();
            }
        }

        /// <summary>
        /// Text that is not an integer is ignored. For an integer, only bit 32 is tested: "33"
        /// gives 33 &amp; 32 = 32, so ResponseRequested becomes true, while "16" leaves it
        /// unchanged.
        /// </summary>
        void SetZaltaVexFlags(string flagsString)
        {
            int flagsInt = 0;
            if (Int32.TryParse(flagsString, out flagsInt))
            {
                if ((flagsInt & 32) == 32)
                {
                    ResponseRequested = true;
                }
            }
        }
    }
}
