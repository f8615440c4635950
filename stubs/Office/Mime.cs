// Stand-in for the RFC 822 / MIME conversion Outlook and Redemption do on SaveAs/Import (olRFC822): headers, recipients, plain and HTML bodies, attachments, encoded words, base64 and quoted-printable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace OfficeStandIn.Mapi
{
    /// <summary>
    /// Converts a MapiMessage to RFC 822 text and back again. Write builds headers from the sender,
    /// the To and Cc recipients, the subject, the date, the importance and the read-receipt flag.
    /// It then copies every stored transport header that is not in s_ownHeaders, so headers it
    /// writes itself are not duplicated. Bodies go out as UTF-8 quoted-printable, wrapped in
    /// multipart/alternative when there is an HTML body and in multipart/mixed, with base64 parts,
    /// when there are attachments. Read stores the raw header block, sets the sender, the
    /// recipients, the dates and the importance, then clears the attachments and bodies before
    /// walking the MIME parts recursively through ReadPart. The first inline text/plain and
    /// text/html parts become the bodies, and any other part that is not split further becomes an
    /// attachment.
    /// </summary>
    internal static class Mime
    {
        private static readonly Encoding s_latin1 = Encoding.GetEncoding("ISO-8859-1");
        private static readonly Regex s_encodedWord = new Regex(@"=\?(?<charset>[^?]+)\?(?<encoding>[BbQq])\?(?<text>[^?]*)\?=", RegexOptions.Compiled);
        private static readonly HashSet<string> s_ownHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "From", "To", "Cc", "Bcc", "Subject", "Date", "MIME-Version", "Content-Type", "Content-Transfer-Encoding", "Content-Disposition", "Disposition-Notification-To", "Importance"
        };

        /// <summary>
        /// The item as an RFC 822 message.
        /// </summary>
        public static byte[] Write(MapiMessage message)
        {
            var properties = message.Properties;
            var builder = new StringBuilder();
            var storedHeaders = ParseHeaders(properties.GetString(Tags.TransportMessageHeaders));
            var senderAddress = properties.GetString(Tags.SenderEmailAddress);
            if (senderAddress.Length > 0)
            {
                builder.Append("From: ").Append(FormatAddress(properties.GetString(Tags.SenderName), senderAddress)).Append("\r\n");
            }
            AppendRecipients(builder, "To", message, 1);
            AppendRecipients(builder, "Cc", message, 2);
            builder.Append("Subject: ").Append(EncodeWord(properties.GetString(Tags.Subject))).Append("\r\n");
            var date = properties.Contains(Tags.SentOn) ? properties.GetDate(Tags.SentOn) : (properties.Contains(Tags.ReceivedTime) ? properties.GetDate(Tags.ReceivedTime) : DateTime.Now);
            builder.Append("Date: ").Append(FormatDate(date)).Append("\r\n");
            if (FindHeader(storedHeaders, "Message-ID") == null)
            {
                builder.Append("Message-ID: <").Append(Guid.NewGuid().ToString("N")).Append("@outlook.standin>\r\n");
            }
            foreach (var header in storedHeaders)
            {
                if (!s_ownHeaders.Contains(header.Key))
                {
                    builder.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
                }
            }
            if (properties.GetBool(Tags.ReadReceiptRequested) && senderAddress.Length > 0)
            {
                builder.Append("Disposition-Notification-To: <").Append(senderAddress).Append(">\r\n");
            }
            var importance = properties.Contains(Tags.Importance) ? properties.GetInt(Tags.Importance) : 1;
            if (importance != 1)
            {
                builder.Append("Importance: ").Append(importance == 2 ? "high" : "low").Append("\r\n");
            }
            builder.Append("MIME-Version: 1.0\r\n");

            var bodyPart = new StringBuilder();
            if (message.HasHtmlBody)
            {
                var boundary = NewBoundary();
                bodyPart.Append("Content-Type: multipart/alternative; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
                bodyPart.Append("--").Append(boundary).Append("\r\n");
                AppendTextPart(bodyPart, "text/plain", message.Body);
                bodyPart.Append("--").Append(boundary).Append("\r\n");
                AppendTextPart(bodyPart, "text/html", message.HtmlBody);
                bodyPart.Append("--").Append(boundary).Append("--\r\n");
            }
            else
            {
                AppendTextPart(bodyPart, "text/plain", message.Body);
            }

            if (message.Attachments.Count == 0)
            {
                builder.Append(bodyPart);
            }
            else
            {
                var boundary = NewBoundary();
                builder.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
                builder.Append("This is a multi-part message in MIME format.\r\n");
                builder.Append("--").Append(boundary).Append("\r\n");
                builder.Append(bodyPart);
                foreach (var attachment in message.Attachments)
                {
                    builder.Append("--").Append(boundary).Append("\r\n");
                    var name = EncodeWord(string.IsNullOrEmpty(attachment.FileName) ? "attachment" : attachment.FileName);
                    var mimeType = attachment.Properties.GetString(Tags.AttachMimeTag);
                    builder.Append("Content-Type: ").Append(mimeType.Length > 0 ? mimeType : "application/octet-stream").Append("; name=\"").Append(name).Append("\"\r\n");
                    builder.Append("Content-Transfer-Encoding: base64\r\n");
                    builder.Append("Content-Disposition: attachment; filename=\"").Append(name).Append("\"\r\n");
                    var contentId = attachment.Properties.GetString(Tags.AttachContentId);
                    if (contentId.Length > 0)
                    {
                        builder.Append("Content-ID: <").Append(contentId).Append(">\r\n");
                    }
                    builder.Append("\r\n");
                    builder.Append(Convert.ToBase64String(attachment.Data ?? new byte[0], Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
                }
                builder.Append("--").Append(boundary).Append("--\r\n");
            }
            return Encoding.ASCII.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Fills the item from an RFC 822 message (its class and place stay).
        /// </summary>
        public static void Read(byte[] bytes, MapiMessage message)
        {
            var text = s_latin1.GetString(bytes);
            var headerEnd = HeaderEnd(text);
            var headerText = text.Substring(0, headerEnd);
            var headers = ParseHeaders(headerText);
            var properties = message.Properties;
            properties.Set(Tags.TransportMessageHeaders, headerText.TrimEnd('\r', '\n') + "\r\n");
            properties.Set(Tags.Subject, DecodeWords(FindHeader(headers, "Subject") ?? string.Empty));

            var from = FindHeader(headers, "From");
            if (from != null)
            {
                var senders = ParseAddresses(DecodeWords(from));
                if (senders.Count > 0)
                {
                    properties.Set(Tags.SenderName, senders[0].Name);
                    properties.Set(Tags.SenderEmailAddress, senders[0].Address);
                }
            }
            message.Recipients.Clear();
            AddRecipients(message, FindHeader(headers, "To"), 1);
            AddRecipients(message, FindHeader(headers, "Cc"), 2);
            AddRecipients(message, FindHeader(headers, "Bcc"), 3);

            var date = ParseDate(FindHeader(headers, "Date"));
            if (date.HasValue)
            {
                properties.Set(Tags.SentOn, date.Value);
            }
            properties.Set(Tags.ReceivedTime, date ?? DateTime.Now);
            if (FindHeader(headers, "Disposition-Notification-To") != null)
            {
                properties.Set(Tags.ReadReceiptRequested, true);
            }
            var importance = (FindHeader(headers, "Importance") ?? FindHeader(headers, "X-Priority") ?? string.Empty).Trim().ToLowerInvariant();
            if (importance.StartsWith("high", StringComparison.Ordinal) || importance.StartsWith("1", StringComparison.Ordinal) || importance.StartsWith("2", StringComparison.Ordinal))
            {
                properties.Set(Tags.Importance, 2);
            }
            else if (importance.StartsWith("low", StringComparison.Ordinal) || importance.StartsWith("4", StringComparison.Ordinal) || importance.StartsWith("5", StringComparison.Ordinal))
            {
                properties.Set(Tags.Importance, 0);
            }

            message.Attachments.Clear();
            properties.Set(Tags.Body, null);
            properties.Set(Tags.Html, null);
            properties.Set(Tags.RtfCompressed, null);
            ReadPart(headers, text.Substring(Math.Min(text.Length, SkipBlankLine(text, headerEnd))), message);
            if (!properties.Contains(Tags.Body) && !properties.Contains(Tags.Html))
            {
                properties.Set(Tags.Body, string.Empty);
            }
        }

        private static void ReadPart(List<KeyValuePair<string, string>> headers, string body, MapiMessage message)
        {
            var contentType = FindHeader(headers, "Content-Type") ?? "text/plain";
            var mediaType = contentType.Split(';')[0].Trim().ToLowerInvariant();
            var disposition = FindHeader(headers, "Content-Disposition") ?? string.Empty;
            if (mediaType.StartsWith("multipart/", StringComparison.Ordinal))
            {
                var boundary = Parameter(contentType, "boundary");
                if (!string.IsNullOrEmpty(boundary))
                {
                    foreach (var part in SplitMultipart(body, boundary))
                    {
                        var partHeaderEnd = HeaderEnd(part);
                        var partHeaders = ParseHeaders(part.Substring(0, partHeaderEnd));
                        ReadPart(partHeaders, part.Substring(Math.Min(part.Length, SkipBlankLine(part, partHeaderEnd))), message);
                    }
                    return;
                }
            }
            var data = DecodeTransfer(body, FindHeader(headers, "Content-Transfer-Encoding"));
            var fileName = Parameter(disposition, "filename") ?? Parameter(contentType, "name");
            var isAttachment = disposition.Trim().StartsWith("attachment", StringComparison.OrdinalIgnoreCase) || fileName != null;
            if (!isAttachment && mediaType == "text/plain" && !message.Properties.Contains(Tags.Body))
            {
                message.Properties.Set(Tags.Body, Decode(data, Parameter(contentType, "charset")));
                return;
            }
            if (!isAttachment && mediaType == "text/html" && !message.Properties.Contains(Tags.Html))
            {
                message.Properties.Set(Tags.Html, Decode(data, Parameter(contentType, "charset")));
                return;
            }
            var attachment = new MapiAttachment
            {
                FileName = DecodeWords(fileName ?? (mediaType == "message/rfc822" ? "message.eml" : "attachment")),
                Data = data,
                Position = 0
            };
            attachment.DisplayName = attachment.FileName;
            attachment.Properties.Set(Tags.AttachFileName, attachment.FileName);
            attachment.Properties.Set(Tags.AttachMimeTag, mediaType);
            var contentId = FindHeader(headers, "Content-ID");
            if (contentId != null)
            {
                attachment.Properties.Set(Tags.AttachContentId, contentId.Trim().Trim('<', '>'));
            }
            message.Attachments.Add(attachment);
        }

        private static List<string> SplitMultipart(string body, string boundary)
        {
            var parts = new List<string>();
            var delimiter = "--" + boundary;
            var lines = body.Replace("\r\n", "\n").Split('\n');
            StringBuilder current = null;
            foreach (var line in lines)
            {
                var trimmed = line.TrimEnd('\r', ' ', '\t');
                if (trimmed == delimiter + "--")
                {
                    break;
                }
                if (trimmed == delimiter)
                {
                    if (current != null)
                    {
                        parts.Add(current.ToString());
                    }
                    current = new StringBuilder();
                    continue;
                }
                if (current != null)
                {
                    current.Append(line).Append("\r\n");
                }
            }
            if (current != null && !parts.Contains(current.ToString()))
            {
                parts.Add(current.ToString());
            }
            for (var i = 0; i < parts.Count; i++)
            {
                if (parts[i].EndsWith("\r\n", StringComparison.Ordinal))
                {
                    parts[i] = parts[i].Substring(0, parts[i].Length - 2);
                }
            }
            return parts;
        }

        private static int HeaderEnd(string text)
        {
            var crlf = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var lf = text.IndexOf("\n\n", StringComparison.Ordinal);
            if (text.StartsWith("\r\n", StringComparison.Ordinal) || text.StartsWith("\n", StringComparison.Ordinal))
            {
                return 0;
            }
            if (crlf < 0 && lf < 0)
            {
                return text.Length;
            }
            if (crlf < 0)
            {
                return lf + 1;
            }
            if (lf < 0)
            {
                return crlf + 2;
            }
            return crlf + 2 <= lf + 1 ? crlf + 2 : lf + 1;
        }

        private static int SkipBlankLine(string text, int position)
        {
            if (position < text.Length && text[position] == '\r')
            {
                position++;
            }
            if (position < text.Length && text[position] == '\n')
            {
                position++;
            }
            return position;
        }

        private static List<KeyValuePair<string, string>> ParseHeaders(string text)
        {
            var headers = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(text))
            {
                return headers;
            }
            string name = null;
            StringBuilder value = null;
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Length == 0)
                {
                    continue;
                }
                if ((line[0] == ' ' || line[0] == '\t') && name != null)
                {
                    value.Append(' ').Append(line.Trim());
                    continue;
                }
                if (name != null)
                {
                    headers.Add(new KeyValuePair<string, string>(name, value.ToString()));
                }
                var colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    name = null;
                    continue;
                }
                name = line.Substring(0, colon).Trim();
                value = new StringBuilder(line.Substring(colon + 1).Trim());
            }
            if (name != null)
            {
                headers.Add(new KeyValuePair<string, string>(name, value.ToString()));
            }
            return headers;
        }

        private static string FindHeader(List<KeyValuePair<string, string>> headers, string name)
        {
            foreach (var header in headers)
            {
                if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return header.Value;
                }
            }
            return null;
        }

        private static string Parameter(string header, string name)
        {
            if (string.IsNullOrEmpty(header))
            {
                return null;
            }
            var match = Regex.Match(header, @"(^|;)\s*" + Regex.Escape(name) + @"\*?\s*=\s*(""(?<q>[^""]*)""|(?<t>[^;\s]+))", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return null;
            }
            var value = match.Groups["q"].Success ? match.Groups["q"].Value : match.Groups["t"].Value;
            var rfc2231 = Regex.Match(value, @"^(?<charset>[^']*)'[^']*'(?<text>.*)$");
            if (rfc2231.Success && header.IndexOf(name + "*", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var bytes = Uri.UnescapeDataString(rfc2231.Groups["text"].Value);
                return bytes;
            }
            return value;
        }

        private static byte[] DecodeTransfer(string body, string transferEncoding)
        {
            var encoding = (transferEncoding ?? string.Empty).Trim().ToLowerInvariant();
            if (encoding == "base64")
            {
                var clean = Regex.Replace(body, @"[^A-Za-z0-9+/=]", string.Empty);
                try
                {
                    return Convert.FromBase64String(clean);
                }
                catch (FormatException)
                {
                    return s_latin1.GetBytes(body);
                }
            }
            if (encoding == "quoted-printable")
            {
                return DecodeQuotedPrintable(body, false);
            }
            return s_latin1.GetBytes(body);
        }

        private static byte[] DecodeQuotedPrintable(string text, bool underscoreIsSpace)
        {
            var output = new List<byte>();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '=')
                {
                    if (i + 2 < text.Length && text[i + 1] == '\r' && text[i + 2] == '\n')
                    {
                        i += 2;
                        continue;
                    }
                    if (i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i += 1;
                        continue;
                    }
                    int value;
                    if (i + 2 < text.Length && int.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                    {
                        output.Add((byte)value);
                        i += 2;
                        continue;
                    }
                }
                output.Add(underscoreIsSpace && c == '_' ? (byte)' ' : (byte)c);
            }
            return output.ToArray();
        }

        private static string Decode(byte[] data, string charset)
        {
            return GetEncoding(charset).GetString(data);
        }

        private static Encoding GetEncoding(string charset)
        {
            if (string.IsNullOrEmpty(charset))
            {
                return Encoding.UTF8;
            }
            var name = charset.Trim().Trim('"');
            if (string.Equals(name, "utf8", StringComparison.OrdinalIgnoreCase))
            {
                name = "utf-8";
            }
            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }

        private static string DecodeWords(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }
            var joined = Regex.Replace(text, @"\?=\s+=\?", "?==?");
            var decoded = s_encodedWord.Replace(joined, match =>
            {
                var charset = match.Groups["charset"].Value.Split('*')[0];
                var payload = match.Groups["text"].Value;
                byte[] bytes;
                if (match.Groups["encoding"].Value.ToUpperInvariant() == "B")
                {
                    try
                    {
                        bytes = Convert.FromBase64String(payload);
                    }
                    catch (FormatException)
                    {
                        return match.Value;
                    }
                }
                else
                {
                    bytes = DecodeQuotedPrintable(payload, true);
                }
                return GetEncoding(charset).GetString(bytes);
            });
            if (decoded == joined)
            {
                // Raw 8-bit header text: taken as UTF-8 when it is valid UTF-8.
                var raw = s_latin1.GetBytes(text);
                try
                {
                    return new UTF8Encoding(false, true).GetString(raw);
                }
                catch (DecoderFallbackException)
                {
                    return text;
                }
            }
            return decoded;
        }

        private static List<MapiRecipient> ParseAddresses(string text)
        {
            var result = new List<MapiRecipient>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            var current = new StringBuilder();
            var quoted = false;
            var angle = 0;
            foreach (var c in text + ",")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == '<' && !quoted)
                {
                    angle++;
                }
                else if (c == '>' && !quoted)
                {
                    angle--;
                }
                if ((c == ',' || c == ';') && !quoted && angle <= 0)
                {
                    var item = current.ToString().Trim();
                    if (item.Length > 0)
                    {
                        result.Add(MapiRecipient.Parse(item));
                    }
                    current.Length = 0;
                    continue;
                }
                current.Append(c);
            }
            return result;
        }

        private static void AddRecipients(MapiMessage message, string header, int type)
        {
            if (header == null)
            {
                return;
            }
            foreach (var recipient in ParseAddresses(DecodeWords(header)))
            {
                recipient.Type = type;
                message.Recipients.Add(recipient);
            }
        }

        private static void AppendRecipients(StringBuilder builder, string header, MapiMessage message, int type)
        {
            var addresses = new List<string>();
            foreach (var recipient in message.Recipients)
            {
                if (recipient.Type == type && !string.IsNullOrEmpty(recipient.Address))
                {
                    addresses.Add(FormatAddress(recipient.Name, recipient.Address));
                }
            }
            if (addresses.Count > 0)
            {
                builder.Append(header).Append(": ").Append(string.Join(", ", addresses.ToArray())).Append("\r\n");
            }
        }

        private static string FormatAddress(string name, string address)
        {
            if (string.IsNullOrEmpty(name) || name == address)
            {
                return "<" + address + ">";
            }
            return EncodeWordOrQuote(name) + " <" + address + ">";
        }

        private static string EncodeWordOrQuote(string text)
        {
            if (IsAscii(text))
            {
                return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
            return EncodeWord(text);
        }

        private static string EncodeWord(string text)
        {
            if (string.IsNullOrEmpty(text) || IsAscii(text))
            {
                return text ?? string.Empty;
            }
            return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";
        }

        private static bool IsAscii(string text)
        {
            foreach (var c in text)
            {
                if (c > 126 || (c < 32 && c != '\t'))
                {
                    return false;
                }
            }
            return true;
        }

        private static void AppendTextPart(StringBuilder builder, string mediaType, string text)
        {
            builder.Append("Content-Type: ").Append(mediaType).Append("; charset=\"utf-8\"\r\n");
            builder.Append("Content-Transfer-Encoding: quoted-printable\r\n\r\n");
            builder.Append(EncodeQuotedPrintable(text ?? string.Empty)).Append("\r\n");
        }

        private static string EncodeQuotedPrintable(string text)
        {
            var builder = new StringBuilder();
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (var l = 0; l < lines.Length; l++)
            {
                var bytes = Encoding.UTF8.GetBytes(lines[l]);
                var lineLength = 0;
                for (var i = 0; i < bytes.Length; i++)
                {
                    var b = bytes[i];
                    string piece;
                    var last = i == bytes.Length - 1;
                    if ((b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !last))
                    {
                        piece = ((char)b).ToString();
                    }
                    else
                    {
                        piece = "=" + b.ToString("X2", CultureInfo.InvariantCulture);
                    }
                    if (lineLength + piece.Length > 75)
                    {
                        builder.Append("=\r\n");
                        lineLength = 0;
                    }
                    builder.Append(piece);
                    lineLength += piece.Length;
                }
                if (l < lines.Length - 1)
                {
                    builder.Append("\r\n");
                }
            }
            return builder.ToString();
        }

        private static string NewBoundary()
        {
            return "----=_StandIn_" + Guid.NewGuid().ToString("N");
        }

        private static string FormatDate(DateTime date)
        {
            var local = date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
            var offset = TimeZoneInfo.Local.GetUtcOffset(local);
            var sign = offset < TimeSpan.Zero ? "-" : "+";
            offset = offset.Duration();
            return local.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + sign + offset.Hours.ToString("00", CultureInfo.InvariantCulture) + offset.Minutes.ToString("00", CultureInfo.InvariantCulture);
        }

        private static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var clean = Regex.Replace(text, @"\([^)]*\)", string.Empty).Trim();
            var comma = clean.IndexOf(',');
            if (comma >= 0)
            {
                clean = clean.Substring(comma + 1).Trim();
            }
            clean = Regex.Replace(clean, @"\s+", " ");
            clean = Regex.Replace(clean, @"\b(UT|GMT|Z)$", "+0000");
            var zone = Regex.Match(clean, @"([+-])(\d{2})(\d{2})$");
            if (zone.Success)
            {
                clean = clean.Substring(0, zone.Index) + zone.Groups[1].Value + zone.Groups[2].Value + ":" + zone.Groups[3].Value;
            }
            string[] formats = { "d MMM yyyy H:mm:ss zzz", "d MMM yyyy H:mm zzz", "d MMM yy H:mm:ss zzz", "d MMM yyyy H:mm:ss", "d MMM yyyy H:mm" };
            DateTimeOffset parsed;
            if (DateTimeOffset.TryParseExact(clean, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out parsed))
            {
                return parsed.LocalDateTime;
            }
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed))
            {
                return parsed.LocalDateTime;
            }
            return null;
        }
    }
}
