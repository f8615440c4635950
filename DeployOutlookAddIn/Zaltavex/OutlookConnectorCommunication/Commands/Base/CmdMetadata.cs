/*
 * Base for IMAP commands that read one metadata entry, either a folder id or the server's tag
 * colours, keeping the mailbox, the wanted entry and the regexes that parse the untagged replies.
 */
using Zaltavex.OutlookConnectorDefs.Objects;
using System;
using System.Collections.Generic;
using Zaltavex.OutlookConnectorCommunication.Utils;
using Zaltavex.OutlookConnectorCommunication.Enums;
using System.Text.RegularExpressions;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.OutlookConnectorCommunication.Commands.Base
{
    public abstract class CmdMetadata : ImapCommand
    {
        public enum Metadata
        {
            FolderId,
            TagColors,
        }
        protected string m_mailbox;
        protected Metadata m_metadataType;

        #region Regular expressions
        protected const string c_folderId = "/public/vendor/zaltavex/folderinfo/folderid";
        protected const string c_tagColors = "/public/vendor/zaltavex/serverinfo/tagcolors";
        /// <summary>
        /// Example: * METADATA INBOX (/public/vendor/zaltavex/folderinfo/folderid "42") gives
        /// FOLDER INBOX and ID 42. The lazy folder capture stops at the first " (" that is followed
        /// by the entry path.
        /// </summary>
        protected static Regex RgxFolderId = new Regex(String.Format("^\\* METADATA (?<FOLDER>.+?) \\({0} \"(?<ID>.*?)\"\\)$", c_folderId));
        protected static Regex RgxTagColors = new Regex(String.Format("^\\* METADATA (?<FOLDER>.+?) \\({0} \"(?<COLORS>.*?)\"\\)$", c_tagColors));
        /// <summary>
        /// Splits one tag colour into TAG_ID, TAG_NAME and TAG_COLOR, with each lazy field ending
        /// at the next &amp;key=.
        /// </summary>
        protected static Regex RgxSingleColor = new Regex("^tag_id=(?<TAG_ID>.*?)&tagname=(?<TAG_NAME>.*?)&tagcolor=(?<TAG_COLOR>.*?)$");
        #endregion

        public List<TagColor> TagColors
        {
            get { return m_tagColors; }
        }
        protected List<TagColor> m_tagColors = new List<TagColor>();

        protected CmdMetadata(string name, string mailbox, Metadata metadataType)
            : base(name)
        {
            m_mailbox = mailbox;
            m_metadataType = metadataType;
        }
    }
}
