/*
 * Copies or moves items by UID from the source folder to a target folder and, on success, points
 * each copied item at its new folder and UID. GetCommandString sends UID COPY or UID X-MOVE with a
 * compressed UID set. The tagged OK is parsed for COPYUID, and its source and destination sets are
 * expanded and paired by position. Items whose UID appears in that pairing are updated in place
 * and added to the okItems dictionary the caller passed in.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdCopy : ImapCommand
    {
        private Folder m_folder;

        private List<Item> m_items;

        /// <summary>
        /// Caller-owned dictionary that receives each updated item with its new UID; adding an item
        /// that is already present throws.
        /// </summary>
        private Dictionary<Item, long> m_okItems;

        private bool m_move;

        public CmdCopy(Folder sourceFolder, Folder targetFolder, List<Item> items, bool move, Dictionary<Item, long> okItems) : base("CmdCopy", sourceFolder)
        {
            m_folder = targetFolder;
            m_items = items;
            m_move = move;
            m_okItems = okItems;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            // The items become a sorted range list such as "3:5,9".
            string itemList = GetUIDList(m_items, true);
            string commandType;

            if (m_move)
            {
                commandType = "X-MOVE";
            }
            else
            {
                commandType = "COPY";
            }

            return TagCommand(m_commandString = $"UID {commandType} {itemList} \"{m_folder.FullPath}\"");
        }      

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);

            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    ParseCopy(response);
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                        break;
                    }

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


        private void ParseCopy(string response)
        {
            // Expects a tagged OK whose COPYUID holds a number followed by exactly two UID sets
            // separated by one space; any other shape is ignored and no item is updated. Both sets
            // must expand to the same count and are paired by position, so "3:5 20:22" maps 3 to
            // 20, 4 to 21 and 5 to 22.
            Match matchCopyUids = RgxCopy.Match(response);
            if (matchCopyUids.Success)
            {
                string uids = matchCopyUids.Groups["UIDS"].Value;
                string[] splitUids = uids.Split(' ');
                if (splitUids.Length != 2)
                {
                    return;
                }
                string[] sourceUids = ExpandUids(splitUids[0]);
                string[] destUids = ExpandUids(splitUids[1]);
                if (sourceUids.Length != destUids.Length)
                {
                    return;
                }
                Dictionary<long, long> uidDict = new Dictionary<long, long>();
                for (int i = 0; i < sourceUids.Length; i++)
                {
                    // Non-numeric text makes Convert.ToInt64 throw, and a repeated source UID
                    // makes Add throw.
                    uidDict.Add(Convert.ToInt64(sourceUids[i]), Convert.ToInt64(destUids[i]));
                }
                foreach (Item item in m_items)
                {
                    long newUid;
                    if (uidDict.TryGetValue(item.Uid, out newUid))
                    {
                        // The item object itself is changed, so any holder of it sees the target
                        // folder and the new UID. After a copy the IWId is cleared; after a move
                        // it is kept.
                        item.ParentFolder = m_folder;
                        item.Uid = newUid;
                        if (!m_move)
                        {
                            item.IWId = "";
                        }
                        m_okItems.Add(item, newUid);
                    }
                }
            }
        }

        /// <summary>
        /// Expands an IMAP UID set into single UIDs, so "3:5,9" gives 3, 4, 5 and 9. A reversed
        /// range such as "5:3" is still listed in ascending order.
        /// </summary>
        private static string[] ExpandUids(string uidSet)
        {
            List<string> result = new List<string>();
            foreach (string part in uidSet.Split(','))
            {
                int colon = part.IndexOf(':');
                if (colon < 0)
                {
                    result.Add(part);
                    continue;
                }
                long first = Convert.ToInt64(part.Substring(0, colon));
                long last = Convert.ToInt64(part.Substring(colon + 1));
                for (long uid = Math.Min(first, last); uid <= Math.Max(first, last); uid++)
                {
                    result.Add(uid.ToString());
                }
            }
            return result.ToArray();
        }

        #region Static regex
        private static Regex RgxCopy = new Regex(@"^[A-Z0-9]+ OK \[COPYUID [0-9]+ (?<UIDS>[ 0-9,:]+)\]");

        #endregion Static regex
    }
}
