/*
 * Builds a UID STORE request that adds, removes or replaces flags on a set of items, and records
 * whether the server accepted it. The .SILENT form is used, so the server need not echo the new
 * flags. One constructor applies a flag set to many items; the other copies a single item's raw
 * flags and server tags. If the tagged command would be longer than 65535 characters, the UID list
 * is split at commas into several lines. Each of those lines repeats the tag, the verb, the store
 * type and the flag list. StoreResult turns true only on a tagged OK.
 */
using System;
using System.Collections.Generic;

using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdStore : ImapCommand
    {
        Item.Flags m_flags;
        /// <summary>
        /// Extra keywords written after the standard flags; the list constructor leaves this empty,
        /// so only flags are sent.
        /// </summary>
        string m_tags;

        List<Item> m_items;

        #region Properties
        public bool StoreResult { get; set; }
        #endregion

        /// <summary>
        /// Selects the STORE data item: +FLAGS adds the flags, -FLAGS removes them, and plain FLAGS
        /// replaces the item's whole flag set.
        /// </summary>
        public enum StoreType
        {
            Add,
            Remove,
            Set
        }

        private StoreType m_storeType;

        public CmdStore(Item.Flags flags, List<Item> items, StoreType storeType, Folder folder)
            : base("CmdStore", folder)
        {
            m_flags = flags;
            m_tags = "";
            m_items = items;
            m_storeType = storeType;
            StoreResult = false;
        }

        public CmdStore(Item item, StoreType storeType, Folder folder)
            : base("CmdStore", folder)
        {
            m_flags = item.RawFlags;
            m_tags = item.ServerTags;
            m_items = new List<Item>();
            m_items.Add(item);
            m_storeType = storeType;
            StoreResult = false;
        }

        public override string GetCommandString()
        {
            // by default the command is not sent
            base.GetCommandString();

            string uidList = GetUIDList(m_items, true);

            string flags = Item.GetFlagsStr(m_flags);
            // Keyword tags go inside the same parentheses as the standard flags, separated by one
            // space.
            if (!String.IsNullOrEmpty(m_tags))
            {
                flags += " " + m_tags;
            }

            string type = string.Empty;

            switch (m_storeType)
            {
                case StoreType.Add:
                    type = "+Flags.SILENT";
                    break;
                case StoreType.Remove:
                    type = "-Flags.SILENT";
                    break;
                case StoreType.Set:
                    type = "Flags.SILENT";
                    break;
            }

            // m_commandString keeps the untagged text, and the code below relies on that to find
            // the length of the tag prefix.
            string commandString = TagCommand(m_commandString = String.Format("UID Store {0} {1} ({2})", uidList, type, flags));

            // A command of at most 65535 characters is returned as a single line; only longer ones
            // are split.
            if (commandString.Length > 65535)
            {                
                // The untagged text ends the tagged string, so whatever comes before it is the tag
                // and its separator.
                string tagPrefix = commandString.Substring(0, commandString.Length - m_commandString.Length);

                // command length with prefix
                int lineLen = 65535 - (commandString.Length - uidList.Length);

                // Each continuation line needs the tag and verb again before its UIDs, and the
                // type and flag list again after them.
                string linePrefix = tagPrefix + "UID Store ";
                string lineSuffix = " " + type + " (" + flags + ")";

                // firstly record reverse direction for split line find
                int splitIdx = commandString.LastIndexOf(',', linePrefix.Length + lineLen, lineLen);
                // The first split point is the last comma no further than lineLen characters into
                // the UID list. Each pass swaps that comma for the suffix, a CRLF and a fresh
                // prefix, then moves splitIdx past the inserted text. Each line's room for UIDs is
                // 65535 minus the length of the tag, verb, type and flag list, so every emitted
                // line stays within the limit.
                do
                {
                    // delete uid splitter and insert \r\n + prefix + suffix
                    commandString = commandString.Remove(splitIdx, 1);
                    commandString = commandString.Insert(splitIdx, lineSuffix + "\r\n" + linePrefix);
                    splitIdx += lineSuffix.Length + "\r\n".Length + linePrefix.Length;

                    // continue to record splitter for next iteration
                    if (commandString.Length - lineSuffix.Length - splitIdx > lineLen)
                    {
                        // The next comma is searched for backwards from at most lineLen characters
                        // ahead, and never from inside the trailing suffix.
                        splitIdx = commandString.LastIndexOf(',', Math.Min(splitIdx + lineLen, commandString.Length - lineSuffix.Length), Math.Min(lineLen, commandString.Length - lineSuffix.Length - splitIdx));
                    }
                    else
                    {
                        // The remaining UIDs fit on the last line, which already ends with the
                        // original suffix, so the loop stops.
                        splitIdx = -1;
                    }
                }
                while (splitIdx != -1);
            }

            return commandString;
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);

            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    // StoreResult is set only here; NO, BAD, errors and disconnects leave it
                    // false.
                    StoreResult = true;
                    m_commandState = CommandState.Completed;
                    return;
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        // Untagged lines that do not signal a disconnect keep the command waiting
                        // for its tagged reply.
                        m_commandState = CommandState.InProgress;
                    }
                    return;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    return;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    return;
                default:
                    m_commandState = CommandState.Error;
                    return;
            }
        }
    }
}
