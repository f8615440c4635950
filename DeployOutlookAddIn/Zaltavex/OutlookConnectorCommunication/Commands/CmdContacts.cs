/*
 * Sends caller-supplied command text and turns each untagged LIST line of the reply into a
 * UserPermissions entry named by the quoted mailbox name. The tagged reply sets the final state,
 * and untagged lines leave the state unchanged.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdContacts : ImapCommand
    {        
        private string m_cmdString;


        /// <summary>
        /// Filled by ParseContact; it is protected so derived commands can read the collected
        /// entries.
        /// </summary>
        protected List<UserPermissions> m_foundUsers = new List<UserPermissions>();

        public CmdContacts(string name, string cmdString) : base(name)
        {            
            m_cmdString = cmdString;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            return m_commandString = TagCommand(m_cmdString);            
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
                    ParseContact(response);
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }


        private void ParseContact(string response)
        {
            Regex rgxUser = new Regex("\\* LIST \\(.*\\) \"/\" \"(?<CONTACT>.+?)\"");
            Match matchUser = rgxUser.Match(response);
            if (matchUser.Success)
            {
                string email = matchUser.Groups["CONTACT"].Value;

                m_foundUsers.Add(new UserPermissions(email));
            }
        }
    }
}
