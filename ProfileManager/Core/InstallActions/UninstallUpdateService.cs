/*
 * Uninstalls the update service. It first tries to stop the service, waiting up to 10 seconds and
 * ignoring any error. It then runs InstallUtil.exe /u on the updater executable given by a
 * relative path, waiting for it to exit. The runas verb is set on systems newer than Windows XP,
 * and because UseShellExecute is true that verb is applied when the process starts. Output is not
 * captured, and the window is hidden. Rollback only logs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Setup.Core.InstallActions
{
    public class UninstallUpdateService : Base.InstallAction
    {
        public UninstallUpdateService() : base(Localizer.Instance.GetText("CLEANUP_FILES"))
        {
        }

        public override void Commit()
        {
            Log.Instance.Write("Commiting cleanup files");

            var directory = GetFrameworkDirectory();
            var installutilpath = $"{directory}\\InstallUtil.exe";

            var ctl = new ServiceController("ZaltaVex Outlook Sync Update Service");
            try
            {
                // WaitForStatus throws after 10000 ms if the service has not stopped. That, and
                // any error from Stop on an absent service, is swallowed.
                var timeout = TimeSpan.FromMilliseconds(10000);
                ctl.Stop();
                ctl.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch
            {
            }

            var process = new Process();
            // Uninstall the service
            process.StartInfo.FileName = installutilpath;
            process.StartInfo.Arguments = $"/u ZaltaVexUpdater.exe";
            if (!Installer.Instance.IsWinXpAndBelow)
            {
                process.StartInfo.Verb = "runas";
            }

            // ProcessStartInfo.Verb has effect only with UseShellExecute set to true. Output
            // redirection must then be off, since it is not allowed with shell execute.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.RedirectStandardOutput = false;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        public override void Rollback()
        {
            Log.Instance.Write("Cleanup files cannot be rolled back");
        }

        /// <summary>
        /// Returns the InstallRoot value from HKLM\\Software\\Microsoft\\.NETFramework joined with
        /// a fixed version folder. It throws if the key or the value is missing.
        /// </summary>
        public static string GetFrameworkDirectory()
        {
            const string keyName = @"Software\Microsoft\.NETFramework";
            var key = Registry.LocalMachine.OpenSubKey(keyName, false);
            var installRoot = key.GetValue("InstallRoot");
            return Path.Combine(installRoot.ToString(), "v2.0.50727");
        }
    }
}
