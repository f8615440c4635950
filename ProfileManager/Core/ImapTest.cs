/*
 * Checks whether an IMAP server accepts a set of credentials, running the check on a background
 * delegate and reporting the outcome as an ImapTestError through the ImapTestCompleted event.
 * BeginImapTest starts DoImapTest asynchronously. DoImapTest connects, optionally negotiates TLS,
 * reads the greeting and capabilities, optionally upgrades with STARTTLS, then authenticates with
 * CRAM-MD5 or LOGIN, recording the outcome in m_error. ImapTestCallback then clears the running
 * flag and posts the event to the context captured at start. Locker guards the handler list, the
 * running flag and closing the client.
 */
using Zaltavex.OutlookConnectorCommunication.Core;
using ZaltaVex.OutlookConnectorCommunication.Certificates;
using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;
using static Setup.Core.Installer;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Setup.Core
{
    public class ImapTest
    {
        public class ImapTestResult
        {
            public ImapTestResult()
            {
            }
        }

        /// <summary>
        /// The base error is always null, so failures travel only in ErrorType, never in
        /// AsyncCompletedEventArgs.Error.
        /// </summary>
        public class ImapTestAsyncCompletedEventArgs : AsyncCompletedEventArgs
        {
            #region properties

            public ImapTestResult DataPack { get; private set; }

            public ImapTestError ErrorType { get; private set; }

            #endregion properties

            #region constructors

            public ImapTestAsyncCompletedEventArgs(ImapTestResult testResult, bool cancelled)
                : this(testResult, cancelled, ImapTestError.None)
            { }

            public ImapTestAsyncCompletedEventArgs(ImapTestResult testResult, bool cancelled, ImapTestError error)
                : base(null, cancelled, null)
            {
                DataPack = testResult;
                ErrorType = error;
            }

            #endregion constructors
        }

        public delegate void ImapTestAsyncCompletedEventHandler(object sender, ImapTestAsyncCompletedEventArgs e);

        private delegate void ImapTestDelegate();

        /// <summary>
        /// Backing delegate for ImapTestCompleted; it is changed and read only under the lock.
        /// </summary>
        private ImapTestAsyncCompletedEventHandler m_imapTestCompleted;

        /// <summary>
        /// Created on each run in DoImapTest with AbortClient as its callback, which closes the
        /// client.
        /// </summary>
        private System.Threading.Timer m_timeoutTimer;

        /// <summary>
        /// Shared between the worker and AbortClient, so it is closed only through CloseClient
        /// under the lock.
        /// </summary>
        private TcpClient m_client;
        private readonly object m_locker = new object();

        public bool IsRunning
        {
            get
            {
                return m_isRunning;
            }
        }

        public enum ImapTestError
        {
            None,
            CannotConnect,
            InvalidCredentials,
            InvalidCertificate,
            UnsupportedServer
        }

        #region properties

        public event ImapTestAsyncCompletedEventHandler ImapTestCompleted
        {
            add
            {
                lock (Locker)
                {
                    m_imapTestCompleted += value;
                }
            }
            remove
            {
                lock (Locker)
                {
                    m_imapTestCompleted -= value;
                }
            }
        }

        /// <summary>
        /// Written by the worker and read in ImapTestCallback after EndInvoke, so the read follows
        /// the last write of the run.
        /// </summary>
        private ImapTestError m_error;
        private LineSecurity m_lineSecurity;
        /// <summary>
        /// Rebuilt on each run; after STARTTLS its stream is swapped through AttachStream, so
        /// SendCommand and the response buffer carry on over TLS.
        /// </summary>
        private StreamOperator m_streamOperator;
        private ICertificateValidation m_validator;

        protected object Locker
        {
            get
            {
                return m_locker;
            }
        }

        #endregion

        #region fields

        private bool m_isRunning;
        private string m_hostname;
        private string m_username;
        private string m_password;
        private int m_port;

        /// <summary>
        /// Tag for every command; replies are matched against the literal "IWTEST OK", so both must
        /// change together.
        /// </summary>
        const string m_prefix = "IWTEST";

        #endregion fields

        #region constructors

        /// <summary>
        /// Only stores the settings; nothing connects until BeginImapTest.
        /// </summary>
        public ImapTest(string hostname, string username, string password, LineSecurity lineSecurity, int port, ICertificateValidation validator)
        {
            m_hostname = hostname;
            m_username = username;
            m_password = password;
            m_validator = validator;
            m_lineSecurity = lineSecurity;
            m_port = port;
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// The AsyncOperation captures the caller's synchronization context so the completion event
        /// is raised there. m_isRunning is set under the lock, and ImapTestCallback takes the same
        /// lock before clearing it, so the flag cannot be cleared before it is set even if the test
        /// finishes at once.
        /// </summary>
        public IAsyncResult BeginImapTest()
        {
            IAsyncResult result = null;
            lock (Locker)
            {
                result =
                  new ImapTestDelegate(DoImapTest).BeginInvoke(ImapTestCallback,
                                                              AsyncOperationManager.CreateOperation(null));
                m_isRunning = true;
            }

            return result;
        }

        /// <summary>
        /// The inner stream stays open when the SslStream is disposed. TLS 1.0 to 1.2 are allowed,
        /// the hostname is the target name, and revocation is not checked. A failed handshake
        /// throws AuthenticationException, which DoImapTest maps to InvalidCertificate.
        /// </summary>
        Stream SslNegotiation(Stream stream)
        {
            SslStream sslStream = new SslStream(stream, true, CertificateManager.CustomCertificateValidation);
            sslStream.AuthenticateAsClient(m_hostname, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
            return sslStream;
        }

        #endregion Methods

        /// <summary>
        /// Any unexpected reply sets UnsupportedServer and ends the dialogue. Exceptions map to
        /// InvalidCertificate or CannotConnect. The client is closed in every case.
        /// </summary>
        private void DoImapTest()
        {
            const bool defaultForceCramMd5 = true;

            m_error = ImapTestError.None;
            m_timeoutTimer = new System.Threading.Timer(AbortClient);

            try
            {
                m_client = new TcpClient(m_hostname, m_port);
                // Ten-second limits make a stalled server raise an IO error, which ends up as
                // CannotConnect.
                m_client.ReceiveTimeout = 10000;
                m_client.SendTimeout = 10000;

                if (m_client.Connected == true)
                {
                    Stream stream;
                    NetworkStream networkStream = m_client.GetStream();
                    
                    if (networkStream != null)
                    {
                        // Tls means TLS from the first byte; StartTls upgrades later, after the
                        // capability check.
                        if (m_lineSecurity == LineSecurity.Tls)
                        {
                            stream = SslNegotiation(networkStream);
                        }
                        else
                        {
                            stream = networkStream;
                        }
                        
                        m_streamOperator = new StreamOperator(stream);
                        // The buffer reads through the stream operator, so once STARTTLS swaps the
                        // stream it reads decrypted lines.
                        var responseBuffer = new ResponseBuffer(new Zaltavex.GarviTra.Log.Logger.Helper("ImapTest"), m_streamOperator);
                        string response = responseBuffer.GetLine();

                        // The greeting must begin with "* OK"; a PREAUTH or BYE greeting counts as
                        // unsupported.
                        if (ResponseIsValid(response, "* OK"))
                        {
                            bool supportsAuthCramMd5 = true;
                            bool supportsStartTls = true;
                            bool supportsLine = true;

                            SendCommand("CAPABILITY");
                            
                            response = responseBuffer.GetLine();
                            // Expects the untagged CAPABILITY line first and the tagged OK as the
                            // very next line; any other untagged line in between makes the server
                            // unsupported.
                            if (ResponseIsValid(response, "* CAPABILITY"))
                            {
                                // Matching is by substring after upper-casing, so "auth=cram-md5"
                                // counts as "AUTH=CRAM-MD5".
                                string capabilityResponse = response.ToUpper();
                                supportsAuthCramMd5 = capabilityResponse.Contains("AUTH=CRAM-MD5");
                                supportsStartTls = capabilityResponse.Contains("STARTTLS");

                                response = responseBuffer.GetLine();
                                if (ResponseIsValid(response, "IWTEST OK"))
                                {
                                    if (m_lineSecurity == LineSecurity.StartTls)
                                    {
                                        if (supportsStartTls)
                                        {
                                            SendCommand("STARTTLS");

                                            response = responseBuffer.GetLine();
                                            if (response.StartsWith("IWTEST OK"))
                                            {
                                                // Upgrades the current stream in place; capabilities
                                                // are not requested again after the upgrade.
                                                m_streamOperator.AttachStream(SslNegotiation(stream));
                                            }
                                            else
                                            {
                                                supportsLine = false;
                                            }
                                        }
                                        else
                                        {
                                            supportsLine = false;
                                        }
                                    }

                                    // supportsLine is false only when STARTTLS was requested but
                                    // not advertised or not accepted.
                                    bool supported = supportsLine & supportsAuthCramMd5;

                                    if (supported)
                                    {
                                        // supported is true here, so this runs exactly when
                                        // defaultForceCramMd5 is true, which makes CRAM-MD5 the
                                        // choice whenever it is advertised.
                                        if (supported == defaultForceCramMd5)
                                        {
                                            SendCommand("AUTHENTICATE CRAM-MD5");

                                            response = responseBuffer.GetLine();
                                            // A "+ " continuation carries the base64 challenge;
                                            // any other reply, such as a tagged NO, is reported as
                                            // unsupported.
                                            if (ResponseIsValid(response, "+ "))
                                            {
                                                string challenge;
                                                if ((challenge = GetChallenge(response)) != null)
                                                {
                                                    // The answer is sent untagged, as continuation data.
                                                    m_streamOperator.WriteStream(string.Format("{0}\r\n", CalculateResponse(challenge)));
                                                    EvaluateResponseAndLogout(responseBuffer.GetLine(), m_streamOperator);
                                                }
                                            }
                                            else
                                            {
                                                m_error = ImapTestError.UnsupportedServer;
                                            }
                                        }
                                    }
                                    else if (supportsLine)
                                    {
                                        // Reached only when CRAM-MD5 is not advertised;
                                        // credentials go as quoted strings.
                                        SendCommand(string.Format("LOGIN {0} {1}", QuoteString(m_username), QuoteString(m_password)));
                                        EvaluateResponseAndLogout(responseBuffer.GetLine(), m_streamOperator);
                                    }
                                    else
                                    {
                                        m_error = ImapTestError.UnsupportedServer;
                                    }
                                }
                                else
                                {
                                    m_error = ImapTestError.UnsupportedServer;
                                }
                            }
                            else
                            {
                                m_error = ImapTestError.UnsupportedServer;
                            }
                        }
                        else
                        {
                            m_error = ImapTestError.UnsupportedServer;
                        }
                    }
                }
            }
            catch (WebException webException)
            {
                if (webException.Status == WebExceptionStatus.TrustFailure)
                {
                    m_error = ImapTestError.InvalidCertificate;
                }
                else
                {
                    m_error = ImapTestError.CannotConnect;
                }
            }
            catch (AuthenticationException)
            {
                m_error = ImapTestError.InvalidCertificate;
            }
            catch (Exception)
            {
                m_error = ImapTestError.CannotConnect;
            }
            finally
            {
                CloseClient();
            }
        }

        /// <summary>
        /// A reply not tagged OK means InvalidCredentials and no logout. On success, LOGOUT is sent
        /// and its reply is not read.
        /// </summary>
        private void EvaluateResponseAndLogout(string response, StreamOperator streamOperator)
        {
            if (ResponseIsValid(response, "IWTEST OK") == false)
            {
                m_error = ImapTestError.InvalidCredentials;
                return;
            }

            streamOperator.WriteStream("IWTEST LOGOUT\r\n");
        }

        private void CloseClient()
        {
            lock (Locker)
            {
                if (m_client != null)
                {
                    m_client.Close();
                }
            }
        }

        private void SendCommand(string command)
        {
            SendCommand(m_prefix, command);
        }

        /// <summary>
        /// Writes a line such as "IWTEST CAPABILITY\r\n". Nothing is written when no stream
        /// operator exists yet.
        /// </summary>
        private void SendCommand(string prefix, string command)
        {
            if (m_streamOperator != null)
            {
                m_streamOperator.WriteStream(string.Format("{0} {1}\r\n", prefix, command));
            }
        }

        /// <summary>
        /// Timer callback signature; the state argument is ignored.
        /// </summary>
        private void AbortClient(object state)
        {
            CloseClient();
        }

        /// <summary>
        /// Null or empty replies are invalid whatever the expected start.
        /// </summary>
        static bool ResponseIsValid(string response, string start)
        {
            return string.IsNullOrEmpty(response) == false && response.StartsWith(start);
        }

        /// <summary>
        /// Strips CR and LF so a value cannot end the command line early. Backslashes are escaped
        /// before quotes so the backslashes added for quotes are not doubled. For example, a"b\c
        /// becomes "a\"b\\c". A null value gives "".
        /// </summary>
        static string QuoteString(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }

            string escaped = value.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Returns everything after the first "+ ", for example "abc" from "+ abc", or null when
        /// there is no match.
        /// </summary>
        static string GetChallenge(string response)
        {
            string challenge = null;
            Regex regex = new Regex(@"\+ (?<CHALLENGE>.*)");
            Match match = regex.Match(response);
            if (match.Success)
            {
                challenge = match.Groups["CHALLENGE"].Value;
            }

            return challenge;
        }

        /// <summary>
        /// Keys HMAC-MD5 with the UTF-8 password and hashes the decoded challenge. The result is
        /// written as 32 lowercase hex digits without dashes, then "username hex" is base64-encoded
        /// from ASCII. A challenge that is not valid base64 throws FormatException, which
        /// DoImapTest reports as CannotConnect.
        /// </summary>
        string CalculateResponse(string challenge)
        {
            HMACMD5 hmacMD5 = new HMACMD5(Encoding.UTF8.GetBytes(m_password));
            string hashed = BitConverter.ToString(hmacMD5.ComputeHash(Convert.FromBase64String(challenge))).ToLowerInvariant().Replace("-", "");
            string combine = string.Format("{0} {1}", m_username, hashed);
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(combine));
        }

        #region callbacks

        /// <summary>
        /// EndInvoke would rethrow a worker exception, but DoImapTest catches all of them, so this
        /// always continues. PostOperationCompleted runs OnImapTestCompleted on the captured
        /// context and ends the operation. Cancelled is always false.
        /// </summary>
        void ImapTestCallback(IAsyncResult asyncResult)
        {
            lock (Locker)
            {
                AsyncResult result = (AsyncResult)asyncResult;
                ImapTestDelegate caller = (ImapTestDelegate)result.AsyncDelegate;

                caller.EndInvoke(asyncResult);

                m_isRunning = false;

                ImapTestAsyncCompletedEventArgs e =
                  new ImapTestAsyncCompletedEventArgs(new ImapTestResult(), false, m_error);

                ((AsyncOperation)asyncResult.AsyncState).PostOperationCompleted(
                  delegate(object state)
                  {
                      OnImapTestCompleted((ImapTestAsyncCompletedEventArgs)state);
                  },
                  e);
            }
        }

        #endregion callbacks

        #region events

        /// <summary>
        /// The handler is copied under the lock and invoked outside it, so handlers can subscribe
        /// or unsubscribe without blocking on the lock.
        /// </summary>
        private void OnImapTestCompleted(ImapTestAsyncCompletedEventArgs e)
        {
            ImapTestAsyncCompletedEventHandler handler;
            lock (m_locker)
            {
                handler = m_imapTestCompleted;
            }

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
