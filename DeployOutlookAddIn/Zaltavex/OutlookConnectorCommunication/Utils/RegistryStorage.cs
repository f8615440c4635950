/*
 * Keeps per-user settings in a writable registry subkey. It opens the key by its full path, and
 * when that fails it builds the chain of parent keys one level at a time through GetRegistryKey.
 * It also offers UTF-8 Base64 helpers that let derived classes store strings.
 */
namespace Zaltavex.OutlookConnectorCommunication.Utils
{
    using Microsoft.Win32;
    using System;
    using System.Text;

    public class RegistryStorage
    {
        private static readonly object m_locker = new object();

        /// <summary>
        /// Encodes the UTF-8 bytes of input, so FromBase64 reverses it exactly; for example "ab"
        /// becomes "YWI=".
        /// </summary>
        protected string ToBase64(string input)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        }

        protected string FromBase64(string input)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(input));
        }

        /// <summary>
        /// Returns or creates the user configuration registry if it does not exist
        /// </summary>
        public static RegistryKey ConfigurationRegistry(string finalKey)
        {
            // The static lock makes concurrent callers open or create the key chain one at a time.
            lock (m_locker)
            {
                RegistryKey zaltaVexSubKey = null;
                try
                {
                    string userConfigKey = String.Format("Software\\ZaltaVex Ltd\\Outlok Sync\\{0}", finalKey);
                    zaltaVexSubKey = Registry.CurrentUser.OpenSubKey(userConfigKey, true);

                    // Null means the full path could not be opened, so each level is opened or
                    // created in turn.
                    if (null == zaltaVexSubKey)
                    {
                        RegistryKey softwareSubKey = Registry.CurrentUser.OpenSubKey("Software", true);
                        RegistryKey zaltaVexKey = GetRegistryKey(softwareSubKey, "ZaltaVex Ltd");
                        RegistryKey outlookSync = GetRegistryKey(zaltaVexKey, "Outlook Sync");
                        zaltaVexSubKey = GetRegistryKey(outlookSync, finalKey);
                    }
                }
                catch (Exception)
                {
                    // Any registry failure yields null, so callers must check for null before
                    // using the key.
                    zaltaVexSubKey = null;
                }

                return zaltaVexSubKey;
            }
        }

        public static RegistryKey GetRegistryKey(RegistryKey parent, string name)
        {
            // Opens the subkey writable first; CreateSubKey is reached only when the subkey is
            // absent.
            RegistryKey subKey = parent.OpenSubKey(name, true);

            if (null == subKey)
            {
                subKey = parent.CreateSubKey(name);
            }

            return subKey;
        }
    }
}
