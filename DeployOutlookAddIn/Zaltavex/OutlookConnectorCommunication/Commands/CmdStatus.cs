/*
 * Queries mailbox counters with STATUS, which in IMAP does not select the mailbox. The StatusItems
 * flags passed to the constructor decide which item names ConstructRequest puts in the request.
 * SetResponse sends each untagged line that is not a disconnect notice to ParseLine, which stores
 * each name and number pair in m_values. The Items, Recent, UidNext, UidValidity and Unseen
 * properties read those values by the server's item names and return 0 for any item not reported.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdStatus : ImapCommand
    {
        /// <summary>
        /// Bit flags that can be combined. All requests every one of the five items.
        /// </summary>
        [Flags]
        public enum StatusItems
        {
            Items = 1 << 0, //MESSAGES
            Recent = 1 << 1, //RECENT
            Uidnext = 1 << 2, //UIDNEXT
            Uidvalidity = 1 << 3, //UIDVALIDITY
            Unseen = 1 << 4, //UNSEEN
            All = Items | Recent | Uidnext | Uidvalidity | Unseen
        };

        /// <summary>
        /// Keyed by the item name exactly as the server writes it, which is why the Items property
        /// looks up "MESSAGES".
        /// </summary>
        private Dictionary<string, long> m_values = new Dictionary<string, long>();
        /// <summary>
        /// The lazy ".+?" skips the mailbox name up to the first " (". The greedy FLAGS group then
        /// runs to the last ")", capturing the whole item list.
        /// </summary>
        private Regex RgxLine = new Regex("\\* STATUS .+? \\((?<FLAGS>.+)\\)");
        /// <summary>
        /// Pairs a non-numeric name with the digits after it. "MESSAGES 231 UIDNEXT 44292" gives
        /// (MESSAGES, 231) and (UIDNEXT, 44292).
        /// </summary>
        private Regex RgxFlags = new Regex("(?<NAME>[^0-9 ]+) (?<VALUE>[0-9]+)");

        private string m_mailboxName;
        private StatusItems m_statusItems;

        /// <summary>
        /// The MESSAGES count. It is 0 when the item was not requested or the server did not report
        /// it.
        /// </summary>
        public long Items
        {
            get
            {
                long value = 0;
                m_values.TryGetValue("MESSAGES", out value);
                return value;
            }
        }

        public long Recent
        {
            get
            {
                long value = 0;
                m_values.TryGetValue("RECENT", out value);
                return value;
            }
        }

        /// <summary>
        /// UIDNEXT is read as a long because UID values can exceed the int range.
        /// </summary>
        public long UidNext
        {
            get
            {
                long value = 0;
                m_values.TryGetValue("UIDNEXT", out value);
                return value;
            }
        }

        public long UidValidity
        {
            get
            {
                long value = 0;
                m_values.TryGetValue("UIDVALIDITY", out value);
                return value;
            }
        }

        public long Unseen
        {
            get
            {
                long value = 0;
                m_values.TryGetValue("UNSEEN", out value);
                return value;
            }
        }

        public CmdStatus(string mailboxName, StatusItems statusItems)
            : base("CmdStatus")
        {
            m_mailboxName = mailboxName;
            m_statusItems = statusItems;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            // When no item flag is set, ConstructRequest returns an empty string and the request
            // ends in "()".
            return TagCommand(m_commandString = $"STATUS \"{m_mailboxName}\" ({ConstructRequest()})");
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                    {
                        ParseLine(response);
                        m_commandState = CommandState.InProgress;
                    }
                    break;
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    break;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }

        private void ParseLine(string line)
        {
            Match m = RgxLine.Match(line);
            if (m.Success)
            {
                MatchCollection mc = RgxFlags.Matches(m.Groups["FLAGS"].Value);
                foreach (Match m2 in mc)
                {
                    if (m2.Success)
                    {
                        string name = m2.Groups["NAME"].Value;
                        string strValue = m2.Groups["VALUE"].Value;
                        long value;
                        // A value too large for a long is dropped. If an item name repeats, only
                        // its first value is kept.
                        if (long.TryParse(strValue, out value) && !m_values.ContainsKey(name))
                            m_values.Add(name, value);
                    }
                }
            }
        }

        /// <summary>
        /// Appends items in a fixed order: MESSAGES, RECENT, UIDNEXT, UIDVALIDITY, UNSEEN. Each
        /// item after the first gets a leading space. Example: Items | Unseen gives "MESSAGES
        /// UNSEEN", so the request becomes STATUS "INBOX" (MESSAGES UNSEEN).
        /// </summary>
        private string ConstructRequest()
        {
            StringBuilder sb = new StringBuilder();
            if ((m_statusItems & StatusItems.Items) == StatusItems.Items)
                sb.Append("MESSAGES");
            if ((m_statusItems & StatusItems.Recent) == StatusItems.Recent)
            {
                if (sb.Length != 0)
                    sb.Append(" RECENT");
                else
                    sb.Append("RECENT");
            }
            if ((m_statusItems & StatusItems.Uidnext) == StatusItems.Uidnext)
            {
                if (sb.Length != 0)
                    sb.Append(" UIDNEXT");
                else
                    sb.Append("UIDNEXT");
            }
            if ((m_statusItems & StatusItems.Uidvalidity) == StatusItems.Uidvalidity)
            {
                if (sb.Length != 0)
                    sb.Append(" UIDVALIDITY");
                else
                    sb.Append("UIDVALIDITY");
            }
            if ((m_statusItems & StatusItems.Unseen) == StatusItems.Unseen)
            {
                if (sb.Length != 0)
                    sb.Append(" UNSEEN");
                else
                    sb.Append("UNSEEN");
            }
            return sb.ToString();
        }
    }
}
