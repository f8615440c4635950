/*
 * Declares a single check that turns certificate information into a validation result.
 */
using Zaltavex.OutlookConnectorDefs.Objects;
using System.Security.Cryptography.X509Certificates;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Certificates
{
    public interface ICertificateValidation
    {
        CertificateValidationResult TrustCertificate(CertificateInfo certificateInfo);
    }
}
