// Stand-in for MAPI messages under Outlook and Redemption: one in-memory item (properties, recipients, attachments, user properties, recurrence, list members) that Outlook item objects and RDO objects both read and write.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace OfficeStandIn.Mapi
{
    internal enum ItemKind
    {
        Mail,
        Post,
        Appointment,
        Meeting,
        Contact,
        DistList,
        Task,
        TaskRequest,
        Journal,
        Note,
        Document,
        Report
    }

    /// <summary>
    /// Implemented by every stand-in object (Outlook or RDO) that stands for a message.
    /// </summary>
    internal interface IMapiItem
    {
        MapiMessage Message { get; }
    }

    /// <summary>
    /// Implemented by every stand-in object (Outlook or RDO) that stands for a folder.
    /// </summary>
    internal interface IMapiFolder
    {
        MapiFolder Folder { get; }
    }

    /// <summary>
    /// Conversions between the plain, HTML and RTF forms of a body.
    /// </summary>
    internal static class BodyText
    {
        public static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            var text = System.Text.RegularExpressions.Regex.Replace(html, "<(script|style|head)[^>]*>.*?</\\1>", string.Empty, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<(br|/p|/div|/tr|/h[1-6])[^>]*>", "\r\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty);
            return System.Net.WebUtility.HtmlDecode(text).Trim();
        }

        public static string TextToHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            var encoded = System.Net.WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>\r\n");
            return "<html><body>" + encoded + "</body></html>";
        }

        public static byte[] TextToRtf(string text)
        {
            var builder = new System.Text.StringBuilder("{\\rtf1\\ansi\\deff0 ");
            foreach (var c in text ?? string.Empty)
            {
                if (c == '\\' || c == '{' || c == '}')
                {
                    builder.Append('\\').Append(c);
                }
                else if (c == '\n')
                {
                    builder.Append("\\par ");
                }
                else if (c == '\r')
                {
                }
                else if (c > 127)
                {
                    builder.Append("\\u").Append((int)(short)c).Append('?');
                }
                else
                {
                    builder.Append(c);
                }
            }
            builder.Append('}');
            return System.Text.Encoding.ASCII.GetBytes(builder.ToString());
        }

        public static string RtfToText(byte[] rtf)
        {
            var source = System.Text.Encoding.Default.GetString(rtf ?? new byte[0]);
            if (!source.StartsWith("{\\rtf", StringComparison.Ordinal))
            {
                return source;
            }
            var builder = new System.Text.StringBuilder();
            var depth = 0;
            for (var i = 0; i < source.Length; i++)
            {
                var c = source[i];
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                }
                else if (c == '\\' && i + 1 < source.Length)
                {
                    var next = source[i + 1];
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        builder.Append(next);
                        i++;
                        continue;
                    }
                    var start = i + 1;
                    var end = start;
                    while (end < source.Length && char.IsLetter(source[end]))
                    {
                        end++;
                    }
                    var word = source.Substring(start, end - start);
                    var numberStart = end;
                    while (end < source.Length && (char.IsDigit(source[end]) || source[end] == '-'))
                    {
                        end++;
                    }
                    var number = source.Substring(numberStart, end - numberStart);
                    if (end < source.Length && source[end] == ' ')
                    {
                        end++;
                    }
                    if (word == "par" || word == "line")
                    {
                        builder.Append("\r\n");
                    }
                    else if (word == "tab")
                    {
                        builder.Append('\t');
                    }
                    else if (word == "u" && number.Length > 0)
                    {
                        builder.Append((char)(ushort)short.Parse(number, CultureInfo.InvariantCulture));
                        if (end < source.Length && source[end] == '?')
                        {
                            end++;
                        }
                    }
                    i = end - 1;
                }
                else if (c != '\r' && c != '\n' && depth <= 1)
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }

    internal sealed class MapiRecipient
    {
        private readonly PropertyBag m_properties = new PropertyBag();

        public string Name { get; set; }

        public string Address { get; set; }

        public string AddressType { get; set; } = "SMTP";

        /// <summary>
        /// MAPI_TO (1), MAPI_CC (2), MAPI_BCC (3); for meetings required/optional/resource.
        /// </summary>
        public int Type { get; set; } = 1;

        public int TrackingStatus { get; set; }

        /// <summary>
        /// As in MAPI, the same property as TrackingStatus (PR_RECIPIENT_TRACKSTATUS).
        /// </summary>
        public int MeetingResponseStatus
        {
            get { return TrackingStatus; }
            set { TrackingStatus = value; }
        }

        public PropertyBag Properties
        {
            get { return m_properties; }
        }

        public MapiRecipient Clone()
        {
            var copy = new MapiRecipient { Name = Name, Address = Address, AddressType = AddressType, Type = Type, TrackingStatus = TrackingStatus, MeetingResponseStatus = MeetingResponseStatus };
            m_properties.CopyTo(copy.m_properties);
            return copy;
        }

        /// <summary>
        /// A recipient from "Name &lt;address&gt;", "address" or a display name.
        /// </summary>
        public static MapiRecipient Parse(string text)
        {
            // The text is split here at once into a name and an address, with no address-book
            // lookup. Outlook's Recipients.Add keeps the text as the recipient's name and leaves
            // the address empty until Resolve succeeds.
            var recipient = new MapiRecipient();
            text = (text ?? string.Empty).Trim();
            var open = text.LastIndexOf('<');
            var close = text.LastIndexOf('>');
            if (open >= 0 && close > open)
            {
                recipient.Address = text.Substring(open + 1, close - open - 1).Trim();
                recipient.Name = text.Substring(0, open).Trim().Trim('"').Trim();
                if (recipient.Name.Length == 0)
                {
                    recipient.Name = recipient.Address;
                }
            }
            else
            {
                if (text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                {
                    text = text.Substring(7);
                }
                recipient.Address = text;
                recipient.Name = text;
            }
            return recipient;
        }
    }

    internal sealed class MapiAttachment
    {
        private readonly PropertyBag m_properties = new PropertyBag();

        public string FileName { get; set; }

        public string DisplayName { get; set; }

        public byte[] Data { get; set; } = new byte[0];

        /// <summary>
        /// OlAttachmentType: by value (1), by reference (4), embedded item (5).
        /// </summary>
        public int Type { get; set; } = 1;

        public int Position { get; set; }

        public string PathName { get; set; } = string.Empty;

        public PropertyBag Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// Counts only the data bytes here. MAPI's attachment size property also counts the
        /// attachment's other properties, so real values are larger.
        /// </summary>
        public int Size
        {
            get { return Data == null ? 0 : Data.Length; }
        }

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, Data ?? new byte[0]);
        }

        public MapiAttachment Clone()
        {
            var copy = new MapiAttachment { FileName = FileName, DisplayName = DisplayName, Data = Data == null ? null : (byte[])Data.Clone(), Type = Type, Position = Position, PathName = PathName };
            m_properties.CopyTo(copy.m_properties);
            return copy;
        }

        public static MapiAttachment FromFile(string path, string displayName)
        {
            var name = Path.GetFileName(path);
            var attachment = new MapiAttachment { FileName = name, DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName, Data = File.ReadAllBytes(path) };
            attachment.Properties.Set(Tags.AttachFileName, name);
            return attachment;
        }
    }

    internal sealed class MapiUserProperty
    {
        public string Name { get; set; }

        /// <summary>
        /// OlUserPropertyType / rdoUserPropertyType (olText = 1, olYesNo = 6, ...).
        /// </summary>
        public int Type { get; set; }

        public object Value { get; set; }

        public bool Printable { get; set; }

        public MapiUserProperty Clone()
        {
            return new MapiUserProperty { Name = Name, Type = Type, Value = Value, Printable = Printable };
        }

        public static object DefaultValue(int type)
        {
            switch (type)
            {
                case 1:
                case 11:
                    return string.Empty;
                case 6:
                    return false;
                case 5:
                    return MapiMessage.NoDate;
                case 3:
                case 12:
                case 14:
                    return 0.0;
                case 7:
                case 20:
                    return 0;
                default:
                    return null;
            }
        }

        public static object Coerce(object value, int type)
        {
            if (value == null)
            {
                return null;
            }
            switch (type)
            {
                case 1:
                case 11:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                case 6:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case 5:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case 3:
                case 12:
                case 14:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case 7:
                case 20:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }
    }

    internal sealed class MapiAddressEntry
    {
        private readonly List<MapiAddressEntry> m_members = new List<MapiAddressEntry>();

        public string Name { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// "SMTP", "EX", or "MAPIPDL" for a distribution list.
        /// </summary>
        public string Type { get; set; } = "SMTP";

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public List<MapiAddressEntry> Members
        {
            get { return m_members; }
        }

        public MapiAddressEntry Clone()
        {
            var copy = new MapiAddressEntry { Name = Name, Address = Address, Type = Type, FirstName = FirstName, LastName = LastName };
            foreach (var member in m_members)
            {
                copy.m_members.Add(member.Clone());
            }
            return copy;
        }
    }

    internal sealed class MapiException
    {
        public DateTime OriginalDate { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// The changed occurrence (null when deleted).
        /// </summary>
        public MapiMessage Item { get; set; }
    }

    internal sealed class MapiRecurrence
    {
        private readonly List<MapiException> m_exceptions = new List<MapiException>();
        private int m_occurrences;
        private DateTime m_patternEndDate = MapiMessage.NoDate;

        public int RecurrenceType { get; set; }

        public int Interval { get; set; } = 1;

        public int DayOfMonth { get; set; }

        public int DayOfWeekMask { get; set; }

        public int Instance { get; set; }

        public int MonthOfYear { get; set; }

        public DateTime PatternStartDate { get; set; }

        public int Occurrences
        {
            get
            {
                return m_occurrences;
            }
            set
            {
                m_occurrences = value;
                if (value > 0)
                {
                    m_patternEndDate = MapiMessage.NoDate;
                }
            }
        }

        public DateTime PatternEndDate
        {
            get
            {
                return m_patternEndDate;
            }
            set
            {
                m_patternEndDate = value;
                if (value < MapiMessage.NoDate)
                {
                    m_occurrences = 0;
                }
            }
        }

        public bool NoEndDate
        {
            get { return m_occurrences <= 0 && m_patternEndDate >= MapiMessage.NoDate; }
        }

        public List<MapiException> Exceptions
        {
            get { return m_exceptions; }
        }

        public MapiException FindException(DateTime originalDate)
        {
            return m_exceptions.Find(e => e.OriginalDate.Date == originalDate.Date);
        }

        public MapiRecurrence Clone(MapiStore store)
        {
            var copy = new MapiRecurrence
            {
                RecurrenceType = RecurrenceType,
                Interval = Interval,
                DayOfMonth = DayOfMonth,
                DayOfWeekMask = DayOfWeekMask,
                Instance = Instance,
                MonthOfYear = MonthOfYear,
                PatternStartDate = PatternStartDate,
                m_occurrences = m_occurrences,
                m_patternEndDate = m_patternEndDate
            };
            foreach (var exception in m_exceptions)
            {
                copy.m_exceptions.Add(new MapiException { OriginalDate = exception.OriginalDate, Deleted = exception.Deleted, Item = exception.Item == null ? null : exception.Item.Clone(store, null) });
            }
            return copy;
        }
    }

    internal sealed class MapiMessage
    {
        /// <summary>
        /// Outlook's "None" date (1 January 4501).
        /// </summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private const int MsgFlagRead = 0x0001;

        private readonly PropertyBag m_properties = new PropertyBag();
        private readonly List<MapiRecipient> m_recipients = new List<MapiRecipient>();
        private readonly List<MapiAttachment> m_attachments = new List<MapiAttachment>();
        private readonly List<MapiUserProperty> m_userProperties = new List<MapiUserProperty>();
        private readonly List<MapiAddressEntry> m_members = new List<MapiAddressEntry>();
        private MapiStore m_store;
        private MapiFolder m_folder;
        private string m_entryId = string.Empty;
        private bool m_isNew = true;
        private bool m_deleted;

        public MapiMessage(MapiStore store, MapiFolder folder, string messageClass)
        {
            m_store = store;
            m_folder = folder;
            m_properties.Set(Tags.MessageClass, messageClass);
            m_properties.Set(Tags.MessageFlags, MsgFlagRead);
        }

        public MapiStore Store
        {
            get { return m_store; }
        }

        public MapiSession Session
        {
            get { return m_store.Session; }
        }

        /// <summary>
        /// The folder the item is (or, while new, will be) in.
        /// </summary>
        public MapiFolder Folder
        {
            get { return Master != null ? Master.Folder : m_folder; }
        }

        /// <summary>
        /// Empty until the first Save (as in Outlook and Redemption); an occurrence has its master's.
        /// </summary>
        public string EntryID
        {
            get { return Master != null ? Master.EntryID : m_entryId; }
        }

        public bool IsNew
        {
            get { return m_isNew; }
        }

        public bool IsDeleted
        {
            get { return m_deleted; }
        }

        public PropertyBag Properties
        {
            get { return m_properties; }
        }

        public List<MapiRecipient> Recipients
        {
            get { return m_recipients; }
        }

        public List<MapiAttachment> Attachments
        {
            get { return m_attachments; }
        }

        public List<MapiUserProperty> UserProperties
        {
            get { return m_userProperties; }
        }

        /// <summary>
        /// The user property of that name (names compare without case, as in Outlook), or null.
        /// </summary>
        public MapiUserProperty FindUserProperty(string name)
        {
            return m_userProperties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// UserProperties.Add: the existing property of that name, else a new one of the type with its default value.
        /// </summary>
        public MapiUserProperty AddUserProperty(string name, int type)
        {
            var property = FindUserProperty(name);
            if (property == null)
            {
                property = new MapiUserProperty { Name = name, Type = type, Value = MapiUserProperty.DefaultValue(type) };
                m_userProperties.Add(property);
            }
            return property;
        }

        /// <summary>
        /// Distribution list members.
        /// </summary>
        public List<MapiAddressEntry> Members
        {
            get { return m_members; }
        }

        public MapiRecurrence Recurrence { get; set; }

        public byte[] Picture { get; set; }

        /// <summary>
        /// For an occurrence of a recurring appointment: the series, and the occurrence's original start.
        /// </summary>
        public MapiMessage Master { get; private set; }

        public DateTime OriginalDate { get; private set; }

        public string MessageClass
        {
            get { return m_properties.GetString(Tags.MessageClass); }
            set { m_properties.Set(Tags.MessageClass, value); }
        }

        public ItemKind Kind
        {
            get { return KindOf(MessageClass); }
        }

        public bool UnRead
        {
            get
            {
                return (m_properties.GetInt(Tags.MessageFlags) & MsgFlagRead) == 0;
            }
            set
            {
                var flags = m_properties.GetInt(Tags.MessageFlags);
                m_properties.Set(Tags.MessageFlags, value ? flags & ~MsgFlagRead : flags | MsgFlagRead);
            }
        }

        /// <summary>
        /// Plain text body; derived from the HTML body when only that was set.
        /// </summary>
        public string Body
        {
            get
            {
                if (m_properties.Contains(Tags.Body))
                {
                    return m_properties.GetString(Tags.Body);
                }
                return m_properties.Contains(Tags.Html) ? BodyText.HtmlToText(m_properties.GetString(Tags.Html)) : string.Empty;
            }
            set
            {
                m_properties.Set(Tags.Body, value ?? string.Empty);
                m_properties.Set(Tags.Html, null);
                m_properties.Set(Tags.RtfCompressed, null);
            }
        }

        /// <summary>
        /// HTML body; derived from the plain body when only that was set.
        /// </summary>
        public string HtmlBody
        {
            get
            {
                if (m_properties.Contains(Tags.Html))
                {
                    return m_properties.GetString(Tags.Html);
                }
                return BodyText.TextToHtml(m_properties.GetString(Tags.Body));
            }
            set
            {
                m_properties.Set(Tags.Html, value ?? string.Empty);
                m_properties.Set(Tags.Body, null);
                m_properties.Set(Tags.RtfCompressed, null);
            }
        }

        public bool HasHtmlBody
        {
            get { return m_properties.Contains(Tags.Html); }
        }

        /// <summary>
        /// RTF body bytes; derived from the plain body when none was set.
        /// </summary>
        public byte[] RtfBody
        {
            get
            {
                var rtf = m_properties.Get(Tags.RtfCompressed) as byte[];
                return rtf ?? BodyText.TextToRtf(Body);
            }
            set
            {
                m_properties.Set(Tags.RtfCompressed, value);
                if (value != null)
                {
                    m_properties.Set(Tags.Body, BodyText.RtfToText(value));
                }
            }
        }

        public DateTime CreationTime
        {
            get { return m_properties.GetDate(Tags.CreationTime); }
        }

        public DateTime LastModificationTime
        {
            get { return m_properties.GetDate(Tags.LastModificationTime); }
        }

        public int Size
        {
            get
            {
                // The size here is an estimate: a fixed 256, plus the bag's ApproximateSize, plus
                // each attachment's data and 64 more per attachment. Outlook reports the size the
                // message store computes, so the numbers here won't match those of a real mailbox.
                var size = 256 + m_properties.ApproximateSize();
                lock (m_attachments)
                {
                    foreach (var attachment in m_attachments)
                    {
                        size += attachment.Size + 64;
                    }
                }
                return size;
            }
        }

        public static ItemKind KindOf(string messageClass)
        {
            var text = (messageClass ?? string.Empty).ToUpperInvariant();
            if (text.StartsWith("IPM.APPOINTMENT", StringComparison.Ordinal))
            {
                return ItemKind.Appointment;
            }
            if (text.StartsWith("IPM.SCHEDULE.MEETING", StringComparison.Ordinal))
            {
                return ItemKind.Meeting;
            }
            if (text.StartsWith("IPM.CONTACT", StringComparison.Ordinal))
            {
                return ItemKind.Contact;
            }
            if (text.StartsWith("IPM.DISTLIST", StringComparison.Ordinal))
            {
                return ItemKind.DistList;
            }
            if (text.StartsWith("IPM.TASKREQUEST", StringComparison.Ordinal))
            {
                return ItemKind.TaskRequest;
            }
            if (text.StartsWith("IPM.TASK", StringComparison.Ordinal))
            {
                return ItemKind.Task;
            }
            if (text.StartsWith("IPM.ACTIVITY", StringComparison.Ordinal))
            {
                return ItemKind.Journal;
            }
            if (text.StartsWith("IPM.STICKYNOTE", StringComparison.Ordinal))
            {
                return ItemKind.Note;
            }
            if (text.StartsWith("IPM.DOCUMENT", StringComparison.Ordinal))
            {
                return ItemKind.Document;
            }
            if (text.StartsWith("IPM.POST", StringComparison.Ordinal))
            {
                return ItemKind.Post;
            }
            if (text.StartsWith("REPORT.", StringComparison.Ordinal))
            {
                return ItemKind.Report;
            }
            return ItemKind.Mail;
        }

        /// <summary>
        /// Message class for an OlItemType / rdoItemType value.
        /// </summary>
        public static string ClassForItemType(int itemType)
        {
            switch (itemType)
            {
                case 1:
                    return "IPM.Appointment";
                case 2:
                    return "IPM.Contact";
                case 3:
                    return "IPM.Task";
                case 4:
                    return "IPM.Activity";
                case 5:
                    return "IPM.StickyNote";
                case 6:
                    return "IPM.Post";
                case 7:
                    return "IPM.DistList";
                default:
                    return "IPM.Note";
            }
        }

        /// <summary>
        /// Puts a saved item back in its folder under its old EntryID (ProfileFile.Load).
        /// </summary>
        internal void Restore(string entryId)
        {
            m_entryId = entryId;
            m_isNew = false;
            m_folder.AttachMessage(this);
        }

        /// <summary>
        /// Saves the item: a new one joins its folder and gets its EntryID (OnMessageCreated), a saved one
        /// is modified (OnMessageModified). An occurrence saves itself as an exception of its series.
        /// </summary>
        public void Save()
        {
            if (m_deleted)
            {
                throw new System.Runtime.InteropServices.COMException("The item has been moved or deleted.", unchecked((int)0x8004010F));
            }
            if (Master != null)
            {
                SaveAsException(false);
                return;
            }
            var created = false;
            lock (Session.SyncRoot)
            {
                var now = DateTime.Now;
                if (m_isNew)
                {
                    if (m_folder == null)
                    {
                        throw new InvalidOperationException("The item has no folder to be saved in.");
                    }
                    m_entryId = m_store.NewId();
                    if (!m_properties.Contains(Tags.CreationTime))
                    {
                        m_properties.Set(Tags.CreationTime, now);
                    }
                    m_isNew = false;
                    created = true;
                    m_folder.AttachMessage(this);
                    m_store.Register(this);
                }
                m_properties.Set(Tags.LastModificationTime, now);
            }
            m_store.Notifications.Raise(created ? StoreEvent.MessageCreated : StoreEvent.MessageModified, m_entryId, m_folder.EntryID);
        }

        /// <summary>
        /// Saves an occurrence as a changed or deleted exception of its series.
        /// </summary>
        private void SaveAsException(bool deleted)
        {
            var recurrence = Master.Recurrence;
            if (recurrence != null)
            {
                var exception = recurrence.FindException(OriginalDate);
                if (exception == null)
                {
                    exception = new MapiException { OriginalDate = OriginalDate };
                    recurrence.Exceptions.Add(exception);
                }
                exception.Deleted = deleted;
                exception.Item = deleted ? null : this;
            }
            Master.Save();
        }

        /// <summary>
        /// Deletes the item; toDeletedItems moves it to the store's Deleted Items folder instead
        /// (Outlook's Delete) unless it is already there.
        /// </summary>
        public void Delete(bool toDeletedItems)
        {
            if (Master != null)
            {
                SaveAsException(true);
                return;
            }
            if (m_isNew)
            {
                m_deleted = true;
                return;
            }
            if (toDeletedItems)
            {
                var deletedItems = m_store.GetDefaultFolder(3);
                if (m_folder != deletedItems)
                {
                    MoveTo(deletedItems);
                    return;
                }
            }
            if (m_folder.BeforeItemMove.Raise(this, null))
            {
                throw new System.Runtime.InteropServices.COMException("The operation was cancelled.", unchecked((int)0x80040501));
            }
            var parentId = m_folder.EntryID;
            lock (Session.SyncRoot)
            {
                m_folder.DetachMessage(this);
                m_store.Unregister(this);
                m_deleted = true;
            }
            m_store.Notifications.Raise(StoreEvent.MessageDeleted, m_entryId, parentId);
        }

        /// <summary>
        /// Moves the item; within a store it keeps its EntryID (OnMessageMoved), to another store it becomes a new item there.
        /// Returns the item in its new place.
        /// </summary>
        public MapiMessage MoveTo(MapiFolder destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (m_isNew)
            {
                m_folder = destination;
                m_store = destination.Store;
                return this;
            }
            if (m_folder.BeforeItemMove.Raise(this, destination))
            {
                throw new System.Runtime.InteropServices.COMException("The operation was cancelled.", unchecked((int)0x80040501));
            }
            if (destination == m_folder)
            {
                return this;
            }
            if (destination.Store != m_store)
            {
                var copy = Clone(destination.Store, destination);
                copy.Save();
                Delete(false);
                return copy;
            }
            string oldParent;
            lock (Session.SyncRoot)
            {
                oldParent = m_folder.EntryID;
                m_folder.DetachMessage(this);
                destination.AttachMessage(this);
                m_folder = destination;
            }
            m_store.Notifications.Raise(StoreEvent.MessageMoved, m_entryId, oldParent, destination.EntryID);
            return this;
        }

        /// <summary>
        /// Copies the item into a folder as a new saved item (OnMessageCopied).
        /// </summary>
        public MapiMessage CopyTo(MapiFolder destination)
        {
            var copy = Clone(destination.Store, destination);
            lock (copy.Session.SyncRoot)
            {
                var now = DateTime.Now;
                copy.m_entryId = copy.m_store.NewId();
                copy.m_properties.Set(Tags.CreationTime, now);
                copy.m_properties.Set(Tags.LastModificationTime, now);
                copy.m_isNew = false;
                destination.AttachMessage(copy);
                copy.m_store.Register(copy);
            }
            copy.m_store.Notifications.Raise(StoreEvent.MessageCopied, copy.m_entryId, destination.EntryID);
            return copy;
        }

        /// <summary>
        /// An unsaved copy of the item for the given store and folder.
        /// </summary>
        public MapiMessage Clone(MapiStore store, MapiFolder folder)
        {
            var copy = new MapiMessage(store, folder, MessageClass);
            CopyContentTo(copy);
            return copy;
        }

        /// <summary>
        /// Copies properties, recipients, attachments, user properties, recurrence and members into another item.
        /// </summary>
        public void CopyContentTo(MapiMessage target)
        {
            m_properties.CopyTo(target.m_properties);
            target.m_properties.Set(Tags.CreationTime, null);
            target.m_properties.Set(Tags.LastModificationTime, null);
            target.m_recipients.Clear();
            foreach (var recipient in m_recipients)
            {
                target.m_recipients.Add(recipient.Clone());
            }
            target.m_attachments.Clear();
            foreach (var attachment in m_attachments)
            {
                target.m_attachments.Add(attachment.Clone());
            }
            target.m_userProperties.Clear();
            foreach (var property in m_userProperties)
            {
                target.m_userProperties.Add(property.Clone());
            }
            target.m_members.Clear();
            foreach (var member in m_members)
            {
                target.m_members.Add(member.Clone());
            }
            target.Recurrence = Recurrence == null ? null : Recurrence.Clone(target.m_store);
            target.Picture = Picture == null ? null : (byte[])Picture.Clone();
        }

        /// <summary>
        /// The occurrence of this recurring appointment that starts at the given time (an existing exception, or a new one).
        /// </summary>
        public MapiMessage GetOccurrence(DateTime start)
        {
            if (Recurrence == null)
            {
                throw new System.Runtime.InteropServices.COMException("The item is not recurring.", unchecked((int)0x80004005));
            }
            // Any start is accepted here and checked against neither the pattern nor its time of
            // day, and exceptions are matched by date alone. Outlook's GetOccurrence raises an
            // error when no occurrence of the series starts at exactly that date and time.
            var exception = Recurrence.FindException(start);
            if (exception != null && exception.Deleted)
            {
                throw new System.Runtime.InteropServices.COMException("The occurrence was deleted.", unchecked((int)0x8004010F));
            }
            if (exception != null && exception.Item != null)
            {
                return exception.Item;
            }
            // A new occurrence copies only the series' properties and recipients, not its
            // attachments, user properties or members. In Outlook, an occurrence shows the series'
            // attachments.
            var occurrence = new MapiMessage(m_store, null, MessageClass);
            m_properties.CopyTo(occurrence.m_properties);
            foreach (var recipient in m_recipients)
            {
                occurrence.m_recipients.Add(recipient.Clone());
            }
            var masterStart = m_properties.GetDate(Tags.AppointmentStart);
            var masterEnd = m_properties.GetDate(Tags.AppointmentEnd);
            var duration = masterEnd > masterStart ? masterEnd - masterStart : TimeSpan.Zero;
            occurrence.m_properties.Set(Tags.AppointmentStart, start);
            occurrence.m_properties.Set(Tags.AppointmentEnd, start + duration);
            occurrence.Master = this;
            occurrence.OriginalDate = start;
            occurrence.m_isNew = false;
            return occurrence;
        }
    }
}
