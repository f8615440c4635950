/*
 * Asks the server to rename a folder and tracks the outcome. The request carries three quoted
 * arguments: the folder's current FullPath, the new name and the folder's FolderId. Untagged lines
 * carry no data here. They keep the command InProgress unless they announce a disconnect, and the
 * tagged status sets the final state.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// The RENAME command changes the name of a mailbox.
    /// </summary>
    public class CmdRename : ImapCommand
    {
        private Folder m_oldMailbox = null;
        private string m_newName = null;

        /// <summary>
        /// Neither argument is checked. A null folder throws when GetCommandString reads it, while
        /// a null newName formats as an empty quoted string.
        /// </summary>
        public CmdRename(Folder oldMailbox, string newName)
            : base("CmdRename")
        {
            m_oldMailbox = oldMailbox;
            m_newName = newName;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            // Example: a folder at "INBOX/Old" with FolderId 42, renamed to "INBOX/New", gives
            // RENAME "INBOX/Old" "INBOX/New" "42" before the tag is added.
            return TagCommand(m_commandString = 
                 string.Format("RENAME \"{0}\" \"{1}\" \"{2}\"", m_oldMailbox.FullPath, m_newName, m_oldMailbox.FolderId));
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
                    // Only a disconnect notice changes the outcome here. Any other untagged line
                    // just keeps the command waiting for the tagged reply.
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
