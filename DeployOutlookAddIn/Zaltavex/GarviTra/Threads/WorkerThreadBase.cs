/*
 * Runs one named foreground thread on DoWorkerThread; Start does nothing while a thread is held,
 * and Stop sets m_abort and joins it, or aborts it when forced, then drops it so Start can create
 * a new one.
 */
using System.Threading;

namespace Zaltavex.GarviTra.Threads
{
	public abstract class WorkerThreadBase
	{
		protected Thread m_workerThread;
		protected bool m_abort;
		protected string m_name;

		protected abstract void DoWorkerThread();

		public virtual void Start()
		{
			if (m_workerThread == null)
			{
				m_workerThread = new Thread(DoWorkerThread);
				m_workerThread.Name = m_name;
				m_workerThread.IsBackground = false;
				m_workerThread.Start();
			}
		}

		public virtual void Stop()
		{
			Stop(false, null);
		}

		public virtual void Stop(bool shutdownByForce, int? milliseconds)
		{
			if (m_workerThread != null)
			{
				if (!shutdownByForce)
				{
					m_abort = true;
					// A timed join may return while the thread is still running.
					if (milliseconds != null)
						m_workerThread.Join(milliseconds.Value);
					else
						m_workerThread.Join();
				}
				else
				{
					m_workerThread.Abort();
				}
				m_workerThread = null;
			}
		}
	}
}
