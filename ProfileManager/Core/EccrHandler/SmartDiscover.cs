/*
 * Runs the account discovery on a background thread started by BeginSmartDiscover and reports the
 * outcome in a single SmartDiscoverCompleted event. DoSmartDiscover picks the host, then
 * DiscoverIncoming tries IMAP logins through ImapTest; only after a successful login are the SMTP
 * and, when m_groupwareOnly is set, POP3 ports probed with a bare greeting check. Results go into
 * one SmartDiscoverDetails, which stays null in the event data when IMAP fails or an exception
 * occurs. The Installer singleton supplies preset hosts and ports and receives the found flags,
 * and m_locker guards the event's handler list and each IMAP test's completion flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using ZaltaVex.OutlookConnectorCommunication.Certificates;
using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;

namespace Setup.Core.EccrHandler
{
    /// <summary>
    /// Finds the server settings of the Zaltavex server for an e-mail address and password.
    /// <para>The server is the e-mail address' domain (or the incoming host name already set on the installer);
    /// its IMAP ports are tried with the login (ImapTest), then its SMTP and POP3 ports are probed.</para>
    /// </summary>
    public class SmartDiscover
    {
        #region Public data structures

        /// <summary>
        /// TrustCertificate means the IMAP server's certificate was rejected; None is also reported
        /// when nothing was found, and then the details are null.
        /// </summary>
        public enum SmartDiscoverError
        {
            None,
            TrustCertificate
        }

        public class SmartDiscoverDetails
        {
            public string EmailAddress { get; set; }
            public string DisplayName { get; set; }

            public string IncomingServer { get; set; }
            public string IncomingLogin { get; set; }
            public int IncomingPort { get; set; }
            public bool IncomingUseSsl { get; set; }

            public string OutgoingServer { get; set; }
            public string OutgoingLogin { get; set; }
            public int OutgoingPort { get; set; }
            public bool OutgoingUseSsl { get; set; }

            public string PopServer { get; set; }
            public string PopLogin { get; set; }
            public int PopPort { get; set; }
            public bool PopUseSsl { get; set; }
        }

        public class SmartDiscoverLicense
        {
            public string LicenseKey { get; set; }
        }

        public class SmartDiscoverResult
        {
            public SmartDiscoverDetails SmartDiscoverDetails { get; set; }
            public SmartDiscoverLicense SmartDiscoverLicense { get; set; }
        }

        /// <summary>
        /// Passes no Exception and no cancellation to the base class; failure shows only through
        /// ErrorType and a null SmartDiscoverDetails in DataPack.
        /// </summary>
        public class SmartDiscoverAsyncCompletedEventArgs : AsyncCompletedEventArgs
        {
            public SmartDiscoverAsyncCompletedEventArgs(SmartDiscoverResult dataPack, SmartDiscoverError errorType)
                : base(null, false, null)
            {
                DataPack = dataPack;
                ErrorType = errorType;
            }

            public SmartDiscoverResult DataPack { get; private set; }

            public SmartDiscoverError ErrorType { get; private set; }
        }

        public delegate void SmartDiscoverAsyncCompletedEventHandler(object sender, SmartDiscoverAsyncCompletedEventArgs e);

        #endregion

        /// <summary>
        /// Standard ports: implicit-TLS IMAP, plain IMAP, implicit-TLS SMTP, submission, plain
        /// SMTP, implicit-TLS POP3 and plain POP3; only 993, 465 and 995 are contacted with TLS.
        /// </summary>
        private const int ImapTlsPort = 993;
        private const int ImapPort = 143;
        private const int SmtpTlsPort = 465;
        private const int SmtpSubmissionPort = 587;
        private const int SmtpPort = 25;
        private const int PopTlsPort = 995;
        private const int PopPort = 110;
        /// <summary>
        /// Milliseconds: 10 s for each connect and greeting read, and three times that, 30 s, for a
        /// whole IMAP login test.
        /// </summary>
        private const int ProbeTimeout = 10000;

        private readonly string m_emailAddress;
        private readonly string m_password;
        private readonly bool m_groupwareOnly;
        /// <summary>
        /// Receives the completion event on its own thread when it needs invoking; if it also
        /// implements ICertificateValidation it is handed to CertificateManager and ImapTest as
        /// validator.
        /// </summary>
        private readonly ISynchronizeInvoke m_owner;
        private readonly object m_locker = new object();
        private SmartDiscoverAsyncCompletedEventHandler m_smartDiscoverCompleted;
        private Thread m_thread;

        public SmartDiscover(string emailAddress, string password, bool groupwareOnly, ISynchronizeInvoke owner)
        {
            // Null inputs become empty strings and the address is trimmed, so the parsing helpers
            // never see null.
            m_emailAddress = (emailAddress ?? string.Empty).Trim();
            m_password = password ?? string.Empty;
            m_groupwareOnly = groupwareOnly;
            m_owner = owner;
        }

        /// <summary>
        /// Custom accessors change the handler under m_locker, matching the copy taken in
        /// OnSmartDiscoverCompleted.
        /// </summary>
        public event SmartDiscoverAsyncCompletedEventHandler SmartDiscoverCompleted
        {
            add
            {
                lock (m_locker)
                {
                    m_smartDiscoverCompleted += value;
                }
            }
            remove
            {
                lock (m_locker)
                {
                    m_smartDiscoverCompleted -= value;
                }
            }
        }

        /// <summary>
        /// Returns at once; the result arrives through SmartDiscoverCompleted, and as a background
        /// thread it does not keep the process alive.
        /// </summary>
        public void BeginSmartDiscover()
        {
            m_thread = new Thread(DoSmartDiscover);
            m_thread.Name = "SmartDiscover";
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        private void DoSmartDiscover()
        {
            SmartDiscoverResult result = new SmartDiscoverResult();
            SmartDiscoverError error = SmartDiscoverError.None;

            try
            {
                // The validator is installed before any connection is made.
                ICertificateValidation validator = m_owner as ICertificateValidation;
                if (validator != null)
                {
                    CertificateManager.Instance.Initialize(validator);
                }

                string host = GetHostname();
                Log.Instance.Write(string.Format("SmartDiscover: {0} at {1}", m_emailAddress, host));

                // No host (no preset host and no '@' in the address): nothing is probed and the
                // event reports null details with error None.
                if (!string.IsNullOrEmpty(host))
                {
                    SmartDiscoverDetails details = new SmartDiscoverDetails();
                    ImapTest.ImapTestError imapError = DiscoverIncoming(host, details);
                    // A rejected certificate ends discovery with TrustCertificate; any other IMAP
                    // error leaves the details null with error None.
                    if (imapError == ImapTest.ImapTestError.InvalidCertificate)
                    {
                        error = SmartDiscoverError.TrustCertificate;
                    }
                    else if (imapError == ImapTest.ImapTestError.None)
                    {
                        // SMTP is probed only after a working IMAP login and reuses its host and
                        // login.
                        DiscoverOutgoing(host, details);
                        if (m_groupwareOnly)
                        {
                            DiscoverPop(host, details);
                        }

                        details.EmailAddress = m_emailAddress;
                        details.DisplayName = string.IsNullOrEmpty(Installer.Instance.DisplayName) ? GetLocalPart() : Installer.Instance.DisplayName;
                        result.SmartDiscoverDetails = details;
                    }
                    Log.Instance.Write(string.Format("SmartDiscover: IMAP result {0}", imapError));
                }
            }
            catch (Exception ex)
            {
                // Discovery ends with null details, the error type keeps its value, and the event
                // is still raised below.
                Log.Instance.WriteException("SmartDiscover", ex);
                result.SmartDiscoverDetails = null;
            }

            // Raised on every path, success or failure.
            OnSmartDiscoverCompleted(new SmartDiscoverAsyncCompletedEventArgs(result, error));
        }

        /// <summary>
        /// The incoming host set on the installer, else the domain of the e-mail address
        /// </summary>
        private string GetHostname()
        {
            // A preset incoming host takes precedence over the address domain.
            if (!string.IsNullOrEmpty(Installer.Instance.InHostname))
            {
                return Installer.Instance.InHostname;
            }

            int at = m_emailAddress.LastIndexOf('@');
            return (at >= 0) ? m_emailAddress.Substring(at + 1).Trim() : null;
        }

        private string GetLocalPart()
        {
            int at = m_emailAddress.LastIndexOf('@');
            // Requires at least one character before '@'; '@example.org' or an address without '@'
            // yields the whole address.
            return (at > 0) ? m_emailAddress.Substring(0, at) : m_emailAddress;
        }

        /// <summary>
        /// Logs in over IMAP: the port set on the installer, else IMAPS then IMAP; the e-mail address, then its local part, as login
        /// </summary>
        private ImapTest.ImapTestError DiscoverIncoming(string host, SmartDiscoverDetails details)
        {
            // A preset port is the only one tried; otherwise 993, then 143.
            int[] ports = (Installer.Instance.InPort > 0) ? new int[] { Installer.Instance.InPort } : new int[] { ImapTlsPort, ImapPort };
            ImapTest.ImapTestError error = ImapTest.ImapTestError.CannotConnect;

            foreach (int port in ports)
            {
                // TLS only on 993, so any other preset port is tried in plain text.
                Installer.LineSecurity security = (port == ImapTlsPort) ? Installer.LineSecurity.Tls : Installer.LineSecurity.Plain;
                // When the address has no '@', both entries are the same login and it is tried
                // twice.
                foreach (string login in new string[] { m_emailAddress, GetLocalPart() })
                {
                    error = RunImapTest(host, login, port, security);
                    Log.Instance.Write(string.Format("SmartDiscover: IMAP {0}:{1} ({2}) as {3}: {4}", host, port, Installer.LineSecurityLevelString(security), login, error));
                    // Success fills the incoming settings, flags the installer and stops all
                    // further attempts.
                    if (error == ImapTest.ImapTestError.None)
                    {
                        details.IncomingServer = host;
                        details.IncomingLogin = login;
                        details.IncomingPort = port;
                        details.IncomingUseSsl = (security == Installer.LineSecurity.Tls);
                        Installer.Instance.CompleteImapFound = true;
                        return error;
                    }
                    // Only refused credentials move on to the next login on the same port; any
                    // other error skips to the next port. Example: 993 cannot connect, then on 143
                    // the full address is refused and the local part succeeds.
                    if (error != ImapTest.ImapTestError.InvalidCredentials)
                    {
                        break;
                    }
                }
                // A certificate problem ends the search at once instead of falling back to plain
                // 143.
                if (error == ImapTest.ImapTestError.InvalidCertificate)
                {
                    return error;
                }
            }
            // The error of the last attempt made.
            return error;
        }

        /// <summary>
        /// Turns the asynchronous ImapTest into a blocking call: waits up to 30 s and returns
        /// CannotConnect if no completion arrived in time.
        /// </summary>
        private ImapTest.ImapTestError RunImapTest(string host, string login, int port, Installer.LineSecurity security)
        {
            ImapTest.ImapTestError error = ImapTest.ImapTestError.CannotConnect;
            bool completed = false;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                ImapTest imapTest = new ImapTest(host, login, m_password, security, port, m_owner as ICertificateValidation);
                ImapTest.ImapTestAsyncCompletedEventHandler handler = (sender, e) =>
                {
                    lock (m_locker)
                    {
                        // Only the first completion is recorded, under m_locker, before the
                        // waiting thread is released.
                        if (!completed)
                        {
                            completed = true;
                            error = e.ErrorType;
                            done.Set();
                        }
                    }
                };
                imapTest.ImapTestCompleted += handler;
                imapTest.BeginImapTest();
                done.WaitOne(3 * ProbeTimeout);
                // Unsubscribed after the wait, whether it completed or timed out.
                imapTest.ImapTestCompleted -= handler;
            }
            return error;
        }

        private void DiscoverOutgoing(string host, SmartDiscoverDetails details)
        {
            // A preset outgoing port is the only one tried; otherwise 465, 587, then 25.
            int[] ports = (Installer.Instance.OutPort > 0) ? new int[] { Installer.Instance.OutPort } : new int[] { SmtpTlsPort, SmtpSubmissionPort, SmtpPort };
            details.OutgoingServer = host;
            details.OutgoingLogin = details.IncomingLogin;
            // Fallback when no port answers: the last port in the list (25, or the preset port) in
            // plain text, with CompleteSmtpFound left unchanged.
            details.OutgoingPort = ports[ports.Length - 1];
            details.OutgoingUseSsl = false;

            foreach (int port in ports)
            {
                bool tls = (port == SmtpTlsPort);
                // The first port whose greeting starts with '220' is taken.
                if (ProbeGreeting(host, port, tls, "220"))
                {
                    details.OutgoingPort = port;
                    details.OutgoingUseSsl = tls;
                    Installer.Instance.CompleteSmtpFound = true;
                    break;
                }
            }
        }

        private void DiscoverPop(string host, SmartDiscoverDetails details)
        {
            details.PopServer = host;
            details.PopLogin = details.IncomingLogin;
            // Fallback when neither port answers: 110 in plain text. POP3 has no preset port; 995
            // with TLS is tried first, then 110, each expecting '+OK'.
            details.PopPort = PopPort;
            details.PopUseSsl = false;

            foreach (int port in new int[] { PopTlsPort, PopPort })
            {
                bool tls = (port == PopTlsPort);
                if (ProbeGreeting(host, port, tls, "+OK"))
                {
                    details.PopPort = port;
                    details.PopUseSsl = tls;
                    break;
                }
            }
        }

        /// <summary>
        /// Connects and reads the server's greeting line
        /// </summary>
        private bool ProbeGreeting(string host, int port, bool tls, string greeting)
        {
            bool found = false;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Connects asynchronously so the attempt can be abandoned after 10 s; the
                    // timeout is thrown and caught below like any other failure.
                    IAsyncResult connect = client.BeginConnect(host, port, null, null);
                    if (!connect.AsyncWaitHandle.WaitOne(ProbeTimeout))
                    {
                        throw new TimeoutException("no answer");
                    }
                    // Rethrows a connection error, such as a refused port.
                    client.EndConnect(connect);
                    // Bounds the greeting read to 10 s so a silent server cannot block ReadLine
                    // indefinitely.
                    client.ReceiveTimeout = ProbeTimeout;
                    client.SendTimeout = ProbeTimeout;

                    Stream stream = client.GetStream();
                    if (tls)
                    {
                        // Implicit TLS, so the handshake comes before the greeting: the
                        // certificate goes through CertificateManager.CustomCertificateValidation,
                        // the host is the expected server name, no client certificate is sent, TLS
                        // 1.0 to 1.2 are offered and revocation is not checked.
                        SslStream sslStream = new SslStream(stream, false, CertificateManager.CustomCertificateValidation);
                        sslStream.AuthenticateAsClient(host, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                        stream = sslStream;
                    }

                    // Only the first line is read; disposing the reader also closes the stream.
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string line = reader.ReadLine();
                        // E.g. '220 mail.example.org ESMTP' matches '220'; a closed connection
                        // gives null and counts as not found.
                        found = (line != null) && line.StartsWith(greeting);
                    }
                }
            }
            catch (Exception ex)
            {
                // Timeouts, refused connections, TLS failures and read timeouts all end here and
                // count as not found.
                Log.Instance.Write(string.Format("SmartDiscover: {0}:{1} not reached, {2}", host, port, ex.Message));
                found = false;
            }
            Log.Instance.Write(string.Format("SmartDiscover: {0}:{1} {2}", host, port, found ? "found" : "not found"));
            return found;
        }

        private void OnSmartDiscoverCompleted(SmartDiscoverAsyncCompletedEventArgs e)
        {
            SmartDiscoverAsyncCompletedEventHandler handler;
            lock (m_locker)
            {
                // Copied under the lock so subscribers changing meanwhile do not affect this
                // raise.
                handler = m_smartDiscoverCompleted;
            }

            if (handler != null)
            {
                // When the owner needs invoking, the handler is posted with BeginInvoke and this
                // thread does not wait; otherwise it runs on the discovery thread. With no
                // subscriber the result is dropped.
                if (m_owner != null && m_owner.InvokeRequired)
                {
                    m_owner.BeginInvoke(handler, new object[] { this, e });
                }
                else
                {
                    handler(this, e);
                }
            }
        }
    }
}
