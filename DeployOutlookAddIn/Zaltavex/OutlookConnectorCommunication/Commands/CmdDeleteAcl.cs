/*
 * Sends the IMAP ACL extension's DELETEACL for a mailbox name and a user identifier, which removes
 * that user's access-control entry. The reply is then mapped to Completed, NoCommand, BadCommand,
 * InProgress, Disconnected or Error.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdDeleteAcl : ImapCommand
	{
		private string m_folder;
		private string m_user;

		public CmdDeleteAcl(string folder, string user) : base("CmdDeleteAcl")
		{
			m_folder = folder;
			m_user = user;
		}	
	
		public override string GetCommandString()
		{
			base.GetCommandString();
			// TagCommand runs before the assignment, so here m_commandString holds the tagged line
			// rather than the bare command. The folder name is quoted, but the user is inserted as
			// given.
			return m_commandString = TagCommand(string.Format("DELETEACL \"{0}\" {1}", m_folder, m_user));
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
					// server ended the connection.
					if (ServerTerminatedConnection(response))
					{
						m_commandState = CommandState.Disconnected;
						return;
					}
					m_commandState = CommandState.InProgress;
					break;
				default:
                    {
						m_commandState = CommandState.Error;
						break;
                    }
			}
		}
	}
}
