/*
 * Runs a local SMTP proxy on the loopback address: a worker thread accepts one mail client at a
 * time, connects to the configured SMTP server, and relays commands and replies line by line. It
 * rewrites the server's EHLO reply to offer only AUTH PLAIN and hide STARTTLS. It then answers the
 * client's AUTH itself by logging in to the server with stored credentials via GSSAPI, CRAM-MD5 or
 * LOGIN. Per-connection streams, operators and buffers live in fields rebuilt for each client and
 * torn down in a finally block.
 */
#region " Using "
using System;
using SM = Zaltavex.OutlookConnectorObjects;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Zaltavex.GarviTra.Threads;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorCommunication.Enums;
using ZaltaVex.OutlookConnectorCommunication.Certificates;
using Zaltavex.OutlookConnectorCommunication.Commands.GssApi;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorCommunication.Core;
#endregion

namespace Zaltavex.OutlookConnectorCommunication.SmtpServer
{
	public class SmtpServer : WorkerThreadBase
	{
		#region " Constructor "
		private SmtpServer()
		{
			m_ssoCapability = false;
			m_cramMD5Capability = false;
			m_loginCapability = false;
			m_ssoInitialized = false;
		}
		#endregion

		#region " Singleton "
		/// <summary>
		/// The nested holder creates the instance lazily and thread-safely when Instance is first
		/// read; the empty static constructor keeps the type from being initialized earlier.
		/// </summary>
		class Nested
		{
			static Nested()
			{
			}

			internal static readonly SmtpServer instance = new SmtpServer();
		}

		public static SmtpServer Instance
		{
			get
			{
				return Nested.instance;
			}
		}
		#endregion

		#region " Public Properties "
		/// <summary>
		/// Reflects only the most recently accepted client; it is false before any client arrives
		/// and after the per-client cleanup sets the field to null.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				bool isConnected = false;
				if (m_acceptedClient != null)
				{
					isConnected = m_acceptedClient.Connected;
				}

				return isConnected;
			}
		}

		public bool IsRunning
		{
			get
			{
				return m_isRunning;
			}
		}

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

		public int ServerPort
		{
			get
			{
				return m_serverPort;
			}
			set
			{
				m_serverPort = value;
			}
		}
		#endregion

		#region " Events "
		public event SmtpRequestOccured SyncRequest
		{
			add
			{
				lock (m_locker)
				{
					m_smtpRequestOccured += value;
				}
			}
			remove
			{
				lock (m_locker)
				{
					m_smtpRequestOccured -= value;
				}
			}
		}
		#endregion

		#region " Public Methods "
		/// <summary>
		/// A SocketException from binding starts a port search from the configured SmtpPort, and a
		/// found port is saved back to the settings. If the search fails, the GUI is told the port
		/// is occupied and the server stays stopped.
		/// </summary>
		public override void Start()
		{
			try
			{
				m_abort = false;
				m_listener = new TcpListener(IPAddress.Parse("127.0.0.1"), m_port);
				// This must be set before Start; TcpListener rejects the change once it is
				// listening.
				m_listener.ExclusiveAddressUse = false;
				m_listener.Start();
				m_isRunning = true;
				m_name = "SmtpServer";
				base.Start();
			}
			catch (SocketException e)
			{
				if (this.SeekingForThePort(ConnectorSettings.Instance.SmtpPort))
				{
					OutlookConnectorStorage.ConnectorSettings.Instance.SmtpPort = m_port;
					OutlookConnectorStorage.ConnectorSettings.Instance.Save();
					m_isRunning = true;
					base.Start();
				}
				else
				{
					m_isRunning = false;
					this.DoLog(LogLevel.Error, String.Format("{0}", e.Message));
					ServiceProvider.Instance.GuiProvider.PortOccupied();
				}
			}
			catch (Exception e)
			{
				DoLog(LogLevel.Error, String.Format("{0}", e.Message));
				m_isRunning = false;
			}
		}

		/// <summary>
		/// Setting m_abort first lets the worker loops exit. Stopping the listener makes a blocked
		/// AcceptTcpClient throw, and the worker logs that as termination because m_abort is
		/// already true.
		/// </summary>
		public override void Stop()
		{
			try
			{
				m_abort = true;
				if (m_listener != null)
				{
					m_listener.Stop();
					m_isRunning = false;
				}

				base.Stop();
			}
			catch (Exception e)
			{
				DoLog(LogLevel.Error, String.Format("{0}", e.Message));
				m_listener = null;
				m_isRunning = false;
			}
		}
		#endregion

		#region " Protected Methods "
		/// <summary>
		/// Each pass of the outer loop serves one client to completion. Per-client exceptions are
		/// caught inside, so the loop returns to accepting; an exception from AcceptTcpClient
		/// itself ends the thread.
		/// </summary>
		protected override void DoWorkerThread()
		{
			try
			{
				this.DoLog(LogLevel.Details, "Smtp server started");

				while (!m_abort)
				{
					m_acceptedClient = m_listener.AcceptTcpClient();
					try
					{

						this.DoLog(LogLevel.Details, "Smtp client accepted");
						OnSyncRequested(new EventArgs());

						if ((m_clientNetworkStream = m_acceptedClient.GetStream()) != null)
						{
							// The client operator and buffer are rebuilt over the new stream
							// before anything is sent, and ConnectToServer builds the server
							// buffer that the next line reads.
							RespawnDataSources();
							ConnectToServer();

							// The server's own greeting is read and discarded, so the client sees
							// the proxy's fixed 220 greeting instead.
							String serverMessage = m_serverResponseBuffer.GetLine();
							SendCommandToClient("220 127.0.0.1 ESMTP RaldaRex SMTP Proxy");
							
							// authFlag: 0 is idle, 1 means AUTH was just seen, 2 means the proxy
							// waits for the client's credential line. dataFlag: 0 is idle, 1 means
							// DATA was just seen, 2 means body lines are relayed until a lone '.'.
							int authFlag = 0;
							int dataFlag = 0;
							bool closeSocket = false;

							while ((!m_abort) && (!closeSocket) && (this.IsConnected))
							{

								String clientMessage = m_clientResponseBuffer.GetLine();

								// Commands are recognised only in the idle state; an empty line
								// there ends the session, while empty lines inside a message body
								// are relayed.
								if ((authFlag == 0) && (dataFlag == 0))
								{
									if (clientMessage == "")
										break;
									if (clientMessage.StartsWith("AUTH"))
										authFlag = 1;
									else if (clientMessage.StartsWith("DATA"))
										dataFlag = 1;
								}

								// The client gets a bare 334, and its next line is read but not
								// forwarded. HandleAUTH then authenticates with the stored
								// settings, and the server's 235 line is passed on, or the session
								// closes.
								if (authFlag > 0)
								{
									if (authFlag == 1)
									{
										SendCommandToClient("334");
										authFlag = 2;
									}
									else
									{
										serverMessage = HandleAUTH();
										if (serverMessage != "")
											SendCommandToClient(serverMessage);
										else
											closeSocket = true;
										authFlag = 0;
									}
								}
								else if (dataFlag > 0)
								{
									// Body lines are forwarded without waiting for replies; the
									// server is read only after DATA and after the terminating
									// '.'.
									SendCommandToServer(clientMessage);
									
									if ((dataFlag == 1) || (clientMessage == "."))
									{
										serverMessage = m_serverResponseBuffer.GetLine();
										SendCommandToClient(serverMessage);
										if (dataFlag == 1)
											dataFlag = 2;
										else
											dataFlag = 0;
									}
								}
								else if (clientMessage.StartsWith("EHLO"))
								{
									// The AUTH line keeps its first nine characters ('250-AUTH '
									// or '250 AUTH ') and offers only PLAIN, while the flags
									// record what the server really supports. A STARTTLS line is
									// dropped, or becomes '250 OK' if it is last, so the multiline
									// reply still ends.
									bool startTlsSupport = false;
									SendCommandToServer(clientMessage);

									do
									{
										serverMessage = m_serverResponseBuffer.GetLine();
											
										if (serverMessage.Contains("AUTH"))
										{
											m_ssoCapability = serverMessage.Contains("GSSAPI");
											m_cramMD5Capability = serverMessage.Contains("CRAM-MD5");
											m_loginCapability = serverMessage.Contains("LOGIN");
											
											serverMessage = serverMessage.Substring(0, 9) + "PLAIN";
										}
										else if (serverMessage.Contains("STARTTLS"))
										{
											startTlsSupport = true;
											if (!this.IsTheLatestLine(serverMessage))
												continue; // Don't pass this message to client, we'll handle it
											serverMessage = serverMessage.Substring(0, 4) + "OK";
										}

										SendCommandToClient(serverMessage);
									}
									while (!this.IsTheLatestLine(serverMessage));

									// With Secure line security, the proxy upgrades its own server
									// link via STARTTLS. It repeats the client's EHLO over TLS and
									// refreshes the capability flags without forwarding that
									// reply; if the upgrade fails, the session closes.
									if (ConnectorSettings.Instance.SmtpLineSecurityLevel == ConnectorSettings.LineSecurity.Secure)
									{
										bool gotSecure = false;

										if (startTlsSupport)
										{
											SendCommandToServer("STARTTLS");
											serverMessage = m_serverResponseBuffer.GetLine();
											
											if (serverMessage.StartsWith("220"))
											{
												m_serverStream = StartTlsNegotiation(m_serverStream, ConnectorSettings.Instance.Hostname);
												if (m_serverStream != null)
												{
													m_serverStreamOperator.AttachStream(m_serverStream);
													gotSecure = true;

													SendCommandToServer(clientMessage);
													do
													{
														serverMessage = m_serverResponseBuffer.GetLine();
														if (serverMessage.Contains("AUTH"))
														{
															m_ssoCapability = serverMessage.Contains("GSSAPI");
															m_cramMD5Capability = serverMessage.Contains("CRAM-MD5");
															m_loginCapability = serverMessage.Contains("LOGIN");
														}
													}
													while (!this.IsTheLatestLine(serverMessage));
												}
											}
										}

										if (!gotSecure)
										{
											closeSocket = true;
										}
									}
								}
								else if (clientMessage.StartsWith("QUIT"))
								{
									closeSocket = true;
								}
								else
								{
									SendCommandToServer(clientMessage);

									do
									{
										serverMessage = m_serverResponseBuffer.GetLine();
										SendCommandToClient(serverMessage);
									}
									while (!this.IsTheLatestLine(serverMessage));
								}

							}
							
							if (m_clientNetworkStream != null)
							{
								m_clientNetworkStream.Close();
								m_clientNetworkStream = null;
							}

							if (m_serverStream != null)
							{
								m_serverStream.Close();
								m_serverStream = null;
							}

							this.DoLog(LogLevel.Details, "SMTP client closed");
						}
					}
					catch (SocketException e)
					{
						if (m_abort)
							this.DoLog(LogLevel.Error, String.Format("SMTP server terminated"));
						else
							this.DoLog(LogLevel.Error, String.Format("SMTP server error: {0}", e.Message));
					}
					catch (Exception e)
					{
						this.DoLog(LogLevel.Error, String.Format("SMTP server error: {0}", e.Message));
					}
					finally
					{
						// Runs for every client, even after an exception, so the next client
						// starts with no leftover sockets, operators or buffers.
						this.DoLog(LogLevel.Details, "Tcp clients closed");
						this.DestroyClientTcpClient();
						this.DestroyServerTcpClient();

						this.DoLog(LogLevel.Details, "Stream operator destructed");
						this.DestroyClientStreamOperator();
						m_clientResponseBuffer = null;
						this.DestroyServerStreamOperator();
						m_serverResponseBuffer = null;
					}
				}
			}
			catch (SocketException e)
			{
				if (m_abort)
					this.DoLog(LogLevel.Error, String.Format("SMTP server terminated"));
				else
					this.DoLog(LogLevel.Error, String.Format("SMTP server error: {0}", e.Message));
			}
			catch (Exception e)
			{
				this.DoLog(LogLevel.Error, "SMTP Service Exception " + e.Message + e.StackTrace);
			}
		}
		#endregion

		#region " Private Method "
		/// <summary>
		/// The delegate is copied under the lock and invoked outside it, so handlers run without
		/// holding m_locker and a concurrent unsubscribe cannot null the field mid-call.
		/// </summary>
		private void OnSyncRequested(EventArgs e)
		{
			SmtpRequestOccured handler;
			
			lock (m_locker)
			{
				handler = m_smtpRequestOccured;
			}
			
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Tries GSSAPI first when SSO is enabled and the server offered it, then CRAM-MD5, or
		/// LOGIN only if CRAM-MD5 was not offered. Success returns the server's 235 line; an empty
		/// string means failure and makes the caller close the client socket.
		/// </summary>
		private string HandleAUTH()
		{
			String username = ConnectorSettings.Instance.Username;
			String password = ConnectorSettings.Instance.Password;
			String hostname = ConnectorSettings.Instance.Hostname;
			
			string serverMessage;

			if (ConnectorSettings.Instance.UseSso && m_ssoCapability)
			{
				// The GSSAPI exchange runs three rounds of 334 challenges, and Substring(4) strips
				// the '334 ' prefix to leave the base64 payload. Any other reply falls through to
				// the password mechanisms.
				GssapiSession session = new GssapiSession("smtp/" + hostname);
				session.AcquireCredentials("Kerberos");
				m_ssoInitialized = false;

				SendCommandToServer("AUTH GSSAPI");
				serverMessage = m_serverResponseBuffer.GetLine();

				if (serverMessage.StartsWith("334"))
				{
					serverMessage = EvaluateChallenge(session, "");
					SendCommandToServer(serverMessage);
					serverMessage = m_serverResponseBuffer.GetLine();

					if (serverMessage.StartsWith("334"))
					{
						serverMessage = serverMessage.Substring(4);
						serverMessage = EvaluateChallenge(session, serverMessage);
						SendCommandToServer(serverMessage);
						serverMessage = m_serverResponseBuffer.GetLine();

						if (serverMessage.StartsWith("334"))
						{
							serverMessage = serverMessage.Substring(4);
							serverMessage = EvaluateChallenge(session, serverMessage);
							SendCommandToServer(serverMessage);
							serverMessage = m_serverResponseBuffer.GetLine();

							if (serverMessage.StartsWith("235"))
							{
								return serverMessage;
							}
						}
					}
				}
			}

			if (m_cramMD5Capability)
			{
				SendCommandToServer("AUTH CRAM-MD5");
				serverMessage = m_serverResponseBuffer.GetLine();

				if (serverMessage.StartsWith("334"))
				{
					serverMessage = serverMessage.Substring(4);
					serverMessage = CalculateDigest(username, password, serverMessage);
					SendCommandToServer(serverMessage);
					serverMessage = m_serverResponseBuffer.GetLine();

					if (serverMessage.StartsWith("235"))
					{
						return serverMessage;
					}
				}
			}
			else if (m_loginCapability)
			{
				SendCommandToServer("AUTH LOGIN");
				serverMessage = m_serverResponseBuffer.GetLine();

				if (serverMessage.StartsWith("334"))
				{
					SendCommandToServer(Convert.ToBase64String(Encoding.UTF8.GetBytes(username)));
					serverMessage = m_serverResponseBuffer.GetLine();

					if (serverMessage.StartsWith("334"))
					{
						SendCommandToServer(Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
						serverMessage = m_serverResponseBuffer.GetLine();

						if (serverMessage.StartsWith("235"))
						{
							return serverMessage;
						}
					}
				}
			}

			// The password prompt appears only when a password-based mechanism was available and
			// failed, unless the settings suppress login errors.
			if ((m_cramMD5Capability || m_loginCapability)
				&& !ConnectorSettings.Instance.DoNotShowLoginErrors)
			{
				ServiceProvider.Instance.GuiProvider.ChangePassword();
			}

			return "";
		}

		/// <summary>
		/// SMTP multiline replies mark continuation lines with '-' after the code and the final
		/// line with a space: '250-SIZE' gives false, '250 OK' true. Lines shorter than four
		/// characters count as final, so the relay loops stop on them.
		/// </summary>
		private bool IsTheLatestLine(string line)
		{
			if (line.Length < 4)
				return true;
			else
				return (line[3] == ' ');
		}

		/// <summary>
		/// Tries initPort first, then random ports from 33000 to 65534 (the upper bound of Next is
		/// exclusive). It stops at the first successful bind or after 1000 failures.
		/// </summary>
		private bool SeekingForThePort(int initPort)
		{
			bool foundPort = false;
			Random random = new Random();
			int iteration = 0;

			int port = initPort;
			do
			{
				try
				{
					this.DoLog(LogLevel.Error, String.Format("Seeking for the port {0}", port));
					m_listener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
					m_listener.Start();
					m_port = port;
					foundPort = true;
				}
				catch (Exception e)
				{
					this.DoLog(LogLevel.Error, e.Message);
					port = random.Next(33000, 65535);
					iteration++;
				}
			}
			while (!(foundPort || iteration >= 1000));

			return foundPort;
		}

		/// <summary>
		/// Disposes the previous client operator before wrapping m_clientNetworkStream, so it must
		/// run after that field is set for the new client.
		/// </summary>
		private void RespawnDataSources()
		{
			DestroyClientStreamOperator();
			this.m_clientResponseBuffer = new ResponseBuffer(this.m_log, m_clientStreamOperator = new StreamOperator(m_clientNetworkStream));
		}

		private bool SendCommandToClient(string command)
		{
			bool success = false;

			if (m_clientStreamOperator != null)
			{
				success = m_clientStreamOperator.WriteStream(String.Format("{0}\r\n", command));
			}

			return success;
		}

		private void DestroyClientStreamOperator()
		{
			if (m_clientStreamOperator != null)
			{
				m_clientStreamOperator.Dispose();
				m_clientStreamOperator = null;
			}

		}

		private void DestroyClientTcpClient()
		{
			if (m_acceptedClient != null)
			{
				m_acceptedClient.Close();
				m_acceptedClient = null;
			}
		}

		/// <summary>
		/// Replaces any previous upstream connection. With SmtpUseSsl, the TLS handshake happens
		/// right after connecting; otherwise the plain stream is used. The server operator and
		/// buffer are rebuilt either way, and failures are logged and returned as a
		/// ConnectionResult.
		/// </summary>
		private ConnectionResult ConnectToServer()
		{
			ConnectionResult connectionResult = ConnectionResult.NotConnected;

			try
			{
				DestroyServerTcpClient();

				string hostname = ConnectorSettings.Instance.Hostname;
				int port = ConnectorSettings.Instance.ServerSmtpPort;
				m_serverClient = new TcpClient(hostname, port);
				m_serverClient.ReceiveTimeout = 20000; // default is infinite which permanently occupies one socket
				m_serverClient.SendTimeout = 20000;

				if (m_serverClient.Connected)
				{
					try
					{
						NetworkStream networkStream = m_serverClient.GetStream();
						if (networkStream != null)
						{
							m_serverStream = (ConnectorSettings.Instance.SmtpUseSsl) ? StartTlsNegotiation(networkStream, hostname) : networkStream;
							
							if (m_serverStream != null)
							{
								connectionResult = ConnectionResult.Connected;
							}
							else if (ConnectorSettings.Instance.SmtpUseSsl)
							{
								connectionResult = ConnectionResult.CertificateNotTrusted;
							}

							RespawnServerDataSources();
						}
					}
					catch (Exception e)
					{
						m_serverClient.Close();
						connectionResult = ConnectionResult.NotConnected;
						this.DoLog(LogLevel.Error, e.Message);
					}
				}
			}
			catch (Exception e)
			{
				this.DoLog(LogLevel.Error, e.Message);
				connectionResult = ConnectionResult.NotConnected;
				this.DoLog(LogLevel.Error, e.Message);
			}
			return connectionResult;
		}

		/// <summary>
		/// Returns null instead of throwing when the handshake fails. The SslStream leaves the
		/// inner stream open, checks the certificate through CertificateManager, skips revocation
		/// checks and allows TLS 1.0 to 1.2.
		/// </summary>
		Stream StartTlsNegotiation(Stream stream, string hostname)
		{
			Stream encryptedStream = null;
			try
			{
				encryptedStream = new SslStream(stream, true,
						new RemoteCertificateValidationCallback(CertificateManager.CustomCertificateValidation));
				// The server name must match the name on the server certificate.
				((SslStream)encryptedStream).AuthenticateAsClient(hostname, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
			}
			catch (Exception e)
			{
				encryptedStream = null;
				this.DoLog(LogLevel.Error, e.Message);
			}

			return encryptedStream;
		}

		private void RespawnServerDataSources()
		{
			DestroyServerStreamOperator();
			this.m_serverResponseBuffer = new ResponseBuffer(this.m_log, m_serverStreamOperator = new StreamOperator(m_serverStream));
		}

		private bool SendCommandToServer(string command)
		{
			bool success = false;

			if (m_serverStreamOperator != null)
			{
				success = m_serverStreamOperator.WriteStream(String.Format("{0}\r\n", command));
			}

			return success;
		}

		private void DestroyServerStreamOperator()
		{
			if (m_serverStreamOperator != null)
			{
				m_serverStreamOperator.Dispose();
				m_serverStreamOperator = null;
			}

		}

		private void DestroyServerTcpClient()
		{
			if (m_serverClient != null)
			{
				m_serverClient.Close();
				m_serverClient = null;
			}
		}

		/// <summary>
		/// Until the context reports completion, calls go to InitializeClient, the first with a
		/// null challenge. After that, the server's message is decrypted, and a fixed four-byte
		/// reply is encrypted and returned. Any exception yields an empty string, which is still
		/// sent.
		/// </summary>
		private string EvaluateChallenge(GssapiSession session, string b64Challenge)
		{
			byte[] response;
			string b64Response;

			try
			{
				byte[] challenge = null;
				if (!string.IsNullOrEmpty(b64Challenge))
				{
					challenge = Convert.FromBase64String(b64Challenge);
				}

				if (!m_ssoInitialized)
				{
					response = session.InitializeClient(challenge, out m_ssoInitialized);
					b64Response = Convert.ToBase64String(response ?? new byte[0]);
				}
				else
				{
					byte[] message = session.DecryptMessage(challenge);

					byte[] maxSize = new byte[] { 1, 0, 0, 0 };
					message = session.EncryptMessage(maxSize);

					b64Response = Convert.ToBase64String(message ?? new byte[0]);
				}
			}
			catch
			{
				b64Response = "";
			}

			return b64Response;
		}

		/// <summary>
		/// Builds the CRAM-MD5 response: an HMAC-MD5 of the decoded challenge keyed by the UTF-8
		/// password, as lowercase hex without dashes ('A1-B2' becomes 'a1b2'). It is joined to the
		/// username by a space and base64-encoded.
		/// </summary>
		private string CalculateDigest(string username, string password, string challenge)
		{
			using (HMAC hmac = new HMACMD5(Encoding.UTF8.GetBytes(password)))
			{
				byte[] hash = hmac.ComputeHash(Convert.FromBase64String(challenge));
				string hex = BitConverter.ToString(hash).ToLowerInvariant().Replace("-", "");
				string resp = String.Format("{0} {1}", username, hex);
				return Convert.ToBase64String(Encoding.ASCII.GetBytes(resp));
			}
		}

		private void DoLog(LogLevel priority, string message)
		{
			if (null != m_log)
			{
				m_log.WriteLog(priority, message);
			}
		}
		#endregion

		#region " Private Fields "
		private readonly Object m_locker = new Object();
		private Logger.Helper m_log = new Logger.Helper( "SmtpServer" );
		private SmtpRequestOccured m_smtpRequestOccured;
		private TcpListener m_listener;
		private TcpClient m_acceptedClient;
		private NetworkStream m_clientNetworkStream;
		private ResponseBuffer m_clientResponseBuffer;
		private StreamOperator m_clientStreamOperator;
		private TcpClient m_serverClient;
		private Stream m_serverStream;
		private StreamOperator m_serverStreamOperator;
		private ResponseBuffer m_serverResponseBuffer;
		private bool m_isRunning;
		private int m_port;
		private int m_serverPort;
		/// <summary>
		/// Set from the server's EHLO reply and read by HandleAUTH; they are not reset between
		/// clients, only overwritten by the next EHLO.
		/// </summary>
		private bool m_ssoCapability;
		private bool m_cramMD5Capability;
		private bool m_loginCapability;
		private bool m_ssoInitialized;
		#endregion
	}
}
