// Stand-in for Outlook's and Redemption's item files and sending: SaveAs/Import as .msg (the stand-in's own format, read back only by it) and as RFC 822 MIME, OpenSharedItem of .ics/.msg/.eml, attachments from files or items, and Send through the profile's SMTP account.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace OfficeStandIn.Mapi
{
    /// <summary>
    /// Moves items between memory and files and out over SMTP. SaveAs and the private writers turn
    /// a message into XML after a fixed marker line, covering its recipients, attachments, user
    /// properties, members, picture and recurrence exceptions. Import spots that marker and reads
    /// the same tree back through ReadMessage, which clears the item's lists first. Files without
    /// the marker go to Mime.Read when the caller's format or a header sniff of the first 2048
    /// bytes points to MIME, and become the plain-text body otherwise. OpenShared builds an unsaved
    /// item in Calendar or Inbox and fills it through Calendar.Read or Import. Send stamps the
    /// sender and time, starts a background thread that runs the SMTP dialogue in Smtp, then
    /// deletes the item or files it in Sent Items.
    /// </summary>
    internal static class MessageFiles
    {
        public const int OlTxt = 0;
        public const int OlMsg = 3;
        public const int OlHtml = 5;
        public const int OlMsgUnicode = 9;
        public const int OlRfc822 = 1024;

        private const string MsgMagic = "ZALTAVEX-STANDIN-MSG";

        /// <summary>
        /// Saves the item: RFC 822 (1024), plain text (0), HTML (5), anything else as the stand-in's .msg.
        /// </summary>
        public static void SaveAs(MapiMessage message, string path, int type)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("SaveAs needs a file name.");
            }
            switch (type)
            {
                case OlRfc822:
                    File.WriteAllBytes(path, Mime.Write(message));
                    break;
                case OlTxt:
                    File.WriteAllText(path, message.Body, Encoding.UTF8);
                    break;
                case OlHtml:
                    File.WriteAllText(path, message.HtmlBody, Encoding.UTF8);
                    break;
                // Outlook writes olMSG and olMSGUnicode as OLE compound files, and types such as
                // olRTF, olDoc, olVCard or olICal in their own formats. Here every type but 0, 5
                // and 1024 gets this marker-plus-XML format, which Outlook and other .msg readers
                // cannot open.
                default:
                    File.WriteAllBytes(path, ToMsg(message));
                    break;
            }
        }

        /// <summary>
        /// Loads a file into the item (keeping the item's place): the stand-in's .msg, or RFC 822 MIME.
        /// </summary>
        public static void Import(MapiMessage message, string path, int format)
        {
            var bytes = File.ReadAllBytes(path);
            // A genuine Outlook .msg compound file has no marker, so with format 3 or 9 it is
            // handed to the MIME reader here rather than parsed as a message file.
            if (IsMsg(bytes))
            {
                FromMsg(bytes, message);
            }
            else if (format == OlMsg || format == OlMsgUnicode || format == OlRfc822 || LooksLikeMime(bytes))
            {
                Mime.Read(bytes, message);
                if (message.MessageClass == "IPM.Post")
                {
                    // MIME → MAPI conversion makes a message of a post item (Redemption's Import of olRFC822)
                    message.MessageClass = "IPM.Note";
                }
            }
            else
            {
                message.Body = Encoding.UTF8.GetString(bytes);
            }
        }

        /// <summary>
        /// Outlook's OpenSharedItem: an unsaved item from an .ics/.vcs (appointment, Calendar), .msg or .eml file (Inbox).
        /// </summary>
        public static MapiMessage OpenShared(MapiSession session, string path)
        {
            var store = session.DefaultStore;
            var extension = (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
            if (extension == ".ics" || extension == ".vcs")
            {
                var appointment = store.GetDefaultFolder(9).NewMessage("IPM.Appointment");
                Calendar.Read(File.ReadAllText(path), appointment);
                return appointment;
            }
            // A .vcf file, which Outlook opens as a contact, and any other unlisted extension end
            // up here and are read as a message in the Inbox.
            var message = store.GetDefaultFolder(6).NewMessage("IPM.Note");
            Import(message, path, extension == ".eml" ? OlRfc822 : OlMsg);
            return message;
        }

        /// <summary>
        /// An attachment from a file path, or an embedded copy of an item (Outlook or RDO object).
        /// </summary>
        public static MapiAttachment NewAttachment(object source, string displayName)
        {
            var path = source as string;
            if (path != null)
            {
                return MapiAttachment.FromFile(path, displayName);
            }
            var item = source as IMapiItem;
            if (item != null)
            {
                var subject = item.Message.Properties.GetString(Tags.Subject);
                var name = (string.IsNullOrEmpty(subject) ? "Untitled" : subject) + ".msg";
                // Type 5 is olEmbeddeditem, but the data held is this stub's XML .msg bytes from
                // ToMsg, not an embedded message object as Outlook stores it, and the file name is
                // built from the subject.
                return new MapiAttachment { FileName = name, DisplayName = string.IsNullOrEmpty(displayName) ? subject : displayName, Data = ToMsg(item.Message), Type = 5 };
            }
            throw new ArgumentException("An attachment needs a file path or an item.");
        }

        /// <summary>
        /// Sends the item as Outlook's spooler would: marks it sent, hands it to the SMTP server of the profile's
        /// account (in the background; failures are dropped), then deletes it (DeleteAfterSubmit) or moves it to Sent Items.
        /// </summary>
        public static void Send(MapiMessage message)
        {
            var account = message.Session.Accounts.Find(a => a.DeliverToStore == message.Store) ?? message.Session.Accounts.Find(a => true);
            if (account != null && !message.Properties.Contains(Tags.SenderEmailAddress))
            {
                message.Properties.Set(Tags.SenderEmailAddress, account.SmtpAddress);
                message.Properties.Set(Tags.SenderName, account.SmtpAddress);
            }
            message.Properties.Set(Tags.SentOn, DateTime.Now);
            message.UnRead = false;
            var mime = Mime.Write(message);
            var recipients = new List<string>();
            foreach (var recipient in message.Recipients)
            {
                if (!string.IsNullOrEmpty(recipient.Address))
                {
                    recipients.Add(recipient.Address);
                }
            }
            // With no SMTP server, no port or no addressed recipient, nothing goes out, yet the
            // item is still marked sent and filed below. Outlook instead raises an error on Send
            // when the item has no recipients.
            if (account != null && !string.IsNullOrEmpty(account.SmtpServer) && account.SmtpPort > 0 && recipients.Count > 0)
            {
                var server = account.SmtpServer;
                var port = account.SmtpPort;
                var from = message.Properties.GetString(Tags.SenderEmailAddress);
                var thread = new Thread(() => Smtp.TrySend(server, port, from, recipients, mime));
                thread.IsBackground = true;
                thread.Start();
            }
            if (message.Properties.GetBool(Tags.DeleteAfterSubmit))
            {
                message.Delete(false);
                return;
            }
            var sentItems = message.Store.GetDefaultFolder(5);
            if (message.IsNew)
            {
                message.MoveTo(sentItems);
                message.Save();
            }
            else
            {
                message.Save();
                message.MoveTo(sentItems);
            }
        }

        private static bool IsMsg(byte[] bytes)
        {
            return bytes.Length > MsgMagic.Length && Encoding.ASCII.GetString(bytes, 0, MsgMagic.Length) == MsgMagic;
        }

        private static bool LooksLikeMime(byte[] bytes)
        {
            var head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 2048));
            return head.IndexOf("\nSubject:", StringComparison.OrdinalIgnoreCase) >= 0 || head.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase)
                || head.IndexOf("MIME-Version:", StringComparison.OrdinalIgnoreCase) >= 0 || head.IndexOf("\nFrom:", StringComparison.OrdinalIgnoreCase) >= 0
                || head.StartsWith("From:", StringComparison.OrdinalIgnoreCase) || head.StartsWith("Received:", StringComparison.OrdinalIgnoreCase);
        }

        private static byte[] ToMsg(MapiMessage message)
        {
            using (var stream = new MemoryStream())
            {
                var magic = Encoding.ASCII.GetBytes(MsgMagic + "\n");
                stream.Write(magic, 0, magic.Length);
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    writer.WriteStartDocument();
                    WriteMessage(writer, message);
                    writer.WriteEndDocument();
                }
                return stream.ToArray();
            }
        }

        private static void FromMsg(byte[] bytes, MapiMessage message)
        {
            var start = MsgMagic.Length + 1;
            using (var stream = new MemoryStream(bytes, start, bytes.Length - start))
            {
                var document = new XmlDocument();
                document.Load(stream);
                ReadMessage((XmlElement)document.DocumentElement, message);
            }
        }

        internal static void WriteMessage(XmlWriter writer, MapiMessage message)
        {
            writer.WriteStartElement("message");
            writer.WriteAttributeString("class", message.MessageClass);
            WriteProperties(writer, message.Properties);
            foreach (var recipient in message.Recipients)
            {
                writer.WriteStartElement("recipient");
                writer.WriteAttributeString("name", recipient.Name ?? string.Empty);
                writer.WriteAttributeString("address", recipient.Address ?? string.Empty);
                writer.WriteAttributeString("addressType", recipient.AddressType ?? string.Empty);
                writer.WriteAttributeString("type", recipient.Type.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("tracking", recipient.TrackingStatus.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("response", recipient.MeetingResponseStatus.ToString(CultureInfo.InvariantCulture));
                WriteProperties(writer, recipient.Properties);
                writer.WriteEndElement();
            }
            foreach (var attachment in message.Attachments)
            {
                writer.WriteStartElement("attachment");
                writer.WriteAttributeString("fileName", attachment.FileName ?? string.Empty);
                writer.WriteAttributeString("displayName", attachment.DisplayName ?? string.Empty);
                writer.WriteAttributeString("type", attachment.Type.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("position", attachment.Position.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("pathName", attachment.PathName ?? string.Empty);
                writer.WriteAttributeString("data", Convert.ToBase64String(attachment.Data ?? new byte[0]));
                WriteProperties(writer, attachment.Properties);
                writer.WriteEndElement();
            }
            foreach (var property in message.UserProperties)
            {
                writer.WriteStartElement("userProperty");
                writer.WriteAttributeString("name", property.Name);
                writer.WriteAttributeString("type", property.Type.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("printable", property.Printable ? "1" : "0");
                WriteValue(writer, property.Value);
                writer.WriteEndElement();
            }
            foreach (var member in message.Members)
            {
                WriteAddressEntry(writer, member);
            }
            if (message.Picture != null)
            {
                writer.WriteElementString("picture", Convert.ToBase64String(message.Picture));
            }
            var recurrence = message.Recurrence;
            if (recurrence != null)
            {
                writer.WriteStartElement("recurrence");
                writer.WriteAttributeString("type", recurrence.RecurrenceType.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("interval", recurrence.Interval.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("dayOfMonth", recurrence.DayOfMonth.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("dayOfWeekMask", recurrence.DayOfWeekMask.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("instance", recurrence.Instance.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("monthOfYear", recurrence.MonthOfYear.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("occurrences", recurrence.Occurrences.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("start", recurrence.PatternStartDate.Ticks.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("end", recurrence.PatternEndDate.Ticks.ToString(CultureInfo.InvariantCulture));
                foreach (var exception in recurrence.Exceptions)
                {
                    writer.WriteStartElement("exception");
                    writer.WriteAttributeString("originalDate", exception.OriginalDate.Ticks.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("deleted", exception.Deleted ? "1" : "0");
                    if (exception.Item != null)
                    {
                        WriteMessage(writer, exception.Item);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteAddressEntry(XmlWriter writer, MapiAddressEntry entry)
        {
            writer.WriteStartElement("member");
            writer.WriteAttributeString("name", entry.Name ?? string.Empty);
            writer.WriteAttributeString("address", entry.Address ?? string.Empty);
            writer.WriteAttributeString("type", entry.Type ?? string.Empty);
            writer.WriteAttributeString("firstName", entry.FirstName ?? string.Empty);
            writer.WriteAttributeString("lastName", entry.LastName ?? string.Empty);
            foreach (var member in entry.Members)
            {
                WriteAddressEntry(writer, member);
            }
            writer.WriteEndElement();
        }

        internal static void WriteProperties(XmlWriter writer, PropertyBag properties)
        {
            foreach (var entry in properties.Entries())
            {
                writer.WriteStartElement("prop");
                writer.WriteAttributeString("key", entry.Key);
                WriteValue(writer, entry.Value);
                writer.WriteEndElement();
            }
        }

        private static void WriteValue(XmlWriter writer, object value)
        {
            string kind;
            string text;
            if (value == null)
            {
                kind = "null";
                text = string.Empty;
            }
            else if (value is DateTime date)
            {
                kind = "date";
                text = date.Ticks.ToString(CultureInfo.InvariantCulture) + ":" + (int)date.Kind;
            }
            else if (value is byte[] bytes)
            {
                kind = "bytes";
                text = Convert.ToBase64String(bytes);
            }
            else if (value is bool flag)
            {
                kind = "bool";
                text = flag ? "1" : "0";
            }
            else if (value is int || value is short || value is long || value is double || value is float || value is decimal)
            {
                kind = value.GetType().Name;
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else
            {
                kind = "string";
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            writer.WriteAttributeString("kind", kind);
            writer.WriteAttributeString("value", text);
        }

        private static object ReadValue(XmlElement element)
        {
            var text = element.GetAttribute("value");
            switch (element.GetAttribute("kind"))
            {
                case "null":
                    return null;
                case "date":
                    var parts = text.Split(':');
                    return new DateTime(long.Parse(parts[0], CultureInfo.InvariantCulture), (DateTimeKind)int.Parse(parts[1], CultureInfo.InvariantCulture));
                case "bytes":
                    return Convert.FromBase64String(text);
                case "bool":
                    return text == "1";
                case "Int32":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "Int16":
                    return short.Parse(text, CultureInfo.InvariantCulture);
                case "Int64":
                    return long.Parse(text, CultureInfo.InvariantCulture);
                case "Double":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Single":
                    return float.Parse(text, CultureInfo.InvariantCulture);
                case "Decimal":
                    return decimal.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }

        internal static void ReadProperties(XmlElement element, PropertyBag properties)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child != null && child.Name == "prop")
                {
                    var value = ReadValue(child);
                    if (value != null)
                    {
                        properties.SetRaw(child.GetAttribute("key"), value);
                    }
                }
            }
        }

        private static int Int(XmlElement element, string name)
        {
            return int.Parse(element.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        internal static void ReadMessage(XmlElement element, MapiMessage message)
        {
            var keepClass = message.MessageClass;
            ReadProperties(element, message.Properties);
            message.MessageClass = element.GetAttribute("class");
            if (string.IsNullOrEmpty(message.MessageClass))
            {
                message.MessageClass = keepClass;
            }
            message.Recipients.Clear();
            message.Attachments.Clear();
            message.UserProperties.Clear();
            message.Members.Clear();
            message.Recurrence = null;
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                switch (child.Name)
                {
                    case "recipient":
                        var recipient = new MapiRecipient { Name = child.GetAttribute("name"), Address = child.GetAttribute("address"), AddressType = child.GetAttribute("addressType"), Type = Int(child, "type"), TrackingStatus = Int(child, "tracking"), MeetingResponseStatus = Int(child, "response") };
                        ReadProperties(child, recipient.Properties);
                        message.Recipients.Add(recipient);
                        break;
                    case "attachment":
                        var attachment = new MapiAttachment { FileName = child.GetAttribute("fileName"), DisplayName = child.GetAttribute("displayName"), Type = Int(child, "type"), Position = Int(child, "position"), PathName = child.GetAttribute("pathName"), Data = Convert.FromBase64String(child.GetAttribute("data")) };
                        ReadProperties(child, attachment.Properties);
                        message.Attachments.Add(attachment);
                        break;
                    case "userProperty":
                        message.UserProperties.Add(new MapiUserProperty { Name = child.GetAttribute("name"), Type = Int(child, "type"), Printable = child.GetAttribute("printable") == "1", Value = ReadValue(child) });
                        break;
                    case "member":
                        message.Members.Add(ReadAddressEntry(child));
                        break;
                    case "picture":
                        message.Picture = Convert.FromBase64String(child.InnerText);
                        break;
                    case "recurrence":
                        var recurrence = new MapiRecurrence
                        {
                            RecurrenceType = Int(child, "type"),
                            Interval = Int(child, "interval"),
                            DayOfMonth = Int(child, "dayOfMonth"),
                            DayOfWeekMask = Int(child, "dayOfWeekMask"),
                            Instance = Int(child, "instance"),
                            MonthOfYear = Int(child, "monthOfYear"),
                            PatternStartDate = new DateTime(long.Parse(child.GetAttribute("start"), CultureInfo.InvariantCulture)),
                            PatternEndDate = new DateTime(long.Parse(child.GetAttribute("end"), CultureInfo.InvariantCulture))
                        };
                        var occurrences = Int(child, "occurrences");
                        if (occurrences > 0)
                        {
                            recurrence.Occurrences = occurrences;
                        }
                        foreach (XmlNode exceptionNode in child.ChildNodes)
                        {
                            var exceptionElement = exceptionNode as XmlElement;
                            if (exceptionElement == null)
                            {
                                continue;
                            }
                            var exception = new MapiException { OriginalDate = new DateTime(long.Parse(exceptionElement.GetAttribute("originalDate"), CultureInfo.InvariantCulture)), Deleted = exceptionElement.GetAttribute("deleted") == "1" };
                            var itemElement = exceptionElement["message"];
                            if (itemElement != null)
                            {
                                exception.Item = new MapiMessage(message.Store, null, itemElement.GetAttribute("class"));
                                ReadMessage(itemElement, exception.Item);
                            }
                            recurrence.Exceptions.Add(exception);
                        }
                        message.Recurrence = recurrence;
                        break;
                }
            }
        }

        private static MapiAddressEntry ReadAddressEntry(XmlElement element)
        {
            var entry = new MapiAddressEntry { Name = element.GetAttribute("name"), Address = element.GetAttribute("address"), Type = element.GetAttribute("type"), FirstName = element.GetAttribute("firstName"), LastName = element.GetAttribute("lastName") };
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child != null && child.Name == "member")
                {
                    entry.Members.Add(ReadAddressEntry(child));
                }
            }
            return entry;
        }
    }

    /// <summary>
    /// A minimal SMTP client for the stand-in's Send (no TLS; AUTH is not offered).
    /// </summary>
    internal static class Smtp
    {
        public static bool TrySend(string server, int port, string from, List<string> recipients, byte[] mime)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.ReceiveTimeout = 30000;
                    client.SendTimeout = 30000;
                    client.Connect(server, port);
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        Expect(reader, "220");
                        Command(stream, reader, "EHLO " + Environment.MachineName, "250");
                        Command(stream, reader, "MAIL FROM:<" + from + ">", "250");
                        foreach (var recipient in recipients)
                        {
                            Command(stream, reader, "RCPT TO:<" + recipient + ">", "25");
                        }
                        Command(stream, reader, "DATA", "354");
                        var text = Encoding.ASCII.GetString(mime).Replace("\r\n.", "\r\n..");
                        if (text.StartsWith(".", StringComparison.Ordinal))
                        {
                            text = "." + text;
                        }
                        var data = Encoding.ASCII.GetBytes(text.EndsWith("\r\n", StringComparison.Ordinal) ? text : text + "\r\n");
                        stream.Write(data, 0, data.Length);
                        Command(stream, reader, ".", "250");
                        Command(stream, reader, "QUIT", "221");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Stand-in Outlook could not send: " + ex.Message);
                return false;
            }
        }

        private static void Command(Stream stream, StreamReader reader, string line, string expected)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            Expect(reader, expected);
        }

        private static void Expect(StreamReader reader, string expected)
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                {
                    throw new IOException("SMTP server closed the connection.");
                }
            }
            while (line.Length > 3 && line[3] == '-');
            if (!line.StartsWith(expected, StringComparison.Ordinal))
            {
                throw new IOException("SMTP: " + line);
            }
        }
    }

    /// <summary>
    /// iCalendar (VEVENT) into an appointment, for OpenSharedItem.
    /// </summary>
    internal static class Calendar
    {
        /// <summary>
        /// Only the first VEVENT is read, and RRULE, EXDATE and TZID parameters are ignored. A
        /// recurring or time-zoned event, which Outlook imports with its pattern and zone,
        /// therefore becomes a single appointment whose times without Z are taken as local.
        /// </summary>
        public static void Read(string text, MapiMessage appointment)
        {
            var lines = new List<string>();
            foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
            {
                if ((raw.StartsWith(" ", StringComparison.Ordinal) || raw.StartsWith("\t", StringComparison.Ordinal)) && lines.Count > 0)
                {
                    lines[lines.Count - 1] += raw.Substring(1);
                }
                else if (raw.Length > 0)
                {
                    lines.Add(raw);
                }
            }
            var inEvent = false;
            foreach (var line in lines)
            {
                var colon = FindValueColon(line);
                if (colon < 0)
                {
                    continue;
                }
                var head = line.Substring(0, colon);
                var value = line.Substring(colon + 1);
                var parameters = head.Split(';');
                var name = parameters[0].ToUpperInvariant();
                if (name == "BEGIN" && value.Trim().ToUpperInvariant() == "VEVENT")
                {
                    inEvent = true;
                    continue;
                }
                if (name == "END" && value.Trim().ToUpperInvariant() == "VEVENT")
                {
                    break;
                }
                if (!inEvent)
                {
                    continue;
                }
                switch (name)
                {
                    case "SUMMARY":
                        appointment.Properties.Set(Tags.Subject, Unescape(value));
                        break;
                    case "LOCATION":
                        appointment.Properties.Set(Tags.Location, Unescape(value));
                        break;
                    case "DESCRIPTION":
                        appointment.Body = Unescape(value);
                        break;
                    case "UID":
                        AppointmentData.SetGlobalAppointmentId(appointment, value.Trim());
                        break;
                    case "DTSTART":
                    case "DTEND":
                        bool allDay;
                        var date = ParseDate(value.Trim(), out allDay);
                        appointment.Properties.Set(name == "DTSTART" ? Tags.AppointmentStart : Tags.AppointmentEnd, date);
                        if (allDay)
                        {
                            appointment.Properties.Set(Tags.AllDayEvent, true);
                        }
                        break;
                    case "ORGANIZER":
                        var organizer = Person(parameters, value);
                        AppointmentData.SetOrganizer(appointment, organizer.Name);
                        appointment.Properties.Set(Tags.SenderName, organizer.Name);
                        appointment.Properties.Set(Tags.SenderEmailAddress, organizer.Address);
                        break;
                    case "ATTENDEE":
                        var attendee = Person(parameters, value);
                        attendee.Type = Parameter(parameters, "ROLE") == "OPT-PARTICIPANT" ? 2 : 1;
                        appointment.Recipients.Add(attendee);
                        appointment.Properties.Set(Tags.MeetingStatus, 1);
                        break;
                }
            }
        }

        private static int FindValueColon(string line)
        {
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (line[i] == ':' && !quoted)
                {
                    return i;
                }
            }
            return -1;
        }

        private static MapiRecipient Person(string[] parameters, string value)
        {
            var address = value.Trim();
            if (address.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                address = address.Substring(7);
            }
            var name = Parameter(parameters, "CN");
            return new MapiRecipient { Name = string.IsNullOrEmpty(name) ? address : name, Address = address };
        }

        private static string Parameter(string[] parameters, string name)
        {
            for (var i = 1; i < parameters.Length; i++)
            {
                var equals = parameters[i].IndexOf('=');
                if (equals > 0 && string.Equals(parameters[i].Substring(0, equals), name, StringComparison.OrdinalIgnoreCase))
                {
                    return parameters[i].Substring(equals + 1).Trim('"');
                }
            }
            return null;
        }

        private static DateTime ParseDate(string value, out bool allDay)
        {
            allDay = value.Length == 8;
            if (allDay)
            {
                return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            var utc = value.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            var parsed = DateTime.ParseExact(value.TrimEnd('Z', 'z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            return utc ? DateTime.SpecifyKind(parsed, DateTimeKind.Utc).ToLocalTime() : parsed;
        }

        private static string Unescape(string value)
        {
            return value.Replace("\\n", "\r\n").Replace("\\N", "\r\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\").Trim();
        }
    }
}
