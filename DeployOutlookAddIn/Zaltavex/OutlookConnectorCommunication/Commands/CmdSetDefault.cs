/*
 * Marks a folder's default role by sending a setmetadata request on the folder's shared
 * folder-type key. GetCommandString maps the folder's DefaultFolderType to a value string, but
 * only when IsDefault is true, and then tags the finished request. SetResponse turns the reply
 * into a CommandState and leaves the state unchanged for continuation responses.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdSetDefault : ImapCommand
    {
        private Folder m_folder = null;

        public CmdSetDefault(Folder folder)
            : base("CmdSetDefault")
        {
            m_folder = folder;
        }

        public override string GetCommandString()
        {
            // Stays empty when the folder is not a default or its type has no case below. The
            // request then carries nothing after the key inside the parentheses.
            string defValue = "";
            base.GetCommandString();
            if (m_folder.IsDefault)
            {
                // Each default type maps to one fixed value. For example, Contacts gives
                // "contact.default" and Sent gives "mail.sentitems".
                switch (m_folder.DefaultFolderType)
                {
                    case DefaultFolderType.Contacts:
                        defValue = "contact.default";
                        break;
                    case DefaultFolderType.Events:
                        defValue = "event.default";
                        break;
                    case DefaultFolderType.Journals:
                        defValue = "journal.default";
                        break;
                    case DefaultFolderType.Notes:
                        defValue = "note.default";
                        break;
                    case DefaultFolderType.Tasks:
                        defValue = "task.default";
                        break;
                    case DefaultFolderType.Draft:
                        defValue = "mail.drafts";
                        break;
                    case DefaultFolderType.Sent:
                        defValue = "mail.sentitems";
                        break;
                    case DefaultFolderType.Trash:
                        defValue = "mail.trash";
                        break;
                    default:
                        break;
                }
            }
            // Example: a default Sent folder at "Sent" produces a request on "Sent" whose
            // parentheses hold the key followed by mail.sentitems.
            return TagCommand($"setmetadata \"{m_folder.FullPath}\" (/public/vendor/kolab/folder-type/value.shared {defValue})");
        }

        public override void SetResponse(string response)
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
                        m_commandState = CommandState.InProgress;
                    break;
                // A continuation line keeps the current state, so the command goes on waiting for
                // the tagged reply.
                case ResponseStatus.Continue:
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }
    }
}
