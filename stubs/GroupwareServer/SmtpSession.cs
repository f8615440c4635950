// Stand-in for the Zaltavex groupware server: one SMTP connection (the connector's local SMTP proxy relays to it).
// Local recipients get the message in their INBOX; others are written to <state>/outbox.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class SmtpSession
    {
        private static readonly Regex RgxPath = new Regex(@"^(FROM|TO):\s*<?([^<>\s]*)>?", RegexOptions.IgnoreCase);

        private readonly Store m_store;
        private readonly LineConnection m_conn;
        private Account m_auth;
        private string m_from;
        private readonly List<string> m_recipients = new List<string>();

        public SmtpSession(Store store, LineConnection conn)
        {
            m_store = store;
            m_conn = conn;
        }

        public void Run()
        {
            try
            {
                // The proxy reads exactly one greeting line.
                Reply("220 127.0.0.1 ESMTP Zaltavex groupware server (stand-in)");
                while (true)
                {
                    string line = m_conn.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    string argument = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : string.Empty;
                    Log.Write("SMTP", m_conn.Remote, "C: " + (verb == "AUTH" ? "AUTH " + argument.Split(' ')[0] : line));
                    if (!Execute(verb, argument))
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
                Log.Write("SMTP", m_conn.Remote, "error: " + ex);
            }
            finally
            {
                m_conn.Dispose();
            }
        }

        private bool Execute(string verb, string argument)
        {
            switch (verb)
            {
                case "EHLO":
                    // The proxy rewrites the line holding "AUTH" to its first 9 characters plus "PLAIN".
                    Reply("250-127.0.0.1 Hello " + argument);
                    Reply("250-SIZE 52428800");
                    Reply("250-8BITMIME");
                    Reply("250-AUTH CRAM-MD5 LOGIN PLAIN");
                    Reply("250 HELP");
                    break;
                case "HELO":
                    Reply("250 127.0.0.1");
                    break;
                case "AUTH":
                    Auth(argument);
                    break;
                case "MAIL":
                    {
                        Match match = RgxPath.Match(argument);
                        if (!match.Success || match.Groups[1].Value.ToUpperInvariant() != "FROM")
                        {
                            Reply("501 5.5.4 Syntax: MAIL FROM:<address>");
                            break;
                        }
                        m_from = match.Groups[2].Value;
                        m_recipients.Clear();
                        Reply("250 2.1.0 Ok");
                        break;
                    }
                case "RCPT":
                    {
                        Match match = RgxPath.Match(argument);
                        if (m_from == null)
                        {
                            Reply("503 5.5.1 MAIL first");
                        }
                        else if (!match.Success || match.Groups[1].Value.ToUpperInvariant() != "TO" || match.Groups[2].Value.Length == 0)
                        {
                            Reply("501 5.5.4 Syntax: RCPT TO:<address>");
                        }
                        else if (m_auth == null && LocalAccount(match.Groups[2].Value) == null)
                        {
                            Reply("550 5.7.1 Relaying denied, authenticate first");
                        }
                        else
                        {
                            m_recipients.Add(match.Groups[2].Value);
                            Reply("250 2.1.5 Ok");
                        }
                        break;
                    }
                case "DATA":
                    Data();
                    break;
                case "RSET":
                    m_from = null;
                    m_recipients.Clear();
                    Reply("250 2.0.0 Ok");
                    break;
                case "NOOP":
                    Reply("250 2.0.0 Ok");
                    break;
                case "VRFY":
                    Reply("252 2.5.2 Cannot verify the user");
                    break;
                case "STARTTLS":
                    Reply("454 4.7.0 TLS not available");
                    break;
                case "QUIT":
                    Reply("221 2.0.0 Bye");
                    return false;
                default:
                    Reply("502 5.5.2 Command not recognized");
                    break;
            }
            return true;
        }

        private void Auth(string argument)
        {
            string[] parts = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string mechanism = parts.Length > 0 ? parts[0].ToUpperInvariant() : string.Empty;
            string initial = parts.Length > 1 ? parts[1] : null;
            Account account = null;
            try
            {
                if (mechanism == "CRAM-MD5")
                {
                    string challenge = Store.NewChallenge();
                    string answer = Ask(Convert.ToBase64String(Encoding.ASCII.GetBytes(challenge)));
                    lock (m_store.Sync)
                    {
                        account = answer == null ? null : m_store.CheckCramMd5(challenge, Decode(answer));
                    }
                }
                else if (mechanism == "LOGIN")
                {
                    string user = initial ?? Ask("VXNlcm5hbWU6");
                    string password = user == null ? null : Ask("UGFzc3dvcmQ6");
                    lock (m_store.Sync)
                    {
                        account = password == null ? null : m_store.Authenticate(Decode(user), Decode(password));
                    }
                }
                else if (mechanism == "PLAIN")
                {
                    string answer = initial ?? Ask(string.Empty);
                    string[] fields = answer == null ? new string[0] : Decode(answer).Split('\0');
                    lock (m_store.Sync)
                    {
                        account = fields.Length == 3 ? m_store.Authenticate(fields[1], fields[2]) : null;
                    }
                }
                else
                {
                    Reply("504 5.5.4 Unsupported authentication mechanism");
                    return;
                }
            }
            catch (FormatException)
            {
                account = null;
            }
            if (account == null)
            {
                Reply("535 5.7.8 Authentication failed");
                return;
            }
            m_auth = account;
            Reply("235 2.7.0 Authentication successful");
        }

        private string Ask(string challenge)
        {
            Reply("334 " + challenge);
            string line = m_conn.ReadLine();
            if (line == null)
            {
                throw new IOException("connection closed");
            }
            return line.Trim() == "*" ? null : line.Trim();
        }

        private static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        private void Data()
        {
            if (m_recipients.Count == 0)
            {
                Reply("503 5.5.1 RCPT first");
                return;
            }
            Reply("354 End data with <CR><LF>.<CR><LF>");
            MemoryStream body = new MemoryStream();
            byte[] received = Encoding.ASCII.GetBytes("Received: from " + m_conn.Remote + " by 127.0.0.1 (Zaltavex groupware stand-in); "
                + DateTime.UtcNow.ToString("r") + "\r\n");
            body.Write(received, 0, received.Length);
            while (true)
            {
                byte[] line = m_conn.ReadLineBytes();
                if (line == null)
                {
                    throw new IOException("connection closed in DATA");
                }
                if (line.Length == 1 && line[0] == (byte)'.')
                {
                    break;
                }
                int skip = line.Length > 0 && line[0] == (byte)'.' ? 1 : 0;
                body.Write(line, skip, line.Length - skip);
                body.WriteByte((byte)'\r');
                body.WriteByte((byte)'\n');
            }
            byte[] data = body.ToArray();
            List<string> remote = new List<string>();
            lock (m_store.Sync)
            {
                HashSet<Account> delivered = new HashSet<Account>();
                foreach (string recipient in m_recipients)
                {
                    Account account = LocalAccount(recipient);
                    if (account == null)
                    {
                        remote.Add(recipient);
                    }
                    else if (delivered.Add(account))
                    {
                        m_store.Deliver(account, data);
                    }
                }
                if (remote.Count > 0)
                {
                    m_store.WriteOutbox(m_from, remote, data);
                }
            }
            Reply("250 2.0.0 Ok: delivered to " + m_recipients.Count + " recipient(s)");
            m_from = null;
            m_recipients.Clear();
        }

        private Account LocalAccount(string address)
        {
            lock (m_store.Sync)
            {
                return m_store.FindByEmail(address);
            }
        }

        private void Reply(string line)
        {
            if (line.Length > 3 && line[3] == ' ' || line.StartsWith("334"))
            {
                Log.Write("SMTP", m_conn.Remote, "S: " + line);
            }
            m_conn.WriteLine(line);
        }
    }
}
