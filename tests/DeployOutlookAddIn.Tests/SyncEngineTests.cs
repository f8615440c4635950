using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Redemption;
using Xunit;
using Zaltavex.OutlookConnectorCore.Core.Operations;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using Zaltavex.OutlookConnectorCore.ColorManagement;
using Zaltavex.OutlookConnectorCore.Provisions;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The sync engine (004) between the groupware server stand-in and the stand-in Outlook, joined as ThisAddIn joins
    /// it (<see cref="SyncEngineHost"/>): folder and item synchronisation both ways, property sync, the ignore list,
    /// provisions, category colours, and the operations the add-in's dialogs start (ACL, subscriptions, password, call),
    /// read receipts through the local SMTP proxy.
    /// </summary>
    [Collection("Settings")]
    public class SyncEngineTests
    {
        private const string EventXml = "<ApplicationData xmlns:Cal=\"Calendar\"><Cal:Subject>Team meeting</Cal:Subject><Cal:Start>20240105T090000Z</Cal:Start>"
            + "<Cal:End>20240105T100000Z</Cal:End><Cal:Location>Room 1</Cal:Location><Cal:UID>ev-1@example.test</Cal:UID><Cal:AllDayEvent>0</Cal:AllDayEvent>"
            + "<Cal:BusyStatus>2</Cal:BusyStatus></ApplicationData>";

        private const string ContactXml = "<ApplicationData xmlns:Contacts=\"Contacts\"><Contacts:FirstName>Carl</Contacts:FirstName><Contacts:LastName>Contact</Contacts:LastName>"
            + "<Contacts:FileAs>Contact, Carl</Contacts:FileAs><Contacts:Email1Address>carl@example.test</Contacts:Email1Address></ApplicationData>";

        private const string TaskXml = "<ApplicationData xmlns:Tasks=\"Tasks\"><Tasks:Subject>Write report</Tasks:Subject><Tasks:Importance>2</Tasks:Importance>"
            + "<Tasks:Complete>0</Tasks:Complete></ApplicationData>";

        private const string NoteXml = "<ApplicationData><Subject>Shopping</Subject><Body>Milk and bread</Body></ApplicationData>";

        private const string JournalXml = "<ApplicationData xmlns:Journal=\"Journal\"><Journal:Subject>Phone call</Journal:Subject><Journal:Body>Talked to Bob</Journal:Body>"
            + "<Journal:Start>20240105T090000Z</Journal:Start><Journal:End>20240105T093000Z</Journal:End><Journal:OutlookType>Phone call</Journal:OutlookType></ApplicationData>";

        /// <summary>
        /// The body is base64 of plain ASCII text. The file item's subject comes from &lt;name&gt;.
        /// </summary>
        private static readonly string FileXml = "<file><name>readme.txt</name><description>A file</description><body>" + Convert.ToBase64String(Encoding.ASCII.GetBytes("hello file"))
            + "</body><created>20240105T090000Z</created></file>";

        private static string Mail(string subject, string from = "bob@example.test", string extraHeaders = "", string body = null)
        {
            // Every call gets a fresh Message-ID, so two mails with the same subject stay
            // separate. The blank CRLF after the headers starts the body, so extraHeaders must end
            // in its own "\r\n". A null body becomes "Body of " plus the subject.
            return "From: " + from + "\r\nTo: anna@example.test\r\nSubject: " + subject + "\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@example.test>\r\n"
                + "Date: Mon, 1 Jan 2024 10:00:00 +0000\r\n" + extraHeaders + "\r\n" + (body ?? "Body of " + subject) + "\r\n";
        }

        /// <summary>
        /// Runs one operation and blocks until OperationCompleted fires or Wait.Timeout passes. The
        /// handler is attached before Start so that a quick completion is not missed.
        /// </summary>
        private static T Run<T>(ThreadOperationBase operation) where T : ThreadOperationCompletedEventArgs
        {
            var done = new System.Threading.ManualResetEvent(false);
            ThreadOperationCompletedEventArgs result = null;
            operation.OperationCompleted += (sender, e) =>
            {
                result = e;
                done.Set();
            };
            operation.Start();
            Assert.True(done.WaitOne(Wait.Timeout), operation.GetType().Name + " did not complete");
            // The 'as' cast returns null when the completion arguments are not a T, so a wrong
            // type shows up as a null result.
            return result as T;
        }

        /// <summary>
        /// The server keeps the log open for writing, so it is opened with ReadWrite and Delete
        /// sharing; a read-only share would be refused. Splitting on '\n' can leave a trailing '\r'
        /// and a final empty entry, which the Contains checks tolerate.
        /// </summary>
        private static List<string> ServerLog(GroupwareServerFixture server)
        {
            string path = Path.Combine(server.StateFolder, "server.log");
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd().Split('\n').ToList();
            }
        }

        /// <summary>
        /// The flags of one item on the server, null when it is not there.
        /// </summary>
        private static string FlagsOf(ServerMailbox mailbox, string folder, long uid)
        {
            string flags;
            // TryGetValue returns null for a UID the server no longer has, where the indexer would
            // throw KeyNotFoundException.
            return mailbox.Flags(folder).TryGetValue(uid, out flags) ? flags : null;
        }

        #region Folder synchronisation

        [Fact]
        public void FolderSyncBuildsTheServerFolderTreeInTheStore()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.CreateFolder("Projects");
                mailbox.CreateFolder("Projects/2024");
                host.StartSynchronized();

                RDOFolder projects = SyncEngineHost.Child(host.StoreRoot, "Projects");
                Assert.NotNull(projects);
                Assert.NotNull(SyncEngineHost.Child(projects, "2024"));
                // The default folders must exist even though the server was given only Projects.
                foreach (string name in new[] { "Calendar", "Contacts", "Tasks", "Notes", "Journal", "Files", "Sent", "Trash", "Spam", "Drafts" })
                {
                    Assert.True(SyncEngineHost.Child(host.StoreRoot, name) != null, name + " is not in the store");
                }

                Folder inDb = host.DbFolder("Projects/2024");
                Assert.NotNull(inDb);
                // The database row links the server path to the Outlook EntryID.
                Assert.Equal(SyncEngineHost.Child(projects, "2024").EntryID, inDb.OutlookId);
                Assert.False(string.IsNullOrEmpty(inDb.FolderId));
                Assert.Equal(DefaultFolderType.Event, host.DbFolder("Calendar").DefaultFolderType);
                // The calendar maps onto Outlook's default calendar, not a new folder.
                Assert.Equal(host.Session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar).EntryID, host.DbFolder("Calendar").OutlookId);
            }
        }

        [Fact]
        public void FolderMadeInOutlookIsCreatedOnTheServer()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();

                // Nothing is queued here; the store's own folder event has to trigger the upload.
                host.StoreRoot.Folders.Add("Made in Outlook");

                Assert.True(Wait.Until(() => mailbox.FolderNames().Contains("Made in Outlook")), "server folders: " + string.Join(", ", mailbox.FolderNames()));
                // The database row can exist before FolderId is filled, so both conditions are
                // polled.
                Assert.True(Wait.Until(() => host.DbFolder("Made in Outlook") != null && !string.IsNullOrEmpty(host.DbFolder("Made in Outlook").FolderId)));
            }
        }

        [Fact]
        public void FolderDeletedOnTheServerLeavesTheStore()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.CreateFolder("Old stuff");
                host.StartSynchronized();
                Assert.NotNull(SyncEngineHost.Child(host.StoreRoot, "Old stuff"));

                ServerMailbox.Ok(mailbox.Command("DELETE \"Old stuff\""));
                // A server-side deletion is only noticed by a folder synchronisation, which is
                // queued here.
                host.Core.EnqueueRequest(new FolderSynchronization());

                // Both the store folder and its database row must go.
                Assert.True(Wait.Until(() => SyncEngineHost.Child(host.StoreRoot, "Old stuff") == null && host.DbFolder("Old stuff") == null));
            }
        }

        #endregion

        #region Item synchronisation

        [Fact]
        public void ItemSyncDownloadsNewServerItemsOfEachKind()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                // The engine starts before the items are appended, so they arrive through item
                // synchronisation rather than the first synchronisation.
                host.StartSynchronized();
                mailbox.Append("INBOX", Mail("Hello from server"));
                mailbox.Append("Calendar", EventXml);
                mailbox.Append("Contacts", ContactXml);
                mailbox.Append("Tasks", TaskXml);
                mailbox.Append("Notes", NoteXml);
                mailbox.Append("Journal", JournalXml);
                mailbox.Append("Files", FileXml);
                foreach (string folder in new[] { "INBOX", "Calendar", "Contacts", "Tasks", "Notes", "Journal", "Files" })
                {
                    host.SyncFolder(folder);
                }

                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "Hello from server"));
                Assert.NotNull(mail);
                Assert.Equal("IPM.Note", mail.MessageClass);
                Assert.Contains("Body of Hello from server", mail.Body);

                var appointment = Wait.For(() => host.Message("Calendar", m => m.Subject == "Team meeting")) as RDOAppointmentItem;
                Assert.NotNull(appointment);
                Assert.Equal("Room 1", appointment.Location);
                // This must match Cal:Start in EventXml, read as UTC.
                Assert.Equal(new DateTime(2024, 1, 5, 9, 0, 0, DateTimeKind.Utc), appointment.StartUTC);

                var contact = Wait.For(() => host.Message("Contacts", m => m.MessageClass == "IPM.Contact")) as RDOContactItem;
                Assert.NotNull(contact);
                Assert.Equal("Contact", contact.LastName);
                Assert.Equal("carl@example.test", contact.Email1Address);

                var task = Wait.For(() => host.Message("Tasks", m => m.Subject == "Write report")) as RDOTaskItem;
                Assert.NotNull(task);

                RDOMail note = Wait.For(() => host.Message("Notes", m => m.Subject == "Shopping"));
                Assert.NotNull(note);
                Assert.Equal("IPM.StickyNote", note.MessageClass);
                Assert.Contains("Milk and bread", note.Body);

                RDOMail journal = Wait.For(() => host.Message("Journal", m => m.Subject == "Phone call"));
                Assert.NotNull(journal);
                Assert.Equal("IPM.Activity", journal.MessageClass);
                Assert.Contains("Talked to Bob", journal.Body);

                RDOMail file = Wait.For(() => host.Message("Files", m => m.Subject == "readme.txt"));
                Assert.NotNull(file);
                Assert.Equal("IPM.Document", file.MessageClass);

                // each is known to the database with its server UID
                Assert.True(Wait.Until(() => host.DbItem("Calendar", appointment.EntryID) != null));
                Assert.True(host.DbItem("Calendar", appointment.EntryID).Uid > 0);
                Assert.True(host.DbItem("INBOX", mail.EntryID).Uid > 0);
            }
        }

        [Fact]
        public void MailCreatedInOutlookIsAppendedToTheServer()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();

                RDOMail created = host.RdoFolder("INBOX").Items.Add("IPM.Note");
                created.Subject = "made in outlook";
                created.Body = "outlook body";
                created.Save();

                Assert.True(Wait.Until(() => mailbox.Contents("INBOX").Values.Any(c => c.Contains("made in outlook") && c.Contains("outlook body"))));
                Assert.True(Wait.Until(() => host.DbItem("INBOX", created.EntryID) != null && host.DbItem("INBOX", created.EntryID).Uid > 0));
                long uid = host.DbItem("INBOX", created.EntryID).Uid;
                // The stored UID indexes the server's contents, which shows it is the same
                // message.
                Assert.Contains("made in outlook", mailbox.Contents("INBOX")[uid]);
            }
        }

        [Fact]
        public void TaskCreatedInOutlookIsAppendedToTheServer()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();

                var task = (RDOTaskItem)host.RdoFolder("Tasks").Items.Add("IPM.Task");
                task.Subject = "Task from Outlook";
                task.Save();

                Assert.True(Wait.Until(() => mailbox.Contents("Tasks").Values.Any(c => c.Contains("Task from Outlook"))));
                Assert.True(Wait.Until(() => host.DbItem("Tasks", task.EntryID) != null && host.DbItem("Tasks", task.EntryID).Uid > 0));
            }
        }

        [Fact]
        public void SeenFlagSetOnTheServerReachesOutlook()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                // Appended before start, so the mail arrives unread.
                long uid = mailbox.Append("INBOX", Mail("read elsewhere"));
                host.StartSynchronized();
                host.SyncFolder("INBOX");
                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "read elsewhere"));
                Assert.NotNull(mail);
                Assert.True(mail.UnRead);

                mailbox.SetFlags("INBOX", uid, "\\Seen");
                host.SyncFolder("INBOX");

                Assert.True(Wait.Until(() => !host.Message("INBOX", m => m.Subject == "read elsewhere").UnRead));
            }
        }

        [Fact]
        public void MailReadInOutlookIsMarkedSeenOnTheServer()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                long uid = mailbox.Append("INBOX", Mail("read in outlook"));
                host.StartSynchronized();
                host.SyncFolder("INBOX");
                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "read in outlook"));
                Assert.NotNull(mail);
                // Downloading alone must not mark the mail \Seen on the server.
                Assert.DoesNotContain("\\Seen", mailbox.Flags("INBOX")[uid]);

                mail.UnRead = false;
                mail.Save();

                // A missing UID becomes an empty string, so the poll keeps waiting instead of
                // calling Contains on null.
                Assert.True(Wait.Until(() => (FlagsOf(mailbox, "INBOX", uid) ?? string.Empty).Contains("\\Seen")),
                            "server flags: " + string.Join(", ", mailbox.Flags("INBOX").Select(f => f.Key + "=" + f.Value)));
            }
        }

        [Fact]
        public void ItemDeletedOnTheServerIsRemovedFromOutlook()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                long uid = mailbox.Append("INBOX", Mail("to be deleted"));
                host.StartSynchronized();
                host.SyncFolder("INBOX");
                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "to be deleted"));
                Assert.NotNull(mail);
                string entryId = mail.EntryID;

                mailbox.Delete("INBOX", uid);
                host.SyncFolder("INBOX");

                Assert.True(Wait.Until(() => host.Message("INBOX", m => m.Subject == "to be deleted") == null));
                Assert.True(Wait.Until(() => host.DbItem("INBOX", entryId) == null));
            }
        }

        [Fact]
        public void ItemDeletedInOutlookIsRemovedFromTheServer()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                long uid = mailbox.Append("INBOX", Mail("delete me in outlook"));
                host.StartSynchronized();
                host.SyncFolder("INBOX");
                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "delete me in outlook"));
                Assert.NotNull(mail);

                mail.Delete();

                // Once the message is expunged, FlagsOf returns null, which counts as deleted
                // here. A \Deleted flag and a removal both pass.
                Assert.True(Wait.Until(() => (FlagsOf(mailbox, "INBOX", uid) ?? "\\Deleted").Contains("\\Deleted")));
            }
        }

        [Fact]
        public void FolderAddedWithoutAutoSyncWaitsForAnExplicitSync()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.CreateFolder("Archive");
                mailbox.Append("Archive", Mail("an archived mail"));
                mailbox.Append("INBOX", Mail("an inbox mail"));
                // The lambda edits the settings before the engine starts, so folders found at
                // start get the value.
                host.StartSynchronized(settings => settings.SetAddedFolderAutoSync = false);
                Assert.False(host.DbFolder("Archive").IsAutomaticallySynchronized);
                Assert.True(host.DbFolder("INBOX").IsAutomaticallySynchronized);

                // the timers' synchronisations take the automatically synchronised folders only
                host.Core.EnqueueRequest(new ItemSynchronization(ItemSynchronization.SyncType.Priority));
                // Both timer kinds are queued, and neither may touch a folder without auto sync.
                host.Core.EnqueueRequest(new ItemSynchronization(ItemSynchronization.SyncType.Standard));
                Assert.NotNull(Wait.For(() => host.Message("INBOX", m => m.Subject == "an inbox mail")));
                // This is a negative wait for the full 3 seconds. Timer synchronisations must skip
                // Archive.
                Assert.False(Wait.Until(() => host.Message("Archive", m => m.Subject == "an archived mail") != null, 3000));

                // opening the folder synchronises it
                host.SyncFolder("Archive");
                Assert.NotNull(Wait.For(() => host.Message("Archive", m => m.Subject == "an archived mail")));
            }
        }

        [Fact]
        public void DraftsAreNeverItemSynchronized()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.Append("Drafts", Mail("a draft"));
                host.StartSynchronized();
                Assert.False(host.DbFolder("Drafts").IsAutomaticallySynchronized);

                // asked for explicitly, before the inbox: the inbox's synchronisation comes after it
                Func<int> inboxSyncs = () => host.Display.Logs.Count(l => l.Contains("synchronization of INBOX"));
                // The first automatic INBOX synchronisation has to finish first, so that 'before'
                // is a stable count.
                Assert.True(Wait.Until(() => inboxSyncs() > 0));
                int before = inboxSyncs();
                host.SyncFolder("Drafts");
                host.SyncFolder("INBOX");

                Assert.True(Wait.Until(() => inboxSyncs() > before));
                // This holds only because the INBOX synchronisation queued after Drafts has
                // already run. Without that wait, the mail could be missing just because Drafts
                // had not been handled yet.
                Assert.Null(host.Message("Drafts", m => m.Subject == "a draft"));
            }
        }

        #endregion

        #region Property synchronisation and the ignore list

        [Fact]
        public void PropertySyncFetchesTheFullBodyOfAMailDownloadedAsHeaders()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.Append("INBOX", Mail("big one", body: "The full text of the big one"));
                // Under the Headers threshold the body stays on the server.
                host.StartSynchronized(settings => settings.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Headers);
                host.SyncFolder("INBOX");
                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "big one"));
                Assert.NotNull(mail);
                Assert.DoesNotContain("The full text of the big one", mail.Body);
                Assert.True(Wait.Until(() => host.DbItem("INBOX", mail.EntryID) != null));
                Assert.False(host.DbItem("INBOX", mail.EntryID).FullyDownloaded);
                Assert.False(host.Core.ItemsFullyDownloaded(new List<string> { mail.EntryID }));

                // the explorer asks for the selected mail
                host.Core.EnqueuePriorityRequest(new PropertySynchronization(mail.EntryID));

                // The item and its EntryID are looked up again instead of reusing 'mail', so the
                // check still holds if the full download replaces the stored item.
                Assert.True(Wait.Until(() => host.Messages("INBOX").Any(m => m.Subject == "big one" && m.Body.Contains("The full text of the big one"))));
                RDOMail full = host.Message("INBOX", m => m.Subject == "big one");
                Assert.True(Wait.Until(() => host.DbItem("INBOX", full.EntryID) != null && host.DbItem("INBOX", full.EntryID).FullyDownloaded));
                Assert.True(host.Core.ItemsFullyDownloaded(new List<string> { full.EntryID }));
            }
        }

        [Fact]
        public void ApplyingTheThresholdDownloadsMailsKeptAsHeaders()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.Append("INBOX", Mail("first", body: "First full text"));
                mailbox.Append("INBOX", Mail("second", body: "Second full text"));
                host.StartSynchronized(settings => settings.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Headers);
                host.SyncFolder("INBOX");
                Assert.True(Wait.Until(() => host.Messages("INBOX").Count == 2 && host.Messages("INBOX").All(m => host.DbItem("INBOX", m.EntryID) != null)));
                Assert.Equal(2, host.Database.GetNotDownloadedItems(false, 0).Count);

                // the settings dialog: download everything now
                ConnectorSettings.Instance.DownloadThresholdSettings = ConnectorSettings.ThresholdSettings.Full;
                // ApplyThreshold reads the instance's threshold, so the setting has to change
                // first.
                host.Core.EnqueueRequest(new ApplyThreshold());

                Assert.True(Wait.Until(() => host.Messages("INBOX").Any(m => m.Body.Contains("First full text")) && host.Messages("INBOX").Any(m => m.Body.Contains("Second full text"))));
                Assert.True(Wait.Until(() => host.Database.GetNotDownloadedItems(false, 0).Count == 0));
            }
        }

        [Fact]
        public void ClearingTheIgnoreListDownloadsAFailedItemAgain()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();
                // The XML is cut off, so the item cannot be added to Outlook. It is appended after
                // start, so only item synchronisation meets it.
                long uid = mailbox.Append("Calendar", "<ApplicationData xmlns:Cal=\"Calendar\"><Cal:Subject>Broken</Cal:Subject><Cal:Start>");
                Folder calendar = host.DbFolder("Calendar");
                // Counts only the client's own " C: " lines for this UID. The trailing " (" keeps
                // other UIDs out: with uid 1, " UID FETCH 1 (" does not match " UID FETCH 12 (".
                Func<int> fetches = () => ServerLog(server).Count(l => l.Contains(" C: ") && l.Contains(" UID FETCH " + uid + " ("));
                // No ignorelist row gives a null result, read as 0. Convert.ToInt64 accepts
                // whatever integer type the database returns.
                Func<long> failures = () => Convert.ToInt64(host.Database.ExecuteSingleQuery(
                    "select counter from ignorelist where folderentryid='" + calendar.OutlookId + "' and uid=" + uid) ?? 0L);

                // an item that can't be added to Outlook is tried again at each synchronisation, and ignored after the third failure
                for (int attempt = 1; attempt <= 3; attempt++)
                {
                    // The item must not be ignored before its third failure.
                    Assert.False(host.Database.ItemIsIgnored(calendar.OutlookId, uid));
                    host.SyncFolder("Calendar");
                    // Each attempt waits for its own failure, so the counter rises by exactly one
                    // per synchronisation.
                    Assert.True(Wait.Until(() => failures() == attempt), "failures: " + failures() + ", expected " + attempt);
                }
                Assert.True(host.Database.ItemIsIgnored(calendar.OutlookId, uid));
                // One fetch per failed attempt, with no retries inside a synchronisation.
                Assert.Equal(3, fetches());
                Assert.True(Wait.Until(() => host.Display.Ignored(calendar.OutlookId) != null));
                Assert.Equal(1, host.Display.Ignored(calendar.OutlookId).Count);
                Assert.Null(host.Message("Calendar", m => m.Subject == "Broken"));

                // an ignored item is not fetched again
                host.SyncFolder("Calendar");
                // This is a negative wait: no fourth fetch may appear within 3 seconds.
                Assert.False(Wait.Until(() => fetches() > 3, 3000));

                // the user clears the folder's ignore list in the notification centre; the next synchronisation fetches it again
                host.Display.ClickClearIgnoreList(calendar.OutlookId);
                // Clearing resets the failure counter and removes the folder's notification entry.
                Assert.True(Wait.Until(() => failures() == 0 && host.Display.Ignored(calendar.OutlookId) == null));
                host.SyncFolder("Calendar");
                // The fourth fetch fails again, so the counter starts over at 1.
                Assert.True(Wait.Until(() => fetches() == 4), "the item was not downloaded again");
                Assert.True(Wait.Until(() => failures() == 1));
            }
        }

        #endregion

        #region Provisions and category colours

        [Fact]
        public void ProvisionsChangeTheSettingsTheyName()
        {
            // Each provision is a name, a mode, a timestamp and a value. The asserts below show
            // mode 0 becoming Forced and mode 1 becoming ForcedOnce. An unknown name sits among
            // them, and the known ones must still apply.
            using (var server = GroupwareServerFixture.With(
                "--provision", "FULLSYNCTHRESHOLD 0 1714557600 1234",
                "--provision", "SYNCHRONIZEDRAFTSFOLDER 1 1714557600 1",
                "--provision", "FOLDERSYNCINTERVAL 0 1714557600 7",
                "--provision", "NOSUCHSETTING 0 1714557600 1"))
            using (var host = new SyncEngineHost(server))
            {
                // The starting values differ from the provisioned ones, so every applied provision
                // is visible.
                host.StartSynchronized(settings =>
                {
                    settings.FullSyncThreshold = 100;
                    settings.SynchronizeDraftsFolder = false;
                    settings.SynchronizeFolderStructureInterval = 30;
                });

                // The stored provision is the sign that the provisions were processed.
                Assert.True(Wait.Until(() => host.Database.GetProvisionedSetting("FULLSYNCTHRESHOLD") != null), "provisions were not stored");
                Assert.Equal(1234, ConnectorSettings.Instance.FullSyncThreshold);
                Assert.True(ConnectorSettings.Instance.SynchronizeDraftsFolder);
                Assert.Equal(7, ConnectorSettings.Instance.SynchronizeFolderStructureInterval);
                Assert.Equal(ProvisionMode.Forced, ProvisionsManager.Instance.GetProvisionMode("FULLSYNCTHRESHOLD"));
                Assert.Equal(ProvisionMode.ForcedOnce, ProvisionsManager.Instance.GetProvisionMode("SYNCHRONIZEDRAFTSFOLDER"));
                // A setting that no provision names stays NotProvisioned.
                Assert.Equal(ProvisionMode.NotProvisioned, ProvisionsManager.Instance.GetProvisionMode("SYNCIMMEDIATELY"));

                // saved with the settings
                ConnectorSettings.Instance.Load();
                // Load reads back what was persisted, which shows the provision reached the saved
                // settings and not only memory.
                Assert.Equal(1234, ConnectorSettings.Instance.FullSyncThreshold);

                // a provision is applied once per timestamp: the user's later change stays at the next check
                ConnectorSettings.Instance.FullSyncThreshold = 200;
                ConnectorSettings.Instance.Save();
                ProvisionsManager.Instance.Start();
                // This is a negative wait for the full 3 seconds. Even a Forced provision leaves
                // 200 alone because its timestamp was already applied.
                Assert.False(Wait.Until(() => ConnectorSettings.Instance.FullSyncThreshold != 200, 3000));
            }
        }

        [Fact]
        public void CategoryColoursTravelBetweenServerAndOutlook()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                // Colors can be read only after Initialize.
                OutlookColors.Initialize(host.Application);
                var green = OutlookColors.Instance.Colors[Outlook.OlCategoryColor.olCategoryColorGreen];
                // The hex string is built from Outlook's own palette value in two uppercase digits
                // per channel. For example, R=0x12, G=0xAB, B=0x05 gives "#12AB05".
                string greenHex = "#" + green.R.ToString("X2") + green.G.ToString("X2") + green.B.ToString("X2");
                // The value is URL-escaped, so "#" travels as "%23". It is set on the server
                // before the engine starts.
                ServerMailbox.Ok(mailbox.Command("SETMETADATA \"\" (/public/vendor/zaltavex/serverinfo/tagcolors " + ServerMailbox.Quote("tagname=Work&tagcolor=" + Uri.EscapeDataString(greenHex)) + ")"));
                // The local colour differs from the server's, so it is visible which side wins.
                host.Application.Session.Categories.Add("Work", Outlook.OlCategoryColor.olCategoryColorBlue);

                host.StartSynchronized();

                // the server's colour wins the first time
                Assert.True(Wait.Until(() => Category(host, "Work").Color == Outlook.OlCategoryColor.olCategoryColorGreen));
                Assert.NotNull(host.Database.GetCategories()["Work"]);

                // a colour changed in Outlook goes to the server with the next folder synchronisation
                Category(host, "Work").Color = Outlook.OlCategoryColor.olCategoryColorYellow;
                var yellow = OutlookColors.Instance.Colors[Outlook.OlCategoryColor.olCategoryColorYellow];
                string yellowHex = "#" + yellow.R.ToString("X2") + yellow.G.ToString("X2") + yellow.B.ToString("X2");
                // A colour change is only pushed by a folder synchronisation, which is queued
                // here.
                host.Core.EnqueueRequest(new FolderSynchronization());

                // The expected value is compared in the same escaped form it is stored in.
                Assert.True(Wait.Until(() => TagColors(mailbox).Contains("tagname=Work&tagcolor=" + Uri.EscapeDataString(yellowHex))), "server tags: " + TagColors(mailbox));
            }
        }

        /// <summary>
        /// Outlook collections are 1-based, hence i runs from 1 to Count inclusive. Returns null
        /// when no category has that name.
        /// </summary>
        private static Outlook.Category Category(SyncEngineHost host, string name)
        {
            Outlook.Categories categories = host.Application.Session.Categories;
            for (int i = 1; i <= categories.Count; i++)
            {
                if (categories[i].Name == name)
                {
                    return categories[i];
                }
            }
            return null;
        }

        private static string TagColors(ServerMailbox mailbox)
        {
            return string.Join("\n", mailbox.Command("GETMETADATA \"\" (/public/vendor/zaltavex/serverinfo/tagcolors)"));
        }

        #endregion

        #region Operations of the add-in's dialogs

        [Fact]
        public void FolderRightsAreFetchedAndSet()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.CreateFolder("Shared with Bob");
                host.StartSynchronized();
                // The engine's Folder is looked up by EntryID, so the operations get the stored
                // server path and FolderId.
                Folder folder = host.Core.GetFolderFromEntryId(host.DbFolder("Shared with Bob").OutlookId);

                var fetched = Run<AclFetchEventArgs>(new FetchAcl(folder));
                Assert.NotNull(fetched);
                Assert.True(fetched.Succeeded);
                // Single requires exactly one entry for the owner.
                UserPermissions owner = fetched.Permissions.Single(p => p.Email == GroupwareServerFixture.Email);
                Assert.True(owner.Administer && owner.ItemsRead && owner.FolderRead);
                // The folder is not shared with the other account beforehand.
                Assert.DoesNotContain(fetched.Permissions, p => p.Email == GroupwareServerFixture.OtherEmail);

                // FormFolderRights' OK: Bob may read
                folder.PermissionsToRemove = new List<UserPermissions>();
                // Both lists are filled before every SetAcl; the one not in use is empty.
                folder.PermissionsToSet = new List<UserPermissions> { new UserPermissions(GroupwareServerFixture.OtherEmail, "lr") };
                var set = Run<AclSetEventArgs>(new SetAcl(folder));
                Assert.True(set.Success);
                // Acl strips the quotes, so "user rights" can be matched as plain text.
                Assert.Contains(GroupwareServerFixture.OtherEmail + " lr", Acl(mailbox, "Shared with Bob"));

                UserPermissions bob = Run<AclFetchEventArgs>(new FetchAcl(folder)).Permissions.Single(p => p.Email == GroupwareServerFixture.OtherEmail);
                Assert.True(bob.ItemsRead && bob.FolderRead);
                // The "lr" rights give reading only, without write, delete or administer.
                Assert.False(bob.ItemsWrite || bob.ItemsDelete || bob.Administer);

                // and removed again
                folder.PermissionsToRemove = new List<UserPermissions> { bob };
                folder.PermissionsToSet = new List<UserPermissions>();
                Assert.True(Run<AclSetEventArgs>(new SetAcl(folder)).Success);
                Assert.DoesNotContain(GroupwareServerFixture.OtherEmail, Acl(mailbox, "Shared with Bob"));
            }
        }

        /// <summary>
        /// The server's ACL line of a folder, unquoted ("* ACL folder user rights ...").
        /// </summary>
        private static string Acl(ServerMailbox mailbox, string folder)
        {
            // First throws if the reply has no "* ACL" line.
            return ServerMailbox.Ok(mailbox.Command("GETACL " + ServerMailbox.Quote(folder))).First(l => l.StartsWith("* ACL")).Replace("\"", string.Empty);
        }

        [Fact]
        public void SettingRightsOnAFolderMissingOnTheServerFails()
        {
            using (var server = new GroupwareServerFixture())
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();
                // This folder is built by hand and exists neither on the server nor in the
                // database.
                var folder = new Folder { FullPath = "No such folder", Name = "No such folder" };
                folder.PermissionsToRemove = new List<UserPermissions>();
                folder.PermissionsToSet = new List<UserPermissions> { new UserPermissions(GroupwareServerFixture.OtherEmail, "lr") };

                var set = new SetAcl(folder);
                AclSetEventArgs result = Run<AclSetEventArgs>(set);
                Assert.False(result.Success);
                // A failed set also marks the operation as invalid.
                Assert.False(set.IsValid);
            }
        }

        [Fact]
        public void SharedAccountIsSubscribedAndUnsubscribed()
        {
            using (var server = new GroupwareServerFixture())
            using (var bobBox = new ServerMailbox(server, GroupwareServerFixture.OtherEmail, "bobpass"))
            using (var host = new SyncEngineHost(server))
            {
                bobBox.CreateFolder("Team");
                // Read rights for anyone let the subscribing account see the folder.
                ServerMailbox.Ok(bobBox.Command("SETACL \"Team\" anyone lr"));
                bobBox.Append("Team", Mail("team news", from: GroupwareServerFixture.OtherEmail));
                host.StartSynchronized();
                int before = host.Database.GetFolders().Count;
                Assert.DoesNotContain(host.Database.GetFolders(), f => f.Owner == GroupwareServerFixture.OtherEmail);

                // FormSelectUsers (shared account): subscribe Bob, then a folder synchronisation
                var subscribed = Run<SubscribeEventArgs>(new SubscribeContact(new List<Subscription> { new Subscription(GroupwareServerFixture.OtherEmail, null) }, false, true));
                Assert.True(subscribed.Success);
                // Subscribing only records the account; its folders appear with the next folder
                // synchronisation.
                host.Core.EnqueueRequest(new FolderSynchronization());

                Folder shared = Wait.For(() => host.Database.GetFolders().FirstOrDefault(f => f.Owner == GroupwareServerFixture.OtherEmail && f.Name == "Team"));
                Assert.NotNull(shared);
                Assert.NotNull(host.Session.GetFolderFromID(shared.OutlookId));
                Assert.True(host.Database.GetFolders().Count > before);

                // the folder's context menu: unsubscribe the account
                host.Core.EnqueueRequest(new Unsubscribe(new Subscription(shared.Owner, null)));

                Assert.True(Wait.Until(() => !host.Database.GetFolders().Any(f => f.Owner == GroupwareServerFixture.OtherEmail)), "Bob's folders are still there");
                // The count returns to its earlier value, so only the other account's folders were
                // removed.
                Assert.Equal(before, host.Database.GetFolders().Count);
                // The folder is also checked through the add-in's folder lookup.
                Assert.Null(Zaltavex.OutlookConnectorAddIn.FolderManager.GetFolderFromID(shared.OutlookId));
            }
        }

        [Fact]
        public void PasswordIsNotChangedOverAPlainLine()
        {
            using (var server = new GroupwareServerFixture())
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();
                // The line must be plain for this test.
                Assert.False(ConnectorSettings.Instance.LineSecured);

                var changed = Run<ChangePasswordArgs>(new ChangePassword(GroupwareServerFixture.Password, "n3w-secret"));

                Assert.False(changed.Success);
                // The command is never sent over a plain line; it is not merely refused by the
                // server.
                Assert.DoesNotContain(ServerLog(server), l => l.Contains("X-ZALTAVEX-CHANGEPASSWORD"));
                using (var stillOld = new ServerMailbox(server))
                {
                    // The old password still works.
                    Assert.NotEmpty(stillOld.FolderNames());
                }
            }
        }

        [Fact]
        public void PasswordIsChangedOverASecuredLine()
        {
            // a self-signed certificate for the stand-in's STARTTLS (PKCS#12 with 3DES/SHA1, which Mono reads)
            string folder = Path.Combine(Path.GetTempPath(), "zcert" + Guid.NewGuid().ToString("N"));
            // The Guid makes the folder unique per run. It is deleted in the finally block.
            Directory.CreateDirectory(folder);
            string pfx = Path.Combine(folder, "server.pfx");
            // The first step makes an unencrypted key (-nodes) and a self-signed certificate. The
            // second packs them into PKCS#12 under the same password the server and
            // X509Certificate2 are given.
            foreach (string args in new[]
            {
                "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=groupware.example.test -keyout key.pem -out cert.pem",
                "pkcs12 -export -inkey key.pem -in cert.pem -out server.pfx -passout pass:pfx -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1"
            })
            {
                var start = new System.Diagnostics.ProcessStartInfo("openssl", args) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
                using (var openssl = System.Diagnostics.Process.Start(start))
                {
                    // Standard error is read to the end before WaitForExit. Waiting first could
                    // block for good once openssl fills the redirected pipe.
                    string error = openssl.StandardError.ReadToEnd();
                    openssl.WaitForExit();
                    Assert.True(openssl.ExitCode == 0, "openssl " + args + ": " + error);
                }
            }
            // The thumbprint is kept so that the finally block removes only this certificate from
            // the shared store.
            string thumbprint = new System.Security.Cryptography.X509Certificates.X509Certificate2(pfx, "pfx").Thumbprint;
            try
            {
                using (var server = GroupwareServerFixture.With("--tls.cert", pfx, "--tls.password", "pfx"))
                using (var host = new SyncEngineHost(server))
                {
                    host.StartSynchronized(settings => settings.LineSecurityLevel = ConnectorSettings.LineSecurity.StartTls);
                    Assert.True(ConnectorSettings.Instance.LineSecured);
                    // The certificate is self-signed, so connecting goes through the
                    // TrustCertificate prompt.
                    Assert.True(host.Loader.Called("TrustCertificate"), "calls: " + string.Join(", ", host.Loader.Calls));

                    var changed = Run<ChangePasswordArgs>(new ChangePassword(GroupwareServerFixture.Password, "n3w-secret"));

                    Assert.True(changed.Success);
                    Assert.Contains(ServerLog(server), l => l.Contains("X-ZALTAVEX-CHANGEPASSWORD"));
                    using (var withNew = new ServerMailbox(server, password: "n3w-secret"))
                    {
                        Assert.NotEmpty(withNew.FolderNames());
                    }
                    // The old password no longer logs in; the mailbox constructor fails with an
                    // assertion.
                    Assert.ThrowsAny<Xunit.Sdk.XunitException>(() => new ServerMailbox(server).Dispose());

                    // FormSettings.OnBtnChangePasswordClick keeps the new password; the next operation logs in with it
                    ConnectorSettings.Instance.Password = "n3w-secret";
                    ConnectorSettings.Instance.Save();
                    Assert.Equal("n3w-secret", ConnectorSettings.Instance.Password);
                    // The call only serves as an operation that logs in. Its success shows the
                    // saved new password is accepted.
                    Assert.True(Run<CallContactEventArgs>(new CallContact("+420123456789", "")).Success);
                    // No password prompt appeared, so no login failed.
                    Assert.False(host.Loader.Called("ChangePassword"), "calls: " + string.Join(", ", host.Loader.Calls));
                }
            }
            finally
            {
                // The certificate store outlives the test, so the certificate trusted during it is
                // taken out again. Null entries are skipped.
                foreach (var stored in ZaltaVex.OutlookConnectorCommunication.Certificates.CertificateManager.Instance.StoredCertificates.Where(c => c != null && c.Certificate.Thumbprint == thumbprint))
                {
                    ZaltaVex.OutlookConnectorCommunication.Certificates.CertificateManager.Instance.RemoveCertificate(stored);
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CallContactReachesTheServer()
        {
            using (var server = new GroupwareServerFixture())
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();

                var called = Run<CallContactEventArgs>(new CallContact("+420123456789", ""));

                Assert.NotNull(called);
                Assert.True(called.Success);
                // The server writes dial.log itself, so the file is polled for.
                Assert.True(Wait.Until(() => File.Exists(Path.Combine(server.StateFolder, "dial.log"))));
                Assert.Contains("+420123456789", File.ReadAllText(Path.Combine(server.StateFolder, "dial.log")));
            }
        }

        #endregion

        #region Read receipts

        [Fact]
        public void ReadReceiptIsSentThroughTheSmtpProxy()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var bobBox = new ServerMailbox(server, GroupwareServerFixture.OtherEmail, "bobpass"))
            using (var host = new SyncEngineHost(server))
            {
                // The Disposition-Notification-To header requests the receipt; the extra header
                // ends in its own CRLF.
                mailbox.Append("INBOX", Mail("please confirm", extraHeaders: "Disposition-Notification-To: bob@example.test\r\n"));
                host.StartSynchronized(settings =>
                {
                    settings.ReadReceiptHandle = true;
                    settings.ReadReceiptSendingMethod = ConnectorSettings.ReadReceiptHandling.Always;
                    settings.ReadReceiptSender = ConnectorSettings.ReadReceiptHandler.Outlook;
                });
                host.SyncFolder("INBOX");
                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "please confirm"));
                Assert.NotNull(mail);
                Assert.True(mail.ReadReceiptRequested);
                Assert.True(Wait.Until(() => host.DbItem("INBOX", mail.EntryID) != null));

                // Anna reads it; the next synchronisation sends the receipt
                mail.UnRead = false;
                mail.Save();
                // Reading marks the receipt as solved and queues one pending receipt. The next
                // priority item synchronisation sends it.
                Assert.True(Wait.Until(() => host.Database.ReadReceiptSolved(mail.EntryID)));
                Assert.True(Wait.Until(() => host.Database.PendingReadReceipts().Count == 1), "pending: " + host.Database.PendingReadReceipts().Count);
                host.Core.EnqueueRequest(new ItemSynchronization(ItemSynchronization.SyncType.Priority));

                // The receipt arrives in the other account's inbox and carries the original
                // subject.
                Assert.True(Wait.Until(() => bobBox.Contents("INBOX").Values.Any(c => c.Contains("please confirm"))), "no receipt in Bob's inbox");
                // Sending empties the pending queue.
                Assert.Empty(host.Database.PendingReadReceipts());
            }
        }

        [Fact]
        public void ReadReceiptRefusedByTheUserIsNotSent()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var bobBox = new ServerMailbox(server, GroupwareServerFixture.OtherEmail, "bobpass"))
            using (var host = new SyncEngineHost(server))
            {
                mailbox.Append("INBOX", Mail("confirm maybe", extraHeaders: "Disposition-Notification-To: bob@example.test\r\n"));
                host.StartSynchronized(settings =>
                {
                    settings.ReadReceiptHandle = true;
                    settings.ReadReceiptSendingMethod = ConnectorSettings.ReadReceiptHandling.Ask;
                });
                // Set before the synchronisation, so the first prompt already gets a "no".
                host.Loader.AnswerOk = false;
                host.SyncFolder("INBOX");
                RDOMail mail = Wait.For(() => host.Message("INBOX", m => m.Subject == "confirm maybe"));
                Assert.NotNull(mail);
                Assert.True(Wait.Until(() => host.DbItem("INBOX", mail.EntryID) != null));

                mail.UnRead = false;
                mail.Save();

                // the user is asked and says no
                Assert.True(Wait.Until(() => host.Loader.Called("AskReadReceipts")));
                host.Core.EnqueueRequest(new ItemSynchronization(ItemSynchronization.SyncType.Priority));
                // This is a negative wait: the other inbox stays empty for 3 seconds.
                Assert.False(Wait.Until(() => bobBox.Contents("INBOX").Count > 0, 3000));
                // A refused receipt is not left pending either.
                Assert.Empty(host.Database.PendingReadReceipts());
            }
        }

        #endregion

        #region Error paths

        [Fact]
        public void WrongPasswordAsksForANewOneAndBuildsNoFolders()
        {
            using (var server = new GroupwareServerFixture())
            using (var host = new SyncEngineHost(server))
            {
                // Only Start is called here, since no synchronisation can complete with a wrong
                // password.
                host.Bind(password: "wrong");
                host.Start();

                Assert.True(Wait.Until(() => host.Loader.Called("ChangePassword")), "calls: " + string.Join(", ", host.Loader.Calls));
                // A failed login leaves no folder rows behind.
                Assert.Null(host.DbFolder("Calendar"));
            }
        }

        [Fact]
        public void UnreachableServerIsReportedAndBuildsNoFolders()
        {
            using (var server = new GroupwareServerFixture())
            using (var host = new SyncEngineHost(server))
            {
                // FreePort gives a port the server fixture does not listen on.
                host.Bind(settings => settings.Port = SyncEngineHost.FreePort());
                host.Start();

                // Either connection prompt counts.
                Assert.True(Wait.Until(() => host.Loader.Called("CannotConnect") || host.Loader.Called("UnableToReachGroupwareService")), "calls: " + string.Join(", ", host.Loader.Calls));
                // An unreachable server leaves no folder rows behind.
                Assert.Null(host.DbFolder("Calendar"));
            }
        }

        [Fact]
        public void GoingOfflineStopsTheEngineAndOnlineResumesIt()
        {
            using (var server = new GroupwareServerFixture())
            using (var mailbox = new ServerMailbox(server))
            using (var host = new SyncEngineHost(server))
            {
                host.StartSynchronized();

                host.Session.Offline = true;
                // The engine is told about the change only through this call, after
                // Session.Offline is set.
                host.Core.OfflineStateChange();
                Assert.True(host.Loader.Called("GoToOffline"));
                Assert.Equal(ConnectorStatus.Offline, host.Core.CurrentConnectorStatus);
                mailbox.Append("INBOX", Mail("while offline"));
                host.SyncFolder("INBOX");
                // This is a negative wait: while offline, even an explicit synchronisation brings
                // nothing.
                Assert.False(Wait.Until(() => host.Message("INBOX", m => m.Subject == "while offline") != null, 3000));

                host.Session.Offline = false;
                host.Core.OfflineStateChange();
                Assert.Equal(ConnectorStatus.Online, host.Core.CurrentConnectorStatus);
                // Going online resumes the engine, and the mail queued while offline arrives.
                Assert.NotNull(Wait.For(() => host.Message("INBOX", m => m.Subject == "while offline")));
            }
        }

        #endregion
    }
}
