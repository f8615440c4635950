/*
 * Rewrites URLs to the https scheme, and downloads a URL into a fresh temporary file, returning
 * that file's path or null when the download fails.
 */
namespace Zaltavex.OutlookConnectorCommunication
{
    using Zaltavex.GarviTra.Log;
    using Zaltavex.GarviTra.Other;
    using System;

    public class WebDownloader
    {
        /// <summary>
        /// Returns the url turned into a https url.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string SecureLink(string url)
        {
            string secureUrl = url;
            string urlUpper = url.ToUpperInvariant();
            if ((!String.IsNullOrEmpty(url)) && (!urlUpper.StartsWith("HTTPS")))
            {
                if (urlUpper.StartsWith("HTTP"))
                {
                    url = url.Substring(4, url.Length - 4);
                    secureUrl = String.Format("https{0}", url);
                }
                else
                {
                    secureUrl = string.Format("https://{0}", url);
                }
            }
            return secureUrl;
        }

        public static string DownloadUrl(string url, string username, string password)
        {
            string tmpFile = CustomPath.GetTempFileName();
            try
            {
                System.Net.ICredentials credentials;
                // Credentials are sent only when the user name or the password is non-empty; both
                // empty means an anonymous request.
                if (username == string.Empty && password == string.Empty)
                {
                    credentials = null;
                }
                else
                {
                    credentials = new System.Net.NetworkCredential(username, password);
                }

                using (System.Net.WebClient webClient = new System.Net.WebClient() { Credentials = credentials })
                {
                    // Bypassing the cache makes each call fetch current content from the server
                    // instead of a cached copy.
                    webClient.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.BypassCache);
                    webClient.DownloadFile(url, tmpFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null result, so callers test for null
                // rather than catching exceptions.
                tmpFile = null;
                Zaltavex.GarviTra.Log.Logger.Instance.WriteLog("Download URL failed:" + ex.Message);
            }

            return tmpFile;
        }
    }
}
