using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Setup.Core;
using Xunit;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// ProfileManager.exe run as the setup, in silent mode, as a child process with its own HOME (Mono's current-user
    /// registry), MONO_REGISTRY_PATH (Mono's local-machine registry), TMPDIR and ProgramFiles, started from a setup folder
    /// laid out as an administrative install leaves it: the program beside setup.files and the packed files in x64\ and
    /// x86\ (UnpackedSetupDatStream). MONO_IOMAP=all, because the setup builds Windows paths with backslashes. The
    /// administrative install runs through its wizard, driven with xdotool on the tests' X display.
    /// </summary>
    public sealed class SetupProgramTests : IDisposable
    {
        /// <summary>
        /// checked as folders through RegistryFolder, which lower-cases the path
        /// </summary>
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ZaltaVex Outlook Sync";
        private const string InstallKey = @"Software\ZaltaVex Ltd\Outlook Sync";
        private const string CompanyKey = @"Software\ZaltaVex Ltd";
        private const string AddInKey = @"Software\Microsoft\Office\Outlook\Addins\DeployOutlookAddIn";
        /// <summary>
        /// the limit for each setup run and each xdotool call; a run past it is killed and the test
        /// fails with its output
        /// </summary>
        private const int RunTimeoutMilliseconds = 60000;

        /// <summary>
        /// every folder the child sees lies under this root, so Dispose removes them all at once
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "zsetup" + Guid.NewGuid().ToString("N"));
        private readonly string m_setup;
        private readonly string m_home;
        private readonly string m_registry;
        private readonly string m_temp;
        private readonly string m_programFiles;
        private readonly string m_install;

        public SetupProgramTests()
        {
            m_setup = Path.Combine(m_root, "setup");
            m_home = Path.Combine(m_root, "home");
            m_registry = Path.Combine(m_root, "registry");
            m_temp = Path.Combine(m_root, "tmp");
            m_programFiles = Path.Combine(m_root, "programs");
            // not created here: the setup makes it, and FailedInstallRollsBackFilesAndRegistration
            // makes it on its own
            m_install = Path.Combine(m_programFiles, "ZaltaVex Outlook Sync");
            foreach (string folder in new[] { m_setup, m_home, m_registry, m_temp, m_programFiles })
            {
                Directory.CreateDirectory(folder);
            }

            // the program and the assemblies beside it
            string output = Path.GetDirectoryName(typeof(Installer).Assembly.Location);
            // the trailing * also takes every file whose name begins with ProfileManager.exe, such
            // as its config
            foreach (string file in Directory.GetFiles(output, "*.dll").Concat(Directory.GetFiles(output, "*.dll.config")).Concat(Directory.GetFiles(output, "ProfileManager.exe*")))
            {
                File.Copy(file, Path.Combine(m_setup, Path.GetFileName(file)));
            }

            // setup data: file (relative to the setup folder) | deploy flag | target folder
            var list = new StringBuilder();
            // both platforms are packed: the x64 contents are expected in the install, the x86
            // ones are compared after the administrative install
            foreach (string platform in new[] { "x64", "x86" })
            {
                // the content names the platform, so "add-in x64" in an assertion shows which copy
                // was installed
                Pack(list, platform, "ZaltaVexAddIn.dll", "release", "", "add-in " + platform);
                // the "debug" flag: SilentInstall... asserts this file is not installed
                Pack(list, platform, "ZaltaVexAddIn.pdb", "debug", "", "symbols " + platform);
                Pack(list, platform, "new.wav", "both", "Sounds", "sound " + platform);
                Pack(list, platform, "lang.xml", "release", @"PluginLang\de", "<lang>" + platform + "</lang>");
            }
            File.WriteAllText(Path.Combine(m_setup, UnpackedFileList.ListFileName), list.ToString());

            // Outlook 2016, 64 bit (Program.DetectOutlookType); Mono keeps a key as a lower-case folder with values.xml
            string outlookKey = RegistryFolder("LocalMachine", @"Software\Microsoft\Office\16.0\Outlook");
            Directory.CreateDirectory(outlookKey);
            // Bitness x64 is why the x64 files are the ones expected in the install
            File.WriteAllText(Path.Combine(outlookKey, "values.xml"), "<values><value name=\"Bitness\" type=\"string\">x64</value></values>");
        }

        public void Dispose()
        {
            try
            {
                // a failed cleanup must not fail the test; the root is then left in the temp
                // folder
                Directory.Delete(m_root, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void SilentInstallThenUninstallLeavesNeitherFilesNorRegistryKeys()
        {
            Assert.Equal(InstallationResult.Success, Run(Arguments.Silent));
            Assert.Equal("NewInstall", LastMode());
            Assert.Equal("add-in x64", File.ReadAllText(Path.Combine(m_install, "ZaltaVexAddIn.dll")));
            Assert.Equal("sound x64", File.ReadAllText(Path.Combine(m_install, "Sounds", "new.wav")));
            Assert.True(File.Exists(Path.Combine(m_install, "PluginLang", "de", "lang.xml")));
            Assert.True(File.Exists(Path.Combine(m_install, "Uninstall", "OutlookSync.exe")));
            Assert.True(File.Exists(Path.Combine(m_install, "Profile Manager", "ProfileManager.exe")));
            Assert.True(File.Exists(Path.Combine(m_install, "Profile Manager", "DeployOutlookAddIn.dll")));
            Assert.False(File.Exists(Path.Combine(m_install, "ZaltaVexAddIn.pdb")));
            Assert.True(MachineKey(UninstallKey));
            Assert.Contains("ZaltaVex Outlook Sync", File.ReadAllText(Path.Combine(RegistryFolder("LocalMachine", UninstallKey), "values.xml")));
            Assert.True(MachineKey(InstallKey));
            Assert.True(MachineKey(AddInKey));

            // the registered uninstall command: "<install>\Uninstall\OutlookSync.exe" --uninstall
            string uninstallString = XDocument.Load(Path.Combine(RegistryFolder("LocalMachine", UninstallKey), "values.xml")).Root
                .Elements("value").Single(x => (string)x.Attribute("name") == "UninstallString").Value;
            // for "\"ab\" --uninstall", IndexOf('"', 1) is 3 and Substring(1, 2) gives ab;
            // Substring(ab.Length + 2) skips both quotes and leaves " --uninstall", trimmed below
            string program = uninstallString.Substring(1, uninstallString.IndexOf('"', 1) - 1);
            // the setup writes backslashes; they are turned into this system's separator to
            // compare
            Assert.Equal(Path.Combine(m_install, "Uninstall", "OutlookSync.exe"), program.Replace('\\', Path.DirectorySeparatorChar));
            // started from its Uninstall folder, not the setup folder, so RunProgram runs it in
            // the temp folder
            Assert.Equal(InstallationResult.Success, RunProgram(program.Replace('\\', Path.DirectorySeparatorChar), uninstallString.Substring(program.Length + 2).Trim(), Arguments.Silent));
            Assert.Equal("Uninstall", LastMode());
            // an empty programs folder: the install folder itself is gone, not only its files
            Assert.Empty(Directory.GetFileSystemEntries(m_programFiles));
            Assert.False(MachineKey(UninstallKey));
            Assert.False(MachineKey(CompanyKey));
            Assert.False(MachineKey(AddInKey));
            Assert.False(Directory.Exists(RegistryFolder("CurrentUser", CompanyKey)));
        }

        [Fact]
        public void ArgumentsAreReadWhateverTheirCaseAndTheRestIsIgnored()
        {
            // the spaces around " --Uninstall " and the unknown "--other" must neither stop the
            // parsing nor set a switch
            var arguments = new Arguments(new[] { "ProfileManager.exe", "--SILENT", " --Uninstall ", "--newprofile", "--wait", "--other" });
            Assert.True(arguments.ArgSilent);
            Assert.True(arguments.ArgUninstall);
            Assert.True(arguments.ArgNewProfile);
            Assert.True(arguments.ArgWait);
            Assert.False(arguments.ArgPassive);
            Assert.False(arguments.ArgRepair);
            Assert.False(arguments.ArgAdministrativeInstall);
            Assert.False(arguments.ArgNoProfile);

            // no arguments at all give every switch false instead of throwing
            var none = new Arguments(null);
            Assert.False(none.ArgSilent || none.ArgUninstall || none.ArgNewProfile || none.ArgRepair);
        }

        [Fact]
        public void ArgumentPicksTheModeOfAnInstalledProduct()
        {
            Assert.Equal(InstallationResult.Success, Run(Arguments.Silent));
            string sound = Path.Combine(m_install, "Sounds", "new.wav");
            // a file deleted so that the repair has something to put back
            File.Delete(sound);

            // --repair puts the files back
            Assert.Equal(InstallationResult.Success, Run(Arguments.Silent, Arguments.Repair));
            Assert.Equal("Repair", LastMode());
            Assert.Equal("sound x64", File.ReadAllText(sound));

            // no switch: the same version installed is repaired
            Assert.Equal(InstallationResult.Success, Run(Arguments.Silent));
            Assert.Equal("Repair", LastMode());
            Assert.True(MachineKey(UninstallKey));

            // --uninstall removes it
            Assert.Equal(InstallationResult.Success, Run(Arguments.Silent, Arguments.Uninstall));
            Assert.Equal("Uninstall", LastMode());
            Assert.False(Directory.Exists(m_install));
        }

        [Fact]
        public void FailedInstallRollsBackFilesAndRegistration()
        {
            // a file stands where the profile manager's folder is to be: AddProfileManager fails after the registry was written
            Directory.CreateDirectory(m_install);
            File.WriteAllText(Path.Combine(m_install, "Profile Manager"), "in the way");

            Assert.Equal(InstallationResult.Failure, Run(Arguments.Silent));
            Assert.Equal("NewInstall", LastMode());
            Assert.Contains("Finished with 1", Log());
            Assert.Equal("in the way", File.ReadAllText(Path.Combine(m_install, "Profile Manager")));
            Assert.False(File.Exists(Path.Combine(m_install, "ZaltaVexAddIn.dll")));
            Assert.False(MachineKey(UninstallKey));
            Assert.False(MachineKey(AddInKey));
        }

        [Fact]
        public void InstallWithoutSetupDataFailsAndInstallsNothing()
        {
            File.Delete(Path.Combine(m_setup, UnpackedFileList.ListFileName));

            Assert.Equal(InstallationResult.Failure, Run(Arguments.Silent));
            Assert.Contains("Missing data streams. Cannot install product", Log());
            Assert.Empty(Directory.GetFileSystemEntries(m_programFiles));
            Assert.False(MachineKey(UninstallKey));
        }

        [Fact]
        public void AdministrativeInstallLeavesASetupFolderThatInstalls()
        {
            // the wizard as a user drives it (a silent administrative install has no folder): welcome, licence accepted,
            // a new folder typed on the folder page, then Finish once the progress page is the last page
            string admin = Path.Combine(m_root, "admin");
            // in a task because Run blocks until the child exits, while xdotool drives the wizard
            // meanwhile
            Task<int> wizard = Task.Run(() => Run(Arguments.AdministrativeInstall));
            // --sync waits until the window shows; the first line is taken when several windows
            // match
            string window = Xdotool("search --sync --onlyvisible --name \"Outlook Sync Setup\"").Split('\n')[0];
            // the pixel positions are relative to the wizard window; a change in its layout moves
            // the controls they hit
            Xdotool(string.Format("mousemove --window {0} 250 150 key Return sleep 1 mousemove --window {0} 12 332 click 1 key Return sleep 1 " +
                "mousemove --window {0} 240 266 click 1 key ctrl+a type \"{1}\"", window, admin));
            // Return once a second until the child exits takes the remaining pages and Finish;
            // Run's own limit still ends a wizard that hangs
            while (!wizard.Wait(1000))
            {
                Xdotool("key Return");
            }
            Assert.Equal(InstallationResult.Success, wizard.Result);
            Assert.Equal("AdministrativeInstall", LastMode());
            Assert.True(File.Exists(Path.Combine(admin, "DeployOutlookAddIn.dll")));
            // the administrative install copies packed files as they are, so both folders hold the
            // same gzip bytes
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_setup, "x86", "Sounds", "new.wav")), File.ReadAllBytes(Path.Combine(admin, "x86", "Sounds", "new.wav")));

            // a setup started from there installs the product
            Assert.Equal(InstallationResult.Success, RunProgram(Path.Combine(admin, "ProfileManager.exe"), Arguments.Silent));
            Assert.Equal("add-in x64", File.ReadAllText(Path.Combine(m_install, "ZaltaVexAddIn.dll")));
        }

        /// <summary>
        /// Writes a file into the setup folder as the administrative install leaves it (still packed) and lists it
        /// </summary>
        private void Pack(StringBuilder list, string platform, string name, string deployFlag, string targetDir, string content)
        {
            // x64, "Sounds" and new.wav give x64\Sounds\new.wav; an empty target folder gives
            // x64\name
            string relative = string.IsNullOrEmpty(targetDir) ? string.Format(@"{0}\{1}", platform, name) : string.Format(@"{0}\{1}\{2}", platform, targetDir, name);
            string file = Path.Combine(m_setup, relative.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // the gzip stream is disposed before the file stream, so its trailer is written into
            // the file
            using (FileStream stream = File.Create(file))
            using (var gzip = new GZipStream(stream, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                gzip.Write(bytes, 0, bytes.Length);
            }
            list.AppendLine(string.Join(UnpackedFileList.Separator.ToString(), relative, deployFlag, targetDir));
        }

        /// <summary>
        /// Starts the setup from the setup folder and waits for its exit code
        /// </summary>
        private int Run(params string[] arguments)
        {
            return RunProgram(Path.Combine(m_setup, "ProfileManager.exe"), arguments);
        }

        /// <summary>
        /// Starts a copy of the setup program (working in the temp folder when it is not the setup folder's) and waits for its exit code
        /// </summary>
        private int RunProgram(string program, params string[] arguments)
        {
            // the program is quoted because the install path holds spaces; the arguments are
            // joined unquoted, so none may contain one
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { "\"" + program + "\"" }.Concat(arguments)))
            {
                // only the setup folder's own program runs in the setup folder; any other copy
                // runs in the temp folder
                WorkingDirectory = Path.GetDirectoryName(program) == m_setup ? m_setup : m_temp,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            startInfo.Environment["HOME"] = m_home;
            startInfo.Environment["TMPDIR"] = m_temp;
            startInfo.Environment["MONO_REGISTRY_PATH"] = m_registry;
            startInfo.Environment["MONO_IOMAP"] = "all";
            startInfo.Environment["ProgramFiles"] = m_programFiles;
            // removed, so that the child finds its folders only through the variables set above
            foreach (string name in new[] { "ProgramFiles(x86)", "ALLUSERSPROFILE", "XDG_DATA_HOME", "XDG_CONFIG_HOME" })
            {
                startInfo.Environment.Remove(name);
            }

            var output = new StringBuilder();
            using (Process process = new Process { StartInfo = startInfo })
            {
                // the output and error events arrive on different threads, hence the lock on the
                // shared builder
                process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.ErrorDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(RunTimeoutMilliseconds))
                {
                    process.Kill();
                    Assert.Fail("ProfileManager.exe " + string.Join(" ", arguments) + " did not finish: " + output);
                }
                // the timed wait can return before the redirected output is drained; this wait
                // without a limit lets it finish
                process.WaitForExit();
                // any other exit code means the child ended in some other way, and the test fails
                // with its output
                Assert.True(process.ExitCode == InstallationResult.Success || process.ExitCode == InstallationResult.Failure,
                    "ProfileManager.exe " + string.Join(" ", arguments) + " exited with " + process.ExitCode + ": " + output);
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Runs xdotool on the tests' X display (keys and clicks go to the window under the pointer) and returns its output
        /// </summary>
        private static string Xdotool(string arguments)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // read before waiting, so a full output pipe cannot keep xdotool from exiting
                Task<string> output = xdotool.StandardOutput.ReadToEndAsync();
                if (!xdotool.WaitForExit(RunTimeoutMilliseconds))
                {
                    xdotool.Kill();
                    Assert.Fail("xdotool " + arguments + " did not finish");
                }
                return output.Result;
            }
        }

        /// <summary>
        /// The setup's log (Program: %TEMP%\ZaltaVex Outlook Sync Setup)
        /// </summary>
        private string Log()
        {
            string folder = Path.Combine(m_temp, "ZaltaVex Outlook Sync Setup");
            // in name order, so the same files always give the same text; an empty string when the
            // setup wrote no log
            return Directory.Exists(folder) ? string.Concat(Directory.GetFiles(folder).OrderBy(x => x).Select(File.ReadAllText)) : string.Empty;
        }

        /// <summary>
        /// The mode the last run initialized the installer as ("Initialized as Repair, ...")
        /// </summary>
        private string LastMode()
        {
            const string prefix = "Initialized as ";
            // the last matching line is the latest run; without one the NotNull below fails the
            // test
            string line = Log().Split('\n').LastOrDefault(x => x.Contains(prefix));
            Assert.NotNull(line);
            string mode = line.Substring(line.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length);
            // "Initialized as Repair, ..." gives "Repair"; a matching line without a comma makes
            // Substring throw
            return mode.Substring(0, mode.IndexOf(','));
        }

        private bool MachineKey(string key)
        {
            return Directory.Exists(RegistryFolder("LocalMachine", key));
        }

        /// <summary>
        /// Folder of a key in Mono's registry emulation: local machine under MONO_REGISTRY_PATH, current user under
        /// $HOME/.mono/registry, the key path lower-cased
        /// </summary>
        private string RegistryFolder(string hive, string key)
        {
            string store = hive == "CurrentUser" ? Path.Combine(m_home, ".mono", "registry") : m_registry;
            // AddInKey under LocalMachine becomes
            // <registry>/LocalMachine/software/microsoft/office/outlook/addins/deployoutlookaddin;
            // the hive name keeps its case
            return Path.Combine(store, hive, key.Replace('\\', '/').ToLowerInvariant());
        }
    }
}
