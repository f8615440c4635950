/*
 * Reads and writes the registry values that register, unregister and locate the product and its
 * Outlook add-in, and adjusts a few Outlook settings for it. The registering methods take their
 * data from the InstallerValues delegate, which must be assigned before RegisterInstaller,
 * RegisterInstallValues or RegisterOutlookAddIn runs. They write it to the uninstall entry, the
 * product's install key or Outlook's add-in key; the matching Deregister methods remove those keys
 * and prune parents left empty. ReadInstallerValues searches the current user's hive before the
 * machine's and the 64-bit view before the 32-bit one. An Outlook version string, taken from the
 * running add-in or else from the Outlook.Application class registration, selects the per-version
 * Options and Preferences keys used for mail format, attachment size and TNEF.
 */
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
            /// <summary>
            /// None is what ReadRegistryLocation returns when neither hive holds an install
            /// location; GetHive and OpenHive treat it like LocalMachine.
            /// </summary>
            None,
            LocalMachine,
            CurrentUser,
            /// <summary>
            /// Aliases share the underlying values, so Machine equals LocalMachine and Current
            /// equals CurrentUser in any comparison.
            /// </summary>
            Machine = LocalMachine,
            Current = CurrentUser
        }

        /// <summary>
        /// Written by RegisterInstallValues and read by ReadInstallValue, both through the
        /// process's default registry view rather than an explicit 32- or 64-bit one.
        /// </summary>
        private const string InstallKey = @"Software\ZaltaVex Ltd\Outlook Sync";
        /// <summary>
        /// A different path from InstallKey, so deleting this tree never touches the install
        /// values.
        /// </summary>
        private const string ConfigurationKey = @"Software\ZaltaVex Ltd\Outlok Sync";
        private const string CompanyKey = @"Software\ZaltaVex Ltd";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string ProductKey = "ZaltaVex Outlook Sync";
        private const string OutlookAddInsKey = @"Software\Microsoft\Office\Outlook\Addins";
        private const string AddInName = "DeployOutlookAddIn";
        /// <summary>
        /// UninstallKey followed by a backslash and ProductKey: the entry Programs and Features
        /// lists.
        /// </summary>
        private const string ProductUninstallKey = UninstallKey + @"\" + ProductKey;
        /// <summary>
        /// The last segment must match the manifest file name built in RegisterOutlookAddIn, since
        /// both use AddInName.
        /// </summary>
        private const string AddInKey = OutlookAddInsKey + @"\" + AddInName;

        /// <summary>
        /// Values the setup registers for the installed product; the installer supplies them
        /// </summary>
        public static Func<RegistryInformation> InstallerValues { get; set; }

        /// <summary>
        /// Only CurrentUser maps to HKCU; LocalMachine and None both give HKLM, in the default
        /// view.
        /// </summary>
        private static RegistryKey GetHive(Location location)
        {
            return location == Location.CurrentUser ? Registry.CurrentUser : Registry.LocalMachine;
        }

        /// <summary>
        /// Returns null when the key is missing, the value is absent or the value is not a string,
        /// because of the as cast.
        /// </summary>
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
            // An empty string counts as not installed, the same as null.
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
        /// Hands back the product code through the out parameter and returns the install date; both
        /// are null when the install key is missing.
        /// </summary>
        public static string ReadRegistryInstallDate(Location location, out string productCode)
        {
            productCode = ReadInstallValue("ProductCode", location);
            return ReadInstallValue("InstallDate", location);
        }

        /// <summary>
        /// Reads the installed product's uninstall information, the current user's first
        /// </summary>
        /// <returns>Null when the product is not installed</returns>
        public static RegistryInformation ReadInstallerValues()
        {
            // Loop order sets precedence: a per-user install wins over a per-machine one, and
            // within a hive the 64-bit view wins over the 32-bit one.
            foreach (Location location in new[] { Location.CurrentUser, Location.LocalMachine })
            {
                foreach (bool x64 in new[] { true, false })
                {
                    // OpenBaseKey names the view explicitly, so a 32-bit process can still read
                    // the 64-bit view on a 64-bit system.
                    using (RegistryKey hive = OpenHive(location, x64))
                    using (RegistryKey key = hive.OpenSubKey(ProductUninstallKey, false))
                    {
                        // An entry without InstallLocation is treated as absent, and the search
                        // moves on to the next view or hive.
                        if (key != null && !String.IsNullOrEmpty(key.GetValue("InstallLocation") as string))
                        {
                            // Values of the wrong type become null through the casts; InstallDebug
                            // is true only for a DWORD equal to 1, e.g. a missing value gives null
                            // == 1, which is false.
                            return new RegistryInformation
                            {
                                DisplayName = key.GetValue("DisplayName") as string,
                                HelpLink = key.GetValue("HelpLink") as string,
                                DisplayVersion = key.GetValue("DisplayVersion") as string,
                                InstallLocation = key.GetValue("InstallLocation") as string,
                                InstallDate = key.GetValue("InstallDate") as string,
                                Language = key.GetValue("Language") as string,
                                Publisher = key.GetValue("Publisher") as string,
                                UninstallString = key.GetValue("UninstallString") as string,
                                InstalledPlatform = key.GetValue("InstalledPlatform") as string,
                                NoModify = key.GetValue("NoModify") as int?,
                                NoRepair = key.GetValue("NoRepair") as int?,
                                InstallDebug = (key.GetValue("InstallDebug") as int?) == 1,
                                RegistryLocation = location
                            };
                        }
                    }
                }
            }
            // Reached only when no view of either hive has an entry with an install location.
            return null;
        }

        /// <summary>
        /// Writes the uninstall information of the product (Programs and Features)
        /// </summary>
        public static void RegisterInstaller(bool x64, Location location)
        {
            // InstallerValues must be assigned and must return an object here, or the first member
            // access throws.
            RegistryInformation values = InstallerValues();
            using (RegistryKey hive = OpenHive(location, x64))
            using (RegistryKey key = hive.CreateSubKey(ProductUninstallKey))
            {
                // Missing strings are written as empty strings rather than skipped, so the entry
                // always carries every value; DisplayName falls back to ProductKey.
                key.SetValue("DisplayName", values.DisplayName ?? ProductKey);
                key.SetValue("HelpLink", values.HelpLink ?? String.Empty);
                key.SetValue("DisplayVersion", values.DisplayVersion ?? String.Empty);
                key.SetValue("InstallLocation", values.InstallLocation ?? String.Empty);
                key.SetValue("InstallDate", values.InstallDate ?? String.Empty);
                key.SetValue("Language", values.Language ?? String.Empty);
                key.SetValue("Publisher", values.Publisher ?? String.Empty);
                key.SetValue("UninstallString", values.UninstallString ?? String.Empty);
                key.SetValue("InstalledPlatform", values.InstalledPlatform ?? String.Empty);
                // NoModify defaults to 1 and NoRepair to 0 when unset; InstallDebug is stored as 1
                // or 0, so ReadInstallerValues can compare it with 1.
                key.SetValue("NoModify", values.NoModify ?? 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", values.NoRepair ?? 0, RegistryValueKind.DWord);
                key.SetValue("InstallDebug", values.InstallDebug ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static void DeregisterInstaller(Location location)
        {
            // Removes the entry from both views, since RegisterInstaller may have written to
            // either; a missing key is ignored.
            DeleteKeyInBothViews(location, ProductUninstallKey);
        }

        /// <summary>
        /// Writes the install values the add-in reads (install location, date, language, version)
        /// </summary>
        public static void RegisterInstallValues(Location location)
        {
            // Same precondition as RegisterInstaller: InstallerValues must return an object.
            RegistryInformation values = InstallerValues();
            // Uses the default view, the same one ReadInstallValue reads, so readers find these
            // values.
            using (RegistryKey key = GetHive(location).CreateSubKey(InstallKey))
            {
                key.SetValue("InstallLocation", values.InstallLocation ?? String.Empty);
                key.SetValue("InstallDate", values.InstallDate ?? String.Empty);
                key.SetValue("Language", values.Language ?? String.Empty);
                key.SetValue("DisplayVersion", values.DisplayVersion ?? String.Empty);
            }
        }

        public static void DeregisterInstallValues(Location location)
        {
            using (RegistryKey key = GetHive(location).OpenSubKey(InstallKey, true))
            {
                // A missing install key leaves nothing to clear, but the pruning below still runs.
                if (key != null)
                {
                    // ProductCode, read by ReadRegistryInstallDate, is cleared as well;
                    // DeleteValue with false ignores any name that is absent.
                    foreach (string name in new[] { "InstallLocation", "InstallDate", "Language", "DisplayVersion", "ProductCode" })
                    {
                        key.DeleteValue(name, false);
                    }
                }
            }
            // The install key can only be empty once its values are gone, and the company key only
            // once the install key is removed, so this order lets both be pruned.
            DeleteEmptyKey(GetHive(location), InstallKey);
            DeleteEmptyKey(GetHive(location), CompanyKey);
        }

        /// <summary>
        /// Removes the connector's configuration (certificates and the other user settings kept in the registry),
        /// also where it is kept below the install key once the install values are gone
        /// </summary>
        public static void DeregisterConfigurationLocation(Location location)
        {
            RegistryKey hive = GetHive(location);
            // Deletes the configuration key with everything below it; false suppresses the error
            // when it does not exist.
            hive.DeleteSubKeyTree(ConfigurationKey, false);
            using (RegistryKey key = hive.OpenSubKey(InstallKey, false))
            {
                // A missing key needs nothing more; a key that still holds values is kept, so its
                // subkeys survive until DeregisterInstallValues has cleared those values.
                if (key == null || key.ValueCount > 0)
                {
                    return;
                }
            }
            // Unlike DeleteEmptyKey this removes the whole tree, subkeys included, once no values
            // remain.
            hive.DeleteSubKeyTree(InstallKey, false);
            DeleteEmptyKey(hive, CompanyKey);
        }

        /// <summary>
        /// Registers the VSTO add-in for Outlook
        /// </summary>
        public static bool RegisterOutlookAddIn(Location location)
        {
            RegistryInformation values = InstallerValues();
            // Without an install location the manifest path cannot be built, so nothing is written
            // and false is returned.
            if (values == null || String.IsNullOrEmpty(values.InstallLocation))
            {
                return false;
            }

            // The view comes from InstalledPlatform: a value ending in _64 selects the 64-bit
            // view, anything else, including null, the 32-bit one.
            using (RegistryKey hive = OpenHive(location, IsX64Platform(values.InstalledPlatform)))
            using (RegistryKey key = hive.CreateSubKey(AddInKey))
            {
                if (key == null)
                {
                    return false;
                }
                key.SetValue("Description", values.DisplayName ?? ProductKey);
                key.SetValue("FriendlyName", values.DisplayName ?? ProductKey);
                // LoadBehavior 3 is the same value ReenableOutlookAddIn writes to load the add-in
                // at startup.
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                // Trailing backslashes are trimmed before joining, e.g. an install location of
                // C:\App\ gives C:\App\DeployOutlookAddIn.vsto|vstolocal.
                key.SetValue("Manifest", String.Format(@"{0}\{1}.vsto|vstolocal", values.InstallLocation.TrimEnd('\\'), AddInName));
            }
            return true;
        }

        public static void DeregisterOutlookAddIn(Location location)
        {
            // Both views are cleaned because RegisterOutlookAddIn picks its view from the platform
            // recorded at install time.
            DeleteKeyInBothViews(location, AddInKey);
        }

        /// <summary>
        /// Loads the add-in at Outlook's start again where Outlook had disabled it
        /// </summary>
        public static void ReenableOutlookAddIn()
        {
            // Only existing add-in keys are touched, in every view and hive; nothing is created
            // where the add-in was not registered.
            foreach (bool x64 in new[] { true, false })
            {
                foreach (Location location in new[] { Location.LocalMachine, Location.CurrentUser })
                {
                    using (RegistryKey hive = OpenHive(location, x64))
                    using (RegistryKey key = hive.OpenSubKey(AddInKey, true))
                    {
                        if (key != null)
                        {
                            // Resets LoadBehavior to 3, overwriting whatever value was left there
                            // after Outlook disabled the add-in.
                            key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers a COM library (regsvr32)
        /// </summary>
        public static void RegisterClass(string path)
        {
            // The path is quoted so a path with spaces reaches regsvr32 as one argument; /s
            // suppresses its message boxes.
            RunRegsvr32(String.Format("/s \"{0}\"", path));
        }

        public static void DeregisterClass(string path)
        {
            // /u makes regsvr32 unregister the library instead.
            RunRegsvr32(String.Format("/s /u \"{0}\"", path));
        }

        private static void RunRegsvr32(string arguments)
        {
            // Starts regsvr32 from the system directory directly, without the shell or a console
            // window.
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = System.IO.Path.Combine(Environment.SystemDirectory, "regsvr32.exe"),
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true
            }))
            {
                // Blocks until regsvr32 ends; a nonzero exit code becomes an
                // InvalidOperationException naming the arguments and the code.
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(String.Format("regsvr32 {0} failed with {1}", arguments, process.ExitCode));
                }
            }
        }

        /// <summary>
        /// Windows 10 version 1709 or later, where the COM classes of the add-in have to be registered by the setup
        /// </summary>
        public static bool IsWindows10CreatorsUpdate()
        {
            // Non-NT platforms return false without consulting the registry.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
            {
                int build;
                // CurrentBuildNumber is stored as a string; a missing or non-numeric value yields
                // false.
                return key != null && int.TryParse(key.GetValue("CurrentBuildNumber") as string, out build) && build >= 16299;
            }
        }

        /// <summary>
        /// Checks whether an installed product (such as the Office primary interop assemblies) is registered
        /// </summary>
        public static bool LibraryRegistered(string productCode)
        {
            // Only the machine hive is searched, in both views; the existence of the uninstall
            // subkey named by the product code is enough, and its values are not read.
            foreach (bool x64 in new[] { true, false })
            {
                using (RegistryKey hive = OpenHive(Location.LocalMachine, x64))
                using (RegistryKey key = hive.OpenSubKey(String.Format(@"{0}\{1}", UninstallKey, productCode), false))
                {
                    if (key != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets HTML as the format of new mail in Outlook
        /// </summary>
        public static void ChangeMailFormatToHTML()
        {
            const int htmlEditor = 0x20000;
            string officeVersion = GetOutlookVersion();
            // Without a known Outlook version there is no key to write, so the method does
            // nothing.
            if (officeVersion != null)
            {
                // CreateSubKey opens the key or creates it when absent, for the current user only.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(String.Format(@"Software\Microsoft\Office\{0}\Outlook\Options\Mail", officeVersion)))
                {
                    key.SetValue("EditorPreference", htmlEditor, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Folder of Outlook.exe
        /// </summary>
        public static string GetOutlookExecutablePath()
        {
            // Reads the App Paths registration from the machine hive; null when the key or value
            // is missing.
            string path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", "Path", null) as string;
            // Trailing backslashes are dropped, e.g. C:\Office\ becomes C:\Office; an empty value
            // also gives null.
            return String.IsNullOrEmpty(path) ? null : path.TrimEnd('\\');
        }

        /// <summary>
        /// Outlook's version ("16.0"): the running Outlook's, else the installed one's
        /// </summary>
        private static string GetOutlookVersion()
        {
            // Prefers the version of the Outlook the add-in is running in.
            string officeVersion = GetOutlookVersionFromGlobals();
            if (officeVersion == null)
            {
                // The fallback reads the default value of CurVer, a ProgID whose last dotted part
                // is the major version.
                string curVer = Registry.GetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CurVer", null, null) as string;
                int dot = (curVer != null) ? curVer.LastIndexOf('.') : -1;
                if (dot >= 0)
                {
                    // Keeps only the text after the last dot, e.g. Outlook.Application.16 gives
                    // 16.0; a value without a dot leaves null.
                    officeVersion = String.Format("{0}.0", curVer.Substring(dot + 1));
                }
            }
            return officeVersion;
        }

        private static RegistryKey OpenHive(Location location, bool x64)
        {
            // None maps to the machine hive, as in GetHive.
            return RegistryKey.OpenBaseKey(location == Location.CurrentUser ? RegistryHive.CurrentUser : RegistryHive.LocalMachine,
                x64 ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        private static void DeleteKeyInBothViews(Location location, string subKey)
        {
            foreach (bool x64 in new[] { true, false })
            {
                using (RegistryKey hive = OpenHive(location, x64))
                {
                    hive.DeleteSubKeyTree(subKey, false);
                }
            }
        }

        private static bool IsX64Platform(string installedPlatform)
        {
            // Matching is by suffix only, e.g. any value ending in _64 counts as 64-bit, while
            // null counts as 32-bit.
            return installedPlatform != null && installedPlatform.EndsWith("_64");
        }

        private static void DeleteEmptyKey(RegistryKey hive, string subKey)
        {
            using (RegistryKey key = hive.OpenSubKey(subKey, false))
            {
                // Keeps a key that is missing or still holds any subkey or value; only a fully
                // empty key is removed.
                if (key == null || key.SubKeyCount > 0 || key.ValueCount > 0)
                {
                    return;
                }
            }
            // Deletes only that single key, never a tree; false ignores a key that is already
            // gone.
            hive.DeleteSubKey(subKey, false);
        }

        /// <summary>
        /// Lifts Outlook's attachment size limit, so that the synchronized items can be opened
        /// </summary>
        public static void SetMaximumAttachmentSize()
        {
            // Uses only the running Outlook's version, not the CurVer fallback, so nothing is
            // written when that version is null.
            string officeVersion = GetOutlookVersionFromGlobals();
            if (officeVersion != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(String.Format(@"Software\Microsoft\Office\{0}\Outlook\Preferences", officeVersion)))
                {
                    // An existing value, whatever it is, is left as it is; only an absent one is
                    // created as 0.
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
            // Collects friendly names across both hives; the Contains check keeps a name found in
            // both only once.
            var found = new System.Collections.Generic.List<string>();
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey addins = hive.OpenSubKey(OutlookAddInsKey, false))
                {
                    if (addins == null)
                    {
                        continue;
                    }
                    foreach (string name in addins.GetSubKeyNames())
                    {
                        using (RegistryKey addin = addins.OpenSubKey(name, false))
                        {
                            // FriendlyName falls back to the key name, and the description is
                            // appended, so a match in either counts.
                            string friendly = (addin.GetValue("FriendlyName") as string) ?? name;
                            string text = (friendly + " " + addin.GetValue("Description")).ToLowerInvariant();
                            // Substring match on lower-cased text, e.g. a description containing
                            // Antivirus matches both antivir and virus; a null description adds
                            // only a space.
                            if ((text.Contains("antivir") || text.Contains("anti-vir") || text.Contains("virus")) && !found.Contains(friendly))
                            {
                                found.Add(friendly);
                            }
                        }
                    }
                }
            }
            // names is always overwritten, with an empty string when nothing matched; the incoming
            // value is ignored.
            names = string.Join(", ", found.ToArray());
            return found.Count > 0;
        }

        /// <summary>
        /// Checks whether Office runs as a Microsoft Store (desktop bridge) app, which cannot load this add-in
        /// </summary>
        public static bool CheckMSOfficeDesktopApps()
        {
            // Looks for Office package folders under Program Files\WindowsApps; listing that
            // folder can be refused, and any exception yields false.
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

        /// <summary>
        /// Overload that reads only the machine hive in the default view and reports failures as
        /// text instead of throwing.
        /// </summary>
        public static string ReadInstallValue(string value, out string error)
        {
            // Starts empty, so a missing key returns an empty string; a missing or non-string
            // value still yields null from the cast.
            var installValue = string.Empty;
            error = string.Empty;
            try
            {
                // Open the install key
                RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallKey, false);
                if (key != null)
                {
                    // Add it to the output
                    installValue = key.GetValue(value) as string;
                }
                else
                {
                    // An empty error means the key was opened, whether or not the value exists.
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
            // English needs no language file, so an empty path and an empty error return without a
            // registry read.
            if (lang == "en")
            {
                error = string.Empty;
                return string.Empty;
            }

            // Uses the machine-hive overload; error carries its outcome out to the caller.
            var baseInstallLocation = RegistryOperations.ReadRegistryInstallLocation(out error);
            if(!string.IsNullOrEmpty(baseInstallLocation))
            {
                // E.g. C:\App with lang de gives C:\App\PluginLang\de\lang.xml; the file's
                // existence is not checked.
                return baseInstallLocation + string.Format(@"\PluginLang\{0}\lang.xml",lang);
            }
            else
            {
                // error stays empty here when the key exists but holds no install location.
                return string.Empty;
            }
        }

        public static string GetOutlookVersionFromGlobals()
        {
            string officeVersion = null;

            try
            {
                // Globals.ThisAddIn is reached only through the running add-in; any exception on
                // the way is caught below and gives null.
                string version = DeployOutlookAddIn.Globals.ThisAddIn.Application.Version;
                if (!string.IsNullOrEmpty(version))
                {
                    string[] versionSplit = version.Split('.');
                    // Only the major part selects the key version, e.g. 15.0.4420 gives 15.0;
                    // major versions other than 12, 14 and 15 leave null.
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
            // Uses the version with the CurVer fallback, unlike SetTnefAvailability(bool), which
            // takes only the running Outlook's version.
            string officeVersion = GetOutlookVersion();
            return TnefIsDisabled(officeVersion);
        }

        public static void EvaluateTnef(bool disableTnef)
        { 
            string officeVersion = GetOutlookVersion();
            EvaluateTnef(officeVersion, disableTnef);
        }

        public static void SetTnefAvailability(bool state)
        {
            // Takes the version only from the running Outlook.
            string officeVersion = GetOutlookVersionFromGlobals();
            SetTnefAvailability(officeVersion, state);
        }

        private static void SetTnefAvailability(string outlookVersion, bool state)
        {
            bool TNEF_ENABLED = true;
            bool TNEF_DISABLED = false;

            // The key is opened writable but never created, so with no Preferences key nothing
            // changes.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(@"Software\Microsoft\Office\{0}\Outlook\Preferences", outlookVersion), true);
            if (key != null)
            {
                string[] valueNames = key.GetValueNames();
                // state true writes DisableTNEF as the int 1, stored as a DWORD; state false
                // deletes the value where present.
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
                    // The name check avoids the exception DeleteValue throws for a missing value.
                    if (valueNames.Contains("DisableTNEF"))
                    {
                        key.DeleteValue("DisableTNEF");
                    }
                }
            }
        }

        public static bool TnefIsDisabled(string outlookVersion)
        {
            // Stays false for a null version, a missing key or a missing value.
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
                            // The value must be a DWORD; any other type makes the cast throw, and
                            // the catch turns that into false.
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
            // Writes only when the stored state differs from the wanted one: e.g. stored 1 with
            // disableTnef false deletes the value, and not disabled with disableTnef true writes
            // 1; matching states leave the registry alone.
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

            /// <summary>
            /// Hive the product is registered in.
            /// </summary>
            public Location RegistryLocation { get; set; }
        }
    }
}
