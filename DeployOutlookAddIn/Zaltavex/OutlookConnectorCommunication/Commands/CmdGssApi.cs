/*
 * Runs IMAP AUTHENTICATE GSSAPI as a challenge-response exchange driven by GssapiSession. The
 * first GetCommandString sends the AUTHENTICATE line. Each '+' continuation from the server is
 * stored by SetResponse and moves the command to Continue, and the next GetCommandString answers
 * it through EvaluateChallenge. While the security context is being set up, challenges go to
 * InitializeClient, which reports through m_initialized when setup is done. After that, challenges
 * are decrypted and answered with a fixed encrypted reply, and the tagged OK, NO or BAD ends the
 * exchange.
 */
using System;
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Commands.GssApi;
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdGssApi : ImapCommand
    {
        private GssapiSession m_session;
        /// <summary>
        /// Set by InitializeClient through its out parameter. It decides whether EvaluateChallenge
        /// continues context setup or uses the established context.
        /// </summary>
        private bool m_initialized;
        private string m_challenge;

        #region Public methods

        public CmdGssApi(string hostname) : base("CmdGssAPI")
        {
            // Credentials are acquired at construction for the service name 'imap/' plus the host
            // name, passing "Kerberos" to AcquireCredentials.
            m_session = new GssapiSession("imap/" + hostname);
            m_session.AcquireCredentials("Kerberos");
            m_initialized = false;
        }

        public override string GetCommandString()
        {
            // In states other than Created and Continue there is nothing to send, so an empty
            // string is returned.
            switch (m_commandState)
            {
                case CommandState.Created:
                    m_commandState = CommandState.InProgress;
                    // Clearing the flag here makes a restarted exchange begin context setup again.
                    m_initialized = false;

                    return TagCommand(m_commandString = string.Format("AUTHENTICATE GSSAPI"));

                case CommandState.Continue:
                    return EvaluateChallenge(m_challenge);

                default:
                    return string.Empty;
            }
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);

            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    return;

                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    return;

                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    return;

                case ResponseStatus.Continue:
                    GetChallenge(response);

                    m_commandState = CommandState.Continue;
                    return;

                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                        m_commandState = CommandState.InProgress;

                    return;

                default:
                    m_commandState = CommandState.Error;
                    return;
            }
        }

        #endregion Public methods

        private void GetChallenge(string response)
        {
            // Everything after '+ ' is taken as the base64 challenge. A line without that prefix
            // leaves the challenge empty.
            Regex rgx = new Regex("\\+ (?<CHALLENGE>.*)");
            Match match = rgx.Match(response);

            if (match.Success)
            {
                m_challenge = match.Groups["CHALLENGE"].Value;
            }
            else
            {
                m_challenge = "";
            }
        }

        private string EvaluateChallenge(string b64Challenge)
        {
            try
            {
                byte[] challenge = null;

                // An empty or missing challenge stays null instead of being decoded.
                if (!string.IsNullOrEmpty(b64Challenge))
                {
                    challenge = Convert.FromBase64String(b64Challenge);
                }

                if (!m_initialized)
                {
                    byte[] response = m_session.InitializeClient(challenge, out m_initialized);
                    // A null token from InitializeClient is sent as an empty base64 string.
                    return Convert.ToBase64String(response ?? new byte[] { });
                }
                else
                {
                    byte[] decryptedChallenge = m_session.DecryptMessage(challenge);

                    byte[] decryptedResponse = new byte[] { 1, 0, 0, 0 };
                    byte[] encryptedResponse = m_session.EncryptMessage(decryptedResponse);

                    return Convert.ToBase64String(encryptedResponse ?? new byte[] { });
                }
            }
            catch
            {
                // Any failure, such as invalid base64 in the challenge, produces an empty reply
                // line instead of an exception.
                return "";
            }
        }
    }
}
