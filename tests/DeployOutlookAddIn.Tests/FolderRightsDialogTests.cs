/*
 * Tests the folder-rights dialog end to end. Each test first creates server folders and ACLs over
 * a mailbox connection and lets the sync engine take the folders into its database. It then opens
 * FormFolderRights on the shared DialogThread and clicks through it as a user would. Outcomes are
 * checked on the server, either through GETACL replies or by counting SETACL and DELETEACL
 * commands in the server's log. Each test owns a fresh server, mailbox and engine, and they are
 * disposed in the reverse order of creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeployOutlookAddIn.Forms;
using OutlookConnector.Forms;
using Xunit;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;
using static DeployOutlookAddIn.Tests.DialogThread;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The folder-rights dialog as ThisAddIn.ActionFolderRightsDialogRequested opens it (new FormFolderRights(syncerCore,
    /// folder) for the engine's folder of the clicked Outlook folder, ShowDialog) against the groupware server stand-in:
    /// the ACL it shows is fetched from the server, what the user changes is stored there.
    /// </summary>
    [Collection("Settings")]
    public sealed class FolderRightsDialogTests : IDisposable
    {
        /// <summary>
        /// The fixture's own user, who owns the folders that the dialog edits.
        /// </summary>
        private const string Anna = GroupwareServerFixture.Email;
        /// <summary>
        /// A second server user, whose rights the tests grant, change and remove.
        /// </summary>
        private const string Bob = GroupwareServerFixture.OtherEmail;
        private readonly GroupwareServerFixture m_server = new GroupwareServerFixture();
        private readonly ServerMailbox m_mailbox;
        private readonly SyncEngineHost m_host;
        /// <summary>
        /// One process-wide UI thread, shared with every other test class that uses DialogThread.
        /// </summary>
        private readonly DialogThread m_ui = DialogThread.Instance;

        public FolderRightsDialogTests()
        {
            m_mailbox = new ServerMailbox(m_server);
            // Anna's folder "Team", which Bob may read, and its subfolder "Sub", which takes its rights from it
            m_mailbox.CreateFolder("Team");
            m_mailbox.CreateFolder("Team/Sub");
            // and "Private", nobody else's
            m_mailbox.CreateFolder("Private");
            // The other user gets lookup and read ("lr") on "Team" only. "Team/Sub" has no entry
            // of its own, so it reports these rights as inherited.
            ServerMailbox.Ok(m_mailbox.Command("SETACL \"Team\" " + Bob + " lr"));
            m_host = new SyncEngineHost(m_server);
            m_host.StartSynchronized();
            // Waits until the engine's database holds the folders and its folder sync has stopped,
            // so the dialog opens against a settled engine.
            Assert.True(Wait.Until(() => m_host.DbFolder("Team/Sub") != null && m_host.DbFolder("Private") != null && !m_host.Core.FolderSyncIsRunning()));
        }

        public void Dispose()
        {
            // Disposed in the reverse order of creation, because the engine and the mailbox were
            // both built on the server.
            m_host.Dispose();
            m_mailbox.Dispose();
            m_server.Dispose();
        }

        /// <summary>
        /// Opens the dialog for a server folder and waits until it has fetched the folder's ACL.
        /// </summary>
        private Dialog<FormFolderRights> OpenRights(string path)
        {
            // Resolves the path to the engine's Folder through the entry id stored in the engine's
            // database record.
            Folder folder = m_host.Core.GetFolderFromEntryId(m_host.DbFolder(path).OutlookId);
            Assert.NotNull(folder);
            Dialog<FormFolderRights> dialog = m_ui.ShowDialog(() => new FormFolderRights(m_host.Core, folder));
            // The fetch counts as done once OK is enabled and the progress bar is hidden. Until
            // reads both controls on the UI thread.
            Assert.True(m_ui.Until(() => Find<Button>(dialog.Form, "btnOk").Enabled && !Find<ProgressBar>(dialog.Form, "progressBar").Visible),
                "the ACL was not fetched; open forms: " + OpenForms());
            return dialog;
        }

        private static List<UserPermissions> Users(Form form)
        {
            return Find<ListBox>(form, "lbxUsers").Items.Cast<UserPermissions>().ToList();
        }

        private static void Select(Form form, string email)
        {
            ListBox users = Find<ListBox>(form, "lbxUsers");
            // Single throws unless exactly one listed user has this address.
            users.SelectedItem = users.Items.Cast<UserPermissions>().Single(u => u.Email == email);
        }

        /// <summary>
        /// The rights the server keeps for a user on a folder (GETACL; "8" marks inherited ones), null if none.
        /// </summary>
        private string Rights(string folder, string email)
        {
            // Takes the untagged "* ACL" reply line. Once quotes are removed, its words are "*",
            // "ACL", the mailbox, then pairs of identifier and rights, so Skip(3) leaves only the
            // pairs. For example, with pairs [u1, lrs, u2, lr], IndexOf(u2) = 2 and the method
            // returns words[3] = "lr".
            string line = ServerMailbox.Ok(m_mailbox.Command("GETACL " + ServerMailbox.Quote(folder))).First(l => l.StartsWith("* ACL"));
            List<string> words = line.Replace("\"", string.Empty).Split(' ').Skip(3).ToList();
            int at = words.IndexOf(email);
            return at < 0 ? null : words[at + 1];
        }

        private int AclCommands()
        {
            // The share flags let this open succeed while the server still holds the log open for
            // writing.
            string path = Path.Combine(m_server.StateFolder, "server.log");
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                // Counts the client command lines (" C: ") that carry SETACL or DELETEACL, meaning
                // every ACL write the server received.
                return reader.ReadToEnd().Split('\n').Count(l => l.Contains(" C: ") && (l.Contains(" SETACL ") || l.Contains(" DELETEACL ")));
            }
        }

        [Fact]
        public void ShowsTheRightsFromTheServerAndOkStoresAChange()
        {
            using (var dialog = OpenRights("Team"))
            {
                m_ui.Invoke(() =>
                {
                    // OrderBy makes the check independent of the order in which the list box holds
                    // the users.
                    Assert.Equal(new[] { Anna, Bob }, Users(dialog.Form).Select(u => u.Email).OrderBy(e => e));
                    Assert.False(Find<CheckBox>(dialog.Form, "cbInherit").Checked);
                    Select(dialog.Form, Bob);
                    Assert.True(Find<CheckBox>(dialog.Form, "cbItemsRead").Checked);
                    Assert.True(Find<CheckBox>(dialog.Form, "cbFolderRead").Checked);
                    Assert.False(Find<CheckBox>(dialog.Form, "cbItemsWrite").Checked);
                    // Adds the write right to the existing read rights. After OK, the server holds
                    // "lrip" for the other user.
                    Check(Find<CheckBox>(dialog.Form, "cbItemsWrite"), true);
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed(), "the rights were not stored; open forms: " + OpenForms());
                Assert.Equal(DialogResult.OK, dialog.Result);
            }
            // Read after the using block, so only once the dialog has closed and been disposed.
            Assert.Equal("lrip", Rights("Team", Bob));
        }

        [Fact]
        public void AddingAUserGivesThemReadRights()
        {
            using (var dialog = OpenRights("Private"))
            {
                Assert.Equal(new[] { Anna }, m_ui.Invoke(() => Users(dialog.Form).Select(u => u.Email).ToList()));

                // "Add..." opens the user selection over the dialog; it offers the server's suggested contacts
                Call add = m_ui.Begin(() => Click(Find<Button>(dialog.Form, "btnAdd")));
                // Assigned inside the Until condition, which runs on the UI thread while the Add
                // click is still inside the selection dialog's modal loop.
                FormSelectUsers select = null;
                // Begin, not Invoke, was needed for the click: it blocks in that nested dialog
                // until it closes. Here the test waits for a visible FormSelectUsers with at least
                // one search result node.
                Assert.True(m_ui.Until(() => (select = Application.OpenForms.OfType<FormSelectUsers>().FirstOrDefault(f => f.Visible)) != null
                    && Find<TreeView>(select, "tvSearchResult").Nodes.Count > 0), "no contacts were offered; open forms: " + OpenForms());
                m_ui.Invoke(() =>
                {
                    TreeView found = Find<TreeView>(select, "tvSearchResult");
                    found.SelectedNode = found.Nodes.Cast<TreeNode>().Single(n => n.Text.Contains(Bob));
                    // btnSelect takes the highlighted contact. btnOk then closes the selection
                    // dialog, which lets the Add click return.
                    Click(Find<Button>(select, "btnSelect"));
                    Click(Find<Button>(select, "btnOk"));
                });
                // Waits for the Add click to end and rethrows any exception it raised on the UI
                // thread.
                add.Wait();

                m_ui.Invoke(() =>
                {
                    Assert.Equal(new[] { Anna, Bob }, Users(dialog.Form).Select(u => u.Email).OrderBy(e => e));
                    // the added user is selected, with read rights to start with
                    Assert.Equal(Bob, ((UserPermissions)Find<ListBox>(dialog.Form, "lbxUsers").SelectedItem).Email);
                    Assert.True(Find<CheckBox>(dialog.Form, "cbItemsRead").Checked);
                    Assert.False(Find<CheckBox>(dialog.Form, "cbItemsWrite").Checked);
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed(), "the rights were not stored; open forms: " + OpenForms());
                Assert.Equal(DialogResult.OK, dialog.Result);
            }
            // "lr" is the read right a newly added user starts with, as stored on OK.
            Assert.Equal("lr", Rights("Private", Bob));
        }

        [Fact]
        public void RemovingAUserTakesTheirRightsAwayOnTheServer()
        {
            using (var dialog = OpenRights("Team"))
            {
                m_ui.Invoke(() =>
                {
                    Select(dialog.Form, Bob);
                    // btnRemove removes the selected user from the dialog's list at once, before
                    // OK.
                    Click(Find<Button>(dialog.Form, "btnRemove"));
                    Assert.DoesNotContain(Bob, Users(dialog.Form).Select(u => u.Email));
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed(), "the rights were not stored; open forms: " + OpenForms());
                Assert.Equal(DialogResult.OK, dialog.Result);
            }
            // No entry is left for the other user, while the owner keeps theirs.
            Assert.Null(Rights("Team", Bob));
            Assert.NotNull(Rights("Team", Anna));
        }

        [Fact]
        public void CancelLeavesTheServerAsItWas()
        {
            using (var dialog = OpenRights("Team"))
            {
                m_ui.Invoke(() =>
                {
                    Select(dialog.Form, Bob);
                    // Ticks the delete right, then cancels, so the change must not be stored.
                    Check(Find<CheckBox>(dialog.Form, "cbItemsDelete"), true);
                    Click(Find<Button>(dialog.Form, "btnCancel"));
                });
                Assert.True(dialog.WaitClosed());
                Assert.Equal(DialogResult.Cancel, dialog.Result);
            }
            // Still only "lr": the delete right ticked before Cancel never reached the server.
            Assert.Equal("lr", Rights("Team", Bob));
        }

        [Fact]
        public void OkWithoutAChangeClosesWithoutWritingToTheServer()
        {
            // Counted before the dialog opens, so any ACL write during open, OK or close would
            // change the count.
            int before = AclCommands();
            using (var dialog = OpenRights("Team"))
            {
                m_ui.Invoke(() => Click(Find<Button>(dialog.Form, "btnOk")));
                Assert.True(dialog.WaitClosed());
                Assert.Equal(DialogResult.OK, dialog.Result);
            }
            Assert.Equal(before, AclCommands());
        }

        [Fact]
        public void ClearingInheritGivesTheFolderRightsOfItsOwn()
        {
            // "Team/Sub" starts with the other user's rights from "Team", marked as inherited.
            Assert.Equal("lr8", Rights("Team/Sub", Bob));
            using (var dialog = OpenRights("Team/Sub"))
            {
                m_ui.Invoke(() =>
                {
                    Assert.True(Find<CheckBox>(dialog.Form, "cbInherit").Checked);
                    Select(dialog.Form, Bob);
                    Assert.True(Find<CheckBox>(dialog.Form, "cbItemsRead").Checked);
                    // Clearing inherit and pressing OK gives "Team/Sub" an entry of its own with
                    // the same rights.
                    Check(Find<CheckBox>(dialog.Form, "cbInherit"), false);
                    Click(Find<Button>(dialog.Form, "btnOk"));
                });
                Assert.True(dialog.WaitClosed(), "the rights were not stored; open forms: " + OpenForms());
                Assert.Equal(DialogResult.OK, dialog.Result);
            }
            Assert.Equal("lr", Rights("Team/Sub", Bob));
            // the parent's rights no longer reach it
            ServerMailbox.Ok(m_mailbox.Command("DELETEACL \"Team\" " + Bob));
            // Still "lr" without the inherited mark, both before and after "Team" loses its entry.
            Assert.Equal("lr", Rights("Team/Sub", Bob));
        }

        [Fact]
        public void TickingInheritTakesTheParentsRightsAgainAtOnce()
        {
            // "Team/Sub" gets its own, wider rights, so the dialog opens with inherit cleared and
            // delete ticked.
            ServerMailbox.Ok(m_mailbox.Command("SETACL \"Team/Sub\" " + Bob + " lrswipkxte"));
            using (var dialog = OpenRights("Team/Sub"))
            {
                m_ui.Invoke(() =>
                {
                    Assert.False(Find<CheckBox>(dialog.Form, "cbInherit").Checked);
                    Select(dialog.Form, Bob);
                    Assert.True(Find<CheckBox>(dialog.Form, "cbItemsDelete").Checked);
                    // Ticking inherit acts without OK. The wait below watches for OK to be enabled
                    // again and for the other user's ItemsDelete to be gone.
                    Check(Find<CheckBox>(dialog.Form, "cbInherit"), true);
                });
                // the server drops the folder's own rights; the dialog shows the inherited ones
                Assert.True(m_ui.Until(() => Find<Button>(dialog.Form, "btnOk").Enabled && Users(dialog.Form).Any(u => u.Email == Bob && !u.ItemsDelete)),
                    "the inherited rights were not shown; open forms: " + OpenForms());
                m_ui.Invoke(() =>
                {
                    Assert.True(Find<CheckBox>(dialog.Form, "cbInherit").Checked);
                    // Cancel comes after the tick, which has already reached the server.
                    Click(Find<Button>(dialog.Form, "btnCancel"));
                });
                Assert.True(dialog.WaitClosed());
            }
            // The inherited "lr" remains although the dialog was cancelled.
            Assert.Equal("lr8", Rights("Team/Sub", Bob));
        }
    }
}
