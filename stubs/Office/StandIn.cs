// Stand-in entry points (not part of Office): what a host program or a test uses to play Outlook's and VSTO's part — create the stand-in Outlook over a profile, load an add-in, and act as the user.
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using OfficeStandIn.Mapi;
using OfficeStandIn.Outlook;
using OfficeStandIn.Vsto;

namespace OfficeStandIn
{
    /// <summary>
    /// Creates the stand-in Outlook and does what Outlook's user would do.
    /// </summary>
    public static class OutlookStandIn
    {
        /// <summary>
        /// A running stand-in Outlook over a profile folder: the profile is named after the folder and has one default
        /// store, kept in memory and saved as "&lt;folder&gt;/&lt;name&gt;.pst" (the stand-in's own format, also the store's
        /// PstPath) by Application.Quit() or SaveProfile, and loaded from there when the file exists. A null or empty
        /// folder gives a profile "Outlook" that is never saved. One explorer shows the Inbox.
        /// Application.Session.MAPIOBJECT attaches Redemption's stand-in RDOSession to the same store.
        /// The major version is the one VSTO reports to the add-in (14 is Outlook 2010, 16 Outlook 2016 and later).
        /// </summary>
        public static Application CreateApplication(string profileFolder, uint version = 16)
        {
            return new StandInApplication(profileFolder, version);
        }

        /// <summary>
        /// Adds a POP3/SMTP account to the profile, delivering to the default store (as the setup wizard makes it);
        /// an account of that name already in the profile is set up again instead.
        /// </summary>
        public static void AddPop3Account(Application application, string accountName, string emailAddress, string userName, string server, int pop3Port = 110, int smtpPort = 25)
        {
            var session = Session(application);
            var account = session.Accounts.Find(a => a.Name == accountName);
            if (account == null)
            {
                account = new MapiAccount { Name = accountName };
                session.AddAccount(account);
            }
            account.AccountType = 2;
            account.DeliverToStore = session.DefaultStore;
            account.SmtpAddress = emailAddress;
            account.Pop3UserName = userName;
            account.Pop3Server = server;
            account.Pop3Port = pop3Port;
            account.SmtpServer = server;
            account.SmtpPort = smtpPort;
        }

        /// <summary>
        /// Answers Redemption's folder picker (RDOSession.PickFolder): gets the rdoItemType asked for (or -1), returns the folder or null for Cancel.
        /// Without one the picker is cancelled.
        /// </summary>
        public static void SetFolderPicker(Application application, Func<int, MAPIFolder> picker)
        {
            Session(application).FolderPicker = picker == null ? (Func<int, MapiFolder>)null : itemType =>
            {
                var folder = picker(itemType);
                return folder == null ? null : MapiFolder.Unwrap(folder);
            };
        }

        /// <summary>
        /// The user clicks a folder: BeforeFolderSwitch (false when a handler cancelled), FolderSwitch, SelectionChange.
        /// </summary>
        public static bool SwitchFolder(Explorer explorer, MAPIFolder folder)
        {
            return ((StandInExplorer)explorer).SwitchFolder(MapiFolder.Unwrap(folder));
        }

        /// <summary>
        /// The user selects items in the explorer (SelectionChange).
        /// </summary>
        public static void Select(Explorer explorer, params object[] items)
        {
            ((StandInExplorer)explorer).Select(items ?? new object[0]);
        }

        /// <summary>
        /// The user opens an item in its own window (raises Inspectors.NewInspector).
        /// </summary>
        public static Inspector OpenInspector(Application application, object item)
        {
            return App(application).InspectorList.Open(item);
        }

        /// <summary>
        /// The user right-clicks a selection, folder or store: Outlook raises ItemContextMenuDisplay,
        /// FolderContextMenuDisplay or StoreContextMenuDisplay with a new menu, which it then shows.
        /// </summary>
        public static Microsoft.Office.Core.CommandBar ShowContextMenu(Application application, object context)
        {
            return App(application).ShowContextMenu(context);
        }

        /// <summary>
        /// The user chooses Work Offline (true) or goes back online (false): the session raises OnOfflineStateChange.
        /// </summary>
        public static void SetOffline(Application application, bool offline)
        {
            Session(application).Offline = offline;
        }

        /// <summary>
        /// True once something called Application.Quit().
        /// </summary>
        public static bool HasQuit(Application application)
        {
            return App(application).HasQuit;
        }

        /// <summary>
        /// The control Office passes to a ribbon callback: its id and its context (Explorer, Inspector, Selection, Folder...).
        /// </summary>
        public static IRibbonControl CreateRibbonControl(string id, object context)
        {
            return new OfficeStandIn.Office.StandInRibbonControl(id, context);
        }

        /// <summary>
        /// The ribbon object Office passes to the onLoad callback; Invalidate() calls back the host.
        /// </summary>
        public static IRibbonUI CreateRibbonUI(System.Action onInvalidate)
        {
            return new OfficeStandIn.Office.StandInRibbonUI(onInvalidate);
        }

        private static StandInApplication App(Application application)
        {
            var app = application as StandInApplication;
            if (app == null)
            {
                throw new ArgumentException("Not the stand-in Outlook application.");
            }
            return app;
        }

        private static MapiSession Session(Application application)
        {
            return App(application).MapiSession;
        }
    }

    /// <summary>
    /// Does the VSTO runtime's part: the factory and service provider an add-in is constructed with, its start-up and shut-down.
    /// </summary>
    public static class VstoStandIn
    {
        public static Microsoft.Office.Tools.Outlook.Factory CreateFactory()
        {
            return new StandInFactory();
        }

        /// <summary>
        /// The service provider to pass to the add-in's constructor; GetHostItem&lt;Application&gt;(..., "Application") returns the given application.
        /// </summary>
        public static IServiceProvider CreateServiceProvider(Application application)
        {
            return new StandInServiceProvider(application);
        }

        /// <summary>
        /// Loads the add-in as VSTO does: Initialize, CreateRibbonExtensibilityObject (returned, may be null),
        /// InitializeDataBindings, FinishInitialization (which raises Startup).
        /// </summary>
        public static IRibbonExtensibility Start(AddInBase addIn)
        {
            addIn.StandInInitialize();
            var ribbon = addIn.StandInCreateRibbonExtensibilityObject();
            addIn.StandInInitializeDataBindings();
            addIn.StandInFinishInitialization();
            return ribbon;
        }

        /// <summary>
        /// Unloads the add-in: OnShutdown (raises Shutdown).
        /// </summary>
        public static void Shutdown(AddInBase addIn)
        {
            addIn.StandInShutdown();
        }
    }
}
