/*
 * Sends ServerVersion.VersionStr with x-zaltavex-server and reads the untagged lines that describe
 * the server. These give its version, protocol version, update version and URL, date and password
 * rules. ParseVersion routes each untagged line by keyword to one parser, which fills the matching
 * properties; a line with no known keyword is tried as a server version. The password line also
 * writes its raw value into ConnectorSettings and saves the settings. Properties keep the last
 * value parsed, and the tagged reply only sets the command state.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Enums;
using ZaltaVex.OutlookConnectorTools.Version;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdXZaltavexServer : ImapCommand
    {
        public string Version { get; private set; }
        public string ProtocolVersion { get; private set; }
        public string UpdateVersion { get; private set; }
        public string UpdateUrl { get; private set; }

        private Regex RgxUpdateVersion = new Regex(@"\* UPDATE \((?<VERSION>[0-9]+.[0-9]+.[0-9]+.[0-9]+)\)");
        private Regex RgxServerVersion = new Regex(@"\* (?<VERSION>[0-9]{1,2}.[0-9]{1,2}.[0-9]{1,2} .+)");
		private Regex RgxProtocolVersion = new Regex(@"\* VERSION \((?<VERSION>[0-9]+)\)");
        
		private Regex RgxOfficialVersion = new Regex(@"\* (?<VERSION>[0-9]{1,2}.[0-9]{1,2}.[0-9]{1,2})");
        /// <summary>
        /// Needs a four-digit year, a two-digit month and a two-digit day, joined by hyphens inside
        /// parentheses.
        /// </summary>
        private Regex RgxServerYear = new Regex(@"\* SERVERYEAR \((?<YEAR>[0-9]{4})-(?<MONTH>[0-9]{2})-(?<DAY>[0-9]{2})\)");
        private Regex RgxUpdateUrl = new Regex(@"\* UPDATEURL \((?<URL>.*?)\)");
        private Regex RgxServerPasswordExpired = new Regex(@"\* PASSWORDEXPIRED \((?<PASSWORDEXPIRED>.+)\)");

        public int ServerYear { get; private set; }
        public int ServerMonth { get; private set; }
        public int ServerDay { get; private set; }
        /// <summary>
        /// Password rule values stay 0 until a PASSWORDEXPIRED line sets them, and a key absent
        /// from that line keeps its earlier value.
        /// </summary>
        public int PassDisableAlias { get; private set; }
        public int PassLength { get; private set; }
        public int PassNumeric { get; private set; }
        public int PassUpperCaseChar { get; private set; }
        public int PassSpecialChar { get; private set; }
        public int PassChar { get; private set; }

        private List<Regex> m_regexVersions = new List<Regex>();

        //----------------------------------------------------------------------
        //! Compute default values from class members.
        //----------------------------------------------------------------------
        public CmdXZaltavexServer() : base("CmdXZaltavexServer")
        {
            // RgxServerVersion is tried first, so a version followed by a space and more text
            // keeps that text. A bare three-part version falls through to RgxOfficialVersion.
            m_regexVersions.Add(RgxServerVersion);
            m_regexVersions.Add(RgxOfficialVersion);

            Version = string.Empty;
            ProtocolVersion = string.Empty;
            UpdateVersion = string.Empty;
            UpdateUrl = string.Empty;
        }

        public override string GetCommandString()
        {
            // The version string is sent in double quotes as the argument after iwconnector.
            return TagCommand(String.Format("x-zaltavex-server iwconnector \"{0}\"", ServerVersion.VersionStr));
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);

            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        ParseVersion(response);
                        m_commandState = CommandState.InProgress;
                    }
                    break;
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    break;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }

        /// <summary>
        /// The order matters because the keywords overlap. UPDATEURL contains UPDATE, so it is
        /// tested first, and a line with both UPDATE and VERSION goes to the update branch. Only
        /// one parser runs per line.
        /// </summary>
        private void ParseVersion(string response)
        {
            if (response.Contains("UPDATEURL"))
            {
                UpdateUrl = AssignUrl(response);
            }
            else if (response.Contains("UPDATE"))
            {
                UpdateVersion = GetUpdateVersion(response);
            }
            else if (response.Contains("SERVERYEAR"))
            {
                GetServerDate(response);
            }
            else if (response.Contains("VERSION"))
            {
                ProtocolVersion = AssignProtocolVersion(response);
            }
            else if (response.Contains("PASSWORDEXPIRED"))
            {
                GetPasswordExperiedData(response);
            }
            else
            {
                // Any line matching none of the keywords replaces Version, with an empty string if
                // no version pattern matches either.
                Version = AssignVersion(response);
            }
        }

        private string AssignUrl(string line)
        {
            string url = string.Empty;
            Match match = RgxUpdateUrl.Match(line);
            if (match.Success)
            {
                url = match.Groups["URL"].Value;
            }
            return url;
        }

        private void GetServerDate(string line)
        {
            try
            {
                Match match = RgxServerYear.Match(line);
                if (match.Success)
                {
                    ServerYear = Int32.Parse(match.Groups["YEAR"].Value);
                    ServerMonth = Int32.Parse(match.Groups["MONTH"].Value);
                    ServerDay = Int32.Parse(match.Groups["DAY"].Value);
                }
            }
            catch (Exception)
            {
                ServerYear = 0;
                ServerMonth = 0;
                ServerDay = 0;
            }
        }

        private string GetUpdateVersion(string line)
        {
            string version = string.Empty;
            Match match = RgxUpdateVersion.Match(line);
            if (match.Success)
            {
                version = match.Groups["VERSION"].Value;
            }
            return version;
        }

        /// <summary>
        /// Returns the VERSION group of the first pattern that matches, or an empty string when
        /// none do; MatchVersion signals no match with null.
        /// </summary>
        private string AssignVersion(string line)
        {
            string strVersion = string.Empty;
            foreach (var regex in m_regexVersions)
            {
                if ((strVersion = MatchVersion(regex, line)) != null)
                {
                    break;
                }
            }

            if (strVersion != null)
            {
                return strVersion;
            }

            return string.Empty;
        }

        private string AssignProtocolVersion(string line)
        {
            string strVersion = string.Empty;
            Match match = RgxProtocolVersion.Match(line);
            if (match.Success)
            {
                strVersion = match.Groups["VERSION"].Value;
            }
            return strVersion;
        }

        private string MatchVersion(Regex regex, string line)
        {
            string version = null;
            Match match = regex.Match(line);
            if (match.Success)
            {
                try
                {
                    version = match.Groups["VERSION"].Value;
                }
                catch (Exception)
                {
                    Logger.Instance.WriteLog("Invalid regular expression");
                }
            }

            return version;
        }

        private void GetPasswordExperiedData(string line)
        {
            Match match = RgxServerPasswordExpired.Match(line);
            // The setting is cleared before matching, so a line that does not match leaves it
            // empty; the settings are saved either way.
            ConnectorSettings.Instance.ServerPasswordExpiration = string.Empty;
            if (match.Success)
            {
                string passExpired = match.Groups["PASSWORDEXPIRED"].Value;
                ConnectorSettings.Instance.ServerPasswordExpiration = passExpired;
                // The value is read as key=value pairs separated by &: for "length=8&numeric=1",
                // PassLength becomes 8 and PassNumeric becomes 1.
                foreach (Match pair in Regex.Matches(passExpired, @"(([^&=]+)=([^&=#]*))"))
                {
                    int value;
                    // A value that is not an integer becomes 0, and unknown keys are ignored.
                    int.TryParse(pair.Groups[3].Value, out value);
                    switch (pair.Groups[2].Value)
                    {
                        case "disablealias": PassDisableAlias = value; break;
                        case "length": PassLength = value; break;
                        case "numeric": PassNumeric = value; break;
                        case "uppercasechar": PassUpperCaseChar = value; break;
                        case "special": PassSpecialChar = value; break;
                        case "char": PassChar = value; break;
                    }
                }
            }
            ConnectorSettings.Instance.Save();
        }
    }
}
