/*
 * Writes the user's tag colour list to server metadata in one setmetadata request. The constructor
 * gives the base class an empty mailbox name and the TagColors metadata type, then keeps the list.
 * GetCommandString serialises the list through GetTagColorString under the c_tagColors key.
 * SetResponse maps the reply to a CommandState and treats untagged lines as progress.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using System;
using System.Collections.Generic;
using System.Text;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// Command to set metadata for user.
    /// Command is made so that it's expandable if new schemas will be introduced.
    /// </summary>
    public class CmdSetMetadata : CmdMetadata
    {
        /// <summary>
        /// The list is kept as given, so changes the caller makes to it before GetCommandString
        /// runs are included in the request.
        /// </summary>
        public CmdSetMetadata(List<TagColor> tagColors)
            : base("CmdSetMetadata", string.Empty, Metadata.TagColors)
        {
            m_tagColors = tagColors;
        }

        /// <summary>
        /// Any metadata type other than TagColors throws InvalidOperationException, so each new
        /// schema needs its own case here.
        /// </summary>
        public override string GetCommandString()
        {

            switch (m_metadataType)
            {
                case Metadata.TagColors:

                    // In the IMAP METADATA extension, an empty quoted mailbox name addresses
                    // server-level metadata rather than a single mailbox.
                    return TagCommand($"setmetadata \"\" ({c_tagColors} {GetTagColorString()})");
                default:
                    throw new InvalidOperationException("Invalid command state");
            }
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                        m_commandState = CommandState.InProgress;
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

        /// <summary>
        /// Joins entries with ";". Each entry has the form "tagname=…&amp;tagcolor=…", with both
        /// parts percent-encoded so separators inside a name cannot split an entry. Example: Name
        /// "Work &amp; Home" and Color "#ff0000" give
        /// tagname=Work%20%26%20Home&amp;tagcolor=%23ff0000. A null list gives an empty string.
        /// </summary>
        private string GetTagColorString()
        {
            StringBuilder sb = new StringBuilder();

            if (m_tagColors != null)
            {
                foreach (TagColor tagColor in m_tagColors)
                {
                    if (sb.Length > 0)
                        sb.Append(";");
                    sb.Append($"tagname={Uri.EscapeDataString(tagColor.Name)}" +
                        $"&tagcolor={Uri.EscapeDataString(tagColor.Color)}");
                }
            }

            return sb.ToString();
        }
    }
}
