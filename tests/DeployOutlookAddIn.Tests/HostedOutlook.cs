using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// Does what examples/OutlookHost does, on a UI thread of its own: the stand-in Outlook over a profile folder, the
    /// add-in created and started as VSTO does (VstoStandIn.Start raises Startup), the ribbon from GetCustomUI and its
    /// onLoad, callbacks called by name with a stand-in IRibbonControl, and the user's answers to dialogs: a timer clicks
    /// the named button ("Form.button") of every open form of that type. Dispose quits Outlook and raises Shutdown.
    /// </summary>
    public sealed class HostedOutlook : IDisposable
    {
        private const int StartTimeout = 90000;
        private readonly Thread m_thread;
        private readonly string[] m_answers;
        private readonly List<string> m_answered = new List<string>();
        private Control m_invoker;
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
            Exception error = null;
            var started = new ManualResetEvent(false);
            m_thread = new Thread(() =>
            {
                try
                {
                    m_invoker = new Control();
                    m_invoker.CreateControl();
                    var timer = new System.Windows.Forms.Timer { Interval = 200 };
                    timer.Tick += (s, e) => AnswerDialogs();
                    timer.Start();
                    // as in a new Outlook process: VSTO's Globals hold no add-in yet
                    foreach (FieldInfo field in typeof(ThisAddIn).Assembly.GetType("DeployOutlookAddIn.Globals").GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                    {
                        field.SetValue(null, null);
                    }
                    Outlook = OutlookStandIn.CreateApplication(profileFolder, outlookVersion);
                    OutlookStandIn.AddPop3Account(Outlook, accountEmail, accountEmail, "Connector", "127.0.0.1", 5110, 5025);
                    AddIn = new ThisAddIn(VstoStandIn.CreateFactory(), VstoStandIn.CreateServiceProvider(Outlook));
                    Ribbon = VstoStandIn.Start(AddIn);
                    if (Ribbon != null)
                    {
                        CustomUI = Ribbon.GetCustomUI("Microsoft.Outlook.Explorer");
                        string onLoad = Regex.Match(CustomUI, "onLoad=\"([^\"]+)\"").Groups[1].Value;
                        Ribbon.GetType().GetMethod(onLoad, new[] { typeof(IRibbonUI) }).Invoke(Ribbon, new object[] { OutlookStandIn.CreateRibbonUI(() => { }) });
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                started.Set();
                Application.Run();
            });
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.IsBackground = true;
            m_thread.Start();
            if (!started.WaitOne(StartTimeout))
            {
                throw new TimeoutException("The add-in did not start; open forms: " + string.Join(", ", OpenForms()));
            }
            if (error != null)
            {
                throw new InvalidOperationException("The add-in could not be loaded", error);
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
                    return new List<string>(m_answered);
                }
            }
        }

        /// <summary>
        /// Runs on the host's UI thread, where Outlook calls the add-in.
        /// </summary>
        public T Invoke<T>(Func<T> action, int timeout = 30000)
        {
            IAsyncResult call = m_invoker.BeginInvoke(action);
            if (!call.AsyncWaitHandle.WaitOne(timeout))
            {
                throw new TimeoutException("The host's UI thread is busy; open forms: " + string.Join(", ", OpenForms()));
            }
            return (T)m_invoker.EndInvoke(call);
        }

        /// <summary>
        /// Calls a ribbon callback by name as Office does; the context is the explorer unless given.
        /// </summary>
        public object Call(string callback, string controlId, object context = null)
        {
            return Invoke(() => Ribbon.GetType().GetMethod(callback, new[] { typeof(IRibbonControl) })
                .Invoke(Ribbon, new object[] { OutlookStandIn.CreateRibbonControl(controlId, context ?? Outlook.ActiveExplorer()) }));
        }

        /// <summary>
        /// Outlook closes: Quit, then the add-in's Shutdown.
        /// </summary>
        public void ShutDown()
        {
            if (!m_shutDown)
            {
                m_shutDown = true;
                Invoke(() =>
                {
                    Outlook.Quit();
                    VstoStandIn.Shutdown(AddIn);
                    Application.ExitThread();
                    return true;
                }, 60000);
                m_thread.Join(30000);
            }
        }

        public void Dispose()
        {
            if (m_invoker != null && m_thread.IsAlive)
            {
                ShutDown();
            }
        }

        private static List<string> OpenForms()
        {
            return Application.OpenForms.Cast<Form>().Select(x => x.GetType().Name).ToList();
        }

        private void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (FileToOpen != null && form.GetType().Name == "DialogForm")
                {
                    string file = FileToOpen;
                    FileToOpen = null;
                    OutlookHost.HostWindow.PickFile(form, file);
                }
                foreach (string answer in m_answers.Where(x => x.StartsWith(form.GetType().Name + ".")))
                {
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
