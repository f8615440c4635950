/*
 * Requests one kind of server metadata over IMAP: either the id of a mailbox or the list of tag
 * colours. The untagged answer is parsed into FolderId or into the m_tagColors list. The Metadata
 * value chosen at construction decides both the request text and how each untagged line is read.
 * The constructor without arguments asks for tag colours with an empty mailbox name, and the
 * one-argument constructor asks for the mailbox's folder id. SetResponse feeds untagged lines to
 * ParseResponse and moves the command to its final state on the tagged status.
 */
using System;
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdGetMetadata : CmdMetadata
    {
        #region Private memebrs

        private string m_folderId;

        #endregion Private memebrs

        #region Public memebrs

        public string FolderId { get => m_folderId; }

        #endregion Public memebrs

        #region Public methods

        public CmdGetMetadata() : this(string.Empty, Metadata.TagColors)
        {
        }

        public CmdGetMetadata(string mailbox)
            : this(mailbox, Metadata.FolderId)
        {
        }
        public CmdGetMetadata(string mailbox, Metadata metadataType) : base("CmdGetMetadata", mailbox, metadataType)
        {
        }

        public override string GetCommandString()
        {
            // Entry names come from the constants c_folderId and c_tagColors. The tag colour
            // request uses an empty mailbox name, and any other metadata type throws
            // InvalidOperationException.
            switch (m_metadataType)
            {
                case Metadata.FolderId:
                    return TagCommand(string.Format("getmetadata \"{0}\" ({1})", m_mailbox, c_folderId));

                case Metadata.TagColors:
                    return TagCommand(string.Format("getmetadata \"\" ({0})", c_tagColors));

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
                    return;

                case ResponseStatus.Untagged:
                {
                    // Untagged lines that are not a disconnection carry metadata and keep the
                    // command InProgress. Only the tagged status completes it.
                    if(ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        ParseResponse(response);
                        m_commandState = CommandState.InProgress;
                    }

                    return;
                }

                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    return;

                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    return;

                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Returns true when the line was recognised for the current metadata type. For tag
        /// colours, the result is true only if every entry in the list parsed.
        /// </summary>
        private bool ParseResponse(string response)
        {
            bool result = false;

            switch (m_metadataType)
            {
                case Metadata.FolderId:
                {
                    // On a match with RgxFolderId, its ID group becomes FolderId. Otherwise
                    // FolderId keeps its earlier value.
                    System.Text.RegularExpressions.Match matchFolderId = RgxFolderId.Match(response);
                    if (matchFolderId.Success)
                        m_folderId = matchFolderId.Groups["ID"].Value;

                    result = matchFolderId.Success;
                    break;
                }

                case Metadata.TagColors:
                {
                    System.Text.RegularExpressions.Match matchTagColors = RgxTagColors.Match(response);
                    if (matchTagColors.Success)
                    {
                        string colorsString = matchTagColors.Groups["COLORS"].Value;
                        // The COLORS group is a ';'-separated list. Each entry is read with
                        // RgxSingleColor into a tag id, a name and a colour.
                        string[] colors = colorsString.Split(';');

                        if (colors != null && colors.Length > 0)
                        {
                            result = true;
                            foreach (var color in colors)
                            {
                                System.Text.RegularExpressions.Match matchSingleColor = RgxSingleColor.Match(color);
                                if (matchSingleColor.Success)
                                {
                                    string tagId = matchSingleColor.Groups["TAG_ID"].Value;
                                    // Name and colour are percent-decoded, so 'Red%20Tag' becomes
                                    // 'Red Tag'.
                                    string tagName = Uri.UnescapeDataString(matchSingleColor.Groups["TAG_NAME"].Value);
                                    string tagColor = Uri.UnescapeDataString(matchSingleColor.Groups["TAG_COLOR"].Value);

                                    m_tagColors.Add(new TagColor(tagId, tagName, tagColor));
                                }
                                else
                                {
                                    // Stop when one parse fails
                                    m_tagColors.Clear();
                                    // Clear empties the whole list. This drops the entries added
                                    // before the failing one, including any added while reading
                                    // earlier lines.
                                    result = false;
                                    break;
                                }
                            }
                        }
                    }

                    break;
                }
            }
            return result;
        }

        #endregion Private methods
    }
}
