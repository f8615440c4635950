/*
 * Sends the x-zaltavex-privatebusy command and tracks its state from the replies. Untagged lines
 * keep it in progress unless they signal that the server ended the connection. The tagged OK, NO
 * or BAD reply decides the final state, and no untagged data is parsed or kept.
 */
using System;

using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdXZaltavexPrivateBusy : ImapCommand
    {
        public CmdXZaltavexPrivateBusy()
            : base("CmdXZaltavexPrivateBusy")
        {
        }

        public override string GetCommandString()
        {
            // The literal is tagged directly; neither base.GetCommandString is called nor
            // m_commandString set here.
            return TagCommand(String.Format("x-zaltavex-privatebusy"));
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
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
    }
}
