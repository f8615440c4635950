using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DeployOutlookAddIn.Forms;
using Setup.Core;
using Xunit;
using Zaltavex.OutlookConnectorCore.Notifications;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using static DeployOutlookAddIn.Tests.DialogThread;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The notification centre as ThisAddIn sets it up: its FormSynchronization created with the add-in on the UI
    /// thread, localized and handed to NotificationCenter.Initialize at start-up, the engine's database joined by
    /// InitializeDatabaseAccess once the engine runs, the window shown (Show, Focus) when the user opens it.
    /// </summary>
    [Collection("Settings")]
    public sealed class NotificationCentreTests : IDisposable
    {
        private readonly DialogThread m_ui = DialogThread.Instance;
        private readonly OutlookLoader m_loader = new OutlookLoader();
        private readonly FormSynchronization m_form;

        public NotificationCentreTests()
        {
            // The Localizer is process-wide, so the language list is loaded only when no earlier
            // test has loaded it.
            if (!Localizer.Instance.AvailableLangs.Contains("en"))
            {
                // once per process, as the add-in's start-up does
                Localizer.Instance.InitialiseLangList("DeployOutlookAddIn.Lang", typeof(ThisAddIn).Assembly);
            }
            // Set on every run, because an earlier test may have left another language selected.
            Localizer.Instance.SetLanguage("en");
            // ConnectorSettings is a shared singleton, and an earlier test may have left it
            // aborting. The "Settings" collection keeps these tests from running in parallel with
            // others that change it.
            ConnectorSettings.Instance.IsAborting = false;
            // The form is created on the dialog thread so that its handle belongs to that thread.
            // Every later access to it goes through m_ui.Invoke.
            m_form = m_ui.Invoke(() =>
            {
                var form = new FormSynchronization();
                form.Localize();
                NotificationCenter.Instance.Initialize(form, m_loader.Proxy);
                return form;
            });
        }

        public void Dispose()
        {
            // The centre is pointed at a fresh display before the form is disposed, so that a
            // later report never reaches a disposed window.
            NotificationCenter.Instance.Initialize(new NotificationDisplay(), m_loader.Proxy);
            m_ui.Invoke(() => m_form.Dispose());
            m_ui.CloseAll();
        }

        /// <summary>
        /// ThisAddIn.ShowNotificationCenter.
        /// </summary>
        private void ShowNotificationCenter()
        {
            m_ui.Invoke(() =>
            {
                m_form.Show();
                m_form.Focus();
            });
        }

        /// <summary>
        /// The engine logs an event from one of its threads.
        /// </summary>
        private static void LogFromEngine(string text, NotificationLog.NotificationTypes type, params string[] details)
        {
            // The notification is added from a separate thread, as the engine does. The bounded
            // Join makes a hang fail the test instead of blocking it.
            var worker = new Thread(() => NotificationCenter.Instance.AddNotificationLog(new NotificationLog(text, details.ToList(), type)));
            worker.Start();
            Assert.True(worker.Join(DialogThread.Timeout));
        }

        private List<TreeNode> SessionLog()
        {
            return Find<TreeView>(m_form, "sessionLog").Nodes.Cast<TreeNode>().ToList();
        }

        [Fact]
        public void ShowsALoggedEvent()
        {
            // the engine reports before the user ever opened the window
            LogFromEngine("Calendar synchronized", NotificationLog.NotificationTypes.ItemSync, "3 items downloaded");
            ShowNotificationCenter();
            // The event may reach the tree only after LogFromEngine returns, so the test polls
            // instead of checking once.
            Assert.True(m_ui.Until(() => SessionLog().Count == 1), "the event was not shown");
            m_ui.Invoke(() =>
            {
                Find<TabControl>(m_form, "tabControl1").SelectedTab = Find<TabPage>(m_form, "tabSessionLog");
                TreeNode node = SessionLog().Single();
                Assert.Contains("Calendar synchronized", node.Text);
                Assert.Equal(new[] { "3 items downloaded" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // An ItemSync event is drawn in green.
                Assert.Equal(Color.Green, node.ForeColor);
            });
            // Only errors are passed on to the loader; this event must not be.
            Assert.False(m_loader.Called("NotificationError"));
        }

        [Fact]
        public void AnErrorIsLoggedAndAlsoReportedToTheUser()
        {
            ShowNotificationCenter();
            LogFromEngine("Unable to synchronize Calendar", NotificationLog.NotificationTypes.Error);
            Assert.True(m_ui.Until(() => SessionLog().Any(n => n.Text.Contains("Unable to synchronize Calendar"))), "the error was not shown");
            // An error is also passed to the loader as "NotificationError: " followed by the
            // event's text.
            Assert.Contains("NotificationError: Unable to synchronize Calendar", m_loader.Calls);
        }

        [Fact]
        public void ClearIgnoreListClearsTheSelectedFolder()
        {
            using (var server = new GroupwareServerFixture())
            using (var host = new SyncEngineHost(server))
            {
                // LoaderStartup: the add-in's window is the notification centre, the engine's database is joined once it runs
                NotificationCenter.Instance.Initialize(m_form, host.Loader.Proxy);
                host.StartSynchronized();
                Folder calendar = host.DbFolder("Calendar");
                var raised = new List<ClearIgnoreListEventArgs>();
                // The handler is added on the UI thread. `raised` is filled there and read only
                // after the click's Invoke has returned.
                m_ui.Invoke(() => m_form.ClearIgnoreListClicked += (sender, e) => raised.Add(e));
                ShowNotificationCenter();

                // an item of the calendar failed three times: the engine ignores it and reports the folder
                for (int i = 0; i < 3; i++)
                {
                    // Three failures of the same item 77 give one folder row whose count column
                    // reads "1", not "3".
                    host.Database.AddIgnoredEntry(calendar, 77);
                }
                NotificationCenter.Instance.ItemIgnored(calendar);
                ListView ignored = m_ui.Invoke(() => Find<ListView>(m_form, "lvIgnoreList"));
                Assert.True(m_ui.Until(() => ignored.Items.Count == 1), "the ignored folder was not listed");

                m_ui.Invoke(() =>
                {
                    Find<TabControl>(m_form, "tabControl1").SelectedTab = Find<TabPage>(m_form, "tabIgnoreList");
                    ListViewItem row = ignored.Items[0];
                    Assert.Equal("Calendar", row.Text);
                    Assert.Equal("1", row.SubItems[1].Text);
                    Button clear = Find<Button>(m_form, "btnClearIgnoreList");
                    // Clear stays disabled until a row is selected.
                    Assert.False(clear.Enabled);
                    row.Selected = true;
                    Click(clear);
                });
                Assert.Equal(calendar.OutlookId, raised.Single().IgnoreListContent.FolderObject.OutlookId);

                // the engine clears the folder's ignore list, and the folder leaves the list
                Assert.True(m_ui.Until(() => ignored.Items.Count == 0), "the folder stayed in the ignore list");
                // Once the clear has run, the database holds no ignore-list content for the
                // folder.
                Assert.Null(host.Database.GetIgnoreListContent(calendar.OutlookId));
            }
        }

        [Fact]
        public void HidingOrClosingTheWindowKeepsIt()
        {
            ShowNotificationCenter();
            m_ui.Invoke(() => Click(Find<Button>(m_form, "btnHide")));
            Assert.False(m_ui.Invoke(() => m_form.Visible));
            ShowNotificationCenter();
            m_ui.Invoke(() => m_form.Close());
            // Close only hides the window. The form must not be disposed, since the centre keeps
            // using it.
            Assert.True(m_ui.Invoke(() => !m_form.Visible && !m_form.IsDisposed));

            // it still collects what the engine reports, and shows it when opened again
            LogFromEngine("Folders synchronized", NotificationLog.NotificationTypes.FolderSync);
            ShowNotificationCenter();
            Assert.True(m_ui.Until(() => SessionLog().Any(n => n.Text.Contains("Folders synchronized"))), "the event was not shown");
        }
    }
}
