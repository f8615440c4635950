/*
 * Opens a subkey of the current user's registry hive for writing when constructed, exposes it
 * through ReferenceKey and can delete named values from it.
 */
using Microsoft.Win32;

namespace OutlookLicense.Tools
{
    public class Registers
    {
        private RegistryKey m_registryKey;
        private string m_subKey = @"Software\\Microsoft\\Windows NT\\CurrentVersion";
        public Registers()
        {
            InitializeRegistryKey();
        }

        public RegistryKey ReferenceKey
        {
            get { return m_registryKey; }
        }

        private void InitializeRegistryKey()
        {
            // OpenSubKey yields null when the subkey is missing, and ReferenceKey then returns
            // that null.
            m_registryKey = Registry.CurrentUser.OpenSubKey(m_subKey, true);
        }

        public void RemoveValue(string key)
        {
            try
            {
                // Any error, such as a missing value, is swallowed.
                m_registryKey.DeleteValue(key);
            }
            catch
            { }
        }
    }
}
