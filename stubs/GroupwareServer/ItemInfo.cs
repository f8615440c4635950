// Stand-in for the Zaltavex groupware server: reads the iMIP/versit facts the server reports for an item
// (IMIPUID, IMIPSEQUENCE, ZALTAVEXFLAGS) from its content.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Zaltavex.Stubs.GroupwareServer
{
    public static class ItemInfo
    {
        private static readonly Regex RgxXmlUid = new Regex(@"<(?:[A-Za-z0-9]+:)?UID>\s*([^<]*?)\s*</", RegexOptions.IgnoreCase);
        private static readonly Regex RgxXmlSequence = new Regex(@"<(?:[A-Za-z0-9]+:)?Sequence>\s*([0-9]+)\s*</", RegexOptions.IgnoreCase);
        private static readonly Regex RgxXmlFlags = new Regex(@"<ZaltaVexFlags>\s*([0-9]+)\s*</", RegexOptions.IgnoreCase);

        /// <summary>
        /// Groupware items (XML "versit" as the client appends them): Cal:UID / UID, Sequence and ZaltaVexFlags elements.
        /// Mail: the UID and SEQUENCE of a text/calendar part; a METHOD:REQUEST asking for RSVP sets ZALTAVEXFLAGS 32.
        /// </summary>
        public static void Analyze(byte[] data, Message message)
        {
            string text = Encoding.UTF8.GetString(data);
            string trimmed = text.TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            if (trimmed.StartsWith("<"))
            {
                Match uid = RgxXmlUid.Match(text);
                message.ImipUid = uid.Success ? uid.Groups[1].Value : string.Empty;
                Match seq = RgxXmlSequence.Match(text);
                message.ImipSequence = seq.Success ? ToInt(seq.Groups[1].Value) : 0;
                Match flags = RgxXmlFlags.Match(text);
                message.ZFlags = flags.Success ? ToInt(flags.Groups[1].Value) : 0;
                return;
            }
            string calendar = trimmed.StartsWith("BEGIN:", StringComparison.OrdinalIgnoreCase) ? trimmed : FindCalendarPart(text, 0);
            if (calendar == null)
            {
                return;
            }
            string unfolded = Regex.Replace(calendar, @"\r?\n[ \t]", string.Empty);
            string method = null;
            foreach (string raw in unfolded.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                string name = line.Split(':', ';')[0].ToUpperInvariant();
                string value = line.IndexOf(':') >= 0 ? line.Substring(line.IndexOf(':') + 1).Trim() : string.Empty;
                if (name == "UID" && message.ImipUid.Length == 0)
                {
                    message.ImipUid = value;
                }
                else if (name == "SEQUENCE" && message.ImipSequence == 0)
                {
                    message.ImipSequence = ToInt(value);
                }
                else if (name == "METHOD")
                {
                    method = value.ToUpperInvariant();
                }
            }
            if (method == "REQUEST" && unfolded.IndexOf("RSVP=TRUE", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                message.ZFlags |= 32;
            }
        }

        /// <summary>
        /// The decoded text of the first text/calendar part of a MIME entity, or null.
        /// </summary>
        private static string FindCalendarPart(string entity, int depth)
        {
            if (depth > 10)
            {
                return null;
            }
            int split = entity.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            int skip = 4;
            if (split < 0)
            {
                split = entity.IndexOf("\n\n", StringComparison.Ordinal);
                skip = 2;
            }
            if (split < 0)
            {
                return null;
            }
            Dictionary<string, string> headers = ParseHeaders(entity.Substring(0, split));
            string body = entity.Substring(split + skip);
            string contentType;
            headers.TryGetValue("content-type", out contentType);
            contentType = contentType ?? "text/plain";
            string lowerType = contentType.ToLowerInvariant();
            if (lowerType.StartsWith("multipart/"))
            {
                Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
                if (!boundary.Success)
                {
                    return null;
                }
                string[] parts = body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None);
                for (int i = 1; i < parts.Length; i++)
                {
                    if (parts[i].StartsWith("--"))
                    {
                        break;
                    }
                    int lineEnd = parts[i].IndexOf('\n');
                    string found = lineEnd < 0 ? null : FindCalendarPart(parts[i].Substring(lineEnd + 1), depth + 1);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
            if (!lowerType.StartsWith("text/calendar"))
            {
                return null;
            }
            string encoding;
            headers.TryGetValue("content-transfer-encoding", out encoding);
            encoding = (encoding ?? string.Empty).Trim().ToLowerInvariant();
            try
            {
                if (encoding == "base64")
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, @"\s", string.Empty)));
                }
            }
            catch (FormatException)
            {
                return null;
            }
            if (encoding == "quoted-printable")
            {
                string soft = Regex.Replace(body, "=\r?\n", string.Empty);
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < soft.Length; i++)
                {
                    if (soft[i] == '=' && i + 2 < soft.Length && Uri.IsHexDigit(soft[i + 1]) && Uri.IsHexDigit(soft[i + 2]))
                    {
                        bytes.Add(Convert.ToByte(soft.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                    {
                        bytes.AddRange(Encoding.UTF8.GetBytes(soft[i].ToString()));
                    }
                }
                return Encoding.UTF8.GetString(bytes.ToArray());
            }
            return body;
        }

        private static Dictionary<string, string> ParseHeaders(string block)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string unfolded = Regex.Replace(block, @"\r?\n[ \t]+", " ");
            foreach (string raw in unfolded.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                    if (!headers.ContainsKey(name))
                    {
                        headers[name] = line.Substring(colon + 1).Trim();
                    }
                }
            }
            return headers;
        }

        private static int ToInt(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }
    }
}
