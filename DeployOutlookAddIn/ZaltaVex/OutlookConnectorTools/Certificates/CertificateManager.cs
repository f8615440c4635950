using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ZaltaVex.OutlookConnectorTools.Certificates;

namespace ZaltaVex.OutlookConnectorTools.Certificates
{
    public class CertificateManager
    {
        #region TRUST / UNTRUST CERTIFICATE

        private volatile bool m_wired;
        private readonly object m_locker = new object();

        #endregion

        #region CONSTRUCTOR

        private CertificateManager()
        { }

        #endregion

        #region SINGLETON INSTANCE

        /// <summary>
        /// Returns singleton CertificateManager instance.
        /// </summary>
        public static CertificateManager Instance
        {
            get { return Nested.instance; }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Indicates, whether to trust or untrust the SSL certificate.
        /// </summary>
        public void EvaluateCertificateSettings(bool trust)
        {
            if (trust)
                TrustCertificate();
            else
                UntrustCertificate();                
        }

        /// <summary>
        /// Adds the custom validation to trust any SSL certificate
        /// (Every SSL Certificate will be VALID).
        /// </summary>
        private void TrustCertificate()
        {
            lock (m_locker)
            {
                // The flag keeps the delegate attached at most once. A second += would add another
                // copy, and the single -= in UntrustCertificate would leave one still attached.
                if (!m_wired)
                {
                    // ServerCertificateValidationCallback is static, so once wired this handler
                    // accepts certificates for every HTTPS request the AppDomain makes, not only
                    // those of this class.
                    ServicePointManager.ServerCertificateValidationCallback += CustomCertificateValidation;
                    m_wired = true;
                }
            }
        }

        /// <summary>
        /// Removes custom validation to trust any SSL certificate.
        /// </summary>
        private void UntrustCertificate()
        {
            lock (m_locker)
            {
                if (m_wired)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= CustomCertificateValidation;
                    m_wired = false;
                }
            }
        }

        #endregion

        #region STATIC METHODS

        /// <summary>
        /// Assumes, that every SSL Certificate is valid.
        /// </summary>
        private static bool CustomCertificateValidation(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // Returns true whatever the SslPolicyErrors, so any certificate passes while the
            // handler is wired.
            return true;
        }

        #endregion

        #region NESTED CLASS

        /// <summary>
        /// Aggressive singleton class.
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// An explicit static constructor stops beforefieldinit, so the instance is built on
            /// first use of Instance, with the CLR's type initialization keeping it thread-safe.
            /// </summary>
            static Nested()
            { }

            internal static readonly CertificateManager instance = new CertificateManager();
        }

        #endregion
    }
}
