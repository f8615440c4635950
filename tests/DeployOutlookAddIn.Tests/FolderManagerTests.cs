/*
 * Drives FolderManager's changes to the store (create, rename, move, empty, delete) and reads the
 * results back through GetFolders, FindFolder and CheckFolderFromId. xUnit builds a new class
 * instance for each test, so each test gets a fresh ManagersHost from the field initializer and
 * disposes it afterwards. No folder state carries from one test to the next. Being in the
 * "Settings" collection keeps these tests from running in parallel with other tests in that
 * collection. Folders are addressed by display paths joined with "/".
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// FolderManager doing the folder synchronisation's changes in the store, read back as FolderSync reads it (GetFolders).
    /// </summary>
    [Collection("Settings")]
    public class FolderManagerTests : IDisposable
    {
        /// <summary>
        /// An entry id that no folder in the store has. Every change made through it is expected to
        /// fail.
        /// </summary>
        private const string Missing = "00000000DEADBEEF";
        private readonly ManagersHost m_host = new ManagersHost();

        public void Dispose()
        {
            m_host.Dispose();
        }

        private FolderManager Folders
        {
            get { return m_host.Folders; }
        }

        [Fact]
        public void CreatesFoldersOfTheServerFolderKinds()
        {
            // Maps each kind asked for to the DefaultFolderType the created folder reads back
            // with. Mail and file folders read back as Unknown, and every other kind reads back as
            // itself.
            var kinds = new Dictionary<DefaultFolderType, DefaultFolderType>
            {
                { DefaultFolderType.Mail, DefaultFolderType.Unknown },
                { DefaultFolderType.Files, DefaultFolderType.Unknown },
                { DefaultFolderType.Calendar, DefaultFolderType.Calendar },
                { DefaultFolderType.Contacts, DefaultFolderType.Contacts },
                { DefaultFolderType.Tasks, DefaultFolderType.Tasks },
                { DefaultFolderType.Notes, DefaultFolderType.Notes },
                { DefaultFolderType.Journal, DefaultFolderType.Journal }
            };
            Folder projects = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            foreach (DefaultFolderType kind in kinds.Keys)
            {
                // Each subfolder is named after its kind, so its path becomes, for example,
                // "Projects/Shared Calendar".
                Assert.NotNull(Folders.AddFolderFromId(projects.OutlookId, "Shared " + kind, kind));
            }

            Dictionary<string, Folder> hidden;
            // Flatten keys every folder by DisplayPath, so an indexer lookup below throws if a
            // folder is missing from the tree.
            Dictionary<string, Folder> tree = Flatten(Folders.GetFolders(out hidden));

            Assert.Equal(projects.OutlookId, tree["Projects"].OutlookId);
            foreach (var kind in kinds)
            {
                Folder created = tree["Projects/Shared " + kind.Key];
                Assert.Equal(kind.Value, created.DefaultFolderType);
                // Same, not Equal: the parent must be the very Folder object that GetFolders built
                // for "Projects".
                Assert.Same(tree["Projects"], created.Parent);
                // Looking the path up with FindFolder must reach the same store folder that the
                // tree reports.
                Assert.Equal(created.OutlookId, Folders.FindFolder(created.DisplayPath).EntryID);
            }
            Assert.Equal(DefaultFolderType.Inbox, tree["INBOX"].DefaultFolderType);
            Assert.Equal(DefaultFolderType.Calendar, tree["Calendar"].DefaultFolderType);
            Assert.True(tree["Calendar"].IsDefault);
            // The temporary folder appears in the hidden dictionary under a lower-case key and
            // never in the tree under its own name.
            Assert.Contains("zaltavex outlook sync temporary", hidden.Keys);
            Assert.DoesNotContain("ZaltaVex Outlook Sync Temporary", tree.Keys);
        }

        [Fact]
        public void RenamesFolder()
        {
            Folder folder = m_host.AddFolder("Projects", DefaultFolderType.Mail);

            Assert.True(Folders.RenameFolderFromId(folder.OutlookId, "Archive 2024"));

            // After the rename, the same entry id is found under the new name, and the old name
            // finds nothing.
            Assert.Equal(folder.OutlookId, Folders.FindFolder("Archive 2024").EntryID);
            Assert.Null(Folders.FindFolder("Projects"));
        }

        [Fact]
        public void MovesFolderUnderAnotherAndBackToTheRoot()
        {
            Folder projects = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            Folder archive = m_host.AddFolder("Archive", DefaultFolderType.Mail);

            Assert.True(Folders.MoveFolderFromId(projects.OutlookId, archive.OutlookId));
            Assert.Null(Folders.FindFolder("Projects"));
            string moved = Folders.FindFolder("Archive/Projects").EntryID;

            // An empty target id moves the folder to the root, so it is found as "Projects" again.
            Assert.True(Folders.MoveFolderFromId(moved, string.Empty));
            Assert.NotNull(Folders.FindFolder("Projects"));
            Assert.Null(Folders.FindFolder("Archive/Projects"));
            // Moving a folder onto itself still reports true.
            Assert.True(Folders.MoveFolderFromId(archive.OutlookId, archive.OutlookId));
        }

        [Fact]
        public void EmptiesFolderWithOrWithoutItsSubfolders()
        {
            Folder projects = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            m_host.AddFolder("Old", DefaultFolderType.Mail, projects);
            AddMails(projects, 2);

            // Emptying by id removes the two mails but keeps the subfolder "Old".
            Assert.True(Folders.EmptyFolderFromId(projects.OutlookId));
            Assert.Equal(0, Folders.FindFolder("Projects").Items.Count);
            Assert.NotNull(Folders.FindFolder("Projects/Old"));

            AddMails(projects, 1);
            // Emptying by path with true removes the subfolders as well as the items.
            Assert.True(Folders.EmptyFolder("Projects", true));
            Assert.Equal(0, Folders.FindFolder("Projects").Items.Count);
            Assert.Null(Folders.FindFolder("Projects/Old"));
        }

        [Fact]
        public void DeletesFolderButNotADefaultFolder()
        {
            Folder projects = m_host.AddFolder("Projects", DefaultFolderType.Mail);
            Folder archive = m_host.AddFolder("Archive", DefaultFolderType.Mail);

            Assert.True(Folders.DeleteFolderFromId(projects.OutlookId));
            Assert.False(Folders.CheckFolderFromId(projects.OutlookId));
            Assert.True(Folders.DeleteFolder("Archive"));
            Assert.False(Folders.CheckFolderFromId(archive.OutlookId));
            // Deleting a path that no longer exists still returns true, unlike the id-based calls
            // with Missing.
            Assert.True(Folders.DeleteFolder("Archive"));

            Dictionary<string, Folder> hidden;
            // The folder list is read before the delete. After it, deleting the default Calendar
            // folder is refused and the folder stays in place.
            Folders.GetFolders(out hidden);
            Assert.False(Folders.DeleteFolder("Calendar"));
            Assert.NotNull(Folders.FindFolder("Calendar"));
        }

        [Fact]
        public void ChangesOfAFolderMissingFromTheStoreFail()
        {
            Assert.Null(Folders.AddFolderFromId(Missing, "Projects", DefaultFolderType.Mail));
            Assert.False(Folders.RenameFolderFromId(Missing, "Projects"));
            Assert.False(Folders.MoveFolderFromId(Missing, string.Empty));
            Assert.False(Folders.EmptyFolderFromId(Missing));
            Assert.False(Folders.DeleteFolderFromId(Missing));
            // EmptyFolder by path also fails when the path names no folder, and no folder is
            // created by any of these calls.
            Assert.False(Folders.EmptyFolder("Projects", true));
            Assert.Null(Folders.FindFolder("Projects"));
        }

        private void AddMails(Folder folder, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each mail is a minimal raw message: header lines, a blank line, then the body.
                // It is added as a server item of the folder.
                Assert.True(m_host.Items.AddItem(ManagersHost.ServerItem(folder, "From: bob@example.test\r\nSubject: Note " + i + "\r\n\r\nText\r\n")));
            }
        }

        /// <summary>
        /// Walks the tree depth-first with a stack and leaves out the root itself. Dictionary.Add
        /// throws on a duplicate DisplayPath, so two folders with the same path fail the test.
        /// </summary>
        private static Dictionary<string, Folder> Flatten(Folder root)
        {
            var folders = new Dictionary<string, Folder>();
            var pending = new Stack<Folder>(root.DirectSubfolders);
            while (pending.Count > 0)
            {
                Folder folder = pending.Pop();
                folders.Add(folder.DisplayPath, folder);
                foreach (Folder child in folder.DirectSubfolders)
                {
                    pending.Push(child);
                }
            }
            return folders;
        }
    }
}
