using System;
using System.Linq;
using Microsoft.Win32;

namespace Setup.Core
{
    /// <summary>
    /// Utility class for reading the product's installation values from the registry and for managing the Outlook TNEF setting
    /// </summary>
    public static class RegistryOperations
    {
        /// <summary>
        /// Registry hive the product is installed in
        /// </summary>
        public enum Location
        {
            None,
            LocalMachine,
            CurrentUser,
            Machine = LocalMachine,
            Current = CurrentUser
        }

        private const string InstallKey = @"Software\ZaltaVex Ltd\Outlook Sync";

        private static RegistryKey GetHive(Location location)
        {
            return location == Location.CurrentUser ? Registry.CurrentUser : Registry.LocalMachine;
        }

        public static string ReadInstallValue(string value, Location location)
        {
            using (RegistryKey key = GetHive(location).OpenSubKey(InstallKey, false))
            {
                return key != null ? key.GetValue(value) as string : null;
            }
        }

        /// <summary>
        /// Determines the hive the product was installed in, the current user's one first
        /// </summary>
        public static Location ReadRegistryLocation()
        {
            if (!string.IsNullOrEmpty(ReadInstallValue("InstallLocation", Location.CurrentUser)))
            {
                return Location.CurrentUser;
            }
            if (!string.IsNullOrEmpty(ReadInstallValue("InstallLocation", Location.LocalMachine)))
            {
                return Location.LocalMachine;
            }
            return Location.None;
        }

        public static string ReadRegistryInstallLocation(Location location)
        {
            return ReadInstallValue("InstallLocation", location);
        }

        /// <summary>
        /// Lifts Outlook's attachment size limit, so that the synchronized items can be opened
        /// </summary>
        public static void SetMaximumAttachmentSize()
        {
            string officeVersion = GetOutlookVersionFromGlobals();
            if (officeVersion != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(String.Format(@"Software\Microsoft\Office\{0}\Outlook\Preferences", officeVersion)))
                {
                    if (key.GetValue("MaximumAttachmentSize") == null)
                    {
                        key.SetValue("MaximumAttachmentSize", 0, RegistryValueKind.DWord);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the loaded Outlook add-ins of antivirus programs
        /// </summary>
        /// <param name="names">Names of the found add-ins</param>
        /// <returns>True when any was found</returns>
        public static bool CheckAntivirusPlugin(ref string names)
        {
            var found = new System.Collections.Generic.List<string>();
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey addins = hive.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins", false))
                {
                    if (addins == null)
                    {
                        continue;
                    }
                    foreach (string name in addins.GetSubKeyNames())
                    {
                        using (RegistryKey addin = addins.OpenSubKey(name, false))
                        {
                            string friendly = (addin.GetValue("FriendlyName") as string) ?? name;
                            string text = (friendly + " " + addin.GetValue("Description")).ToLowerInvariant();
                            if ((text.Contains("antivir") || text.Contains("anti-vir") || text.Contains("virus")) && !found.Contains(friendly))
                            {
                                found.Add(friendly);
                            }
                        }
                    }
                }
            }
            names = string.Join(", ", found.ToArray());
            return found.Count > 0;
        }

        /// <summary>
        /// Checks whether Office runs as a Microsoft Store (desktop bridge) app, which cannot load this add-in
        /// </summary>
        public static bool CheckMSOfficeDesktopApps()
        {
            string apps = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WindowsApps");
            try
            {
                return System.IO.Directory.Exists(apps) && System.IO.Directory.GetDirectories(apps, "Microsoft.Office.Desktop*").Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string ReadInstallValue(string value, out string error)
        {
            var installValue = string.Empty;
            error = string.Empty;
            try
            {
                // Open the install key
                RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"Software\ZaltaVex Ltd\Outlook Sync"), false);
                if (key != null)
                {
                    // Add it to the output
                    installValue = key.GetValue(value) as string;
                }
                else
                {
                    error = "Key not found";
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return installValue;
        }

        public static string ReadRegistryInstallDate(out string error)
        {
            return ReadInstallValue("InstallDate", out error);
        }

        public static string ReadRegistryInstallLocation(out string error)
        {
            return ReadInstallValue("InstallLocation", out error);
        }

        public static string ReadRegistryPluginLang(out string error, string lang)
        {
            if (lang == "en")
            {
                error = string.Empty;
                return string.Empty;
            }

            var baseInstallLocation = RegistryOperations.ReadRegistryInstallLocation(out error);
            if(!string.IsNullOrEmpty(baseInstallLocation))
            {
                return baseInstallLocation + string.Format(@"\PluginLang\{0}\lang.xml",lang);
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetOutlookVersionFromGlobals()
        {
            string officeVersion = null;

            try
            {
                string version = DeployOutlookAddIn.Globals.ThisAddIn.Application.Version;
                if (!string.IsNullOrEmpty(version))
                {
                    string[] versionSplit = version.Split('.');
                    switch (versionSplit[0])
                    {
                        case "12":
                            officeVersion = "12.0";
                            break;
                        case "14":
                            officeVersion = "14.0";
                            break;
                        case "15":
                            officeVersion = "15.0";
                            break;
                    }
                }
            }
            catch (Exception)
            {
                officeVersion = null;
            }

            return officeVersion;
        }

        public static bool TnefIsDisabled()
        { 
            string officeVersion = GetOutlookVersionFromGlobals();
            return TnefIsDisabled(officeVersion);
        }

        public static void EvaluateTnef(bool disableTnef)
        { 
            string officeVersion = GetOutlookVersionFromGlobals();
            EvaluateTnef(officeVersion, disableTnef);
        }

        public static void SetTnefAvailability(bool state)
        {
            string officeVersion = GetOutlookVersionFromGlobals();
            SetTnefAvailability(officeVersion, state);
        }

        private static void SetTnefAvailability(string outlookVersion, bool state)
        {
            bool TNEF_ENABLED = true;
            bool TNEF_DISABLED = false;

            RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(@"Software\Microsoft\Office\{0}\Outlook\Preferences", outlookVersion), true);
            if (key != null)
            {
                string[] valueNames = key.GetValueNames();
                if (state != TNEF_DISABLED)
                {
                    if (state == TNEF_ENABLED)
                    {
                        key.SetValue("DisableTNEF", 1);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (valueNames.Contains("DisableTNEF"))
                    {
                        key.DeleteValue("DisableTNEF");
                    }
                }
            }
        }

        public static bool TnefIsDisabled(string outlookVersion)
        {
            bool result = false;
            
            try
            {
                if (outlookVersion != null)
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(@"Software\Microsoft\Office\{0}\Outlook\Preferences", outlookVersion), false);
                    if(key != null)
                    {
                        string[] valueNames = key.GetValueNames();
                        if (valueNames.Contains("DisableTNEF"))
                        {
                            int disableTnef = (int)key.GetValue("DisableTNEF");
                            result = disableTnef == 1;
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        public static void EvaluateTnef(string outlookVersion, bool disableTnef)
        {
            if (TnefIsDisabled(outlookVersion) && !disableTnef || !TnefIsDisabled(outlookVersion) && disableTnef != false )
            {
                SetTnefAvailability(outlookVersion, disableTnef);
            }
        }

        /// <summary>
        /// Registry information about installed software that is needed to find
        /// the software that we might want to uninstall.
        /// </summary>
        public class RegistryInformation
        {
            /// <summary>
            /// Product name.
            /// </summary>
            public string DisplayName { get; set; }
            /// <summary>
            /// Link to support page.
            /// </summary>
            public string HelpLink { get; set; }
            /// <summary>
            /// Display version of product.
            /// </summary>
            public string DisplayVersion { get; set; }
            /// <summary>
            /// Installation location of product.
            /// </summary>
            public string InstallLocation { get; set; }
            /// <summary>
            /// Installation date of product.
            /// </summary>
            public string InstallDate { get; set; }
            /// <summary>
            /// Language of installer.
            /// </summary>
            public string Language { get; set; }
            /// <summary>
            /// Publisher of product.
            /// </summary>
            public string Publisher { get; set; }
            /// <summary>
            /// Uninstall command for product.
            /// </summary>
            public string UninstallString { get; set; }
            /// <summary>
            /// Hardware platform for product.
            /// </summary>
            public string InstalledPlatform { get; set; }
            /// <summary>
            /// Is the application able to be modified through the Control Panel?
            /// </summary>
            public int? NoModify { get; set; }
            /// <summary>
            /// Is the application able to be repaired through the Control Panel?
            /// </summary>
            public int? NoRepair { get; set; }


            /// <summary>
            /// Instalation type. Debug or release.
            /// </summary>
            public bool InstallDebug { get; set; }
        }
    }
}
