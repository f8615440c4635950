// Stand-in for the Zaltavex groupware server: one IMAP connection, with the commands and the response shapes
// that the connector's IMAP client (DeployOutlookAddIn/Zaltavex/OutlookConnectorCommunication, Cmd*.cs) sends and parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class ImapSession
    {
        public const string Capabilities = "IMAP4rev1 LITERAL+ UIDPLUS CHILDREN NAMESPACE ID ENABLE UNSELECT MOVE CONDSTORE QRESYNC "
            + "ACL RIGHTS=texk QUOTA METADATA XLIST AUTH=CRAM-MD5 AUTH=LOGIN AUTH=PLAIN "
            + "X-ZALTAVEX-PRIVATEBUSY X-ZALTAVEX-PROVISIONS X-ZALTAVEX-CHANGEPASSWORD";

        private const string FolderIdEntry = "/public/vendor/zaltavex/folderinfo/folderid";
        private const string SpecialFlagsEntry = "/public/vendor/zaltavex/folderinfo/specialflags";
        private const string TagColorsEntry = "/public/vendor/zaltavex/serverinfo/tagcolors";
        private const string KolabTypeEntry = "/public/vendor/kolab/folder-type";

        private static readonly Dictionary<string, Func<char, bool>> PolicyKinds = new Dictionary<string, Func<char, bool>>
        {
            { "length", c => true }, { "numeric", char.IsDigit }, { "special", c => !char.IsLetterOrDigit(c) },
            { "char", char.IsLetter }, { "uppercasechar", char.IsUpper }
        };

        private static readonly Regex RgxBodySection = new Regex(@"^BODY(\.PEEK)?\[([^\]]*)\](?:<([0-9]+)(?:\.([0-9]+))?>)?$", RegexOptions.IgnoreCase);

        private readonly Store m_store;
        private readonly ServerInfo m_info;
        private readonly LineConnection m_conn;
        private readonly ImapParser m_parser;
        private readonly MemoryStream m_out = new MemoryStream();
        private Account m_user;
        private MailFolder m_selected;
        private bool m_readOnly;
        private bool m_secured;
        private List<long> m_view = new List<long>();

        public ImapSession(Store store, ServerInfo info, LineConnection conn)
        {
            m_store = store;
            m_info = info;
            m_conn = conn;
            m_parser = new ImapParser(conn, line =>
            {
                Send(line);
                Flush();
            });
        }

        public void Run()
        {
            try
            {
                Send("* OK Zaltavex groupware server (stand-in) IMAP4rev1 ready");
                Flush();
                while (true)
                {
                    ImapRequest request;
                    try
                    {
                        request = m_parser.Read();
                    }
                    catch (ImapParseException ex)
                    {
                        Send(ex.Tag + " BAD " + ex.Message);
                        Flush();
                        continue;
                    }
                    if (request == null)
                    {
                        break;
                    }
                    Log.Write("IMAP", m_conn.Remote, "C: " + (request.Name == "LOGIN" ? request.Tag + " LOGIN ****" : request.LogLine));
                    bool more = Execute(request);
                    Flush();
                    if (!more)
                    {
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Log.Write("IMAP", m_conn.Remote, "error: " + ex);
            }
            finally
            {
                m_conn.Dispose();
            }
        }

        #region Dispatch

        private bool Execute(ImapRequest request)
        {
            string tag = request.Tag;
            string name = request.Name;
            List<object> args = request.Args;
            try
            {
                switch (name)
                {
                    case "CAPABILITY":
                        Send("* CAPABILITY " + Capabilities + (m_info.Certificate != null && !m_secured ? " STARTTLS" : string.Empty));
                        Ok(tag, "CAPABILITY completed");
                        return true;
                    case "LOGOUT":
                        Send("* BYE Zaltavex groupware server logging out");
                        Ok(tag, "LOGOUT completed");
                        return false;
                    case "ID":
                        Send("* ID (\"name\" \"Zaltavex groupware server (stand-in)\" \"version\" " + ImapParser.Quote(m_info.Version) + ")");
                        Ok(tag, "ID completed");
                        return true;
                    case "STARTTLS":
                        if (m_info.Certificate == null || m_secured)
                        {
                            No(tag, "TLS is not available on this server");
                            return true;
                        }
                        Ok(tag, "Begin TLS negotiation now");
                        Flush();
                        m_conn.StartTls(m_info.Certificate);
                        m_secured = true;
                        return true;
                    case "LOGIN":
                        Login(tag, args);
                        return true;
                    case "AUTHENTICATE":
                        Authenticate(tag, args);
                        return true;
                    case "X-ZALTAVEX-CHANGEPASSWORD":
                        if (RequireUser(tag))
                        {
                            ChangePassword(tag);
                        }
                        return true;
                }
                if (name == "NOOP" || name == "CHECK")
                {
                    lock (m_store.Sync)
                    {
                        SyncView();
                    }
                    Ok(tag, name + " completed");
                    return true;
                }
                if (!RequireUser(tag))
                {
                    return true;
                }
                lock (m_store.Sync)
                {
                    ExecuteAuthenticated(tag, name, args);
                }
            }
            catch (ArgumentException ex)
            {
                Bad(tag, ex.Message);
            }
            catch (Exception ex) when (!(ex is IOException) && !(ex is ObjectDisposedException))
            {
                Log.Write("IMAP", m_conn.Remote, "error: " + ex);
                No(tag, "[SERVERBUG] " + ex.GetType().Name + ": " + ex.Message);
            }
            return true;
        }

        private void ExecuteAuthenticated(string tag, string name, List<object> args)
        {
            if (name == "UID")
            {
                string sub = Arg(args, 0).ToUpperInvariant();
                List<object> rest = args.GetRange(1, args.Count - 1);
                switch (sub)
                {
                    case "FETCH":
                        Fetch(tag, rest, true);
                        return;
                    case "STORE":
                        StoreFlags(tag, rest, true);
                        return;
                    case "COPY":
                        CopyMove(tag, rest, true, false);
                        return;
                    case "MOVE":
                    case "X-MOVE":
                        CopyMove(tag, rest, true, true);
                        return;
                    case "EXPUNGE":
                        Expunge(tag, rest, true);
                        return;
                    default:
                        Bad(tag, "Unknown UID command");
                        return;
                }
            }
            switch (name)
            {
                case "SELECT":
                case "EXAMINE":
                    Select(tag, args, name == "EXAMINE");
                    break;
                case "CREATE":
                    Create(tag, args);
                    break;
                case "DELETE":
                    Delete(tag, args);
                    break;
                case "RENAME":
                    Rename(tag, args);
                    break;
                case "SUBSCRIBE":
                case "UNSUBSCRIBE":
                    Subscribe(tag, args, name == "SUBSCRIBE");
                    break;
                case "LIST":
                case "XLIST":
                case "LSUB":
                    List(tag, args, name);
                    break;
                case "STATUS":
                    Status(tag, args);
                    break;
                case "APPEND":
                    Append(tag, args);
                    break;
                case "FETCH":
                    Fetch(tag, args, false);
                    break;
                case "STORE":
                    StoreFlags(tag, args, false);
                    break;
                case "COPY":
                    CopyMove(tag, args, false, false);
                    break;
                case "MOVE":
                case "X-MOVE":
                    CopyMove(tag, args, false, true);
                    break;
                case "EXPUNGE":
                    Expunge(tag, args, false);
                    break;
                case "CLOSE":
                case "UNSELECT":
                    Close(tag, name == "CLOSE");
                    break;
                case "GETACL":
                    GetAcl(tag, args);
                    break;
                case "SETACL":
                case "DELETEACL":
                    SetAcl(tag, args, name == "DELETEACL");
                    break;
                case "MYRIGHTS":
                    MyRights(tag, args);
                    break;
                case "LISTRIGHTS":
                    Send("* LISTRIGHTS " + ImapParser.Quote(Arg(args, 0)) + " " + ImapParser.Quote(Arg(args, 1)) + " \"\" l r s w i p k x t e a");
                    Ok(tag, "LISTRIGHTS completed");
                    break;
                case "GETQUOTA":
                case "GETQUOTAROOT":
                    Quota(tag, args, name == "GETQUOTAROOT");
                    break;
                case "GETMETADATA":
                    GetMetadata(tag, args);
                    break;
                case "SETMETADATA":
                    SetMetadata(tag, args);
                    break;
                case "NAMESPACE":
                    Send("* NAMESPACE ((\"\" \"/\")) ((\"~\" \"/\")) NIL");
                    Ok(tag, "NAMESPACE completed");
                    break;
                case "ENABLE":
                    Send("* ENABLED" + string.Concat(args.Select(ImapParser.Text).Where(c => c != null && (c.ToUpperInvariant() == "CONDSTORE" || c.ToUpperInvariant() == "QRESYNC")).Select(c => " " + c.ToUpperInvariant())));
                    Ok(tag, "ENABLE completed");
                    break;
                case "X-ZALTAVEX-SERVER":
                    ServerVersion(tag, args);
                    break;
                case "X-ZALTAVEX-PRIVATEBUSY":
                    Ok(tag, "Private busy enabled");
                    break;
                case "X-ZALTAVEX-PROVISIONS":
                    Provisions(tag);
                    break;
                case "X-ZALTAVEX-DIAL":
                    Dial(tag, args);
                    break;
                default:
                    Bad(tag, "Unknown command " + name);
                    break;
            }
        }

        #endregion

        #region Authentication and the X-ZALTAVEX commands

        private bool RequireUser(string tag)
        {
            if (m_user == null)
            {
                Bad(tag, "Authenticate first");
                return false;
            }
            return true;
        }

        private void Login(string tag, List<object> args)
        {
            lock (m_store.Sync)
            {
                Account account = m_store.Authenticate(Arg(args, 0), Arg(args, 1));
                if (account == null)
                {
                    No(tag, "[AUTHENTICATIONFAILED] Invalid user name or password");
                    return;
                }
                m_user = account;
            }
            Ok(tag, "LOGIN completed");
        }

        private void Authenticate(string tag, List<object> args)
        {
            string mechanism = Arg(args, 0).ToUpperInvariant();
            string initial = args.Count > 1 ? ImapParser.Text(args[1]) : null;
            string login = null;
            string password = null;
            Account account = null;
            if (mechanism == "CRAM-MD5")
            {
                string challenge = Store.NewChallenge();
                string answer = Challenge(Convert.ToBase64String(Encoding.ASCII.GetBytes(challenge)));
                if (answer == null)
                {
                    Bad(tag, "Authentication cancelled");
                    return;
                }
                lock (m_store.Sync)
                {
                    account = m_store.CheckCramMd5(challenge, answer);
                }
            }
            else if (mechanism == "LOGIN")
            {
                login = initial != null ? Decode(initial) : Challenge("VXNlcm5hbWU6");
                password = login == null ? null : Challenge("UGFzc3dvcmQ6");
                if (password == null)
                {
                    Bad(tag, "Authentication cancelled");
                    return;
                }
            }
            else if (mechanism == "PLAIN")
            {
                string answer = initial != null ? Decode(initial) : Challenge(string.Empty);
                string[] parts = answer == null ? null : answer.Split('\0');
                if (parts == null || parts.Length != 3)
                {
                    Bad(tag, "Malformed PLAIN response");
                    return;
                }
                login = parts[1];
                password = parts[2];
            }
            else
            {
                No(tag, "Unsupported authentication mechanism");
                return;
            }
            if (login != null)
            {
                lock (m_store.Sync)
                {
                    account = m_store.Authenticate(login, password);
                }
            }
            if (account == null)
            {
                No(tag, "[AUTHENTICATIONFAILED] Authentication failed");
                return;
            }
            m_user = account;
            Ok(tag, "AUTHENTICATE completed");
        }

        /// <summary>
        /// Sends "+ challenge" and returns the decoded answer; null when the client cancels.
        /// </summary>
        private string Challenge(string base64Challenge)
        {
            Send("+ " + base64Challenge);
            Flush();
            string line = m_conn.ReadLine();
            if (line == null)
            {
                throw new IOException("connection closed");
            }
            if (line.Trim() == "*")
            {
                return null;
            }
            return Decode(line);
        }

        private static string Decode(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64.Trim()));
            }
            catch (FormatException)
            {
                throw new ArgumentException("Invalid base64 data");
            }
        }

        private void ChangePassword(string tag)
        {
            Send("+ Send the old and the new password");
            Flush();
            string line = m_conn.ReadLine();
            if (line == null)
            {
                throw new IOException("connection closed");
            }
            string[] parts = line.Trim().Split(' ');
            if (parts.Length != 2)
            {
                Bad(tag, "Expected: base64(old) base64(new)");
                return;
            }
            string oldPassword = Decode(parts[0]);
            string newPassword = Decode(parts[1]);
            lock (m_store.Sync)
            {
                if (oldPassword != m_user.Password)
                {
                    No(tag, "The old password does not match");
                    return;
                }
                if (newPassword.Length == 0)
                {
                    No(tag, "The new password is empty");
                    return;
                }
                if (BreaksPolicy(m_user.PasswordExpired, newPassword))
                {
                    No(tag, "The new password does not meet the password policy");
                    return;
                }
                m_user.Password = newPassword;
                m_user.PasswordChanged = true;
                m_store.Save(m_user);
            }
            Ok(tag, "Password changed");
        }

        /// <summary>
        /// Whether a new password has fewer characters of a kind than the PASSWORDEXPIRED policy ("length=8&numeric=1&...") asks.
        /// </summary>
        private static bool BreaksPolicy(string policy, string password)
        {
            return Regex.Matches(policy ?? string.Empty, "([^&=]+)=([0-9]+)").Cast<Match>().Any(p => PolicyKinds.ContainsKey(p.Groups[1].Value)
                && password.Count(PolicyKinds[p.Groups[1].Value]) < int.Parse(p.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        private void ServerVersion(string tag, List<object> args)
        {
            // The client forgets the version on every untagged line it reads, so the version line comes last.
            if (!string.IsNullOrEmpty(m_info.UpdateVersion))
            {
                Send("* UPDATE (" + m_info.UpdateVersion + ")");
            }
            if (!string.IsNullOrEmpty(m_info.UpdateUrl))
            {
                Send("* UPDATEURL (" + m_info.UpdateUrl + ")");
            }
            Send("* SERVERYEAR (" + (m_info.ServerDate ?? DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) + ")");
            if (!string.IsNullOrEmpty(m_user.PasswordExpired) && !m_user.PasswordChanged)
            {
                Send("* PASSWORDEXPIRED (" + m_user.PasswordExpired + ")");
            }
            Send("* VERSION (" + m_info.Protocol + ")");
            Send("* " + m_info.Version);
            Ok(tag, "X-ZALTAVEX-SERVER completed");
        }

        private void Provisions(string tag)
        {
            foreach (string[] p in m_info.Provisions)
            {
                Send("* PROVISION name=" + Uri.EscapeDataString(p[0]) + "&value=" + Uri.EscapeDataString(p[3])
                    + "&type=" + Uri.EscapeDataString(p[1]) + "&timestamp=" + Uri.EscapeDataString(p[2]));
            }
            Ok(tag, "X-ZALTAVEX-PROVISIONS completed");
        }

        private void Dial(string tag, List<object> args)
        {
            string number = Decode(Arg(args, 0));
            string address = args.Count > 1 ? Decode(Arg(args, 1)) : null;
            m_store.RecordDial(m_user, number, address);
            Ok(tag, "Dialing " + number);
        }

        #endregion

        #region Folders

        private void Select(string tag, List<object> args, bool readOnly)
        {
            m_selected = null;
            m_view = new List<long>();
            string path = Arg(args, 0);
            MailFolder folder = m_store.FindFolder(m_user, path);
            if (folder == null || !m_store.Can(m_user, folder, 'r'))
            {
                No(tag, "Mailbox does not exist or is not readable");
                return;
            }
            m_selected = folder;
            m_readOnly = readOnly;
            m_view = folder.Messages.Select(m => m.Uid).ToList();
            int recent = folder.Messages.Count(m => m.Recent);
            if (!readOnly && recent > 0)
            {
                folder.Messages.ForEach(m => m.Recent = false);
                m_store.Save(folder.Owner);
            }
            List<string> flags = new List<string> { "\\Answered", "\\Flagged", "\\Deleted", "\\Seen", "\\Draft", "$Forwarded", "$Completed" };
            foreach (Message m in folder.Messages)
            {
                foreach (string flag in m.Flags)
                {
                    if (!flags.Exists(f => string.Equals(f, flag, StringComparison.OrdinalIgnoreCase)))
                    {
                        flags.Add(flag);
                    }
                }
            }
            Send("* FLAGS (" + string.Join(" ", flags) + ")");
            Send("* OK [PERMANENTFLAGS (" + string.Join(" ", flags) + " \\*)] Flags permitted");
            Send("* " + m_view.Count + " EXISTS");
            Send("* " + recent + " RECENT");
            int firstUnseen = folder.Messages.FindIndex(m => !m.HasFlag("\\Seen"));
            if (firstUnseen >= 0)
            {
                Send("* OK [UNSEEN " + (firstUnseen + 1) + "] First unseen");
            }
            Send("* OK [UIDVALIDITY " + folder.UidValidity + "] UIDs valid");
            Send("* OK [UIDNEXT " + folder.UidNext + "] Predicted next UID");
            Send("* OK [HIGHESTMODSEQ " + folder.HighestModSeq + "] Highest");
            Ok(tag, (readOnly ? "[READ-ONLY] EXAMINE" : "[READ-WRITE] SELECT") + " completed");
        }

        private void Create(string tag, List<object> args)
        {
            string path = Arg(args, 0);
            string type = string.Empty;
            if (args.Count > 1 && args[1] is List<object> options)
            {
                for (int i = 0; i + 1 < options.Count; i += 2)
                {
                    if (string.Equals(ImapParser.Text(options[i]), "USE", StringComparison.OrdinalIgnoreCase) && options[i + 1] is List<object> uses && uses.Count > 0)
                    {
                        type = ImapParser.Text(uses[0]);
                    }
                }
            }
            Account owner;
            string local = m_store.Resolve(m_user, path, out owner);
            if (owner == null || local.Length == 0)
            {
                No(tag, "Invalid mailbox name");
                return;
            }
            if (owner.FindFolder(local) != null)
            {
                No(tag, "[ALREADYEXISTS] Mailbox already exists");
                return;
            }
            if (owner != m_user)
            {
                MailFolder parent = m_store.Ancestor(owner, local);
                if (parent == null || !m_store.Can(m_user, parent, 'k'))
                {
                    No(tag, "[NOPERM] Permission denied");
                    return;
                }
            }
            m_store.CreateFolder(owner, local, type);
            m_store.Save(owner);
            Ok(tag, "CREATE completed");
        }

        private void Delete(string tag, List<object> args)
        {
            MailFolder folder = m_store.FindFolder(m_user, Arg(args, 0));
            if (folder == null)
            {
                No(tag, "[NONEXISTENT] Mailbox does not exist");
                return;
            }
            if (folder.Name == "INBOX")
            {
                No(tag, "INBOX cannot be deleted");
                return;
            }
            if (!m_store.Can(m_user, folder, 'x'))
            {
                No(tag, "[NOPERM] Permission denied");
                return;
            }
            if (m_selected != null && m_store.Subtree(folder).Contains(m_selected))
            {
                m_selected = null;
            }
            m_store.DeleteFolder(folder);
            m_store.Save(folder.Owner);
            Ok(tag, "DELETE completed");
        }

        private void Rename(string tag, List<object> args)
        {
            string oldPath = Arg(args, 0);
            string newPath = Arg(args, 1);
            string folderId = args.Count > 2 ? ImapParser.Text(args[2]) : null;
            MailFolder folder = m_store.FindFolder(m_user, oldPath);
            if (folder == null && !string.IsNullOrEmpty(folderId))
            {
                folder = m_user.FindFolderById(folderId);
            }
            if (folder == null)
            {
                No(tag, "[NONEXISTENT] Mailbox does not exist");
                return;
            }
            Account owner;
            string newLocal = m_store.Resolve(m_user, newPath, out owner);
            if (owner != folder.Owner || string.IsNullOrEmpty(newLocal))
            {
                No(tag, "Cannot rename to another account");
                return;
            }
            if (folder.Name == "INBOX" || newLocal.StartsWith(folder.Name + "/", StringComparison.Ordinal))
            {
                No(tag, "Cannot rename this mailbox there");
                return;
            }
            if (!m_store.Can(m_user, folder, 'x'))
            {
                No(tag, "[NOPERM] Permission denied");
                return;
            }
            if (newLocal == folder.Name)
            {
                Ok(tag, "RENAME completed");
                return;
            }
            if (owner.FindFolder(newLocal) != null)
            {
                No(tag, "[ALREADYEXISTS] Mailbox already exists");
                return;
            }
            string oldName = folder.Name;
            foreach (MailFolder f in m_store.Subtree(folder))
            {
                f.Name = newLocal + f.Name.Substring(oldName.Length);
            }
            string parent = MailFolder.ParentOf(newLocal);
            if (parent != null && owner.FindFolder(parent) == null)
            {
                m_store.CreateFolder(owner, parent, string.Empty);
            }
            m_store.Save(owner);
            Ok(tag, "RENAME completed");
        }

        private void Subscribe(string tag, List<object> args, bool subscribe)
        {
            string path = Arg(args, 0);
            string entry;
            if (path.StartsWith("~"))
            {
                Account owner;
                string local = m_store.Resolve(m_user, path, out owner);
                if (owner == null)
                {
                    No(tag, "No such user");
                    return;
                }
                if (local.Length > 0 && owner.FindFolder(local) == null && subscribe)
                {
                    No(tag, "[NONEXISTENT] No such folder");
                    return;
                }
                entry = "~" + owner.Email + (local.Length > 0 ? "/" + local : string.Empty);
            }
            else
            {
                entry = Account.NormalizeName(path);
            }
            m_store.Subscribe(m_user, entry, subscribe);
            Ok(tag, (subscribe ? "SUBSCRIBE" : "UNSUBSCRIBE") + " completed");
        }

        private class ListEntry
        {
            public string Path { get; set; }

            public MailFolder Folder { get; set; }

            public Account Owner { get; set; }

            public bool NoSelect { get; set; }

            public bool HasChildren { get; set; }
        }

        private void List(string tag, List<object> args, string kind)
        {
            if (kind == "LIST" && args.Count == 1 && (Arg(args, 0)).StartsWith("~@@"))
            {
                Contacts(tag, Arg(args, 0).Substring(3).ToUpperInvariant());
                return;
            }
            string reference = Arg(args, 0);
            string pattern = Arg(args, 1);
            if (pattern.Length == 0 && kind != "LSUB")
            {
                Send("* " + kind + " (\\Noselect) \"/\" \"\"");
                Ok(tag, kind + " completed");
                return;
            }
            Regex matcher = PatternRegex(reference + pattern);
            if (kind == "LSUB")
            {
                List<ListEntry> tree = BuildTree();
                foreach (string sub in m_user.Subscriptions.Where(s => matcher.IsMatch(s)))
                {
                    // CmdLsub's regex needs at least one attribute.
                    ListEntry entry = tree.Find(e => string.Equals(e.Path, sub, StringComparison.OrdinalIgnoreCase));
                    string attribute = entry == null || entry.NoSelect ? "\\Noselect" : entry.HasChildren ? "\\HasChildren" : "\\HasNoChildren";
                    Send("* LSUB (" + attribute + ") \"/\" " + ImapParser.Quote(sub));
                }
                Ok(tag, "LSUB completed");
                return;
            }
            foreach (ListEntry entry in BuildTree().Where(e => matcher.IsMatch(e.Path)))
            {
                List<string> attributes = new List<string>();
                if (entry.NoSelect)
                {
                    attributes.Add("\\Noselect");
                }
                attributes.Add(entry.HasChildren ? "\\HasChildren" : "\\HasNoChildren");
                string type = entry.Folder == null ? string.Empty : entry.Folder.Type;
                if (kind == "XLIST")
                {
                    if (type.Length > 0 && entry.Owner == m_user && entry.Folder.IsDefault)
                    {
                        attributes.Add("\\Default");
                    }
                    if (type.Length > 0)
                    {
                        attributes.Add("\\" + type);
                    }
                    if (entry.Owner != m_user && m_user.Subscriptions.Contains(entry.Path, StringComparer.OrdinalIgnoreCase))
                    {
                        attributes.Add("\\Link");
                    }
                    string rights = entry.Folder == null ? "iaclLookup" : Store.RightsWords(m_store.Rights(m_user, entry.Folder));
                    Send("* XLIST (" + string.Join(" ", attributes) + ") \"/\" " + ImapParser.Quote(entry.Path)
                        + " (FOLDERID " + ImapParser.Quote(entry.Folder == null ? entry.Owner.RootId : entry.Folder.Id)
                        + " OWNER " + ImapParser.Quote(entry.Owner.Email)
                        + " SHARETYPE " + ImapParser.Quote(entry.Owner != m_user ? "Shared" : entry.Folder != null && entry.Folder.Name == m_user.ProtocolHandler ? "ProtocolHandler" : "Personal")
                        + " RIGHTS (" + rights + ")"
                        + " SPECIALFLAGS " + (entry.Folder == null ? 0 : entry.Folder.SpecialFlags) + ")");
                }
                else
                {
                    string special = type == "drafts" ? "\\Drafts" : type == "sent" ? "\\Sent" : type == "trash" ? "\\Trash" : type == "spam" ? "\\Junk" : null;
                    if (special != null && entry.Owner == m_user)
                    {
                        attributes.Add(special);
                    }
                    Send("* LIST (" + string.Join(" ", attributes) + ") \"/\" " + ImapParser.Quote(entry.Path));
                }
            }
            Ok(tag, kind + " completed");
        }

        /// <summary>
        /// The user's folders, then "~owner" and the folders of other users that the user sees.
        /// </summary>
        private List<ListEntry> BuildTree()
        {
            List<ListEntry> entries = new List<ListEntry>();
            foreach (MailFolder f in m_user.Folders.OrderBy(f => f.Name == "INBOX" ? 0 : 1).ThenBy(f => f.Name, StringComparer.Ordinal))
            {
                entries.Add(new ListEntry { Path = f.Name, Folder = f, Owner = m_user });
            }
            foreach (Account other in m_store.Accounts.Where(a => a != m_user).OrderBy(a => a.Email, StringComparer.OrdinalIgnoreCase))
            {
                List<MailFolder> visible = other.Folders.Where(f => m_store.IsVisibleShared(m_user, f)).ToList();
                if (visible.Count == 0)
                {
                    continue;
                }
                string root = "~" + other.Email;
                entries.Add(new ListEntry { Path = root, Owner = other, NoSelect = true });
                SortedSet<string> names = new SortedSet<string>(StringComparer.Ordinal);
                foreach (MailFolder f in visible)
                {
                    for (string name = f.Name; name != null; name = MailFolder.ParentOf(name))
                    {
                        names.Add(name);
                    }
                }
                foreach (string name in names)
                {
                    MailFolder f = other.FindFolder(name);
                    if (f != null)
                    {
                        entries.Add(new ListEntry { Path = root + "/" + name, Folder = f, Owner = other, NoSelect = !visible.Contains(f) });
                    }
                }
            }
            foreach (ListEntry entry in entries)
            {
                entry.HasChildren = entries.Exists(e => e.Path.StartsWith(entry.Path + "/", StringComparison.Ordinal));
            }
            return entries;
        }

        private static Regex PatternRegex(string pattern)
        {
            if (pattern.StartsWith("inbox", StringComparison.OrdinalIgnoreCase) && (pattern.Length == 5 || "/*%".IndexOf(pattern[5]) >= 0))
            {
                pattern = "INBOX" + pattern.Substring(5);
            }
            StringBuilder sb = new StringBuilder("^");
            foreach (char c in pattern)
            {
                sb.Append(c == '*' ? ".*" : c == '%' ? "[^/]*" : Regex.Escape(c.ToString()));
            }
            return new Regex(sb.Append('$').ToString());
        }

        private void Contacts(string tag, string which)
        {
            IEnumerable<Account> contacts;
            if (which == "SUBSCRIBEDCONTACTS")
            {
                contacts = m_user.Subscriptions.Where(s => s.StartsWith("~"))
                    .Select(s => m_store.Find(s.Substring(1).Split('/')[0])).Where(a => a != null && a != m_user).Distinct();
            }
            else if (which == "SUGGESTEDCONTACTS")
            {
                contacts = m_store.Accounts.Where(a => a != m_user).OrderBy(a => a.Email, StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                Bad(tag, "Unknown contact list");
                return;
            }
            foreach (Account contact in contacts)
            {
                string id = contact.Email + (string.IsNullOrEmpty(contact.Name) ? string.Empty : "/" + Convert.ToBase64String(Encoding.UTF8.GetBytes(contact.Name)));
                Send("* LIST () \"/\" " + ImapParser.Quote(id));
            }
            Ok(tag, "LIST completed");
        }

        private void Status(string tag, List<object> args)
        {
            string path = Arg(args, 0);
            MailFolder folder = m_store.FindFolder(m_user, path);
            if (folder == null || !m_store.Can(m_user, folder, 'r'))
            {
                No(tag, "[NONEXISTENT] Mailbox does not exist");
                return;
            }
            List<object> items = args.Count > 1 ? args[1] as List<object> : null;
            if (items == null)
            {
                throw new ArgumentException("Missing status items");
            }
            List<string> values = new List<string>();
            foreach (object item in items)
            {
                string name = (ImapParser.Text(item) ?? string.Empty).ToUpperInvariant();
                switch (name)
                {
                    case "MESSAGES":
                        values.Add("MESSAGES " + folder.Messages.Count);
                        break;
                    case "RECENT":
                        values.Add("RECENT " + folder.Messages.Count(m => m.Recent));
                        break;
                    case "UIDNEXT":
                        values.Add("UIDNEXT " + folder.UidNext);
                        break;
                    case "UIDVALIDITY":
                        values.Add("UIDVALIDITY " + folder.UidValidity);
                        break;
                    case "UNSEEN":
                        values.Add("UNSEEN " + folder.Messages.Count(m => !m.HasFlag("\\Seen")));
                        break;
                    case "HIGHESTMODSEQ":
                        values.Add("HIGHESTMODSEQ " + folder.HighestModSeq);
                        break;
                    default:
                        throw new ArgumentException("Unknown status item " + name);
                }
            }
            Send("* STATUS " + ImapParser.Quote(path) + " (" + string.Join(" ", values) + ")");
            Ok(tag, "STATUS completed");
        }

        #endregion

        #region Items

        private void Append(string tag, List<object> args)
        {
            string path = Arg(args, 0);
            byte[] data = args.Count > 1 ? args[args.Count - 1] as byte[] : null;
            if (data == null)
            {
                throw new ArgumentException("APPEND needs a literal");
            }
            List<string> flags = new List<string>();
            DateTime? date = null;
            long origUid = 0;
            string origGwId = null;
            bool matchUid = false;
            for (int i = 1; i < args.Count - 1; i++)
            {
                if (args[i] is List<object> list)
                {
                    flags.AddRange(list.Select(ImapParser.Text).Where(f => f != null));
                    continue;
                }
                string text = ImapParser.Text(args[i]) ?? string.Empty;
                DateTime parsed;
                if (ImapParser.TryParseDate(text, out parsed))
                {
                    date = parsed;
                }
                else if (text.StartsWith("ORIGUID=", StringComparison.OrdinalIgnoreCase))
                {
                    long.TryParse(text.Substring(8), out origUid);
                }
                else if (text.StartsWith("ORIGIWFILEID=", StringComparison.OrdinalIgnoreCase))
                {
                    origGwId = text.Substring(13);
                }
                else if (string.Equals(text, "MATCHUID", StringComparison.OrdinalIgnoreCase))
                {
                    matchUid = true;
                }
                else if (!text.StartsWith("IWVERSIT=", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Unknown APPEND argument " + text);
                }
            }
            MailFolder folder = m_store.FindFolder(m_user, path);
            if (folder == null)
            {
                No(tag, "[TRYCREATE] Mailbox does not exist");
                return;
            }
            if (!m_store.Can(m_user, folder, 'i'))
            {
                No(tag, "[NOPERM] Permission denied");
                return;
            }
            Account owner = folder.Owner;
            if (owner.QuotaKb > 0 && m_store.UsedKb(owner) + (data.Length + 1023) / 1024 > owner.QuotaKb)
            {
                No(tag, "[OVERQUOTA REASON=1015] Mailbox quota exceeded");
                return;
            }
            Message old = null;
            if (origUid > 0)
            {
                old = folder.Find(origUid);
            }
            else if (!string.IsNullOrEmpty(origGwId))
            {
                old = folder.Messages.Find(m => m.GwId == origGwId);
            }
            else if (matchUid)
            {
                Message probe = new Message();
                ItemInfo.Analyze(data, probe);
                if (probe.ImipUid.Length > 0)
                {
                    old = folder.Messages.Find(m => m.ImipUid == probe.ImipUid);
                }
            }
            string creator = old != null ? old.Creator : m_user.Email;
            Message message = m_store.AddMessage(folder, data, flags, date, creator, old?.GwId);
            if (old != null)
            {
                m_store.Remove(folder, old, m_store.NextModSeq(), true);
            }
            m_store.Save(owner);
            Ok(tag, "[APPENDUID " + folder.UidValidity + " " + message.Uid + " " + message.GwId + "] APPEND completed");
        }

        private void Fetch(string tag, List<object> args, bool byUid)
        {
            if (!RequireSelected(tag))
            {
                return;
            }
            string set = Arg(args, 0);
            if (args.Count < 2)
            {
                throw new ArgumentException("Missing fetch items");
            }
            List<string> items = new List<string>();
            foreach (object item in args[1] is List<object> list ? list : new List<object> { args[1] })
            {
                string name = ImapParser.Text(item) ?? throw new ArgumentException("Invalid fetch item");
                switch (name.ToUpperInvariant())
                {
                    case "FAST":
                        items.AddRange(new[] { "FLAGS", "INTERNALDATE", "RFC822.SIZE" });
                        break;
                    default:
                        items.Add(name);
                        break;
                }
            }
            foreach (string item in items)
            {
                CheckFetchItem(item);
            }
            long changedSince = -1;
            bool vanished = false;
            if (args.Count > 2 && args[2] is List<object> modifiers)
            {
                for (int i = 0; i < modifiers.Count; i++)
                {
                    string modifier = (ImapParser.Text(modifiers[i]) ?? string.Empty).ToUpperInvariant();
                    if (modifier == "CHANGEDSINCE" && i + 1 < modifiers.Count && long.TryParse(ImapParser.Text(modifiers[i + 1]), out changedSince))
                    {
                        i++;
                    }
                    else if (modifier == "VANISHED")
                    {
                        vanished = true;
                    }
                    else
                    {
                        throw new ArgumentException("Unknown fetch modifier " + modifier);
                    }
                }
            }
            SyncView();
            List<KeyValuePair<long, long>> ranges = ParseViewSet(set, byUid);
            if (vanished && changedSince > 0)
            {
                List<long> gone = m_selected.Gone.Where(g => g.Value > changedSince && (!byUid || ImapParser.InSet(ranges, g.Key))).Select(g => g.Key).Distinct().ToList();
                if (gone.Count > 0)
                {
                    Send("* VANISHED (EARLIER) " + ImapParser.FormatSet(gone));
                }
            }
            bool dirty = false;
            for (int i = 0; i < m_view.Count; i++)
            {
                Message message = m_selected.Find(m_view[i]);
                if (message == null || !ImapParser.InSet(ranges, byUid ? message.Uid : i + 1) || (changedSince >= 0 && message.ModSeq <= changedSince))
                {
                    continue;
                }
                dirty |= WriteFetch(i + 1, message, items, byUid, changedSince >= 0);
            }
            if (dirty)
            {
                m_store.Save(m_selected.Owner);
            }
            Ok(tag, (byUid ? "UID " : string.Empty) + "FETCH completed");
        }

        private static void CheckFetchItem(string item)
        {
            string upper = item.ToUpperInvariant();
            switch (upper)
            {
                case "UID":
                case "FLAGS":
                case "RFC822.SIZE":
                case "INTERNALDATE":
                case "MODSEQ":
                case "IWFILEID":
                case "IMIPUID":
                case "IMIPSEQUENCE":
                case "ZALTAVEXFLAGS":
                case "IWUSERISCREATOR":
                case "RFC822":
                case "RFC822.HEADER":
                case "RFC822.TEXT":
                    return;
            }
            if (upper.StartsWith("IWFULLDOWNLOAD=") || upper.StartsWith("IWVERSIT"))
            {
                return;
            }
            Match match = RgxBodySection.Match(item);
            if (match.Success)
            {
                string section = match.Groups[2].Value.ToUpperInvariant();
                if (section == string.Empty || section == "HEADER" || section == "TEXT" || section.StartsWith("HEADER.FIELDS"))
                {
                    return;
                }
            }
            throw new ArgumentException("Unknown fetch item " + item);
        }

        /// <summary>
        /// Writes one "* n FETCH (...)" response: plain items first (UID first in UID FETCH), literals last.
        /// Returns true when it set \Seen.
        /// </summary>
        private bool WriteFetch(int seq, Message message, List<string> items, bool byUid, bool withModSeq)
        {
            bool changed = false;
            bool setsSeen = items.Exists(i =>
            {
                string u = i.ToUpperInvariant();
                return u == "RFC822" || u == "RFC822.TEXT" || (u.StartsWith("BODY[") && !u.StartsWith("BODY.PEEK"));
            });
            bool flagsSent = false;
            if (setsSeen && !m_readOnly && !message.HasFlag("\\Seen"))
            {
                message.Flags.Add("\\Seen");
                m_store.Touch(m_selected, message);
                changed = true;
            }
            List<string> parts = new List<string>();
            List<KeyValuePair<string, byte[]>> literals = new List<KeyValuePair<string, byte[]>>();
            byte[] content = null;
            if (byUid)
            {
                parts.Add("UID " + message.Uid);
            }
            foreach (string item in items)
            {
                string upper = item.ToUpperInvariant();
                switch (upper)
                {
                    case "UID":
                        if (!byUid)
                        {
                            parts.Add("UID " + message.Uid);
                        }
                        continue;
                    case "FLAGS":
                        parts.Add("FLAGS (" + string.Join(" ", message.Flags) + ")");
                        flagsSent = true;
                        continue;
                    case "RFC822.SIZE":
                        parts.Add("RFC822.SIZE " + message.Size);
                        continue;
                    case "INTERNALDATE":
                        parts.Add("INTERNALDATE \"" + ImapParser.FormatDate(message.InternalDate) + "\"");
                        continue;
                    case "MODSEQ":
                        parts.Add("MODSEQ (" + message.ModSeq + ")");
                        withModSeq = false;
                        continue;
                    case "IWFILEID":
                        parts.Add("IWFILEID " + message.GwId);
                        continue;
                    case "IMIPUID":
                        parts.Add("IMIPUID " + ImapParser.Quote(message.ImipUid));
                        continue;
                    case "IMIPSEQUENCE":
                        parts.Add("IMIPSEQUENCE " + message.ImipSequence);
                        continue;
                    case "ZALTAVEXFLAGS":
                        parts.Add("ZALTAVEXFLAGS " + message.ZFlags);
                        continue;
                    case "IWUSERISCREATOR":
                        parts.Add("IWUSERISCREATOR " + (string.Equals(message.Creator, m_user.Email, StringComparison.OrdinalIgnoreCase) ? 1 : 0));
                        continue;
                }
                if (upper.StartsWith("IWFULLDOWNLOAD="))
                {
                    parts.Add("IWFULLDOWNLOAD " + (IsFullDownload(message, item.Substring(15)) ? 1 : 0));
                    continue;
                }
                content = content ?? m_store.ReadContent(message);
                if (upper.StartsWith("IWVERSIT"))
                {
                    literals.Add(new KeyValuePair<string, byte[]>("IWVERSIT", content));
                }
                else if (upper == "RFC822")
                {
                    literals.Add(new KeyValuePair<string, byte[]>("RFC822", content));
                }
                else if (upper == "RFC822.HEADER")
                {
                    literals.Add(new KeyValuePair<string, byte[]>("RFC822.HEADER", Header(content)));
                }
                else if (upper == "RFC822.TEXT")
                {
                    literals.Add(new KeyValuePair<string, byte[]>("RFC822.TEXT", Text(content)));
                }
                else
                {
                    Match match = RgxBodySection.Match(item);
                    string section = match.Groups[2].Value;
                    string upperSection = section.ToUpperInvariant();
                    byte[] data = upperSection == "HEADER" ? Header(content)
                        : upperSection == "TEXT" ? Text(content)
                        : upperSection.StartsWith("HEADER.FIELDS") ? HeaderFields(content, section)
                        : content;
                    string name = "BODY[" + section + "]";
                    if (match.Groups[3].Success)
                    {
                        long offset = long.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
                        long length = match.Groups[4].Success ? long.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture) : long.MaxValue;
                        long start = Math.Min(offset, data.Length);
                        long count = Math.Min(length, data.Length - start);
                        byte[] slice = new byte[count];
                        Array.Copy(data, start, slice, 0, count);
                        data = slice;
                        name += "<" + offset + ">";
                    }
                    literals.Add(new KeyValuePair<string, byte[]>(name, data));
                }
            }
            if (changed && !flagsSent)
            {
                parts.Add("FLAGS (" + string.Join(" ", message.Flags) + ")");
            }
            if (withModSeq)
            {
                parts.Add("MODSEQ (" + message.ModSeq + ")");
            }
            StringBuilder line = new StringBuilder("* " + seq + " FETCH (" + string.Join(" ", parts));
            foreach (KeyValuePair<string, byte[]> literal in literals)
            {
                if (line.Length > 0 && line[line.Length - 1] != '(')
                {
                    line.Append(' ');
                }
                line.Append(literal.Key).Append(" {").Append(literal.Value.Length).Append("}\r\n");
                SendRaw(Encoding.UTF8.GetBytes(line.ToString()));
                SendRaw(literal.Value);
                line.Clear();
            }
            Send(line.Append(')').ToString());
            return changed;
        }

        /// <summary>
        /// IWFULLDOWNLOAD=limit,unixdate: 1 when the item is at most limit bytes and not older than the date.
        /// </summary>
        private static bool IsFullDownload(Message message, string argument)
        {
            string[] parts = argument.Split(',');
            long limit;
            long since = 0;
            if (!long.TryParse(parts[0], out limit) || (parts.Length > 1 && !long.TryParse(parts[1], out since)))
            {
                return false;
            }
            DateTime sinceDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(since);
            return message.Size <= limit && message.InternalDate >= sinceDate;
        }

        private static int HeaderLength(byte[] content)
        {
            for (int i = 0; i + 1 < content.Length; i++)
            {
                if (content[i] == '\n' && content[i + 1] == '\n')
                {
                    return i + 2;
                }
                if (i + 3 < content.Length && content[i] == '\r' && content[i + 1] == '\n' && content[i + 2] == '\r' && content[i + 3] == '\n')
                {
                    return i + 4;
                }
            }
            return content.Length;
        }

        private static byte[] Header(byte[] content)
        {
            byte[] header = new byte[HeaderLength(content)];
            Array.Copy(content, header, header.Length);
            return header;
        }

        private static byte[] Text(byte[] content)
        {
            int start = HeaderLength(content);
            byte[] text = new byte[content.Length - start];
            Array.Copy(content, start, text, 0, text.Length);
            return text;
        }

        private static byte[] HeaderFields(byte[] content, string section)
        {
            bool not = section.ToUpperInvariant().StartsWith("HEADER.FIELDS.NOT");
            int open = section.IndexOf('(');
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (open >= 0)
            {
                foreach (string name in section.Substring(open + 1).TrimEnd(')').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    names.Add(name.Trim('"'));
                }
            }
            string header = Encoding.UTF8.GetString(Header(content));
            StringBuilder result = new StringBuilder();
            bool keep = false;
            foreach (string raw in header.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] != ' ' && line[0] != '\t')
                {
                    int colon = line.IndexOf(':');
                    keep = colon > 0 && names.Contains(line.Substring(0, colon).Trim()) != not;
                }
                if (keep)
                {
                    result.Append(line).Append("\r\n");
                }
            }
            return Encoding.UTF8.GetBytes(result.Append("\r\n").ToString());
        }

        private void StoreFlags(string tag, List<object> args, bool byUid)
        {
            if (!RequireSelected(tag))
            {
                return;
            }
            string set = Arg(args, 0);
            int index = 1;
            long unchangedSince = -1;
            if (args.Count > 1 && args[1] is List<object> modifiers)
            {
                if (modifiers.Count == 2 && string.Equals(ImapParser.Text(modifiers[0]), "UNCHANGEDSINCE", StringComparison.OrdinalIgnoreCase))
                {
                    long.TryParse(ImapParser.Text(modifiers[1]), out unchangedSince);
                }
                index = 2;
            }
            string operation = Arg(args, index).ToUpperInvariant();
            bool silent = operation.EndsWith(".SILENT");
            string mode = operation.StartsWith("+") ? "+" : operation.StartsWith("-") ? "-" : string.Empty;
            if (operation.TrimStart('+', '-').Replace(".SILENT", string.Empty) != "FLAGS")
            {
                throw new ArgumentException("Expected FLAGS, +FLAGS or -FLAGS");
            }
            List<string> flags = new List<string>();
            for (int i = index + 1; i < args.Count; i++)
            {
                if (args[i] is List<object> list)
                {
                    flags.AddRange(list.Select(ImapParser.Text).Where(f => f != null));
                }
                else if (ImapParser.Text(args[i]) != null)
                {
                    flags.Add(ImapParser.Text(args[i]));
                }
            }
            flags.RemoveAll(f => string.Equals(f, "\\Recent", StringComparison.OrdinalIgnoreCase));
            if (m_readOnly)
            {
                No(tag, "Mailbox is read-only");
                return;
            }
            string rights = m_store.Rights(m_user, m_selected);
            bool needsSeen = flags.Exists(f => string.Equals(f, "\\Seen", StringComparison.OrdinalIgnoreCase));
            bool needsDelete = flags.Exists(f => string.Equals(f, "\\Deleted", StringComparison.OrdinalIgnoreCase));
            bool needsWrite = flags.Exists(f => !string.Equals(f, "\\Seen", StringComparison.OrdinalIgnoreCase) && !string.Equals(f, "\\Deleted", StringComparison.OrdinalIgnoreCase)) || mode == string.Empty;
            if ((needsSeen && rights.IndexOf('s') < 0) || (needsDelete && rights.IndexOf('t') < 0) || (needsWrite && rights.IndexOf('w') < 0))
            {
                No(tag, "[NOPERM] Permission denied");
                return;
            }
            SyncView();
            List<KeyValuePair<long, long>> ranges = ParseViewSet(set, byUid);
            List<long> modified = new List<long>();
            bool dirty = false;
            for (int i = 0; i < m_view.Count; i++)
            {
                Message message = m_selected.Find(m_view[i]);
                if (message == null || !ImapParser.InSet(ranges, byUid ? message.Uid : i + 1))
                {
                    continue;
                }
                if (unchangedSince >= 0 && message.ModSeq > unchangedSince)
                {
                    modified.Add(byUid ? message.Uid : i + 1);
                    continue;
                }
                List<string> result = mode == string.Empty ? new List<string>() : new List<string>(message.Flags);
                if (mode == "-")
                {
                    result.RemoveAll(f => flags.Exists(g => string.Equals(f, g, StringComparison.OrdinalIgnoreCase)));
                }
                else
                {
                    foreach (string flag in flags)
                    {
                        if (!result.Exists(f => string.Equals(f, flag, StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Add(flag);
                        }
                    }
                }
                bool changed = result.Count != message.Flags.Count || result.Exists(f => !message.HasFlag(f));
                if (changed)
                {
                    message.Flags = result;
                    m_store.Touch(m_selected, message);
                    dirty = true;
                }
                if (!silent || (changed && unchangedSince >= 0))
                {
                    Send("* " + (i + 1) + " FETCH (" + (byUid ? "UID " + message.Uid + " " : string.Empty) + "FLAGS (" + string.Join(" ", message.Flags) + ") MODSEQ (" + message.ModSeq + "))");
                }
            }
            if (dirty)
            {
                m_store.Save(m_selected.Owner);
            }
            if (modified.Count > 0)
            {
                Ok(tag, "[MODIFIED " + ImapParser.FormatSet(modified) + "] Conditional STORE failed");
            }
            else
            {
                Ok(tag, "STORE completed");
            }
        }

        private void CopyMove(string tag, List<object> args, bool byUid, bool move)
        {
            if (!RequireSelected(tag))
            {
                return;
            }
            string set = Arg(args, 0);
            MailFolder target = m_store.FindFolder(m_user, Arg(args, 1));
            if (target == null)
            {
                No(tag, "[TRYCREATE] Mailbox does not exist");
                return;
            }
            if (!m_store.Can(m_user, target, 'i') || (move && (m_readOnly || !m_store.Can(m_user, m_selected, 't') || !m_store.Can(m_user, m_selected, 'e'))))
            {
                No(tag, "[NOPERM] Permission denied");
                return;
            }
            SyncView();
            List<KeyValuePair<long, long>> ranges = ParseViewSet(set, byUid);
            List<int> indexes = new List<int>();
            for (int i = 0; i < m_view.Count; i++)
            {
                Message message = m_selected.Find(m_view[i]);
                if (message != null && ImapParser.InSet(ranges, byUid ? message.Uid : i + 1))
                {
                    indexes.Add(i);
                }
            }
            Account owner = target.Owner;
            long size = indexes.Sum(i => m_selected.Find(m_view[i]).Size);
            if (owner.QuotaKb > 0 && (!move || owner != m_selected.Owner) && m_store.UsedKb(owner) + (size + 1023) / 1024 > owner.QuotaKb)
            {
                No(tag, "[OVERQUOTA REASON=1015] Mailbox quota exceeded");
                return;
            }
            List<long> sourceUids = new List<long>();
            List<long> targetUids = new List<long>();
            foreach (int i in indexes)
            {
                Message message = m_selected.Find(m_view[i]);
                Message copy = m_store.Transfer(m_selected, message, target, move);
                sourceUids.Add(message.Uid);
                targetUids.Add(copy.Uid);
            }
            if (move)
            {
                for (int k = indexes.Count - 1; k >= 0; k--)
                {
                    Send("* " + (indexes[k] + 1) + " EXPUNGE");
                    m_view.RemoveAt(indexes[k]);
                }
            }
            m_store.Save(m_selected.Owner);
            if (owner != m_selected.Owner)
            {
                m_store.Save(owner);
            }
            string command = (byUid ? "UID " : string.Empty) + (move ? "MOVE" : "COPY") + " completed";
            if (sourceUids.Count == 0)
            {
                Ok(tag, "No messages, " + command);
                return;
            }
            Ok(tag, "[COPYUID " + target.UidValidity + " " + string.Join(",", sourceUids) + " " + string.Join(",", targetUids) + "] " + command);
        }

        private void Expunge(string tag, List<object> args, bool byUid)
        {
            if (!RequireSelected(tag))
            {
                return;
            }
            if (m_readOnly || !m_store.Can(m_user, m_selected, 'e'))
            {
                No(tag, "[NOPERM] Permission denied");
                return;
            }
            SyncView();
            List<KeyValuePair<long, long>> ranges = null;
            if (byUid)
            {
                ranges = ParseViewSet(Arg(args, 0), true);
            }
            ExpungeDeleted(ranges, true);
            Ok(tag, "EXPUNGE completed");
        }

        private void ExpungeDeleted(List<KeyValuePair<long, long>> uidRanges, bool announce)
        {
            long modSeq = 0;
            for (int i = m_view.Count - 1; i >= 0; i--)
            {
                Message message = m_selected.Find(m_view[i]);
                if (message != null && message.HasFlag("\\Deleted") && (uidRanges == null || ImapParser.InSet(uidRanges, message.Uid)))
                {
                    modSeq = modSeq == 0 ? m_store.NextModSeq() : modSeq;
                    m_store.Remove(m_selected, message, modSeq, true);
                    if (announce)
                    {
                        Send("* " + (i + 1) + " EXPUNGE");
                    }
                    m_view.RemoveAt(i);
                }
            }
            if (modSeq != 0)
            {
                m_store.Save(m_selected.Owner);
            }
        }

        private void Close(string tag, bool expunge)
        {
            if (!RequireSelected(tag))
            {
                return;
            }
            if (expunge && !m_readOnly && m_store.Can(m_user, m_selected, 'e'))
            {
                ExpungeDeleted(null, false);
            }
            m_selected = null;
            m_view = new List<long>();
            Ok(tag, (expunge ? "CLOSE" : "UNSELECT") + " completed");
        }

        private bool RequireSelected(string tag)
        {
            if (m_selected != null && !m_store.IsAlive(m_selected))
            {
                m_selected = null;
            }
            if (m_selected == null)
            {
                Bad(tag, "No mailbox selected");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds items that arrived since the last look to the session's view and reports the new EXISTS count.
        /// Items expunged by other sessions stay in the view (skipped) until the next SELECT.
        /// </summary>
        private void SyncView()
        {
            if (m_selected == null || !m_store.IsAlive(m_selected))
            {
                return;
            }
            long last = LastUid;
            int before = m_view.Count;
            foreach (Message message in m_selected.Messages)
            {
                if (message.Uid > last)
                {
                    m_view.Add(message.Uid);
                }
            }
            if (m_view.Count != before)
            {
                Send("* " + m_view.Count + " EXISTS");
            }
        }

        #endregion

        #region ACL, quota and metadata

        private MailFolder AclFolder(string tag, string path, bool administer)
        {
            MailFolder folder = path == "." ? m_store.AccountRoot(m_user) : m_store.FindFolder(m_user, path);
            if (folder == null || !m_store.Can(m_user, folder, 'l'))
            {
                No(tag, "[NONEXISTENT] Mailbox does not exist");
                return null;
            }
            if (administer && !m_store.Can(m_user, folder, 'a'))
            {
                No(tag, "[NOPERM] Permission denied");
                return null;
            }
            return folder;
        }

        private void GetAcl(string tag, List<object> args)
        {
            string path = Arg(args, 0);
            MailFolder folder = AclFolder(tag, path, false);
            if (folder == null)
            {
                return;
            }
            // The client reads the right "8" as "the ACL is inherited from the parent folder".
            string inherited = m_store.IsAclInherited(folder) ? "8" : string.Empty;
            StringBuilder line = new StringBuilder("* ACL " + ImapParser.Quote(path) + " " + ImapParser.Quote(folder.Owner.Email) + " " + Store.AllRights + inherited);
            foreach (KeyValuePair<string, string> ace in m_store.EffectiveAcl(folder))
            {
                if (!string.Equals(ace.Key, folder.Owner.Email, StringComparison.OrdinalIgnoreCase) && ace.Value.Length > 0)
                {
                    line.Append(' ').Append(ImapParser.Quote(ace.Key)).Append(' ').Append(ace.Value).Append(inherited);
                }
            }
            Send(line.ToString());
            Ok(tag, "GETACL completed");
        }

        private void SetAcl(string tag, List<object> args, bool delete)
        {
            MailFolder folder = AclFolder(tag, Arg(args, 0), true);
            if (folder == null)
            {
                return;
            }
            string identifier = Arg(args, 1);
            string rights = delete ? string.Empty : Arg(args, 2);
            if (identifier == "@")
            {
                folder.Acl = m_store.Parent(folder) != null ? null : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            else if (!string.Equals(identifier, folder.Owner.Email, StringComparison.OrdinalIgnoreCase))
            {
                Dictionary<string, string> acl = m_store.OwnAcl(folder);
                string current;
                acl.TryGetValue(identifier, out current);
                current = current ?? string.Empty;
                string change = NormalizeRights(rights.TrimStart('+', '-'));
                string result = rights.StartsWith("+") ? current + change
                    : rights.StartsWith("-") ? new string(current.Where(c => change.IndexOf(c) < 0).ToArray())
                    : change;
                result = NormalizeRights(result);
                if (result.Length == 0)
                {
                    acl.Remove(identifier);
                }
                else
                {
                    acl[identifier] = result;
                }
            }
            m_store.Save(folder.Owner);
            Ok(tag, (delete ? "DELETEACL" : "SETACL") + " completed");
        }

        private static string NormalizeRights(string rights)
        {
            rights = rights.Replace("c", "k").Replace("d", "xte");
            return new string(Store.AllRights.Where(c => rights.IndexOf(c) >= 0).ToArray());
        }

        private void MyRights(string tag, List<object> args)
        {
            string path = Arg(args, 0);
            MailFolder folder = AclFolder(tag, path, false);
            if (folder == null)
            {
                return;
            }
            string rights = m_store.Rights(m_user, folder);
            Send("* MYRIGHTS " + ImapParser.Quote(path) + " " + rights);
            // The client parses MYRIGHTS from an ACL line with the iacl* words.
            Send("* ACL " + ImapParser.Quote(path) + " " + Store.RightsWords(rights));
            Ok(tag, "MYRIGHTS completed");
        }

        private void Quota(string tag, List<object> args, bool byMailbox)
        {
            string root = Arg(args, 0);
            if (byMailbox)
            {
                if (m_store.FindFolder(m_user, root) == null)
                {
                    No(tag, "[NONEXISTENT] Mailbox does not exist");
                    return;
                }
                Send("* QUOTAROOT " + ImapParser.Quote(root) + " \"\"");
            }
            else if (root.Length > 0)
            {
                No(tag, "No such quota root");
                return;
            }
            Send(m_user.QuotaKb > 0 ? "* QUOTA \"\" (STORAGE " + m_store.UsedKb(m_user) + " " + m_user.QuotaKb + ")" : "* QUOTA \"\" ()");
            Ok(tag, (byMailbox ? "GETQUOTAROOT" : "GETQUOTA") + " completed");
        }

        private void GetMetadata(string tag, List<object> args)
        {
            int index = args.Count > 0 && args[0] is List<object> ? 1 : 0;
            string path = Arg(args, index);
            if (args.Count <= index + 1)
            {
                throw new ArgumentException("Missing metadata entries");
            }
            List<string> entries = (args[index + 1] is List<object> list ? list : new List<object> { args[index + 1] })
                .Select(ImapParser.Text).Where(e => e != null).ToList();
            MailFolder folder = null;
            if (path.Length > 0)
            {
                folder = m_store.FindFolder(m_user, path);
                if (folder == null || !m_store.Can(m_user, folder, 'l'))
                {
                    No(tag, "[NONEXISTENT] Mailbox does not exist");
                    return;
                }
            }
            List<string> values = new List<string>();
            foreach (string entry in entries)
            {
                string value = folder == null ? AccountMeta(entry) : FolderMeta(folder, entry);
                if (value != null)
                {
                    values.Add(entry + " " + ImapParser.Quote(value));
                }
            }
            if (values.Count > 0)
            {
                Send("* METADATA " + ImapParser.Quote(path) + " (" + string.Join(" ", values) + ")");
            }
            Ok(tag, "GETMETADATA completed");
        }

        private string AccountMeta(string entry)
        {
            if (string.Equals(entry, TagColorsEntry, StringComparison.OrdinalIgnoreCase))
            {
                return string.Join(";", m_user.Tags.Select(t => "tag_id=" + t.Id + "&tagname=" + Uri.EscapeDataString(t.Name) + "&tagcolor=" + Uri.EscapeDataString(t.Color)));
            }
            string value;
            return m_user.Meta.TryGetValue(entry, out value) ? value : null;
        }

        private string FolderMeta(MailFolder folder, string entry)
        {
            if (string.Equals(entry, FolderIdEntry, StringComparison.OrdinalIgnoreCase))
            {
                return folder.Id;
            }
            if (string.Equals(entry, SpecialFlagsEntry, StringComparison.OrdinalIgnoreCase))
            {
                return folder.SpecialFlags.ToString(CultureInfo.InvariantCulture);
            }
            if (entry.StartsWith(KolabTypeEntry, StringComparison.OrdinalIgnoreCase))
            {
                return KolabType(folder);
            }
            string value;
            return folder.Meta.TryGetValue(entry, out value) ? value : null;
        }

        private void SetMetadata(string tag, List<object> args)
        {
            string path = Arg(args, 0);
            List<object> pairs = args.Count > 1 ? args[1] as List<object> : null;
            if (pairs == null)
            {
                throw new ArgumentException("Missing metadata list");
            }
            MailFolder folder = null;
            if (path.Length > 0)
            {
                folder = m_store.FindFolder(m_user, path);
                if (folder == null)
                {
                    No(tag, "[NONEXISTENT] Mailbox does not exist");
                    return;
                }
                if (!m_store.Can(m_user, folder, 'a'))
                {
                    No(tag, "[NOPERM] Permission denied");
                    return;
                }
            }
            for (int i = 0; i < pairs.Count; i += 2)
            {
                string entry = ImapParser.Text(pairs[i]) ?? throw new ArgumentException("Invalid metadata entry");
                string value = i + 1 < pairs.Count ? ImapParser.Text(pairs[i + 1]) : string.Empty;
                if (pairs.Count > i + 1 && pairs[i + 1] is string atom && atom.ToUpperInvariant() == "NIL")
                {
                    value = null;
                }
                if (folder == null)
                {
                    if (string.Equals(entry, TagColorsEntry, StringComparison.OrdinalIgnoreCase))
                    {
                        MergeTags(value);
                    }
                    else if (value == null)
                    {
                        m_user.Meta.Remove(entry);
                    }
                    else
                    {
                        m_user.Meta[entry] = value;
                    }
                }
                else if (string.Equals(entry, FolderIdEntry, StringComparison.OrdinalIgnoreCase))
                {
                    No(tag, "The folder id cannot be changed");
                    return;
                }
                else if (entry.StartsWith(KolabTypeEntry, StringComparison.OrdinalIgnoreCase))
                {
                    SetKolabType(folder, value ?? string.Empty);
                }
                else if (string.Equals(entry, SpecialFlagsEntry, StringComparison.OrdinalIgnoreCase))
                {
                    int flags;
                    int.TryParse(value, out flags);
                    folder.SpecialFlags = flags;
                }
                else if (value == null)
                {
                    folder.Meta.Remove(entry);
                }
                else
                {
                    folder.Meta[entry] = value;
                }
            }
            m_store.Save(folder == null ? m_user : folder.Owner);
            Ok(tag, "SETMETADATA completed");
        }

        /// <summary>
        /// Merges "tagname=..&amp;tagcolor=..;..." into the user's tag colours (by name); an empty colour removes the tag, NIL all tags.
        /// </summary>
        private void MergeTags(string value)
        {
            if (value == null)
            {
                m_user.Tags.Clear();
                return;
            }
            foreach (string item in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string field in item.Split('&'))
                {
                    int eq = field.IndexOf('=');
                    if (eq > 0)
                    {
                        fields[field.Substring(0, eq).Trim()] = Uri.UnescapeDataString(field.Substring(eq + 1));
                    }
                }
                string name;
                if (!fields.TryGetValue("tagname", out name) || name.Length == 0)
                {
                    continue;
                }
                string color;
                fields.TryGetValue("tagcolor", out color);
                color = color ?? string.Empty;
                TagColor existing = m_user.Tags.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                string id;
                if (existing == null && fields.TryGetValue("tag_id", out id))
                {
                    existing = m_user.Tags.Find(t => t.Id == id);
                }
                if (existing != null && color.Length == 0)
                {
                    m_user.Tags.Remove(existing);
                }
                else if (existing != null)
                {
                    existing.Name = name;
                    existing.Color = color;
                }
                else if (color.Length > 0)
                {
                    m_user.Tags.Add(new TagColor { Id = (m_user.NextTagId++).ToString(CultureInfo.InvariantCulture), Name = name, Color = color });
                }
            }
        }

        private static readonly string[][] KolabMailTypes =
        {
            new[] { "inbox", "mail.inbox" }, new[] { "drafts", "mail.drafts" }, new[] { "sent", "mail.sentitems" },
            new[] { "trash", "mail.trash" }, new[] { "spam", "mail.junkemail" }, new[] { "outbox", "mail.outbox" }
        };

        private static string KolabType(MailFolder folder)
        {
            string[] mail = KolabMailTypes.FirstOrDefault(k => k[0] == folder.Type);
            if (mail != null)
            {
                return folder.IsDefault ? mail[1] : "mail";
            }
            if (folder.Type.Length == 0)
            {
                return "mail";
            }
            return folder.Type + (folder.IsDefault ? ".default" : string.Empty);
        }

        /// <summary>
        /// Kolab folder-type value as CmdSetDefault sends it: "event.default", "mail.sentitems", ... or "" (not default).
        /// </summary>
        private void SetKolabType(MailFolder folder, string value)
        {
            value = value.Trim().ToLowerInvariant();
            if (value.Length == 0)
            {
                folder.IsDefault = false;
                return;
            }
            int dot = value.IndexOf('.');
            string main = dot < 0 ? value : value.Substring(0, dot);
            string sub = dot < 0 ? string.Empty : value.Substring(dot + 1);
            string type;
            bool isDefault;
            if (main == "mail")
            {
                string[] mail = KolabMailTypes.FirstOrDefault(k => k[1] == value);
                type = mail != null ? mail[0] : sub == "wastebasket" ? "trash" : string.Empty;
                isDefault = type.Length > 0;
            }
            else
            {
                type = main == "file" ? "files" : main;
                isDefault = sub == "default";
            }
            if (isDefault)
            {
                foreach (MailFolder other in folder.Owner.Folders.Where(f => f != folder && f.Type == type))
                {
                    other.IsDefault = false;
                }
            }
            folder.Type = type;
            folder.IsDefault = isDefault;
        }

        #endregion

        #region Output and arguments

        private static string Arg(List<object> args, int index)
        {
            if (index >= args.Count)
            {
                throw new ArgumentException("Missing argument");
            }
            return ImapParser.Text(args[index]) ?? throw new ArgumentException("Invalid argument");
        }

        /// <summary>
        /// The UID of the last message in the session's view of the selected folder (0 when empty).
        /// </summary>
        private long LastUid
        {
            get { return m_view.Count > 0 ? m_view[m_view.Count - 1] : 0; }
        }

        /// <summary>
        /// A sequence set of the selected folder's view, by UID or by message number.
        /// </summary>
        private List<KeyValuePair<long, long>> ParseViewSet(string set, bool byUid)
        {
            return ImapParser.ParseSet(set, byUid ? LastUid : m_view.Count) ?? throw new ArgumentException("Invalid sequence set");
        }

        private void Send(string line)
        {
            SendRaw(Encoding.UTF8.GetBytes(line + "\r\n"));
        }

        private void SendRaw(byte[] data)
        {
            m_out.Write(data, 0, data.Length);
        }

        private void Flush()
        {
            if (m_out.Length > 0)
            {
                m_conn.Write(m_out.ToArray());
                m_out.SetLength(0);
            }
        }

        private void Ok(string tag, string text)
        {
            Tagged(tag, "OK", text);
        }

        private void No(string tag, string text)
        {
            Tagged(tag, "NO", text);
        }

        private void Bad(string tag, string text)
        {
            Tagged(tag, "BAD", text);
        }

        private void Tagged(string tag, string status, string text)
        {
            string line = tag + " " + status + " " + text;
            Log.Write("IMAP", m_conn.Remote, "S: " + line);
            Send(line);
        }

        #endregion
    }
}
