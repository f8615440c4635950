/*
 * Sends XLIST for a reference and pattern and turns the untagged reply lines into a folder tree.
 * Each untagged line is parsed as it arrives into a Folder, holding its name, path, attributes and
 * the FOLDERID, OWNER, SHARETYPE, RIGHTS and SPECIALFLAGS extensions. Each folder is queued
 * together with the path of its parent. The tagged OK links the queued folders by path and
 * publishes the result in RootFolder; Reset clears both so the command can be sent again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// The XLIST command lists the folder tree of the user with the folder ids, types, share types and rights.
    /// One untagged line per folder:
    /// * XLIST (\HasNoChildren \Default \event) "/" "Calendar" (FOLDERID "12" OWNER "a@b.c" SHARETYPE "Personal" RIGHTS (iaclLookup iaclRead) SPECIALFLAGS 0)
    /// </summary>
    public class CmdXList : ImapCommand
    {
        #region Private members

        /// <summary>
        /// Matches a double-quoted string in which a backslash escapes the next character, so an
        /// escaped quote or backslash does not end it early.
        /// </summary>
        private const string QuotedString = "\"(?:[^\"\\\\]|\\\\.)*\"";

        /// <summary>
        /// Captures the attribute list, the delimiter (quoted or NIL), the mailbox (quoted or a
        /// bare atom) and an optional trailing parenthesized extension list. Lines of any other
        /// shape do not match and are skipped.
        /// </summary>
        private static readonly Regex RgxXList = new Regex("^\\* XLIST \\((?<ATTRIBUTES>[^)]*)\\) (?<DELIMITER>" + QuotedString + "|NIL) (?<MAILBOX>" + QuotedString + "|[^ \"()]+)(?: \\((?<EXTENSIONS>.*)\\))?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Each extension key must start the list or follow a space, so a longer word that merely
        /// ends in the key, such as XFOLDERID, is not taken. Values are either a quoted string or a
        /// bare token.
        /// </summary>
        private static readonly Regex RgxFolderId = new Regex("(^| )FOLDERID (?<VALUE>" + QuotedString + "|[^ ()]+)", RegexOptions.IgnoreCase);
        private static readonly Regex RgxOwner = new Regex("(^| )OWNER (?<VALUE>" + QuotedString + "|[^ ()]+)", RegexOptions.IgnoreCase);
        private static readonly Regex RgxShareType = new Regex("(^| )SHARETYPE (?<VALUE>" + QuotedString + "|[^ ()]+)", RegexOptions.IgnoreCase);
        private static readonly Regex RgxRights = new Regex("(^| )RIGHTS \\((?<VALUE>[^)]*)\\)", RegexOptions.IgnoreCase);
        private static readonly Regex RgxSpecialFlags = new Regex("(^| )SPECIALFLAGS (?<VALUE>-?[0-9]+)", RegexOptions.IgnoreCase);

        private readonly string m_reference;
        private readonly string m_pattern;

        /// <summary>
        /// Each folder is paired with its parent path, or with null when it has no delimiter or no
        /// parent segment. The pairs are linked only once the OK arrives.
        /// </summary>
        private List<KeyValuePair<Folder, string>> m_folders = new List<KeyValuePair<Folder, string>>();

        #endregion Private members

        #region Public members

        /// <summary>
        /// Root of the listed folder tree; its subfolders are the top level folders (their Parent is null, as in the Outlook tree).
        /// </summary>
        public Folder RootFolder { get; private set; }

        #endregion Public members

        #region Public methods

        public CmdXList(string reference = "", string pattern = "*") : base("CmdXList")
        {
            m_reference = reference;
            m_pattern = pattern;
        }

        public override void Reset()
        {
            base.Reset();
            m_folders = new List<KeyValuePair<Folder, string>>();
            RootFolder = null;
        }

        public override string GetCommandString()
        {
            base.GetCommandString();
            return TagCommand(m_commandString = string.Format("XLIST \"{0}\" \"{1}\"", m_reference, m_pattern));
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:
                    // Untagged lines that ServerTerminatedConnection recognises end the command as
                    // Disconnected instead of being parsed as folders.
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        ParseFolder(response);
                        m_commandState = CommandState.InProgress;
                    }
                    break;
                case ResponseStatus.Ok:
                    // The tree is built only on OK; NO, BAD and any other status leave RootFolder
                    // as it was.
                    RootFolder = BuildTree();
                    m_commandState = CommandState.Completed;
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

        #endregion Public methods

        #region Private methods

        private void ParseFolder(string response)
        {
            Match match = RgxXList.Match(response);
            if (!match.Success)
            {
                return;
            }

            string delimiter = match.Groups["DELIMITER"].Value;
            // NIL means a flat hierarchy: the whole path becomes the name and the folder has no
            // parent path.
            delimiter = delimiter.Equals("NIL", StringComparison.OrdinalIgnoreCase) ? null : Unquote(delimiter);

            Folder folder = new Folder();
            folder.IsReturnedByXlist = true;
            folder.FullPath = Unquote(match.Groups["MAILBOX"].Value);

            // For example, "INBOX/Work/Old" with "/" gives index 10, Name "Old" and parent path
            // "INBOX/Work".
            int index = string.IsNullOrEmpty(delimiter) ? -1 : folder.FullPath.LastIndexOf(delimiter, StringComparison.Ordinal);
            folder.Name = index < 0 ? folder.FullPath : folder.FullPath.Substring(index + delimiter.Length);

            ParseAttributes(folder, match.Groups["ATTRIBUTES"].Value);

            // Without an extension list this group is empty, so no extension matches and the
            // folder keeps its defaults.
            string extensions = match.Groups["EXTENSIONS"].Value;

            Match m = RgxFolderId.Match(extensions);
            if (m.Success)
            {
                folder.FolderId = Unquote(m.Groups["VALUE"].Value);
            }

            m = RgxOwner.Match(extensions);
            if (m.Success)
            {
                folder.Owner = Unquote(m.Groups["VALUE"].Value);
            }

            m = RgxShareType.Match(extensions);
            ShareType shareType;
            // A share type that names no enum member is ignored, and the default remains.
            if (m.Success && Enum.TryParse(Unquote(m.Groups["VALUE"].Value), true, out shareType))
            {
                folder.ShareType = shareType;
            }

            m = RgxRights.Match(extensions);
            if (m.Success)
            {
                folder.FolderSessionRights = ParseRights(m.Groups["VALUE"].Value);
            }

            m = RgxSpecialFlags.Match(extensions);
            int specialFlags;
            if (m.Success && int.TryParse(m.Groups["VALUE"].Value, out specialFlags))
            {
                folder.SpecialFlags = specialFlags;
            }

            m_folders.Add(new KeyValuePair<Folder, string>(folder, index < 0 ? null : folder.FullPath.Substring(0, index)));
        }

        /// <summary>
        /// Mailbox attributes: \Noselect, \Default, \Link (a folder of another user subscribed by itself) and the folder type named as in CREATE "x" (USE (\type)); no type is a mail folder.
        /// </summary>
        private static void ParseAttributes(Folder folder, string attributes)
        {
            // Mail is the default, so a folder with no type attribute, or only unknown ones, is a
            // mail folder; when several types appear, the last one wins.
            folder.DefaultFolderType = DefaultFolderType.Mail;

            foreach (string attribute in attributes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Leading backslashes are dropped, so a lone backslash becomes empty and fails the
                // length test below.
                string word = attribute.TrimStart('\\');
                DefaultFolderType type;

                if (word.Equals("Noselect", StringComparison.OrdinalIgnoreCase))
                {
                    folder.IsNoSelect = true;
                }
                else if (word.Equals("Default", StringComparison.OrdinalIgnoreCase))
                {
                    folder.IsDefault = true;
                }
                else if (word.Equals("Link", StringComparison.OrdinalIgnoreCase))
                {
                    folder.IsLinkFolder = true;
                }
                else if (word.Length > 0 && char.IsLetter(word[0]) && Enum.TryParse(word, true, out type) && type != DefaultFolderType.None)
                {
                    // The letter test keeps numeric words out, because Enum.TryParse also accepts
                    // numbers. ItemType keeps the attribute lowercased, so a matching \Event
                    // stores "event".
                    folder.DefaultFolderType = type;
                    folder.ItemType = word.ToLowerInvariant();
                }
            }
        }

        private static SessionRights ParseRights(string rights)
        {
            // Recognised right names are ORed together with case ignored; unknown or numeric words
            // are dropped, and an empty list stays iaclNone.
            SessionRights result = SessionRights.iaclNone;

            foreach (string word in rights.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SessionRights right;
                // Reading word[0] cannot fail, because the split removed empty entries.
                if (char.IsLetter(word[0]) && Enum.TryParse(word, true, out right))
                {
                    result |= right;
                }
            }

            return result;
        }

        private static string Unquote(string value)
        {
            // Only a value wrapped in quotes changes: the outer quotes go and each backslash pair
            // becomes its second character, so the quoted text a\"b turns into a"b. Bare atoms
            // come back as they are.
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = Regex.Replace(value.Substring(1, value.Length - 2), "\\\\(.)", "$1");
            }

            return value;
        }

        /// <summary>
        /// Links every folder to its parent (the folder whose path is its path without the last name); the others are top level folders.
        /// </summary>
        private Folder BuildTree()
        {
            Folder root = new Folder();
            // The path index is built first, so a child can be linked whatever the listing order.
            // With duplicate paths, the first folder keeps the entry and receives the children.
            Dictionary<string, Folder> byPath = new Dictionary<string, Folder>();

            foreach (KeyValuePair<Folder, string> kvp in m_folders)
            {
                if (!byPath.ContainsKey(kvp.Key.FullPath))
                {
                    byPath.Add(kvp.Key.FullPath, kvp.Key);
                }
            }

            foreach (KeyValuePair<Folder, string> kvp in m_folders)
            {
                Folder parent;
                // A folder whose parent path was not listed, for example when the pattern returns
                // a child without its parent, becomes top level. So does a folder that would be
                // its own parent. Top-level folders are added to root without setting Parent.
                if (kvp.Value != null && byPath.TryGetValue(kvp.Value, out parent) && parent != kvp.Key)
                {
                    kvp.Key.Parent = parent;
                    parent.AddSubfolder(kvp.Key);
                }
                else
                {
                    root.AddSubfolder(kvp.Key);
                }
            }

            return root;
        }

        #endregion Private methods
    }
}
