using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Certificates
{
    /// <summary>
    /// Validates certificates. This interface does not deploy any implementation, only defines set of rules the implementation must provide.
    /// </summary>
    public interface ICertificateValidation
    {
        #region Methods

        /// <summary>
        /// Trust the certificate.
        /// </summary>
        /// <param name="certificateInfo">Object with information and functionality necessary to trust the certificate.</param>
        /// <returns>Returns vlidation result.</returns>
        CertificateValidationResult TrustCertificate(CertificateInfo certificateInfo);

        #endregion Methods
    }
}
