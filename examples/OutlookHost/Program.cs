// Outlook's part for the Zaltavex add-in on this machine, and no more: the stand-in Outlook over a profile folder
// (stubs/Office), the add-in created and started as VSTO does, its ribbon and context menus (from GetCustomUI) as
// buttons that call the add-in's callbacks by name, and Shutdown when the window closes.
//
// Usage:
//   mono OutlookHost.exe <profile folder> [--outlook <version>] [--account <email>] [--type <Form>.<control>=<text>]... [--click <Form>.<button>]...
//                        [--file <path>] [--pick <folder>] [--press <control id> | --folder <name> | --select <subject> | --open <subject>
//                        | --move-folder <folder> | --move-item <folder> | --new <subject> | --set <property>=<value> | --delete <subject>
//                        | --offline true|false | --wait <seconds>]...
//
//   --outlook  the Outlook major version (default 16); before 15 the add-in has no ribbon but command bars and context
//              menus, whose buttons --press names by caption: "<caption>" in the explorer's bars, "Folder:<caption>",
//              "Store:<caption>" or "Item:<caption>" in the context menu of the open folder, the store or the selection
//   --account  adds the POP3 account the setup wizard's PRF makes (what Outlook /importprf does): <email>, user
//              "Connector" on 127.0.0.1
//   --type     types the text into that control of a form of that type (true/false for a check box; for a tab control
//              the name of the tab page to choose, e.g. FormSettings.tabControl1=tabLicense)
//   --click    whenever a form of that type has been open a second, clicks its button, as the user would (e.g. FormLicenseExpired.btnOk)
//              A form's --type and --click are done in order, once each time it is shown: each waits for its control
//              (a button shown and enabled) and for the dialog the click before it showed, answered the same way, to close.
//   --file     the file the user picks in an open-file dialog
//   --pick     the folder the user picks in the folder dialog (Move to / Copy to folder)
//   --press    presses a ribbon or context-menu button once it is shown (at most 60 s), in order; after the last step
//              the window closes
//   --folder   opens the folder of that name (at most 60 s): the folder context menu's commands act on it
//   --select   selects the item of that subject in the open folder (at most 60 s): the item context menu acts on it
//   --open     selects the item of that subject and opens it in its own window, as a double click does (NewInspector)
//   --move-folder  drags the open folder into the folder of that name (Outlook's BeforeFolderMove; a cancelled move
//              leaves it where it was)
//   --move-item    drags the selected item (none selected: the open folder's first, once there is one, at most 60 s) into
//              the folder of that name (Outlook's BeforeItemMove; a cancelled move leaves it where it was)
//   --new      makes a new item of the open folder's kind (mail, appointment, contact, task...) with that subject and saves it
//   --set      changes a field of the selected item and saves it: <property>=<value>, e.g. Subject=Hi, UnRead=false,
//              FlagStatus=olFlagMarked, Categories=Red
//   --delete   deletes the item of that subject in the open folder, as the Delete key does (into Deleted Items)
//   --offline  true: Work Offline, false: back online (the session's OnOfflineStateChange)
//   --wait     waits that many seconds before the next step
// The add-in reads its settings itself (registry InstallLocation, <install>\Profiles\<profile>.zaltavexosp, its database).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using DeployOutlookAddIn;
using Microsoft.Office.Core;
using OfficeStandIn;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0].StartsWith("--"))
            {
                Console.Error.WriteLine("usage: mono OutlookHost.exe <profile folder> [--outlook <version>] [--account <email>] [--type <Form>.<control>=<text>]... [--click <Form>.<button>]... [--file <path>] [--pick <folder>] [--press <control id> | --folder <name> | --select <subject> | --open <subject> | --move-folder <folder> | --move-item <folder> | --new <subject> | --set <property>=<value> | --delete <subject> | --offline true|false | --wait <seconds>]...");
                return 2;
            }
            var clicks = new List<string>();
            var steps = new List<KeyValuePair<string, string>>();
            string account = null;
            string file = null;
            string pick = null;
            uint version = 16;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--account")
                {
                    account = args[i + 1];
                }
                else if (args[i] == "--click" || args[i] == "--type")
                {
                    clicks.Add(args[i + 1]);
                }
                else if (args[i] == "--file")
                {
                    file = args[i + 1];
                }
                else if (args[i] == "--pick")
                {
                    pick = args[i + 1];
                }
                else if (args[i] == "--outlook")
                {
                    version = uint.Parse(args[i + 1]);
                }
                else
                {
                    steps.Add(new KeyValuePair<string, string>(args[i], args[i + 1]));
                }
            }

            Outlook.Application outlook = OutlookStandIn.CreateApplication(args[0], version);
            if (account != null)
            {
                OutlookStandIn.AddPop3Account(outlook, account, account, "Connector", "127.0.0.1", 5110, 5025);
            }
            if (pick != null)
            {
                OutlookStandIn.SetFolderPicker(outlook, itemType =>
                {
                    Console.WriteLine("pick " + pick);
                    return HostWindow.FindFolder(outlook.Session.DefaultStore.GetRootFolder(), pick);
                });
            }
            using (var window = new HostWindow(outlook, clicks, steps) { FileToOpen = file })
            {
                window.StartAddIn();
                Application.Run(window);
                // Outlook's process ends when Outlook closes, whatever threads the add-in still runs
                Environment.Exit(window.ExitCode);
                return window.ExitCode;
            }
        }
    }

    /// <summary>
    /// The explorer window: the add-in's ribbon and context-menu buttons.
    /// </summary>
    public sealed class HostWindow : Form
    {
        private static readonly XNamespace c_ui = "http://schemas.microsoft.com/office/2009/07/customui";
        private readonly Outlook.Application m_outlook;
        private readonly List<string> m_clicks;
        private readonly Queue<KeyValuePair<string, string>> m_steps;
        private readonly FlowLayoutPanel m_panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Timer m_dialogTimer = new Timer { Interval = 300 };
        private readonly Timer m_stepTimer = new Timer { Interval = 500 };
        private readonly Dictionary<Button, XElement> m_buttons = new Dictionary<Button, XElement>();
        private readonly Dictionary<Form, DateTime> m_seen = new Dictionary<Form, DateTime>();
        private readonly Dictionary<Form, int> m_answered = new Dictionary<Form, int>();
        private readonly HashSet<Form> m_clicking = new HashSet<Form>();
        private ThisAddIn m_addIn;
        private IRibbonExtensibility m_ribbon;
        private DateTime m_stepStarted = DateTime.Now;

        public HostWindow(Outlook.Application outlook, List<string> clicks, List<KeyValuePair<string, string>> steps)
        {
            m_outlook = outlook;
            m_clicks = clicks;
            m_steps = new Queue<KeyValuePair<string, string>>(steps);
            Text = "Outlook (stand-in)";
            Width = 900;
            Height = 600;
            Controls.Add(m_panel);
            CreateHandle();
            m_dialogTimer.Tick += (s, e) => AnswerDialogs();
            m_dialogTimer.Start();
            m_stepTimer.Tick += (s, e) => NextStep();
        }

        public int ExitCode { get; private set; }

        public string FileToOpen { get; set; }

        /// <summary>
        /// What VSTO does when Outlook loads the add-in, then the explorer's ribbon.
        /// </summary>
        public void StartAddIn()
        {
            m_addIn = new ThisAddIn(VstoStandIn.CreateFactory(), VstoStandIn.CreateServiceProvider(m_outlook));
            m_ribbon = VstoStandIn.Start(m_addIn);
            if (m_ribbon != null)
            {
                ShowRibbon();
            }
            m_stepStarted = DateTime.Now;
            m_stepTimer.Enabled = m_steps.Count > 0;
        }

        private void ShowRibbon()
        {
            XElement ui = XElement.Parse(m_ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            string onLoad = (string)ui.Attribute("onLoad");
            if (onLoad != null)
            {
                m_ribbon.GetType().GetMethod(onLoad, new[] { typeof(IRibbonUI) }).Invoke(m_ribbon, new object[] { OutlookStandIn.CreateRibbonUI(OnInvalidate) });
            }
            foreach (XElement element in ui.Descendants().Where(x => x.Attribute("id") != null && x.Attribute("onAction") != null))
            {
                var button = new Button { AutoSize = true, Name = (string)element.Attribute("id") };
                button.Click += (s, e) => Press(button);
                m_buttons.Add(button, element);
                m_panel.Controls.Add(button);
            }
            RefreshRibbon();
        }

        /// <summary>
        /// Labels and visibility as Office asks for them (getLabel, getVisible of the control and its group and tab).
        /// </summary>
        private void RefreshRibbon()
        {
            foreach (var pair in m_buttons)
            {
                string label = (string)pair.Value.Attribute("getLabel") != null ? Call(pair.Value, "getLabel") as string : (string)pair.Value.Attribute("label");
                pair.Key.Text = string.Format("{0}: {1}", Menu(pair.Value), string.IsNullOrEmpty(label) ? pair.Key.Name : label);
                pair.Key.Visible = IsShown(pair.Value);
            }
        }

        /// <summary>
        /// IRibbonUI.Invalidate, from any thread.
        /// </summary>
        private void OnInvalidate()
        {
            try
            {
                BeginInvoke(new Action(RefreshRibbon));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private bool IsShown(XElement element)
        {
            return element.AncestorsAndSelf().All(x => (string)x.Attribute("visible") != "false" && (x.Attribute("getVisible") == null || (bool)Call(x, "getVisible")));
        }

        private static string Menu(XElement element)
        {
            XElement menu = element.Ancestors().FirstOrDefault(x => x.Name == c_ui + "contextMenu" || x.Name == c_ui + "tab");
            return (string)menu.Attribute("idMso") ?? (string)menu.Attribute("id");
        }

        /// <summary>
        /// The context Office passes: the explorer on the ribbon, the folder, store or selection in a context menu.
        /// </summary>
        private object Context(XElement element)
        {
            return element.Ancestors(c_ui + "contextMenu").Any() ? Context(Menu(element)) : m_outlook.ActiveExplorer();
        }

        private object Context(string menu)
        {
            Outlook.Explorer explorer = m_outlook.ActiveExplorer();
            switch (menu)
            {
                case "ContextMenuFolder":
                case "Folder":
                    return explorer.CurrentFolder;
                case "ContextMenuStore":
                case "Store":
                    return m_outlook.Session.DefaultStore;
                default:
                    return explorer.Selection;
            }
        }

        /// <summary>
        /// Right-clicking an item selects it: the open folder's first when none is selected. Only a press or drag does
        /// this, not a refresh of the context menus' labels (which would change the selection by itself).
        /// </summary>
        private void RightClick()
        {
            Outlook.Explorer explorer = m_outlook.ActiveExplorer();
            if (explorer.Selection.Count == 0 && explorer.CurrentFolder.Items.Count > 0)
            {
                OutlookStandIn.Select(explorer, explorer.CurrentFolder.Items.Cast<object>().First());
            }
        }

        private object Call(XElement element, string callback)
        {
            string method = (string)element.Attribute(callback);
            IRibbonControl control = OutlookStandIn.CreateRibbonControl((string)element.Attribute("id") ?? (string)element.Attribute("idMso"), Context(element));
            return m_ribbon.GetType().GetMethod(method, new[] { typeof(IRibbonControl) }).Invoke(m_ribbon, new object[] { control });
        }

        private bool Press(Button button)
        {
            XElement element = m_buttons[button];
            if (Context(element) is Outlook.Selection)
            {
                RightClick();
            }
            if (!IsShown(element))
            {
                return false;
            }
            Console.WriteLine("press " + button.Name);
            try
            {
                Call(element, "onAction");
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("{0}: {1}", button.Name, ex.InnerException);
                ExitCode = 1;
            }
            RefreshRibbon();
            return true;
        }

        private void NextStep()
        {
            if (m_steps.Count == 0)
            {
                m_stepTimer.Stop();
                Close();
                return;
            }
            KeyValuePair<string, string> step = m_steps.Peek();
            m_stepTimer.Stop();
            bool done = true;
            if (step.Key == "--wait")
            {
                done = (DateTime.Now - m_stepStarted).TotalSeconds >= double.Parse(step.Value);
            }
            else if (step.Key == "--folder")
            {
                Outlook.MAPIFolder folder = FindFolder(m_outlook.Session.DefaultStore.GetRootFolder(), step.Value);
                if (folder != null)
                {
                    Console.WriteLine("folder " + step.Value);
                    OutlookStandIn.SwitchFolder(m_outlook.ActiveExplorer(), folder);
                    RefreshRibbon();
                }
                done = folder != null || GiveUp("no folder: " + step.Value, false);
            }
            else if (step.Key == "--select" || step.Key == "--open" || step.Key == "--delete")
            {
                Outlook.Explorer explorer = m_outlook.ActiveExplorer();
                object item = explorer.CurrentFolder.Items.Cast<object>().FirstOrDefault(x => (string)x.GetType().GetProperty("Subject").GetValue(x) == step.Value);
                if (item != null)
                {
                    Console.WriteLine("{0} {1}", step.Key.Substring(2), step.Value);
                    OutlookStandIn.Select(explorer, item);
                    if (step.Key == "--open")
                    {
                        OutlookStandIn.OpenInspector(m_outlook, item);
                    }
                    else if (step.Key == "--delete")
                    {
                        item.GetType().GetMethod("Delete").Invoke(item, null);
                        OutlookStandIn.Select(explorer);
                    }
                    RefreshRibbon();
                }
                done = item != null || GiveUp("no item: " + step.Value, false);
            }
            else if (step.Key == "--move-folder" || step.Key == "--move-item")
            {
                Outlook.MAPIFolder target = FindFolder(m_outlook.Session.DefaultStore.GetRootFolder(), step.Value);
                done = (target != null && Drag(step.Key == "--move-folder", target)) || GiveUp("no folder or item to move: " + step.Value, false);
            }
            else if (step.Key == "--new")
            {
                // a new item of the folder's kind, saved with its subject, then selected
                Console.WriteLine("new " + step.Value);
                object item = m_outlook.ActiveExplorer().CurrentFolder.Items.Add();
                Save(item, "Subject=" + step.Value);
                OutlookStandIn.Select(m_outlook.ActiveExplorer(), item);
            }
            else if (step.Key == "--set")
            {
                Outlook.Selection selection = m_outlook.ActiveExplorer().Selection;
                if (selection.Count > 0)
                {
                    Console.WriteLine("set " + step.Value);
                    Save(selection[1], step.Value);
                }
                done = selection.Count > 0 || GiveUp("nothing selected", true);
            }
            else if (step.Key == "--offline")
            {
                Console.WriteLine("offline " + step.Value);
                OutlookStandIn.SetOffline(m_outlook, bool.Parse(step.Value));
            }
            else if (step.Key == "--press" && m_ribbon == null)
            {
                done = PressCommandBarButton(step.Value) || GiveUp("not shown: " + step.Value, false);
            }
            else if (step.Key == "--press")
            {
                Button button = m_buttons.Keys.FirstOrDefault(x => x.Name == step.Value);
                done = (button != null && Press(button)) || GiveUp("not shown: " + step.Value, button == null);
            }
            if (done)
            {
                m_steps.Dequeue();
                m_stepStarted = DateTime.Now;
            }
            m_stepTimer.Start();
        }

        /// <summary>
        /// The user drags the open folder, or the selected item, onto the target folder; Outlook moves it unless a
        /// BeforeFolderMove or BeforeItemMove handler cancels. False while there is no item to drag.
        /// </summary>
        private bool Drag(bool folder, Outlook.MAPIFolder target)
        {
            Outlook.Explorer explorer = m_outlook.ActiveExplorer();
            if (!folder)
            {
                RightClick();
            }
            Outlook.Selection selection = folder ? null : explorer.Selection;
            if (selection != null && selection.Count == 0)
            {
                return false;
            }
            try
            {
                if (folder)
                {
                    Console.WriteLine("move folder {0} to {1}", explorer.CurrentFolder.Name, target.Name);
                    explorer.CurrentFolder.MoveTo(target);
                }
                else
                {
                    object item = selection[1];
                    Console.WriteLine("move item \"{0}\" to {1}", item.GetType().GetProperty("Subject").GetValue(item), target.Name);
                    item.GetType().GetMethod("Move").Invoke(item, new object[] { target });
                }
            }
            catch (Exception ex) when (ex is COMException || ex.InnerException is COMException)
            {
                Console.WriteLine("move cancelled: " + (ex.InnerException ?? ex).Message);
            }
            return true;
        }

        /// <summary>
        /// The user changes a field of an item ("<property>=<value>", an enumeration value by name) and saves it.
        /// </summary>
        private static void Save(object item, string change)
        {
            string[] field = change.Split(new[] { '=' }, 2);
            PropertyInfo property = item.GetType().GetProperty(field[0]);
            property.SetValue(item, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, field[1]) : Convert.ChangeType(field[1], property.PropertyType));
            item.GetType().GetMethod("Save").Invoke(item, null);
        }

        /// <summary>
        /// Ends a step not done: at once, or once it has waited 60 s; the host then exits with 1.
        /// </summary>
        private bool GiveUp(string message, bool now)
        {
            if (!now && (DateTime.Now - m_stepStarted).TotalSeconds <= 60)
            {
                return false;
            }
            Console.WriteLine(message);
            ExitCode = 1;
            return true;
        }

        /// <summary>
        /// Outlook without the ribbon: the button of that caption in the explorer's command bars, or, for
        /// "Folder:", "Store:" or "Item:", in the context menu Outlook shows for the open folder, the store or the selection.
        /// </summary>
        private bool PressCommandBarButton(string name)
        {
            string[] menu = name.Split(new[] { ':' }, 2);
            if (menu[0] == "Item")
            {
                RightClick();
            }
            CommandBarButton button = FindButton(m_outlook, menu.Length == 2 ? Context(menu[0]) : null, menu.Last());
            if (button == null)
            {
                return false;
            }
            Console.WriteLine("press " + name);
            button.Execute();
            return true;
        }

        /// <summary>
        /// The shown and enabled button of that caption in the context menu Outlook shows for the context (a selection,
        /// folder or store), or without a context on the explorer's command bars; null when there is none.
        /// </summary>
        public static CommandBarButton FindButton(Outlook.Application outlook, object context, string caption)
        {
            IEnumerable<CommandBar> bars = context != null ? new[] { OutlookStandIn.ShowContextMenu(outlook, context) } : outlook.ActiveExplorer().CommandBars.Cast<CommandBar>();
            return bars.SelectMany(x => Buttons(x.Controls)).FirstOrDefault(x => x.Caption == caption && x.Visible && x.Enabled);
        }

        /// <summary>
        /// The buttons of a command bar, those in its pop-ups included.
        /// </summary>
        public static IEnumerable<CommandBarButton> Buttons(CommandBarControls controls)
        {
            foreach (CommandBarControl control in controls)
            {
                IEnumerable<CommandBarButton> inner = control is CommandBarPopup popup ? Buttons(popup.Controls) : new[] { control as CommandBarButton };
                foreach (CommandBarButton button in inner.Where(x => x != null))
                {
                    yield return button;
                }
            }
        }

        /// <summary>
        /// Clicks the buttons named by --click on the forms open for a second (the user's answers); closes when the add-in quit Outlook.
        /// </summary>
        private void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible)
                {
                    // a hidden form is answered anew when shown again
                    m_seen.Remove(form);
                    continue;
                }
                if (!m_seen.ContainsKey(form))
                {
                    m_seen[form] = DateTime.Now;
                    m_answered[form] = 0;
                }
                if ((DateTime.Now - m_seen[form]).TotalSeconds < 1 || form == this || m_clicking.Contains(form))
                {
                    continue;
                }
                if (FileToOpen != null && form.GetType().Name == "DialogForm")
                {
                    Console.WriteLine("open " + FileToOpen);
                    string file = FileToOpen;
                    FileToOpen = null;
                    PickFile(form, file);
                }
                if (m_seen[form] != DateTime.MinValue)
                {
                    Console.WriteLine("dialog {0} \"{1}\"", form.GetType().Name, form.Text);
                    m_seen[form] = DateTime.MinValue;
                }
                foreach (string click in m_clicks.Where(x => x.StartsWith(form.GetType().Name + ".")).Skip(m_answered[form]))
                {
                    string[] typed = click.Substring(click.IndexOf('.') + 1).Split(new[] { '=' }, 2);
                    Control found = form.Controls.Find(typed[0], true).FirstOrDefault();
                    if (found != null && typed.Length == 2)
                    {
                        Console.WriteLine("type " + typed[0]);
                        if (found is CheckBox box)
                        {
                            box.Checked = bool.Parse(typed[1]);
                        }
                        else if (found is TabControl tabs)
                        {
                            tabs.SelectedTab = tabs.TabPages[typed[1]];
                        }
                        else
                        {
                            found.Text = typed[1];
                        }
                    }
                    else if (found is Button button && button.Visible && button.Enabled)
                    {
                        Console.WriteLine("click " + click);
                        // clicked after this tick: a dialog the click shows runs its own loop, where this timer still ticks
                        m_clicking.Add(form);
                        BeginInvoke(new Action(() =>
                        {
                            button.PerformClick();
                            m_clicking.Remove(form);
                        }));
                    }
                    else
                    {
                        break;
                    }
                    m_answered[form]++;
                    if (m_clicking.Contains(form))
                    {
                        break;
                    }
                }
            }
            if (OutlookStandIn.HasQuit(m_outlook) && Visible)
            {
                Close();
            }
        }

        /// <summary>
        /// Outlook closes: Quit, then the add-in's Shutdown; the store's folders are listed.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_dialogTimer.Stop();
            m_stepTimer.Stop();
            m_outlook.Quit();
            if (m_addIn != null)
            {
                VstoStandIn.Shutdown(m_addIn);
            }
            PrintFolders(m_outlook.Session.DefaultStore.GetRootFolder(), "");
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Picks a file in Mono's open-file dialog: the file name box, then Open.
        /// </summary>
        public static void PickFile(Form dialog, string file)
        {
            dialog.Controls.OfType<ComboBox>().First(x => x.GetType() == typeof(ComboBox) && x.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            dialog.Controls.OfType<Button>().First(x => x.Text == "Open").PerformClick();
        }

        /// <summary>
        /// The first folder of that name below the parent, depth first.
        /// </summary>
        public static Outlook.MAPIFolder FindFolder(Outlook.MAPIFolder parent, string name)
        {
            foreach (Outlook.MAPIFolder child in parent.Folders)
            {
                Outlook.MAPIFolder found = child.Name == name ? child : FindFolder(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void PrintFolders(Outlook.MAPIFolder folder, string indent)
        {
            Console.WriteLine("{0}{1} ({2})", indent, folder.Name, folder.Items.Count);
            foreach (Outlook.MAPIFolder child in folder.Folders)
            {
                PrintFolders(child, indent + "  ");
            }
        }
    }
}
