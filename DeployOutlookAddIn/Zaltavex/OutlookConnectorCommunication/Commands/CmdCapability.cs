/*
 * Sends CAPABILITY and collects the tokens from the untagged reply, so the properties can report
 * which login methods and server extensions are offered. Untagged lines are parsed and
 * accumulated, and the tagged OK completes the command.
 */
using Zaltavex.GarviTra.Parsers;
using Zaltavex.OutlookConnectorCommunication.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdCapability : ImapCommand
    {
        private List<string> m_capabilities;

        private string m_version;

        /// <summary>
        /// Each check is an exact, case-sensitive match against the collected tokens, so a token
        /// sent in another case is not found.
        /// </summary>
        public bool CanDoPrivateBusy => m_capabilities.Contains("X-ZALTAVEX-PRIVATEBUSY");

        public bool CanDoProvisions => m_capabilities.Contains("X-ZALTAVEX-PROVISIONS");

        public bool CanDoPasswordChange => m_capabilities.Contains("X-ZALTAVEX-CHANGEPASSWORD");

        public bool CanDoStartTls => m_capabilities.Contains("STARTTLS");

        public bool LoginDisabled => m_capabilities.Contains("LOGINDISABLED");

        public bool CanDoSso => m_capabilities.Contains("AUTH=GSSAPI");

        public bool CanDoCramMD5 => m_capabilities.Contains("AUTH=CRAM-MD5");

        public bool CanDoLogin => m_capabilities.Contains("AUTH=LOGIN");

        public CmdCapability() : base("CmdCapability")
        {
            m_capabilities = new List<string>();
        }

        public override string GetCommandString()
        {
            // Sets InProgress directly, which has the same effect as base.GetCommandString.
            m_commandState = CommandState.InProgress;

            return m_commandString = TagCommand("CAPABILITY");
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = this.ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    break;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    break;
                case ResponseStatus.Untagged:

                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                        break;
                    }

                    // ParseCapabilities may set Completed, but the next line resets the state to
                    // InProgress, so only the tagged OK ends the command.
                    ParseCapabilities(response);
                    m_commandState = CommandState.InProgress;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }

        private void ParseCapabilities(string response)
        {
            // The first token after CAPABILITY is kept as the version and the rest are split on
            // single spaces: "* CAPABILITY IMAP4rev1 STARTTLS AUTH=LOGIN" gives version
            // "IMAP4rev1" and the tokens STARTTLS and AUTH=LOGIN. Tokens are appended and never
            // cleared, so repeated replies add duplicates.
            Match matchCapabilities = RgxParser.Match(response);
            if (matchCapabilities.Success)
            {
                m_commandState = CommandState.Completed;

                m_version = matchCapabilities.Groups["VERSION"].Value;
                m_capabilities.AddRange(matchCapabilities.Groups["CAPABILITY"].Value.Split(' '));
            }
        }

        #region Static regex
        private static Regex RgxParser = new Regex(@"CAPABILITY (?<VERSION>.+?) (?<CAPABILITY>.+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        #endregion
    }
}
