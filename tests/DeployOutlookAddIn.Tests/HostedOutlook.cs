using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// Does what examples/OutlookHost does, on the tests' UI thread (DialogThread: Mono's X11 driver lets only one thread
    /// pump messages safely): the stand-in Outlook over a profile folder, the
    /// add-in created and started as VSTO does (VstoStandIn.Start raises Startup), the ribbon from GetCustomUI and its
    /// onLoad, callbacks called by name with a stand-in IRibbonControl, and the user's answers to dialogs: a timer clicks
    /// the named button ("Form.button") of every open form of that type. Dispose quits Outlook and raises Shutdown.
    /// </summary>
    public sealed class HostedOutlook : IDisposable
    {
        /// <summary>
        /// Starting runs as one call on the dialog thread, which loads the profile, the account and
        /// the add-in together, so it gets 90 s rather than the default timeout.
        /// </summary>
        private const int StartTimeout = 90000;
        private readonly string[] m_answers;
        private readonly List<string> m_answered = new List<string>();
        /// <summary>
        /// Forms that were open before this host are kept here, so ShutDown disposes only the
        /// windows opened since.
        /// </summary>
        private readonly List<Form> m_formsBefore;
        private readonly System.Windows.Forms.Timer m_timer;
        private bool m_shutDown;

        public HostedOutlook(string profileFolder, string accountEmail, params string[] answers)
            : this(16, profileFolder, accountEmail, answers)
        {
        }

        /// <summary>
        /// As an Outlook of that major version: before 15 the add-in has command bars and context menus, no ribbon.
        /// </summary>
        public HostedOutlook(uint outlookVersion, string profileFolder, string accountEmail, params string[] answers)
        {
            m_answers = answers;
            m_formsBefore = Invoke(() => Application.OpenForms.Cast<Form>().ToList());
            m_timer = Invoke(() =>
            {
                // The timer is created on the dialog thread, so its Tick runs there too. It also
                // fires while a modal dialog pumps messages, so dialogs that block the add-in's
                // call still get answered. It checks every 200 ms.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
                return timer;
            });
            // A TimeoutException passes through unwrapped, so a hang shows as a hang and not as a
            // failed load.
            try
            {
                Invoke(() =>
                {
                    // as in a new Outlook process: VSTO's Globals hold no add-in yet
                    foreach (FieldInfo field in typeof(ThisAddIn).Assembly.GetType("DeployOutlookAddIn.Globals").GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                    {
                        // Every static field in Globals is cleared, so a ThisAddIn left from an
                        // earlier test in this process isn't seen.
                        field.SetValue(null, null);
                    }
                    Outlook = OutlookStandIn.CreateApplication(profileFolder, outlookVersion);
                    OutlookStandIn.AddPop3Account(Outlook, accountEmail, accountEmail, "Connector", "127.0.0.1", 5110, 5025);
                    AddIn = new ThisAddIn(VstoStandIn.CreateFactory(), VstoStandIn.CreateServiceProvider(Outlook));
                    Ribbon = VstoStandIn.Start(AddIn);
                    // Start gives no ribbon when the host is older than version 15. In that case
                    // no custom UI is read and no onLoad runs.
                    if (Ribbon != null)
                    {
                        CustomUI = Ribbon.GetCustomUI("Microsoft.Outlook.Explorer");
                        // The callback named by the XML's onLoad attribute is called with a ribbon
                        // UI that was created with an empty action.
                        string onLoad = Regex.Match(CustomUI, "onLoad=\"([^\"]+)\"").Groups[1].Value;
                        Ribbon.GetType().GetMethod(onLoad, new[] { typeof(IRibbonUI) }).Invoke(Ribbon, new object[] { OutlookStandIn.CreateRibbonUI(() => { }) });
                    }
                    return true;
                }, StartTimeout);
            }
            catch (Exception ex) when (!(ex is TimeoutException))
            {
                throw new InvalidOperationException("The add-in could not be loaded", ex);
            }
        }

        public Microsoft.Office.Interop.Outlook.Application Outlook { get; private set; }

        public ThisAddIn AddIn { get; private set; }

        public IRibbonExtensibility Ribbon { get; private set; }

        public string CustomUI { get; private set; }

        /// <summary>
        /// The file the user picks in the next open-file dialog.
        /// </summary>
        public string FileToOpen { get; set; }

        /// <summary>
        /// The answers given so far ("Form.button").
        /// </summary>
        public List<string> Answered
        {
            get
            {
                lock (m_answered)
                {
                    // The timer adds answers on the dialog thread while tests read from their own
                    // thread, so readers get a copy taken under the lock.
                    return new List<string>(m_answered);
                }
            }
        }

        /// <summary>
        /// Runs on the host's UI thread, where Outlook calls the add-in.
        /// </summary>
        public T Invoke<T>(Func<T> action, int timeout = DialogThread.Timeout)
        {
            return DialogThread.Instance.Invoke(action, timeout);
        }

        /// <summary>
        /// Calls a ribbon callback by name as Office does; the context is the explorer unless given.
        /// </summary>
        public object Call(string callback, string controlId, object context = null)
        {
            // GetMethod with a parameter list finds only a public instance method with exactly one
            // IRibbonControl parameter.
            return Invoke(() => Ribbon.GetType().GetMethod(callback, new[] { typeof(IRibbonControl) })
                .Invoke(Ribbon, new object[] { OutlookStandIn.CreateRibbonControl(controlId, context ?? Outlook.ActiveExplorer()) }));
        }

        /// <summary>
        /// Outlook closes: Quit, then the add-in's Shutdown.
        /// </summary>
        public void ShutDown()
        {
            // This guard makes Dispose after an explicit ShutDown do nothing, so Quit and Shutdown
            // run once.
            if (!m_shutDown)
            {
                m_shutDown = true;
                Invoke(() =>
                {
                    // Quit runs before Shutdown, as when Outlook closes. The timer is stopped
                    // before forms are disposed, so no tick clicks a form that is going away.
                    Outlook.Quit();
                    VstoStandIn.Shutdown(AddIn);
                    m_timer.Dispose();
                    // the process ends with Outlook: the add-in's windows go with it
                    foreach (Form form in Application.OpenForms.Cast<Form>().Except(m_formsBefore).ToList())
                    {
                        form.Dispose();
                    }
                    return true;
                }, 60000);
            }
        }

        public void Dispose()
        {
            ShutDown();
        }

        private void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // The file is taken once and cleared before picking, so only the next DialogForm
                // gets it.
                if (FileToOpen != null && form.GetType().Name == "DialogForm")
                {
                    string file = FileToOpen;
                    FileToOpen = null;
                    OutlookHost.HostWindow.PickFile(form, file);
                }
                // An answer matches by the form's type name plus a dot. While the form stays open,
                // the button is clicked and recorded again on every tick, so Answered can hold the
                // same answer more than once.
                foreach (string answer in m_answers.Where(x => x.StartsWith(form.GetType().Name + ".")))
                {
                    // The button name is everything after the first dot. The search includes
                    // nested controls, and a hidden or disabled button is skipped until a later
                    // tick.
                    var button = form.Controls.Find(answer.Substring(answer.IndexOf('.') + 1), true).FirstOrDefault() as Button;
                    if (button != null && button.Visible && button.Enabled)
                    {
                        lock (m_answered)
                        {
                            m_answered.Add(answer);
                        }
                        button.PerformClick();
                    }
                }
            }
        }
    }
}
