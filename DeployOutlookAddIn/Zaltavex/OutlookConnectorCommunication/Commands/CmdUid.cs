/*
 * Fetches the FLAGS of one message UID, or of an inclusive UID range, in a folder. Each matching
 * untagged FETCH line becomes an Item that holds its UID, the standard flag booleans and any
 * leftover keywords. Items accumulate in UidResult as untagged lines arrive, and the tagged reply
 * sets the final state. Lines whose UID lies outside the requested bounds, or that do not parse,
 * add nothing.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdUid : ImapCommand
    {
        public List<Item> UidResult { get; private set; }
        
        private Folder m_folder;
        private long m_leftArgument;
        private long m_rightArgument;
        /// <summary>
        /// Chooses the single-UID or range form of the FETCH command. The single form sets both
        /// bounds to the same UID, so the range filter in SetResponse works unchanged.
        /// </summary>
        private ArgumentType m_type;

        public enum ArgumentType
        {
	        Uid,
	        Range
        }

        /// <summary>
        /// Captures everything inside the outer parentheses of a FETCH line: "* 3 FETCH (UID 42
        /// FLAGS (\Seen))" gives "UID 42 FLAGS (\Seen)".
        /// </summary>
        private static Regex RgxFetchLine = new Regex(@"\* [0-9]+? FETCH \((?<VALUE>.+)\)");
        /// <summary>
        /// The lazy group stops at the first closing parenthesis after "FLAGS (".
        /// </summary>
        private static Regex RgxFlags = new Regex(@"FLAGS \((?<FLAGS>.*?)\)");
        private static Regex RgxUid = new Regex(@"UID (?<UID>[0-9]+)");

        public CmdUid(Folder folder, long leftArgument, long rightArgument) : base("CmdUid")
        {
            m_folder = folder;
            m_leftArgument = leftArgument;
            m_rightArgument = rightArgument;
            m_type = ArgumentType.Range;

            UidResult = new List<Item>();
        }

        public CmdUid(Folder folder, long argument) : base("CmdUid")
        {
            m_folder = folder;
            m_leftArgument = argument;
            m_rightArgument = argument;
            m_type = ArgumentType.Uid;

            UidResult = new List<Item>();
        }

        //------------------------------------------------------------------------
        //!\brief Gets response and converts it to proper class state.
        //!
        //!\param[in] response Response from imap server.
        //------------------------------------------------------------------------
        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:
                {
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                        break;
                    }

                    Match fetchLine = RgxFetchLine.Match(response);
                    if (fetchLine.Success)
                    {
                        string value = fetchLine.Groups["VALUE"].Value;

                        if (!string.IsNullOrEmpty(value))
                        {
                            Match uidLine = RgxUid.Match(value);
                            long uid;
                            // The UID must parse and lie within both bounds. With a range of 10 to
                            // 20, a line carrying UID 25 is dropped, while UID 15 becomes an item.
                            if ((uidLine.Success) && (long.TryParse(uidLine.Groups["UID"].Value, out uid)) && (uid >= m_leftArgument) && (uid <= m_rightArgument))
                            {
                                Item item = new Item(m_folder);
                                item.Uid = uid;

                                Match flagsLine = RgxFlags.Match(value);
                                if (flagsLine.Success)
                                {
                                    string flags = flagsLine.Groups["FLAGS"].Value;

                                    // Each known flag sets its boolean through the assignment
                                    // inside the if, and is then cut from the string, so only
                                    // unrecognised keywords remain for ServerTags.
                                    if (item.IsSeen = flags.Contains("\\Seen"))
                                        flags = flags.Replace("\\Seen", "");

                                    if (item.IsAnswered = flags.Contains("\\Answered"))
                                        flags = flags.Replace("\\Answered", "");

                                    if (item.IsFlagged = flags.Contains("\\Flagged"))
                                        flags = flags.Replace("\\Flagged", "");

                                    if (item.IsDraft = flags.Contains("\\Draft"))
                                        flags = flags.Replace("\\Draft", "");

                                    if (item.IsDeleted = flags.Contains("\\Deleted"))
                                        flags = flags.Replace("\\Deleted", "");

                                    if (item.IsForwarded = flags.Contains("$Forwarded"))
                                        flags = flags.Replace("$Forwarded", "");

                                    // $Completed counts only when \Flagged is also present;
                                    // without it, IsFlaggedAsCompleted ends up false.
                                    if (item.IsFlaggedAsCompleted = flags.Contains("$Completed"))
                                    {
                                        item.IsFlaggedAsCompleted = item.IsFlagged;
                                        flags = flags.Replace("$Completed", "");
                                    }

                                    // These flags are dropped from the string without being
                                    // recorded on the item.
                                    flags = flags.Replace("\\Recent", "");
                                    flags = flags.Replace("$Redirected", "");
                                    // NonJunk is removed before Junk; in the other order, removing
                                    // Junk would cut it out of NonJunk and leave "Non" behind.
                                    flags = flags.Replace("NonJunk", "");
                                    flags = flags.Replace("Junk", "");

                                    // What remains, including the spaces left by removed flags,
                                    // becomes the item's keyword tags; CmdStore writes these back
                                    // after the standard flags.
                                    item.ServerTags = flags;
                                }

                                UidResult.Add(item);
                                // this case is not finished yet
                                // wait for another untagged response before you consider it completed
                            }
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    break;
                }
                case ResponseStatus.Ok:
                {
                    // Only the tagged OK completes the command, and by then UidResult holds every
                    // accepted item.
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
                default:
                {
                    m_commandState = CommandState.Error;
                    break;
                }
            }
        }

        public override string GetCommandString()
        {
            // by default the command is not sent
            base.GetCommandString();

            // A single UID of 42 yields "UID FETCH 42 FLAGS"; a range of 10 to 20 yields "UID
            // FETCH 10:20 FLAGS".
            if (m_type == ArgumentType.Uid)
            {
                return TagCommand(m_commandString = $"UID FETCH {m_leftArgument} FLAGS");
            }
            else
            {
                return TagCommand(m_commandString = $"UID FETCH {m_leftArgument}:{m_rightArgument} FLAGS");
            }
        }
    }
}
