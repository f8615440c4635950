// Stand-in for the Zaltavex groupware server: reads IMAP command lines (atoms, quoted strings, lists, literals).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class ImapParseException : Exception
    {
        public string Tag { get; private set; }

        public ImapParseException(string tag, string message) : base(message)
        {
            Tag = tag;
        }
    }

    /// <summary>
    /// One command: tag, name (upper case) and arguments. An argument is a string (atom or quoted string),
    /// a byte[] (literal) or a List&lt;object&gt; (parenthesised list).
    /// </summary>
    public class ImapRequest
    {
        public string Tag { get; set; }

        public string Name { get; set; }

        public List<object> Args { get; set; }

        public string LogLine { get; set; }
    }

    public class ImapParser
    {
        private static readonly Regex RgxLiteral = new Regex(@"^\{([0-9]+)(\+?)\}$");

        private readonly LineConnection m_conn;
        private readonly Action<string> m_continue;
        private string m_line;
        private int m_pos;
        private string m_tag;
        private StringBuilder m_log;

        public ImapParser(LineConnection conn, Action<string> sendContinuation)
        {
            m_conn = conn;
            m_continue = sendContinuation;
        }

        /// <summary>
        /// Reads the next command; null at the end of the stream.
        /// </summary>
        public ImapRequest Read()
        {
            m_line = m_conn.ReadLine();
            if (m_line == null)
            {
                return null;
            }
            m_pos = 0;
            int space = m_line.IndexOf(' ');
            m_tag = space > 0 ? m_line.Substring(0, space) : null;
            m_log = new StringBuilder(m_line);
            List<object> all = ParseList(false);
            if (all.Count == 0 || !(all[0] is string))
            {
                throw new ImapParseException("*", "Empty command");
            }
            m_tag = (string)all[0];
            if (all.Count < 2 || !(all[1] is string))
            {
                throw new ImapParseException(m_tag, "Missing command");
            }
            ImapRequest request = new ImapRequest();
            request.Tag = m_tag;
            request.Name = ((string)all[1]).ToUpperInvariant();
            request.Args = all.GetRange(2, all.Count - 2);
            request.LogLine = m_log.ToString();
            return request;
        }

        private List<object> ParseList(bool nested)
        {
            List<object> list = new List<object>();
            while (true)
            {
                while (m_pos < m_line.Length && m_line[m_pos] == ' ')
                {
                    m_pos++;
                }
                if (m_pos >= m_line.Length)
                {
                    if (nested)
                    {
                        throw new ImapParseException(m_tag ?? "*", "Unterminated list");
                    }
                    return list;
                }
                char c = m_line[m_pos];
                if (c == '(')
                {
                    m_pos++;
                    list.Add(ParseList(true));
                }
                else if (c == ')')
                {
                    if (!nested)
                    {
                        throw new ImapParseException(m_tag ?? "*", "Unexpected )");
                    }
                    m_pos++;
                    return list;
                }
                else if (c == '"')
                {
                    list.Add(ParseQuoted());
                }
                else if (c == '{' && RgxLiteral.IsMatch(m_line.Substring(m_pos)))
                {
                    list.Add(ParseLiteral());
                }
                else
                {
                    list.Add(ParseAtom());
                }
            }
        }

        private string ParseQuoted()
        {
            StringBuilder sb = new StringBuilder();
            m_pos++;
            while (m_pos < m_line.Length)
            {
                char c = m_line[m_pos++];
                if (c == '\\' && m_pos < m_line.Length)
                {
                    sb.Append(m_line[m_pos++]);
                }
                else if (c == '"')
                {
                    return sb.ToString();
                }
                else
                {
                    sb.Append(c);
                }
            }
            throw new ImapParseException(m_tag ?? "*", "Unterminated quoted string");
        }

        private byte[] ParseLiteral()
        {
            Match match = RgxLiteral.Match(m_line.Substring(m_pos));
            int size = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            if (match.Groups[2].Value != "+")
            {
                m_continue("+ Ready for literal data");
            }
            byte[] data = m_conn.ReadBytes(size);
            m_line = m_conn.ReadLine() ?? string.Empty;
            m_pos = 0;
            m_log.Append(" <" + size + " bytes> ").Append(m_line);
            return data;
        }

        private string ParseAtom()
        {
            int start = m_pos;
            int depth = 0;
            while (m_pos < m_line.Length)
            {
                char c = m_line[m_pos];
                if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth = Math.Max(0, depth - 1);
                }
                else if (depth == 0 && (c == ' ' || c == '(' || c == ')'))
                {
                    break;
                }
                m_pos++;
            }
            if (m_pos == start)
            {
                throw new ImapParseException(m_tag ?? "*", "Unexpected character");
            }
            return m_line.Substring(start, m_pos - start);
        }

        #region Helpers for arguments and replies

        /// <summary>
        /// The text of an astring argument (atom, quoted string or literal), or null.
        /// </summary>
        public static string Text(object arg)
        {
            if (arg is string s)
            {
                return s;
            }
            if (arg is byte[] b)
            {
                return Encoding.UTF8.GetString(b);
            }
            return null;
        }

        public static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Parses a sequence set ("1:*", "3,5:7") into ranges; '*' stands for max.
        /// </summary>
        public static List<KeyValuePair<long, long>> ParseSet(string set, long max)
        {
            List<KeyValuePair<long, long>> ranges = new List<KeyValuePair<long, long>>();
            foreach (string part in set.Split(','))
            {
                string[] ends = part.Split(':');
                if (ends.Length < 1 || ends.Length > 2)
                {
                    return null;
                }
                long a;
                long b;
                if (!ParseSetNumber(ends[0], max, out a) || !ParseSetNumber(ends[ends.Length - 1], max, out b))
                {
                    return null;
                }
                ranges.Add(new KeyValuePair<long, long>(Math.Min(a, b), Math.Max(a, b)));
            }
            return ranges;
        }

        public static bool InSet(List<KeyValuePair<long, long>> ranges, long value)
        {
            foreach (KeyValuePair<long, long> range in ranges)
            {
                if (value >= range.Key && value <= range.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes numbers as a set with ranges: 1:3,7.
        /// </summary>
        public static string FormatSet(List<long> values)
        {
            List<long> sorted = new List<long>(values);
            sorted.Sort();
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < sorted.Count)
            {
                int j = i;
                while (j + 1 < sorted.Count && sorted[j + 1] <= sorted[j] + 1)
                {
                    j++;
                }
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                sb.Append(sorted[i]);
                if (sorted[j] != sorted[i])
                {
                    sb.Append(':').Append(sorted[j]);
                }
                i = j + 1;
            }
            return sb.ToString();
        }

        public static string FormatDate(DateTime utc)
        {
            return utc.ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " +0000";
        }

        public static bool TryParseDate(string text, out DateTime utc)
        {
            utc = DateTime.MinValue;
            Match match = Regex.Match(text ?? string.Empty, @"^\s*([0-9]{1,2})-([A-Za-z]{3})-([0-9]{4}) ([0-9]{2}):([0-9]{2}):([0-9]{2}) ([+-])([0-9]{2})([0-9]{2})\s*$");
            if (!match.Success)
            {
                return false;
            }
            int month = Array.IndexOf(new[] { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" }, match.Groups[2].Value.ToLowerInvariant()) + 1;
            if (month == 0)
            {
                return false;
            }
            try
            {
                DateTime local = new DateTime(int.Parse(match.Groups[3].Value), month, int.Parse(match.Groups[1].Value),
                    int.Parse(match.Groups[4].Value), int.Parse(match.Groups[5].Value), int.Parse(match.Groups[6].Value), DateTimeKind.Utc);
                TimeSpan offset = new TimeSpan(int.Parse(match.Groups[8].Value), int.Parse(match.Groups[9].Value), 0);
                utc = match.Groups[7].Value == "+" ? local - offset : local + offset;
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static bool ParseSetNumber(string text, long max, out long value)
        {
            if (text == "*")
            {
                value = max;
                return true;
            }
            return long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value > 0;
        }

        #endregion
    }
}
