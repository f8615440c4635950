/*
 * Turns the data passed to a TLS certificate validation callback into a read-only summary. The
 * constructor records whether SslPolicyErrors contains a name mismatch and stores the certificate
 * and chain. Parse then copies the validity dates, takes the subject's common name, and splits the
 * subject and issuer distinguished names into AuthorityDetails. Each attribute value is found with
 * a regex for that attribute name, built on first use and cached in m_rgxPool for this instance.
 * Every status reported by the chain is merged into the single ChainStatus bitmask.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Net.Security;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
    public class CertificateInfo
    {
        public string CertificateHostname
        {
            get;
            private set;
        }
        public string TargetSiteHostname
        { 
            get;
            private set;
        }
        public DateTime NotValidBefore
        {
            get;
            private set;
        }
        public DateTime NotValidAfter
        {
            get;
            private set;
        }

        public AuthorityDetails Owner
        {
            get;
            private set;
        }
        public AuthorityDetails Issuer
        {
            get;
            private set;
        }

        public bool HostnameMismatch
        {
            get;
            private set;
        }
        public bool NoCertificate
        {
            get;
            private set;
        }

        public X509ChainStatusFlags ChainStatus
        {
            get { return m_chainStatus; }
        }

        public X509Certificate2 Certificate
        {
            get { return m_certificate; }
        }




        private X509Certificate2 m_certificate;
        private X509Chain m_chain;

        private X509ChainStatusFlags m_chainStatus;

        private AuthorityDetails m_owner = new AuthorityDetails();
        private AuthorityDetails m_issuer = new AuthorityDetails();
        private Dictionary<string, Regex> m_rgxPool = new Dictionary<string, Regex>();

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

        #region Contructor
        /// <summary>
        /// certificate and chain must be non-null, because Parse reads their members at once.
        /// TargetSiteHostname is set only after parsing, so nothing inside Parse can rely on it.
        /// </summary>
        public CertificateInfo(X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, string targetHostname)
        {
            // This is a bitwise test, so a mismatch is detected even when other policy errors are
            // reported with it.
            HostnameMismatch = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch;
            // The assignment expressions store both fields before Parse runs, so Certificate
            // returns the same object that was parsed.
            Parse(m_certificate = certificate, m_chain = chain);
            TargetSiteHostname = targetHostname;
        }
        #endregion

        #region Methods
        private void Parse(X509Certificate2 certificate, X509Chain chain)
        {
            // Performs the same CN lookup that GetAuthorityDetails does on the subject. A subject
            // without a CN leaves CertificateHostname null.
            CertificateHostname = GetAttribute("CN", certificate.SubjectName.Name);
            NotValidBefore = certificate.NotBefore;
            NotValidAfter = certificate.NotAfter;
            Issuer = GetAuthorityDetails(certificate.Issuer);
            Owner = GetAuthorityDetails(certificate.Subject);

            // A null or empty status array leaves m_chainStatus at its zero default,
            // X509ChainStatusFlags.NoError.
            X509ChainStatus[] chainStatus = chain.ChainStatus;
            if (chainStatus != null && chainStatus.Length > 0)
            {
                foreach (X509ChainStatus status in chainStatus)
                {
                    AddChainStatus(status.Status);
                }
            }
        }

        /// <summary>
        /// ORs the flag into the accumulated mask unless all its bits are already there, which
        /// gives the same result as a plain OR. Example: UntrustedRoot, then NotTimeValid, then
        /// UntrustedRoot again gives UntrustedRoot | NotTimeValid.
        /// </summary>
        private void AddChainStatus(X509ChainStatusFlags status)
        {
            if ((m_chainStatus & status) != status)
            {
                m_chainStatus |= status;
            }
        }

        /// <summary>
        /// Each field is looked up on its own in the same distinguished-name string. Absent
        /// attributes stay null, and the whole raw string is kept in CompleteDistinguishedName.
        /// Locality is searched with the literal "L", which Attributes does not define.
        /// </summary>
        private AuthorityDetails GetAuthorityDetails(string inputData)
        {
            AuthorityDetails authorityDetails = new AuthorityDetails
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

            return authorityDetails;
        }

        /// <summary>
        /// For attribute "O" the pattern is \bO=(?&lt;O&gt;[^,]+): a word boundary, the name and
        /// '=', then everything up to the next comma, captured in a group named after the
        /// attribute. The required '=' stops "O" from matching "OU=" and "ST" from matching
        /// "STREET=". IgnoreCase also accepts lower-case names.
        /// </summary>
        private Regex GetRegex(string attribute)
        {
            Regex result;
            if (!m_rgxPool.TryGetValue(attribute, out result))
            {
                m_rgxPool.Add(attribute, result = new Regex(string.Format("\\b{0}=(?<{0}>[^,]+)", attribute), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
            }
            return result;
        }

        /// <summary>
        /// Returns the first match only, or null when the attribute is absent. Example: in "CN=Mail
        /// Server, O=Sample, C=US", attribute "CN" yields "Mail Server" and "C" yields "US".
        /// </summary>
        private string GetAttribute(string attribute, string input)
        {
            string result = null;
            Match match = GetRegex(attribute).Match(input);
            if (match.Success)
            {
                result = match.Groups[attribute].Value;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// A mutable set of distinguished-name parts. Each property stays null unless
        /// GetAuthorityDetails found that attribute.
        /// </summary>
        public class AuthorityDetails
        {
            public string CommonName
            {
                get;
                set;
            }
            public string Email
            {
                get;
                set;
            }
            public string Locality
            {
                get;
                set;
            }
            public string StateOfResidence
            {
                get;
                set;
            }
            public string Organization
            {
                get;
                set;
            }
            public string OrganizationUnit
            {
                get;
                set;
            }
            public string Country
            {
                get;
                set;
            }
            public string Street
            {
                get;
                set;
            }
            public string CompleteDistinguishedName
            {
                get;
                set;
            }
        }
    }
}
