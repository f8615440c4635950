using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorCommunication.Core;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorStorage;
using System.Runtime.CompilerServices;
using Zaltavex.OutlookConnectorDefs.Services;
using static Zaltavex.GarviTra.Log.Logger;

namespace Zaltavex.OutlookConnectorCommunication.PopServer
{
    /// <summary>
    /// Singleton worker; a connection is fully handled before the next AcceptTcpClient, so the
    /// per-connection fields below describe at most one client.
    /// </summary>
    public class Pop3Server : WorkerThreadBase
    {
        private enum AuthState
        {
            NotAtuhenticated = 0,
            Authenticated = 1
        }

        private abstract class PopCommand
        {
            protected const string m_ok = "+OK";
            protected const string m_err = "-ERR";
            public abstract string GetResponse();
        }

        private class GenericCommand : PopCommand
        {
            public override string GetResponse()
            {
                return string.Format("{0} IWSync Dummy Server", m_ok);
            }
        }

        private readonly StringBuilder m_incomingCommand = new StringBuilder();
        /// <summary>
        /// Logger used by DoLog and handed to each ResponseBuffer.
        /// </summary>
        private readonly Helper m_log = new Helper("Pop3Server");
        /// <summary>
        /// Guards only the SyncRequest delegate field.
        /// </summary>
        private readonly object m_locker = new object();
        private SyncRequestOccured m_syncRequestOccured;

        private TcpListener m_listener;

        /// <summary>
        /// Set per accepted client and cleared in the worker's finally block.
        /// </summary>
        private TcpClient m_acceptedClient;
        private NetworkStream m_networkStream;
        /// <summary>
        /// Line reader over m_streamOperator; recreated for each connection and nulled when it
        /// ends.
        /// </summary>
        private ResponseBuffer m_responseBuffer;
        private StreamOperator m_streamOperator;

        private bool m_isRunning;
        private int m_port;

        #region PopServer singleton
        /// <summary>
        /// The empty static constructor stops the C# compiler from marking the type
        /// beforefieldinit, so the instance is created lazily on the first read of Instance.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }
            internal static readonly Pop3Server instance = new Pop3Server();
        }

        private Pop3Server()
        {
        }

        public static Pop3Server Instance
        {
            get
                {
                    return Nested.instance;
                }
        }       
        #endregion

        #region Properties
        /// <summary>
        /// False when no client is accepted; otherwise TcpClient.Connected, which reflects the
        /// socket state as of the last I/O operation.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool result = false;
                if(m_acceptedClient!=null)
                {
                    result = m_acceptedClient.Connected;
                }
                return result;
            }
        }
        public bool IsRunning
        {
            get
            {
                return m_isRunning;
            }
        }

        /// <summary>
        /// Must be set before Start; after a fallback bind it holds the port actually in use.
        /// </summary>
        public int Port
        {
            get
            {
                return m_port;
            }
            set
            {
                m_port = value;
            }
        }
        #endregion

        #region IServer implementation
        /// <summary>
        /// Subscriptions are taken under m_locker so they don't race with the snapshot in
        /// OnSyncRequested.
        /// </summary>
        public event SyncRequestOccured SyncRequest
        {
            add
            {
                lock (m_locker)
                {
                    m_syncRequestOccured += value;
                }
            }
            remove
            {
                lock (m_locker)
                {
                    m_syncRequestOccured -= value;
                }
            }
        }

        public override void Start()
        {
            try
            {
                m_abort = false;                
                // Loopback only, so only processes on this machine can connect.
                m_listener = new TcpListener(IPAddress.Parse("127.0.0.1"), m_port);
                m_listener.ExclusiveAddressUse = false;
                m_listener.Start();
                m_isRunning = true;
                m_name = "Pop3Server";
                base.Start();
            }
            catch (SocketException e)
            {
                // The search starts from the saved Pop3Port setting, not from m_port, and random
                // ports are tried after that.
                if (SeekingForThePort(ConnectorSettings.Instance.Pop3Port))
                {
                    // Persists the port found so later starts try it first.
                    ConnectorSettings.Instance.Pop3Port = m_port;
                    ConnectorSettings.Instance.Save();
                    m_isRunning = true;
                    base.Start();
                }
                else
                {
                    m_isRunning = false;
                    DoLog(LogLevel.ERROR, string.Format("{0}", e.Message));
                    // Tells the GUI no port could be bound; no worker thread is started.
                    ServiceProvider.Instance.GuiProvider.PortOccupied();
                }
            }
            catch (Exception e)
            {
                DoLog(LogLevel.ERROR, string.Format("{0}", e.Message));
                m_isRunning = false;                
            }
        }

        public override void Stop()
        {
            try
            {
                // Set before stopping the listener so the worker's catch blocks log this as
                // termination rather than an error.
                m_abort = true;                
                if (m_listener != null)
                {
                    // Stopping the listener makes a blocked AcceptTcpClient throw a
                    // SocketException, which ends the worker loop.
                    m_listener.Stop();
                    m_isRunning = false;
                }

                base.Stop();
            }
            catch (Exception e)
            {
                DoLog(LogLevel.ERROR, string.Format("{0}", e.Message));
                m_listener = null;
                m_isRunning = false;                
            }
        }

        protected override void DoWorkerThread()
        {
            try
            {
                DoLog(LogLevel.INFORMATION, "Pop3 server started");
                while (!m_abort)
                {
                    // Blocks until a client connects.
                    m_acceptedClient = m_listener.AcceptTcpClient();
                    try
                    {
                        DoLog(LogLevel.INFORMATION, "Pop3 client accepted");

                        // Runs synchronously on the worker thread before the greeting, so slow
                        // handlers delay the client's greeting.
                        OnSyncRequested(new EventArgs());

                        if ((m_networkStream = m_acceptedClient.GetStream()) != null)
                        {
                            bool didQuit = false;
                            // Disposes any leftover operator before building the pair for this
                            // stream.
                            RespawnDataSources();
                            SendCommand("+OK IWSync Dummy Server");
                            while (!didQuit && IsConnected && !m_abort)
                            {
                                string command = m_responseBuffer.GetLine();
                                // Matching is case-insensitive and by substring, and "auth" is
                                // tested first, so a line such as "AUTH PLAIN" gets "-ERR".
                                if (command.ToLowerInvariant().Contains("auth"))
                                {
                                    SendCommand("-ERR");
                                }
                                else
                                    if (command.ToLowerInvariant().Contains("capa"))
                                {
                                    // Multi-line reply ended by a lone "." line.
                                    SendCommand("+OK Capability list follows");
                                    SendCommand("PLAIN");
                                    SendCommand(".");
                                }
                                else
                                {
                                    // Every other line, including USER, PASS and QUIT, gets the
                                    // same positive reply.
                                    SendCommand("+OK IWSync Dummy Server");
                                }
                                // Checked after replying, so QUIT is answered with +OK before the
                                // session ends.
                                if (command.ToLowerInvariant().Contains("quit"))
                                {
                                    didQuit = true;
                                }
                            }
                            m_networkStream.Close();
                            m_networkStream = null;
                            DoLog(LogLevel.INFORMATION, "Pop3 client closed");
                        }
                    }
                    catch (SocketException se)
                    {
                        if(m_abort)
                        {
                            DoLog(LogLevel.ERROR, string.Format("POP3 server terminated"));
                        }
                        else
                        {
                            DoLog(LogLevel.ERROR, string.Format("POP3 server error: {0}", se.Message));
                        }

                    }
                    catch (Exception e)
                    {
                        DoLog(LogLevel.ERROR, string.Format("POP3 server error: {0}", e.Message));
                    }
                    finally
                    {
                        DoLog(LogLevel.INFORMATION, "Tcp client closed");
                        if (m_acceptedClient != null)
                        {
                            m_acceptedClient.Close();
                            m_acceptedClient = null;
                        }
                        DoLog(LogLevel.INFORMATION, "Stream operator destructed");

                        DestroyStreamOperator();

                        m_responseBuffer = null;
                    }
                }
            }
            catch (SocketException se)
            {
                if (m_abort)
                {
                    DoLog(LogLevel.ERROR, string.Format("POP3 server terminated"));
                }
                else
                {
                    DoLog(LogLevel.ERROR, string.Format("POP3 server error: {0}", se.Message));
                }

            }
            catch (Exception e)
            {
                DoLog(LogLevel.ERROR, "POP3 Service Exception " + e.Message + e.StackTrace);
            }
        }
        /// <summary>
        /// Needs m_networkStream set; the operator is built first because the buffer reads through
        /// it.
        /// </summary>
        private void RespawnDataSources()
        {
            DestroyStreamOperator();
            m_streamOperator = new StreamOperator(m_networkStream);
            m_responseBuffer = new ResponseBuffer(m_log, m_streamOperator);
        }

        /// <summary>
        /// Safe to call repeatedly; it does nothing once the operator is null.
        /// </summary>
        private void DestroyStreamOperator()
        {
            if (m_streamOperator != null)
            {
                m_streamOperator.Dispose();
                m_streamOperator = null;
            }
        }
        #endregion

        /// <summary>
        /// Tries initPort first, then random ports from 33000 to 65534 (Random.Next excludes
        /// 65535). It stops after the first successful bind or after 1000 failures. For example, if
        /// 110 is busy, iteration 1 picks a port such as 40123; if that binds, m_port becomes 40123
        /// and m_listener is left running on it.
        /// </summary>
        private bool SeekingForThePort(int initPort)
        {
            bool result = false;
            Random rnd = new Random();
            int iterations = 0;
            int port = initPort;
            do
            {
                try
                {
                    DoLog(LogLevel.ERROR, string.Format("Seeking for the port {0}", port));
                    m_listener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
                    m_listener.Start();
                    m_port = port;
                    result = true;
                }
                catch (Exception ex)
                {
                    DoLog(LogLevel.ERROR, ex.Message);
                    port = rnd.Next(33000, 65535);
                    iterations++;
                }
            } while (!result && iterations < 1000);

            return result;
        }

        #region Commands
        /// <summary>
        /// Appends CRLF as POP3 line framing; returns false without writing when no operator
        /// exists.
        /// </summary>
        private bool SendCommand(string command)
        {
            bool result = false;
            if (m_streamOperator != null)
            {
                result = m_streamOperator.WriteStream(String.Format("{0}\r\n", command));
            }
            return result;
        }

        private string Receive()
        {
            Byte[] data = new Byte[4096];
            bool terminate = false;
            Int32 bytes;

            do
            {
                if ((bytes = m_networkStream.Read(data, 0, data.Length)) > 0)
                {
                    terminate = ParseInput(data, bytes);
                }
            } while (!terminate);

            return string.Empty;
        }

        private bool ParseInput(byte[] incomingBuffer, int validLength)
        {
            return false;
        }
        #endregion

        #region Logging
        /// <summary>
        /// Null-checked so logging never throws here.
        /// </summary>
        private void DoLog(LogLevel priority, string message)
        {
            if (m_log != null)
            {
                m_log.WriteLog(priority, message);
            }
        }
        #endregion
                
        /// <summary>
        /// The delegate is copied under the lock and invoked outside it, so handlers can subscribe
        /// or unsubscribe without deadlock and a concurrent removal cannot null it between the
        /// check and the call.
        /// </summary>
        private void OnSyncRequested(EventArgs e)
        {
            SyncRequestOccured handler;
            lock (m_locker)
            {
                handler = m_syncRequestOccured;
            }
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
