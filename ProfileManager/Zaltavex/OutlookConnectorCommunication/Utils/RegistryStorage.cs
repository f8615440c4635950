using Microsoft.Win32;
using System;
using System.Text;

namespace Zaltavex.OutlookConnectorCommunication.Utils
{
    /// <summary>
    /// Generic class for rapid development. This class is inherited by classes which contains a lot of
    /// methods for obtaining and storing data into registry.
    /// </summary>
    public class RegistryStorage
    {
        #region Members

        /// <summary>
        /// Just lock when not threadsafe operations are made.
        /// </summary>
        private static readonly object m_locker = new object();

        #endregion Members

        /// <summary>
        /// Encode given message to base64.
        /// </summary>
        /// <param name="input">Message we encode.</param>
        /// <returns>Returns encoded value of given string.</returns>
        protected string ToBase64(string input)
        {
            // Example: "abc" encodes to "YWJj". A null input throws.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        }

        /// <summary>
        /// Decode given message from base64 string.
        /// </summary>
        /// <param name="input">Message we decode.</param>
        /// <returns>Returns decoded value of given base64 string.</returns>
        protected string FromBase64(string input)
        {
            // Input that is not valid base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(input));
        }

        /// <summary>
        /// Get registry key opened for writing or reading.
        /// </summary>
        /// <param name="finalKey">Key we want to open.</param>
        /// <returns>Returns existing registry key for current GUID.</returns>
        public static RegistryKey ConfigurationRegistry(string finalKey)
        {
            // The lock serializes opening and creating keys within this process.
            lock (m_locker)
            {
                RegistryKey guidkey = null;

                try
                {
                    var key = String.Format(@"Software\ZaltaVex Ltd\Outlok Sync\{0}", finalKey);
                    // The existing key is first tried directly, opened for writing.
                    guidkey = Registry.CurrentUser.OpenSubKey(key, true);
                    if (guidkey == null)
                    {
                        // If the key is missing, each level is opened or created in turn below
                        // HKCU\Software.
                        guidkey = GetRegistryKey(GetRegistryKey(GetRegistryKey(Registry.CurrentUser.OpenSubKey(@"Software", true),
                            "ZaltaVex Ltd"), "Outlook Sync"), finalKey);
                    }
                }
                catch (Exception)
                {
                    // Any failure, including missing access rights, yields null, so callers must
                    // check the result. A returned key belongs to the caller, who must dispose it.
                    guidkey = null;
                }

                return guidkey;
            }
        }

        /// <summary>
        /// Retrieves an existing registry subkey or creates new registry subkey.
        /// </summary>
        /// <param name="parent">Parent of registry subkey.</param>
        /// <param name="name">Name of registry subkey.</param>
        /// <returns></returns>
        public static RegistryKey GetRegistryKey(RegistryKey parent, string name)
        {
            // CreateSubKey also returns a writable key, so both branches give write access. A null
            // parent throws.
            var key = parent.OpenSubKey(name, true) ?? parent.CreateSubKey(name);
            return key;
        }
    }
}
