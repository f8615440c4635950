using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DeployOutlookAddIn.License;
using Microsoft.Win32;
using Xunit;
using Zaltavex.OutlookConnectorCommunication.PopServer;
using Zaltavex.OutlookConnectorCommunication.SmtpServer;
using Zaltavex.OutlookConnectorStorage;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The add-in as Outlook loads it (the OutlookHost example's path) against the groupware server stand-in: settings
    /// from the setup wizard's profile file in the install location the registry names, its own trial licence answered
    /// by the licence dialogs' buttons; the server offers a newer version, which the user postpones.
    /// </summary>
    public sealed class OutlookHostTests : IDisposable
    {
        /// <summary>
        /// The add-in finds its install folder from this key under HKCU. Dispose restores the value
        /// it had before.
        /// </summary>
        private const string InstallKey = @"Software\ZaltaVex Ltd\Outlook Sync";
        private static readonly string[] ServerFolders = { "Inbox", "Drafts", "Sent", "Trash", "Spam", "Calendar", "Contacts", "Tasks", "Notes", "Journal", "Files" };

        private readonly GroupwareServerFixture m_server = GroupwareServerFixture.With("--update.version", "10.4.6.1");
        /// <summary>
        /// Each test instance gets its own root, and Dispose deletes it.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "zhost" + Guid.NewGuid().ToString("N"));
        private readonly object m_previousInstallLocation;
        /// <summary>
        /// Port 0 makes the OS choose a port; the listener is released at once so the add-in's
        /// local servers can bind it.
        /// </summary>
        private readonly int m_pop3Port = FreePort();
        private readonly int m_smtpPort = FreePort();
        private readonly string m_profileFile;
        private HostedOutlook m_host;

        public OutlookHostTests()
        {
            // as in a new Outlook process: not aborting, the settings' defaults in memory (earlier tests leave theirs)
            ConnectorSettings.Instance.IsAborting = false;
            // ConnectorSettings.Instance outlives each test. Its m_settings is replaced by that of
            // a freshly built instance (built through the non-public constructor), which restores
            // the defaults.
            FieldInfo settings = typeof(ConnectorSettings).GetField("m_settings", BindingFlags.NonPublic | BindingFlags.Instance);
            settings.SetValue(ConnectorSettings.Instance, settings.GetValue(Activator.CreateInstance(typeof(ConnectorSettings), true)));
            string install = Path.Combine(m_root, "install");
            Directory.CreateDirectory(install);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InstallKey))
            {
                // The previous value is kept so that Dispose can put it back, or remove the value
                // if there was none.
                m_previousInstallLocation = key.GetValue("InstallLocation");
                key.SetValue("InstallLocation", install);
            }
            // what the setup wizard leaves for the add-in's first start: <install>\Profiles\<profile>.zaltavexosp
            // (SyncerCore builds the path with backslashes; under Mono that names one file beside the install folder)
            m_profileFile = string.Format("{0}\\Profiles\\{1}.zaltavexosp", install, "anna");
            File.WriteAllLines(m_profileFile, new[]
            {
                "Lang:en", "InUsername:" + GroupwareServerFixture.Email,
                "InPassword:" + Setup.Core.DataResponder.EncryptPassword(GroupwareServerFixture.Password),
                "OutPassword:" + Setup.Core.DataResponder.EncryptPassword(GroupwareServerFixture.Password),
                "InHostname:127.0.0.1", "InPort:" + m_server.ImapPort, "ServerSmtpPort:" + m_server.SmtpPort,
                "Pop3Port:" + m_pop3Port, "SmtpPort:" + m_smtpPort, "EmailAddress:" + GroupwareServerFixture.Email,
                "DisplayName:Anna", "LineSecurityLevel:plain", "SmtpLineSecurityLevel:plain", "UseSSO:0", "GroupwareOnly:0"
            });
            // Bob's folder Team, which Anna subscribed by itself (a link folder)
            using (var bob = new ServerMailbox(m_server, GroupwareServerFixture.OtherEmail, "bobpass"))
            using (var anna = new ServerMailbox(m_server))
            {
                bob.CreateFolder("Team");
                // The "lr" rights (lookup and read) let Anna see and subscribe Bob's folder.
                ServerMailbox.Ok(bob.Command("SETACL \"Team\" anyone lr"));
                ServerMailbox.Ok(anna.Command("SUBSCRIBE \"~" + GroupwareServerFixture.OtherEmail + "/Team\""));
            }
        }

        [Fact]
        public void StartsInTrialSyncsFoldersSynchronizeBringsNewMailAndShutdownStopsEngine()
        {
            // Each dialog that appears is answered by the listed button. Answered records which
            // buttons were pressed.
            m_host = new HostedOutlook(Path.Combine(m_root, "anna"), GroupwareServerFixture.Email,
                                       "FormLicenseDialog.btnLicenseCancel", "FormLicenseExpired.btnOk", "FormUpdateAvailable.btnRemindLater",
                                       "FormFolderRights.btnOk", "FormCustomMessageBox.btnOk", "FormCallContact.btnCall");

            // started in its trial: the licence notice was answered "Continue", the trial is the add-in's own
            Assert.Contains("FormLicenseExpired.btnOk", m_host.Answered);
            var licence = new LicensePlugin();
            licence.Parse(new LicenseActions(licence.ProductCode).LicenseXml);
            Assert.False(licence.IsActivated);
            // An unactivated trial has between 1 and 14 days left.
            Assert.InRange(licence.ExpiredDay, 1, 14);

            // fully functional: the profile file is consumed, the connector's tab and settings button are shown
            Assert.False(File.Exists(m_profileFile));
            Assert.Contains("ZaltaVex_ribbon_tabmail_sync_synchronize", m_host.CustomUI);
            Assert.True((bool)m_host.Call("OnMainRibbonGetVisibility", "ZaltaVex_ribbon"));
            Assert.True((bool)m_host.Call("OnGetVisibility", "ZaltaVex_ribbon_maintenance_settings"));
            Assert.True(Pop3Server.Instance.IsRunning);
            Assert.True(SmtpServer.Instance.IsRunning);

            // the first folder sync brings the server's folders into the store
            Assert.True(WaitFor(() => ServerFolders.All(StoreFolderNames().Contains), 60), "store folders: " + string.Join(", ", StoreFolderNames()));

            // a new mail on the server; Synchronize (shown for the inbox) brings it
            using (var smtp = new SmtpClient("127.0.0.1", m_server.SmtpPort))
            {
                smtp.Send(GroupwareServerFixture.OtherEmail, GroupwareServerFixture.Email, "Hello from Bob", "Hi Anna.");
            }
            Assert.True((bool)m_host.Call("OnGetVisibility", "ZaltaVex_ribbon_tabmail_sync"));
            m_host.Call("OnRibbonSynchronizeClick", "ZaltaVex_ribbon_tabmail_sync_synchronize");
            Assert.True(WaitFor(() => InboxSubjects().Contains("Hello from Bob"), 30), "inbox: " + string.Join(", ", InboxSubjects()));
            // Checking that IMAP connections exist now means the zero count after shutdown proves
            // they were closed.
            Assert.True(WaitFor(() => EngineConnections() > 0, 5));

            // the update check at start offered the server's newer version
            Assert.True(WaitFor(() => m_host.Answered.Contains("FormUpdateAvailable.btnRemindLater"), 30), "answered: " + string.Join(", ", m_host.Answered));

            // account access rights: the server answers the account's ACL ("."), the dialog loads it (OK enabled) and no error is shown
            Outlook.Store store = m_host.Invoke(() => m_host.Outlook.Session.DefaultStore);
            Assert.True((bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_store_access_rights", store));
            m_host.Call("OnContextMenuAccountAccessRights", "ZaltaVex_cxmenu_store_access_rights", store);
            Assert.Contains("FormFolderRights.btnOk", m_host.Answered);
            Assert.DoesNotContain("FormCustomMessageBox.btnOk", m_host.Answered);

            // show in suggestions switches the contacts folder into the address book and out again
            Outlook.MAPIFolder contacts = m_host.Invoke(() => m_host.Outlook.Session.DefaultStore.GetRootFolder().Folders.Cast<Outlook.MAPIFolder>().First(x => x.Name == "Contacts"));
            Assert.True((bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_folder_show_in_suggestions", contacts));
            bool shown = m_host.Invoke(() => contacts.ShowAsOutlookAB);
            m_host.Call("OnContextMenuShowInSuggestions", "ZaltaVex_cxmenu_folder_show_in_suggestions", contacts);
            Assert.Equal(!shown, m_host.Invoke(() => contacts.ShowAsOutlookAB));
            // After the toggle, the image is "TagMarkComplete" when the folder is shown in the
            // address book, and null otherwise.
            Assert.Equal(shown ? null : "TagMarkComplete", m_host.Call("OnGetImage", "ZaltaVex_cxmenu_folder_show_in_suggestions", contacts));
            m_host.Call("OnContextMenuShowInSuggestions", "ZaltaVex_cxmenu_folder_show_in_suggestions", contacts);
            Assert.Equal(shown, m_host.Invoke(() => contacts.ShowAsOutlookAB));

            // call contact on a selected contact: the dialog's Call has the server dial its number, then the dialog closes
            m_host.Invoke(() =>
            {
                var item = (Outlook.ContactItem)contacts.Items.Add(Outlook.OlItemType.olContactItem);
                item.FullName = "Bob Builder";
                item.BusinessTelephoneNumber = "+420 123";
                item.Save();
                OfficeStandIn.OutlookStandIn.SwitchFolder(m_host.Outlook.ActiveExplorer(), contacts);
                OfficeStandIn.OutlookStandIn.Select(m_host.Outlook.ActiveExplorer(), item);
                return item;
            });
            Outlook.Selection selection = m_host.Invoke(() => m_host.Outlook.ActiveExplorer().Selection);
            Assert.True((bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_mail_call-4", selection));
            m_host.Call("OnContextMenuCallContact", "ZaltaVex_cxmenu_mail_call-4", selection);
            Assert.Contains("FormCallContact.btnCall", m_host.Answered);
            string dialLog = Path.Combine(m_server.StateFolder, "dial.log");
            Assert.True(File.Exists(dialLog) && File.ReadAllText(dialLog).Contains(GroupwareServerFixture.Email + "\t+420 123"), "no call was dialled");

            // add file, shown for the Files folder: the file picked becomes a document there, which the folder's
            // synchronisation uploads to the server
            Outlook.MAPIFolder files = FindFolder("Files");
            Assert.True((bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_folder_add_file", files));
            m_host.FileToOpen = Path.Combine(m_root, "report.txt");
            File.WriteAllText(m_host.FileToOpen, "quarterly numbers");
            m_host.Call("OnContextMenuAddFile", "ZaltaVex_cxmenu_folder_add_file", files);
            Assert.Equal(1, m_host.Invoke(() => files.Items.Count));
            // When called with a folder as context, Synchronize runs that folder's
            // synchronisation.
            m_host.Call("OnRibbonSynchronizeClick", "ZaltaVex_cxmenu_folder_sync", files);
            using (var anna = new ServerMailbox(m_server))
            {
                Assert.True(WaitFor(() => anna.Contents("Files").Values.Any(c => c.Contains("report.txt")), 30), "the file was not uploaded");
            }

            // unsubscribe folder, shown for the link folder once a folder sync has marked it: the server drops the
            // subscription and the folder sync that follows removes the folder
            m_host.Call("OnRibbonFolderSyncClick", "ZaltaVex_ribbon_tabmail_sync_foldersync");
            Outlook.MAPIFolder team = null;
            // `team` is assigned inside the condition. Polling continues until the folder exists
            // and a folder sync has made the unsubscribe entry visible.
            Assert.True(WaitFor(() => (team = FindFolder("Team")) != null && (bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_folder_unsubscribe", team), 60), "Team is not an unsubscribable link folder");
            // A link folder is not a shared account, so the remove entry stays hidden.
            Assert.False((bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_folder_remove_shared_account", team));
            m_host.Call("OnContextMenuUnsubscribeFolder", "ZaltaVex_cxmenu_folder_unsubscribe", team);
            Assert.True(WaitFor(() => FindFolder("Team") == null, 60), "Team is still in the store");
            using (var anna = new ServerMailbox(m_server))
            {
                Assert.DoesNotContain(anna.Command("LSUB \"\" \"*\""), l => l.Contains("Team"));
            }

            // copy, then move to folder: the mail selected in the inbox goes to the folder picked, on the server too
            Outlook.MAPIFolder inbox = FindFolder("Inbox");
            m_host.Invoke(() =>
            {
                // The picker always answers Spam, for both copy and move.
                OfficeStandIn.OutlookStandIn.SetFolderPicker(m_host.Outlook, itemType => OutlookHost.HostWindow.FindFolder(m_host.Outlook.Session.DefaultStore.GetRootFolder(), "Spam"));
                return OfficeStandIn.OutlookStandIn.SwitchFolder(m_host.Outlook.ActiveExplorer(), inbox);
            });
            using (var anna = new ServerMailbox(m_server))
            {
                foreach (string command in new[] { "copy_to", "move_to" })
                {
                    Outlook.Selection mail = m_host.Invoke(() =>
                    {
                        OfficeStandIn.OutlookStandIn.Select(m_host.Outlook.ActiveExplorer(), inbox.Items.OfType<Outlook.MailItem>().First(x => x.Subject == "Hello from Bob"));
                        return m_host.Outlook.ActiveExplorer().Selection;
                    });
                    Assert.True((bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_mail_" + command + "-1", mail));
                    Assert.True((bool)m_host.Call("OnGetContextMenuVisibility", "ZaltaVex_cxmenu_mail_redownload-1", mail));
                    m_host.Call(command == "copy_to" ? "OnContextMenuCopyToFolder" : "OnContextMenuMoveToFolder", "ZaltaVex_cxmenu_mail_" + command + "-1", mail);
                    // The copy leaves one message in Spam; the move adds a second, so there are 2.
                    int copies = command == "copy_to" ? 1 : 2;
                    Assert.True(WaitFor(() => anna.Contents("Spam").Values.Count(c => c.Contains("Hello from Bob")) == copies, 30), command + ": Spam has " + string.Join(", ", anna.Contents("Spam").Values));
                }
                // Moving also removes the mail from the server's inbox.
                Assert.True(WaitFor(() => !anna.Contents("INBOX").Values.Any(c => c.Contains("Hello from Bob")), 30), "the moved mail is still in the server's inbox");
            }

            // opening a mail kept as headers only downloads it whole
            ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Headers;
            using (var smtp = new SmtpClient("127.0.0.1", m_server.SmtpPort))
            {
                smtp.Send(GroupwareServerFixture.OtherEmail, GroupwareServerFixture.Email, "Headers only", "The whole text.");
            }
            m_host.Call("OnRibbonSynchronizeClick", "ZaltaVex_ribbon_tabmail_sync_synchronize");
            Outlook.MailItem headers = null;
            Assert.True(WaitFor(() => (headers = m_host.Invoke(() => inbox.Items.OfType<Outlook.MailItem>().FirstOrDefault(x => x.Subject == "Headers only"))) != null, 30), "inbox: " + string.Join(", ", InboxSubjects()));
            Assert.DoesNotContain("The whole text.", m_host.Invoke(() => headers.Body));
            m_host.Invoke(() => OfficeStandIn.OutlookStandIn.OpenInspector(m_host.Outlook, headers));
            Assert.True(WaitFor(() => m_host.Invoke(() => inbox.Items.OfType<Outlook.MailItem>().Any(x => x.Subject == "Headers only" && x.Body.Contains("The whole text."))), 30), "the opened mail was not downloaded");

            // shutdown stops the engine (its IMAP connections end) and the local POP3 and SMTP servers
            m_host.ShutDown();
            Assert.False(Pop3Server.Instance.IsRunning);
            Assert.False(SmtpServer.Instance.IsRunning);
            // Connections are refused once the local POP3 and SMTP servers have released their
            // ports.
            Assert.False(Accepts(m_pop3Port));
            Assert.False(Accepts(m_smtpPort));
            Assert.True(WaitFor(() => EngineConnections() == 0, 15), "IMAP connections left: " + EngineConnections());
        }

        [Fact]
        public void BindProfileInBindOnlyStateMakesTheNextStartSynchronize()
        {
            // no wizard profile: Outlook has only the POP3 account, the add-in offers to bind it; the user fills in the
            // server's settings (line security first: choosing it resets the port)
            File.Delete(m_profileFile);
            string profile = Path.Combine(m_root, "bound");
            string output = RunHost(profile, "--account", GroupwareServerFixture.Email,
                "--type", "FormSettings.comboLineSecurityLevel=None", "--type", "FormSettings.tbLogCredUsername=" + GroupwareServerFixture.Email,
                "--type", "FormSettings.tbLogCredPassword=" + GroupwareServerFixture.Password, "--type", "FormSettings.cbLogCredRememberPassword=true",
                "--type", "FormSettings.tbLogCredPort=" + m_server.ImapPort, "--click", "FormSettings.btnOk", "--click", "FormCustomMessageBox.btnOk",
                "--press", "ZaltaVex_ribbon_maintenance_bind");
            Assert.Contains("dialog FormCustomMessageBox \"Profile bound\"", output);

            // the next start is fully functional (its trial licence answered) and its folder sync brings the server's Files folder
            RunHost(profile, "--click", "FormLicenseDialog.btnLicenseCancel", "--click", "FormLicenseExpired.btnOk",
                "--click", "FormUpdateAvailable.btnRemindLater", "--folder", "Files");
        }

        [Fact]
        public void ServerRulesForwarderAndResponderStartTheInterfaceContainerWithTheAccount()
        {
            // the server's own dialogs run in ZaltaVexInterfaceContainer.exe from the install folder (here its stand-in,
            // which prints what it was asked); each press waits for its answer, so the next one is made too
            File.Copy(GroupwareServerFixture.BuiltProgram("stubs/InterfaceContainer/bin/Debug/net48/ZaltaVexInterfaceContainer.exe"),
                      Path.Combine(m_root, "install", "ZaltaVexInterfaceContainer.exe"));
            string output = RunHost(Path.Combine(m_root, "anna"), "--account", GroupwareServerFixture.Email, "--click", "FormLicenseDialog.btnLicenseCancel", "--click", "FormLicenseExpired.btnOk",
                "--click", "FormUpdateAvailable.btnRemindLater", "--press", "ZaltaVex_ribbon_tools_rules", "--press", "ZaltaVex_ribbon_tools_forwarder",
                "--press", "ZaltaVex_ribbon_tools_responder", "--type", "FormSettings.tabControl1=tabAdvanced", "--click", "FormSettings.btnAdvOpenRulesDialog",
                "--click", "FormSettings.btnClose", "--press", "ZaltaVex_ribbon_maintenance_settings");
            string account = string.Format(" host=127.0.0.1 port={0} usessl=0 username={1} email={1}", m_server.ImapPort, GroupwareServerFixture.Email);
            // The four calls follow the press order: rules, forwarder, responder, and then the
            // settings dialog's rules button. The last two pass an empty param.
            Assert.Equal(new[] { "rules", "forwarder", "", "" }.Select(x => "plugincall toolbar/buttonid param=" + x + account),
                         output.Split('\n').Select(x => x.Trim()).Where(x => x.StartsWith("plugincall")));
        }

        [Fact]
        public void WithoutTheRibbonGuiCommandBarsAndContextMenusRunTheCommands()
        {
            // Outlook 2010: the add-in has no ribbon, its buttons are on a toolbar and in Outlook's context menus
            m_host = new HostedOutlook(14, Path.Combine(m_root, "anna"), GroupwareServerFixture.Email,
                                       "FormLicenseDialog.btnLicenseCancel", "FormLicenseExpired.btnOk", "FormUpdateAvailable.btnRemindLater");
            Assert.Null(m_host.Ribbon);
            Assert.True(WaitFor(() => ServerFolders.All(StoreFolderNames().Contains), 60), "store folders: " + string.Join(", ", StoreFolderNames()));

            // the toolbar's Synchronize brings a new mail into the open inbox
            using (var smtp = new SmtpClient("127.0.0.1", m_server.SmtpPort))
            {
                smtp.Send(GroupwareServerFixture.OtherEmail, GroupwareServerFixture.Email, "Hello from Bob", "Hi Anna.");
            }
            Press(null, "Synchronize");
            Assert.True(WaitFor(() => InboxSubjects().Contains("Hello from Bob"), 30), "inbox: " + string.Join(", ", InboxSubjects()));

            // the inbox's context menu has the folder commands, not those of a contacts folder
            Outlook.MAPIFolder inbox = FindFolder("Inbox");
            // The captions of the context menu Outlook shows for the inbox.
            List<string> captions = m_host.Invoke(() => OutlookHost.HostWindow.Buttons(OfficeStandIn.OutlookStandIn.ShowContextMenu(m_host.Outlook, inbox).Controls).Select(x => x.Caption).ToList());
            Assert.Contains("Folder access rights", captions);
            Assert.DoesNotContain("Show in address book", captions);

            // the store's Synchronize synchronises every automatically synchronised folder: with the contacts open, a new mail reaches the inbox
            Outlook.MAPIFolder contacts = FindFolder("Contacts");
            m_host.Invoke(() => OfficeStandIn.OutlookStandIn.SwitchFolder(m_host.Outlook.ActiveExplorer(), contacts));
            using (var smtp = new SmtpClient("127.0.0.1", m_server.SmtpPort))
            {
                smtp.Send(GroupwareServerFixture.OtherEmail, GroupwareServerFixture.Email, "Second from Bob", "Hi again.");
            }
            // The store as context makes Press use the store's context menu, not the command bars.
            Press(m_host.Invoke(() => m_host.Outlook.Session.DefaultStore), "Synchronize");
            Assert.True(WaitFor(() => InboxSubjects().Contains("Second from Bob"), 30), "inbox: " + string.Join(", ", InboxSubjects()));

            // Download again on the mail: the copy changed in Outlook is replaced by the server's
            Outlook.Selection selection = m_host.Invoke(() =>
            {
                Outlook.MailItem mail = inbox.Items.OfType<Outlook.MailItem>().First(x => x.Subject == "Hello from Bob");
                mail.Body = "changed in Outlook";
                mail.Save();
                OfficeStandIn.OutlookStandIn.SwitchFolder(m_host.Outlook.ActiveExplorer(), inbox);
                OfficeStandIn.OutlookStandIn.Select(m_host.Outlook.ActiveExplorer(), mail);
                return m_host.Outlook.ActiveExplorer().Selection;
            });
            Press(selection, "Download again");
            Assert.True(WaitFor(() => m_host.Invoke(() => inbox.Items.OfType<Outlook.MailItem>().Any(x => x.Subject == "Hello from Bob" && x.Body.Contains("Hi Anna."))), 30), "the mail was not downloaded again");
        }

        /// <summary>
        /// Clicks the button of that caption in the context menu Outlook shows for the context, or without one on the explorer's command bars.
        /// </summary>
        private void Press(object context, string caption)
        {
            m_host.Invoke(() =>
            {
                OutlookHost.HostWindow.FindButton(m_host.Outlook, context, caption).Execute();
                // Invoke takes a function, so a value is returned.
                return true;
            });
        }

        /// <summary>
        /// Runs the OutlookHost example on a profile folder; it must end with exit code 0 (each step done).
        /// </summary>
        private static string RunHost(string profileFolder, params string[] args)
        {
            string exe = GroupwareServerFixture.BuiltProgram("examples/OutlookHost/bin/Debug/net48/OutlookHost.exe");
            // The example is run under mono, with each argument quoted.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe, profileFolder }.Concat(args).Select(GroupwareServerFixture.Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process host = Process.Start(start))
            {
                var output = new System.Text.StringBuilder();
                host.OutputDataReceived += (s, e) => output.AppendLine(e.Data);
                host.BeginOutputReadLine();
                // After two minutes the host is killed. The parameterless WaitForExit that follows
                // also waits for the redirected output to be fully read.
                if (!host.WaitForExit(120000))
                {
                    host.Kill();
                }
                host.WaitForExit();
                Assert.True(host.ExitCode == 0, "OutlookHost failed:\n" + output);
                return output.ToString();
            }
        }

        private List<string> StoreFolderNames()
        {
            return m_host.Invoke(() => m_host.Outlook.Session.DefaultStore.GetRootFolder().Folders.Cast<Outlook.MAPIFolder>().Select(x => x.Name).ToList());
        }

        private Outlook.MAPIFolder FindFolder(string name)
        {
            return m_host.Invoke(() => OutlookHost.HostWindow.FindFolder(m_host.Outlook.Session.DefaultStore.GetRootFolder(), name));
        }

        private List<string> InboxSubjects()
        {
            return m_host.Invoke(() => m_host.Outlook.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items.OfType<Outlook.MailItem>().Select(x => x.Subject).ToList());
        }

        /// <summary>
        /// Connections from this process to the server's IMAP port.
        /// </summary>
        private int EngineConnections()
        {
            // This counts established TCP connections whose remote port is the server's IMAP port.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(x => x.State == TcpState.Established && x.RemoteEndPoint.Port == m_server.ImapPort);
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // The condition is checked at least once, then every 250 ms. The method returns false
            // only after the deadline has passed.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(250);
            }
            return true;
        }

        public void Dispose()
        {
            // This is null in the tests that run the host as a separate process.
            m_host?.Dispose();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InstallKey))
            {
                if (m_previousInstallLocation != null)
                {
                    key.SetValue("InstallLocation", m_previousInstallLocation);
                }
                else
                {
                    // false: no exception if the value is absent.
                    key.DeleteValue("InstallLocation", false);
                }
            }
            m_server.Dispose();
            File.Delete(m_profileFile);
            try
            {
                // Files still held open make this throw an IOException. The leftovers then stay in
                // the temp folder.
                Directory.Delete(m_root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
