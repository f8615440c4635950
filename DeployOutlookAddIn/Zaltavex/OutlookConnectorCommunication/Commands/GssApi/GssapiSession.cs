// STAND-IN: the real GssapiSession negotiates Kerberos (SSPI) for AUTHENTICATE GSSAPI (IMAP) and AUTH GSSAPI (SMTP).
// Kerberos cannot be had here, so this class only refuses: it acquires no credentials and every token call throws
// NotSupportedException, which CmdGssApi and SmtpServer catch in EvaluateChallenge (they then send an empty token and
// the server fails the authentication).
using System;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.OutlookConnectorCommunication.Commands.GssApi
{
    /// <summary>
    /// Client side of a GSSAPI (Kerberos) security context for the given service principal name (stand-in that refuses).
    /// </summary>
    public class GssapiSession
    {
        private readonly string m_servicePrincipalName;
        private string m_package;

        /// <summary>
        /// Token methods throw NotSupportedException, so callers must catch it around
        /// EvaluateChallenge.
        /// </summary>
        public GssapiSession(string servicePrincipalName)
        {
            m_servicePrincipalName = servicePrincipalName;
        }

        /// <summary>
        /// Acquires the credentials of the logged user for the security package (none here).
        /// </summary>
        public void AcquireCredentials(string package)
        {
            // Only records the package name for messages; no credentials are acquired.
            m_package = package;
            Logger.Instance.WriteLog(LogLevel.Warning, string.Format("GSSAPI: no {0} credentials available for {1}", m_package, m_servicePrincipalName));
        }

        /// <summary>
        /// Produces the next client token from the server challenge.
        /// </summary>
        public byte[] InitializeClient(byte[] challenge, out bool completed)
        {
            // completed is never true; the method always throws.
            completed = false;
            // m_package is null until AcquireCredentials runs, and String.Format then prints it as
            // nothing.
            throw new NotSupportedException(string.Format("GSSAPI ({0}) is not available for {1}", m_package, m_servicePrincipalName));
        }

        /// <summary>
        /// Unwraps a message of the established context.
        /// </summary>
        public byte[] DecryptMessage(byte[] message)
        {
            throw new NotSupportedException(string.Format("GSSAPI ({0}) is not available for {1}", m_package, m_servicePrincipalName));
        }

        /// <summary>
        /// Wraps a message in the established context.
        /// </summary>
        public byte[] EncryptMessage(byte[] message)
        {
            throw new NotSupportedException(string.Format("GSSAPI ({0}) is not available for {1}", m_package, m_servicePrincipalName));
        }
    }
}
