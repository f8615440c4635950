using Zaltavex.OutlookConnectorDefs.Objects;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Certificates
{
    /// <summary>
    /// Manages certificates. This interface does not deploy any implementation, only defines set of rules the implementation must provide.
    /// </summary>
    public interface ICertificateManager
    {
        #region Properties

        /// <summary>
        /// Provides access to all certificates which are currently stored within application.
        /// </summary>
        List<StoredCertificate> StoredCertificates
        {
            // The returned list is exposed directly, so callers may see or make changes to it.
            get;
        }

        /// <summary>
        /// Total amount of certificates which are stored within application.
        /// </summary>
        int CertificatesCount
        {
            // Expected to match the number of entries in StoredCertificates.
            get;
        }

        #endregion Properties

        /// <summary>
        /// Removes given certificate from certificate storage.
        /// </summary>
        /// <param name="storedCertificate">The Certificate we want to remove.</param>
        /// <returns>Returns true if all goes ok, otherwise returns false.</returns>
        bool RemoveCertificate(StoredCertificate storedCertificate);
    }
}
