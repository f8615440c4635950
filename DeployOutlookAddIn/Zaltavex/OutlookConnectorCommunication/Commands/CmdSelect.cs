/*
 * Opens a mailbox with SELECT and fills SelectInfo, a fresh Folder, from the untagged lines the
 * server sends before its tagged reply. SetResponse passes each untagged line that is not a
 * disconnect notice to ParseLine. ParseLine picks a branch by keywords in the line, extracts a
 * number through ParseNumber and ValidateLine32 or ValidateLine64, and copies the result into
 * SelectInfo. Flag lists are split into names and kept in m_flags and m_permanentFlags. The tagged
 * OK, NO or BAD line sets the final state.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// Command selects a mailbox, so that messages in the mailbox can be accessed.
    /// </summary>
    public class CmdSelect : ImapCommand
    {
        /// <summary>
        /// Matches counts written before their name. For example, "* 172 EXISTS" gives NUMBER 172.
        /// </summary>
        private static Regex RgxRequired = new Regex("\\* (?<NUMBER>[0-9]+) (?<NAME>.+)");
        /// <summary>
        /// Matches bracketed response codes. For example, "* OK [UIDNEXT 4392]" gives NAME UIDNEXT
        /// and NUMBER 4392.
        /// </summary>
        private static Regex RgxOptional = new Regex("\\* OK \\[(?<NAME>[^ ]+) (?<NUMBER>[0-9]+)\\]");
        /// <summary>
        /// Splits a flag list into names, dropping spaces, backslashes and dollar signs. "\Answered
        /// \Seen $Forwarded" yields Answered, Seen and Forwarded, and "\*" yields "*".
        /// </summary>
        private static Regex RgxSingleFlags = new Regex("(?<FLAG>[^ \\\\$]+)");
        private static Regex RgxPermamentFlags = new Regex("\\* OK \\[PERMANENTFLAGS \\((?<FLAGS>.+)\\)\\]");
        /// <summary>
        /// The inner group may be empty, so "* FLAGS ()" still matches and adds no flags.
        /// </summary>
        private static Regex RgxFlags = new Regex("\\* FLAGS \\((?<FLAGS>.*)\\)");

        private string m_mailbox = null;

        private List<string> m_flags = new List<string>();
        private List<string> m_permanentFlags = new List<string>();

        public Folder SelectInfo { get; private set; }

        /// <summary>
        /// These fields are the out targets of the validate helpers; each parsed value is then
        /// copied into SelectInfo.
        /// </summary>
        private int m_exists;
        private int m_recent;
        private int m_unseen;
        private int m_unread;
        private long m_uidValidity;
        private long m_highestModSeq;
        private long m_uidNext;

        public CmdSelect(string mailbox)
            : base("CmdSelect")
        {
            m_mailbox = mailbox;
            // Created up front so callers always get an object. Values the server never reports
            // stay as a new Folder holds them.
            SelectInfo = new Folder();
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            return TagCommand(m_commandString = string.Format("SELECT \"{0}\"", m_mailbox));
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

        /// <summary>
        /// Every test is a substring check, and a line is handled by the first branch whose keyword
        /// it contains, so the order of branches matters. Lines that match no keyword are ignored.
        /// The method returns false only when a FLAGS or PERMANENTFLAGS line has the wrong shape.
        /// </summary>
        private bool ParseLine(string line)
        {
            bool ret = true;
            if (line.Contains("* FLAGS"))
            {
                Match m = RgxFlags.Match(line);
                if (m.Success)
                {
                    string flags = m.Groups["FLAGS"].Value;
                    MatchCollection mc = RgxSingleFlags.Matches(flags);
                    foreach (Match m2 in mc)
                    {
                        if (m2.Success && !string.IsNullOrEmpty(m2.Groups["FLAG"].Value))
                            m_flags.Add(m2.Groups["FLAG"].Value);
                    }
                }
                else
                    ret = false;
            }
            else if (line.Contains("EXISTS"))
            {
                // Exists is assigned even when no number was found; in that case it becomes 0.
                ValidateLine32(RgxRequired, line, out m_exists);
                SelectInfo.Exists = m_exists;
            }
            else if (line.Contains("RECENT"))
            {
                ValidateLine32(RgxRequired, line, out m_recent);
                SelectInfo.Recent = m_recent;
            }
            else if (line.Contains("UNSEEN") && !line.StartsWith("* OK"))
            {
                if (ValidateLine32(RgxRequired, line, out m_unread))
                    SelectInfo.Unread = m_unread;
            }
            else if (line.Contains("UNSEEN") && line.StartsWith("* OK"))
            {
                if (ValidateLine32(RgxOptional, line, out m_unseen))
                    SelectInfo.Unseen = m_unseen;
            }
            else if (line.Contains("PERMANENTFLAGS"))
            {
                Match m = RgxPermamentFlags.Match(line);
                if (m.Success)
                {
                    string flags = m.Groups["FLAGS"].Value;
                    MatchCollection mc = RgxSingleFlags.Matches(flags);
                    foreach (Match m2 in mc)
                    {
                        if (m2.Success && !string.IsNullOrEmpty(m2.Groups["FLAG"].Value))
                            m_permanentFlags.Add(m2.Groups["FLAG"].Value);
                    }
                }
                else
                    ret = false;
            }
            else if (line.Contains("UIDNEXT"))
            {
                // These values are parsed as 64-bit. A UIDVALIDITY such as 3857529045 exceeds the
                // int maximum of 2147483647 and would fail int.TryParse.
                ValidateLine64(RgxOptional, line, out m_uidNext);
                SelectInfo.UidNext = m_uidNext;
            }
            else if (line.Contains("UIDVALIDITY"))
            {
                ValidateLine64(RgxOptional, line, out m_uidValidity);
                SelectInfo.UidValidity = m_uidValidity;
            }
            else if (line.Contains("HIGHESTMODSEQ"))
            {
                ValidateLine64(RgxOptional, line, out m_highestModSeq);
                SelectInfo.HighestModSeq = m_highestModSeq;
            }
            return ret;
        }

        /// <summary>
        /// Returns the NUMBER group as text, or null when the pattern does not match the line.
        /// </summary>
        private string ParseNumber(Regex parsingRegex, string matchString)
        {
            string retString = null;
            Match m = parsingRegex.Match(matchString);
            if (m.Success)
                retString = m.Groups["NUMBER"].Value;
            return retString;
        }

        /// <summary>
        /// Returns true only when a number was found and it fits an int. Otherwise retNumber is 0,
        /// and a number that is present but cannot be parsed also sets m_commandState to Error.
        /// </summary>
        private bool ValidateLine32(Regex parsingRegex, string parsedLine, out int retNumber)
        {
            bool ret = false;
            retNumber = 0;

            string number = ParseNumber(parsingRegex, parsedLine);
            if (!string.IsNullOrEmpty(number))
            {
                if (!(ret = int.TryParse(number, out retNumber)))
                    m_commandState = CommandState.Error;
            }

            return ret;
        }

        /// <summary>
        /// Works like ValidateLine32 but parses to long and returns nothing, so callers cannot tell
        /// a missing number from a real 0.
        /// </summary>
        private void ValidateLine64(Regex parsingRegex, string parsedLine, out long retNumber)
        {
            retNumber = 0;

            string number = ParseNumber(parsingRegex, parsedLine);
            if (!string.IsNullOrEmpty(number))
            {
                if (!long.TryParse(number, out retNumber))
                    m_commandState = CommandState.Error;
            }
        }
    }
}
