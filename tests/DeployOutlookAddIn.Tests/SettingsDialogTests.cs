/*
 * Tests that open the connector's settings dialog and the change-password dialog through the
 * shared DialogThread, drive their controls inside m_ui.Invoke, and then check what
 * ConnectorSettings, the database and ProvisionsManager hold once the dialog has closed.
 * ConnectorSettings and ProvisionsManager are process-wide singletons, so each test gets its own
 * database file. The constructor writes a known baseline of settings into that file. Dispose puts
 * the singleton's in-memory values back as they were and clears any provisions, so no test leaks
 * state into the next. Find and Click come from DialogThread's static members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeployOutlookAddIn.Enums;
using DeployOutlookAddIn.Forms;
using OutlookConnector.Forms;
using Setup.Core;
using Xunit;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Provisions;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using static DeployOutlookAddIn.Tests.DialogThread;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The settings dialog as ThisAddIn.ActionShowSettingsDialog opens it (new FormSettings(syncerCore), Initialize,
    /// ShowDialog) over the connector's settings in a temporary database, driven on the UI thread as the user does.
    /// </summary>
    [Collection("Settings")]
    public sealed class SettingsDialogTests : IDisposable
    {
        /// <summary>
        /// Used as both the username and the e-mail address, so the dialog's e-mail box is expected
        /// to show this value.
        /// </summary>
        private const string Email = "anna@example.test";
        /// <summary>
        /// Each test instance gets a new 32-hex-digit GUID in the name, so no two tests share a
        /// database file; Dispose deletes it.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "zset" + Guid.NewGuid().ToString("N") + ".ocsql.db");
        private readonly Database m_database = new Database();
        private readonly SyncerCore m_core = new SyncerCore();
        private readonly DialogThread m_ui = DialogThread.Instance;
        /// <summary>
        /// A copy, not the live dictionary, so later changes to the settings do not reach the
        /// values Dispose restores.
        /// </summary>
        private readonly Dictionary<string, string> m_found;

        public SettingsDialogTests()
        {
            // the settings are one object a process, keeping its values from database to database: give back what was found
            m_found = new Dictionary<string, string>(Values());
            if (!Localizer.Instance.AvailableLangs.Contains("en"))
            {
                // once per process, as the add-in's start-up does
                Localizer.Instance.InitialiseLangList("DeployOutlookAddIn.Lang", typeof(ThisAddIn).Assembly);
            }
            Localizer.Instance.SetLanguage("en");
            // Opening is asserted here so a bad file fails the test at once, before the settings
            // are bound to it.
            m_database.Initialize(m_file);
            Assert.True(m_database.Open());
            ConnectorSettings settings = ConnectorSettings.Instance;
            // Load reads whatever the new database holds over the singleton's values, and the
            // assignments that follow then set the baseline. After Save, every test starts from
            // the same stored values: host mail.example.test, port 143, plain line security and
            // password login.
            settings.Initialize(m_database, null);
            settings.Load();
            // The singleton keeps these flags between tests;
            // BindingANewProfileShowsTheAccountWithoutLogsAndLicence sets BindingNewProfile to
            // true.
            settings.BindingNewProfile = false;
            settings.IsAborting = false;
            settings.Language = "en";
            settings.Hostname = "mail.example.test";
            settings.Port = 143;
            // Plain with port 143 is the starting point that the TLS test moves to 993.
            settings.LineSecurityLevel = ConnectorSettings.LineSecurity.Plain;
            settings.UseSso = false;
            settings.Username = Email;
            settings.Email = Email;
            settings.RememberPassword = true;
            settings.Password = "secret";
            settings.Save();
            // the engine's start loads the provisions the database keeps (none here)
            ProvisionsManager.Instance.Initialize(m_core, m_database);
        }

        /// <summary>
        /// The order matters: the in-memory values are restored first, then the provisions are
        /// cleared and reloaded, and only after that is the database closed and its file removed.
        /// </summary>
        public void Dispose()
        {
            ConnectorSettings.Instance.BindingNewProfile = false;
            Dictionary<string, string> values = Values();
            // The contents are replaced rather than the field, so the dictionary that
            // ConnectorSettings already holds keeps its identity. Keys this test added are
            // dropped, and because the dictionary was cleared, Add meets no duplicate key.
            values.Clear();
            foreach (KeyValuePair<string, string> value in m_found)
            {
                values.Add(value.Key, value.Value);
            }
            m_database.ClearProvisions();
            // Initializing again against the now-empty provision table removes a forced provision,
            // such as the one AForcedProvisionCanNotBeChangedInTheDialog adds, from the singleton.
            ProvisionsManager.Instance.Initialize(m_core, m_database);
            m_database.Close();
            File.Delete(m_file);
        }

        /// <summary>
        /// The values ConnectorSettings keeps in memory.
        /// </summary>
        private static Dictionary<string, string> Values()
        {
            // If the private field were renamed, GetField would return null and the next line
            // would throw a NullReferenceException.
            FieldInfo field = typeof(ConnectorSettings).GetField("m_settings", BindingFlags.NonPublic | BindingFlags.Instance);
            return (Dictionary<string, string>)field.GetValue(ConnectorSettings.Instance);
        }

        private Dialog<FormSettings> OpenSettings()
        {
            // The form is built and initialized inside the factory that ShowDialog runs, so it is
            // created on the dialog's thread rather than on the test's.
            return m_ui.ShowDialog(() =>
            {
                var form = new FormSettings(m_core);
                form.Initialize();
                return form;
            });
        }

        /// <summary>
        /// The settings as the database keeps them.
        /// </summary>
        private static ConnectorSettings Stored()
        {
            // Load overwrites the in-memory values with those in the database, so a value set only
            // in memory does not survive this call.
            ConnectorSettings.Instance.Load();
            return ConnectorSettings.Instance;
        }

        /// <summary>
        /// Whether another thread (here the test's) could take the settings' lock now.
        /// </summary>
        private static bool SettingsAreFree()
        {
            // Monitor locks are re-entrant, so this probe means something only from a thread other
            // than the dialog's; the test thread is one. A successful probe exits at once so that
            // it does not keep the lock itself.
            if (Monitor.TryEnter(ConnectorSettings.Instance.CriticalSection))
            {
                Monitor.Exit(ConnectorSettings.Instance.CriticalSection);
                return true;
            }
            return false;
        }

        [Fact]
        public void ShowsTheStoredSettingsAndOkSavesAChangedValue()
        {
            using (var dialog = OpenSettings())
            {
                m_ui.Invoke(() =>
                {
                    TextBox hostname = Find<TextBox>(dialog.Form, "tbLogCredHostname");
                    Assert.Equal("mail.example.test", hostname.Text);
                    Assert.Equal("143", Find<TextBox>(dialog.Form, "tbLogCredPort").Text);
                    Assert.Equal(Email, Find<TextBox>(dialog.Form, "tbLogCredEmailAddress").Text);
                    hostname.Text = "imap.example.test";
                    // Click returns while the dialog closes on its own thread, so the test waits
                    // for it outside Invoke.
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed());
                Assert.Equal(DialogResult.OK, dialog.Result);
            }
            // This value lives only in memory; Stored() reloads from the database, so the next
            // assertion proves that OK saved imap.example.test.
            ConnectorSettings.Instance.Hostname = "not saved";
            Assert.Equal("imap.example.test", Stored().Hostname);
            Assert.Equal(Email, Stored().Email);
        }

        [Fact]
        public void CloseSavesNothingAndGivesTheSettingsBack()
        {
            using (var dialog = OpenSettings())
            {
                // while the dialog is open it holds the settings: the engine's threads wait for them
                Assert.False(SettingsAreFree());
                m_ui.Invoke(() =>
                {
                    Find<TextBox>(dialog.Form, "tbLogCredHostname").Text = "imap.example.test";
                    Click(Find<Button>(dialog.Form, "btnClose"));
                });
                Assert.True(dialog.WaitClosed());
                // The test checks only that the result is not OK, without naming the result that
                // Close gives.
                Assert.NotEqual(DialogResult.OK, dialog.Result);
            }
            // Disposing the dialog must release the lock that it held while open.
            Assert.True(SettingsAreFree());
            Assert.Equal("mail.example.test", Stored().Hostname);
        }

        [Fact]
        public void ChoosingTlsProposesTheSecurePortAndOkStoresBoth()
        {
            using (var dialog = OpenSettings())
            {
                m_ui.Invoke(() =>
                {
                    // Index 2 is TLS (see the assertion below). Selecting it changes the port text
                    // from 143 to 993 at once, before OK is pressed.
                    Find<ComboBox>(dialog.Form, "comboLineSecurityLevel").SelectedIndex = 2;
                    Assert.Equal("993", Find<TextBox>(dialog.Form, "tbLogCredPort").Text);
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed());
            }
            Assert.Equal(ConnectorSettings.LineSecurity.Tls, Stored().LineSecurityLevel);
            Assert.Equal(993, Stored().Port);
        }

        /// <summary>
        /// Each setting is moved off the baseline and saved, so the dialog has to load it and write
        /// it back unchanged.
        /// </summary>
        [Fact]
        public void OkKeepsEveryChoiceTheDialogWasOpenedWith()
        {
            ConnectorSettings settings = ConnectorSettings.Instance;
            settings.ReadReceiptHandle = true;
            settings.ReadReceiptSendingMethod = ConnectorSettings.ReadReceiptHandling.SendAlways;
            settings.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Headers;
            settings.SelectedAddressBooksNamesHandling = ConnectorSettings.AddressBooksNamesHandling.DisplayPath;
            settings.ServerWins = false;
            settings.LineSecurityLevel = ConnectorSettings.LineSecurity.StartTls;
            settings.SmtpLineSecurityLevel = ConnectorSettings.LineSecurity.Tls;
            settings.ServerSmtpPort = 465;
            // A comma-delimited list of folder ids, here holding only the calendar.
            settings.ChangedSyncFolderForNDays = ",OL-CAL,";
            settings.Save();

            using (var dialog = OpenSettings())
            {
                m_ui.Invoke(() =>
                {
                    // The expected indexes come from the values set above: SendAlways gives 1,
                    // Headers gives 1, DisplayPath gives 2, ServerWins false gives 1 and StartTls
                    // gives 1.
                    Assert.Equal(1, Find<ComboBox>(dialog.Form, "comboReadReceiptSendingMethod").SelectedIndex);
                    Assert.Equal(1, Find<ComboBox>(dialog.Form, "cbAdvThresholdForDownload").SelectedIndex);
                    Assert.Equal(2, Find<ComboBox>(dialog.Form, "comboAddressBooksNamesHandling").SelectedIndex);
                    Assert.Equal(1, Find<ComboBox>(dialog.Form, "comboAdvConflictResolution").SelectedIndex);
                    Assert.Equal(1, Find<ComboBox>(dialog.Form, "comboLineSecurityLevel").SelectedIndex);
                    // Unlike choosing TLS in the dialog, loading StartTls leaves the stored port
                    // 143 as it is.
                    Assert.Equal("143", Find<TextBox>(dialog.Form, "tbLogCredPort").Text);
                    Assert.Equal("465", Find<TextBox>(dialog.Form, "tbLogCredSmtpPort").Text);
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed());
            }
            settings = Stored();
            Assert.True(settings.ReadReceiptHandle);
            Assert.Equal(ConnectorSettings.ReadReceiptHandling.SendAlways, settings.ReadReceiptSendingMethod);
            Assert.Equal(ConnectorSettings.ThresholdSettings.Headers, settings.DownloadThresholdSettings);
            Assert.Equal(ConnectorSettings.AddressBooksNamesHandling.DisplayPath, settings.SelectedAddressBooksNamesHandling);
            Assert.False(settings.ServerWins);
            Assert.Equal(ConnectorSettings.LineSecurity.StartTls, settings.LineSecurityLevel);
            Assert.Equal(ConnectorSettings.LineSecurity.Tls, settings.SmtpLineSecurityLevel);
            Assert.Equal(143, settings.Port);
            Assert.Equal(465, settings.ServerSmtpPort);
            Assert.Equal(",OL-CAL,", settings.ChangedSyncFolderForNDays);
        }

        [Fact]
        public void ChangingSyncForNDaysMakesEveryFolderStartOver()
        {
            // the calendar had its first synchronisation for the period set so far
            ConnectorSettings.Instance.SyncForNDays = 0;
            ConnectorSettings.Instance.ChangedSyncFolderForNDays = ",OL-CAL,";
            ConnectorSettings.Instance.Save();

            using (var dialog = OpenSettings())
            {
                m_ui.Invoke(() =>
                {
                    TextBox days = Find<TextBox>(dialog.Form, "tbAdvSyncForNDays");
                    Assert.Equal("0", days.Text);
                    days.Text = "30";
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed());
            }
            Assert.Equal(30, Stored().SyncForNDays);
            // Raising the period from 0 to 30 days empties the list from ",OL-CAL," to a lone ",",
            // so each folder synchronizes again for the new period.
            Assert.Equal(",", Stored().ChangedSyncFolderForNDays);
        }

        [Fact]
        public void OkStoresWhichFoldersAreSynchronizedAutomatically()
        {
            // Both folders are stored as synchronized automatically, so the tree should show both
            // of them checked.
            Assert.True(m_database.AddFolder(SyncedFolder("OL-CAL", "Calendar", DefaultFolderType.Event)));
            Assert.True(m_database.AddFolder(SyncedFolder("OL-NOTES", "Notes", DefaultFolderType.Note)));

            using (var dialog = OpenSettings())
            {
                m_ui.Invoke(() =>
                {
                    Find<TabControl>(dialog.Form, "tabControl1").SelectedTab = Find<TabPage>(dialog.Form, "tabSubscription");
                    TreeNode[] nodes = Find<TreeView>(dialog.Form, "folderSubscription").Nodes.Cast<TreeNode>().ToArray();
                    // The tree lists the folders by name in the order they were added.
                    Assert.Equal(new[] { "Calendar", "Notes" }, nodes.Select(n => n.Text));
                    Assert.All(nodes, n => Assert.True(n.Checked));
                    // Only Notes is unchecked, so after OK the calendar must stay automatic and
                    // Notes must not.
                    nodes[1].Checked = false;
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed());
            }
            Assert.True(m_database.GetFolder("OL-CAL").IsAutomaticallySynchronized);
            Assert.False(m_database.GetFolder("OL-NOTES").IsAutomaticallySynchronized);
        }

        /// <summary>
        /// Every name field is set to the same text so the tree shows it. The server id gets a
        /// prefix so it differs from the Outlook id, which GetFolder looks up.
        /// </summary>
        private static Folder SyncedFolder(string outlookId, string name, DefaultFolderType type)
        {
            return new Folder
            {
                FolderId = "srv-" + outlookId,
                OutlookId = outlookId,
                FullPath = name,
                Name = name,
                DisplayPath = name,
                DisplayName = name,
                OutlookDisplayPath = name,
                OutlookDisplayName = name,
                DefaultFolderType = type,
                ShareType = ShareType.Personal,
                IsAutomaticallySynchronized = true
            };
        }

        [Fact]
        public void AForcedProvisionCanNotBeChangedInTheDialog()
        {
            m_database.AddProvisionedSetting(new Provision("LINESECURITY", "2", "1714557600", "0"));
            // The manager is initialized again so that it loads the provision just stored before
            // the dialog reads it.
            ProvisionsManager.Instance.Initialize(m_core, m_database);

            using (var dialog = OpenSettings())
            {
                m_ui.Invoke(() =>
                {
                    Assert.False(Find<ComboBox>(dialog.Form, "comboLineSecurityLevel").Enabled);
                    // The provision locks only the line-security choice; the port stays editable.
                    Assert.True(Find<TextBox>(dialog.Form, "tbLogCredPort").Enabled);
                    // Close rather than OK, so nothing is saved.
                    Click(Find<Button>(dialog.Form, "btnClose"));
                });
                Assert.True(dialog.WaitClosed());
            }
        }

        [Fact]
        public void ServerRequiredPasswordChangeShowsThePolicyTheServerSent()
        {
            // ThisAddIn.ChangePasswordExpired: the policy x-zaltavex-server sent may name only some of its rules
            ConnectorSettings.Instance.ServerPasswordExpiration = "length=8&numeric=1";
            using (var dialog = m_ui.ShowDialog(() => new FormChangePassword(ChangePasswordFormType.ServerRequire)))
            {
                m_ui.Invoke(() =>
                {
                    Assert.Equal("8", Find<Label>(dialog.Form, "lbFormatLabelValue1").Text);
                    Assert.Equal("1", Find<Label>(dialog.Form, "lbFormatLabelValue2").Text);
                    // Searching child controls recursively finds no third value label, so the form
                    // does not create a label for a rule the policy leaves out.
                    Assert.Empty(dialog.Form.Controls.Find("lbFormatLabelValue3", true));
                    Click(Find<Button>(dialog.Form, "btnCancel"));
                });
                Assert.True(dialog.WaitClosed());
            }
        }

        [Fact]
        public void BindingANewProfileShowsTheAccountWithoutLogsAndLicence()
        {
            // ThisAddIn.ActionBindProfileRequested: the POP3 account's values, no database of the profile yet
            ConnectorSettings settings = ConnectorSettings.Instance;
            // This is set in memory only and never saved, so the dialog has to show the in-memory
            // value.
            settings.Hostname = "smtp.example.test";
            settings.BindingNewProfile = true;

            using (var dialog = m_ui.ShowDialog(() =>
            {
                // Built without a SyncerCore, unlike OpenSettings.
                var form = new FormSettings();
                form.Initialize();
                return form;
            }))
            {
                m_ui.Invoke(() =>
                {
                    Assert.Equal("smtp.example.test", Find<TextBox>(dialog.Form, "tbLogCredHostname").Text);
                    TabControl tabs = Find<TabControl>(dialog.Form, "tabControl1");
                    Assert.DoesNotContain(tabs.TabPages.Cast<TabPage>(), p => p.Name == "tabLogs" || p.Name == "tabLicense");
                    Assert.False(Find<Button>(dialog.Form, "btnChangePassword").Enabled);
                    Find<TextBox>(dialog.Form, "tbLogCredPassword").Text = "new secret";
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed());
                Assert.Equal(DialogResult.OK, dialog.Result);
            }
            // the dialog did not take the settings' lock: ThisAddIn goes on to create the profile's database
            Assert.True(SettingsAreFree());
            // Read from memory, not through Stored(), because reloading the test database would
            // bring back the saved host mail.example.test.
            Assert.Equal("smtp.example.test", settings.Hostname);
            Assert.Equal("new secret", settings.Password);
        }
    }
}
