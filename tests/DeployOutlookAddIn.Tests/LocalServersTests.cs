/*
 * Drives the local SMTP proxy and POP3 server over raw loopback sockets, using the line protocols
 * a mail client would. Each test opens a ConnectorSession on the shared groupware fixture and sets
 * a port in ConnectorSettings.Instance. It copies that port into the server singleton and starts
 * it, then talks through LineClient. The server is stopped in finally, inside the session's using
 * block. The singletons are process-wide, so the "Settings" collection keeps these tests from
 * running in parallel with others that touch them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zaltavex.OutlookConnectorCommunication.PopServer;
using Zaltavex.OutlookConnectorCommunication.SmtpServer;
using Zaltavex.OutlookConnectorStorage;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The local POP3 server and SMTP proxy that Outlook's account talks to, started the way SyncerCore starts them.
    /// </summary>
    [Collection("Settings")]
    public class LocalServersTests : IClassFixture<GroupwareServerFixture>
    {
        /// <summary>
        /// Milliseconds, used both as the socket receive timeout and as the wait for the POP3 sync
        /// event.
        /// </summary>
        private const int Timeout = 10000;
        private readonly GroupwareServerFixture m_server;

        public LocalServersTests(GroupwareServerFixture server)
        {
            m_server = server;
        }

        /// <summary>
        /// Returns a port that was free when checked; the listener is stopped so the server under
        /// test can bind it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A mail client's line dialogue on the loopback.
        /// </summary>
        private sealed class LineClient : IDisposable
        {
            private readonly TcpClient m_tcp;
            private readonly StreamReader m_reader;
            private readonly StreamWriter m_writer;

            public LineClient(int port)
            {
                // With ReceiveTimeout set, a server that neither answers nor hangs up makes Read
                // throw after 10 s instead of blocking the test.
                m_tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = Timeout };
                m_reader = new StreamReader(m_tcp.GetStream(), Encoding.ASCII);
                // SMTP and POP3 need CRLF line ends; AutoFlush sends each command at once, so the
                // following Read sees its reply.
                m_writer = new StreamWriter(m_tcp.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            }

            public string Read()
            {
                // Returns null once the server closes the connection.
                return m_reader.ReadLine();
            }

            public void Write(string line)
            {
                m_writer.WriteLine(line);
            }

            /// <summary>
            /// Sends a line and returns the last line of the (possibly multi-line "250-...") reply.
            /// </summary>
            public string Send(string line)
            {
                Write(line);
                string reply;
                // A fourth character of '-' marks an SMTP continuation line, e.g. EHLO may reply
                // "250-host", "250-AUTH PLAIN", "250 OK", and this returns "250 OK". A null read
                // or a line of three characters or fewer also ends the loop.
                while ((reply = Read()) != null && reply.Length > 3 && reply[3] == '-')
                {
                }
                return reply;
            }

            public void Dispose()
            {
                m_tcp.Close();
            }
        }

        private static void StartSmtpProxy(int port)
        {
            // Order matters: the setting is written first, and the server's ports are read back
            // from the settings before Start.
            ConnectorSettings.Instance.SmtpPort = port;
            SmtpServer.Instance.Port = ConnectorSettings.Instance.SmtpPort;
            SmtpServer.Instance.ServerPort = ConnectorSettings.Instance.ServerSmtpPort;
            SmtpServer.Instance.Start();
        }

        [Fact]
        public void SmtpProxyRelaysWithTheStoredCredentials()
        {
            int port = FreePort();
            using (new ConnectorSession(m_server))
            {
                StartSmtpProxy(port);
                try
                {
                    using (var client = new LineClient(port))
                    {
                        Assert.StartsWith("220", client.Read());
                        Assert.StartsWith("250", client.Send("EHLO outlook"));
                        Assert.StartsWith("334", client.Send("AUTH PLAIN"));
                        // SASL PLAIN form: empty authorization identity, user "outlook", then a
                        // password. A 235 is still expected even though this is not the session's
                        // password, so the proxy's acceptance must not depend on what the client
                        // sends.
                        Assert.StartsWith("235", client.Send(Convert.ToBase64String(Encoding.ASCII.GetBytes("\0outlook\0not-the-password"))));
                        Assert.StartsWith("250", client.Send("MAIL FROM:<" + GroupwareServerFixture.Email + ">"));
                        Assert.StartsWith("250", client.Send("RCPT TO:<" + GroupwareServerFixture.OtherEmail + ">"));
                        Assert.StartsWith("354", client.Send("DATA"));
                        // WriteLine adds CRLF, giving a header, a blank line and the body; the
                        // lone "." sent next ends DATA.
                        client.Write("Subject: relayed\r\n\r\nHello Bob");
                        Assert.StartsWith("250", client.Send("."));
                    }
                }
                finally
                {
                    SmtpServer.Instance.Stop();
                }
            }

            // Checked after the session and proxy are gone; the message must have reached the
            // other account's inbox on the fixture server.
            Assert.Contains(m_server.InboxMessages(GroupwareServerFixture.OtherEmail), m => m.Contains("Subject: relayed") && m.Contains("Hello Bob"));
        }

        [Fact]
        public void SmtpProxyWithAWrongStoredPasswordHangsUpAndAsksForANewOne()
        {
            int port = FreePort();
            // The session is opened with "wrong" as its second argument; the test expects a
            // hang-up and a ChangePassword call.
            using (var session = new ConnectorSession(m_server, "wrong"))
            {
                StartSmtpProxy(port);
                try
                {
                    using (var client = new LineClient(port))
                    {
                        client.Read();
                        client.Send("EHLO outlook");
                        client.Send("AUTH PLAIN");
                        // Null means the proxy closed the connection instead of sending a reply
                        // line.
                        Assert.Null(client.Send(Convert.ToBase64String(Encoding.ASCII.GetBytes("\0outlook\0secret"))));
                    }
                }
                finally
                {
                    SmtpServer.Instance.Stop();
                }
                // Checked while the session is still open, after the proxy has stopped.
                Assert.Contains("ChangePassword", session.GuiCalls);
            }
        }

        [Fact]
        public void Pop3ConnectionRaisesASyncRequest()
        {
            var requested = new ManualResetEvent(false);
            // The event is set from whatever thread raises SyncRequest, so the test waits on it
            // rather than checking a flag.
            SyncRequestOccured handler = (sender, e) => requested.Set();
            using (new ConnectorSession(m_server))
            {
                ConnectorSettings.Instance.Pop3Port = FreePort();
                Pop3Server.Instance.Port = ConnectorSettings.Instance.Pop3Port;
                Pop3Server.Instance.Start();
                // Attached before the client connects, so the request raised by this connection is
                // not missed.
                Pop3Server.Instance.SyncRequest += handler;
                try
                {
                    using (var client = new LineClient(Pop3Server.Instance.Port))
                    {
                        Assert.StartsWith("+OK", client.Read());
                        Assert.StartsWith("+OK", client.Send("USER anna"));
                        Assert.StartsWith("+OK", client.Send("QUIT"));
                    }
                    // The event may come after QUIT has been answered; WaitOne returns false after
                    // the timeout and fails the test.
                    Assert.True(requested.WaitOne(Timeout));
                }
                finally
                {
                    // Detached so the singleton server keeps no handler from this test.
                    Pop3Server.Instance.SyncRequest -= handler;
                    Pop3Server.Instance.Stop();
                }
            }
        }
    
        [Fact]
        public void Pop3ServerOnAnOccupiedPortMovesToAFreeOneSavesItAndServes()
        {
            using (new ConnectorSession(m_server))
            {
                // This listener stays bound until finally, so the configured POP3 port is really
                // taken when Start runs.
                var occupier = new TcpListener(IPAddress.Loopback, 0);
                occupier.Start();
                int occupied = ((IPEndPoint)occupier.LocalEndpoint).Port;
                ConnectorSettings.Instance.Pop3Port = occupied;
                Pop3Server.Instance.Port = occupied;
                try
                {
                    Pop3Server.Instance.Start();
                    Assert.True(Pop3Server.Instance.IsRunning);
                    // Start must pick another port and write it back to both the settings and the
                    // server's Port.
                    Assert.NotEqual(occupied, ConnectorSettings.Instance.Pop3Port);
                    Assert.Equal(ConnectorSettings.Instance.Pop3Port, Pop3Server.Instance.Port);
                    using (var client = new LineClient(ConnectorSettings.Instance.Pop3Port))
                    {
                        Assert.StartsWith("+OK", client.Read());
                    }
                }
                finally
                {
                    Pop3Server.Instance.Stop();
                    // The server is stopped before the occupier releases the port.
                    occupier.Stop();
                }
            }
        }
}
}
