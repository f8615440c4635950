/*
 * Sends an IMAP LSUB request for a reference name and a mailbox name pattern, and tracks the
 * command's state from the replies. Untagged lines are matched against the LSUB layout of flags,
 * delimiter and name. They keep the command InProgress unless the server has ended the connection,
 * and the tagged status sets the final state.
 */
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdLsub : ImapCommand
	{
		#region Private members

		private static Regex RgxList = new Regex ( "\\* LSUB \\((?<FLAGS>.+)\\) \"(?<DELIMITER>.+)\" \"(?<VALUE>.*)\"" );
		private string m_referenceName;
		private string m_mailboxName;
		#endregion Private members

		#region Public methods

		/// <summary>
		/// Both values are later inserted between quotes in the request exactly as given.
		/// </summary>
		public CmdLsub ( string referenceName, string mailboxName ) : base("CmdLsub")
		{
			m_referenceName = referenceName;
			m_mailboxName = mailboxName;
		}
		public override string GetCommandString()
		{
			base.GetCommandString();
			// With reference "" and mailbox "*", the request text is LSUB "" "*" before tagging.
			return TagCommand ( m_commandString = string.Format("LSUB \"{0}\" \"{1}\"", m_referenceName, m_mailboxName ) );
		}
		
		public override void SetResponse ( string response )
		{
            m_responseStatus = ValidateResponse(response);
			// The Untagged case returns at once, while the other cases break out of the switch,
			// with the same effect.
			switch ( m_responseStatus ) {
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                    {
                        Match match = RgxList.Match(response);
                        if (match.Success)
                        {
                            string flags = match.Groups["FLAGS"].Value;
                            string delimiter = match.Groups["DELIMITER"].Value;
                            string value = match.Groups["VALUE"].Value;
                        }

                        m_commandState = CommandState.InProgress;
                    }

                    return;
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
		#endregion Public methods
	}
}
