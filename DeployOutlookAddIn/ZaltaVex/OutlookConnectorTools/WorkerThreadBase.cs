using System.Threading;

namespace ZaltaVex.OutlookConnectorTools
{
    /// <summary>
    /// Base threading class.
    /// </summary>
    public abstract class WorkerThreadBase
    {
        /// <summary>
        /// Threaded worker.
        /// </summary>
        protected Thread m_workerThread;

        /// <summary>
        /// Abortion flag.
        /// </summary>
        protected bool m_abort;

        /// <summary>
        /// Thread name information.
        /// </summary>
        protected string m_name;
         
        /// <summary>
        /// Worker thread logic.
        /// </summary>
        protected abstract void DoWorkerThread();

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public virtual void Start()
        {
            // Calling Start again does nothing while a thread is held. Only after Stop clears the
            // reference does Start create a new thread.
            if (m_workerThread == null)
            {
                m_workerThread = new Thread(DoWorkerThread);
                m_workerThread.Name = m_name;

                // Make sure thread does not run in background
                m_workerThread.IsBackground = false;

                m_workerThread.Start();
            }
        }

        /// <summary>
        /// Abort the thread gracefuly.
        /// </summary>
        public virtual void Stop()
        {
            Stop(false, null);
        }

        /// <summary>
        /// Abort a thread.
        /// </summary>
        /// <param name="shutdownByForce">Specify if forcefull thread abort should be used when killing a thread</param>
        /// <param name="milliseconds">Specify the number of milliseconds after which the thread will be killed. For infinite wait use -1.</param>
        public virtual void Stop(bool shutdownByForce, int? milliseconds)
        {
            // shut down worker thread
            if (m_workerThread != null)
            {
                if( !shutdownByForce )
                {
                    // A graceful stop only sets the flag. The thread ends only when DoWorkerThread
                    // reads it and returns.
                    m_abort = true;
                    //if time of the wait is specified, use it
                    if (milliseconds.HasValue )
                    {
                        // If the timeout elapses, Join returns false and the thread keeps running,
                        // but the reference is dropped regardless.
                        m_workerThread.Join(milliseconds.Value);
                    }
                    //otherwise wait indefinitely
                    else
                    {
                        m_workerThread.Join();
                    }
                }
                else
                {
                    // A forced stop ignores milliseconds and does not wait for the thread to
                    // finish.
                    m_workerThread.Abort();
                }

                m_workerThread = null;
            }
        }
    }
}
