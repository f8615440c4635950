// Stand-in for the Zaltavex groupware server: the mail store, kept as files in the state folder.
//
// <state>/users/<email>/index.txt   folders, item records, ACLs, subscriptions, tag colours (tab separated)
// <state>/messages/<key>.eml        item contents (MIME messages or the XML "versit" of groupware items)
// <state>/outbox/*.eml              mail for recipients that are not users of this server
// <state>/dial.log                  x-zaltavex-dial calls
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class Store
    {
        public const string AllRights = "lrswipkxtea";

        private static readonly string[][] DefaultFolders =
        {
            new[] { "INBOX", "inbox" }, new[] { "Drafts", "drafts" }, new[] { "Sent", "sent" }, new[] { "Trash", "trash" },
            new[] { "Spam", "spam" }, new[] { "Calendar", "event" }, new[] { "Contacts", "contact" }, new[] { "Tasks", "task" },
            new[] { "Notes", "note" }, new[] { "Journal", "journal" }, new[] { "Files", "files" }
        };

        private readonly object m_sync = new object();
        private readonly string m_root;
        private readonly string m_blobs;
        private readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private long m_modSeq;
        private long m_lastUidValidity;

        public object Sync => m_sync;

        public string Root => m_root;

        public IEnumerable<Account> Accounts => m_accounts.Values;

        public Store(Config config)
        {
            m_root = config.StateFolder;
            m_blobs = Path.Combine(m_root, "messages");
            Directory.CreateDirectory(m_blobs);
            foreach (string line in config.GetAll("user"))
            {
                string[] parts = Config.SplitWords(line, 3);
                if (parts[0].IndexOf('@') < 0 || parts[1].Length == 0)
                {
                    throw new FormatException("user = <email> <password> [display name]: " + line);
                }
                Account account = new Account();
                account.Email = parts[0];
                account.Password = parts[1];
                account.Name = parts[2];
                account.Dir = Path.Combine(m_root, "users", SafeName(account.Email.ToLowerInvariant()));
                m_accounts[account.Email] = account;
            }
            foreach (string line in config.GetAll("quota"))
            {
                string[] parts = Config.SplitWords(line, 2);
                Account account = Find(parts[0]);
                long kb;
                if (account != null && long.TryParse(parts[1], out kb))
                {
                    account.QuotaKb = kb;
                }
            }
            foreach (string line in config.GetAll("passwordexpired"))
            {
                string[] parts = Config.SplitWords(line, 2);
                Account account = Find(parts[0]);
                if (account != null)
                {
                    account.PasswordExpired = parts[1];
                }
            }
            foreach (string line in config.GetAll("signature"))
            {
                string[] parts = Config.SplitWords(line, 3);
                Account account = Find(parts[0]);
                if (account != null)
                {
                    account.Signatures.Add(new KeyValuePair<string, string>(parts[1], parts[2]));
                }
            }
            foreach (string line in config.GetAll("protocolhandler"))
            {
                string[] parts = Config.SplitWords(line, 2);
                Account account = Find(parts[0]);
                if (account != null)
                {
                    account.ProtocolHandler = Account.NormalizeName(parts[1]);
                }
            }
            foreach (Account account in m_accounts.Values)
            {
                Load(account);
                if (account.ProtocolHandler != null && account.FindFolder(account.ProtocolHandler) == null)
                {
                    CreateFolder(account, account.ProtocolHandler, string.Empty);
                    Save(account);
                }
            }
        }

        #region Accounts and authentication

        /// <summary>
        /// Finds a user by e-mail address (any case) or by the local part when it is unique.
        /// </summary>
        public Account Find(string login)
        {
            if (string.IsNullOrEmpty(login))
            {
                return null;
            }
            Account account;
            if (m_accounts.TryGetValue(login, out account))
            {
                return account;
            }
            List<Account> byLocal = m_accounts.Values.Where(a => string.Equals(a.Email.Split('@')[0], login, StringComparison.OrdinalIgnoreCase)).ToList();
            return byLocal.Count == 1 ? byLocal[0] : null;
        }

        /// <summary>
        /// The account of exactly that address (no lookup by local part).
        /// </summary>
        public Account FindByEmail(string email)
        {
            Account account;
            return !string.IsNullOrEmpty(email) && m_accounts.TryGetValue(email, out account) ? account : null;
        }

        public Account Authenticate(string login, string password)
        {
            Account account = Find(login);
            return account != null && account.Password == password ? account : null;
        }

        /// <summary>
        /// Checks a CRAM-MD5 answer "user hex(HMAC-MD5(password, challenge))" (RFC 2195).
        /// </summary>
        public Account CheckCramMd5(string challenge, string answer)
        {
            string[] parts = (answer ?? string.Empty).Split(' ');
            Account account = parts.Length == 2 ? Find(parts[0]) : null;
            if (account == null)
            {
                return null;
            }
            using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(account.Password)))
            {
                string expected = BitConverter.ToString(hmac.ComputeHash(Encoding.ASCII.GetBytes(challenge))).Replace("-", string.Empty);
                return string.Equals(expected, parts[1], StringComparison.OrdinalIgnoreCase) ? account : null;
            }
        }

        public static string NewChallenge()
        {
            return "<" + NewId().Substring(0, 12) + "." + DateTime.UtcNow.Ticks + "@127.0.0.1>";
        }

        #endregion

        #region Modseq, folders and items

        public long NextModSeq()
        {
            return ++m_modSeq;
        }

        public MailFolder CreateFolder(Account owner, string name, string type)
        {
            name = Account.NormalizeName(name);
            string[] parts = name.Split('/');
            MailFolder folder = null;
            for (int i = 0; i < parts.Length; i++)
            {
                string path = string.Join("/", parts, 0, i + 1);
                folder = owner.FindFolder(path);
                if (folder == null)
                {
                    folder = new MailFolder();
                    folder.Owner = owner;
                    folder.Id = NewId();
                    folder.Name = path;
                    folder.UidValidity = NextUidValidity();
                    folder.HighestModSeq = NextModSeq();
                    folder.Acl = i == 0 ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) : null;
                    folder.Type = i == parts.Length - 1 ? NormalizeType(type) : string.Empty;
                    owner.Folders.Add(folder);
                }
            }
            return folder;
        }

        public static string NormalizeType(string type)
        {
            type = (type ?? string.Empty).Trim().TrimStart('\\').ToLowerInvariant();
            return type == "mail" || type == "none" || type == "other" ? string.Empty : type;
        }

        /// <summary>
        /// The folder and its subfolders.
        /// </summary>
        public List<MailFolder> Subtree(MailFolder folder)
        {
            return folder.Owner.Folders.Where(f => f == folder || f.Name.StartsWith(folder.Name + "/", StringComparison.Ordinal)).ToList();
        }

        public void DeleteFolder(MailFolder folder)
        {
            foreach (MailFolder f in Subtree(folder))
            {
                foreach (Message m in f.Messages)
                {
                    DeleteBlob(m.BlobKey);
                }
                f.Owner.Folders.Remove(f);
            }
        }

        public bool IsAlive(MailFolder folder)
        {
            return folder != null && folder.Owner.Folders.Contains(folder);
        }

        public Message AddMessage(MailFolder folder, byte[] data, IEnumerable<string> flags, DateTime? internalDate, string creator, string gwId)
        {
            Message message = new Message();
            message.BlobKey = NewId();
            File.WriteAllBytes(BlobPath(message.BlobKey), data);
            message.Size = data.Length;
            message.GwId = string.IsNullOrEmpty(gwId) ? NewId() : gwId;
            message.InternalDate = internalDate ?? DateTime.UtcNow;
            message.Creator = creator;
            message.Recent = true;
            message.Flags = CleanFlags(flags);
            ItemInfo.Analyze(data, message);
            Place(folder, message);
            return message;
        }

        /// <summary>
        /// Copies an item (new groupware id) or moves it (same id and content file) into target.
        /// </summary>
        public Message Transfer(MailFolder source, Message message, MailFolder target, bool move)
        {
            Message copy = new Message();
            copy.Size = message.Size;
            copy.InternalDate = message.InternalDate;
            copy.Creator = message.Creator;
            copy.Recent = true;
            copy.Flags = new List<string>(message.Flags);
            copy.ImipUid = message.ImipUid;
            copy.ImipSequence = message.ImipSequence;
            copy.ZFlags = message.ZFlags;
            if (move)
            {
                copy.GwId = message.GwId;
                copy.BlobKey = message.BlobKey;
                Remove(source, message, NextModSeq(), false);
            }
            else
            {
                copy.GwId = NewId();
                copy.BlobKey = NewId();
                File.Copy(BlobPath(message.BlobKey), BlobPath(copy.BlobKey));
            }
            Place(target, copy);
            return copy;
        }

        public void Remove(MailFolder folder, Message message, long modSeq, bool deleteContent)
        {
            folder.Messages.Remove(message);
            folder.Gone.Add(new KeyValuePair<long, long>(message.Uid, modSeq));
            folder.HighestModSeq = Math.Max(folder.HighestModSeq, modSeq);
            if (deleteContent)
            {
                DeleteBlob(message.BlobKey);
            }
        }

        public void Touch(MailFolder folder, Message message)
        {
            message.ModSeq = NextModSeq();
            folder.HighestModSeq = message.ModSeq;
        }

        public byte[] ReadContent(Message message)
        {
            string path = BlobPath(message.BlobKey);
            return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }

        public long UsedKb(Account account)
        {
            long bytes = account.Folders.Sum(f => f.Messages.Sum(m => m.Size));
            return (bytes + 1023) / 1024;
        }

        /// <summary>
        /// Delivers a message into the INBOX of a user (SMTP), a share request into the user's protocol-handler folder.
        /// </summary>
        public Message Deliver(Account account, byte[] data)
        {
            MailFolder inbox = account.FindFolder("INBOX") ?? CreateFolder(account, "INBOX", "inbox");
            if (account.ProtocolHandler != null && IsShareRequest(data))
            {
                inbox = account.FindFolder(account.ProtocolHandler) ?? CreateFolder(account, account.ProtocolHandler, string.Empty);
            }
            Message message = AddMessage(inbox, data, null, DateTime.UtcNow, account.Email, null);
            Save(account);
            return message;
        }

        /// <summary>
        /// A message whose header carries X-Zaltavex-Server-Request (another user's share request).
        /// </summary>
        private static bool IsShareRequest(byte[] data)
        {
            string text = Encoding.UTF8.GetString(data);
            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            return Regex.IsMatch(end < 0 ? text : text.Substring(0, end), "^X-Zaltavex-Server-Request:", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        }

        private void Place(MailFolder folder, Message message)
        {
            message.Uid = folder.UidNext++;
            message.ModSeq = NextModSeq();
            folder.HighestModSeq = message.ModSeq;
            folder.Messages.Add(message);
        }

        private static List<string> CleanFlags(IEnumerable<string> flags)
        {
            List<string> list = new List<string>();
            if (flags != null)
            {
                foreach (string flag in flags)
                {
                    if (!string.IsNullOrEmpty(flag) && !string.Equals(flag, "\\Recent", StringComparison.OrdinalIgnoreCase)
                        && !list.Exists(f => string.Equals(f, flag, StringComparison.OrdinalIgnoreCase)))
                    {
                        list.Add(flag);
                    }
                }
            }
            return list;
        }

        #endregion

        #region Paths, access rights and visibility

        /// <summary>
        /// Splits a mailbox name as the viewer sees it: "~email/folder" is a folder of another user,
        /// "~email" that user's root. Returns the folder path inside the owner's mailbox, or null for an unknown user.
        /// </summary>
        public string Resolve(Account viewer, string path, out Account owner)
        {
            path = path ?? string.Empty;
            if (path.StartsWith("~"))
            {
                int slash = path.IndexOf('/');
                string email = slash < 0 ? path.Substring(1) : path.Substring(1, slash - 1);
                owner = FindByEmail(email);
                if (owner == null)
                {
                    return null;
                }
                return slash < 0 ? string.Empty : Account.NormalizeName(path.Substring(slash + 1));
            }
            owner = viewer;
            return Account.NormalizeName(path);
        }

        public MailFolder FindFolder(Account viewer, string path)
        {
            Account owner;
            string local = Resolve(viewer, path, out owner);
            return owner == null || local.Length == 0 ? null : owner.FindFolder(local);
        }

        public MailFolder Parent(MailFolder folder)
        {
            return Ancestor(folder.Owner, folder.Name);
        }

        /// <summary>
        /// The nearest existing folder above the path in the owner's mailbox.
        /// </summary>
        public MailFolder Ancestor(Account owner, string name)
        {
            for (name = MailFolder.ParentOf(name); name != null; name = MailFolder.ParentOf(name))
            {
                MailFolder parent = owner.FindFolder(name);
                if (parent != null)
                {
                    return parent;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the subscription entry (a folder path, "~owner" or "~owner/folder") to the user's or drops it, and saves the user.
        /// </summary>
        public void Subscribe(Account user, string entry, bool subscribe)
        {
            user.Subscriptions.RemoveAll(s => string.Equals(s, entry, StringComparison.OrdinalIgnoreCase));
            if (subscribe)
            {
                user.Subscriptions.Add(entry);
            }
            Save(user);
        }

        /// <summary>
        /// The account-level access list ("." in GETACL/SETACL/MYRIGHTS), a folder of no parent that is not listed.
        /// </summary>
        public MailFolder AccountRoot(Account account)
        {
            if (account.Root == null)
            {
                account.Root = new MailFolder { Owner = account, Id = account.RootId, Name = ".", Acl = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
            }
            return account.Root;
        }

        public Dictionary<string, string> EffectiveAcl(MailFolder folder)
        {
            for (MailFolder f = folder; f != null; f = Parent(f))
            {
                if (f.Acl != null)
                {
                    return f.Acl;
                }
            }
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public bool IsAclInherited(MailFolder folder)
        {
            return folder.Acl == null && Parent(folder) != null;
        }

        /// <summary>
        /// Makes the folder's ACL its own (a copy of what it inherited) before a change.
        /// </summary>
        public Dictionary<string, string> OwnAcl(MailFolder folder)
        {
            if (folder.Acl == null)
            {
                folder.Acl = new Dictionary<string, string>(EffectiveAcl(folder), StringComparer.OrdinalIgnoreCase);
            }
            return folder.Acl;
        }

        /// <summary>
        /// RFC 4314 rights letters of the viewer on the folder; the owner has all rights.
        /// </summary>
        public string Rights(Account viewer, MailFolder folder)
        {
            if (folder.Owner == viewer)
            {
                return AllRights;
            }
            Dictionary<string, string> acl = EffectiveAcl(folder);
            string rights = string.Empty;
            string value;
            if (acl.TryGetValue(viewer.Email, out value))
            {
                rights += value;
            }
            if (acl.TryGetValue("anyone", out value))
            {
                rights += value;
            }
            return new string(AllRights.Where(c => rights.IndexOf(c) >= 0).ToArray());
        }

        public bool Can(Account viewer, MailFolder folder, char right)
        {
            return Rights(viewer, folder).IndexOf(right) >= 0;
        }

        /// <summary>
        /// A folder of another user is listed when the viewer may look it up and either is named in its ACL
        /// or subscribed to "~owner" or "~owner/folder" (or a parent of it).
        /// </summary>
        public bool IsVisibleShared(Account viewer, MailFolder folder)
        {
            if (folder.Owner == viewer || !Can(viewer, folder, 'l'))
            {
                return false;
            }
            string own;
            if (EffectiveAcl(folder).TryGetValue(viewer.Email, out own) && own.IndexOf('l') >= 0)
            {
                return true;
            }
            string root = "~" + folder.Owner.Email;
            foreach (string sub in viewer.Subscriptions)
            {
                if (string.Equals(sub, root, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (sub.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
                {
                    string name = Account.NormalizeName(sub.Substring(root.Length + 1));
                    if (folder.Name == name || folder.Name.StartsWith(name + "/", StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static string RightsWords(string rights)
        {
            List<string> words = new List<string>();
            string[][] map =
            {
                new[] { "l", "iaclLookup" }, new[] { "r", "iaclRead" }, new[] { "s", "iaclKeep" }, new[] { "w", "iaclWrite" },
                new[] { "i", "iaclInsert" }, new[] { "p", "iaclPost" }, new[] { "k", "iaclCreate" }, new[] { "t", "iaclDelete" },
                new[] { "e", "iaclExpunge" }, new[] { "x", "iaclDeleteMailbox" }, new[] { "a", "iaclAdminister" }
            };
            foreach (string[] pair in map)
            {
                if (rights.Contains(pair[0]))
                {
                    words.Add(pair[1]);
                }
            }
            return string.Join(" ", words);
        }

        #endregion

        #region Other records

        public void RecordDial(Account account, string number, string address)
        {
            AppendLine(Path.Combine(m_root, "dial.log"),
                string.Join("\t", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), account.Email, number, address ?? string.Empty));
        }

        public string WriteOutbox(string from, List<string> recipients, byte[] data)
        {
            string dir = Path.Combine(m_root, "outbox");
            Directory.CreateDirectory(dir);
            string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "-" + NewId().Substring(0, 8) + ".eml";
            StringBuilder envelope = new StringBuilder();
            envelope.Append("X-Envelope-From: <").Append(from).Append(">\r\n");
            foreach (string rcpt in recipients)
            {
                envelope.Append("X-Envelope-To: <").Append(rcpt).Append(">\r\n");
            }
            byte[] head = Encoding.UTF8.GetBytes(envelope.ToString());
            using (FileStream file = File.Create(Path.Combine(dir, name)))
            {
                file.Write(head, 0, head.Length);
                file.Write(data, 0, data.Length);
            }
            return name;
        }

        private static void AppendLine(string path, string line)
        {
            File.AppendAllText(path, line + Environment.NewLine, new UTF8Encoding(false));
        }

        #endregion

        #region Persistence

        public void Save(Account account)
        {
            Directory.CreateDirectory(account.Dir);
            StringBuilder sb = new StringBuilder();
            sb.Append("root\t").Append(account.RootId).Append('\n');
            if (account.PasswordChanged)
            {
                sb.Append("password\t").Append(E(account.Password)).Append('\n');
            }
            sb.Append("nexttag\t").Append(account.NextTagId).Append('\n');
            foreach (TagColor tag in account.Tags)
            {
                sb.Append("tag\t").Append(E(tag.Id)).Append('\t').Append(E(tag.Name)).Append('\t').Append(E(tag.Color)).Append('\n');
            }
            foreach (string sub in account.Subscriptions)
            {
                sb.Append("sub\t").Append(E(sub)).Append('\n');
            }
            foreach (KeyValuePair<string, string> meta in account.Meta)
            {
                sb.Append("meta\t").Append(E(meta.Key)).Append('\t').Append(E(meta.Value)).Append('\n');
            }
            foreach (KeyValuePair<string, string> ace in AccountRoot(account).Acl)
            {
                sb.Append("acl\t").Append(account.RootId).Append('\t').Append(E(ace.Key)).Append('\t').Append(ace.Value).Append('\n');
            }
            foreach (MailFolder f in account.Folders)
            {
                sb.Append("folder\t").Append(f.Id).Append('\t').Append(E(f.Name)).Append('\t').Append(f.Type).Append('\t')
                    .Append(f.IsDefault ? 1 : 0).Append('\t').Append(f.UidValidity).Append('\t').Append(f.UidNext).Append('\t')
                    .Append(f.HighestModSeq).Append('\t').Append(f.SpecialFlags).Append('\t').Append(f.Acl == null ? "inherit" : "own").Append('\n');
                if (f.Acl != null)
                {
                    foreach (KeyValuePair<string, string> ace in f.Acl)
                    {
                        sb.Append("acl\t").Append(f.Id).Append('\t').Append(E(ace.Key)).Append('\t').Append(ace.Value).Append('\n');
                    }
                }
                foreach (KeyValuePair<string, string> meta in f.Meta)
                {
                    sb.Append("fmeta\t").Append(f.Id).Append('\t').Append(E(meta.Key)).Append('\t').Append(E(meta.Value)).Append('\n');
                }
                foreach (Message m in f.Messages)
                {
                    sb.Append("msg\t").Append(f.Id).Append('\t').Append(m.Uid).Append('\t').Append(m.GwId).Append('\t').Append(m.BlobKey).Append('\t')
                        .Append(m.Size).Append('\t').Append(m.ModSeq).Append('\t').Append(m.InternalDate.Ticks).Append('\t').Append(E(m.Creator)).Append('\t')
                        .Append(m.Recent ? 1 : 0).Append('\t').Append(E(m.ImipUid)).Append('\t').Append(m.ImipSequence).Append('\t').Append(m.ZFlags).Append('\t')
                        .Append(E(string.Join(" ", m.Flags))).Append('\n');
                }
                foreach (KeyValuePair<long, long> gone in f.Gone)
                {
                    sb.Append("gone\t").Append(f.Id).Append('\t').Append(gone.Key).Append('\t').Append(gone.Value).Append('\n');
                }
            }
            string path = Path.Combine(account.Dir, "index.txt");
            string temp = path + ".tmp";
            File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temp, path);
        }

        private void Load(Account account)
        {
            string path = Path.Combine(account.Dir, "index.txt");
            if (!File.Exists(path))
            {
                account.RootId = NewId();
                foreach (string[] def in DefaultFolders)
                {
                    CreateFolder(account, def[0], def[1]).IsDefault = def[1] != "files";
                }
                Save(account);
                return;
            }
            Dictionary<string, MailFolder> byId = new Dictionary<string, MailFolder>();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] p = line.Split('\t');
                switch (p[0])
                {
                    case "root":
                        account.RootId = p[1];
                        byId[p[1]] = AccountRoot(account);
                        break;
                    case "password":
                        account.Password = U(p[1]);
                        account.PasswordChanged = true;
                        break;
                    case "nexttag":
                        account.NextTagId = int.Parse(p[1], CultureInfo.InvariantCulture);
                        break;
                    case "tag":
                        account.Tags.Add(new TagColor { Id = U(p[1]), Name = U(p[2]), Color = U(p[3]) });
                        break;
                    case "sub":
                        account.Subscriptions.Add(U(p[1]));
                        break;
                    case "meta":
                        account.Meta[U(p[1])] = U(p[2]);
                        break;
                    case "folder":
                        {
                            MailFolder f = new MailFolder();
                            f.Owner = account;
                            f.Id = p[1];
                            f.Name = U(p[2]);
                            f.Type = p[3];
                            f.IsDefault = p[4] == "1";
                            f.UidValidity = L(p[5]);
                            f.UidNext = L(p[6]);
                            f.HighestModSeq = L(p[7]);
                            f.SpecialFlags = (int)L(p[8]);
                            f.Acl = p[9] == "own" ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) : null;
                            account.Folders.Add(f);
                            byId[f.Id] = f;
                            m_lastUidValidity = Math.Max(m_lastUidValidity, f.UidValidity);
                            m_modSeq = Math.Max(m_modSeq, f.HighestModSeq);
                            break;
                        }
                    case "acl":
                        byId[p[1]].Acl[U(p[2])] = p[3];
                        break;
                    case "fmeta":
                        byId[p[1]].Meta[U(p[2])] = U(p[3]);
                        break;
                    case "msg":
                        {
                            Message m = new Message();
                            m.Uid = L(p[2]);
                            m.GwId = p[3];
                            m.BlobKey = p[4];
                            m.Size = L(p[5]);
                            m.ModSeq = L(p[6]);
                            m.InternalDate = new DateTime(L(p[7]), DateTimeKind.Utc);
                            m.Creator = U(p[8]);
                            m.Recent = p[9] == "1";
                            m.ImipUid = U(p[10]);
                            m.ImipSequence = (int)L(p[11]);
                            m.ZFlags = (int)L(p[12]);
                            string flags = U(p[13]);
                            m.Flags = flags.Length == 0 ? new List<string>() : flags.Split(' ').ToList();
                            byId[p[1]].Messages.Add(m);
                            m_modSeq = Math.Max(m_modSeq, m.ModSeq);
                            break;
                        }
                    case "gone":
                        byId[p[1]].Gone.Add(new KeyValuePair<long, long>(L(p[2]), L(p[3])));
                        m_modSeq = Math.Max(m_modSeq, L(p[3]));
                        break;
                }
            }
            foreach (MailFolder f in account.Folders)
            {
                f.Messages.Sort((a, b) => a.Uid.CompareTo(b.Uid));
            }
            if (string.IsNullOrEmpty(account.RootId))
            {
                account.RootId = NewId();
            }
        }

        private long NextUidValidity()
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            m_lastUidValidity = Math.Max(m_lastUidValidity + 1, now);
            return m_lastUidValidity;
        }

        private string BlobPath(string key)
        {
            return Path.Combine(m_blobs, key + ".eml");
        }

        private void DeleteBlob(string key)
        {
            try
            {
                File.Delete(BlobPath(key));
            }
            catch (IOException)
            {
            }
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string SafeName(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                sb.Append(char.IsLetterOrDigit(c) || c == '@' || c == '.' || c == '-' || c == '_' ? c : '_');
            }
            return sb.ToString();
        }

        private static string E(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        private static string U(string value)
        {
            return Uri.UnescapeDataString(value ?? string.Empty);
        }

        private static long L(string value)
        {
            return long.Parse(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
