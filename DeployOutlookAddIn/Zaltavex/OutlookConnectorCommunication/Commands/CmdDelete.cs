/*
 * Sends IMAP DELETE for a Folder, quoting its full path, and maps a tagged OK, NO or BAD reply to
 * Completed, NoCommand or BadCommand.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdDelete : ImapCommand
	{
		Folder m_mailbox;

		public CmdDelete(Folder mailbox) : base("CmdDelete")
		{
			m_mailbox = mailbox;
		}

		public override string GetCommandString()
		{
			base.GetCommandString();
			// The path is quoted, and the untagged line is kept in m_commandString before the tag
			// is added.
			return TagCommand(m_commandString = string.Format("DELETE \"{0}\"", m_mailbox.FullPath));
		}

		public override void SetResponse(string response)
		{
			m_responseStatus = ValidateResponse(response);
			switch (m_responseStatus)
			{
				case ResponseStatus.Ok:
                    {
						m_commandState = CommandState.Completed;
						break;
                    }
				case ResponseStatus.No:
                    {
						m_commandState = CommandState.NoCommand; 
						break;
                    }
				case ResponseStatus.Bad:
                    {
						m_commandState = CommandState.BadCommand; 
						break;
                    }
				case ResponseStatus.Untagged:
					// Untagged lines keep the command InProgress unless they report that the
					// server ended the connection, which sets Disconnected.
					if (ServerTerminatedConnection(response))
					{
						m_commandState = CommandState.Disconnected;
						return;
					}
						m_commandState = CommandState.InProgress; 
					break;
				// Any status not handled above, such as Continue or EndOfCommand, sets Error.
				default:
                    {
						m_commandState = CommandState.Error;
						break;
                    }
			}
		}
	}
}
