/*
 * Sends the x-zaltavex-dial command with the number and an optional address, each Base64-encoded,
 * and tracks the server reply in the command state. Only a tagged OK, NO or BAD ends the command;
 * untagged lines other than "* BYE" keep it in progress.
 */
using Zaltavex.GarviTra.Parsers;
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdXZaltavexDial : ImapCommand
    {
        public string Number { get; private set; }

        public string Address { get; private set; }       

        public CmdXZaltavexDial(string number, string address) : base("CmdXZaltavexDial")
        {
            Number = number;
            Address = address;
        }        

        public override string GetCommandString()
        {            
            // The address argument and its leading space are left out when Address is null or
            // empty, so the command then carries only the encoded number.
            string address = "";
            if (!string.IsNullOrEmpty(Address))
            {
                address = $" {Conversions.ToBase64(Address)}";
            }            

            return TagCommand($"x-zaltavex-dial {Conversions.ToBase64(Number)}{address}");
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = this.ValidateResponse(response);            
            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:

                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                        break;
                    }

                    m_commandState = CommandState.InProgress;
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
