// Stand-in for Outlook's item objects (MailItem, PostItem, MeetingItem, AppointmentItem, ContactItem, DistListItem, NoteItem, TaskItem, JournalItem, DocumentItem) and their recipients, attachments, user properties and recurrence, over the shared in-memory items.
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn.Mapi;

namespace OfficeStandIn.Outlook
{
    /// <summary>
    /// What every Outlook item has; each item interface is implemented by its own class below, so that
    /// "item is MailItem" and the like answer as in Outlook.
    /// </summary>
    internal abstract class OutlookItem : IMapiItem
    {
        private readonly StandInApplication m_application;
        private readonly MapiMessage m_message;

        protected OutlookItem(StandInApplication application, MapiMessage message)
        {
            m_application = application;
            m_message = message;
        }

        public MapiMessage Message
        {
            get { return m_message; }
        }

        protected StandInApplication App
        {
            get { return m_application; }
        }

        public static object Wrap(StandInApplication application, MapiMessage message)
        {
            if (message == null)
            {
                return null;
            }
            switch (message.Kind)
            {
                case ItemKind.Post:
                    return new OutlookPostItem(application, message);
                case ItemKind.Meeting:
                    return new OutlookMeetingItem(application, message);
                case ItemKind.Appointment:
                    return new OutlookAppointmentItem(application, message);
                case ItemKind.Contact:
                    return new OutlookContactItem(application, message);
                case ItemKind.DistList:
                    return new OutlookDistListItem(application, message);
                case ItemKind.Note:
                    return new OutlookNoteItem(application, message);
                case ItemKind.Task:
                    return new OutlookTaskItem(application, message);
                case ItemKind.Journal:
                    return new OutlookJournalItem(application, message);
                case ItemKind.Document:
                    return new OutlookDocumentItem(application, message);
                default:
                    return new OutlookMailItem(application, message);
            }
        }

        public Application Application
        {
            get { return m_application; }
        }

        public Attachments Attachments
        {
            get { return new StandInAttachments(m_message); }
        }

        public string Body
        {
            get { return m_message.Body; }
            set { m_message.Body = value; }
        }

        /// <summary>
        /// The getter returns a stored number if there is one. Otherwise it returns HTML or plain
        /// text depending on whether an HTML body exists, so an RTF-only item reports
        /// olFormatRichText only after it has been set. The setter only stores the number and
        /// leaves the body untouched, unlike Outlook, which converts the body to the new format.
        /// </summary>
        public OlBodyFormat BodyFormat
        {
            get
            {
                var format = m_message.Properties.Get(Tags.Named("item", "BodyFormat"));
                if (format != null)
                {
                    return (OlBodyFormat)Convert.ToInt32(format, CultureInfo.InvariantCulture);
                }
                return m_message.HasHtmlBody ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;
            }
            set
            {
                m_message.Properties.Set(Tags.Named("item", "BodyFormat"), (int)value);
            }
        }

        public string Categories
        {
            get { return m_message.Properties.GetString(Tags.Categories); }
            set { m_message.Properties.Set(Tags.Categories, value); }
        }

        public DateTime CreationTime
        {
            get { return m_message.CreationTime; }
        }

        public string EntryID
        {
            get { return m_message.EntryID; }
        }

        public OlFlagIcon FlagIcon
        {
            get { return (OlFlagIcon)m_message.Properties.GetInt(Tags.FollowupIcon); }
            set { m_message.Properties.Set(Tags.FollowupIcon, (int)value); }
        }

        public OlFlagStatus FlagStatus
        {
            get { return (OlFlagStatus)m_message.Properties.GetInt(Tags.FlagStatus); }
            set { m_message.Properties.Set(Tags.FlagStatus, (int)value); }
        }

        public string HTMLBody
        {
            get { return m_message.HtmlBody; }
            set { m_message.HtmlBody = value; }
        }

        public DateTime LastModificationTime
        {
            get { return m_message.LastModificationTime; }
        }

        public object MAPIOBJECT
        {
            get { return m_message; }
        }

        public string MessageClass
        {
            get { return m_message.MessageClass; }
            set { m_message.MessageClass = value; }
        }

        public object Parent
        {
            get { return m_application.Wrap(m_message.Folder); }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return new StandInPropertyAccessor(m_message.Properties, null); }
        }

        public object RTFBody
        {
            get { return m_message.RtfBody; }
            set { m_message.RtfBody = value as byte[]; }
        }

        public DateTime ReceivedTime
        {
            get { return m_message.Properties.GetDate(Tags.ReceivedTime); }
        }

        public Recipients Recipients
        {
            get { return new StandInRecipients(m_message); }
        }

        public OlSensitivity Sensitivity
        {
            get { return (OlSensitivity)m_message.Properties.GetInt(Tags.Sensitivity); }
            set { m_message.Properties.Set(Tags.Sensitivity, (int)value); }
        }

        public int Size
        {
            get { return m_message.Size; }
        }

        public string Subject
        {
            get { return m_message.Properties.GetString(Tags.Subject); }
            set { m_message.Properties.Set(Tags.Subject, value); }
        }

        public bool UnRead
        {
            get { return m_message.UnRead; }
            set { m_message.UnRead = value; }
        }

        public UserProperties UserProperties
        {
            get { return new StandInUserProperties(m_message); }
        }

        /// <summary>
        /// With olPromptForSave this stub neither asks the user nor saves, and olDiscard does
        /// nothing; Outlook asks the user whether to save for olPromptForSave.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave)
            {
                m_message.Save();
            }
        }

        /// <summary>
        /// Outlook's Copy: a saved duplicate in the same folder.
        /// </summary>
        public object Copy()
        {
            if (m_message.IsNew)
            {
                return m_application.Wrap(m_message.Clone(m_message.Store, m_message.Folder));
            }
            return m_application.Wrap(m_message.CopyTo(m_message.Folder));
        }

        /// <summary>
        /// Outlook's Delete: to Deleted Items, or for good when already there.
        /// </summary>
        public void Delete()
        {
            m_message.Delete(true);
        }

        public object Move(MAPIFolder DestFldr)
        {
            return m_application.Wrap(m_message.MoveTo(MapiFolder.Unwrap(DestFldr)));
        }

        public void Save()
        {
            m_message.Save();
        }

        public void SaveAs(string Path, object Type = null)
        {
            MessageFiles.SaveAs(m_message, Path, Type is OlSaveAsType || Type is int ? Convert.ToInt32(Type, CultureInfo.InvariantCulture) : (int)OlSaveAsType.olMSG);
        }
    }

    internal sealed class OutlookMailItem : OutlookItem, MailItem
    {
        public OutlookMailItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookPostItem : OutlookItem, PostItem
    {
        public OutlookPostItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookMeetingItem : OutlookItem, MeetingItem
    {
        public OutlookMeetingItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookNoteItem : OutlookItem, NoteItem
    {
        public OutlookNoteItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookTaskItem : OutlookItem, TaskItem
    {
        public OutlookTaskItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookJournalItem : OutlookItem, JournalItem
    {
        public OutlookJournalItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookDocumentItem : OutlookItem, DocumentItem
    {
        public OutlookDocumentItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookDistListItem : OutlookItem, DistListItem
    {
        public OutlookDistListItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }
    }

    internal sealed class OutlookContactItem : OutlookItem, ContactItem
    {
        public OutlookContactItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }

        public string AssistantTelephoneNumber
        {
            get { return ContactData.Get(Message, "AssistantTelephoneNumber"); }
            set { ContactData.Set(Message, "AssistantTelephoneNumber", value); }
        }

        public string Business2TelephoneNumber
        {
            get { return ContactData.Get(Message, "Business2TelephoneNumber"); }
            set { ContactData.Set(Message, "Business2TelephoneNumber", value); }
        }

        public string BusinessTelephoneNumber
        {
            get { return ContactData.Get(Message, "BusinessTelephoneNumber"); }
            set { ContactData.Set(Message, "BusinessTelephoneNumber", value); }
        }

        public string CallbackTelephoneNumber
        {
            get { return ContactData.Get(Message, "CallbackTelephoneNumber"); }
            set { ContactData.Set(Message, "CallbackTelephoneNumber", value); }
        }

        public string CarTelephoneNumber
        {
            get { return ContactData.Get(Message, "CarTelephoneNumber"); }
            set { ContactData.Set(Message, "CarTelephoneNumber", value); }
        }

        public string CompanyMainTelephoneNumber
        {
            get { return ContactData.Get(Message, "CompanyMainTelephoneNumber"); }
            set { ContactData.Set(Message, "CompanyMainTelephoneNumber", value); }
        }

        public string Email1Address
        {
            get { return ContactData.Get(Message, "Email1Address"); }
            set { ContactData.Set(Message, "Email1Address", value); }
        }

        public string Email2Address
        {
            get { return ContactData.Get(Message, "Email2Address"); }
            set { ContactData.Set(Message, "Email2Address", value); }
        }

        public string Email3Address
        {
            get { return ContactData.Get(Message, "Email3Address"); }
            set { ContactData.Set(Message, "Email3Address", value); }
        }

        public string FullName
        {
            get { return ContactData.Get(Message, "FullName"); }
            set { ContactData.Set(Message, "FullName", value); }
        }

        public string Home2TelephoneNumber
        {
            get { return ContactData.Get(Message, "Home2TelephoneNumber"); }
            set { ContactData.Set(Message, "Home2TelephoneNumber", value); }
        }

        public string HomeTelephoneNumber
        {
            get { return ContactData.Get(Message, "HomeTelephoneNumber"); }
            set { ContactData.Set(Message, "HomeTelephoneNumber", value); }
        }

        public string MobileTelephoneNumber
        {
            get { return ContactData.Get(Message, "MobileTelephoneNumber"); }
            set { ContactData.Set(Message, "MobileTelephoneNumber", value); }
        }

        public string OtherTelephoneNumber
        {
            get { return ContactData.Get(Message, "OtherTelephoneNumber"); }
            set { ContactData.Set(Message, "OtherTelephoneNumber", value); }
        }

        public string PagerNumber
        {
            get { return ContactData.Get(Message, "PagerNumber"); }
            set { ContactData.Set(Message, "PagerNumber", value); }
        }

        public string PrimaryTelephoneNumber
        {
            get { return ContactData.Get(Message, "PrimaryTelephoneNumber"); }
            set { ContactData.Set(Message, "PrimaryTelephoneNumber", value); }
        }

        public string RadioTelephoneNumber
        {
            get { return ContactData.Get(Message, "RadioTelephoneNumber"); }
            set { ContactData.Set(Message, "RadioTelephoneNumber", value); }
        }

        public string TTYTDDTelephoneNumber
        {
            get { return ContactData.Get(Message, "TTYTDDTelephoneNumber"); }
            set { ContactData.Set(Message, "TTYTDDTelephoneNumber", value); }
        }
    }

    internal sealed class OutlookAppointmentItem : OutlookItem, AppointmentItem
    {
        public OutlookAppointmentItem(StandInApplication application, MapiMessage message)
            : base(application, message)
        {
        }

        public bool AllDayEvent
        {
            get { return Message.Properties.GetBool(Tags.AllDayEvent); }
            set { Message.Properties.Set(Tags.AllDayEvent, value); }
        }

        public OlBusyStatus BusyStatus
        {
            get { return (OlBusyStatus)AppointmentData.GetIntOrDefault(Message, Tags.BusyStatus, (int)OlBusyStatus.olBusy); }
            set { Message.Properties.Set(Tags.BusyStatus, (int)value); }
        }

        public DateTime Start
        {
            get { return Message.Properties.GetDate(Tags.AppointmentStart); }
            set { Message.Properties.Set(Tags.AppointmentStart, value); }
        }

        public DateTime End
        {
            get { return Message.Properties.GetDate(Tags.AppointmentEnd); }
            set { Message.Properties.Set(Tags.AppointmentEnd, value); }
        }

        public DateTime StartUTC
        {
            get { return AppointmentData.ToUtc(Start); }
            set { Start = AppointmentData.FromUtc(value); }
        }

        public Microsoft.Office.Interop.Outlook.TimeZone StartTimeZone
        {
            get { return Zone(AppointmentData.StartTimeZoneKey); }
            set { Message.Properties.Set(AppointmentData.StartTimeZoneKey, value == null ? null : value.ID); }
        }

        public Microsoft.Office.Interop.Outlook.TimeZone EndTimeZone
        {
            get { return Zone(AppointmentData.EndTimeZoneKey); }
            set { Message.Properties.Set(AppointmentData.EndTimeZoneKey, value == null ? null : value.ID); }
        }

        public string GlobalAppointmentID
        {
            get { return AppointmentData.GlobalAppointmentId(Message); }
        }

        public string Location
        {
            get { return Message.Properties.GetString(Tags.Location); }
            set { Message.Properties.Set(Tags.Location, value); }
        }

        public OlMeetingStatus MeetingStatus
        {
            get { return (OlMeetingStatus)Message.Properties.GetInt(Tags.MeetingStatus); }
            set { Message.Properties.Set(Tags.MeetingStatus, (int)value); }
        }

        public int ReminderMinutesBeforeStart
        {
            get { return AppointmentData.GetIntOrDefault(Message, Tags.ReminderMinutesBeforeStart, 15); }
            set { Message.Properties.Set(Tags.ReminderMinutesBeforeStart, value); }
        }

        public bool ReminderSet
        {
            get { return Message.Properties.GetBool(Tags.ReminderSet); }
            set { Message.Properties.Set(Tags.ReminderSet, value); }
        }

        public void ClearRecurrencePattern()
        {
            Message.Recurrence = null;
        }

        public RecurrencePattern GetRecurrencePattern()
        {
            AppointmentData.GetOrCreateRecurrence(Message, Tags.AppointmentStart);
            return new StandInRecurrencePattern(App, Message);
        }

        private Microsoft.Office.Interop.Outlook.TimeZone Zone(string key)
        {
            var id = Message.Properties.GetString(key);
            if (id.Length == 0)
            {
                return App.TimeZones.CurrentTimeZone;
            }
            return App.TimeZones[id] ?? App.TimeZones.CurrentTimeZone;
        }
    }

    internal sealed class StandInRecurrencePattern : RecurrencePattern
    {
        private readonly StandInApplication m_application;
        private readonly MapiMessage m_message;

        public StandInRecurrencePattern(StandInApplication application, MapiMessage message)
        {
            m_application = application;
            m_message = message;
        }

        private MapiRecurrence Pattern
        {
            get { return AppointmentData.GetOrCreateRecurrence(m_message, Tags.AppointmentStart); }
        }

        public int DayOfMonth
        {
            get { return Pattern.DayOfMonth; }
            set { Pattern.DayOfMonth = value; }
        }

        public OlDaysOfWeek DayOfWeekMask
        {
            get { return (OlDaysOfWeek)Pattern.DayOfWeekMask; }
            set { Pattern.DayOfWeekMask = (int)value; }
        }

        public int Instance
        {
            get { return Pattern.Instance; }
            set { Pattern.Instance = value; }
        }

        public int Interval
        {
            get { return Pattern.Interval; }
            set { Pattern.Interval = value; }
        }

        public int MonthOfYear
        {
            get { return Pattern.MonthOfYear; }
            set { Pattern.MonthOfYear = value; }
        }

        public int Occurrences
        {
            get { return Pattern.Occurrences; }
            set { Pattern.Occurrences = value; }
        }

        public DateTime PatternEndDate
        {
            get { return Pattern.PatternEndDate; }
            set { Pattern.PatternEndDate = value; }
        }

        public OlRecurrenceType RecurrenceType
        {
            get { return (OlRecurrenceType)Pattern.RecurrenceType; }
            set { Pattern.RecurrenceType = (int)value; }
        }

        public AppointmentItem GetOccurrence(DateTime StartDate)
        {
            return new OutlookAppointmentItem(m_application, m_message.GetOccurrence(StartDate));
        }
    }

    internal sealed class StandInRecipients : Recipients
    {
        private readonly MapiMessage m_message;

        public StandInRecipients(MapiMessage message)
        {
            m_message = message;
        }

        public int Count
        {
            get { return m_message.Recipients.Count; }
        }

        public Recipient this[object Index]
        {
            // Only a number is accepted here, read one-based, so index 1 gives the first
            // recipient. Outlook also accepts a recipient name, but here a name that is not a
            // number makes Convert.ToInt32 throw a FormatException.
            get { return new StandInRecipient(m_message, m_message.Recipients[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]); }
        }

        public Recipient Add(string Name)
        {
            var recipient = MapiRecipient.Parse(Name);
            m_message.Recipients.Add(recipient);
            return new StandInRecipient(m_message, recipient);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var recipient in m_message.Recipients.ToArray())
            {
                yield return new StandInRecipient(m_message, recipient);
            }
        }
    }

    internal sealed class StandInRecipient : Recipient
    {
        private readonly MapiMessage m_message;
        private readonly MapiRecipient m_recipient;

        public StandInRecipient(MapiMessage message, MapiRecipient recipient)
        {
            m_message = message;
            m_recipient = recipient;
        }

        public string Address
        {
            get { return m_recipient.Address; }
        }

        public string Name
        {
            get { return m_recipient.Name; }
        }

        public int Type
        {
            get { return m_recipient.Type; }
            set { m_recipient.Type = value; }
        }

        public OlTrackingStatus TrackingStatus
        {
            get { return (OlTrackingStatus)m_recipient.TrackingStatus; }
            set { m_recipient.TrackingStatus = (int)value; }
        }

        public void Delete()
        {
            m_message.Recipients.Remove(m_recipient);
        }
    }

    internal sealed class StandInAttachments : Attachments
    {
        private readonly MapiMessage m_message;

        public StandInAttachments(MapiMessage message)
        {
            m_message = message;
        }

        public int Count
        {
            get { return m_message.Attachments.Count; }
        }

        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var attachment = MessageFiles.NewAttachment(Source, DisplayName as string);
            if (Type is OlAttachmentType || Type is int)
            {
                var type = Convert.ToInt32(Type, CultureInfo.InvariantCulture);
                if (type == (int)OlAttachmentType.olByReference)
                {
                    attachment.Type = type;
                    attachment.PathName = Source as string ?? string.Empty;
                }
            }
            attachment.Position = Position is int position ? position : 0;
            m_message.Attachments.Add(attachment);
            return new StandInAttachment(attachment);
        }

        public void Remove(int Index)
        {
            m_message.Attachments.RemoveAt(Index - 1);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var attachment in m_message.Attachments.ToArray())
            {
                yield return new StandInAttachment(attachment);
            }
        }
    }

    internal sealed class StandInAttachment : Attachment
    {
        private readonly MapiAttachment m_attachment;

        public StandInAttachment(MapiAttachment attachment)
        {
            m_attachment = attachment;
        }

        public string FileName
        {
            get { return m_attachment.FileName; }
        }

        public string PathName
        {
            get { return m_attachment.PathName; }
        }

        public int Position
        {
            get { return m_attachment.Position; }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return new StandInPropertyAccessor(m_attachment.Properties, null); }
        }

        public int Size
        {
            get { return m_attachment.Size; }
        }

        public OlAttachmentType Type
        {
            get { return (OlAttachmentType)m_attachment.Type; }
        }

        public void SaveAsFile(string Path)
        {
            m_attachment.SaveAsFile(Path);
        }
    }

    internal sealed class StandInUserProperties : UserProperties
    {
        private readonly MapiMessage m_message;

        public StandInUserProperties(MapiMessage message)
        {
            m_message = message;
        }

        public int Count
        {
            get { return m_message.UserProperties.Count; }
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            // AddToFolderFields and DisplayFormat are ignored. The property is never added to the
            // folder's fields, as Outlook does by default, and no display format is kept.
            return new StandInUserProperty(m_message.AddUserProperty(Name, (int)Type));
        }

        public UserProperty Find(string Name, object Custom = null)
        {
            // Custom is ignored, so passing false does not make the search look at built-in
            // properties the way it does in Outlook.
            var property = m_message.FindUserProperty(Name);
            return property == null ? null : new StandInUserProperty(property);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var property in m_message.UserProperties.ToArray())
            {
                yield return new StandInUserProperty(property);
            }
        }
    }

    internal sealed class StandInUserProperty : UserProperty
    {
        private readonly MapiUserProperty m_property;

        public StandInUserProperty(MapiUserProperty property)
        {
            m_property = property;
        }

        public string Name
        {
            get { return m_property.Name; }
        }

        public OlUserPropertyType Type
        {
            get { return (OlUserPropertyType)m_property.Type; }
        }

        public object Value
        {
            get { return m_property.Value; }
            set { m_property.Value = MapiUserProperty.Coerce(value, m_property.Type); }
        }
    }
}
