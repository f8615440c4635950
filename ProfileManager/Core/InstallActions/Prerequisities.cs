/*
 * Works out which installer prerequisites are missing (the .NET Framework, the VSTO runtime, the
 * Outlook interop assemblies and an Office 2007 registry setting) and then runs the bundled
 * installers for them. DetectPrerequisities must run first: it resets the shared state, reads the
 * registry and records suggested VSTO and PIA values and required-fix flags on the single shared
 * instance. Commence reads that state, copies each needed installer out of a resource assembly and
 * runs it in a fixed order. Any check whose registry key or value is absent reports either "not
 * installed" or "already satisfied".
 */
namespace Setup.Core.InstallActions
{
    using Setup.Core;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Drawing;

    /// <summary>
    /// A process-wide singleton, so the detection results stay available between
    /// DetectPrerequisities and Commence.
    /// </summary>
    public class Prerequisities
    {
        /// <summary>
        /// Created once in the static constructor; the private constructor stops any other
        /// instances from being made.
        /// </summary>
        private static readonly Prerequisities instance;

        /// <summary>
        /// These fields are filled by the Detect methods and read by Commence through the public
        /// properties.
        /// </summary>
        private Vsto m_detectedVsto;
        private Vsto m_suggestedVsto;
        private Pia m_suggestedPia;
        private DotNetVersion m_dotNetVersion;
        private bool m_prerequisitiesMissing = false;

        static Prerequisities()
        {
            instance = new Prerequisities();
        }

        private Prerequisities() { }

        public static Prerequisities Instance
        {
            get
            {
                return instance;
            }
        }

        public Vsto DetectedVsto
        {
            get { return m_detectedVsto; }
        }

        public Vsto SuggestedVsto
        {
            get { return m_suggestedVsto; }
        }

        public Pia SuggestedPia
        {
            get { return m_suggestedPia; }
        }

        public string DotNetRequired
        {
            get 
            {
                // Compares by the enum's underlying order, so any value at or above DotNet462
                // counts as satisfied and returns null; Commence treats a non-empty result as a
                // request to install.
                if (m_dotNetVersion >= DotNetVersion.DotNet462)
                {
                    return null;
                }

                return ".NET Framework 4.6.2";
            }
        }

        public Installer.OutlookType DetectedOutlookType { get; set; }

        /// <summary>
        /// Set by DetectPrerequisities for Outlook 2007 when neither hive has
        /// EnableLocalMachineVSTO set to 1; Commence then writes the value.
        /// </summary>
        public bool LocalMachineFixRegistryRequired { get; set; }

        public bool LocalMachineFixKbRequired { get; set; }

        public bool PrerequisitiesMissing
        {
            get { return m_prerequisitiesMissing; }
        }

        /// <summary>
        /// Suggests a PIA only when none of the known libraries is registered and Outlook is 2007
        /// or 2010; for any other Outlook type the existing suggestion is left unchanged, which
        /// DetectPrerequisities has already reset to None.
        /// </summary>
        public void DetectPia()
        {
            if (!DetectInstalledPia())
            {
                switch (Installer.Instance.DetectedOutlookType)
                {
                    case Installer.OutlookType.Outlook2007:
                        m_suggestedPia = Pia.Pia2007;
                        break;
                    case Installer.OutlookType.Outlook2010_32:
                    case Installer.OutlookType.Outlook2010_64:
                        m_suggestedPia = Pia.Pia2010;
                        break;
                }
            }
        }

        public bool DetectInstalledPia()
        {
            bool piaInstalled = false;

            // The OR short-circuits, so once one library is found the later registry lookups are
            // skipped.
            piaInstalled = piaInstalled || RegistryOperations.LibraryRegistered("{50120000-1105-0000-0000-0000000FF1CE}");
            piaInstalled = piaInstalled || RegistryOperations.LibraryRegistered("{90140000-1105-0000-0000-0000000FF1CE}");
            piaInstalled = piaInstalled || RegistryOperations.LibraryRegistered("{90140000-1146-0000-0000-0000000FF1CE}");
            piaInstalled = piaInstalled || RegistryOperations.LibraryRegistered("{F9F828D5-9F0B-46F9-9E3E-9C59F3C5E136}");
            piaInstalled = piaInstalled || RegistryOperations.LibraryRegistered("{7824A03F-28CC-4371-BC54-93D15EFC1E7F}");

            return piaInstalled;
        }

        private void DetectDotNet()
        {
            // Stays 0 if the read throws, and 0 maps to DotNetNotFound below.
            uint dotnetVal = 0;
            try
            {
                // If the key is missing, OpenSubKey returns null and the GetValue call throws,
                // which lands in the catch; a missing Release value gives null, which
                // Convert.ToUInt32 turns into 0.
                dotnetVal = Convert.ToUInt32(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\").GetValue("Release"));
            }
            catch (Exception Ex)
            {
                Log.Instance.Write(string.Format("Failed to read installed .NET version. Error: {0}", Ex.ToString()));
            }

            switch (dotnetVal)
            {
                case 0:
                    m_dotNetVersion = DotNetVersion.DotNetNotFound;
                    break;
                case 378389:
                    m_dotNetVersion = DotNetVersion.DotNet45;
                    break;
                case 378675:
                case 378758:
                    m_dotNetVersion = DotNetVersion.DotNet451;
                    break;
                case 379893:
                    m_dotNetVersion = DotNetVersion.DotNet452;
                    break;
                case 393295:
                case 393297:
                    m_dotNetVersion = DotNetVersion.DotNet46;
                    break;
                case 394254:
                case 394271:
                    m_dotNetVersion = DotNetVersion.DotNet461;
                    break;
                case 394802:
                case 394806:
                    m_dotNetVersion = DotNetVersion.DotNet462;
                    break;
                case 460798:
                case 460805:
                    m_dotNetVersion = DotNetVersion.DotNet47;
                    break;
                case 461308:
                case 461310:
                    m_dotNetVersion = DotNetVersion.DotNet471;
                    break;
                default:
                    // Unlisted values are bucketed by size: 461309 becomes DotNetNewer, while an
                    // unlisted smaller value such as 100 becomes DotNetNotFound.
                    m_dotNetVersion = (dotnetVal > 461308) ? DotNetVersion.DotNetNewer : DotNetVersion.DotNetNotFound;
                    break;
            }
        }

        public void DetectPrerequisities()
        {
            // Every result is reset before detection, so a repeated call starts again from
            // "nothing missing" instead of keeping flags from the previous run.
            DetectedOutlookType = Installer.Instance.DetectedOutlookType;
            m_suggestedPia = Pia.None;
            m_suggestedVsto = Vsto.None;
            m_prerequisitiesMissing = false;
            LocalMachineFixRegistryRequired = false;
            LocalMachineFixKbRequired = false;

            DetectDotNet();
            // Each check only ever sets the missing flag to true, so one failing check is enough
            // to report missing prerequisites.
            m_prerequisitiesMissing = m_prerequisitiesMissing || (m_dotNetVersion < DotNetVersion.DotNet462);

            this.DetectVsto();
            if (m_detectedVsto == Vsto.None)
            {
                m_prerequisitiesMissing = true;
                // The runtime suggested depends on the machine's bitness and not on which Outlook
                // edition is installed.
                m_suggestedVsto = Installer.MachineIs64Bit ? Vsto.V40_64 : Vsto.V40_32;
            }

            switch (DetectedOutlookType)
            {
                case Installer.OutlookType.Outlook2007:
                    // The KB check is skipped when mso.dll is already at 12.0.6520.5000 or later.
                    if (!LocalMachineAlreadyFixed())
                    {
                        LocalMachineFixKbRequired = !LocalMachineKbFixPresent();
                        if (LocalMachineFixKbRequired)
                        {
                            m_prerequisitiesMissing = true;
                        }
                    }

                    // The registry check runs for Outlook 2007 whatever the mso.dll version is;
                    // the setting is accepted from either HKLM or HKCU.
                    LocalMachineFixRegistryRequired = !RegistryFixPresent();
                    if (LocalMachineFixRegistryRequired)
                    {
                        m_prerequisitiesMissing = true;
                    }

                    break;
                case Installer.OutlookType.Outlook2010_32:
                case Installer.OutlookType.Outlook2010_64:
                case Installer.OutlookType.Outlook2013_32:
                case Installer.OutlookType.Outlook2013_64:
                case Installer.OutlookType.Outlook2016_32:
                case Installer.OutlookType.Outlook2016_64:
                default:
                    break;
            }

            DetectPia();
            m_prerequisitiesMissing = m_prerequisitiesMissing || (m_suggestedPia != Pia.None);
        }

        /// <summary>
        /// Relies on the state from DetectPrerequisities and installs in this order: VSTO, PIA,
        /// .NET, then the registry setting. Each installer is waited on before the next one starts.
        /// </summary>
        public void Commence()
        {
            // Every installer payload is read from this assembly's embedded resources.
            Assembly assembly = Assembly.LoadFrom(Installer.GetResourceAssemblyName());

            switch (SuggestedVsto)
            {
                case Vsto.V40_32:
                    ExtractInstallerAndRun(assembly, "vstor40_x86.exe");
                    break;
                case Vsto.V40_64:
                    ExtractInstallerAndRun(assembly, "vstor40_x64.exe");
                    break;
            }

            switch (SuggestedPia)
            {
                case Pia.None:
                    break;
                case Pia.Pia2007:
                    ExtractInstallerAndRun(assembly, "o2007pia.msi");
                    break;
                case Pia.Pia2010:
                    ExtractInstallerAndRun(assembly, "o2010pia.msi");
                    break;
            }

            if (!string.IsNullOrEmpty(DotNetRequired))
            {
                ExtractInstallerAndRun(assembly, "NDP462-KB3151800-x86-x64-AllOS-ENU.exe");
            }

            if (LocalMachineFixRegistryRequired)
            {
                InstallLocalMachineFix();
            }
        }

        /// <summary>
        /// Imports one of two bundled .reg scripts silently through regedit and waits for it to
        /// finish; an Unknown Outlook type does nothing.
        /// </summary>
        public void RegisterMAPIFActory(Installer.OutlookType outlookType)
        {
            if (outlookType == Installer.OutlookType.Unknown)
            {
                return;
            }

            // Checks the bitness of the running process, not of the machine.
            bool is64bit =  IntPtr.Size == 8;

            string fileName;
            // native.reg is used by a 32-bit process, or by a 64-bit process with a 64-bit
            // Outlook. wow64.reg is used only when a 64-bit process faces a 32-bit Outlook.
            if ((is64bit && (outlookType == Installer.OutlookType.Outlook2010_64 || outlookType == Installer.OutlookType.Outlook2013_64 || outlookType == Installer.OutlookType.Outlook2016_64)) || !is64bit)
                fileName = "native.reg";
            else
                fileName = "wow64.reg";

            //now we have to merge the correct registry scripts into the registry
            string filePath = FsManip.DeployStream(Tools.GetStream("Setup.Resources." + fileName), fileName);

            Process p = Process.Start("regedit.exe", "/s " + filePath);
            p.WaitForExit();
        }

        /// <summary>
        /// knowPassiveMode is true for msiexec, which takes /passive. For other executables it is
        /// false, so passive mode falls back to fully quiet /q. Silent always gives /q, and no flag
        /// gives an empty string, which shows the full UI.
        /// </summary>
        private string GetInstallUiLevel(bool knowPassiveMode)
        {
            if (Installer.Instance.Arguments.ArgSilent || (!knowPassiveMode && Installer.Instance.Arguments.ArgPassive))
            {
                return "/q";
            }
            else if (Installer.Instance.Arguments.ArgPassive)
            {
                return "/passive";
            }
            else
            {
                return "";
            }
        }

        private void RunInstaller(string fileName, string arguments)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                Log.Instance.Write("RunInstaller: Incorrect file name");
                return;
            }

            Log.Instance.Write(String.Format("Running Installer: {0} {1}", fileName, arguments));

            try
            {
                Process p = new Process();
                // The path is quoted so that paths containing spaces reach the shell as one file
                // name.
                p.StartInfo.FileName = String.Format("\"{0}\"", fileName);
                p.StartInfo.Arguments = arguments;
                if (!Installer.Instance.IsWinXpAndBelow)
                {
                    // start with elevated rights ("runas")
                    p.StartInfo.Verb = "runas";
                }

                // Must stay true, because the runas verb only takes effect through shell
                // execution.
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.RedirectStandardOutput = false;

                p.Start();
                p.WaitForExit();

                p.Close();
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so Commence goes on with the remaining
                // installers.
                Log.Instance.WriteException("Running file: " + fileName, e);
            }
        }

        private void ExtractInstallerAndRun(Assembly setupDll, string filename)
        {
            // Writes the embedded resource to disk and works on the returned path; the resource
            // name is the resource source name plus ".Resources." plus the file name.
            string fileName = FsManip.DeployStream(Installer.GetResourceStream(setupDll, Installer.GetResourceSourceName() + ".Resources." + filename), filename);

            string extension = Path.GetExtension(filename);
            // MSI packages cannot be started directly, so they go through msiexec /i with the
            // quoted package path; other files are run as they are.
            if (extension.EndsWith(".msi"))
            {
                RunInstaller("msiexec", String.Format("/i \"{0}\" {1}", fileName, GetInstallUiLevel(true)));
            }
            else
            {
                RunInstaller(fileName, this.GetInstallUiLevel(false));
            }
        }

        /// <summary>
        /// Reads the Office 12.0 mso.dll version and returns true when the key, the value or the
        /// path is absent, so on machines with no Office 2007 path the checks that use it count as
        /// satisfied.
        /// </summary>
        private bool CurrentMsoVersionIsEqualOrBigger (int major, int minor, int build, int priv)
        {
            bool retVal = true;
            RegistryKey office_core = null;

            if (Installer.MachineIs64Bit)
            {
                office_core = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Office\12.0\Common\FilesPaths");
            }
            else
            {
                office_core = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\12.0\Common\FilesPaths");
            }

            //Check version (locate mso.dll)
            if (office_core != null)
            {
                string path = office_core.GetValue("mso.dll") as string;
                if (!string.IsNullOrEmpty(path))
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);

                    // Example: a file version of 12.0.6425.1000 checked against 12.0.6520.5000 has
                    // equal major and minor parts, and build 6425 < 6520 gives false.
                    if (info.FileMajorPart < major)
                    {
                        retVal = false;
                    }
                    else if (info.FileMajorPart == major)
                    {
                        if (info.FileMinorPart == minor)
                        {
                            if (info.FileBuildPart < build)
                            {
                                retVal = false;
                            }
                            else if (info.FileBuildPart == build)
                            {
                                if (info.FilePrivatePart < priv)
                                {
                                    retVal = false;
                                }
                                else if (info.FilePrivatePart >= priv)
                                {
                                    retVal = true;
                                }
                            }
                            else
                            {
                                retVal = true;
                            }
                        }
                        else
                        {
                            retVal = true;
                        }
                    }
                    else
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        public bool Office2007ServicePackTwoPresent()
        {
            return CurrentMsoVersionIsEqualOrBigger(12, 0, 6425, 1000);
        }

        private bool LocalMachineAlreadyFixed()
        {            
            return CurrentMsoVersionIsEqualOrBigger(12, 0, 6520, 5000);
        }

        private bool LocalMachineRegistryFixPresent()
        {
            bool retVal = false;
            try
            {
                // The {0} placeholder is filled with the Wow6432Node segment on 64-bit machines
                // and with nothing on 32-bit ones.
                string keyPath = @"Software\{0}Microsoft\Office\12.0\Common\General";
                if (Installer.MachineIs64Bit)
                {
                    keyPath = string.Format(keyPath, "Wow6432Node\\");
                }
                else
                {
                    keyPath = string.Format(keyPath, "");
                }

                RegistryKey keyCommon = Registry.LocalMachine.OpenSubKey(keyPath);
                retVal = EnableLocalMachineVSTOPresent(keyCommon);
            }
            catch (Exception Ex)
            {
                Log.Instance.WriteException("LocalMachineRegistryFixPresent", Ex);
                retVal = false;
            }
            return retVal;
        }

        private bool CurrentUserRegistryFixPresent()
        {
            bool retVal = false;
            try
            {
                RegistryKey keyCommon = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\12.0\Common\General");
                retVal = EnableLocalMachineVSTOPresent(keyCommon);
            }
            catch (Exception Ex)
            {
                Log.Instance.WriteException("CurrentUserRegistryFixPresent", Ex);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// True only when the value exists and equals exactly 1. A missing value cannot be unboxed
        /// to int and a value of another type fails the cast; both cases are caught and give false.
        /// </summary>
        private bool EnableLocalMachineVSTOPresent(RegistryKey key)
        {
            bool retVal = false;
            if (key != null)
            {
                try
                {
                    int enable = (int)key.GetValue("EnableLocalMachineVSTO");
                    retVal = (enable == 1);
                }
                catch (Exception Ex)
                {
                    Log.Instance.WriteException("EnableLocalMachineVSTOPresent", Ex);
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The OR short-circuits, so HKCU is read only when HKLM does not have the value set to 1.
        /// </summary>
        private bool RegistryFixPresent()
        {
            return LocalMachineRegistryFixPresent() || CurrentUserRegistryFixPresent();
        }

        public bool LocalMachineKbFixPresent()
        {
            bool retVal = false;

            // The Wow string sits between "Software" and "Microsoft" with no separators of its own
            // added here, so it must carry the backslashes on both sides.
            RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(@"Software" + Installer.Instance.WowStringOutlookRelated + @"Microsoft\Windows\CurrentVersion\Uninstall");
            if (uninstallKey != null)
            {
                String[] subkeyStrings = uninstallKey.GetSubKeyNames();
                // Matches the subkey name exactly; nothing is read from inside the subkey.
                if ((subkeyStrings != null) && subkeyStrings.Contains(@"{D7DAD1E4-45F4-3B2B-899A-EA728167EC4F}.KB976497"))
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Writes into an existing key only. HKLM is tried first and HKCU is the fallback; if
        /// neither key exists, nothing is written and nothing is logged.
        /// </summary>
        public void InstallLocalMachineFix()
        {
            string officeGeneralLocation = @"Software{0}Microsoft\Office\12.0\Common\General";
            RegistryKey outlookKey = Registry.LocalMachine.OpenSubKey(string.Format(officeGeneralLocation, Installer.Instance.WowStringOutlookRelated), true);
            if (outlookKey == null)
            {
                outlookKey = Registry.CurrentUser.OpenSubKey(string.Format(officeGeneralLocation, Installer.Instance.WowStringOutlookRelated), true);
            }
            
            if (outlookKey != null)
            {
                try
                {
                    // Written as a DWORD 1, which is the exact value EnableLocalMachineVSTOPresent
                    // accepts.
                    outlookKey.SetValue("EnableLocalMachineVSTO", 1, RegistryValueKind.DWord);
                }
                catch (Exception Ex)
                {
                    Log.Instance.WriteException("InstallLocalMachineFix", Ex);
                }
            }
        }

        /// <summary>
        /// Combines matches with bitwise OR, so several runtimes can be reported at once. For
        /// example, {"v4", "v4R"} gives V40_32 | V40_64, and null or no matching names gives None.
        /// </summary>
        public Vsto SelectFoundVsto(string[] vstoKeys)
        {
            Vsto detectedVsto = Vsto.None;

            if (vstoKeys != null)
            {
                if (vstoKeys.Contains("v9.0.21022"))
                {
                    detectedVsto |= Vsto.V30;
                }
                if (vstoKeys.Contains("v9.0.30729"))
                {
                    detectedVsto |= Vsto.V30;
                }
                if (vstoKeys.Contains("v3"))
                {
                    detectedVsto |= Vsto.V30;
                }
                if (vstoKeys.Contains("v4"))
                {
                    detectedVsto |= Vsto.V40_32;
                }
                if (vstoKeys.Contains("v4R"))
                {
                    detectedVsto |= Vsto.V40_64;
                }
            }

            return detectedVsto;
        }
        public void DetectVsto()
        {
            RegistryKey vstoKey = null;
            // On a 64-bit machine the 32-bit registry view is read first; the native key below is
            // then read as well whenever it exists.
            if (Installer.MachineIs64Bit)
            {
                vstoKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\vsto runtime setup");
                if (vstoKey != null)
                {
                    m_detectedVsto = SelectFoundVsto(vstoKey.GetSubKeyNames());
                }
            }

            vstoKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\vsto runtime setup");
            if (vstoKey != null)
            {
                m_detectedVsto = SelectFoundVsto(vstoKey.GetSubKeyNames());
            }
        }
    }
}
