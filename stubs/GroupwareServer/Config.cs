// Stand-in for the Zaltavex groupware server: its settings, read from <state>/server.conf and the command line.
using System;
using System.Collections.Generic;
using System.IO;

namespace Zaltavex.Stubs.GroupwareServer
{
    /// <summary>
    /// Settings as "key = value" lines. A key may repeat (user, quota, provision, signature, passwordexpired);
    /// for the other keys the last value wins, so the command line overrides the file.
    /// </summary>
    public class Config
    {
        private readonly Dictionary<string, List<string>> m_values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public string StateFolder { get; set; }

        public bool UseStdin { get; set; } = true;

        public void LoadFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith(";"))
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    throw new FormatException("server.conf: expected 'key = value': " + line);
                }
                Add(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
        }

        /// <summary>
        /// Reads the command line: the state folder (first plain argument or --state), --no-stdin, and --key value
        /// pairs with the keys of server.conf ('-' may stand for '.', e.g. --imap-port 0).
        /// </summary>
        public static Config FromArgs(string[] args)
        {
            Config config = new Config();
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--no-stdin")
                {
                    config.UseStdin = false;
                }
                else if (arg.StartsWith("--"))
                {
                    string key = arg.Substring(2);
                    string value;
                    int eq = key.IndexOf('=');
                    if (eq > 0)
                    {
                        value = key.Substring(eq + 1);
                        key = key.Substring(0, eq);
                    }
                    else
                    {
                        if (i + 1 >= args.Length)
                        {
                            throw new ArgumentException("missing value for " + arg);
                        }
                        value = args[++i];
                    }
                    key = key.Replace('-', '.');
                    if (key == "state")
                    {
                        config.StateFolder = value;
                    }
                    else
                    {
                        pairs.Add(new KeyValuePair<string, string>(key, value));
                    }
                }
                else if (config.StateFolder == null)
                {
                    config.StateFolder = arg;
                }
                else
                {
                    throw new ArgumentException("unexpected argument " + arg);
                }
            }
            if (string.IsNullOrEmpty(config.StateFolder))
            {
                throw new ArgumentException("the state folder is missing");
            }
            Directory.CreateDirectory(config.StateFolder);
            config.StateFolder = Path.GetFullPath(config.StateFolder);
            config.LoadFile(Path.Combine(config.StateFolder, "server.conf"));
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                config.Add(pair.Key, pair.Value);
            }
            return config;
        }

        public void Add(string key, string value)
        {
            List<string> list;
            if (!m_values.TryGetValue(key, out list))
            {
                list = new List<string>();
                m_values[key] = list;
            }
            list.Add(value);
        }

        public string Get(string key, string defaultValue)
        {
            List<string> list;
            if (m_values.TryGetValue(key, out list) && list.Count > 0)
            {
                return list[list.Count - 1];
            }
            return defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(Get(key, null), out value) ? value : defaultValue;
        }

        public List<string> GetAll(string key)
        {
            List<string> list;
            return m_values.TryGetValue(key, out list) ? list : new List<string>();
        }

        /// <summary>
        /// Splits "a b rest of line" into count-1 words and the rest.
        /// </summary>
        public static string[] SplitWords(string value, int count)
        {
            string[] parts = new string[count];
            string rest = (value ?? string.Empty).Trim();
            for (int i = 0; i < count - 1; i++)
            {
                int sp = rest.IndexOf(' ');
                if (sp < 0)
                {
                    parts[i] = rest;
                    rest = string.Empty;
                }
                else
                {
                    parts[i] = rest.Substring(0, sp);
                    rest = rest.Substring(sp + 1).TrimStart();
                }
            }
            parts[count - 1] = rest;
            return parts;
        }
    }
}
