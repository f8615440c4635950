// Stand-in for the Zaltavex groupware server: the HTTP URLs the connector calls on the server host (also over TLS
// with tls.cert when https.port is set).
//   GET /webmail/server/signature.php?email=...             XML with the user's signatures (basic auth)
//   GET /webmail/request/?method=subscribe|unsubscribe&user=...&folder=...   (basic auth)
//   GET /update/<file>                                      a file from <state>/update (no auth, as the downloader sends none)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class HttpServer
    {
        private readonly Store m_store;

        public HttpServer(Store store)
        {
            m_store = store;
        }

        /// <summary>
        /// Serves one request; with a certificate over TLS (https.port).
        /// </summary>
        public void Handle(TcpClient client, X509Certificate2 certificate)
        {
            using (LineConnection conn = new LineConnection(client))
            {
                try
                {
                    if (certificate != null)
                    {
                        conn.StartTls(certificate);
                    }
                    string requestLine = conn.ReadLine();
                    if (string.IsNullOrEmpty(requestLine))
                    {
                        return;
                    }
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string header;
                    while (!string.IsNullOrEmpty(header = conn.ReadLine()))
                    {
                        int colon = header.IndexOf(':');
                        if (colon > 0)
                        {
                            headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
                        }
                    }
                    string length;
                    int bodyLength;
                    if (headers.TryGetValue("Content-Length", out length) && int.TryParse(length, out bodyLength) && bodyLength > 0)
                    {
                        conn.ReadBytes(bodyLength);
                    }
                    string[] parts = requestLine.Split(' ');
                    Log.Write("HTTP", conn.Remote, "C: " + (parts.Length > 1 ? parts[0] + " " + parts[1] : requestLine));
                    if (parts.Length < 3 || (parts[0] != "GET" && parts[0] != "HEAD"))
                    {
                        Respond(conn, 405, "text/plain", Encoding.UTF8.GetBytes("Method not allowed\n"), false, null);
                        return;
                    }
                    Route(conn, parts[1], headers, parts[0] == "HEAD");
                }
                catch (IOException)
                {
                }
                catch (Exception ex)
                {
                    Log.Write("HTTP", conn.Remote, "error: " + ex);
                }
            }
        }

        private void Route(LineConnection conn, string target, Dictionary<string, string> headers, bool head)
        {
            int q = target.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            Dictionary<string, string> query = ParseQuery(q < 0 ? string.Empty : target.Substring(q + 1));
            if (path.StartsWith("/update/"))
            {
                string name = Path.GetFileName(path.Substring(8));
                string file = Path.Combine(m_store.Root, "update", name);
                if (name.Length == 0 || !File.Exists(file))
                {
                    Respond(conn, 404, "text/plain", Encoding.UTF8.GetBytes("Not found\n"), head, null);
                    return;
                }
                Respond(conn, 200, "application/octet-stream", File.ReadAllBytes(file), head, null);
                return;
            }
            if (path != "/webmail/server/signature.php" && path != "/webmail/request/" && path != "/webmail/request")
            {
                Respond(conn, 404, "text/plain", Encoding.UTF8.GetBytes("Not found\n"), head, null);
                return;
            }
            Account user = Authorize(headers);
            if (user == null)
            {
                Respond(conn, 401, "text/plain", Encoding.UTF8.GetBytes("Authentication required\n"), head, "WWW-Authenticate: Basic realm=\"Zaltavex\"");
                return;
            }
            if (path == "/webmail/server/signature.php")
            {
                string email;
                query.TryGetValue("email", out email);
                if (!string.IsNullOrEmpty(email) && !string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase))
                {
                    Respond(conn, 403, "text/plain", Encoding.UTF8.GetBytes("Forbidden\n"), head, null);
                    return;
                }
                StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<signatures>\n");
                lock (m_store.Sync)
                {
                    foreach (KeyValuePair<string, string> signature in user.Signatures)
                    {
                        xml.Append("  <signature name=\"").Append(Escape(signature.Key)).Append("\">").Append(Escape(signature.Value)).Append("</signature>\n");
                    }
                }
                xml.Append("</signatures>\n");
                Respond(conn, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(xml.ToString()), head, null);
                return;
            }
            string method;
            string owner;
            string folder;
            query.TryGetValue("method", out method);
            query.TryGetValue("user", out owner);
            query.TryGetValue("folder", out folder);
            if ((method != "subscribe" && method != "unsubscribe") || string.IsNullOrEmpty(owner))
            {
                Respond(conn, 400, "text/plain", Encoding.UTF8.GetBytes("Expected method=subscribe|unsubscribe&user=...&folder=...\n"), head, null);
                return;
            }
            lock (m_store.Sync)
            {
                Account account = m_store.FindByEmail(owner);
                if (account == null)
                {
                    Respond(conn, 404, "text/plain", Encoding.UTF8.GetBytes("No such user\n"), head, null);
                    return;
                }
                string local = string.IsNullOrEmpty(folder) || folder == "*" ? string.Empty : Account.NormalizeName(folder);
                if (local.Length > 0 && account.FindFolder(local) == null && method == "subscribe")
                {
                    Respond(conn, 404, "text/plain", Encoding.UTF8.GetBytes("No such folder\n"), head, null);
                    return;
                }
                string entry = "~" + account.Email + (local.Length > 0 ? "/" + local : string.Empty);
                m_store.Subscribe(user, entry, method == "subscribe");
            }
            Respond(conn, 200, "text/plain", Encoding.UTF8.GetBytes("OK\n"), head, null);
        }

        private Account Authorize(Dictionary<string, string> headers)
        {
            string value;
            if (!headers.TryGetValue("Authorization", out value) || !value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon < 0)
                {
                    return null;
                }
                lock (m_store.Sync)
                {
                    return m_store.Authenticate(pair.Substring(0, colon), pair.Substring(colon + 1));
                }
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                values[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return values;
        }

        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        private static void Respond(LineConnection conn, int status, string contentType, byte[] body, bool head, string extraHeader)
        {
            string reason = status == 200 ? "OK" : status == 401 ? "Unauthorized" : status == 403 ? "Forbidden" : status == 404 ? "Not Found" : status == 400 ? "Bad Request" : "Method Not Allowed";
            StringBuilder sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(status).Append(' ').Append(reason).Append("\r\n");
            sb.Append("Content-Type: ").Append(contentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            if (extraHeader != null)
            {
                sb.Append(extraHeader).Append("\r\n");
            }
            sb.Append("Connection: close\r\n\r\n");
            conn.Write(Encoding.ASCII.GetBytes(sb.ToString()));
            if (!head)
            {
                conn.Write(body);
            }
            Log.Write("HTTP", conn.Remote, "S: " + status);
        }
    }
}
