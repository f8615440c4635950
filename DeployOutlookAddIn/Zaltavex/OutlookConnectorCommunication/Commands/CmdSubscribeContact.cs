/*
 * Builds a tagged IMAP SUBSCRIBE or UNSUBSCRIBE command for a contact, quoted and prefixed with
 * "~", and turns the server's reply into a command state. GetCommandString escapes the contact,
 * then tags the command. SetResponse classifies the reply through ValidateResponse and sets
 * m_commandState.
 */
using System;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorCommunication.Interfaces;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdSubscribeContact : ImapCommand
    {
        string m_contact;
        bool m_unsubscribe;

        public CmdSubscribeContact(string contact, bool unsubscribe)
            : base("CmdSubcsribeContact")
        {
            m_contact = contact;
            m_unsubscribe = unsubscribe;
        }
        
        public override string GetCommandString()
        {
            // The base result is discarded. The string built below replaces it.
            base.GetCommandString();
            if (m_unsubscribe)
            {
                // The command is stored in m_commandString as well as returned. For example,
                // contact a"b gives UNSUBSCRIBE "~a\"b" before tagging.
                return m_commandString = TagCommand(String.Format("UNSUBSCRIBE \"~{0}\"",QuoteContact(m_contact)));
            }
            else
            {
                return m_commandString = TagCommand(String.Format("SUBSCRIBE \"~{0}\"",QuoteContact(m_contact)));
            }
        }

        static string QuoteContact(string contact)
        {
            if (String.IsNullOrEmpty(contact))
            {
                // A null or empty contact passes through, so the quoted name is just "~".
                return contact;
            }
            // CR and LF are dropped so the name cannot split the command line. Backslashes are
            // doubled before quotes are escaped, so the backslashes added for quotes are not
            // doubled again.
            return contact.Replace("\r", "").Replace("\n", "").Replace("\\", "\\\\").Replace("\"", "\\\"");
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
                    // An untagged line leaves the command in progress unless it signals that the
                    // server ended the connection.
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        m_commandState = CommandState.InProgress;
                    }
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }
    }
}
