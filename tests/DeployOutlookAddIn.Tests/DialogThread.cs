using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// The UI thread the add-in's dialogs run on in these tests, as Outlook's UI thread is the add-in's: an STA thread
    /// with a message loop of its own (and a hidden control to marshal calls to it, as ThisAddIn's m_dummyControl).
    /// Forms are created, shown and driven on it as a user would drive them; every call to it waits a bounded time.
    /// </summary>
    public sealed class DialogThread
    {
        public const int Timeout = 30000;
        private static readonly object s_lock = new object();
        private static DialogThread s_instance;
        private readonly Control m_invoker;

        private DialogThread()
        {
            Control invoker = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                invoker = new Control();
                // Reading Handle creates the window on this thread, so BeginInvoke on m_invoker
                // runs here; a control without a handle can't be invoked on.
                IntPtr handle = invoker.Handle;
                // Calls posted before Application.Run starts wait in the thread's queue until the
                // loop runs them.
                ready.Set();
                Application.Run();
            });
            // WinForms dialogs need an STA thread, as on Outlook's UI thread.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread lets the test process end while Application.Run is still
            // looping.
            thread.IsBackground = true;
            thread.Name = "dialogs";
            thread.Start();
            Assert.True(ready.WaitOne(Timeout), "the dialog thread did not start");
            // invoker is set before ready.Set() on the other thread, so after WaitOne it is never
            // null.
            m_invoker = invoker;
        }

        public static DialogThread Instance
        {
            get
            {
                lock (s_lock)
                {
                    // One UI thread serves the whole test run, made on first use; the lock keeps
                    // two callers from starting two.
                    return s_instance ?? (s_instance = new DialogThread());
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread; its exceptions (failed assertions too) are thrown here.
        /// </summary>
        public T Invoke<T>(Func<T> action, int timeout = Timeout)
        {
            T result = default(T);
            Exception error = null;
            // Exceptions are caught inside the delegate, so the action's own stack trace survives
            // to be rethrown on the calling thread.
            IAsyncResult call = m_invoker.BeginInvoke(new Action(() =>
            {
                try
                {
                    result = action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }));
            // On timeout the action is still queued or running on the UI thread; only the caller
            // stops waiting.
            if (!call.AsyncWaitHandle.WaitOne(timeout))
            {
                throw new TimeoutException("The UI thread is busy; open forms: " + OpenForms());
            }
            m_invoker.EndInvoke(call);
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        /// <summary>
        /// Starts an action on the UI thread without waiting for it (a click that opens a further modal dialog).
        /// </summary>
        public Call Begin(Action action)
        {
            var call = new Call();
            // Not waited for, since an action that opens a modal dialog doesn't return until that
            // dialog closes; the test drives the dialog, then calls Call.Wait.
            m_invoker.BeginInvoke(new Action(() => call.Run(action)));
            return call;
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Polls a condition on the UI thread until it holds or the time is up.
        /// </summary>
        public bool Until(Func<bool> condition, int timeout = Timeout)
        {
            // Each poll is a separate Invoke, so the condition reads the controls on their own
            // thread.
            return Wait.Until(() => Invoke(condition), timeout);
        }

        /// <summary>
        /// Creates a form on the UI thread and shows it modally there (ShowDialog, then Dispose, as the add-in does);
        /// returns once it is on screen.
        /// </summary>
        public Dialog<TForm> ShowDialog<TForm>(Func<TForm> open) where TForm : Form
        {
            var dialog = new Dialog<TForm>(this);
            // Posted, not invoked, because ShowDialog blocks until the form closes; its modal loop
            // still runs later Invoke calls, so the test can drive the form.
            m_invoker.BeginInvoke(new Action(() => dialog.Run(open)));
            Assert.True(dialog.WaitCreated(), "the dialog was not created; open forms: " + OpenForms());
            if (dialog.Error != null)
            {
                ExceptionDispatchInfo.Capture(dialog.Error).Throw();
            }
            // A form that closes during Load never becomes Visible, so Closed also ends the wait.
            Assert.True(Until(() => dialog.Closed || dialog.Form.Visible), "the dialog was not shown; open forms: " + OpenForms());
            Assert.True(dialog.Error == null && !dialog.Closed, "the dialog closed at once: " + dialog.Error);
            return dialog;
        }

        /// <summary>
        /// Closes whatever is still open on the UI thread (a test that failed half-way).
        /// </summary>
        public void CloseAll()
        {
            Invoke(() =>
            {
                // Reverse disposes the last-opened form, the topmost modal one, first; ToList
                // copies the list because disposing a form removes it from OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated && !f.InvokeRequired).Reverse().ToList())
                {
                    form.Dispose();
                }
            });
        }

        public static string OpenForms()
        {
            try
            {
                return string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " \"" + f.Text + "\""));
            }
            catch (InvalidOperationException)
            {
                return "?";
            }
        }

        /// <summary>
        /// The control of the given name in the form (as the form's designer names it).
        /// </summary>
        public static T Find<T>(Control root, string name) where T : Control
        {
            // Searches nested containers too; the assertion wants exactly one match of the right
            // type.
            Control[] found = root.Controls.Find(name, true);
            Assert.True(found.Length == 1 && found[0] is T, string.Format("{0} has no {1} {2}", root.Name, typeof(T).Name, name));
            return (T)found[0];
        }

        /// <summary>
        /// The user clicks a button: only one that is shown and enabled.
        /// </summary>
        public static void Click(Button button)
        {
            // PerformClick does nothing on a button that can't be selected, so without this a
            // click on a hidden or disabled button would pass silently.
            Assert.True(button.CanSelect, string.Format("{0} can't be clicked (visible: {1}, enabled: {2})", button.Name, button.Visible, button.Enabled));
            button.PerformClick();
        }

        /// <summary>
        /// The user ticks or clears a check box: only one that is shown and enabled.
        /// </summary>
        public static void Check(CheckBox box, bool check)
        {
            Assert.True(box.CanSelect, string.Format("{0} can't be changed (visible: {1}, enabled: {2})", box.Name, box.Visible, box.Enabled));
            // Code can tick a disabled box where a user can't; the assertion above keeps the test
            // to what the user can do.
            box.Checked = check;
        }

        /// <summary>
        /// An action started on the UI thread by <see cref="Begin"/>.
        /// </summary>
        public sealed class Call
        {
            private readonly ManualResetEvent m_done = new ManualResetEvent(false);
            private Exception m_error;

            internal void Run(Action action)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    m_error = ex;
                }
                finally
                {
                    // Set in finally, so Wait doesn't time out when the action throws.
                    m_done.Set();
                }
            }

            /// <summary>
            /// Waits until the action is done; its exceptions are thrown here.
            /// </summary>
            public void Wait()
            {
                if (!m_done.WaitOne(Timeout))
                {
                    throw new TimeoutException("The action on the UI thread did not end; open forms: " + OpenForms());
                }
                if (m_error != null)
                {
                    ExceptionDispatchInfo.Capture(m_error).Throw();
                }
            }
        }

        /// <summary>
        /// A modal dialog on the UI thread.
        /// </summary>
        public sealed class Dialog<TForm> : IDisposable where TForm : Form
        {
            private readonly DialogThread m_thread;
            private readonly ManualResetEvent m_created = new ManualResetEvent(false);
            private readonly ManualResetEvent m_closed = new ManualResetEvent(false);

            internal Dialog(DialogThread thread)
            {
                m_thread = thread;
            }

            public TForm Form { get; private set; }

            public DialogResult Result { get; private set; }

            public Exception Error { get; private set; }

            public bool Closed
            {
                get { return m_closed.WaitOne(0); }
            }

            internal bool WaitCreated()
            {
                return m_created.WaitOne(Timeout);
            }

            internal void Run(Func<TForm> open)
            {
                try
                {
                    Form = open();
                }
                catch (Exception ex)
                {
                    Error = ex;
                    // Closed is set before created, so a caller woken by WaitCreated already sees
                    // Closed for a form that failed to open.
                    m_closed.Set();
                    m_created.Set();
                    return;
                }
                // Signalled before ShowDialog, which blocks until the form closes.
                m_created.Set();
                try
                {
                    Result = Form.ShowDialog();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
                finally
                {
                    // ShowDialog leaves a closed form undisposed, so it is disposed here.
                    Form.Dispose();
                    m_closed.Set();
                }
            }

            /// <summary>
            /// Waits until the dialog closed (ShowDialog returned).
            /// </summary>
            public bool WaitClosed(int timeout = Timeout)
            {
                bool closed = m_closed.WaitOne(timeout);
                // Asserted even when the wait timed out.
                Assert.True(Error == null, "the dialog failed: " + Error);
                return closed;
            }

            public void Dispose()
            {
                if (!Closed && Form != null)
                {
                    m_thread.Invoke(() =>
                    {
                        // The form may have closed between the Closed check and this call.
                        if (!Form.IsDisposed)
                        {
                            Form.Close();
                        }
                    });
                    // If Close didn't end the dialog within 5 seconds, for instance with another
                    // modal form open above it, everything open on the thread is disposed.
                    if (!m_closed.WaitOne(5000))
                    {
                        m_thread.CloseAll();
                        m_closed.WaitOne(5000);
                    }
                }
            }
        }
    }
}
