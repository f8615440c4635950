// Stand-in for the Zaltavex groupware server: what it reports about itself (version, update, provisions) and its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class ServerInfo
    {
        /// <summary>
        /// Version line of x-zaltavex-server: "major.minor.patch (yyyy-mm-dd)"; the client needs at least 10.4.0.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Protocol version of x-zaltavex-server: "* VERSION (110400)".
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// SERVERYEAR date (yyyy-mm-dd); null means today.
        /// </summary>
        public string ServerDate { get; set; }

        public string UpdateVersion { get; set; }

        public string UpdateUrl { get; set; }

        /// <summary>
        /// Provisions: name, type, timestamp, value.
        /// </summary>
        public List<string[]> Provisions { get; } = new List<string[]>();

        /// <summary>
        /// The server certificate (tls.cert, a PKCS#12 file with its key; tls.password); null: no STARTTLS.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        public static ServerInfo FromConfig(Config config)
        {
            ServerInfo info = new ServerInfo();
            info.Version = config.Get("version", "11.4.0 (2016-05-20)");
            info.Protocol = config.Get("protocol", "110400");
            info.ServerDate = config.Get("server.date", null);
            info.UpdateVersion = config.Get("update.version", null);
            info.UpdateUrl = config.Get("update.url", null);
            string certificate = config.Get("tls.cert", null);
            if (!string.IsNullOrEmpty(certificate))
            {
                if (!File.Exists(certificate))
                {
                    throw new FileNotFoundException("tls.cert: no such file: " + certificate);
                }
                try
                {
                    info.Certificate = new X509Certificate2(certificate, config.Get("tls.password", string.Empty), X509KeyStorageFlags.Exportable);
                }
                catch (CryptographicException ex)
                {
                    throw new FormatException("tls.cert: " + ex.Message);
                }
            }
            foreach (string line in config.GetAll("provision"))
            {
                string[] parts = Config.SplitWords(line, 4);
                int timestamp;
                if (parts[0].Length == 0 || !int.TryParse(parts[2], out timestamp))
                {
                    throw new FormatException("provision = <name> <type 0|1> <timestamp> <value>: " + line);
                }
                info.Provisions.Add(parts);
            }
            return info;
        }
    }

    public static class Log
    {
        private static readonly object m_lock = new object();
        private static string m_path;

        public static void Open(string path)
        {
            m_path = path;
        }

        public static void Write(string service, string peer, string text)
        {
            if (m_path == null)
            {
                return;
            }
            string line = DateTime.UtcNow.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + service + " " + peer + " " + text;
            lock (m_lock)
            {
                try
                {
                    File.AppendAllText(m_path, line + Environment.NewLine, new UTF8Encoding(false));
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
