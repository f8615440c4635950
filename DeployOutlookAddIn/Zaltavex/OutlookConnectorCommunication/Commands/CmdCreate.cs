/*
 * Builds an IMAP CREATE for a Folder's full path and maps the server's reply to a command state. A
 * folder whose DefaultFolderType is Other gets a plain CREATE. Any other type adds a special-use
 * attribute in the USE list, taken from the name of the matching enum member.
 */
using System.Linq;
using System.Reflection;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	public class CmdCreate : ImapCommand
	{
		Folder m_folder;
		
		public CmdCreate(Folder folder) : base("CmdCreate")
		{
			m_folder = folder;
		}	

		public override string GetCommandString()
		{
			base.GetCommandString();
			// The attribute name comes from reflection. The first public static field of
			// DefaultFolderType whose value equals the folder's type is that enum member, and its
			// name is lowercased. A member named Sent would therefore produce CREATE "path" (USE
			// (\sent)).
			if (m_folder.DefaultFolderType == Zaltavex.OutlookConnectorDefs.Enums.DefaultFolderType.Other)
			{
				return TagCommand(m_commandString = string.Format("CREATE \"{0}\"", m_folder.FullPath));

			}
			else
			{
				// CREATE "mailbox name" (USE (\trash))
				return TagCommand(m_commandString = string.Format("CREATE \"{0}\" (USE (\\{1}))", m_folder.FullPath, typeof(DefaultFolderType).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => f.GetValue(null).Equals(m_folder.DefaultFolderType)).Name.ToLowerInvariant()));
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
				// Untagged lines keep the command InProgress unless they signal that the server
				// closed the connection.
				case ResponseStatus.Untagged:
					if (ServerTerminatedConnection(response))
					{
						m_commandState = CommandState.Disconnected;
						return;
					}
					m_commandState = CommandState.InProgress;
					break;
				// Any status not handled above, such as a continuation or end-of-command, sets
				// Error.
				default:
                    {
						m_commandState = CommandState.Error;
						break;
                    }
			}
		}
	}
}
