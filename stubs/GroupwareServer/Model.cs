// Stand-in for the Zaltavex groupware server: accounts, folders and items of the mail store.
using System;
using System.Collections.Generic;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class Message
    {
        public long Uid { get; set; }

        /// <summary>
        /// Groupware id (IWFILEID): letters and digits only, as the client's APPENDUID regex needs.
        /// </summary>
        public string GwId { get; set; }

        /// <summary>
        /// Name of the content file in &lt;state&gt;/messages.
        /// </summary>
        public string BlobKey { get; set; }

        public long Size { get; set; }

        public long ModSeq { get; set; }

        public DateTime InternalDate { get; set; }

        public string Creator { get; set; }

        public bool Recent { get; set; }

        public List<string> Flags { get; set; } = new List<string>();

        public string ImipUid { get; set; } = string.Empty;

        public int ImipSequence { get; set; }

        public int ZFlags { get; set; }

        public bool HasFlag(string flag)
        {
            return Flags.Exists(f => string.Equals(f, flag, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class MailFolder
    {
        public Account Owner { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Full path with "/" as separator, as the client sends it (modified UTF-7 is kept as is).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Folder type as the client's CREATE sends it: inbox, drafts, trash, sent, spam, outbox, event, contact,
        /// task, note, journal, files; empty for a mail folder.
        /// </summary>
        public string Type { get; set; } = string.Empty;

        public bool IsDefault { get; set; }

        public long UidValidity { get; set; }

        public long UidNext { get; set; } = 1;

        public long HighestModSeq { get; set; }

        public int SpecialFlags { get; set; }

        /// <summary>
        /// Own access list (identifier to RFC 4314 rights letters); null when it is inherited from the parent.
        /// </summary>
        public Dictionary<string, string> Acl { get; set; }

        public Dictionary<string, string> Meta { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Items in UID order.
        /// </summary>
        public List<Message> Messages { get; set; } = new List<Message>();

        /// <summary>
        /// Expunged UIDs with the modseq of their removal (for VANISHED).
        /// </summary>
        public List<KeyValuePair<long, long>> Gone { get; set; } = new List<KeyValuePair<long, long>>();

        public bool IsGroupware
        {
            get
            {
                return Type == "event" || Type == "contact" || Type == "task" || Type == "note" || Type == "journal" || Type == "conference";
            }
        }

        public Message Find(long uid)
        {
            int lo = 0;
            int hi = Messages.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                long value = Messages[mid].Uid;
                if (value == uid)
                {
                    return Messages[mid];
                }
                if (value < uid)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return null;
        }

        /// <summary>
        /// The path above a folder path, or null at the top.
        /// </summary>
        public static string ParentOf(string name)
        {
            int slash = name.LastIndexOf('/');
            return slash < 0 ? null : name.Substring(0, slash);
        }
    }

    public class TagColor
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }
    }

    public class Account
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public bool PasswordChanged { get; set; }

        public string Name { get; set; } = string.Empty;

        public string RootId { get; set; }

        public string Dir { get; set; }

        public long QuotaKb { get; set; }

        public string PasswordExpired { get; set; }

        /// <summary>
        /// The folder for share requests (protocolhandler setting); null when the user has none.
        /// </summary>
        public string ProtocolHandler { get; set; }

        public List<MailFolder> Folders { get; set; } = new List<MailFolder>();

        /// <summary>
        /// The account itself as the client's ACL commands name it ("."): its own access list; see Store.AccountRoot.
        /// </summary>
        public MailFolder Root { get; set; }

        public List<string> Subscriptions { get; set; } = new List<string>();

        public List<TagColor> Tags { get; set; } = new List<TagColor>();

        public int NextTagId { get; set; } = 1;

        public Dictionary<string, string> Meta { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Signatures from the configuration: name and HTML text.
        /// </summary>
        public List<KeyValuePair<string, string>> Signatures { get; set; } = new List<KeyValuePair<string, string>>();

        public static string NormalizeName(string name)
        {
            name = (name ?? string.Empty).Trim('/');
            if (string.Equals(name, "INBOX", StringComparison.OrdinalIgnoreCase))
            {
                return "INBOX";
            }
            if (name.StartsWith("INBOX/", StringComparison.OrdinalIgnoreCase))
            {
                return "INBOX" + name.Substring(5);
            }
            return name;
        }

        public MailFolder FindFolder(string name)
        {
            name = NormalizeName(name);
            return Folders.Find(f => f.Name == name);
        }

        public MailFolder FindFolderById(string id)
        {
            return Folders.Find(f => f.Id == id);
        }
    }
}
