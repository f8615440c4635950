/*
 * Exercises the connector's Database against a fresh file for each test, opened in the constructor
 * and closed and deleted in Dispose. One test round-trips folders, items, folder events and the
 * ignore list. One drives SynchronizationDriver's slow-sync plan for a folder. One checks that
 * ConnectorSettings stores the password without its plain text but still loads it back intact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorStorage.Settings;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The "Settings" collection makes xUnit run these tests one at a time, because
    /// ConnectorSettings.Instance and SynchronizationDriver.Instance are shared static instances
    /// that each test rebinds to its own database.
    /// </summary>
    [Collection("Settings")]
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own GUID-named
        /// file and no two tests share a database.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "zdb" + Guid.NewGuid().ToString("N") + ".ocsql.db");
        private readonly Database m_database = new Database();

        public StorageTests()
        {
            m_database.Initialize(m_file);
            Assert.True(m_database.Open());
        }

        public void Dispose()
        {
            // Closing comes before the delete so that the file is released and can be removed.
            m_database.Close();
            File.Delete(m_file);
        }

        private static Folder NewFolder(string outlookId, string path)
        {
            // FolderId is derived from the Outlook id, so "OL1" gives "srv-OL1", which the
            // read-back check expects.
            return new Folder
            {
                FolderId = "srv-" + outlookId,
                OutlookId = outlookId,
                DisplayPath = path,
                DisplayName = path,
                OutlookDisplayPath = path,
                OutlookDisplayName = path,
                DefaultFolderType = DefaultFolderType.Event,
                ShareType = ShareType.Personal,
                FolderSessionRights = SessionRights.iaclRead | SessionRights.iaclWrite,
                UidValidity = 7
            };
        }

        [Fact]
        public void StoresAndReadsBackFoldersItemsEventsAndIgnoreList()
        {
            var folder = NewFolder("OL1", "Kalender/Müller");
            Assert.True(m_database.AddFolder(folder));
            // A second folder with an Outlook id that is already stored is expected to be refused,
            // even with a different path.
            Assert.False(m_database.AddFolder(NewFolder("OL1", "Other")));

            var read = m_database.GetFolder("OL1");
            Assert.Equal("srv-OL1", read.FolderId);
            Assert.Equal("Kalender/Müller", read.DisplayPath);
            Assert.Equal(DefaultFolderType.Event, read.DefaultFolderType);
            Assert.Equal(SessionRights.iaclRead | SessionRights.iaclWrite, read.FolderSessionRights);

            var item = new Item(folder) { Uid = 42, EntryID = "E42", IWId = "gw42" };
            Assert.True(m_database.AddItem(folder, item));
            Assert.Equal("E42", m_database.GetItem(folder, 42).EntryID);
            Assert.Equal(42, m_database.GetItemByGWId(folder, "gw42").Uid);

            // E2 is modified and then deleted, so the result expected below lists it only under
            // delete and leaves change empty. E3's third argument names the other folder, which is
            // read back as its moved-out target.
            m_database.AddFolderEvent("OL1", "E1", "", (int)EventType.ItemCreated);
            m_database.AddFolderEvent("OL1", "E2", "", (int)EventType.ItemModified);
            m_database.AddFolderEvent("OL1", "E2", "", (int)EventType.ItemDeleted);
            m_database.AddFolderEvent("OL1", "E3", "OL2", (int)EventType.ItemMovedRemove);
            var add = new Dictionary<string, bool>();
            var change = new Dictionary<string, bool>();
            var delete = new Dictionary<string, bool>();
            var copied = new Dictionary<string, bool>();
            var movedIn = new Dictionary<string, string>();
            var movedOut = new Dictionary<string, string>();
            long maxEvent;
            Assert.True(m_database.GetFolderEvents(folder, add, change, delete, copied, movedIn, movedOut, out maxEvent));
            Assert.Equal(new[] { "E1" }, add.Keys);
            Assert.Empty(change);
            Assert.Equal(new[] { "E2" }, delete.Keys);
            Assert.Equal("OL2", movedOut["E3"]);

            // Adding the same UID three times must leave a single entry, as the count of 1 below
            // shows.
            for (int i = 0; i < 3; i++)
            {
                m_database.AddIgnoredEntry(folder, 42);
            }
            // Only candidates that are in the ignore list come back as keys: of 42 and 43, only 42
            // was added.
            Assert.True(m_database.GetIgnoredHash(folder, new List<long> { 42, 43 }).ContainsKey(42));
            Assert.Equal(1, m_database.GetIgnoreListContent("OL1").Item2);
            m_database.ClearIgnoreList("OL1");
            // A cleared list is reported as null, not as empty content.
            Assert.Null(m_database.GetIgnoreListContent("OL1"));
        }

        [Fact]
        public void SyncPlanIsScheduledAndDismissedPerFolder()
        {
            var folder = NewFolder("OL5", "Inbox");
            SynchronizationDriver.Instance.Initialize(m_database);
            SynchronizationDriver.Instance.EstablishSyncPlan(folder);
            Assert.False(SynchronizationDriver.Instance.IsSlowSyncPlanned(folder));
            SynchronizationDriver.Instance.ScheduleSlowSync(folder);
            Assert.True(SynchronizationDriver.Instance.IsSlowSyncPlanned(folder));
            // Re-establishing the plan must keep a slow sync that is already scheduled. Only
            // DismissSlowSync clears it.
            SynchronizationDriver.Instance.EstablishSyncPlan(folder);
            Assert.True(SynchronizationDriver.Instance.IsSlowSyncPlanned(folder));
            SynchronizationDriver.Instance.DismissSlowSync(folder);
            Assert.False(SynchronizationDriver.Instance.IsSlowSyncPlanned(folder));
        }

        [Fact]
        public void SettingsKeepThePasswordProtectedAcrossSaveAndLoad()
        {
            var settings = ConnectorSettings.Instance;
            settings.Initialize(m_database, null);
            settings.Load();
            settings.Hostname = "127.0.0.1";
            settings.Port = 1143;
            settings.RememberPassword = true;
            settings.Password = "s3cret";
            settings.Save();
            settings.Update();

            string stored = null;
            // Reads the raw stored (name, value) rows, so the check sees the persisted form of the
            // password rather than what the settings object hands back.
            foreach (object[] row in m_database.LoadSettingsRows())
            {
                if ((string)row[0] == "PASSWORD")
                {
                    stored = (string)row[1];
                }
            }
            Assert.NotNull(stored);
            Assert.DoesNotContain("s3cret", stored);

            // Changing the host in memory and then loading shows that Load replaces in-memory
            // values with the saved ones, including the decoded password.
            settings.Hostname = "changed";
            settings.Load();
            Assert.Equal("127.0.0.1", settings.Hostname);
            Assert.Equal(1143, settings.Port);
            Assert.Equal("s3cret", settings.Password);
        }
    }
}
