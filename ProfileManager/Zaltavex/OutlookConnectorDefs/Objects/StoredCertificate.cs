using System.Security.Cryptography.X509Certificates;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
    /// <summary>
    /// Represents stored certificate.
    /// </summary>
    public class StoredCertificate
    {
        #region Properties

        /// <summary>
        /// Last IP or DNS hostname to which application tried to connect.
        /// </summary>
        public string Hostname
        {
            get; private set;
        }

        /// <summary>
        /// Unique ID of the Certificate.
        /// </summary>
        public string UniqueId
        {
            get; private set;
        }

        /// <summary>
        /// Indicates whether User selected Always or just Once.
        /// Once means just for current session. Always means permanently.
        /// </summary>
        public bool IsPermanent
        {
            get
            {
                // Mirrors IsTrusted, so a trusted certificate always reports as permanent and an
                // untrusted one never does.
                return IsTrusted;
            }
        }

        /// <summary>
        /// Certificate object itself.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get; private set;
        }

        /// <summary>
        /// Indicates whether certificate is trusted.
        /// </summary>
        public bool IsTrusted
        {
            get; private set;
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="uniqueId">Already existing unique id if exists.</param>
        /// <param name="isTrusted">Indicates whether certificate is trusted.</param>
        /// <param name="hostname">Last IP or DNS hostname to which application tried to connect.</param>
        /// <param name="certificate">The Certificate.</param>
        public StoredCertificate(string uniqueId, bool isTrusted, string hostname, X509Certificate2 certificate)
        {
            // Values are assigned only here, without null checks, and the certificate reference is
            // stored as passed.
            UniqueId = uniqueId;
            IsTrusted = isTrusted;
            Hostname = hostname;
            Certificate = certificate;
        }

        #endregion Constructor
    }
}
