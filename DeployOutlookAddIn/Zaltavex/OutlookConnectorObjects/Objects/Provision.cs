using System;
using System.Collections.Generic;
using Zaltavex.GarviTra.Parsers;

namespace Zaltavex.OutlookConnectorObjects.Objects
{
    public class Provision
    {
        /// <summary>
        /// Key strings are upper-case because Parse upper-cases incoming field names; the mode
        /// arrives under the field name TYPE.
        /// </summary>
        private struct ProvisionKey
        {
            public const string Name = "NAME";
            public const string Value = "VALUE";
            public const string Mode = "TYPE";
            public const string Timestamp = "TIMESTAMP";
        }

        /// <summary>
        /// Gets the name of the provision.
        /// </summary>
        public string Name
        {
            get
            {
                // Throws KeyNotFoundException when the field was absent from the parsed input, so
                // check IsValid before reading these properties.
                return m_provisionedSettings[ProvisionKey.Name];
            }
        }

        /// <summary>
        /// Gets the value for the provision.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value
        {
            get
            {
                return m_provisionedSettings[ProvisionKey.Value];
            }
        }

        /// <summary>
        /// Gets the time stamp. This time stamp hold information about the time when this
        /// provision was created.
        /// </summary>
        public string Timestamp
        {
            get
            {
                return m_provisionedSettings[ProvisionKey.Timestamp];
            }
        }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        public string Mode
        {
            get
            {
                return m_provisionedSettings[ProvisionKey.Mode];
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this provision is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Provision"/> class.
        /// </summary>
        /// <param name="receivedProvision">The raw representation of the provisionining info.</param>
        public Provision(string receivedProvision)
        {
            // A malformed string still yields an instance; only IsValid reports the failure.
            IsValid = Parse(receivedProvision);
        }

        /// <summary>
        /// Field initializers run before any constructor body, so the dictionary already exists
        /// when Parse runs.
        /// </summary>
        private Dictionary<string, string> m_provisionedSettings = new Dictionary<string, string>();

        /// <summary>
        /// No format check here: IsValid is true even when timestamp is not an integer.
        /// </summary>
        public Provision(string name, string value, string timestamp, string mode)
        {
            m_provisionedSettings.Add(ProvisionKey.Name, name);
            m_provisionedSettings.Add(ProvisionKey.Mode, mode);
            m_provisionedSettings.Add(ProvisionKey.Timestamp, timestamp);
            m_provisionedSettings.Add(ProvisionKey.Value, value);

            IsValid = true;
        }

        /// <summary>
        /// Parses the specified raw data.
        /// </summary>
        /// <param name="receivedProvision">The raw data to be parsed.</param>
        /// <returns>
        ///   <c>True</c> if the parsing passed, <c>False</c> otherwise.
        /// </returns>
        private bool Parse(string receivedProvision)
        {
            if (!string.IsNullOrEmpty(receivedProvision))
            {

                string[] rawParts = receivedProvision.Split('&');
                if(rawParts != null)
                {
                    if(rawParts.Length > 0)
                    {
                        foreach(string s in rawParts)
                        {
                            string[] parts = s.Split('=');
                            if(parts != null)
                            {
                                if(parts.Length == 2)
                                {
                                    // Keys are upper-cased and values URL-decoded. A field
                                    // repeated in the input makes Add throw ArgumentException out
                                    // of the constructor. Pieces without exactly one '=', such as
                                    // "flag" or "a=b=c", are skipped.
                                    m_provisionedSettings.Add(parts[0].ToUpperInvariant(), Conversions.URLDecode(parts[1]));
                                }
                            }
                        }
                    }
                }
            }

            // Valid only with all four fields and an Int32 timestamp. Example:
            // "name=a&value=b&type=c&timestamp=42" is valid; a missing field, "timestamp=1.5",
            // null or empty input gives false.
            return (
                m_provisionedSettings.ContainsKey(ProvisionKey.Name) &&
                m_provisionedSettings.ContainsKey(ProvisionKey.Value) &&
                m_provisionedSettings.ContainsKey(ProvisionKey.Timestamp) &&
                m_provisionedSettings.ContainsKey(ProvisionKey.Mode) &&
                Int32.TryParse(m_provisionedSettings[ProvisionKey.Timestamp], out int timestamp));
        }
    }
}
