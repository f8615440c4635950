/*
 * Sends SETACL to give a user a set of rights on a folder and follows the reply to a final
 * CommandState. The folder path, user and rights string are inserted verbatim as three quoted
 * arguments. Untagged lines keep the command open unless they report a disconnect, and the tagged
 * status decides the outcome.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// The SETACL command changes the ACL (Access Control List) for a mailbox.
    /// </summary>
    public class CmdSetAcl : ImapCommand
    {
        private string m_folder = null;
        private string m_acls = null;
        private string m_user = null;

        public CmdSetAcl(string folder, string user, string acls)
            : base("CmdSetAcl")
        {
            m_folder = folder;
            m_acls = acls;
            m_user = user;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            // Example: folder "Shared/Team", user "user1" and rights "lrs" give SETACL
            // "Shared/Team" "user1" "lrs" before the tag is added. m_commandString keeps the
            // tagged text.
            return m_commandString = TagCommand(string.Format("SETACL \"{0}\" \"{1}\" \"{2}\"", m_folder, m_user, m_acls));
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
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    break;
                case ResponseStatus.Untagged:
                    // A disconnect notice ends the command at once. Any other untagged line only
                    // keeps it waiting for the tagged status.
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                        m_commandState = CommandState.InProgress;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }
    }
}
