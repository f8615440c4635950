/*
 * Builds a MYRIGHTS request for one folder and turns the server's reply into a SessionRights flag
 * set. GetCommandString formats the command from the folder's FullPath and tags it. The connection
 * then feeds each reply line to SetResponse, which maps the line's status to a CommandState.
 * Untagged lines that do not announce a disconnect go to ParseRights, which rebuilds Rights. The
 * tagged OK, NO or BAD line only ends the command.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// The MYRIGHTS command returns the set of rights that the user who is logged in has for the named mailbox.
    /// </summary>
    public class CmdMyRights : ImapCommand
    {
        /// <summary>
        /// Folder whose FullPath is quoted into the request. The constructor does not check it for
        /// null, so a null folder fails only when GetCommandString reads it.
        /// </summary>
        private Folder m_folder = null;

        /// <summary>
        /// Keeps its default until an untagged line matches the pattern in ParseRights. Each
        /// matching line rebuilds it from iaclNone, so the last such line wins.
        /// </summary>
        public SessionRights Rights { get; private set; }

        public CmdMyRights(Folder folder)
            : base("CmdMyRights")
        {
            m_folder = folder;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            // m_commandString keeps the tagged text, the same string that is returned.
            return m_commandString = TagCommand(string.Format("MYRIGHTS \"{0}\"", m_folder.FullPath));
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    break;
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                    {
                        ParseRights(response);
                        // InProgress keeps the command open for further lines until the tagged
                        // completion arrives.
                        m_commandState = CommandState.InProgress;
                    }
                    break;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }

        private void ParseRights(string line)
        {
            // The lazy quoted part skips the mailbox name, and the ACL group captures the rest of
            // the line. A line without this shape leaves Rights untouched.
            Regex rgx = new Regex("\\* ACL \".+?\" (?<ACL>.*)");

            Match m = rgx.Match(line);
            if (m.Success)
            {
                // Resetting here means rights from an earlier matching line never carry over.
                Rights = SessionRights.iaclNone;

                string rights = m.Groups["ACL"].Value;

                // Each right is found by a substring search, so the order of tokens in the server
                // text does not matter. For example, "iaclLookup iaclRead iaclWrite" gives Lookup
                // | Read | Write.
                if (!string.IsNullOrEmpty(rights))
                {
                    if (rights.Contains("iaclLookup"))
                        Rights = Rights | SessionRights.Lookup;
                    if (rights.Contains("iaclRead"))
                        Rights = Rights | SessionRights.Read;
                    if (rights.Contains("iaclKeep"))
                        Rights = Rights | SessionRights.Keep;
                    if (rights.Contains("iaclWrite"))
                        Rights = Rights | SessionRights.Write;
                    if (rights.Contains("iaclInsert"))
                        Rights = Rights | SessionRights.Insert;
                    if (rights.Contains("iaclPost"))
                        Rights = Rights | SessionRights.Post;
                    if (rights.Contains("iaclCreate"))
                        Rights = Rights | SessionRights.Create;
                    // A plain Contains("iaclDelete") would also match inside "iaclDeleteMailbox".
                    // The negative lookahead makes a lone "iaclDeleteMailbox" set DeleteMailbox
                    // but not Delete.
                    if (Regex.IsMatch(rights, "iaclDelete(?!Mailbox)"))
                        Rights = Rights | SessionRights.Delete;
                    if (rights.Contains("iaclExpunge"))
                        Rights = Rights | SessionRights.Expunge;
                    if (rights.Contains("iaclDeleteMailbox"))
                        Rights = Rights | SessionRights.DeleteMailbox;
                    if (rights.Contains("iaclAdminister"))
                        Rights = Rights | SessionRights.Administer;
                    // "iaclCreate" is not a substring of "iaclvCreate", and "iaclDelete" is not a
                    // substring of "iaclvDelete", so these checks never set each other's flags.
                    if (rights.Contains("iaclvCreate"))
                        Rights = Rights | SessionRights.vCreate;
                    if (rights.Contains("iaclvDelete"))
                        Rights = Rights | SessionRights.vDelete;
                }
            }
        }
    }
}
