/*
 * Talks to a licensing server over HTTP to activate, deactivate and verify licenses for a system
 * identified by a UidIdentifier. Activation and deactivation POST an XML document built by
 * GetRequestXml, and verification sends its fields as a GET query string. Every request goes
 * through MakeRequestWithRetryAsync, which resends to the proxy base URLs in turn while the server
 * answers with a non-success status. Activation responses must carry a signature header, which is
 * checked against the raw response bytes with the configured RSA public key before the license is
 * parsed. Each synchronous method runs its async counterpart on the thread pool and blocks for the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Zaltavex.GarviTra.Log;

namespace Licensing.Zaltavex
{
    public class ZaltavexLicensingClient
    {
        public const string ZALTAVEX_BASE_URL = "https://licensing.example/license-api/client-licenses";
        private const string HASH_HEADER = "X-Content-Hash";
        /// <summary>
        /// Supplied by the caller and reconfigured in the constructor; every request goes through
        /// this one client.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Stays null when no public key is given, and then signature checks pass without
        /// verifying.
        /// </summary>
        private readonly RSACryptoServiceProvider rsa;
        private ICollection<string> _proxyUrls;

        public string BaseUrl { get; set; }

        public ICollection<string> ProxyUrls
        {
            get
            {
                return _proxyUrls;
            }

            // Null turns proxy retry off but leaves any earlier list stored; a non-null list turns
            // retry on only if it has at least one entry.
            set
            {
                if (value is null)
                {
                    RetryWithProxy = false;
                    return;
                }
                foreach (string s in value)
                {
                    // Each entry must be an absolute URL because it replaces BaseUrl as the
                    // request prefix.
                    if (!Uri.IsWellFormedUriString(s, UriKind.Absolute))
                        throw new ArgumentException("Invalid Proxy URL \"$" + s + "\" in ProxyUrls");
                }
                _proxyUrls = value;
                RetryWithProxy = value.Count > 0;
            }
        }

        public bool RetryWithProxy { get; set; }

        public ZaltavexLicensingClient(HttpClient httpClient, string publicKeyXmlString, string baseUrl = null, ICollection<string> proxyUrls = null)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            // HttpClient lets Timeout be changed only before its first request, so the client
            // passed in must not have sent one yet.
            this.httpClient.Timeout = TimeSpan.FromSeconds(30);
            BaseUrl = baseUrl ?? ZALTAVEX_BASE_URL;
            // Assigned through the property so the URL check runs and RetryWithProxy is set.
            ProxyUrls = proxyUrls;
            if (!string.IsNullOrEmpty(publicKeyXmlString))
            {
                rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(publicKeyXmlString);
            }
        }

        /// <summary>
        /// Sends one request to baseUrl/path and, on a non-success status, pops the next proxy and
        /// calls itself with that proxy as the base. It stops at the first success, when retry is
        /// off or when the stack is empty, and then returns the last response. Exceptions thrown by
        /// SendAsync, such as timeouts, propagate without trying any proxy.
        /// </summary>
        private async Task<HttpResponseMessage> MakeRequestWithRetryAsync(string baseUrl, string path, HttpMethod method, HttpContent content, Stack<string> proxyServers)
        {
            HttpResponseMessage request = await httpClient.SendAsync(new HttpRequestMessage(method, $"{baseUrl}/{path}")
            {
                Content = content
            }).ConfigureAwait(false);

            if (request.IsSuccessStatusCode) return request;

            if (!RetryWithProxy) return request;

            if (proxyServers.Count == 0)
                return request;

            Logger.Instance.WriteLog(LogLevel.Warn, "Could not make request with activate with proxy");

            // The same content object is sent again with the proxy URL.
            return await MakeRequestWithRetryAsync(proxyServers.Pop(), path, method, content, proxyServers)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the proxy stack for one call; the stack is consumed by popping, so each call
        /// needs a fresh one.
        /// </summary>
        private async Task<HttpResponseMessage> MakeRequestWithRetryAsync(string path, HttpMethod method, HttpContent content)
        {
            Stack<string> proxyServers;
            try
            {
                // A Stack pops in reverse of enumeration order: ProxyUrls [A, B] is tried as B,
                // then A.
                proxyServers = new Stack<string>(ProxyUrls);
            }
            catch
            {
                // The Stack constructor throws on a null collection, so a null ProxyUrls yields no
                // proxies.
                proxyServers = new Stack<string>();
            }

            HttpResponseMessage request = await MakeRequestWithRetryAsync(BaseUrl, path, method, content, proxyServers);
            return request;
        }

        /// <summary>
        /// Returns the text of the first descendant named "error" in any namespace, or null if none
        /// exists; text that is not XML throws, and the caller wraps that.
        /// </summary>
        private static string GetErrorMessage(string responseString)
        {
            var doc = XDocument.Parse(responseString);
            var status = doc.Root?.Descendants()
                .Where(c => c.Name.LocalName == "error")
                .Select(c => c.Value)
                .FirstOrDefault();
            return status;
        }

        /// <summary>
        /// True only when the first "status" descendant has exactly the text "ok"; a missing
        /// element gives false.
        /// </summary>
        private static bool IsResponseSuccess(string responseString)
        {
            var doc = XDocument.Parse(responseString);
            var status = doc.Root?.Descendants()
                .Where(c => c.Name.LocalName == "status")
                .Select(c => c.Value)
                .FirstOrDefault();
            return status == "ok";
        }

        /// <summary>
        /// Root "license" in the client namespace carries a local-time createdate and a header with
        /// uid, uidtype and a UTC Unix timestamp in seconds. Each dictionary entry then becomes a
        /// sibling element after the header, so keys must be valid XML names.
        /// </summary>
        private static string GetRequestXml(UidIdentifier identifier, Dictionary<string, object> values)
        {
            XNamespace ns = "zaltavex:license:client";
            var doc = new XDocument(new XElement(ns + "license",
                new XAttribute("createdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                new XElement(ns + "header",
                    new XElement(ns + "uid", identifier.Value),
                    new XElement(ns + "uidtype", identifier.Type),
                    new XElement(ns + "timestamp", new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds())
                ),
                values.Select(item => new XElement(ns + item.Key, item.Value))
            ));
            var responseData = doc.ToString();
            return responseData;
        }

        /// <summary>
        /// The activation key travels as the "data" element, e.g. &lt;data&gt;key&lt;/data&gt;
        /// after the header.
        /// </summary>
        private static string GetActivationXml(UidIdentifier identifier, string key)
        {
            return GetRequestXml(identifier, new Dictionary<string, object>
            {
                {"data", key}
            });
        }

        private static string GetDeactivationXml(UidIdentifier identifier, string email, string secret)
        {
            return GetRequestXml(identifier, new Dictionary<string, object>
            {
                {"email", email},
                {"secret", secret}
            });
        }

        /// <summary>
        /// The signature covers the exact response bytes, checked as RSA PKCS#1 with SHA-1. Bad
        /// base64 or a crypto error becomes a SignatureVerificationException, and a mismatch
        /// returns false.
        /// </summary>
        private bool VerifyLicenseXmlWithSignature(byte[] response, string base64Signature)
        {
            if (rsa != null)
            {
                try
                {
                    var signature = Convert.FromBase64String(base64Signature);
                    return rsa.VerifyData(response, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
                catch (Exception innerException)
                {
                    throw new SignatureVerificationException("Could not verify license signature", innerException);
                }
            }

            return true;
        }

        /// <summary>
        /// Activates a license.
        /// </summary>
        /// <param name="identifier">UID of the system</param>
        /// <param name="activationKey">Activation key</param>
        /// <returns>Activated License</returns>
        public async Task<ZaltavexLicense> ActivateAsync(UidIdentifier identifier, string activationKey)
        {
            try
            {
                string xml = GetActivationXml(identifier, activationKey);
                var content = new StringContent(xml, Encoding.UTF8, "application/xml");
                var responseMessage = await MakeRequestWithRetryAsync("activate", method: HttpMethod.Post, content)
                    .ConfigureAwait(false);
                // Read as bytes, not a string, so the signature is checked on exactly what the
                // server sent.
                var responseBytes = await responseMessage.Content.ReadAsByteArrayAsync()
                    .ConfigureAwait(false);

                var responseMessageString = Encoding.UTF8.GetString(responseBytes);
                if (!responseMessage.IsSuccessStatusCode)
                {
                    var responseError = GetErrorMessage(responseMessageString);
                    throw new UnexpectedServerResponseException(responseError);
                }

                // GetValues throws when the header is absent; that exception is wrapped by the
                // catch below.
                var responseSignature = responseMessage.Headers.GetValues(HASH_HEADER).FirstOrDefault();
                // An empty header is rejected even when no public key is configured.
                if (string.IsNullOrEmpty(responseSignature) || !VerifyLicenseXmlWithSignature(responseBytes, responseSignature))
                    throw new SignatureVerificationException("Could not verify license signature");

                var license = ZaltavexLicense.ParseFromXml(responseMessageString);

                return license;
            } catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, $"Could not activate license");
                // Every failure, including the server error and signature exceptions above, leaves
                // as a ZaltavexLicensingException with the cause as inner exception.
                throw new ZaltavexLicensingException("Could not activate license", ex);
            }
        }

        /// <summary>
        /// Activates a license.
        /// </summary>
        /// <param name="identifier">UID of the system</param>
        /// <param name="activationKey">Activation key</param>
        /// <returns>Activated License</returns>
        public ZaltavexLicense Activate(UidIdentifier identifier, string activationKey)
        {
            // Running on the thread pool avoids blocking a caller's synchronization context, and
            // GetResult rethrows the original exception instead of an AggregateException.
            return Task.Run(async () =>
            {
                ZaltavexLicense license = await ActivateAsync(identifier, activationKey);
                return license;
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deactivates a license.
        /// </summary>
        /// <param name="identifier">UID of the system</param>
        /// <param name="email">Deactivating email</param>
        /// <param name="secret">Secret agreed on activation</param>
        public async Task<bool> DeactivateAsync(UidIdentifier identifier, string email, string secret)
        {
            try
            {
                string xml = GetDeactivationXml(identifier, email, secret);
                var content = new StringContent(xml, Encoding.UTF8, "application/xml");
                var responseMessage = await MakeRequestWithRetryAsync("deactivate", method: HttpMethod.Post, content)
                    .ConfigureAwait(false);
               string responseString = await responseMessage.Content.ReadAsStringAsync()
                    .ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var responseError = GetErrorMessage(responseString);
                    throw new UnexpectedServerResponseException(responseError);
                }

                // A success status code alone is not enough; the body must also report status "ok"
                // for true.
                bool result = IsResponseSuccess(responseString);
                return result;
            } catch (Exception ex)
            {
                // Unlike activation, failures here are wrapped without being logged.
                throw new ZaltavexLicensingException("Could not deactivate license", ex)
                {

                };
            }
        }


        /// <summary>
        /// Deactivates a license.
        /// </summary>
        /// <param name="identifier">UID of the system</param>
        /// <param name="email">Deactivating email</param>
        /// <param name="secret">Secret agreed on activation</param>
        public bool Deactivate(UidIdentifier identifier, string email, string secret)
        {
            return Task.Run(async () =>
            {
                bool result = await DeactivateAsync(identifier, email, secret);
                return result;
            }).GetAwaiter().GetResult();
        }


        /// <summary>
        /// Verifies a license.
        /// </summary>
        /// <param name="identifier">UID of the system</param>
        /// <param name="email">License email</param>
        /// <param name="secret">Secret agreed on activation</param>
        public async Task<LicenseVerificationStatus> VerifyAsync(UidIdentifier identifier, string email, string secret)
        {
            try
            {
                NameValueCollection args = HttpUtility.ParseQueryString(string.Empty);
                args.Add("email", email);
                args.Add("secret", secret);
                args.Add("uidtype", identifier.Type);
                args.Add("uid", identifier.Value);
                var responseMessage = await MakeRequestWithRetryAsync("verify-uid?"+args, method: HttpMethod.Get, content: null)
                    .ConfigureAwait(false);
                string responseMessageString = await responseMessage.Content.ReadAsStringAsync()
                    .ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var responseError = GetErrorMessage(responseMessageString);
                    // An inactive license is an answer, not a failure, so it maps to Invalid; any
                    // other error text is thrown.
                    if (responseError == "zaltavex:license:error:inactive")
                    {
                        return LicenseVerificationStatus.Invalid;
                    }

                    throw new UnexpectedServerResponseException(responseError);
                }

                bool statusOk = IsResponseSuccess(responseMessageString);
                // Reaching here means the status code succeeded, so the result depends on the
                // body: "ok" gives Verified, anything else CouldNotVerify.
                var isActive = responseMessage.IsSuccessStatusCode && statusOk;
                var status = isActive ? LicenseVerificationStatus.Verified : LicenseVerificationStatus.CouldNotVerify;
                return status;
            } catch (Exception ex)
            {
                throw new ZaltavexLicensingException("Could not verify license", ex);
            }
        }


        /// <summary>
        /// Verifies a license.
        /// </summary>
        /// <param name="identifier">UID of the system</param>
        /// <param name="email">License email</param>
        /// <param name="secret">Secret agreed on activation</param>
        public LicenseVerificationStatus Verify(UidIdentifier identifier, string email, string secret)
        {
            // Blocks on VerifyAsync through the thread pool, as Activate does.
            return Task.Run(async () =>
            {
                LicenseVerificationStatus result = await VerifyAsync(identifier, email, secret);
                return result;
            }).GetAwaiter().GetResult();
        }
    }
}
