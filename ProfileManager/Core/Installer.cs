/*
 * Drives the setup program for an Outlook-related product. A single shared Installer instance
 * holds every choice made in the wizard or on the command line: folder, scope, Outlook bitness,
 * mail server settings and license. It turns these into a chain of install actions. Initialize
 * loads the x64 and x86 payload streams, the install date and admin rights. InitializeInstallation
 * or CreateNewProfile then picks the mode from the registry and the arguments. Install builds the
 * action chain for that mode and commits each action, rolling back in reverse order on failure,
 * while three lock-guarded events report progress, messages and completion.
 */
using Setup.Core.InstallActions;
using Setup.Core.InstallActions.Base;
using Setup.Core.InstallActions.Install;
using Setup.Core.InstallActions.Uninstall;
using Setup.Enums;
using ZaltaVex.OutlookConnectorTools.License;
using ZaltaVex.OutlookConnectorTools.Version;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;

namespace Setup.Core
{
    public class Installer
    {
        #region Public data structures

        /// <summary>
        /// Setup modes. ConstructActionsChain builds a different action list for each one, and
        /// GetFinishedTextId picks the closing message from it. NotDetermined yields no actions at
        /// all.
        /// </summary>
        public enum Initialization
        {
            NotDetermined = 0,
            NewInstall = 1,
            Repair = 2,
            Update = 3,
            Uninstall = 4,
            NewProfile = 5,
            AdministrativeInstall = 6
        }

        /// <summary>
        /// None and Ssl are aliases of Plain and Tls with the same numeric values, and Default is
        /// also Plain. A switch on Plain, StartTls and Tls therefore already covers every named
        /// member.
        /// </summary>
        public enum LineSecurity
        {
            Plain = 0,
            StartTls = 1,
            Tls = 2,
            None = Plain,
            Ssl = Tls,
            Default = Plain
        }

        /// <summary>
        /// The _32 and _64 suffixes drive InstallationSelectedAs64Bit, DataStream, the Wow6432Node
        /// registry prefix and the Program Files choice. Outlook2007 is treated as 32-bit
        /// everywhere.
        /// </summary>
        public enum OutlookType
        {
            Unknown = 0,
            Outlook2007 = 1,
            Outlook2010_32 = 2,
            Outlook2010_64 = 3,
            Outlook2013_32 = 4,
            Outlook2013_64 = 5,
            Outlook2016_32 = 6,
            Outlook2016_64 = 7,
        }

        /// <summary>
        /// CurrentWindowsVersion only ever returns NotSupported, WindowsXP, WindowsVista, Windows7,
        /// Windows8 or Future. Comparisons such as SupportsUnicode rely on the numeric order of
        /// these members.
        /// </summary>
        public enum WindowsVersion
        {
            NotDetermined = 0,
            Windows10 = 1,
            Windows20 = 2,
            Windows30 = 3,
            WindowsNT31 = 4,
            WindowsforWorkgroups311 = 5,
            WindowsNTWorkstation35 = 6,
            WindowsNTWorkstation351 = 7,
            Windows95 = 8,
            WindowsNTWorkstation40 = 9,
            Windows98 = 10,
            Windows98SE = 11,
            WindowsMe = 12,
            Windows2000Professional = 13,
            WindowsXP = 14,
            WindowsXPSP3 = 15,
            WindowsXPProfessionalx64Edition = 16,
            WindowsVista = 17,
            WindowsVistaSP2 = 18,
            Windows7 = 19,
            Windows8 = 20,
            Future = 21,
            NotSupported = 22,
        }

        #endregion

        #region Singleton

        /// <summary>
        /// Created once by the static constructor. The instance constructor is private, so Instance
        /// is the only way to reach an Installer.
        /// </summary>
        private static readonly Installer instance;

        static Installer()
        {
            instance = new Installer();
        }

        public static Installer Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Defaults to true for interactive runs. InitializeInstallation clears it for silent or
        /// passive new installs, and FinishInstallation only launches Outlook while it is set.
        /// </summary>
        private bool m_createOutlookProfile = true;
        /// <summary>
        /// Set only when Install runs on a worker thread; nothing in this class joins or inspects
        /// it afterwards.
        /// </summary>
        private Thread m_installThread = null;
        /// <summary>
        /// Filled by ConstructActionsChain in commit order. DoInstallation walks it forward to
        /// commit and walks the committed part backward to roll back.
        /// </summary>
        private List<InstallAction> m_installActions = new List<InstallAction>();
        private List<UnpackedFile> m_unpackedFiles = new List<UnpackedFile>();
        private Arguments m_arguments = new Arguments();
        /// <summary>
        /// Guards the three event delegate fields below. The On* raisers copy the delegate under
        /// this lock and invoke it outside the lock.
        /// </summary>
        private readonly object m_locker = new object();
        private Action<int> m_progressReport;
        private Action<string> m_reportMessage;
        private Action m_installFinished;
        /// <summary>
        /// Created eagerly, so CreatePrfFile always has a Profile to ask for the PRF file.
        /// </summary>
        private Profile m_profile = new Profile();

        #endregion

        #region Public calculated properties

        /// <summary>
        /// Maps Environment.OSVersion to the enum by major and minor number only. Below 5 is
        /// NotSupported, above 6 is Future, and any 5.x becomes WindowsXP. For 6.x, minor 0, 1 and
        /// 2 give Vista, 7 and 8, and anything higher is Future. Example: 6.1 gives Windows7, and
        /// 10.0 gives Future through the major &gt; 6 branch.
        /// </summary>
        public Installer.WindowsVersion CurrentWindowsVersion
        {
            get
            {
                var windowsVersion = Installer.WindowsVersion.NotDetermined;
                int majorVersion = System.Environment.OSVersion.Version.Major;
                int minorVersion = System.Environment.OSVersion.Version.Minor;
                int revision = System.Environment.OSVersion.Version.Revision;

                if (majorVersion < 5)
                {
                    windowsVersion = Installer.WindowsVersion.NotSupported;
                    return windowsVersion;
                }
                if (majorVersion > 6)
                {
                    windowsVersion = Installer.WindowsVersion.Future;
                    return windowsVersion;
                }
              
                switch (majorVersion)
                {
                    case 5:
                        windowsVersion = Installer.WindowsVersion.WindowsXP;
                        break;
                    case 6:
                        switch (minorVersion)
                        {
                            case 0:
                                windowsVersion = Installer.WindowsVersion.WindowsVista;
                                break;
                            case 1:
                                windowsVersion = Installer.WindowsVersion.Windows7;
                                break;
                            case 2:
                                windowsVersion = Installer.WindowsVersion.Windows8;
                                break;
                            default:
                                windowsVersion = Installer.WindowsVersion.Future;
                                break;
                        }
                        break;
                }
                return windowsVersion;
            }
        }

        public bool SupportsUnicode
        {
            get
            {
                // Relies on the enum order, so Windows7, Windows8 and Future all count as
                // Unicode-capable.
                return CurrentWindowsVersion >= WindowsVersion.Windows7;
            }
        }

        public string SelectedFolder { get; set; }

        /// <summary>
        /// Adds exactly one trailing backslash so file names can be appended directly. For example,
        /// "C:\App" becomes "C:\App\", "C:\App\" stays as it is, and null or empty is returned
        /// unchanged.
        /// </summary>
        public string SelectedFolderNormalized
        {
            get
            {
                //add folder separator at the end
                string installFolder = SelectedFolder;
                if (!string.IsNullOrEmpty(installFolder))
                {
                    if (!installFolder.EndsWith("\\"))
                    {
                        installFolder = string.Format("{0}\\", installFolder);
                    }
                }
                return installFolder;
            }
        }

        public string ExecutablePath { get; set; }
        public string TempPath { get; set; }
        public OutlookType DetectedOutlookType { get; set; }
        public InstallationType SelectedInstallationType { get; set; }
        public RegistryOperations.Location RegistryLocation { get; set; }
        public string InstallLanguage { get; set; }

        public bool IsAdmin
        {
            get;
            private set;
        }

        public string DetectedOutlookTypeString
        {
            get
            {
                switch (DetectedOutlookType)
                {
                    case Installer.OutlookType.Outlook2007:
                        return "Outlook 2007";
                    case Installer.OutlookType.Outlook2010_32:
                        return "Outlook 2010 (32 bit)";
                    case Installer.OutlookType.Outlook2010_64:
                        return "Outlook 2010 (64 bit)";
                    case Installer.OutlookType.Outlook2013_32:
                        return "Outlook 2013 (32 bit)";
                    case Installer.OutlookType.Outlook2013_64:
                        return "Outlook 2013 (64 bit)";
                    case Installer.OutlookType.Outlook2016_32:
                        return "Outlook 2016 (32 bit)";
                    case Installer.OutlookType.Outlook2016_64:
                        return "Outlook 2016 (64 bit)";
                    case Installer.OutlookType.Unknown:
                    default:
                        return "Unknown";
                }
            }
        }

        public bool CreateOutlookProfile
        {
            get
            {
                return m_createOutlookProfile;
            }
            set
            {
                m_createOutlookProfile = value;
            }
        }
        public bool ConfigureManually { get; set; }
        public string OutlookProfile { get; set; }

        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }

        public string SuggestedUsername
        {
            get
            {
                var reUsername = string.Empty;
                if (!string.IsNullOrEmpty(EmailAddress))
                {
                    Regex re = new Regex("(?<USERNAME>.+?)@.*");
                    Match match = re.Match(EmailAddress);
                    if (match.Success)
                    {
                        reUsername = match.Groups["USERNAME"].Value;
                    }
                }
                return reUsername;
            }            
        }

        public string OutUsername { get; set; }
        public string OutPassword { get; set; }
        public string OutHostname { get; set; }

        public string InUsername { get; set; }
        public string InPassword { get; set; }
        public string InHostname { get; set; }

        public string PopUsername { get; set; }
        public string PopPassword { get; set; }
        public string PopHostname { get; set; }

        public string PrfFile { get; set; }

        public LineSecurity OutLineSecurityLevel { get; set; }
        public LineSecurity InLineSecurityLevel { get; set; }

        /// <summary>
        /// True for both StartTls and Tls, since only Plain counts as unsecured.
        /// </summary>
        public bool InLineSecured
        {
            get
            {
                return InLineSecurityLevel != LineSecurity.Plain;
            }
        }

        public LineSecurity PopLineSecurityLevel { get; set; }

        public InstallationResult Installation { get; set; }

        public bool ActivateLicense { get; set; }
        public string LicenseKey { get; set; }
        public string InstallDate { get; set; }

        public bool CompleteSmtpFound { get; set; }
        public bool CompleteImapFound { get; set; }

        public bool GroupwareOnlyProfile { get; set; }

        /// <summary>
        /// Derived only from LicenseKey being non-empty; whether the key is valid is not checked
        /// here.
        /// </summary>
        public bool LicenseFound
        {
            get
            {
                return !string.IsNullOrEmpty(LicenseKey);
            }
        }

        public bool InstallDebugVersion { get; set; }

        public int OutPort { get; set; }
        public int InPort { get; set; }
        public int PopPort { get; set; }

        public string OutlookExecutablePath { get; set; }

        public Arguments Arguments
        {
            get
            {
                return m_arguments;
            }
        }

        public List<UnpackedFile> UnpackedFiles
        {
            get
            {
                return m_unpackedFiles;
            }
        }

        public string ExeName
        {
            get
            {
                return System.Windows.Forms.Application.ExecutablePath;
            }
        }

        public Initialization InitializeAs { get; set; }

        public string LastError { get; set; }
        public string LastAction { get; set; }

        public Stream X64Stream { get; set; }
        public Stream X86Stream { get; set; }

        /// <summary>
        /// The payload follows the bitness of the detected Outlook, not of the machine. A 64-bit
        /// Windows with 32-bit Outlook therefore gets X86Stream.
        /// </summary>
        public Stream DataStream
        {
            get
            {
                return (InstallationSelectedAs64Bit) ? X64Stream : X86Stream;
            }
        }

        /// <summary>
        /// Only the three _64 Outlook types count. Unknown and Outlook2007 both fall to the 32-bit
        /// payload.
        /// </summary>
        public bool InstallationSelectedAs64Bit
        {
            get
            {
                return (DetectedOutlookType == OutlookType.Outlook2010_64 ||
                    DetectedOutlookType == OutlookType.Outlook2013_64 ||
                    DetectedOutlookType == OutlookType.Outlook2016_64);
            }
        }

        public string PreviousInstallLocation { get; set; }

        public static bool MachineIs64Bit
        {
            get
            {
                // Pointer size 8 means this process is 64-bit. PROCESSOR_ARCHITEW6432 is set by
                // Windows for a 32-bit process running under WOW64, which covers a 32-bit setup on
                // 64-bit Windows.
                return IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
            }
        }

        public bool IsWinXpAndBelow
        {
            get
            {
                return Environment.OSVersion.Version.Major <= 5;
            }
        }

        /// <summary>
        /// Registry path fragment used between a hive root and its subkey. It is "\Wow6432Node\"
        /// only when a 64-bit machine has 32-bit Outlook (2007 included) and the install scope is
        /// not CurrentUser. Every other combination, including Unknown Outlook, yields "\".
        /// </summary>
        public string WowStringOutlookRelated
        {
            get
            {
                string result = @"\";
                if (Installer.MachineIs64Bit)
                {
                    if (this.DetectedOutlookType == Installer.OutlookType.Outlook2007 |
                        this.DetectedOutlookType == Installer.OutlookType.Outlook2010_32 |
                        this.DetectedOutlookType == Installer.OutlookType.Outlook2013_32 |
                        this.DetectedOutlookType == Installer.OutlookType.Outlook2016_32)
                    {
                        if (this.SelectedInstallationType != Enums.InstallationType.CurrentUser)
                        {
                            result = @"\Wow6432Node\";
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Computes the same fragment under the same conditions as WowStringOutlookRelated: the
        /// 32-bit-Outlook test combined with a non-CurrentUser scope.
        /// </summary>
        public string WowStringOutlookAndInstallationRelated
        {
            get
            {
                string result = @"\";
                if (Installer.MachineIs64Bit)
                {
                    if (this.DetectedOutlookType == Installer.OutlookType.Outlook2007 |
                        this.DetectedOutlookType == Installer.OutlookType.Outlook2010_32 |
                        this.DetectedOutlookType == Installer.OutlookType.Outlook2013_32 |
                        this.DetectedOutlookType == Installer.OutlookType.Outlook2016_32)
                    {
                        if (this.SelectedInstallationType != Enums.InstallationType.CurrentUser)
                        {
                            result = @"\Wow6432Node\";
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Depends only on machine bitness, ignoring Outlook type and install scope.
        /// </summary>
        public static string WowStringMachineRelated
        {
            get
            {
                return (Installer.MachineIs64Bit) ? @"\Wow6432Node\" : @"\";
            }
        }

        /// <summary>
        /// Reads the GuidAttribute of the assembly running this code, and returns an empty string
        /// when no such attribute is declared.
        /// </summary>
        public string AppGuid
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
                if (attributes.Length != 0)
                {
                    return ((System.Runtime.InteropServices.GuidAttribute)attributes[0]).Value;
                }
                return string.Empty;
            }
        }

        #endregion

        #region Public events

        /// <summary>
        /// Explicit add and remove accessors take m_locker, so subscribers can attach from the UI
        /// thread while the install thread raises the event.
        /// </summary>
        public event Action<int> ProgressReport
        {
            add
            {
                lock (m_locker)
                {
                    m_progressReport += value;
                }
            }
            remove
            {
                lock (m_locker)
                {
                    m_progressReport -= value;
                }
            }
        }

        public event Action<string> ReportMessage
        {
            add
            {
                lock (m_locker)
                {
                    m_reportMessage += value;
                }
            }
            remove
            {
                lock (m_locker)
                {
                    m_reportMessage -= value;
                }
            }
        }

        public event Action InstallFinished
        {
            add
            {
                lock (m_locker)
                {
                    m_installFinished += value;
                }
            }
            remove
            {
                lock (m_locker)
                {
                    m_installFinished -= value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Registers GetRegistryInformation as a callback instead of a fixed snapshot. Registry
        /// writes therefore see the folder, language, date and Outlook type current at the time of
        /// the write.
        /// </summary>
        private Installer()
        {
            RegistryOperations.InstallerValues = GetRegistryInformation;
        }

        /// <summary>
        /// Values registered for the installed product (Programs and Features, install key)
        /// </summary>
        private RegistryOperations.RegistryInformation GetRegistryInformation()
        {
            // Stays null for Unknown Outlook. InitializeInstallation maps these same strings back
            // to OutlookType, so any string changed here must change there too.
            string installedPlatform = null;
            switch (DetectedOutlookType)
            {
                case OutlookType.Outlook2007:
                    installedPlatform = "2007";
                    break;
                case OutlookType.Outlook2010_32:
                    installedPlatform = "2010_32";
                    break;
                case OutlookType.Outlook2010_64:
                    installedPlatform = "2010_64";
                    break;
                case OutlookType.Outlook2013_32:
                    installedPlatform = "2013_32";
                    break;
                case OutlookType.Outlook2013_64:
                    installedPlatform = "2013_64";
                    break;
                case OutlookType.Outlook2016_32:
                    installedPlatform = "2016_32";
                    break;
                case OutlookType.Outlook2016_64:
                    installedPlatform = "2016_64";
                    break;
            }

            // UninstallString quotes the path and passes the uninstall switch. For example, with
            // SelectedFolder "C:\App" it is "\"C:\App\Uninstall\OutlookSync.exe\"" followed by
            // Arguments.Uninstall. NoModify 1 and NoRepair 0 are the values written for the
            // product entry.
            return new RegistryOperations.RegistryInformation
            {
                DisplayName = Constants.FullSyncName,
                HelpLink = Constants.CompanyWebPage,
                DisplayVersion = ServerVersion.VersionStr,
                InstallLocation = SelectedFolder,
                InstallDate = InstallDate,
                Language = InstallLanguage,
                Publisher = Constants.CompanyName,
                UninstallString = string.Format("\"{0}Uninstall\\OutlookSync.exe\" {1}", SelectedFolderNormalized, Arguments.Uninstall),
                InstalledPlatform = installedPlatform,
                NoModify = 1,
                NoRepair = 0,
                InstallDebug = InstallDebugVersion,
                RegistryLocation = RegistryLocation
            };
        }

        /// <summary>
        /// Reads the recorded install date from both the machine and the user hive and keeps the
        /// older one. When neither hive has a date, it falls back to ServerVersion.GetInstallDate.
        /// The returned value is the registry result, which may be empty, not the value stored in
        /// InstallDate. The product code is read and discarded.
        /// </summary>
        private string InitializeInstallDate()
        {
            string productCode;
            string localMachineInstallDate = RegistryOperations.ReadRegistryInstallDate(RegistryOperations.Location.LocalMachine,
                out productCode);
            string currentUserInstallDate = RegistryOperations.ReadRegistryInstallDate(RegistryOperations.Location.CurrentUser,
                out productCode);

            string oldestDate = InstallDateOperator.GetOlderDate(localMachineInstallDate, currentUserInstallDate);

            if (!string.IsNullOrEmpty(oldestDate))
            {
                InstallDate = oldestDate;
            }
            else
            {
                InstallDate = ServerVersion.GetInstallDate();
            }
            return oldestDate;
        }

        public static string GetResourceAssemblyName()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
        }

        public static string GetResourceSourceName()
        {
            return "Setup";
        }

        /// <summary>
        /// First loads the running executable by path and looks for the embedded resource
        /// "Setup.Resources.setup.x64.dat" or "Setup.Resources.setup.x86.dat". If the file or
        /// resource is missing, it tries UnpackedSetupDatStream. A zero-length fallback is disposed
        /// and reported as null, which InitializeInstallation treats as a missing payload.
        /// </summary>
        public static Stream GetSetupDatStream(bool x64)
        {
            Stream stream = null;
            string resourceAssembly = GetResourceAssemblyName();

            if (File.Exists(resourceAssembly))
            {
                Assembly allResourcesAssembly = Assembly.LoadFrom(resourceAssembly);

                stream = Tools.GetStream(string.Format("{0}.Resources.setup.{1}.dat", GetResourceSourceName(), (x64) ? "x64" : "x86"), allResourcesAssembly);
                if (stream != null)
                {
                    return stream;
                }
            }

            //fallback
            stream = new UnpackedSetupDatStream(x64);
            if (stream.Length == 0)
            {
                stream.Dispose();
                stream = null;
            }

            return stream;
        }

        /// <summary>
        /// Prefers the embedded resource. Otherwise it opens the file of the same name under the
        /// Resources folder next to the entry assembly. FileMode.Open throws if that file does not
        /// exist.
        /// </summary>
        public static Stream GetResourceStream(Assembly setupDll, string resourceName)
        {
            var stream = Tools.GetStream(resourceName, setupDll);
            if (stream != null)
            {
                return stream;
            }
            return new FileStream(string.Format("{0}\\Resources\\{1}", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), ResourceNameToFileName(resourceName)), FileMode.Open);
        }

        /// <summary>
        /// Strips only the "Setup.Resources." prefix. For example, "Setup.Resources.logo.png"
        /// becomes "logo.png", and a name without the prefix is returned unchanged.
        /// </summary>
        public static string ResourceNameToFileName(string resourceName)
        {
            string start = string.Format("{0}.Resources.", GetResourceSourceName());
            int start_length = start.Length;

            if (!resourceName.StartsWith(start))
            {
                return resourceName;
            }
            return resourceName.Remove(0, start_length);
        }

        /// <summary>
        /// By default returns immediately and runs the installation on a named background thread,
        /// so completion must be observed through InstallFinished. With newThread false the call
        /// blocks until DoInstallation returns.
        /// </summary>
        public void Install(bool newThread = true)
        {
            if(newThread)
            {
                m_installThread = new Thread(DoInstallation);
                m_installThread.Name = "Installation";
                m_installThread.Start();                
            } else {
                DoInstallation();
            }
        }

        /// <summary>
        /// Reads the singleton rather than an instance argument. The default branch returns "12.0"
        /// for both Outlook2007 and Unknown, while the 2010, 2013 and 2016 pairs give 14.0, 15.0
        /// and 16.0.
        /// </summary>
        public static string GetNumericOutlookVersion()
        {
            string version;
            switch (Setup.Core.Installer.Instance.DetectedOutlookType)
            {
                default:
                    version = "12.0";
                    break;
                case OutlookType.Outlook2010_32:
                case OutlookType.Outlook2010_64:
                    version = "14.0";
                    break;
                case OutlookType.Outlook2013_32:
                case OutlookType.Outlook2013_64:
                    version = "15.0";
                    break;
                case OutlookType.Outlook2016_32:
                case OutlookType.Outlook2016_64:
                    version = "16.0";
                    break;
            }
            return version;
        }

        /// <summary>
        /// Lower-case names for the three line security modes. The fallback return is reached only
        /// by numeric values outside the enum, since the aliases share the three case values.
        /// </summary>
        public static string LineSecurityLevelString(LineSecurity lineSecurityLevel)
        {
            switch (lineSecurityLevel)
            {
                case LineSecurity.Plain:
                    return "plain";
                case LineSecurity.StartTls:
                    return "starttls";
                case LineSecurity.Tls:
                    return "tls";
            }
            return "tls"; //safe option is TLS
        }

        /// <summary>
        /// The numeric code order differs from the enum: Plain is 0, StartTls is 2 and Tls is 1.
        /// Out-of-range input gets 1, the same as Tls.
        /// </summary>
        public static int LineSecurityLevelInt(LineSecurity lineSecurityLevel)
        {
            switch (lineSecurityLevel)
            {
                case LineSecurity.Plain:
                    return 0;
                case LineSecurity.StartTls:
                    return 2;
                case LineSecurity.Tls:
                    return 1;
            }
            return 1; //safe option is TLS
        }

        /// <summary>
        /// Switches the wizard to the profile-only mode and reopens the Welcome page. If the
        /// product is already registered, its install location is reused so the profile actions
        /// work against the existing folder.
        /// </summary>
        public void CreateNewProfile()
        {
            InitializeAs = Initialization.NewProfile;
            PageManager.Instance.SetCurrentPage(PageManager.Pages.Welcome);
            var installedSetupInformation = RegistryOperations.ReadInstallerValues();
            if (installedSetupInformation != null)
            {
                SelectedFolder = installedSetupInformation.InstallLocation;
            }
        }

        public void InitializeInstallation()
        {
            // An administrative install skips all registry detection and returns early, so
            // InstallDebugVersion is not reset on this path.
            if (Arguments.ArgAdministrativeInstall)
            {
                InitializeAs = Initialization.AdministrativeInstall;
                return;
            }

            var installedSetupInformation = RegistryOperations.ReadInstallerValues();
            if (installedSetupInformation != null)
            {
                string productVersion = installedSetupInformation.DisplayVersion;

                Log.Instance.Write(string.Format("Installed: {0}, installer: {1}", productVersion, ServerVersion.VersionStr));
                // If either payload stream is missing, an installed product can only be
                // uninstalled; the uninstall argument forces the same mode.
                if(this.X64Stream == null || this.X86Stream == null || Arguments.ArgUninstall)
                {
                    InitializeAs = Initialization.Uninstall;
                }
                else if(Arguments.ArgRepair)
                {
                    InitializeAs = Initialization.Repair;
                }
                else
                {
                    // Compares installer version to installed version. 1 (installer newer) means
                    // Update, 0 means Repair and -1 (installed newer) means Uninstall. Any other
                    // return value leaves InitializeAs as it was.
                    int compareResult = ServerVersion.Compare(ServerVersion.VersionStr, productVersion);
                    switch (compareResult)
                    {
                        case 0:
                            Log.Instance.Write("Repair");
                            InitializeAs = Initialization.Repair;
                            break;
                        case 1:
                            Log.Instance.Write("Update");
                            InitializeAs = Initialization.Update;
                            break;
                        case -1:
                            Log.Instance.Write("Uninstall");
                            InitializeAs = Initialization.Uninstall;
                            break;
                    }
                }
                // The installed product's registry values overwrite the folder, language, date,
                // scope and Outlook type. The rest of the wizard and the action chain then act on
                // the existing installation.
                this.PreviousInstallLocation = installedSetupInformation.InstallLocation;
                SelectedFolder = installedSetupInformation.InstallLocation; //on UI we select previous location as default but allow selection
                InstallLanguage = installedSetupInformation.Language;
                InstallDate = installedSetupInformation.InstallDate;
                RegistryLocation = installedSetupInformation.RegistryLocation;
                switch (RegistryLocation)
                {
                    case RegistryOperations.Location.CurrentUser:
                        SelectedInstallationType = InstallationType.CurrentUser;
                        break;
                    case RegistryOperations.Location.LocalMachine:
                        SelectedInstallationType = InstallationType.LocalMachine;
                        break;
                }
                Localizer.Instance.SetLanguage(installedSetupInformation.Language);
                // Reverses the strings written by GetRegistryInformation. An empty or unrecognised
                // platform value keeps the Outlook type passed to Initialize.
                switch(installedSetupInformation.InstalledPlatform)
                {
                    case "2007":
                        DetectedOutlookType = OutlookType.Outlook2007;
                        break;
                    case "2010_32":
                        DetectedOutlookType = OutlookType.Outlook2010_32;
                        break;
                    case "2010_64":
                        DetectedOutlookType = OutlookType.Outlook2010_64;
                        break;
                    case "2013_32":
                        DetectedOutlookType = OutlookType.Outlook2013_32;
                        break;
                    case "2013_64":
                        DetectedOutlookType = OutlookType.Outlook2013_64;
                        break;
                    case "2016_32":
                        DetectedOutlookType = OutlookType.Outlook2016_32;
                        break;
                    case "2016_64":
                        DetectedOutlookType = OutlookType.Outlook2016_64;
                        break;
                }
                if (!Arguments.ArgSilent && !Arguments.ArgPassive)
                {
                    PageManager.Instance.SetCurrentPage(PageManager.Pages.Reinstall);
                }
            }
            else
            {
                // A fresh install cannot proceed without both payloads, unlike the installed case,
                // which falls back to Uninstall.
                if(X64Stream == null ||
                    X86Stream == null)
                {
                    throw new Exception("Missing data streams. Cannot install product");
                }

                InitializeAs = Initialization.NewInstall;
                // Unattended installs use fixed choices: machine-wide scope, English, and no
                // Outlook profile. Interactive installs default to the current user and show the
                // Welcome page. GetInstallationPath depends on DetectedOutlookType, so Initialize
                // must already have set it.
                if (Arguments.ArgSilent || Arguments.ArgPassive)
                {
                    CreateOutlookProfile = false;
                    InstallLanguage = "en";
                    SelectedInstallationType = InstallationType.LocalMachine;
                    RegistryLocation = RegistryOperations.Location.LocalMachine;
                    SelectedFolder = GetInstallationPath(SelectedInstallationType);
                }
                else
                {
                    SelectedInstallationType = InstallationType.CurrentUser;
                    RegistryLocation = RegistryOperations.Location.CurrentUser;
                    SelectedFolder = GetInstallationPath(SelectedInstallationType);
                    PageManager.Instance.SetCurrentPage(PageManager.Pages.Welcome);
                }
            }
            InstallDebugVersion = false;
        }

        /// <summary>
        /// Must run before InitializeInstallation, because that method's mode choice depends on the
        /// X64Stream and X86Stream loaded here. Both payloads are opened eagerly, and either may be
        /// null.
        /// </summary>
        public void Initialize(string currentLanguage, OutlookType outlookType)
        {
            Installation = new InstallationResult();

            this.ExecutablePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            InstallLanguage = currentLanguage;

            X64Stream = GetSetupDatStream(true);
            X86Stream = GetSetupDatStream(false);

            DetectedOutlookType = outlookType;
            this.TempPath = string.Format("{0}\\IWCTemp", Path.GetTempPath());
            
            InitializeInstallDate();
            IsAdmin = ZaltaVex.OutlookConnectorTools.Tools.Permissions.CheckAdministratorRightsElevation();
        }

        public void ConstructActionsChain()
        {
            // Evaluated once up front; it decides whether install, repair and update add the
            // RegisterClasses step.
            bool requiredWindows1709Action = RegistryOperations.IsWindows10CreatorsUpdate();
            // Order matters, because DoInstallation rolls back committed actions in reverse.
            // Repair and Update build the same list and neither adds OutlookProfile or
            // ActivateLicense. NewInstall has 8 steps, plus RegisterClasses and ActivateLicense
            // when they apply. NewProfile touches only the profile and the optional license.
            // NotDetermined adds nothing.
            switch (InitializeAs)
            {
                case Initialization.AdministrativeInstall:
                    this.m_installActions.Add(new UnpackFiles());
                    this.m_installActions.Add(new CopyFiles());
                    break;
                case Initialization.NewInstall:
                    this.m_installActions.Add(new UnpackFiles());
                    this.m_installActions.Add(new CreateFolders());
                    this.m_installActions.Add(new CopyFiles());
                    this.m_installActions.Add(new OutlookProfile());
                    this.m_installActions.Add(new UpdateRegistry());
                    if (requiredWindows1709Action)
                    {
                        this.m_installActions.Add(new RegisterClasses());
                    }
                    this.m_installActions.Add(new LicensePrivileges());
                    if(ActivateLicense)
                    {
                        this.m_installActions.Add(new ActivateLicense());
                    }
                    this.m_installActions.Add(new AddProfileManager());
                    this.m_installActions.Add(new CleanupFiles());
                    break;
                case Initialization.Repair:
                    this.m_installActions.Add(new UnpackFiles());
                    this.m_installActions.Add(new CreateFolders());
                    this.m_installActions.Add(new CopyFiles());
                    this.m_installActions.Add(new UpdateRegistry());
                    if (requiredWindows1709Action)
                    {
                        this.m_installActions.Add(new RegisterClasses());
                    }
                    this.m_installActions.Add(new LicensePrivileges());
                    this.m_installActions.Add(new AddProfileManager());
                    this.m_installActions.Add(new CleanupFiles());
                    break;
                case Initialization.Update:
                    this.m_installActions.Add(new UnpackFiles());
                    this.m_installActions.Add(new CreateFolders());
                    this.m_installActions.Add(new CopyFiles());
                    this.m_installActions.Add(new UpdateRegistry());
                    if (requiredWindows1709Action)
                    {
                        this.m_installActions.Add(new RegisterClasses());
                    }
                    this.m_installActions.Add(new LicensePrivileges());
                    this.m_installActions.Add(new AddProfileManager());
                    this.m_installActions.Add(new CleanupFiles());
                    break;
                case Initialization.Uninstall:
                    this.m_installActions.Add(new CleanupRegistry());
                    this.m_installActions.Add(new DeregisterOutlook());
                    this.m_installActions.Add(new LicenseDemote());
                    this.m_installActions.Add(new RemoveProfileManager());
                    this.m_installActions.Add(new DeleteFiles());
                    break;
                case Initialization.NewProfile:
                    this.m_installActions.Add(new OutlookProfile());
                    if(ActivateLicense)
                    {
                        this.m_installActions.Add(new ActivateLicense());
                    }
                    break;
            }
        }

        /// <summary>
        /// Shares the method name with the int overload but raises ReportMessage. The delegate is
        /// copied under the lock so the null check and the call use the same snapshot, and handlers
        /// run outside the lock.
        /// </summary>
        protected void OnProgressReport(string message)
        {
            Action<string> reportMessage;
            lock(m_locker)
            {
                reportMessage = m_reportMessage;
            }
            if (reportMessage != null)
            {
                reportMessage(message);
            }
        }

        protected void OnProgressReport(int progress)
        {
            Action<int> progressReport;
            lock (m_locker)
            {
                progressReport = m_progressReport;
            }

            if (progressReport != null)
            {
                progressReport(progress);
            }
        }

        protected void OnInstallFinished()
        {
            Action installFinished;
            lock (m_locker)
            {
                installFinished = m_installFinished;
            }

            if (installFinished != null)
            {
                installFinished();
            }
        }

        /// <summary>
        /// Returns true without doing anything when no profile is wanted. Under the system account
        /// it first tries to start Outlook with /importprf in the user's session through
        /// ProcessAsUser. If that is not used or fails, it starts Outlook directly. It does not
        /// wait for Outlook to exit, and a missing Outlook path or any exception gives false with a
        /// reason.
        /// </summary>
        public bool FinishInstallation(out string errorReason)
        {
            bool success = true;
            errorReason = null;
            if (CreateOutlookProfile)
            {
                try
                {
                    if (!string.IsNullOrEmpty(Installer.Instance.OutlookExecutablePath))
                    {
                        bool launchedAsProcess = false;
                        if(ProcessAsUser.IsSystemAccount())
                        {
                            Log.Instance.Write("Is system account");
                            launchedAsProcess = ProcessAsUser.Launch(string.Format("\"{0}\\Outlook.exe\" /importprf \"{1}\"", Installer.Instance.OutlookExecutablePath, Installer.Instance.PrfFile));
                        }

                        if (!launchedAsProcess)
                        {
                            Log.Instance.Write("Normal launch");
                            Process process = new Process();
                            // Configure the process using the StartInfo properties.
                            process.StartInfo.FileName = string.Format("\"{0}\\Outlook.exe\"", Installer.Instance.OutlookExecutablePath);
                            process.StartInfo.Arguments = string.Format("/importprf \"{0}\"", Installer.Instance.PrfFile);
                            if(!Installer.Instance.IsWinXpAndBelow)
                            {
                                process.StartInfo.Verb = "runas";
                            }
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.CreateNoWindow = true;
                            process.StartInfo.RedirectStandardOutput = false;
                            process.Start();
                        }
                    }
                    else
                    {
                        errorReason = "Unable to find outlook.exe";
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Write(string.Format("{0} {1}", ex.Message, ex.StackTrace));
                    errorReason = ex.Message;
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Delegates PRF generation to the Profile instance; the path of the result is expected in
        /// PrfFile for FinishInstallation.
        /// </summary>
        public void CreatePrfFile()
        {
            if (m_profile != null)
            {
                this.m_profile.CreatePrf();
            }
        }

        /// <summary>
        /// Machine-wide installs go under Program Files matching Outlook's bitness:
        /// ProgramFiles(x86) for 32-bit Outlook, falling back to the ProgramFiles special folder
        /// when that variable is unset. Per-user installs go under local application data. Example:
        /// "C:\Program Files (x86)" gives "C:\Program Files (x86)\" plus the product folder and a
        /// trailing backslash.
        /// </summary>
        public string GetInstallationPath(InstallationType installationType)
        {
            string basePath = null;
            string resultingPath = null;
            switch (installationType)
            {
                case InstallationType.LocalMachine:
                    switch (this.DetectedOutlookType)
                    {
                        case Installer.OutlookType.Outlook2007:
                        case Installer.OutlookType.Outlook2010_32:
                        case Installer.OutlookType.Outlook2013_32:
                        case Installer.OutlookType.Outlook2016_32:
                            if (string.IsNullOrEmpty(basePath = Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                            {
                                basePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                            }
                            break;
                        case Installer.OutlookType.Outlook2010_64:
                        case Installer.OutlookType.Outlook2013_64:
                        case Installer.OutlookType.Outlook2016_64:
                            if (string.IsNullOrEmpty(basePath = Environment.GetEnvironmentVariable("ProgramFiles")))
                            {
                                basePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                            }
                            break;

                    }
                    // For Unknown Outlook no case matches, so basePath and the result base stay
                    // null and the returned path starts with a bare backslash.
                    resultingPath = basePath;
                    break;

                case InstallationType.CurrentUser:
                    resultingPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    break;
            }
            // Inserts a separator only when the base does not already end with one, and always
            // ends the path with a backslash.
            return string.Format("{0}{1}ZaltaVex Outlook Sync\\", resultingPath, ((resultingPath != null) && resultingPath.EndsWith(@"\")) ? string.Empty : @"\");
        }

        /// <summary>
        /// Tries port 5110 first by briefly binding and releasing a listener on 127.0.0.1. After
        /// each failure it picks a random port from 33000 to 65534, since the upper bound of
        /// Random.Next is exclusive. It stops after the first success or after 1000 failures. On
        /// failure PopPort holds the last untried random port and the method returns false.
        /// </summary>
        public bool FindFreePort()
        {
            bool portFree = false;
            Random random = new Random();
            int iteration = 0;

            int port = 5110;
            PopPort = port;
            do
            {
                try
                {
                    Log.Instance.Write(string.Format("Port {0}", port));

                    TcpListener tcpListener = new TcpListener(System.Net.IPAddress.Parse("127.0.0.1"),
                    port);
                    tcpListener.Start();
                    tcpListener.Stop();
                    portFree = true;
                }
                catch(Exception ex)
                {
                    Log.Instance.Write(string.Format("Port {0} failed, because {1}", port, ex.Message));
                    port = random.Next(33000, 65535);
                    iteration++;
                }
            }
            while (!portFree && iteration < 1000);
            PopPort = port;
            return portFree;
        }

        /// <summary>
        /// Matches processes named "Outlook" in every session, regardless of owner. Any error while
        /// listing is reported as not running.
        /// </summary>
        public static bool OutlookIsRunningOnAnyUser()
        {
            bool result = false;
            try
            {
                var processes = System.Diagnostics.Process.GetProcessesByName("Outlook");
                if (processes != null && processes.Length > 0)
                {
                    result = true;
                }
                 
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Uses WMI Win32_Process and GetOwner, and GetOwner's return code 0 means the owner was
        /// filled into outputArgs. It counts only processes whose name starts with OUTLOOK.EXE and
        /// whose owner equals the current user name, case-insensitively. A failure on one process
        /// skips that process, but a failure of the whole query reports Outlook as running.
        /// </summary>
        public static bool OutlookIsRunning()
        {
            bool result = false;

            try
            {
                var currentUser = Tools.GetCurrentUser().ToUpperInvariant();

                var searcher = new System.Management.ManagementClass("Win32_Process");
                var collection = searcher.GetInstances();

                if (collection != null)
                {
                    foreach (System.Management.ManagementObject each in collection)
                    {
                        try
                        {
                            string[] outputArgs = new string[] { string.Empty };
                            int ret = Convert.ToInt32(each.InvokeMethod("GetOwner", outputArgs));
                            if (ret == 0)
                            {
                                string owner = outputArgs[0].ToUpperInvariant();
                                if (((string)each.GetPropertyValue("Name")).ToUpperInvariant().StartsWith("OUTLOOK.EXE") && currentUser.Equals(owner))
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                        catch(Exception)
                        {
                            //expected exceptions are ignored and the next process is inspected
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Localization keys for the closing message. AdministrativeInstall shares the new-install
        /// text, and NotDetermined throws because no finished state exists for it.
        /// </summary>
        private string GetFinishedTextId()
        {
            switch (InitializeAs)
            {
                case Initialization.NewInstall:
                case Initialization.AdministrativeInstall:
                    return "INSTALLATION_FINISHED";
                   
                case Initialization.Update:
                    return "UPDATE_FINISHED";
                    
                case Initialization.Repair:
                    return "REPAIR_FINISHED";
                    
                case Initialization.Uninstall:
                    return "UNINSTALL_FINISHED";

                case Initialization.NewProfile:
                    return "PROFILE_FINISHED";
                    
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Runs on the install thread or on the caller's thread. InstallFinished is raised at the
        /// end whether the chain succeeded, failed or threw, and also when the chain is empty.
        /// </summary>
        private void DoInstallation()
        {
            try
            {
                ConstructActionsChain();
                if (this.m_installActions != null && this.m_installActions.Count > 0)
                {
                    // Integer division, so the shares can total less than 100. For example, 8
                    // actions give 12 each and 96 in all, and 3 actions give 33 each.
                    int progressShare = 100 / this.m_installActions.Count;
                    List<InstallAction> committedActions = new List<InstallAction>();

                    OnProgressReport(Localizer.Instance.GetText("START_INSTALL_CORE"));
                    if (!Installer.Instance.Arguments.ArgSilent && !Installer.Instance.Arguments.ArgPassive)
                    {
                        // The one-second pauses here and after each step apply only to interactive
                        // runs, so each message stays visible.
                        Thread.Sleep(1000);
                    }
                    foreach (var installAction in this.m_installActions)
                    {
                        OnProgressReport(installAction.InitMessage);
                        // Added before Commit, so an action that fails is itself rolled back along
                        // with the ones before it.
                        committedActions.Add(installAction);
                        try
                        {
                            installAction.Commit();
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.Write(string.Format("{0} {1}", ex.Message, ex.StackTrace));
                            Installation.Fail();
                        }
                        // Success is judged from the shared Installation result rather than only
                        // from exceptions. A result marked failed during Commit stops the chain
                        // just as a thrown exception does.
                        if (Installation.Result == InstallationResult.Success)
                        {
                            OnProgressReport(progressShare);
                            if(!Installer.Instance.Arguments.ArgSilent && !Installer.Instance.Arguments.ArgPassive)
                            {
                                Thread.Sleep(1000);
                            }
                        }
                        else
                        {
                            LastError = installAction.LastError;
                            LastAction = installAction.InitMessage;

                            // Reverses the list in place and rolls back every action attempted so
                            // far, newest first. The loop then stops, leaving the remaining
                            // actions unrun.
                            committedActions.Reverse();
                            foreach (var committedAction in committedActions)
                            {
                                committedAction.Rollback();
                            }
                            break;
                        }
                    }

                    if (Installation.Result == InstallationResult.Success)
                    {
                        OnProgressReport(Localizer.Instance.GetText(GetFinishedTextId()));
                    }

                    // Sent after every run that had actions, successful or not, as a final
                    // progress signal distinct from the per-step shares.
                    OnProgressReport(int.MaxValue);
                    if(!Installer.Instance.Arguments.ArgSilent && !Installer.Instance.Arguments.ArgPassive)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Instance.Write(string.Format("{0} {1}", ex.Message, ex.StackTrace));
            }
            OnInstallFinished();
        }

        #region Data structures

        /// <summary>
        /// Describes one file taken from the payload: its source path, the directory it is copied
        /// to and its file name. Instances are collected in the shared UnpackedFiles list.
        /// </summary>
        public struct UnpackedFile
        {
            public string SourceFullPath;
            public string TargetDir;
            public string FileName;
        }

        #endregion
    }
}
