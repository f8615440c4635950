/*
 * Declares access to stored certificates: the list, its count, and removing one entry with a
 * success result.
 */
using System.Collections.Generic;
using Zaltavex.OutlookConnectorDefs.Objects;
using System.Security.Cryptography.X509Certificates;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Certificates
{
    public interface ICertificateManager
    {
        List<StoredCertificate> StoredCertificates { get; } 

        int CertificatesCount { get; }

        bool RemoveCertificate(StoredCertificate storedCertificate);
    }
}
