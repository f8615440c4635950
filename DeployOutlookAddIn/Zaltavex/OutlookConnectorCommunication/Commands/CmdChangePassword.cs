/*
 * Drives a two-step password change. In state Created, GetCommandString returns the tagged
 * X-ZALTAVEX-CHANGEPASSWORD line. A continuation reply passed to SetResponse moves the state to
 * Continue, and the next GetCommandString call returns the old and new passwords. A tagged OK, NO
 * or BAD reply ends the exchange as Completed, NoCommand or BadCommand.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;
using System.Text;
using System;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdChangePassword : ImapCommand
	{
		string m_oldPassword;
		string m_newPassword;

		public CmdChangePassword(string oldPassword, string newPassword) : base("CmdChangePassword")
		{
			m_oldPassword = oldPassword;
			m_newPassword = newPassword;
		}

		public override string GetCommandString()
		{
			switch (base.m_commandState)
			{
				case CommandState.Created:
					{
						m_isLogged = true;
						return TagCommand(m_commandString = string.Format("X-ZALTAVEX-CHANGEPASSWORD"));
					}
				case CommandState.Continue:
					{
						//we need this command not logged becuase of password
						//we will show stars instead
						m_isLogged = false;
						m_alternativeLog = "***** *****";

						// Base64 output contains no spaces, so the single space in the returned
						// line separates the two values unambiguously. Non-ASCII characters are
						// carried as UTF-8 bytes. For example, the password "ab" becomes "YWI=".
						string oldPassword64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_oldPassword));
						string newPassword64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_newPassword));

						return $"{oldPassword64} {newPassword64}";
					}
				default:
					return string.Empty;
			}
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
				case ResponseStatus.Bad:
                    {
						m_commandState = CommandState.BadCommand;
						break;
                    }

				case ResponseStatus.No:
                    {
						m_commandState = CommandState.NoCommand;
						break;
                    }
				case ResponseStatus.Continue:
                    {
						m_commandState = CommandState.Continue;
						break;
                    }
				case ResponseStatus.Untagged:
					// An untagged line either reports that the server ended the connection, which
					// sets Disconnected, or keeps the command InProgress while it waits for the
					// tagged reply.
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
