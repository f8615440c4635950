using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
	/// <summary>
	/// Command for IMAP CRAM-MD5 authentication
	/// </summary>
	public class CmdCramMd5 : ImapCommand
	{
		string m_username;
		string m_password;
		string m_challenge;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		public CmdCramMd5(string username, string password) : base("CmdCramMd5")
		{
			m_username = username;
			m_password = password;
		}

		/// <summary>
		/// Get command string
		/// </summary>
		/// <returns></returns>
		public override string GetCommandString()
		{
			// Created sends AUTHENTICATE. After a continuation the next call sends the digest. Any
			// other state returns an empty string.
			switch (m_commandState)
			{
				case CommandState.Created:
					{
						m_commandState = CommandState.InProgress;
						return TagCommand(m_commandString = string.Format("AUTHENTICATE CRAM-MD5"));
					}
				case CommandState.Continue:
					{
						// The digest goes out untagged, as the answer to the "+" continuation.
						return CalculateDigest();
					}
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// set command response
		/// </summary>
		/// <param name="response"></param>
		public override void SetResponse(string response)
		{
			m_responseStatus = ValidateResponse(response);
			switch (m_responseStatus)
			{
				case ResponseStatus.Ok:
					{
						m_commandState = CommandState.Completed;
						break;
					}
				case ResponseStatus.Bad:
					{
						m_commandState = CommandState.BadCommand;
						break;
					}

				case ResponseStatus.No:
					{
						m_commandState = CommandState.NoCommand;
						break;
					}
				case ResponseStatus.Continue:
					{
						// The challenge is stored before the state becomes Continue, so the
						// following GetCommandString can use it.
						GetChallenge(response);
						m_commandState = CommandState.Continue;
						break;
					}
				case ResponseStatus.Untagged:
					if (ServerTerminatedConnection(response))
					{
						m_commandState = CommandState.Disconnected;
						return;
					}
					m_commandState = CommandState.InProgress;
					break;
				default:
					{
						m_commandState = CommandState.Error;
						break;
					}
			}
		}

		/// <summary>
		/// Parse response so we can retrieve challenge
		/// </summary>
		/// <param name="response"></param>
		private void GetChallenge(string response)
		{
			// The challenge is the base64 text after "+ ".
			Regex rgx = new Regex(@"\+ (?<CHALLENGE>.*)");
			Match match = rgx.Match(response);

			if (true == match.Success)
			{
				m_challenge = match.Groups["CHALLENGE"].Value;
			}
		}

		/// <summary>
		/// Digest caluclator according to CRAM-MD5 rules
		/// </summary>
		/// <returns></returns>
		private string CalculateDigest()
		{
			// The key is the UTF-8 bytes of the password. HMAC hashes keys longer than 64 bytes
			// first.
			byte[] keyBytes = Encoding.UTF8.GetBytes(m_password);

			using (HMAC md5 = new HMACMD5(keyBytes))
			{
				byte[] receivedBytes = Convert.FromBase64String(m_challenge);

				//get results of calculation
				byte[] resultBytes = md5.ComputeHash(receivedBytes);

				//convert to hex string
				string hexResult = BitConverter.ToString(resultBytes).ToLowerInvariant().
					Replace("-", "");

				// CRAM-MD5 answer: the user name, a space, then 32 lowercase hex characters.
				string responseString = string.Format("{0} {1}", m_username, hexResult);

				//return calculated string encoded in base64
				return Convert.ToBase64String(Encoding.ASCII.GetBytes(responseString));
			}
		}
	}
}
