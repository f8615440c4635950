/*
 * Builds an IMAP GETACL request for one folder and collects the access rights the server returns.
 * The caller takes the request text from GetCommandString, then passes each server line to
 * SetResponse. Untagged lines are parsed into the Acls dictionary and the UserPermissions list,
 * which grow together with one entry per user. Tagged status lines only set the final command
 * state. IsInheritted is derived from the rights strings during the same parse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdGetAcl : ImapCommand
    {
        #region Private members

        /// <summary>
        /// Folder whose FullPath is placed, in quotes, into the GETACL request.
        /// </summary>
        private Folder m_mailbox;

        #endregion Private members

        #region Public members

        public Dictionary<string, string> Acls { get => m_acls; }
        public List<UserPermissions> UserPermissions { get => m_userPermissions; }
        public bool IsInheritted { get; private set; }

        #endregion Public memebrs

        #region Private members

        /// <summary>
        /// Keyed by user name. The first rights string seen for a user is kept, and later ones for
        /// the same user are ignored.
        /// </summary>
        private Dictionary<string, string> m_acls = new Dictionary<string, string>();
        private List<UserPermissions> m_userPermissions = new List<UserPermissions>();

        #endregion Private members

        #region Public methods

        public CmdGetAcl(Folder mailbox) : base("CmdGetAcl")
        {
            m_mailbox = mailbox;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();
            // The base call runs first and its return value is dropped. The tagged request is both
            // stored in m_commandString and returned.
            return m_commandString = TagCommand(string.Format("GETACL \"{0}\"", m_mailbox.FullPath));
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    return;

                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    return;

                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    return;

                case ResponseStatus.Untagged:
                {
                    // Untagged lines that do not signal a disconnection carry ACL data. Parsing
                    // them keeps the command InProgress until the tagged OK, NO or BAD arrives.
                    if(ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        ParseAcl(response);
                        m_commandState = CommandState.InProgress;
                    }

                    return;
                }

                default:
                    m_commandState = CommandState.Error;
                    return;
            }
        }

        #endregion Public methods

        #region Private methods

        private void ParseAcl(string response)
        {
            // Matches '* ACL' followed by a quoted mailbox name and captures everything after it
            // as the ACL list. For example, '* ACL "INBOX" "user1" lrswi "user2" lr' yields the
            // ACL text '"user1" lrswi "user2" lr'.
            Regex rgx = new Regex("\\* ACL \".+?\" (?<ACL>.*)");

            Match match = rgx.Match(response);
            if (match.Success)
            {
                // Pairs a quoted user name with a rights string that contains no spaces. The
                // example above gives (user1, lrswi) and (user2, lr).
                rgx = new Regex("\"(?<USER>.+?)\" (?<RIGHTS>[^ ]+)");
                MatchCollection matches = rgx.Matches(match.Groups["ACL"].Value);

                // The list is read again with unquoted user names only when no quoted pair is
                // found.
                if (matches == null || matches.Count == 0)
                {
                    rgx = new Regex("(?<USER>.+?) (?<RIGHTS>[^ ]+)");
                    matches = rgx.Matches(match.Groups["ACL"].Value);
                }

                foreach (Match userMatch in matches)
                {
                    if (userMatch.Success)
                    {
                        string user = userMatch.Groups["USER"].Value;
                        string rights = userMatch.Groups["RIGHTS"].Value;
                        // Overwritten for every parsed entry. After parsing, it reflects only
                        // whether the rights of the last entry processed contain the character
                        // '8'.
                        IsInheritted = rights.Contains('8');
                        // Acls and UserPermissions are added to together, so both hold the same
                        // users in the same order.
                        if (!m_acls.ContainsKey(user))
                        {
                            m_acls.Add(user, rights);
                            m_userPermissions.Add(new UserPermissions(user, rights));
                        }
                    }
                }
            }
        }

        #endregion Private methods
    }
}
