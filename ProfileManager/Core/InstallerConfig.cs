/*
 * Holds the installer's settings as one object that is written to and read back from an XML
 * properties file with XmlSerializer, so that separate installer runs can share the same choices.
 * Stored fields keep the raw values, such as the detected Outlook type, account hosts, ports,
 * encrypted passwords and license key. Properties marked XmlIgnore or with only a getter are not
 * serialized and are recomputed on each read, such as bitness, registry path fragments and the
 * suggested user name. The install date is read lazily from the registry or the server version.
 * Every save and load also writes the whole file to the log, with password and license key values
 * masked.
 */
using ZaltaVex.OutlookConnectorTools.License;
using ZaltaVex.OutlookConnectorTools.Version;
using Zaltavex.GarviTra.Log;
using Setup.Core.Cim;
using Setup.Enums;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Setup.Core
{
    public class InstallerConfig
    {
        private string m_installDate;

        [XmlIgnore]
        public string SelectedFolderNormalized
        {
            get
            {
                // Adds a trailing backslash so that callers can append file names directly, e.g.
                // "C:\App" becomes "C:\App\"; an empty or null folder is returned unchanged.
                string folderNormalized = SelectedFolder;
                if (!string.IsNullOrEmpty(folderNormalized))
                {
                    if (!folderNormalized.EndsWith("\\")) folderNormalized = String.Format("{0}\\", folderNormalized);
                }
                return folderNormalized;
            }
        }

        public bool RegisterInstaller { get; set; }

        public OutlookType DetectedOutlookType { get; set; }

        [XmlIgnore]
        public bool OutlookIsX64
        {
            get
            {
                // Only the _64 variants count as 64-bit; Outlook2007 is grouped with the 32-bit
                // builds.
                switch (DetectedOutlookType)
                {
                    case OutlookType.Outlook2007:
                    case OutlookType.Outlook2010_32:
                    case OutlookType.Outlook2010SP2_32:
                    case OutlookType.Outlook2013_32:
                    case OutlookType.Outlook2016_32:
                    case OutlookType.Outlook2019_32:
                        return false;

                    case OutlookType.Outlook2010_64:
                    case OutlookType.Outlook2010SP2_64:
                    case OutlookType.Outlook2013_64:
                    case OutlookType.Outlook2016_64:
                    case OutlookType.Outlook2019_64:
                        return true;
                    case OutlookType.Unknown: break;
                }

                // Reached for Unknown and for any value the switch does not list; such a value is
                // logged and treated as 32-bit.
                Logger.Write("Unknown Outlook type in OutlookIsX64");
                return false;
            }
        }

        public InstallationType SelectedInstallationType { get; set; }

        public RegistryOperations.Location RegistryLocation { get; set; }

        [XmlIgnore]
        public bool IsAdmin { get; set; }

        [XmlIgnore]
        public string DetectedOutlookTypeString
        {
            get
            {
                switch (DetectedOutlookType)
                {
                    case OutlookType.Outlook2007: return "Outlook 2007";
                    case OutlookType.Outlook2010_32:
                    case OutlookType.Outlook2010SP2_32: return "Outlook 2010 (32-bit)";
                    case OutlookType.Outlook2010_64:
                    case OutlookType.Outlook2010SP2_64: return "Outlook 2010 (64-bit)";
                    case OutlookType.Outlook2013_32: return "Outlook 2013 (32-bit)";
                    case OutlookType.Outlook2013_64: return "Outlook 2013 (64-bit)";
                    case OutlookType.Outlook2016_32: return "Outlook 2016 (32-bit)";
                    case OutlookType.Outlook2016_64: return "Outlook 2016 (64-bit)";
                    case OutlookType.Outlook2019_32: return "Outlook 2019 (32-bit)";
                    case OutlookType.Outlook2019_64: return "Outlook 2019 (64-bit)";
                    case OutlookType.Unknown: break;
                }

                return "Unknown";
            }
        }

        public bool CreateOutlookProfile { get; set; }
        public bool ConfigureManually { get; set; }

        public string OutlookProfile { get; set; }
        public string EmailAddress { get; set; }
        public string ProfileDisplayName { get; set; }
        public bool SsoProfile { get; set; }

        [XmlIgnore]
        public string SuggestedUsername
        {
            get
            {
                var result = string.Empty;

                if (!string.IsNullOrEmpty(EmailAddress))
                {
                    Regex rgx = new Regex(@"(?<USERNAME>.+?)@.*");
                    var match = rgx.Match(EmailAddress);
                    if (match.Success)
                    {
                        result = match.Groups["USERNAME"].Value;
                    }
                }

                return result;
            }
        }

        public string OutUsername { get; set; }
        public string OutPasswordEncrypted{ get; set; }
        [XmlIgnore]
        public string OutPassword
        {
            get { return DataResponder.DecryptPassword(OutPasswordEncrypted); }
            set { OutPasswordEncrypted = DataResponder.EncryptPassword(value); }
        }

        public string OutHostname { get; set; }
        public string InUsername { get; set; }
        public string InPasswordEncrypted { get; set; }
        [XmlIgnore]
        public string InPassword
        {
            get { return DataResponder.DecryptPassword(InPasswordEncrypted); }
            set { InPasswordEncrypted = DataResponder.EncryptPassword(value); }
        }

        public string InHostname { get; set; }
        public bool UseSameSettingsForSmtp { get; set; }
        public string PopUsername { get; set; }
        public string PopPasswordEncrypted { get; set; }
        [XmlIgnore]
        public string PopPassword
        {
            get { return DataResponder.DecryptPassword(PopPasswordEncrypted); }
            set { PopPasswordEncrypted = DataResponder.EncryptPassword(value); }
        }

        public string PopHostname { get; set; }

        public string PrfFile { get; set; }
        public LineSecurity OutLineSecurityLevel { get; set; }
        public LineSecurity InLineSecurityLevel { get; set; }
        public LineSecurity SmtpLineSecurityLevel { get; set; }

        /// <summary>
        /// Get-only, so XmlSerializer does not write it; anything other than Plain (StartTls or
        /// Tls) counts as secured.
        /// </summary>
        public bool InLineSecured
        {
            get { return InLineSecurityLevel != LineSecurity.Plain; }
        }
        public LineSecurity PopLineSecurityLevel { get; set; }

        public bool ActivateLicense { get; set; }
        public string LicenseKey { get; set; }
        public bool GroupwareOnlyProfile { get; set; }
        public bool InstallDebugVersion { get; set; }

        public int OutPort { get; set; }
        public int InPort { get; set; }
        public int PopPort { get; set; }
        public int SmtpPort { get; set; }

        public string OutlookExecutablePath { get; set; }

        public string ExeName
        {
            // Path of the executable of the running process, read fresh on every access.
            get { return Process.GetCurrentProcess().MainModule.FileName; }
        }

        public Initialization InitializeAs { get; set; }

        public string LastError { get; set; }
        public string LastAction { get; set; }

        public string PreviousInstallLocation { get; set; }

        [XmlIgnore]
        public static bool MachineIs64Bit
        {
            get
            {
                // True for a 64-bit process, or for a 32-bit process on a 64-bit OS, where Windows
                // sets PROCESSOR_ARCHITEW6432.
                return (IntPtr.Size == 8 || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")));
            }
        }
        [XmlIgnore]
        public string WowStringOutlookRelated
        {
            // Inserts Wow6432Node only for 32-bit Outlook on a 64-bit machine when the install is
            // not per current user, e.g. 64-bit OS, Outlook2016_32, not CurrentUser gives
            // "\Wow6432Node\"; any other mix gives "\".
            get { return (MachineIs64Bit && (!OutlookIsX64) && (SelectedInstallationType != InstallationType.CurrentUser)) ? "\\Wow6432Node\\" : "\\"; }
        }
        [XmlIgnore]
        public static string WowStringMachineRelated
        {
            get { return MachineIs64Bit ? "\\Wow6432Node\\" : "\\"; }
        }

        public string InstallLocation
        { get { return SelectedFolder; } }

        public string InstallDate
        {
            get
            {
                // Computed once on first read and cached. Because the property is read and write,
                // serializing the config also reads it and may trigger the registry lookup.
                if (m_installDate == null)
                {
                    m_installDate = InitInstallDate();
                }

                return m_installDate;
            }
            set
            {
                m_installDate = value;
                // An explicit value, including one restored by deserialization, replaces the
                // cached or computed date.
                Logger.Write($"Setting InstallDate to {m_installDate}");
            }
        }

        public string Lang
        {
            get { return InstallLanguage; }
        }

        public string DisplayIcon
        { get { return Path.Combine(SelectedFolder, @"Profile Manager\\ProfileManager.exe"); } }

        public int NoRepair { get; } = 0;

        public int InstallDebug
        {
            get
            {
                // Turns the boolean into the 0 or 1 integer form.
                if (!InstallDebugVersion)
                    return 0;

                return 1;
            }
        }

        public static InstallerConfig DeserializeProperties(string propertiesFileName)
        {
            // Unlike SerializeProperties, which only logs and returns, loading without a file name
            // is a hard failure.
            if (String.IsNullOrEmpty(propertiesFileName))
            {
                Logger.Write("Installer requires -propertiesfilename argument in order to deserialize installer properties.");
                throw new Exception("Missing properties file.");
            }
            
            Logger.Write($"Going to deserialize properties from {propertiesFileName}");
            try
            {
                var serializer = new XmlSerializer(typeof(InstallerConfig));
                TextReader reader = new StreamReader(propertiesFileName);

                var result = (InstallerConfig)serializer.Deserialize(reader);
                // The reader is released before the file is opened again for the dump.
                reader.Dispose();

                DumpPropertiesFile(propertiesFileName);
                Logger.Write($"Properties were deserialized from {propertiesFileName}");

                return result;
            }
            catch (Exception ex)
            {
                // Any read or XML error is logged and then rethrown to the caller.
                Logger.WriteEx("Failed to deserialize properties", ex);
                throw ex;
            }
        }

        public void SerializeProperties(string propertiesFileName)
        {
            if (String.IsNullOrEmpty(propertiesFileName))
            {
                Logger.Write("Installer requires -propertiesfilename argument in order to serialize installer properties.");
                return;
            }

            Logger.Write($"Going to serialize properties to {propertiesFileName}");
            try
            {
                var serializer = new XmlSerializer(typeof(InstallerConfig));
                
                // The properties file is overwritten, not appended to.
                using(TextWriter textWriter = new StreamWriter(propertiesFileName))
                {
                    serializer.Serialize(textWriter, this);

                    textWriter.Flush();
                    textWriter.Dispose();
                }

                // Runs after the writer is closed, so the dump reads the complete content and the
                // file is no longer held open for writing.
                DumpPropertiesFile(propertiesFileName);
                Logger.Write($"Properties were serialized to {propertiesFileName}");
            }
            catch (Exception ex)
            {
                Logger.WriteEx("Failed to serialize properties", ex);
                throw ex;
            }
        }

        private static void DumpPropertiesFile(string propertiesFileName)
        {
            using (TextReader reader = new StreamReader(propertiesFileName))
            {
                Logger.Write("Dump of properties file:");

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Masks the text between tags on password and license lines, e.g.
                    // "<InPasswordEncrypted>xyz</InPasswordEncrypted>" is logged as
                    // "<InPasswordEncrypted>***</InPasswordEncrypted>"; every other line is logged
                    // as it is.
                    if (line.Contains("PasswordEncrypted>") || line.Contains("<LicenseKey>"))
                    {
                        line = Regex.Replace(line, ">[^<]*<", ">***<");
                    }
                    Logger.Write(line);
                }

                Logger.Write("EOF");
            }
        }

        private static string InitInstallDate()
        {
            // Reads the install date from both machine and user registry locations and keeps the
            // older one.
            var localInstallDate = RegistryOperations.ReadRegistryInstallDate(RegistryOperations.Location.LocalMachine);
            var userInstallDate = RegistryOperations.ReadRegistryInstallDate(RegistryOperations.Location.CurrentUser);
            var result = InstallDateOperator.GetOlderDate(localInstallDate, userInstallDate);

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            // If the registry gives no date, falls back to the date from ServerVersion, which may
            // also be empty.
            result = ServerVersion.GetInstallDate();

            return result;
        }

        public string SelectedFolder { get; set; } = string.Empty;
        public string ExecutablePath { get; set; } = string.Empty;
        public string TempPath { get; set; } = string.Empty;
        public string InstallLanguage { get; set; } = "en";
        /// <summary>
        /// The display values below have getters only, so XmlSerializer skips them and they always
        /// come from the constants and the running version.
        /// </summary>
        public string DisplayName { get; } = Constants.FullSyncName;
        public string HelpLink { get; } = Constants.CompanyWebPage;
        public string DisplayVersion { get; } = ServerVersion.VersionStr;
        public string Publisher { get; } = Constants.CompanyName;

        public int NoModify { get; } = 1;

        /// <summary>
        /// Unknown is the default value, so a config file without DetectedOutlookType leaves
        /// OutlookIsX64 false and the display string "Unknown".
        /// </summary>
        public enum OutlookType
        {
            Unknown = 0,
            Outlook2007 = 1,
            Outlook2010_32 = 2,
            Outlook2010_64 = 3,
            Outlook2010SP2_32 = 4,
            Outlook2010SP2_64 = 5,
            Outlook2013_32 = 6,
            Outlook2013_64 = 7,
            Outlook2016_32 = 8,
            Outlook2016_64 = 9,
            Outlook2019_32 = 10,
            Outlook2019_64 = 11
        }

        public enum Initialization
        {
            NotDetermined = 0,

            NewInstall = 1,
            Repair = 2,
            Update = 3,
            Uninstall = 4,
            NewProfile = 5,

            AdministrativeInstall = 6,
        }

        /// <summary>
        /// Plain is the default, so a protocol whose security level is missing from the file counts
        /// as not secured.
        /// </summary>
        public enum LineSecurity
        {
            Plain = 0,
            StartTls = 1,
            Tls = 2
        }
    }
}
