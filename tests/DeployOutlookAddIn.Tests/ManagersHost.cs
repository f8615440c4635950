using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using OfficeStandIn;
using Setup.Core;
using Xunit;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorAddIn.Tools;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The folder and item managers joined as ThisAddIn joins them (LoaderStartup, GetTemporaryFolder, RunSyncerCore):
    /// a stand-in Outlook with an unsaved profile, RootObjectsManagerOOM and RdoSessionManager over it, the connector's
    /// database and settings in a temporary file, then FolderManager and new ItemManager(loader, folderManager, Application).
    /// </summary>
    public sealed class ManagersHost : IDisposable
    {
        public const string Email = "anna@example.test";

        /// <summary>
        /// A new database file per host keeps hosts from seeing each other's data.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "zmgr" + Guid.NewGuid().ToString("N") + ".ocsql.db");

        public ManagersHost()
        {
            // The "en" check keeps a second host in the same process from loading the list again.
            if (!Localizer.Instance.AvailableLangs.Contains("en"))
            {
                // once per process, as the add-in's start-up does
                Localizer.Instance.InitialiseLangList("DeployOutlookAddIn.Lang", typeof(ThisAddIn).Assembly);
            }
            Localizer.Instance.SetLanguage("en");
            Application = OutlookStandIn.CreateApplication(null);
            var loader = new ManagersLoader(Application);
            // The proxy is handed out before its Items is set (below). Until then, no display call
            // may reach it.
            ServiceProvider.Instance.Initialize(loader.Proxy);
            RootObjectsManagerOOM.Instance.Initialize(loader.Proxy, Application);
            Assert.True(RdoSessionManager.Instance.Initialize(Application.Session.MAPIOBJECT));

            Database = new Database();
            Database.Initialize(m_file);
            Assert.True(Database.Open());
            // Email and ReadReceiptHandle are set after Load, so loaded values do not replace
            // them.
            ConnectorSettings.Instance.Initialize(Database, null);
            ConnectorSettings.Instance.Load();
            ConnectorSettings.Instance.Email = Email;
            ConnectorSettings.Instance.ReadReceiptHandle = false;

            // Needs Application and Database, and must precede the ItemManager.
            TimezonesManager.Instance.Initialize(Application);
            TempFolderManager.Initialize(Application, Database);
            CategoryManager.Initialize(Database);

            Folders = RootObjectsManagerOOM.Instance.FolderManager;
            Items = new ItemManager(loader.Proxy, Folders, Application);
            loader.Items = Items;
        }

        public Outlook.Application Application { get; }

        public Database Database { get; }

        public FolderManager Folders { get; }

        public ItemManager Items { get; }

        /// <summary>
        /// A server folder as the folder synchronisation leaves it: created in Outlook under the given parent (null: the root).
        /// </summary>
        public Folder AddFolder(string name, DefaultFolderType type, Folder parent = null)
        {
            // A null parent id creates the folder at the root.
            string outlookId = Folders.AddFolderFromId(parent?.OutlookId, name, type);
            Assert.NotNull(outlookId);
            return new Folder
            {
                FullPath = parent == null ? name : parent.FullPath + "/" + name,
                Name = name,
                DefaultFolderType = type,
                ShareType = ShareType.Personal,
                OutlookId = outlookId,
                Parent = parent
            };
        }

        /// <summary>
        /// An item as the IMAP client hands it over from the server: its content written into the item's buffer.
        /// </summary>
        public static Item ServerItem(Folder folder, string content, Item.Flags flags = 0)
        {
            // Marked fully downloaded so the content counts as the complete item.
            var item = new Item(folder) { RawFlags = flags, FullyDownloaded = true };
            // The buffer must exist before writing and be closed before the item is used.
            item.CreateInternalBuffer();
            item.WriteData(Encoding.UTF8.GetBytes(content));
            item.CloseItem();
            return item;
        }

        /// <summary>
        /// The item's form for the server read back from Outlook (ItemSync: CreateInternalBuffer, GetItem).
        /// </summary>
        public string ReadBack(Folder folder, string entryId, out Item item)
        {
            item = new Item(folder);
            item.CreateInternalBuffer();
            // GetItem fills the item's buffer file, which is read back by its FileName.
            Assert.True(Items.GetItem(entryId, item));
            return File.ReadAllText(item.FileName);
        }

        /// <summary>
        /// Roughly the reverse of construction. The database is closed before its file is deleted.
        /// </summary>
        public void Dispose()
        {
            Items.Dispose();
            Folders.Dispose();
            RdoSessionManager.Instance.Destroy();
            Database.Close();
            File.Delete(m_file);
        }

        /// <summary>
        /// The ILoader, ThisAddIn's part: it shows items, flags, properties and attendees through the item manager as
        /// ThisAddIn does; any other call is a dialog and fails the test. (ThisAddIn needs its VSTO start-up to serve.)
        /// </summary>
        private sealed class ManagersLoader : RealProxy
        {
            private readonly Outlook.Application m_application;

            public ManagersLoader(Outlook.Application application)
                : base(typeof(ILoader))
            {
                m_application = application;
                Proxy = (ILoader)GetTransparentProxy();
            }

            public ILoader Proxy { get; }

            public ItemManager Items { get; set; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.InArgs;
                object result;
                switch (call.MethodName)
                {
                    case "DisplayItemInOutlook":
                    {
                        var item = (Item)args[0];
                        // When Outlook has no item with this EntryID, the result is false and the
                        // manager is not called.
                        object it = m_application.Session.GetItemFromID(item.EntryID);
                        result = it != null && Items.DisplayItem(item, it);
                        break;
                    }
                    case "DisplayItemFlagsInOutlook":
                    {
                        var item = (Item)args[0];
                        object it = m_application.Session.GetItemFromID(item.EntryID);
                        result = it != null && Items.DisplayItemFlags(item, it);
                        break;
                    }
                    case "DisplayCustomPropertiesInOutlook":
                        Items.DisplayCustomPropertiesInOutlook((string)args[0], (Item)args[1]);
                        result = null;
                        break;
                    case "DisplayItemAttendeesInOutlook":
                        result = Items.DisplayItemAttendees((Item)args[0]);
                        break;
                    default:
                        // The exception is rethrown to the caller of the proxy, which fails the
                        // test.
                        return new ReturnMessage(new InvalidOperationException("Unexpected GUI call " + call.MethodName), call);
                }
                // No out arguments. The call context is passed back unchanged.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
