/*
 * Sends an IMAP LOGOUT and turns the server's replies into command states.
 */
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdLogout : ImapCommand
	{

		#region Private members

		private static Regex RgxBye = new Regex ( "^\\* BYE .*$" );
		#endregion Private members

		#region Public methods

		public CmdLogout() : base("CmdLogout")
		{
		}
		public override string GetCommandString()
		{
			base.GetCommandString();
			// The untagged text is stored in m_commandString before tagging.
			return TagCommand ( m_commandString = "LOGOUT" );
		}
		
		public override void SetResponse ( string response )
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
                // Each untagged line simply leaves the command InProgress. The final state comes
                // only from the tagged OK, NO or BAD, or is Error for anything else.
                case ResponseStatus.Untagged:
					m_commandState = CommandState.InProgress;
					break;
                default:
					m_commandState = CommandState.Error;
					break;
			}
		}
		#endregion Public methods
	}
}
