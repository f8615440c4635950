// Stand-in for the Zaltavex groupware server: a small IMAP/SMTP/HTTP server on 127.0.0.1 for this machine.
//
// Usage:
//   mono GroupwareServer.exe <state folder> [--key value]... [--no-stdin]
//
// The state folder keeps everything (a restart keeps it): users/<email>/index.txt, messages/*.eml, outbox/*.eml,
// update/<file> (served at /update/<file>), dial.log, server.log. Settings come from <state>/server.conf and then
// from the command line: "--key value" (or --key=value) with the keys below; '-' may stand for '.' (--imap-port 0).
//
// server.conf, one "key = value" a line, '#' starts a comment; keys marked * may repeat:
//   imap.port = 0                 0 picks a free port (also smtp.port, http.port)
//   https.port = 443              also serves the HTTP URLs over TLS with tls.cert on that port (none when missing)
//   version = 11.4.0 (2016-05-20) version line of x-zaltavex-server (major.minor.patch (date); the client needs >= 10.4.0)
//   protocol = 110400             "* VERSION (...)" of x-zaltavex-server
//   server.date = 2024-05-01      SERVERYEAR date (default: today, UTC)
//   update.version = 10.4.6.1     "* UPDATE (...)"; nothing is sent when missing
//   update.url = http://127.0.0.1:{httpport}/update/setup.exe   "* UPDATEURL (...)"; {httpport} is the HTTP port;
//                                 default with update.version: that URL with update.file (default setup.exe)
//   user = <email> <password> [display name]                      *  a user (new users get INBOX, Drafts, Sent, Trash,
//                                 Spam, Calendar, Contacts, Tasks, Notes, Journal, Files); a password changed with
//                                 X-ZALTAVEX-CHANGEPASSWORD is kept in the state and wins over this one
//   quota = <email> <KB>                                          *  GETQUOTA limit (none: "* QUOTA "" ()")
//   passwordexpired = <email> <policy>                            *  "* PASSWORDEXPIRED (policy)" in x-zaltavex-server until the
//                                 user changes the password; policy as the client reads it, e.g.
//                                 length=8&numeric=1&special=0&char=1&uppercasechar=1&disablealias=1 (minimum length and
//                                 counts of digits, non-alphanumerics, letters, capitals; disablealias=1: the client stops
//                                 and asks for a new one); X-ZALTAVEX-CHANGEPASSWORD refuses a new password below it
//   provision = <name> <type 0|1> <unix timestamp> <value>        *  "* PROVISION name=..&value=..&type=..&timestamp=.."
//   signature = <email> <name> <html>                             *  for /webmail/server/signature.php
//   protocolhandler = <email> <folder>                            *  the user's folder for share requests (made when
//                                 missing): SHARETYPE "ProtocolHandler" in XLIST; mail delivered to the user with an
//                                 X-Zaltavex-Server-Request header goes there instead of the INBOX
//   tls.cert = <file.pfx>         PKCS#12 certificate with its key (tls.password = <password>): IMAP offers STARTTLS
//                                 (in CAPABILITY only then); without it STARTTLS is refused
//   exit.after = 0                seconds until the server stops by itself (0 = never)
//   log = 1                       0 turns server.log off
//
// On start it prints one line a listener, then READY, and flushes:
//   IMAP 127.0.0.1:<port>
//   SMTP 127.0.0.1:<port>
//   HTTP 127.0.0.1:<port>
//   HTTPS 127.0.0.1:<port>        (with https.port only)
//   READY
// It runs until its standard input ends (or a line "quit"), until exit.after seconds passed, or, with --no-stdin
// and no exit.after, until it is killed. Exit code 0; 2 for bad arguments or settings.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zaltavex.Stubs.GroupwareServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Config config;
            Store store;
            ServerInfo info;
            try
            {
                config = Config.FromArgs(args);
                if (config.Get("log", "1") != "0")
                {
                    Log.Open(Path.Combine(config.StateFolder, "server.log"));
                }
                store = new Store(config);
                info = ServerInfo.FromConfig(config);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IOException)
            {
                Console.Error.WriteLine("GroupwareServer: " + ex.Message);
                Console.Error.WriteLine("usage: mono GroupwareServer.exe <state folder> [--key value]... [--no-stdin]  (see Program.cs)");
                return 2;
            }
            Directory.CreateDirectory(Path.Combine(config.StateFolder, "update"));

            TcpListener imap = Listen(config.GetInt("imap.port", 0));
            TcpListener smtp = Listen(config.GetInt("smtp.port", 0));
            TcpListener http = Listen(config.GetInt("http.port", 0));
            TcpListener https = config.Get("https.port", null) != null && info.Certificate != null ? Listen(config.GetInt("https.port", 0)) : null;
            int httpPort = ((IPEndPoint)http.LocalEndpoint).Port;
            if (string.IsNullOrEmpty(info.UpdateUrl) && !string.IsNullOrEmpty(info.UpdateVersion))
            {
                info.UpdateUrl = "http://127.0.0.1:{httpport}/update/" + config.Get("update.file", "setup.exe");
            }
            if (info.UpdateUrl != null)
            {
                info.UpdateUrl = info.UpdateUrl.Replace("{httpport}", httpPort.ToString());
            }

            HttpServer httpServer = new HttpServer(store);
            Accept(imap, client => new ImapSession(store, info, new LineConnection(client)).Run());
            Accept(smtp, client => new SmtpSession(store, new LineConnection(client)).Run());
            Accept(http, client => httpServer.Handle(client, null));
            if (https != null)
            {
                Accept(https, client => httpServer.Handle(client, info.Certificate));
            }

            Console.Out.WriteLine("IMAP 127.0.0.1:" + ((IPEndPoint)imap.LocalEndpoint).Port);
            Console.Out.WriteLine("SMTP 127.0.0.1:" + ((IPEndPoint)smtp.LocalEndpoint).Port);
            Console.Out.WriteLine("HTTP 127.0.0.1:" + httpPort);
            if (https != null)
            {
                Console.Out.WriteLine("HTTPS 127.0.0.1:" + ((IPEndPoint)https.LocalEndpoint).Port);
            }
            Console.Out.WriteLine("READY");
            Console.Out.Flush();
            Log.Write("MAIN", "-", "started in " + config.StateFolder);

            ManualResetEvent stop = new ManualResetEvent(false);
            if (config.UseStdin)
            {
                Thread reader = new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
                        {
                        }
                    }
                    catch (IOException)
                    {
                    }
                    stop.Set();
                });
                reader.IsBackground = true;
                reader.Start();
            }
            int exitAfter = config.GetInt("exit.after", 0);
            if (exitAfter > 0)
            {
                stop.WaitOne(exitAfter * 1000);
            }
            else
            {
                stop.WaitOne();
            }
            Log.Write("MAIN", "-", "stopping");
            imap.Stop();
            smtp.Stop();
            http.Stop();
            if (https != null)
            {
                https.Stop();
            }
            return 0;
        }

        private static TcpListener Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }

        private static void Accept(TcpListener listener, Action<TcpClient> handler)
        {
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    Thread session = new Thread(() => handler(client));
                    session.IsBackground = true;
                    session.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
