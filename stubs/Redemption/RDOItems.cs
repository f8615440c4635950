// Stand-in for Redemption's message objects (RDOMail and the RDO*Item kinds, attachments, recipients, user properties, recurrence, address entries, Fields) over the in-memory items Outlook's stand-in shares.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using OfficeStandIn.Mapi;
using Redemption;

namespace RedemptionStandIn
{
    /// <summary>
    /// RDOMail (mail, post, meeting and report items); the other kinds derive from it, as their interfaces derive from RDOMail.
    /// </summary>
    internal class RdoMail : RDOMail, IMapiItem
    {
        private readonly MapiMessage m_message;

        public RdoMail(MapiMessage message)
        {
            m_message = message;
        }

        public MapiMessage Message
        {
            get { return m_message; }
        }

        public static RdoMail Wrap(MapiMessage message)
        {
            if (message == null)
            {
                return null;
            }
            switch (message.Kind)
            {
                case ItemKind.Appointment:
                    return new RdoAppointmentItem(message);
                case ItemKind.Contact:
                    return new RdoContactItem(message);
                case ItemKind.DistList:
                    return new RdoDistListItem(message);
                case ItemKind.Document:
                    return new RdoDocumentItem(message);
                case ItemKind.Journal:
                    return new RdoJournalItem(message);
                case ItemKind.Note:
                    return new RdoNoteItem(message);
                case ItemKind.Task:
                    return new RdoTaskItem(message);
                case ItemKind.TaskRequest:
                    return new RdoTaskRequestItem(message);
                default:
                    return new RdoMail(message);
            }
        }

        public RDOAttachments Attachments
        {
            get { return new RdoAttachments(m_message); }
        }

        public string Body
        {
            get { return m_message.Body; }
            set { m_message.Body = value; }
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

        public bool DeleteAfterSubmit
        {
            get { return m_message.Properties.GetBool(Tags.DeleteAfterSubmit); }
            set { m_message.Properties.Set(Tags.DeleteAfterSubmit, value); }
        }

        public string EntryID
        {
            get { return m_message.EntryID; }
        }

        public RDOFieldsIndexer Fields
        {
            get { return new RdoFields(m_message.Properties); }
        }

        public int FlagIcon
        {
            get { return m_message.Properties.GetInt(Tags.FollowupIcon); }
            set { m_message.Properties.Set(Tags.FollowupIcon, value); }
        }

        public int FlagStatus
        {
            get { return m_message.Properties.GetInt(Tags.FlagStatus); }
            set { m_message.Properties.Set(Tags.FlagStatus, value); }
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

        public string MessageClass
        {
            get { return m_message.MessageClass; }
            set { m_message.MessageClass = value; }
        }

        public object Parent
        {
            get { return RdoFolder.Wrap(m_message.Folder); }
        }

        public bool ReadReceiptRequested
        {
            get { return m_message.Properties.GetBool(Tags.ReadReceiptRequested); }
            set { m_message.Properties.Set(Tags.ReadReceiptRequested, value); }
        }

        public DateTime ReceivedTime
        {
            get { return m_message.Properties.GetDate(Tags.ReceivedTime); }
            set { m_message.Properties.Set(Tags.ReceivedTime, value); }
        }

        public RDORecipients Recipients
        {
            get { return new RdoRecipients(m_message); }
        }

        public string SenderEmailAddress
        {
            get { return m_message.Properties.GetString(Tags.SenderEmailAddress); }
            set { m_message.Properties.Set(Tags.SenderEmailAddress, value); }
        }

        public int Sensitivity
        {
            get { return m_message.Properties.GetInt(Tags.Sensitivity); }
            set { m_message.Properties.Set(Tags.Sensitivity, value); }
        }

        public DateTime SentOn
        {
            get { return m_message.Properties.GetDate(Tags.SentOn); }
            set { m_message.Properties.Set(Tags.SentOn, value); }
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

        /// <summary>
        /// Display names of the To recipients.
        /// </summary>
        public string To
        {
            get
            {
                var names = new List<string>();
                foreach (var recipient in m_message.Recipients.ToArray())
                {
                    if (recipient.Type == 1)
                    {
                        names.Add(string.IsNullOrEmpty(recipient.Name) ? recipient.Address : recipient.Name);
                    }
                }
                return string.Join("; ", names.ToArray());
            }
        }

        public bool UnRead
        {
            get { return m_message.UnRead; }
            set { m_message.UnRead = value; }
        }

        public RDOUserProperties UserProperties
        {
            get { return new RdoUserProperties(m_message); }
        }

        /// <summary>
        /// Copies into a folder (a new saved item, returned) or over another item, its message class too, as MAPI's CopyTo
        /// does (not saved; the item is returned).
        /// </summary>
        public object CopyTo(object DestinationFolderOrItem)
        {
            var folder = DestinationFolderOrItem as IMapiFolder;
            if (folder != null)
            {
                return Wrap(m_message.CopyTo(folder.Folder));
            }
            var item = DestinationFolderOrItem as IMapiItem;
            if (item != null)
            {
                m_message.CopyContentTo(item.Message);
                return DestinationFolderOrItem;
            }
            throw new ArgumentException("CopyTo needs a folder or an item.");
        }

        /// <summary>
        /// Deletes the item; DeleteFlags 1 (move to Deleted Items) moves it instead.
        /// </summary>
        public void Delete(object DeleteFlags = null)
        {
            // Only flag 1 is handled differently here. Redemption also separates a soft delete (0,
            // the default) from a hard delete (2), which this stub treats the same.
            var flags = DeleteFlags is int value ? value : 0;
            m_message.Delete(flags == 1);
        }

        public Array GetProps(object PropTags)
        {
            var tags = PropTags as IEnumerable;
            if (tags == null || PropTags is string)
            {
                return new object[] { m_message.Properties.Get(PropTags) };
            }
            var values = new List<object>();
            foreach (var tag in tags)
            {
                values.Add(m_message.Properties.Get(tag));
            }
            return values.ToArray();
        }

        public void Import(string Path, object Format = null)
        {
            MessageFiles.Import(m_message, Path, Format is int || Format is rdoSaveAsType ? Convert.ToInt32(Format, CultureInfo.InvariantCulture) : (int)rdoSaveAsType.olMSG);
        }

        /// <summary>
        /// SuppressReceipt is ignored in this stub. In Redemption it keeps the read receipt from
        /// being sent when the item is marked read.
        /// </summary>
        public void MarkRead(object SuppressReceipt = null)
        {
            m_message.UnRead = false;
            if (!m_message.IsNew)
            {
                m_message.Save();
            }
        }

        public RDOMail Move(RDOFolder DestFolder)
        {
            return Wrap(m_message.MoveTo(MapiFolder.Unwrap(DestFolder)));
        }

        public void Save()
        {
            m_message.Save();
        }

        public void SaveAs(string Path, object Type = null)
        {
            MessageFiles.SaveAs(m_message, Path, Type is int || Type is rdoSaveAsType ? Convert.ToInt32(Type, CultureInfo.InvariantCulture) : (int)rdoSaveAsType.olMSG);
        }

        public void Send()
        {
            MessageFiles.Send(m_message);
        }

        public object get_Fields(object PropTag)
        {
            return m_message.Properties.Get(PropTag);
        }

        public void set_Fields(object PropTag, object value)
        {
            m_message.Properties.Set(PropTag, value);
        }
    }

    internal sealed class RdoFields : RDOFieldsIndexer
    {
        private readonly PropertyBag m_properties;

        public RdoFields(PropertyBag properties)
        {
            m_properties = properties;
        }

        public object this[object PropTag]
        {
            get { return m_properties.Get(PropTag); }
            set { m_properties.Set(PropTag, value); }
        }
    }

    internal sealed class RdoNoteItem : RdoMail, RDONoteItem
    {
        public RdoNoteItem(MapiMessage message)
            : base(message)
        {
        }
    }

    internal sealed class RdoDocumentItem : RdoMail, RDODocumentItem
    {
        public RdoDocumentItem(MapiMessage message)
            : base(message)
        {
        }

        /// <summary>
        /// The document (a file path or its bytes) becomes the item's only attachment.
        /// </summary>
        public void SetDocument(object Document)
        {
            MapiAttachment attachment;
            var path = Document as string;
            if (path != null)
            {
                attachment = MapiAttachment.FromFile(path, null);
            }
            else if (Document is byte[] bytes)
            {
                attachment = new MapiAttachment { FileName = Subject, DisplayName = Subject, Data = (byte[])bytes.Clone() };
            }
            else
            {
                throw new ArgumentException("SetDocument needs a file path or bytes.");
            }
            Message.Attachments.Clear();
            Message.Attachments.Add(attachment);
            if (string.IsNullOrEmpty(Subject))
            {
                Subject = attachment.FileName;
            }
        }
    }

    internal sealed class RdoJournalItem : RdoMail, RDOJournalItem
    {
        private static readonly string s_companies = Tags.Named("journal", "Companies");
        private static readonly string s_start = Tags.Named("journal", "Start");
        private static readonly string s_end = Tags.Named("journal", "End");
        private static readonly string s_type = Tags.Named("journal", "Type");

        public RdoJournalItem(MapiMessage message)
            : base(message)
        {
        }

        public string Companies
        {
            get { return Message.Properties.GetString(s_companies); }
            set { Message.Properties.Set(s_companies, value); }
        }

        public DateTime End
        {
            get { return Message.Properties.GetDate(s_end); }
            set { Message.Properties.Set(s_end, value); }
        }

        public DateTime Start
        {
            get { return Message.Properties.GetDate(s_start); }
            set { Message.Properties.Set(s_start, value); }
        }

        public string Type
        {
            get { return Message.Properties.GetString(s_type); }
            set { Message.Properties.Set(s_type, value); }
        }
    }

    internal sealed class RdoAppointmentItem : RdoMail, RDOAppointmentItem
    {
        private static readonly string s_flagDueBy = Tags.Named("item", "FlagDueBy");

        public RdoAppointmentItem(MapiMessage message)
            : base(message)
        {
        }

        public bool AllDayEvent
        {
            get { return Message.Properties.GetBool(Tags.AllDayEvent); }
            set { Message.Properties.Set(Tags.AllDayEvent, value); }
        }

        public int BusyStatus
        {
            get { return AppointmentData.GetIntOrDefault(Message, Tags.BusyStatus, 2); }
            set { Message.Properties.Set(Tags.BusyStatus, value); }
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

        public DateTime EndUTC
        {
            get { return AppointmentData.ToUtc(End); }
            set { End = AppointmentData.FromUtc(value); }
        }

        public RDOTimezone StartTimeZone
        {
            get { return RdoTimezone.For(Message.Properties.GetString(AppointmentData.StartTimeZoneKey)); }
            set { Message.Properties.Set(AppointmentData.StartTimeZoneKey, value == null ? null : value.ID); }
        }

        public RDOTimezone EndTimeZone
        {
            get { return RdoTimezone.For(Message.Properties.GetString(AppointmentData.EndTimeZoneKey)); }
            set { Message.Properties.Set(AppointmentData.EndTimeZoneKey, value == null ? null : value.ID); }
        }

        public DateTime StartInStartTimeZone
        {
            get { return AppointmentData.InZone(Start, Message.Properties.GetString(AppointmentData.StartTimeZoneKey)); }
        }

        public DateTime EndInEndTimeZone
        {
            get { return AppointmentData.InZone(End, Message.Properties.GetString(AppointmentData.EndTimeZoneKey)); }
        }

        public DateTime FlagDueBy
        {
            get { return Message.Properties.GetDate(s_flagDueBy); }
            set { Message.Properties.Set(s_flagDueBy, value); }
        }

        public string GlobalAppointmentID
        {
            get { return AppointmentData.GlobalAppointmentId(Message); }
        }

        public bool IsRecurring
        {
            get { return Message.Recurrence != null; }
        }

        public string Location
        {
            get { return Message.Properties.GetString(Tags.Location); }
            set { Message.Properties.Set(Tags.Location, value); }
        }

        public int MeetingStatus
        {
            get { return Message.Properties.GetInt(Tags.MeetingStatus); }
            set { Message.Properties.Set(Tags.MeetingStatus, value); }
        }

        public string Organizer
        {
            get { return AppointmentData.Organizer(Message); }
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

        public RDORecurrencePattern GetRecurrencePattern()
        {
            AppointmentData.GetOrCreateRecurrence(Message, Tags.AppointmentStart);
            return new RdoRecurrencePattern(Message, Tags.AppointmentStart);
        }
    }

    internal sealed class RdoTimezone : RDOTimezone
    {
        private readonly TimeZoneInfo m_zone;

        private RdoTimezone(TimeZoneInfo zone)
        {
            m_zone = zone;
        }

        public string ID
        {
            get { return m_zone.Id; }
        }

        public string Name
        {
            get { return m_zone.DisplayName; }
        }

        public static RdoTimezone For(string id)
        {
            return new RdoTimezone(AppointmentData.FindZone(id) ?? TimeZoneInfo.Local);
        }
    }

    internal sealed class RdoTaskItem : RdoMail, RDOTaskItem
    {
        private static readonly string s_delegationState = Tags.Named("task", "DelegationState");
        private static readonly string s_statusOnCompletionRecipients = Tags.Named("task", "StatusOnCompletionRecipients");
        private static readonly string s_statusUpdateRecipients = Tags.Named("task", "StatusUpdateRecipients");

        public RdoTaskItem(MapiMessage message)
            : base(message)
        {
        }

        public bool Complete
        {
            get { return Message.Properties.GetBool(Tags.TaskComplete); }
            set { TaskData.SetComplete(Message, value); }
        }

        public DateTime DateCompleted
        {
            get { return Message.Properties.GetDate(Tags.TaskDateCompleted); }
            set { Message.Properties.Set(Tags.TaskDateCompleted, value); }
        }

        public rdoTaskDelegationState DelegationState
        {
            get { return (rdoTaskDelegationState)Message.Properties.GetInt(s_delegationState); }
            set { Message.Properties.Set(s_delegationState, (int)value); }
        }

        public DateTime DueDate
        {
            get { return Message.Properties.GetDate(Tags.TaskDueDate); }
            set { Message.Properties.Set(Tags.TaskDueDate, value); }
        }

        public int Importance
        {
            get { return AppointmentData.GetIntOrDefault(Message, Tags.Importance, 1); }
            set { Message.Properties.Set(Tags.Importance, value); }
        }

        public bool IsRecurring
        {
            get { return Message.Recurrence != null; }
        }

        public int PercentComplete
        {
            get { return TaskData.GetPercentComplete(Message); }
            set { TaskData.SetPercentComplete(Message, value); }
        }

        public bool ReminderSet
        {
            get { return Message.Properties.GetBool(Tags.ReminderSet); }
            set { Message.Properties.Set(Tags.ReminderSet, value); }
        }

        public DateTime ReminderTime
        {
            get { return Message.Properties.GetDate(Tags.ReminderTime); }
            set { Message.Properties.Set(Tags.ReminderTime, value); }
        }

        public DateTime StartDate
        {
            get { return Message.Properties.GetDate(Tags.TaskStartDate); }
            set { Message.Properties.Set(Tags.TaskStartDate, value); }
        }

        public rdoTaskStatus Status
        {
            get { return (rdoTaskStatus)Message.Properties.GetInt(Tags.TaskStatus); }
            set { Message.Properties.Set(Tags.TaskStatus, (int)value); }
        }

        public string StatusOnCompletionRecipients
        {
            get { return Message.Properties.GetString(s_statusOnCompletionRecipients); }
            set { Message.Properties.Set(s_statusOnCompletionRecipients, value); }
        }

        public string StatusUpdateRecipients
        {
            get { return Message.Properties.GetString(s_statusUpdateRecipients); }
            set { Message.Properties.Set(s_statusUpdateRecipients, value); }
        }

        public void ClearRecurrencePattern()
        {
            Message.Recurrence = null;
        }

        public RDORecurrencePattern GetRecurrencePattern()
        {
            AppointmentData.GetOrCreateRecurrence(Message, Tags.TaskStartDate);
            return new RdoRecurrencePattern(Message, Tags.TaskStartDate);
        }
    }

    internal sealed class RdoTaskRequestItem : RdoMail, RDOTaskRequestItem
    {
        public RdoTaskRequestItem(MapiMessage message)
            : base(message)
        {
        }

        /// <summary>
        /// The task the request carries: the request's own properties as an IPM.Task, saved in the Tasks folder when asked to.
        /// </summary>
        public RDOTaskItem GetAssociatedTask(bool AddToTaskList)
        {
            var tasks = Message.Store.GetDefaultFolder(13);
            var task = Message.Clone(Message.Store, tasks);
            task.MessageClass = "IPM.Task";
            task.Attachments.Clear();
            if (AddToTaskList)
            {
                task.Save();
            }
            return new RdoTaskItem(task);
        }
    }

    internal sealed class RdoDistListItem : RdoMail, RDODistListItem
    {
        private static readonly string s_dlName = Tags.Named("distlist", "DLName");

        public RdoDistListItem(MapiMessage message)
            : base(message)
        {
        }

        public string DLName
        {
            get
            {
                var name = Message.Properties.GetString(s_dlName);
                return name.Length > 0 ? name : Subject;
            }
            set
            {
                Message.Properties.Set(s_dlName, value);
                Message.Properties.Set(Tags.Subject, value);
            }
        }

        public int MemberCount
        {
            get { return Message.Members.Count; }
        }

        public RDOAddressEntries Members
        {
            get { return new RdoAddressEntries(Message.Members); }
        }

        public void AddMemberEx(string Name, string Address, string AddressType = null)
        {
            Message.Members.Add(new MapiAddressEntry { Name = Name, Address = Address, Type = string.IsNullOrEmpty(AddressType) ? "SMTP" : AddressType });
        }

        public void RemoveMember(int Index)
        {
            Message.Members.RemoveAt(Index - 1);
        }
    }

    internal sealed class RdoContactItem : RdoMail, RDOContactItem
    {
        public RdoContactItem(MapiMessage message)
            : base(message)
        {
        }

        public DateTime Anniversary
        {
            get { return Message.Properties.GetDate(Tags.Named("contact", "Anniversary")); }
            set { Message.Properties.Set(Tags.Named("contact", "Anniversary"), value); }
        }

        public DateTime Birthday
        {
            get { return Message.Properties.GetDate(Tags.Named("contact", "Birthday")); }
            set { Message.Properties.Set(Tags.Named("contact", "Birthday"), value); }
        }

        public rdoGender Gender
        {
            get { return (rdoGender)Message.Properties.GetInt(Tags.Named("contact", "Gender")); }
            set { Message.Properties.Set(Tags.Named("contact", "Gender"), (int)value); }
        }

        public bool HasPicture
        {
            get { return Message.Picture != null; }
        }

        public string AssistantName
        {
            get { return ContactData.Get(Message, "AssistantName"); }
            set { ContactData.Set(Message, "AssistantName", value); }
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

        public string BusinessAddressCity
        {
            get { return ContactData.Get(Message, "BusinessAddressCity"); }
            set { ContactData.Set(Message, "BusinessAddressCity", value); }
        }

        public string BusinessAddressCountry
        {
            get { return ContactData.Get(Message, "BusinessAddressCountry"); }
            set { ContactData.Set(Message, "BusinessAddressCountry", value); }
        }

        public string BusinessAddressPostOfficeBox
        {
            get { return ContactData.Get(Message, "BusinessAddressPostOfficeBox"); }
            set { ContactData.Set(Message, "BusinessAddressPostOfficeBox", value); }
        }

        public string BusinessAddressPostalCode
        {
            get { return ContactData.Get(Message, "BusinessAddressPostalCode"); }
            set { ContactData.Set(Message, "BusinessAddressPostalCode", value); }
        }

        public string BusinessAddressState
        {
            get { return ContactData.Get(Message, "BusinessAddressState"); }
            set { ContactData.Set(Message, "BusinessAddressState", value); }
        }

        public string BusinessAddressStreet
        {
            get { return ContactData.Get(Message, "BusinessAddressStreet"); }
            set { ContactData.Set(Message, "BusinessAddressStreet", value); }
        }

        public string BusinessFaxNumber
        {
            get { return ContactData.Get(Message, "BusinessFaxNumber"); }
            set { ContactData.Set(Message, "BusinessFaxNumber", value); }
        }

        public string BusinessHomePage
        {
            get { return ContactData.Get(Message, "BusinessHomePage"); }
            set { ContactData.Set(Message, "BusinessHomePage", value); }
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

        public string CompanyName
        {
            get { return ContactData.Get(Message, "CompanyName"); }
            set { ContactData.Set(Message, "CompanyName", value); }
        }

        public string Department
        {
            get { return ContactData.Get(Message, "Department"); }
            set { ContactData.Set(Message, "Department", value); }
        }

        public string Email1Address
        {
            get { return ContactData.Get(Message, "Email1Address"); }
            set { ContactData.Set(Message, "Email1Address", value); }
        }

        public string Email1DisplayName
        {
            get { return ContactData.Get(Message, "Email1DisplayName"); }
            set { ContactData.Set(Message, "Email1DisplayName", value); }
        }

        public string Email2Address
        {
            get { return ContactData.Get(Message, "Email2Address"); }
            set { ContactData.Set(Message, "Email2Address", value); }
        }

        public string Email2DisplayName
        {
            get { return ContactData.Get(Message, "Email2DisplayName"); }
            set { ContactData.Set(Message, "Email2DisplayName", value); }
        }

        public string Email3Address
        {
            get { return ContactData.Get(Message, "Email3Address"); }
            set { ContactData.Set(Message, "Email3Address", value); }
        }

        public string Email3DisplayName
        {
            get { return ContactData.Get(Message, "Email3DisplayName"); }
            set { ContactData.Set(Message, "Email3DisplayName", value); }
        }

        public string FileAs
        {
            get { return ContactData.Get(Message, "FileAs"); }
            set { ContactData.Set(Message, "FileAs", value); }
        }

        public string FirstName
        {
            get { return ContactData.Get(Message, "FirstName"); }
            set { ContactData.Set(Message, "FirstName", value); }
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

        public string HomeAddressCity
        {
            get { return ContactData.Get(Message, "HomeAddressCity"); }
            set { ContactData.Set(Message, "HomeAddressCity", value); }
        }

        public string HomeAddressCountry
        {
            get { return ContactData.Get(Message, "HomeAddressCountry"); }
            set { ContactData.Set(Message, "HomeAddressCountry", value); }
        }

        public string HomeAddressPostOfficeBox
        {
            get { return ContactData.Get(Message, "HomeAddressPostOfficeBox"); }
            set { ContactData.Set(Message, "HomeAddressPostOfficeBox", value); }
        }

        public string HomeAddressPostalCode
        {
            get { return ContactData.Get(Message, "HomeAddressPostalCode"); }
            set { ContactData.Set(Message, "HomeAddressPostalCode", value); }
        }

        public string HomeAddressState
        {
            get { return ContactData.Get(Message, "HomeAddressState"); }
            set { ContactData.Set(Message, "HomeAddressState", value); }
        }

        public string HomeAddressStreet
        {
            get { return ContactData.Get(Message, "HomeAddressStreet"); }
            set { ContactData.Set(Message, "HomeAddressStreet", value); }
        }

        public string HomeFaxNumber
        {
            get { return ContactData.Get(Message, "HomeFaxNumber"); }
            set { ContactData.Set(Message, "HomeFaxNumber", value); }
        }

        public string HomeTelephoneNumber
        {
            get { return ContactData.Get(Message, "HomeTelephoneNumber"); }
            set { ContactData.Set(Message, "HomeTelephoneNumber", value); }
        }

        public string IMAddress
        {
            get { return ContactData.Get(Message, "IMAddress"); }
            set { ContactData.Set(Message, "IMAddress", value); }
        }

        public string ISDNNumber
        {
            get { return ContactData.Get(Message, "ISDNNumber"); }
            set { ContactData.Set(Message, "ISDNNumber", value); }
        }

        public string InternetFreeBusyAddress
        {
            get { return ContactData.Get(Message, "InternetFreeBusyAddress"); }
            set { ContactData.Set(Message, "InternetFreeBusyAddress", value); }
        }

        public string JobTitle
        {
            get { return ContactData.Get(Message, "JobTitle"); }
            set { ContactData.Set(Message, "JobTitle", value); }
        }

        public string LastName
        {
            get { return ContactData.Get(Message, "LastName"); }
            set { ContactData.Set(Message, "LastName", value); }
        }

        public string ManagerName
        {
            get { return ContactData.Get(Message, "ManagerName"); }
            set { ContactData.Set(Message, "ManagerName", value); }
        }

        public string MiddleName
        {
            get { return ContactData.Get(Message, "MiddleName"); }
            set { ContactData.Set(Message, "MiddleName", value); }
        }

        public string MobileTelephoneNumber
        {
            get { return ContactData.Get(Message, "MobileTelephoneNumber"); }
            set { ContactData.Set(Message, "MobileTelephoneNumber", value); }
        }

        public string NickName
        {
            get { return ContactData.Get(Message, "NickName"); }
            set { ContactData.Set(Message, "NickName", value); }
        }

        public string OfficeLocation
        {
            get { return ContactData.Get(Message, "OfficeLocation"); }
            set { ContactData.Set(Message, "OfficeLocation", value); }
        }

        public string OtherAddressCity
        {
            get { return ContactData.Get(Message, "OtherAddressCity"); }
            set { ContactData.Set(Message, "OtherAddressCity", value); }
        }

        public string OtherAddressCountry
        {
            get { return ContactData.Get(Message, "OtherAddressCountry"); }
            set { ContactData.Set(Message, "OtherAddressCountry", value); }
        }

        public string OtherAddressPostOfficeBox
        {
            get { return ContactData.Get(Message, "OtherAddressPostOfficeBox"); }
            set { ContactData.Set(Message, "OtherAddressPostOfficeBox", value); }
        }

        public string OtherAddressPostalCode
        {
            get { return ContactData.Get(Message, "OtherAddressPostalCode"); }
            set { ContactData.Set(Message, "OtherAddressPostalCode", value); }
        }

        public string OtherAddressState
        {
            get { return ContactData.Get(Message, "OtherAddressState"); }
            set { ContactData.Set(Message, "OtherAddressState", value); }
        }

        public string OtherAddressStreet
        {
            get { return ContactData.Get(Message, "OtherAddressStreet"); }
            set { ContactData.Set(Message, "OtherAddressStreet", value); }
        }

        public string OtherFaxNumber
        {
            get { return ContactData.Get(Message, "OtherFaxNumber"); }
            set { ContactData.Set(Message, "OtherFaxNumber", value); }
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

        public string Profession
        {
            get { return ContactData.Get(Message, "Profession"); }
            set { ContactData.Set(Message, "Profession", value); }
        }

        public string RadioTelephoneNumber
        {
            get { return ContactData.Get(Message, "RadioTelephoneNumber"); }
            set { ContactData.Set(Message, "RadioTelephoneNumber", value); }
        }

        public string Spouse
        {
            get { return ContactData.Get(Message, "Spouse"); }
            set { ContactData.Set(Message, "Spouse", value); }
        }

        public string Suffix
        {
            get { return ContactData.Get(Message, "Suffix"); }
            set { ContactData.Set(Message, "Suffix", value); }
        }

        public string TelexNumber
        {
            get { return ContactData.Get(Message, "TelexNumber"); }
            set { ContactData.Set(Message, "TelexNumber", value); }
        }

        public string Title
        {
            get { return ContactData.Get(Message, "Title"); }
            set { ContactData.Set(Message, "Title", value); }
        }
        /// <summary>
        /// As Outlook: the picture is also the contact's attachment "ContactPicture.jpg".
        /// </summary>
        public void AddPicture(string Path)
        {
            RemovePicture();
            Message.Picture = File.ReadAllBytes(Path);
            Message.Attachments.Add(new MapiAttachment { FileName = "ContactPicture.jpg", DisplayName = "ContactPicture.jpg", Data = (byte[])Message.Picture.Clone() });
        }

        public void RemovePicture()
        {
            Message.Picture = null;
            Message.Attachments.RemoveAll(a => a.FileName == "ContactPicture.jpg");
        }
    }

    internal sealed class RdoRecurrencePattern : RDORecurrencePattern
    {
        private readonly MapiMessage m_message;
        private readonly object m_startTag;

        public RdoRecurrencePattern(MapiMessage message, object startTag)
        {
            m_message = message;
            m_startTag = startTag;
        }

        private MapiRecurrence Pattern
        {
            get { return AppointmentData.GetOrCreateRecurrence(m_message, m_startTag); }
        }

        public int DayOfMonth
        {
            get { return Pattern.DayOfMonth; }
            set { Pattern.DayOfMonth = value; }
        }

        public int DayOfWeekMask
        {
            get { return Pattern.DayOfWeekMask; }
            set { Pattern.DayOfWeekMask = value; }
        }

        public RDOExceptions Exceptions
        {
            get { return new RdoExceptions(Pattern); }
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

        public bool NoEndDate
        {
            get
            {
                return Pattern.NoEndDate;
            }
            set
            {
                if (value)
                {
                    Pattern.Occurrences = 0;
                    Pattern.PatternEndDate = MapiMessage.NoDate;
                }
            }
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

        public DateTime PatternStartDate
        {
            get { return Pattern.PatternStartDate; }
            set { Pattern.PatternStartDate = value; }
        }

        public rdoRecurrenceType RecurrenceType
        {
            get { return (rdoRecurrenceType)Pattern.RecurrenceType; }
            set { Pattern.RecurrenceType = (int)value; }
        }
    }

    internal sealed class RdoExceptions : RDOExceptions
    {
        private readonly MapiRecurrence m_pattern;

        public RdoExceptions(MapiRecurrence pattern)
        {
            m_pattern = pattern;
        }

        public int Count
        {
            get { return m_pattern.Exceptions.Count; }
        }

        public RDOException this[object Index]
        {
            get { return new RdoException(m_pattern.Exceptions[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]); }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var exception in m_pattern.Exceptions.ToArray())
            {
                yield return new RdoException(exception);
            }
        }
    }

    internal sealed class RdoException : RDOException
    {
        private readonly MapiException m_exception;

        public RdoException(MapiException exception)
        {
            m_exception = exception;
        }

        public bool Deleted
        {
            get { return m_exception.Deleted; }
        }

        public RDOMail Item
        {
            get { return m_exception.Item == null ? null : RdoMail.Wrap(m_exception.Item); }
        }

        public DateTime OriginalDate
        {
            get { return m_exception.OriginalDate; }
        }
    }

    internal sealed class RdoAttachments : RDOAttachments
    {
        private readonly MapiMessage m_message;

        public RdoAttachments(MapiMessage message)
        {
            m_message = message;
        }

        public int Count
        {
            get { return m_message.Attachments.Count; }
        }

        [System.Runtime.CompilerServices.IndexerName("_Item")]
        public RDOAttachment this[object Index]
        {
            get { return Item(Index); }
        }

        public RDOAttachment Item(object Index)
        {
            return new RdoAttachment(m_message.Attachments[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]);
        }

        /// <summary>
        /// Type is ignored in this stub, so the kind of attachment depends only on what
        /// MessageFiles.NewAttachment makes from Source. In Redemption, Type selects a by-value,
        /// embedded-item or other attachment kind.
        /// </summary>
        public RDOAttachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var attachment = MessageFiles.NewAttachment(Source, DisplayName as string);
            attachment.Position = Position is int position ? position : 0;
            m_message.Attachments.Add(attachment);
            return new RdoAttachment(attachment);
        }

        public void Clear()
        {
            m_message.Attachments.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var attachment in m_message.Attachments.ToArray())
            {
                yield return new RdoAttachment(attachment);
            }
        }
    }

    internal sealed class RdoAttachment : RDOAttachment
    {
        private readonly MapiAttachment m_attachment;

        public RdoAttachment(MapiAttachment attachment)
        {
            m_attachment = attachment;
        }

        public string FileName
        {
            get { return m_attachment.FileName; }
        }

        public int FileSize
        {
            get { return m_attachment.Size; }
        }

        public void SaveAsFile(string Path)
        {
            m_attachment.SaveAsFile(Path);
        }
    }

    internal sealed class RdoRecipients : RDORecipients
    {
        private readonly MapiMessage m_message;

        public RdoRecipients(MapiMessage message)
        {
            m_message = message;
        }

        public int Count
        {
            get { return m_message.Recipients.Count; }
        }

        public RDORecipient this[object Index]
        {
            get { return new RdoRecipient(m_message.Recipients[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]); }
        }

        public RDORecipient Add(object Recipient)
        {
            var recipient = MapiRecipient.Parse(Convert.ToString(Recipient, CultureInfo.InvariantCulture));
            m_message.Recipients.Add(recipient);
            return new RdoRecipient(recipient);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var recipient in m_message.Recipients.ToArray())
            {
                yield return new RdoRecipient(recipient);
            }
        }
    }

    internal sealed class RdoRecipient : RDORecipient
    {
        private readonly MapiRecipient m_recipient;

        public RdoRecipient(MapiRecipient recipient)
        {
            m_recipient = recipient;
        }

        public string Address
        {
            get { return m_recipient.Address; }
        }

        public RDOAddressEntry AddressEntry
        {
            get { return new RdoAddressEntry(new MapiAddressEntry { Name = m_recipient.Name, Address = m_recipient.Address, Type = m_recipient.AddressType }); }
        }

        public int MeetingResponseStatus
        {
            get { return m_recipient.MeetingResponseStatus; }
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

        public object get_Fields(object PropTag)
        {
            return m_recipient.Properties.Get(PropTag);
        }
    }

    internal sealed class RdoUserProperties : RDOUserProperties
    {
        private readonly MapiMessage m_message;

        public RdoUserProperties(MapiMessage message)
        {
            m_message = message;
        }

        public int Count
        {
            get { return m_message.UserProperties.Count; }
        }

        /// <summary>
        /// AddToFolderFields and DisplayFormat are ignored in this stub. In Redemption,
        /// AddToFolderFields also adds the property to the parent folder's fields, and
        /// DisplayFormat sets how the value is shown.
        /// </summary>
        public RDOUserProperty Add(string Name, rdoUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            return new RdoUserProperty(m_message.AddUserProperty(Name, (int)Type));
        }

        public RDOUserProperty Find(string Name, object Custom = null)
        {
            var property = m_message.FindUserProperty(Name);
            return property == null ? null : new RdoUserProperty(property);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var property in m_message.UserProperties.ToArray())
            {
                yield return new RdoUserProperty(property);
            }
        }
    }

    internal sealed class RdoUserProperty : RDOUserProperty
    {
        private readonly MapiUserProperty m_property;

        public RdoUserProperty(MapiUserProperty property)
        {
            m_property = property;
        }

        public string Name
        {
            get { return m_property.Name; }
        }

        public bool Printable
        {
            get { return m_property.Printable; }
            set { m_property.Printable = value; }
        }

        public object Value
        {
            get { return m_property.Value; }
            set { m_property.Value = MapiUserProperty.Coerce(value, m_property.Type); }
        }
    }

    internal sealed class RdoAddressEntries : RDOAddressEntries
    {
        private readonly List<MapiAddressEntry> m_entries;

        public RdoAddressEntries(List<MapiAddressEntry> entries)
        {
            m_entries = entries;
        }

        public int Count
        {
            get { return m_entries.Count; }
        }

        [System.Runtime.CompilerServices.IndexerName("_Item")]
        public RDOAddressEntry this[object Index]
        {
            get { return Item(Index); }
        }

        public RDOAddressEntry Item(object Index)
        {
            return new RdoAddressEntry(m_entries[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var entry in m_entries.ToArray())
            {
                yield return new RdoAddressEntry(entry);
            }
        }
    }

    internal sealed class RdoAddressEntry : RDOAddressEntry
    {
        private readonly MapiAddressEntry m_entry;

        public RdoAddressEntry(MapiAddressEntry entry)
        {
            m_entry = entry;
        }

        public string Address
        {
            get { return m_entry.Address; }
        }

        public string FirstName
        {
            get { return m_entry.FirstName ?? string.Empty; }
        }

        public string LastName
        {
            get { return m_entry.LastName ?? string.Empty; }
        }

        public RDOAddressEntries Members
        {
            get { return new RdoAddressEntries(m_entry.Members); }
        }

        public string Name
        {
            get { return m_entry.Name; }
        }

        public string Type
        {
            get { return m_entry.Type; }
        }
    }
}
