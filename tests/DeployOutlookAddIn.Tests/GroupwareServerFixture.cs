/*
 * Starts a groupware server program as a child Mono process on ports it picks itself, with a fresh
 * state folder, and reads the real ports from its standard output before tests get them.
 * ConnectorSession then writes those ports and a login into the process-wide ConnectorSettings
 * instance on a throwaway database. It also installs a recording proxy as the GUI provider in
 * ServiceProvider.Instance, so a server fixture has to exist before any session that points at it.
 * Because both targets are single shared instances, the session created last decides which server
 * and account later clients use. Disposing the fixture closes the server's standard input, waits,
 * kills the process if needed and deletes the state folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorStorage;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// Runs the groupware server stand-in (stubs/GroupwareServer, built with the solution) under Mono on free loopback
    /// ports with a temporary state folder; disposing closes its standard input, which stops it.
    /// </summary>
    public sealed class GroupwareServerFixture : IDisposable
    {
        /// <summary>
        /// Registered at every start as a user with this password; every ConnectorSession logs in
        /// with it unless given another account.
        /// </summary>
        public const string Email = "anna@example.test";
        public const string Password = "secret";
        /// <summary>
        /// A second registered user, for tests that need another account, such as an ACL grant.
        /// </summary>
        public const string OtherEmail = "bob@example.test";
        /// <summary>
        /// Passed as the first account's quota; ReadsQuotaIntoTheSettings expects MaxQuota to equal
        /// it.
        /// </summary>
        public const int QuotaKb = 4096;

        /// <summary>
        /// Milliseconds allowed for each line of start-up output, not for the whole start-up.
        /// </summary>
        private const int StartTimeout = 20000;
        private readonly Process m_process;

        public string StateFolder { get; }

        public int ImapPort { get; }

        public int SmtpPort { get; }

        /// <summary>
        /// The default settings add a single provision, which
        /// ReadsProvisionsWhenTheServerOffersThem reads back by name, mode and value.
        /// </summary>
        public GroupwareServerFixture()
            : this(new[] { "--provision", "signature.default 1 1714557600 Anna" })
        {
        }

        /// <summary>
        /// A stand-in with further settings ("--key", "value", ...; see the top of its Program.cs).
        /// </summary>
        public static GroupwareServerFixture With(params string[] settings)
        {
            // The settings are appended after the fixed arguments and take the place of the
            // default provision, so a server made here offers none unless asked.
            return new GroupwareServerFixture(settings);
        }

        private GroupwareServerFixture(string[] settings)
        {
            // A GUID in "N" form keeps each fixture's state folder apart, so several servers
            // started in one test don't share files.
            StateFolder = Path.Combine(Path.GetTempPath(), "zgw" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(StateFolder);
            // Port 0 lets the server choose free ports, and the chosen ones come back on standard
            // output. Each --user value is one argument holding email, password and display name
            // separated by spaces, which Quote keeps whole.
            var args = new List<string>
            {
                BuiltProgram("stubs/GroupwareServer/bin/Debug/net48/GroupwareServer.exe"), StateFolder, "--imap.port", "0", "--smtp.port", "0", "--http.port", "0",
                "--user", Email + " " + Password + " Anna", "--user", OtherEmail + " bobpass Bob",
                "--quota", Email + " " + QuotaKb
            };
            args.AddRange(settings);
            // All arguments are quoted and joined into one command line for mono. Standard input
            // is redirected because closing it is how Dispose stops the server, and standard
            // output carries the port lines read below.
            m_process = Process.Start(new ProcessStartInfo("mono", string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            });
            // Each line before READY has the form "NAME host:port" and the port is the text after
            // the last colon, so "IMAP x:40123" stores 40123 under IMAP.
            var ports = new Dictionary<string, int>();
            Task<string> line;
            // The loop stops on READY, at the end of output (a null line, meaning the process
            // ended), or when a single read takes longer than StartTimeout, which leaves that read
            // task unfinished.
            while ((line = m_process.StandardOutput.ReadLineAsync()).Wait(StartTimeout) && line.Result != null && line.Result != "READY")
            {
                string[] parts = line.Result.Split(' ');
                ports[parts[0]] = int.Parse(parts[1].Substring(parts[1].LastIndexOf(':') + 1));
            }
            // An unfinished read means a timeout and a null result means the process ended; in
            // either case Dispose stops the process and removes the folder before the exception is
            // thrown.
            if (!line.IsCompleted || line.Result != "READY")
            {
                Dispose();
                throw new InvalidOperationException("The groupware server stand-in did not start");
            }
            // A server that reports READY without an IMAP or SMTP line makes these lookups throw
            // KeyNotFoundException.
            ImapPort = ports["IMAP"];
            SmtpPort = ports["SMTP"];
        }

        /// <summary>
        /// Contents of the messages in a user's INBOX as the stand-in keeps them (users/&lt;email&gt;/index.txt, messages/&lt;key&gt;.eml).
        /// </summary>
        public List<string> InboxMessages(string email)
        {
            // index.txt is tab-separated and kept under the lowercased email. A "folder" row has
            // its id in field 1 and its name in field 2; a "msg" row has its folder id in field 1
            // and its message key in field 4.
            string[] index = File.ReadAllLines(Path.Combine(StateFolder, "users", email.ToLowerInvariant(), "index.txt"));
            // Single throws unless exactly one folder row is named INBOX.
            string inbox = index.Select(l => l.Split('\t')).Single(p => p[0] == "folder" && p[2] == "INBOX")[1];
            return index.Select(l => l.Split('\t')).Where(p => p[0] == "msg" && p[1] == inbox)
                .Select(p => File.ReadAllText(Path.Combine(StateFolder, "messages", p[4] + ".eml"))).ToList();
        }

        /// <summary>
        /// A program built in the repository, whose root is found above the test assembly (CI) or above this source file (private builds).
        /// </summary>
        internal static string BuiltProgram(string relative, [CallerFilePath] string sourceFile = "")
        {
            // The assembly's folder is tried first, then the folder of the calling source file,
            // which CallerFilePath fills in at the call site. Each start is walked up to the root
            // of its drive and the first existing match wins.
            foreach (string start in new[] { Path.GetDirectoryName(typeof(GroupwareServerFixture).Assembly.Location), Path.GetDirectoryName(sourceFile) })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string exe = Path.Combine(dir.FullName, relative);
                    if (File.Exists(exe))
                    {
                        return exe;
                    }
                }
            }
            // Reached only when neither walk finds the file.
            throw new FileNotFoundException("Build the solution first: " + relative);
        }

        internal static string Quote(string arg)
        {
            // Embedded double quotes are backslash-escaped and the whole value is quoted, so a
            // value with spaces such as "a b c" stays one argument.
            return "\"" + arg.Replace("\"", "\\\"") + "\"";
        }

        public void Dispose()
        {
            // Errors from a process that already ended, or whose stream is already closed, are
            // ignored so that the folder is still removed.
            try
            {
                // Closing standard input is the stop signal; the process gets 5000 ms to exit
                // before it is killed.
                m_process.StandardInput.Close();
                if (!m_process.WaitForExit(5000))
                {
                    m_process.Kill();
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException)
            {
            }
            m_process.Dispose();
            try
            {
                // The delete is recursive; an IOException, such as one from a file still held
                // open, leaves the folder behind instead of failing the test.
                Directory.Delete(StateFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The connector's settings on a temporary database, pointed at a running stand-in the way the settings dialog leaves
    /// them (plain line, stored credentials), with a GUI provider that records which dialogs the code asks for.
    /// </summary>
    public sealed class ConnectorSession : IDisposable
    {
        /// <summary>
        /// A unique file name per session keeps sessions from sharing a database.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "zdb" + Guid.NewGuid().ToString("N") + ".ocsql.db");
        private readonly Database m_database = new Database();
        private readonly RecordingLoader m_loader = new RecordingLoader();

        public ConnectorSession(GroupwareServerFixture server, string password = GroupwareServerFixture.Password, string email = GroupwareServerFixture.Email)
        {
            // The database is initialized and opened before the settings are bound to it. Load
            // reads the fresh database's values, which the assignments below then overwrite.
            m_database.Initialize(m_file);
            m_database.Open();
            // ConnectorSettings.Instance is shared by the whole process, so this session's values
            // replace those of any earlier session still alive.
            ConnectorSettings settings = ConnectorSettings.Instance;
            settings.Initialize(m_database, null);
            settings.Load();
            settings.Hostname = "127.0.0.1";
            settings.Port = server.ImapPort;
            settings.ServerSmtpPort = server.SmtpPort;
            // Plain lines on both protocols and stored, non-SSO credentials match the server's
            // unencrypted loopback ports.
            settings.LineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
            settings.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
            settings.UseSso = false;
            settings.Username = email;
            settings.Email = email;
            settings.RememberPassword = false;
            settings.Password = password;
            settings.DoNotShowLoginErrors = false;
            settings.SyncForNDays = 0;
            // The transparent proxy implements ILoader by routing every call to
            // RecordingLoader.Invoke, so dialogs are recorded instead of shown.
            ServiceProvider.Instance.Initialize((ILoader)m_loader.GetTransparentProxy());
        }

        /// <summary>
        /// Names of the <see cref="ILoader"/> methods called so far (dialogs the code raised).
        /// </summary>
        public List<string> GuiCalls
        {
            get
            {
                // Calls may be appended from client threads while a test reads them, so the list
                // is copied under the same lock that Invoke takes.
                lock (m_loader.Calls)
                {
                    return new List<string>(m_loader.Calls);
                }
            }
        }

        public void Dispose()
        {
            // The database is closed before its file is deleted.
            m_database.Close();
            File.Delete(m_file);
        }

        /// <summary>
        /// Every ILoader call made through the proxy ends up in Invoke.
        /// </summary>
        private sealed class RecordingLoader : RealProxy
        {
            public readonly List<string> Calls = new List<string>();

            public RecordingLoader()
                : base(typeof(ILoader))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                lock (Calls)
                {
                    Calls.Add(call.MethodName);
                }
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                // A value-type result gets its default instance (false, 0 or an enum's zero
                // value), and a void or reference result gets null, so each dialog gives the
                // default answer; for example, a method returning bool gets false. No out
                // arguments are passed back.
                object result = type != typeof(void) && type.IsValueType ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
