/*
 * Sends an IMAP GETQUOTA request for the root quota and reads the storage usage and limit from the
 * untagged QUOTA line. SetResponse parses untagged lines through ParseQuota and sets the final
 * state from the tagged status. Callers read UsedQuota, MaxQuota and IsQuota afterwards.
 */
using System;
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdGetQuota : ImapCommand
	{
		#region Public members

		public Int32 UsedQuota { get; private set; }
		public Int32 MaxQuota { get; private set; }
		public bool IsQuota { get; private set; }

		#endregion Public members

		#region Private members

		/// <summary>
		/// Only a root quota (an empty quoted name) with a STORAGE resource is recognised. For
		/// example, '* QUOTA "" (STORAGE 512 1024)' gives used 512 and max 1024.
		/// </summary>
		private static Regex RgxQuota = new Regex ( "\\* QUOTA \"\" \\(STORAGE (?<USEDQUOTA>[0-9]+) (?<MAXQUOTA>[0-9]+)\\)" );

		#endregion Private members

		#region Public methods

		public CmdGetQuota() : base("CmdGetQuota")
		{
		}

		public override string GetCommandString()
		{
			base.GetCommandString();
			// m_commandString keeps the untagged text, while the returned string is tagged.
			return TagCommand ( m_commandString = string.Format("GETQUOTA \"\"") );
		}

		public override void SetResponse ( String response )
		{
            m_responseStatus = ValidateResponse(response);
			switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
					m_commandState = CommandState.Completed;
				    break;
                case ResponseStatus.Bad:
					m_commandState = CommandState.BadCommand;
					break;
                case ResponseStatus.No:
					m_commandState = CommandState.NoCommand;
					break;
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                    {
                        ParseQuota(response);
                        m_commandState = CommandState.InProgress;
                    }
                    break;
                default:
                    m_commandState = CommandState.Error;
				    break;
			}
		}

		#endregion Public methods
		
		#region Private methods

        private void ParseQuota(string response)
        {
            Match match = RgxQuota.Match ( response );
            // A line that does not match leaves the properties as they were, so IsQuota stays
            // false until a QUOTA line is parsed.
            if (match.Success)
            {
                try
                {
                    UsedQuota = Convert.ToInt32 ( match.Groups["USEDQUOTA"].Value );
                    MaxQuota = Convert.ToInt32 ( match.Groups["MAXQUOTA"].Value );
                    IsQuota = true;
                }
                catch (Exception)
                {
                    // A number beyond Int32.MaxValue makes Convert.ToInt32 throw
                    // OverflowException. The catch then reports no quota, with both values at
                    // zero.
                    UsedQuota = 0;
                    MaxQuota = 0;
                    IsQuota = false;
                }
            }
        }
        #endregion Private methods
    }
}
