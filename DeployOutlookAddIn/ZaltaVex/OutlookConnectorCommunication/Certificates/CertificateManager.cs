/*
 * Decides whether TLS server certificates are accepted by hooking the process-wide
 * ServicePointManager validation callback, and remembers decisions per certificate and host.
 * Initialize loads saved decisions from the Certificates registry key into a static
 * case-insensitive dictionary, then attaches CustomCertificateValidation, and Uninitialize
 * detaches it. Certificates that pass the normal checks are accepted at once. Chain or name
 * problems go to the ICertificateValidation given to Initialize, and its answer is cached in
 * memory. A trusted answer is also written to the registry and to the current user's Root store.
 * All shared state is static and guarded by one lock.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Utils;
using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace ZaltaVex.OutlookConnectorCommunication.Certificates
{
    public class CertificateManager : ICertificateManager
    {
        #region Singleton

        private CertificateManager() { }

        /// <summary>
        /// Lazily created single instance: the explicit static constructor of the nested class
        /// keeps the instance from being built before Instance is first read.
        /// </summary>
        public static CertificateManager Instance
        {
            get { return Nested.instance; }
        }

        private class Nested
        {
            static Nested()
            {
            }
            internal static readonly CertificateManager instance = new CertificateManager();

        }

        #endregion

        #region Public properties

        public int CertificatesCount
        {
            get { return m_storedCertificates.Count; }
        }

        #endregion

        /// <summary>
        /// The body runs once until Uninitialize is called. The validator is set before the
        /// callback is attached, because the callback may use it on the very next handshake. A call
        /// made while already wired is ignored, including the validator it passes.
        /// </summary>
        public void Initialize(ICertificateValidation certificateValidation)
        {
            lock (m_locker)
            {
                if (!m_wired)
                {
                    m_certificateValidation = certificateValidation;
                    ReloadCertificates();
                    ServicePointManager.ServerCertificateValidationCallback += CustomCertificateValidation;
                    m_wired = true;
                }
            }
        }

        /// <summary>
        /// Detaches the callback but keeps the cache and the validator; a later Initialize reloads
        /// the cache from the registry.
        /// </summary>
        public void Uninitialize()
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

        /// <summary>
        /// Looks up the decision by certificate thumbprint plus host, so one certificate seen for
        /// two hosts is asked about twice. On a miss the validator is asked and the answer is
        /// cached either way. A rejection is therefore not asked again until the cache is reloaded,
        /// but only trusted answers are persisted.
        /// </summary>
        private static bool QuestionCertificateValidity(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // The host comes from the request URI when the sender is a WebRequest, and otherwise
            // from the configured hostname.
            string host = null;
            WebRequest request = sender as WebRequest;
            if (request != null)
            {
                host = request.RequestUri.Host;
            }
            else
            {
                host = ConnectorSettings.Instance.Hostname;
            }

            X509Certificate2 certificate = new X509Certificate2(cert);
            string uniqueId = CalculateThumbprint(certificate, host);

            if (m_storedCertificates.ContainsKey(uniqueId))
            {
                return m_storedCertificates[uniqueId].IsTrusted;
            }
            else
            {
                CertificateInfo certInfo = new CertificateInfo(certificate, chain, error, host);
                CertificateValidationResult certificateValidationResult = m_certificateValidation.TrustCertificate(certInfo);
                bool isValid = certificateValidationResult.IsTrusted;
                StoredCertificate userCertificate = new StoredCertificate(uniqueId, isValid, host, certificate);
                if (isValid)
                {
                    StoreCertificate(userCertificate);
                }
                m_storedCertificates.Add(uniqueId, userCertificate);
                return isValid;
            }
        }

        #region Save / Load certificates
        private static void DoLog(string message)
        {
            Logger.Instance.WriteLog(message);
        }

        /// <summary>
        /// Holds the lock for the whole check, so other handshakes wait while the validator
        /// decides. If there is no error, the result is true. ChainErrors alone with Verify passing
        /// also gives true. Any NameMismatch, or chain errors that Verify rejects, goes to
        /// QuestionCertificateValidity.
        /// </summary>
        public static bool CustomCertificateValidation(object sender, X509Certificate cert, X509Chain chain,
            SslPolicyErrors error)
        {
            lock (m_locker)
            {
                if (error == SslPolicyErrors.None ||
                    ((error & SslPolicyErrors.RemoteCertificateNameMismatch) == 0 &&
                     ((X509Certificate2)cert).Verify()))
                {
                    DoLog("Certificate verified");
                    return true;
                }
                if ((error & SslPolicyErrors.RemoteCertificateChainErrors) ==
                    SslPolicyErrors.RemoteCertificateChainErrors ||
                    (error & SslPolicyErrors.RemoteCertificateNameMismatch) ==
                    SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    DoLog(string.Format("Certificate identity questioned, {0}", error));
                    return QuestionCertificateValidity(sender, cert, chain, error);
                }
                // A call that gets here is neither None nor carries a chain or name flag, so its
                // error is RemoteCertificateNotAvailable and the certificate is refused.
                if (error == SslPolicyErrors.RemoteCertificateNotAvailable)
                {
                    DoLog(string.Format("Remote certificate not present"));
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds the certificate to the current user's Root store; any failure is logged and
        /// reported as false instead of thrown.
        /// </summary>
        private static bool StoreCertificateInStore(X509Certificate2 certificate)
        {
            bool success = true;
            try
            {
                X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
            }
            catch (Exception ex)
            {
                success = false;
                DoLog(string.Format("Unable to store certificate in the X509Store, {0}", ex.Message));
            }
            return success;
        }

        /// <summary>
        /// Failures are logged and swallowed, so the caller carries on with removing the registry
        /// entry regardless.
        /// </summary>
        private static void RemoveCertificateFromStore(X509Certificate2 certificate)
        {
            try
            {
                X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
                store.Close();
            }
            catch (Exception ex)
            {
                DoLog(string.Format("Unable to remove certificate in the X509Store, {0}", ex.Message));
            }
        }

        /// <summary>
        /// Data holds the Base64 certificate, Hostname holds Base64 UTF-8 text, and Trusted is "1"
        /// for trusted, with any other text meaning not trusted. Any missing or malformed value
        /// makes the whole result null.
        /// </summary>
        private static StoredCertificate ReadStoredCertificate(string trustedCertificate, RegistryKey certificateKey)
        {
            StoredCertificate parsed = null;
            try
            {
                string data = (string)certificateKey.GetValue("Data");
                string hostname = Encoding.UTF8.GetString(Convert.FromBase64String((string)certificateKey.GetValue("Hostname")));
                bool isTrusted = ((string)certificateKey.GetValue("Trusted")).Equals("1");
                X509Certificate2 nativeCertificate = new X509Certificate2(Convert.FromBase64String(data));

                parsed = new StoredCertificate(trustedCertificate, isTrusted, hostname, nativeCertificate);
            }
            catch (Exception ex)
            {
                parsed = null;
                DoLog(string.Format("Unable to read certificate from registry, {0}", ex.Message));
            }
            return parsed;
        }

        /// <summary>
        /// Replaces the cache with one entry per subkey, keyed by the subkey name, which is the
        /// CalculateThumbprint value. An unreadable subkey is still added, with a null value. With
        /// no Certificates key the cache stays empty.
        /// </summary>
        private static void ReloadCertificates()
        {
            RegistryKey configRegistry = RegistryStorage.ConfigurationRegistry("Certificates");
            m_storedCertificates.Clear();
            if (configRegistry != null)
            {
                string[] trustedCertificates = configRegistry.GetSubKeyNames();
                foreach (string trustedCertificate in trustedCertificates)
                {
                    m_storedCertificates.Add(trustedCertificate, ReadStoredCertificate(trustedCertificate, configRegistry.OpenSubKey(trustedCertificate, false)));
                }
            }
        }

        /// <summary>
        /// The subkey name is matched ignoring case, and the Root store removal happens even when
        /// no subkey was found.
        /// </summary>
        private static void DeletePermanentException(StoredCertificate certificate)
        {
            RegistryKey registry = RegistryStorage.ConfigurationRegistry("Certificates");

            if (registry != null && registry.GetSubKeyNames().Contains(certificate.UniqueId, StringComparer.OrdinalIgnoreCase))
            {
                registry.DeleteSubKey(certificate.UniqueId);
            }
            RemoveCertificateFromStore(certificate.Certificate);
        }

        /// <summary>
        /// Writes to the Root store first, then writes registry values only when no subkey with
        /// this key exists, so an existing saved entry is left as it is. The key is recomputed from
        /// the certificate and host, matching the UniqueId built in QuestionCertificateValidity.
        /// </summary>
        private static void StoreCertificate(StoredCertificate storedCertificate)
        {
            RegistryKey configRegistry = RegistryStorage.ConfigurationRegistry("Certificates");

            X509Certificate2 certificate = storedCertificate.Certificate;
            string hostname = storedCertificate.Hostname;
            string thumbprint = CalculateThumbprint(certificate, hostname);
            try
            {
                StoreCertificateInStore(certificate);
                if (!configRegistry.GetSubKeyNames().Contains(thumbprint))
                {
                    RegistryKey certificateKey = RegistryStorage.GetRegistryKey(configRegistry, thumbprint);
                    certificateKey.SetValue("Data", Convert.ToBase64String(certificate.Export(X509ContentType.Cert)), RegistryValueKind.String);
                    certificateKey.SetValue("Hostname", Convert.ToBase64String(Encoding.UTF8.GetBytes(hostname)), RegistryValueKind.String);
                    certificateKey.SetValue("Trusted", storedCertificate.IsTrusted ? "1" : "0", RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                DoLog(string.Format("Unable to store certificate in registry, {0}", ex.Message));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Produces Base64 of the UTF-8 text "&lt;thumbprint&gt;+++&lt;host&gt;". For example,
        /// thumbprint AB and host h give the text AB+++h and the key QUIrKyto.
        /// </summary>
        private static string CalculateThumbprint(X509Certificate2 certificate, string hostname)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}+++{1}", certificate.Thumbprint, hostname)));
        }
        #endregion
        #region Data members
        /// <summary>
        /// Instance field, but since only one instance exists it is the single flag telling whether
        /// the callback is attached.
        /// </summary>
        private volatile bool m_wired = false;
        private static ICertificateValidation m_certificateValidation;
        private static string m_profileName = string.Empty;
        private static readonly object m_locker = new object();
        #endregion

        #region ICertificateManager

        public List<StoredCertificate> StoredCertificates
        {
            get { return m_storedCertificates.Values.ToList(); }
        }
        private static Dictionary<string, StoredCertificate> m_storedCertificates =
            new Dictionary<string, StoredCertificate>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Forgets the in-memory decision, so the validator is asked again on the next handshake.
        /// Only permanent entries are also removed from the registry and the Root store. Returns
        /// true whether or not the entry was cached.
        /// </summary>
        public bool RemoveCertificate(StoredCertificate storedCertificate)
        {
            lock (m_locker)
            {
                m_storedCertificates.Remove(storedCertificate.UniqueId);
                if (storedCertificate.IsPermanent)
                {
                    DeletePermanentException(storedCertificate);
                }
                return true;
            }
        }
        #endregion
    }
}
