/*
 * Runs the connector's IMAP client against one groupware server shared by all tests in the class.
 * Each test gets a new ConnectorSession and a started synchronous client; Dispose takes the client
 * offline, stops and disposes it, then closes the session. Because the server keeps its state
 * between tests, each test works in a folder with a name of its own. Tests that need another
 * server configuration or another login start their own fixture with With and their own session,
 * which repoints the shared settings for as long as it lasts. The Settings collection keeps test
 * classes that share these settings from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCommunication.Requests;
using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Flagging = Zaltavex.GarviTra.Other.Tuple<Zaltavex.OutlookConnectorObjects.Objects.Item, Zaltavex.OutlookConnectorObjects.Objects.Item.Flags>;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The IMAP client against the groupware server stand-in, called the way SyncerCore, FolderSync, ItemSync and the
    /// operations call it: a synchronous client for folders, flags, ACLs, colours and quota, an asynchronous one for the
    /// item upload and download requests.
    /// </summary>
    [Collection("Settings")]
    public class ImapClientTests : IClassFixture<GroupwareServerFixture>, IDisposable
    {
        /// <summary>
        /// Milliseconds that RunAsync waits for a request to complete.
        /// </summary>
        private const int RequestTimeout = 20000;
        private readonly GroupwareServerFixture m_server;
        private readonly ConnectorSession m_session;
        /// <summary>
        /// Created before the constructor body runs, but started only after the session has written
        /// the server's host, ports and login.
        /// </summary>
        private readonly ImapClient m_client = new ImapClient(ImapClient.ClientMode.Sync);

        public ImapClientTests(GroupwareServerFixture server)
        {
            m_server = server;
            m_session = new ConnectorSession(server);
            // The client is started here, after the session has set up the settings, and is taken
            // offline, stopped and disposed in Dispose.
            m_client.Start();
        }

        public void Dispose()
        {
            m_client.GoOffline();
            m_client.Stop();
            m_client.Dispose();
            m_session.Dispose();
        }

        private Folder ServerFolder(string path)
        {
            // Only the top-level folders of a fresh listing are searched; null means the server
            // has no such folder, which the rename and delete checks rely on.
            return m_client.GetFolders().RootFolder.Subfolders().Cast<Folder>().FirstOrDefault(f => f.FullPath == path);
        }

        private Folder CreateMailFolder(string path)
        {
            // The caller keeps this Folder object; CreateFolder fills in its FolderId, which
            // CreatesRenamesAndDeletesAFolder compares with the server's.
            var folder = new Folder { FullPath = path, Name = path, DefaultFolderType = DefaultFolderType.Mail, OutlookId = "OL-" + path };
            Assert.Equal(CallResult.Succeeded, m_client.CreateFolder(folder));
            return folder;
        }

        private static Item NewMail(Folder folder, string subject)
        {
            // The message is written to the item's buffer, closed, then reopened from its file, so
            // later uploads read it from disk. The subject also appears in the body, so a long
            // subject makes a large message.
            var item = new Item(folder) { CreateTime = DateTime.Now };
            item.CreateInternalBuffer();
            item.WriteData(Encoding.ASCII.GetBytes("From: anna@example.test\r\nSubject: " + subject + "\r\n\r\nHello " + subject + "\r\n"));
            item.Close();
            item.OpenWithFile(item.FileName);
            return item;
        }

        /// <summary>
        /// Runs one request on an asynchronous client (as ItemSync hands them over) and waits for its first completed batch.
        /// </summary>
        private static List<Item> RunAsync(ImapRequest request)
        {
            var done = new ManualResetEvent(false);
            List<Item> completed = null;
            // The handler is attached before the request is queued so that a completion can't be
            // missed; each completed batch replaces the list and sets the event.
            request.ItemCompleted += (sender, e) =>
            {
                completed = e.CompletedItem.Items;
                done.Set();
            };
            // Each call runs its own asynchronous client, which is stopped before the assertion so
            // that a timeout doesn't leave it running.
            using (var client = new ImapClient(ImapClient.ClientMode.Async))
            {
                client.Start();
                client.AddRequest(request);
                bool signalled = done.WaitOne(RequestTimeout);
                client.Stop();
                // Completion is signalled for a failed upload as well, which
                // AppendOverQuotaFailsWithTheQuotaReason relies on.
                Assert.True(signalled, "the request did not complete");
            }
            return completed;
        }

        private Item Append(Folder folder, string subject)
        {
            Item item = NewMail(folder, subject);
            RunAsync(new AddItems(new List<Item> { item }));
            // ExistInBoth after the upload shows that the item now exists on the server too; its
            // Uid is then set, which Listed uses to find it.
            Assert.Equal(ItemState.ExistInBoth, item.CurrentItemState);
            return item;
        }

        private Item Listed(Folder folder, long uid)
        {
            // SingleOrDefault gives null when the uid is not listed and throws if it is listed
            // twice.
            return m_client.FetchFast(folder, 0, 100000, null, null).Items.SingleOrDefault(i => i.Uid == uid);
        }

        [Fact]
        public void LogsInAndPassesTheVersionGate()
        {
            // Uses the class's default server and the fixture's account; no dialog may be raised.
            Assert.NotNull(m_client.GetFolders());
            Assert.Empty(m_session.GuiCalls);
            // A second server with a user whose password has non-ASCII characters. The nested
            // session repoints the settings, so the new client logs in there, and again no dialog
            // may be raised.
            using (var server = GroupwareServerFixture.With("--user", "carl@example.test gr\u00fc\u00dfe Carl"))
            using (var session = new ConnectorSession(server, "gr\u00fc\u00dfe", "carl@example.test"))
            using (var client = new ImapClient(ImapClient.ClientMode.Sync))
            {
                Assert.NotNull(client.GetFolders());
                Assert.Empty(session.GuiCalls);
            }
        }

        [Fact]
        public void WrongPasswordFailsAndAsksForANewOne()
        {
            using (var session = new ConnectorSession(m_server, "wrong"))
            using (var client = new ImapClient(ImapClient.ClientMode.Sync))
            {
                // A refused login makes GetFolders return null and asks the GUI provider for a new
                // password.
                Assert.Null(client.GetFolders());
                Assert.Contains("ChangePassword", session.GuiCalls);
            }
        }

        [Fact]
        public void ServerOlderThanTheMinimalVersionIsRefusedUnlessItsProtocolIsCurrent()
        {
            // Both servers have the same product version: the first, with an older protocol value,
            // is refused with a version dialog, and the second, with a current protocol value,
            // passes.
            using (var old = GroupwareServerFixture.With("--version", "10.2.0 (2010-01-01)", "--protocol", "100200"))
            using (var session = new ConnectorSession(old))
            using (var client = new ImapClient(ImapClient.ClientMode.Sync))
            {
                Assert.Null(client.GetFolders());
                Assert.Contains("WrongServerVersion", session.GuiCalls);
            }
            // an older product version with a current protocol passes
            using (var current = GroupwareServerFixture.With("--version", "10.2.0 (2010-01-01)", "--protocol", "110400"))
            using (var session = new ConnectorSession(current))
            using (var client = new ImapClient(ImapClient.ClientMode.Sync))
            {
                Assert.NotNull(client.GetFolders());
                Assert.DoesNotContain("WrongServerVersion", session.GuiCalls);
            }
        }

        [Fact]
        public void ExpiredPasswordPolicyStopsTheSessionUntilTheUserChangesThePassword()
        {
            // The policy string is passed through unchanged and must reach the settings verbatim.
            const string policy = "length=8&numeric=1&special=0&char=1&uppercasechar=1&disablealias=1";
            using (var expired = GroupwareServerFixture.With("--passwordexpired", GroupwareServerFixture.Email + " " + policy))
            using (var session = new ConnectorSession(expired))
            {
                using (var client = new ImapClient(ImapClient.ClientMode.Sync))
                {
                    // The first client only learns that the password has expired; a second client
                    // on the same session can still change it.
                    Assert.Null(client.GetFolders());
                    Assert.True(client.IsPasswordExpired);
                }
                Assert.Equal(policy, ConnectorSettings.Instance.ServerPasswordExpiration);
                Assert.False(ConnectorSettings.Instance.IsServerPasswordExpirationDisabled);
                using (var client = new ImapClient(ImapClient.ClientMode.Sync))
                {
                    Assert.True(client.ChangePassword(GroupwareServerFixture.Password, "N3wSecret"));
                }
            }
        }

        [Fact]
        public void ListsTheFolderTreeWithIdsAndTypes()
        {
            // INBOX and Calendar are folders the server offers without being asked.
            Folder root = m_client.GetFolders().RootFolder;
            List<Folder> top = root.Subfolders().Cast<Folder>().ToList();

            Folder inbox = top.Single(f => f.FullPath == "INBOX");
            Folder calendar = top.Single(f => f.FullPath == "Calendar");
            Assert.True(inbox.IsDefault);
            Assert.Equal(DefaultFolderType.Inbox, inbox.DefaultFolderType);
            Assert.Equal(DefaultFolderType.Event, calendar.DefaultFolderType);
            Assert.False(string.IsNullOrEmpty(inbox.FolderId));
            Assert.NotEqual(inbox.FolderId, calendar.FolderId);
        }

        [Fact]
        public void CreatesRenamesAndDeletesAFolder()
        {
            Folder folder = CreateMailFolder("Projects");
            // The id filled into the created folder matches the one in the server listing.
            Assert.Equal(ServerFolder("Projects").FolderId, folder.FolderId);

            Assert.Equal(CallResult.Succeeded, m_client.RenameFolder(folder, "Archive 2024"));
            Assert.Null(ServerFolder("Projects"));
            // Renaming keeps the folder id: the old path vanishes and the new path has the same
            // id.
            Assert.Equal(folder.FolderId, ServerFolder("Archive 2024").FolderId);

            Assert.Equal(CallResult.Succeeded, m_client.DeleteFolder(folder));
            Assert.Null(ServerFolder("Archive 2024"));
        }

        [Fact]
        public void CreatingAnExistingFolderFails()
        {
            // INBOX already exists, so creating it again gives CannotCreateFolder rather than
            // Succeeded.
            Assert.Equal(CallResult.CannotCreateFolder, m_client.CreateFolder(new Folder { FullPath = "INBOX", Name = "INBOX", DefaultFolderType = DefaultFolderType.Mail }));
        }

        [Fact]
        public void AppendsAnItemAndFetchesItBackFastAndFull()
        {
            Folder folder = CreateMailFolder("Uploads");
            using (Item item = Append(folder, "upload"))
            using (Item listed = Listed(folder, item.Uid))
            {
                // The upload gives the item an id that the fast listing reports too, with the
                // uploaded size as ExpectedSize.
                Assert.False(string.IsNullOrEmpty(item.IWId));
                Assert.Equal(item.IWId, listed.IWId);
                Assert.Equal(item.Size, listed.ExpectedSize);

                // The listed item carries no content until its body is requested; GetItems hands
                // back the same object with its file filled.
                listed.RequestDownload(ItemPart.BODY);
                Assert.Same(listed, RunAsync(new GetItems(new List<Item> { listed })).Single());
                // The uploaded item is closed so that its file can be read.
                item.Close();
                Assert.Equal(File.ReadAllText(item.FileName), File.ReadAllText(listed.FileName));
            }
        }

        [Fact]
        public void AppendOverQuotaFailsWithTheQuotaReason()
        {
            // A quota of 1 KB, against a message whose subject alone is 2048 characters; the
            // session only has to exist so that it repoints the settings.
            using (var full = GroupwareServerFixture.With("--quota", GroupwareServerFixture.Email + " 1"))
            using (new ConnectorSession(full))
            {
                using (Item item = NewMail(new Folder { FullPath = "INBOX", Name = "INBOX", DefaultFolderType = DefaultFolderType.Inbox, OutlookId = "OL-INBOX" }, new string('x', 2048)))
                {
                    RunAsync(new AddItems(new List<Item> { item }));

                    // A refused upload leaves the uid at 0 and records the quota as the reason.
                    Assert.Equal(0, item.Uid);
                    Assert.Equal(ItemFailReason.Quota, item.FailReason);
                }
            }
        }

        [Fact]
        public void SetsFlagsCopiesAndExpunges()
        {
            Folder folder = CreateMailFolder("Flagged");
            Folder target = CreateMailFolder("Copies");
            long uid;
            using (Item appended = Append(folder, "flags"))
            {
                // The uploaded item is disposed, and fresh listings are used from here on.
                uid = appended.Uid;
            }
            Item item = Listed(folder, uid);
            item.DBTagsHash = item.CreatedTagsHash;

            // Both flags are set in one call and checked on a new listing.
            Assert.True(m_client.SetFlags(folder, new List<Flagging> { new Flagging(item, Item.Flags.Seen | Item.Flags.Flagged) }));
            Item flagged = Listed(folder, uid);
            Assert.True(flagged.IsSeen && flagged.IsFlagged);

            var copied = new Dictionary<Item, long>();
            // copied receives, for each copied item, its new uid in the target folder.
            m_client.CopyIn(target, new List<Item> { flagged }, false, copied);
            Assert.NotNull(Listed(target, copied[flagged]));

            // The uid disappearing from the listing shows that the deleted message is expunged,
            // not only flagged.
            Assert.True(m_client.DeleteItems(folder, new List<Item> { Listed(folder, uid) }));
            Assert.Null(Listed(folder, uid));
        }

        [Fact]
        public void GetsAndSetsAnAcl()
        {
            Folder folder = CreateMailFolder("Team");

            // "lr" grants the other user read access to the folder and its items only.
            Assert.True(m_client.SetAcl(folder.FullPath, GroupwareServerFixture.OtherEmail, new UserPermissions(GroupwareServerFixture.OtherEmail, "lr").GetRightsString()));
            bool inherited;
            List<UserPermissions> acl = m_client.FetchAcl(folder, out inherited);

            UserPermissions bob = acl.Single(p => p.Email == GroupwareServerFixture.OtherEmail);
            Assert.True(bob.FolderRead && bob.ItemsRead);
            Assert.False(bob.ItemsWrite);
        }

        [Fact]
        public void WritesAndReadsTagColours()
        {
            // An empty id creates a new colour; the name contains an ampersand and a space, and
            // the server assigns the id checked below.
            Assert.Equal(CallResult.Succeeded, m_client.SetTagColors(new TagColor(string.Empty, "Work & play", "#00FF00")));

            var colours = new List<TagColor>();
            Assert.Equal(CallResult.Succeeded, m_client.GetTagColors(ref colours));
            TagColor work = colours.Single(c => c.Name == "Work & play");
            Assert.Equal("#00FF00", work.Color);
            Assert.False(string.IsNullOrEmpty(work.Id));
        }

        [Fact]
        public void ReadsQuotaIntoTheSettings()
        {
            // Reset first so that the assertion proves GetQuota set it.
            ConnectorSettings.Instance.IsQuota = false;
            m_client.GetQuota();

            Assert.True(ConnectorSettings.Instance.IsQuota);
            // MaxQuota is compared with the fixture's QuotaKb.
            Assert.Equal(GroupwareServerFixture.QuotaKb, ConnectorSettings.Instance.MaxQuota);
        }

        [Fact]
        public void ReadsProvisionsWhenTheServerOffersThem()
        {
            Assert.True(m_client.IsProvisionsAvailable());
            // Comes from the default fixture's provision setting (name, mode, a number and the
            // value), of which the first two and the last are checked; Single fails if any other
            // provision appears.
            Provision provision = m_client.GetProvisions().Single();

            Assert.True(provision.IsValid);
            Assert.Equal("signature.default", provision.Name);
            Assert.Equal("Anna", provision.Value);
            Assert.Equal("1", provision.Mode);
        }
    }
}
