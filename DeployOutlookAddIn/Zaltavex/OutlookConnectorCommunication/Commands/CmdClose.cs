/*
 * Sends CLOSE and maps the server's reply onto the command state; a tagged OK, NO or BAD ends the
 * command and untagged lines keep it waiting.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// Close command for ImapClient.
    /// </summary>
    public class CmdClose : ImapCommand
    {
        public CmdClose() : base("CmdClose")
        {
        }

        public override string GetCommandString()
        {
            // Moves the state to InProgress before the tagged text is built.
            base.GetCommandString();

            return m_commandString = TagCommand("CLOSE");
        }

        /// <summary>
        /// Updates the command state according to the server response.
        /// </summary>
        /// <param name="response">From server</param>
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
                // Here an untagged "* BYE" is not checked separately and counts like any other
                // untagged line.
                case ResponseStatus.Untagged:
                    m_commandState = CommandState.InProgress;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }
    }
}
