/*
 * Produces the tagged STARTTLS command and turns each server response line into a command state.
 * The tagged OK, NO or BAD reply ends the command. Untagged lines leave it in progress unless they
 * report that the server closed the connection.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    //-----------------------------------------------------------
    //!	Represents the command for starting tls
    //-----------------------------------------------------------
    public class CmdStartTls : ImapCommand
    {
        public CmdStartTls() : base("CmdStartTls")
        {
        }

        public override string GetCommandString()
        {
            // by default the command is not sent
            base.GetCommandString();

            // The assignment keeps the untagged text in m_commandString, so that field never holds
            // the tag itself.
            return TagCommand(m_commandString = "STARTTLS");
        }

        public override void SetResponse(string response)
        {
            // Every response line, tagged or untagged, is classified first, and the switch maps
            // that status onto m_commandState.
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    return;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    return;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    return;
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        m_commandState = CommandState.InProgress;
                    }
                    return;
                // Any status other than the four handled above is recorded as an error.
                default:
                    m_commandState = CommandState.Error;
                    return;
            }
        }
    }
}
