/*
 * Sends an IMAP LOGIN with a user name and password, each as a quoted string, and maps the
 * server's responses to command states. Untagged lines keep the command InProgress unless they
 * signal a disconnection. The tagged status completes, rejects or fails it.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdLogin : ImapCommand
	{
		#region Private members

		private string m_username;
		private string m_password;

		#endregion Private members
		
		#region Public methods

		public CmdLogin ( string username, string password ) : base("CmdLogin")
		{
			m_username = username;
			m_password = password;
			// Base-class fields: the login flag starts false, and the alternative log text is a
			// fixed phrase containing neither credential.
			m_isLogged = false;
			m_alternativeLog = "LOGIN PASSWORD HIDDEN";
		}
		
		public override string GetCommandString()
		{
			base.GetCommandString();
			return TagCommand ( m_commandString = string.Format("LOGIN {0} {1}", Quote ( m_username ), Quote ( m_password ) ) );
		}
		
		public override void SetResponse ( string response )
		{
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
                        m_commandState = CommandState.Disconnected;
                    else
                        m_commandState = CommandState.InProgress;

                    return;

                default:
                    m_commandState = CommandState.Error;
                    return;
            }
		}

		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Backslashes are escaped before quotes, so the backslashes added for quotes are not
		/// doubled. For example, the input a"b\c becomes "a\"b\\c", and a null value gives an empty
		/// quoted string.
		/// </summary>
		private static string Quote ( string value )
		{
			return "\"" + (value ?? string.Empty).Replace ( "\\", "\\\\" ).Replace ( "\"", "\\\"" ) + "\"";
		}

		#endregion Private methods
	}
}
