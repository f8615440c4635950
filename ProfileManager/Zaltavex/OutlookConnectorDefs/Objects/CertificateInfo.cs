using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
    /// <summary>
    /// This class provides an relevant information about certificate. It is derived 
    /// from System SDK call. The information could be for example who issued this certificate,
    /// or within which time intervall is certificate valid.
    /// </summary>
    public class CertificateInfo
    {
        #region Properties

        /// <summary>
        /// Hostname, which certificate was issued for.
        /// </summary>
        public string CertificateHostname
        {
            get; private set;
        }

        /// <summary>
        /// Hostname we are trying to access. Could be ip or DNS hostnam.
        /// </summary>
        public string TargetSiteHostname
        {
            get; private set;
        }

        /// <summary>
        /// Start of certificate validity.
        /// </summary>
        public DateTime NotValidBefore
        {
            get; private set;
        }

        /// <summary>
        /// End of certificate validity.
        /// </summary>
        public DateTime NotValidAfter
        {
            get; private set;
        }

        /// <summary>
        /// Information about Certificate owner who actually use and own this server.
        /// The input data which we process is usually similar to format CN=..., O=..., L=..., S=..., C=...
        /// </summary>
        public AuthorityDetails Owner
        {
            get; private set;
        }

        /// <summary>
        /// Information about Certificate issuer. Issuer is an entity who signed this certificate.
        /// The input data which we process is usually similar to format CN=..., O=..., L=..., S=..., C=...
        /// </summary>
        public AuthorityDetails Issuer
        {
            get; private set;
        }

        /// <summary>
        /// Indicates wheter SSL certificate hostname is the same as hostname we are trying to access.
        /// </summary>
        public bool HostnameMismatch
        {
            get; private set;
        }

        /// <summary>
        /// Indicates whether there is no certificate at all.
        /// </summary>
        public bool NoCertificate
        {
            get; private set;
        }

        /// <summary>
        /// Flags with information about what was wrong in chain.
        /// </summary>
        public X509ChainStatusFlags ChainStatus
        {
            get
            {
                return m_chainStatus;
            }
        }

        /// <summary>
        /// Certificate itself.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                return m_certificate;
            }
        }

        #endregion Properties

        #region Members

        /// <summary>
        /// Certificate object.
        /// </summary>
        private X509Certificate2 m_certificate;

        /// <summary>
        /// Chain which we use to validate SSL and store information about chain status.
        /// </summary>
        private X509Chain m_chain;

        /// <summary>
        /// Flags object which represents what is wrong in chain and why.
        /// </summary>
        private X509ChainStatusFlags m_chainStatus;

        /// <summary>
        /// Owner.
        /// </summary>
        private AuthorityDetails m_owner = new AuthorityDetails();

        /// <summary>
        /// Issuer.
        /// </summary>
        private AuthorityDetails m_issuer = new AuthorityDetails();

        /// <summary>
        /// Contains all precompiled regular expressions.
        /// </summary>
        private Dictionary<string, Regex> m_rgxPool = new Dictionary<string, Regex>();

        #endregion Members

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="certificate">Certificate object.</param>
        /// <param name="chain">Chain/Chain factory object.</param>
        /// <param name="sslPolicyErrors">Flags with information about all errors which could appear by validating Certificate.</param>
        /// <param name="targetHostname"> Destination hostname which we want to access.</param>
        public CertificateInfo(X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, string targetHostname)
        {
            // Only the name-mismatch bit of the policy errors is stored; other policy error bits
            // are not kept.
            HostnameMismatch = ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch);
            // Certificate and chain must not be null; both are stored before parsing.
            Parse(m_certificate = certificate, m_chain = chain);
            TargetSiteHostname = targetHostname;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Parse certificate information. Constructor's body.
        /// </summary>
        /// <param name="certificate"></param>
        private void Parse(X509Certificate2 certificate, X509Chain chain)
        {
            // The first CN in the subject, or null if the subject has none.
            CertificateHostname = GetAttribute(Attributes.CN, certificate.SubjectName.Name);
            NotValidBefore = certificate.NotBefore;
            NotValidAfter = certificate.NotAfter;

            Issuer = GetAuthorityDetails(certificate.Issuer);
            Owner = GetAuthorityDetails(certificate.Subject);

            // An empty status list leaves ChainStatus at NoError.
            X509ChainStatus[] status = chain.ChainStatus;
            if (status == null
                || status.Length <= 0)
            {
                return;
            }

            foreach (X509ChainStatus cs in status)
            {
                // Flags from all chain elements are merged by OR; a repeated flag changes nothing
                // and order does not matter.
                AddChainStatus(cs.Status);
            }
        }

        /// <summary>
        /// Add chain status.
        /// </summary>
        /// <param name="status">Chain Status.</param>
        private void AddChainStatus(X509ChainStatusFlags status)
        {
            if ((m_chainStatus & status) != status)
            {
                m_chainStatus |= status;
            }
        }

        /// <summary>
        /// Processes given string and extract all needded data.
        /// </summary>
        /// <param name="inputData">String containing all informations about attribute.</param>
        /// <returns></returns>
        private AuthorityDetails GetAuthorityDetails(string inputData)
        {
            // Each field is null when its attribute is absent; Locality is read from the L
            // attribute. With "CN=host, O=Org, C=US", CommonName is "host", Organization "Org",
            // Country "US" and Email null.
            return new AuthorityDetails()
            {
                CommonName = GetAttribute(Attributes.CN, inputData),
                Email = GetAttribute(Attributes.E, inputData),
                Locality = GetAttribute("L", inputData),
                StateOfResidence = GetAttribute(Attributes.ST, inputData),
                Organization = GetAttribute(Attributes.O, inputData),
                OrganizationUnit = GetAttribute(Attributes.OU, inputData),
                Country = GetAttribute(Attributes.C, inputData),
                Street = GetAttribute(Attributes.STREET, inputData),
                CompleteDistinguishedName = inputData
            };
        }

        /// <summary>
        /// Retrieves compiled Regular expression. If compiled regex does not exists, then new instance is constructed.
        /// </summary>
        /// <param name="attribute">Attribute which we are looking for in string.</param>
        /// <returns>Returns compiled regex.</returns>
        private Regex GetRegex(string attribute)
        {
            Regex rgx;
            // Regexes are cached per instance, keyed by attribute name.
            if (!m_rgxPool.TryGetValue(attribute, out rgx))
            {
                // The lookbehind requires start, comma or whitespace before the name, so T does
                // not match inside "ST=x". Matching ignores case, so "cn=" also counts. The value
                // runs up to the next comma, so a value containing a comma is cut there. The
                // attribute also names the capture group, so it must be a valid group name.
                m_rgxPool.Add(attribute, rgx = new Regex(string.Format(@"(?<![^,\s]){0}=(?<{0}>[^,]+)", attribute),
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
            }

            return rgx;
        }

        /// <summary>
        /// Parse given string with given attribute.
        /// </summary>
        /// <param name="attribute">Attribute we are looking for.</param>
        /// <param name="input">String which contains information abou certificate.</param>
        /// <returns>String containing extracted attribute value</returns>
        private string GetAttribute(string attribute, string input)
        {
            string result = null;

            Regex rgx = GetRegex(attribute);
            // Only the first occurrence is used; in "CN=a, CN=b" the result is "a".
            Match match = rgx.Match(input);
            if (match.Success)
            {
                result = match.Groups[attribute].Value;
            }

            return result;
        }

        #endregion Methods

        /// <summary>
        /// Information about entity who signed certificate.
        /// </summary>
        public class AuthorityDetails
        {
            /// <summary>
            /// Attribute CN.
            /// </summary>
            public string CommonName
            {
                get;
                set;
            }

            /// <summary>
            /// Attribute E for Email.
            /// </summary>
            public string Email
            {
                get;
                set;
            }

            /// <summary>
            /// Attribute T for Locality.
            /// </summary>
            public string Locality
            {
                get;
                set;
            }

            /// <summary>
            /// Attribute ST for State of residence.
            /// </summary>
            public string StateOfResidence
            {
                get;
                set;
            }

            /// <summary>
            /// Attribute O for organization.
            /// </summary>
            public string Organization
            {
                get;
                set;
            }

            /// <summary>
            /// Attribute OU for organization unit.
            /// </summary>
            public string OrganizationUnit
            {
                get;
                set;
            }

            /// <summary>
            /// Attribute C for Country.
            /// </summary>
            public string Country
            {
                get;
                set;
            }

            /// <summary>
            /// Attribute Strett.
            /// </summary>
            public string Street
            {
                get;
                set;
            }

            /// <summary>
            /// Contains all attributes in one string.
            /// </summary>
            public string CompleteDistinguishedName
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Group all needed attributes to one structure.
        /// </summary>
        private struct Attributes
        {
            public const string CN = "CN";
            public const string E = "E";
            public const string T = "T";
            public const string ST = "ST";
            public const string O = "O";
            public const string OU = "OU";
            public const string C = "C";
            public const string STREET = "STREET";
            public const string ALL = "ALL";
        }
    }
}
