/*
 * Uploads one item to its parent folder with an IMAP APPEND and records the UID the server assigns
 * to it. GetCommandString sends the APPEND line, which ends in a literal size. A "+" continuation
 * moves the state to DataReady, and the sender then pulls the item body through GetData in
 * 4096-byte chunks until the byte count reaches the item size and the state becomes DataDepleted.
 * A later tagged OK is parsed for APPENDUID, which sets the item's Uid and IWId and marks the item
 * as existing on both sides. A NO records a fail reason on the item instead.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Protocols;
using Zaltavex.OutlookConnectorCommunication.Commands;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// Command for appending item to a mailbox.
    /// </summary>
    /// <remarks>
    /// Command perform append on item and even create an new item if that item dont have UID.
    /// </remarks>
    public class CmdAppend : ImapCommand
    {
        #region Properties

        private Folder m_mailbox;

        private string m_flagList;

        private Item m_item;

        /// <summary>
        /// Running count of body bytes handed out by GetData, compared with Item.Size to detect the
        /// end of the literal; SetResponse zeroes it on every response while the command is still
        /// InProgress.
        /// </summary>
        private int m_dataSent;
        /// <summary>
        /// Uid the item had when the command was built, read before the constructor resets the
        /// item.
        /// </summary>
        private long m_originalUid = 0;

        /// <summary>
        /// Item from command
        /// </summary>
        public Item Item => m_item;


        public Folder Mailbox => m_mailbox;
        #endregion Properties

        /// <summary>
        /// The item's parent folder is both the command's parent folder and the append target; Uid
        /// and flags are taken before m_item.Reset() is called.
        /// </summary>
        public CmdAppend(Item item) : base("CmdAppend", item.ParentFolder)
        {
            m_originalUid = item.Uid;
            m_mailbox = item.ParentFolder;
            m_flagList = item.GetStringFlags();
            m_item = item;
            m_item.Reset();
        }

        #region Overriden Methods

        /// <summary>
        /// Obtain uid from response and assign this to item append was issued on.
        /// </summary>
        /// <param name="response">Response from server.</param>
        private bool AssignUid(string response)
        {
            Match matchUid;
            // Only the UID and the trailing alphanumeric token are kept, and the first number in
            // APPENDUID is skipped: for "[APPENDUID 38505 3955 ab12]" the item gets Uid 3955 and
            // IWId "ab12". If the digits overflow a long, TryParse yields 0 and that is assigned.
            if ((matchUid = RgxAppendUid.Match(response)).Success)
            {
                long uid;
                long.TryParse(matchUid.Groups["UID"].Value, out uid);
                m_item.Uid = uid;
                m_item.IWId = matchUid.Groups["GWUID"].Value;
            }

            // A false result makes SetResponse treat even a tagged OK as Error.
            return matchUid.Success;
        }

        private void ParseReason(string response)
        {
            // Maps the REASON= code of a NO response onto the item: "REASON=1015" gives Quota, any
            // other code General, and a response with no REASON= at all Unknown. The code runs up
            // to the first space or closing bracket.
            var matchCode = RgxAppendReason.Match(response);
            if (matchCode.Success)
            {
                var code = matchCode.Groups["CODE"].Value;
                switch (code?.ToUpperInvariant())
                {
                    case "1015":
                        m_item.FailReason = ItemFailReason.Quota;
                        break;
                    case null:
                    // The discard pattern matches every remaining value, so all codes other than
                    // 1015 land here.
                    case var _:
                        m_item.FailReason = ItemFailReason.General;
                        break;
                }
            }
            else
            {
                m_item.FailReason = ItemFailReason.Unknown;
            }
        }


        /// <summary>
        /// Host response according to command and change <see cref="CommandState"/>.
        /// </summary>
        /// <param name="response">Response from server.</param>
        public override void SetResponse(string response)
        {
            m_responseStatus = this.ValidateResponse(response);
            // Responses are acted on only in InProgress and in the two post-data states; in any
            // other state, such as DataReady, the status is recorded but the state is left as it
            // is.
            switch (m_commandState)
            {
                case CommandState.InProgress:
                    // Cleared on each response before the continuation, so a resent command counts
                    // the body from zero.
                    m_dataSent = 0;
                    switch (m_responseStatus)
                    {
                        case ResponseStatus.Continue:
                            // The server accepted the literal size, so the sender now calls
                            // GetData.
                            m_commandState = CommandState.DataReady; // Let's send data
                            break;
                        case ResponseStatus.Untagged:

                            // An untagged "* BYE" means the server is closing; other untagged
                            // lines are informational and the command keeps waiting.
                            if (ServerTerminatedConnection(response))
                            {
                                m_commandState = CommandState.Disconnected;
                                break;
                            }

                            m_commandState = CommandState.InProgress;
                            break;
                        case ResponseStatus.No:
                            this.ParseReason(response);
                            m_commandState = CommandState.NoCommand;
                            break;
                        case ResponseStatus.Bad:
                            m_commandState = CommandState.BadCommand;
                            break;
                        default:
                            m_commandState = CommandState.Error;
                            break;
                    }

                    break;
                // Both states wait for the tagged completion after the body; an untagged line in
                // either one moves the command to DataDone.
                case CommandState.DataDepleted:
                case CommandState.DataDone:
                    switch (m_responseStatus)
                    {
                        case ResponseStatus.Ok:
                            if (AssignUid(response))
                            {
                                // Only a tagged OK that carries a matching APPENDUID completes the
                                // command.
                                m_item.CurrentItemState = ItemState.ExistInBoth;
                                m_commandState = CommandState.Completed;
                            }
                            else
                            {
                                m_commandState = CommandState.Error;
                            }
                            break;
                        case ResponseStatus.Untagged:

                            if (ServerTerminatedConnection(response))
                            {
                                m_commandState = CommandState.Disconnected;
                                break;
                            }

                            m_commandState = CommandState.DataDone;
                            break;
                        case ResponseStatus.No:
                            this.ParseReason(response);
                            m_commandState = CommandState.NoCommand;
                            break;
                        case ResponseStatus.Bad:
                            m_commandState = CommandState.BadCommand;
                            break;
                        default:
                            m_commandState = CommandState.Error;
                            break;
                    }
                    break;
            }
        }

        public override void Reset()
        {
            // Rewinds the item's read position as well as the state, so a retried command starts
            // GetData from the first byte again.
            base.Reset();
            // Reset reading of data pointer
            m_item.ResetReading();
        }

        public override byte[] GetData(out int validBytes)
        {
            // Each call reads up to 4096 bytes, and completion needs exact equality. For a
            // 10000-byte item, calls return 4096, 4096 and 1808 bytes; the third call brings
            // m_dataSent to 10000 and sets DataDepleted.
            var dataToSend = m_item.ReadData(4096, out validBytes);
            m_dataSent += validBytes;
            if (m_dataSent == m_item.Size)
            {
                m_commandState = CommandState.DataDepleted;
            }
            return dataToSend;
        }

        /// <summary>
        /// Composing the command.
        /// </summary>
        /// <returns>Command string.</returns>
        public override string GetCommandString()
        {
            // Sets the state to InProgress; the empty string it returns is not used.
            base.GetCommandString();     

            string versit;
            string originalUid = string.Empty;
            string internalDate = string.Empty;
            string matchUid = string.Empty;

            // Groupware folders send IWVERSIT with the folder's preferred type and identify an
            // existing item by IWId through ORIGIWFILEID. A new item in a Drafts folder adds
            // MATCHUID when it has a VersitUid. No internal date is sent.
            if (m_mailbox.IsGroupware)
            {
                versit = $" IWVERSIT={m_mailbox.PreferedAppendVersitType}";

                if (m_item.Uid > 0)
                {
                    originalUid = $" ORIGIWFILEID={m_item.IWId}";
                }
                else if (m_mailbox.DefaultFolderType == DefaultFolderType.Drafts)
                {
                    Logger.Instance.WriteLog(LogLevel.Info, $"Appending item with Entry Id: {m_item.EntryID}");
                    if (!string.IsNullOrEmpty(m_item.VersitUid))
                    {
                        matchUid = " MATCHUID";
                    }
                }

                internalDate = string.Empty;
            }
            else
            {
                // Plain IMAP folders identify an existing item by ORIGUID and pass the item's
                // creation time as the internal date.
                versit = string.Empty;
                if (m_item.Uid > 0)
                {
                    originalUid = $" ORIGUID={m_item.Uid}";
                }
                internalDate = ProtocolUtils.GetIMAPDate(Item.CreateTime);
            }

            // The trailing {size} literal makes the server answer "+" before the body is sent. The
            // size comes from Item.Size, the same value GetData counts toward.
            return TagCommand(m_commandString = $"APPEND \"{m_mailbox.FullPath}\"{originalUid}{versit}{matchUid} ({m_item.GetStringFlags()}){internalDate} {{{m_item.Size}}}");
        }
        #endregion Overriden Methods

        #region Static regex
        private static Regex RgxAppendUid = new Regex(@"\[APPENDUID [0-9]+? (?<UID>[0-9]+?) (?<GWUID>[0-9a-zA-Z]+?)\]");
        private static Regex RgxAppendReason = new Regex(@"REASON=(?<CODE>[^\] ]+)");

        #endregion Static regex
    }
}
