using System.Threading;

namespace Zaltavex.GarviTra.Threads
{
	/// <summary>
	/// Base class for thread that can be aborted. basically sets m_abort flag and waits for thread to join, until it exit or is forced to stop
	/// </summary>
	public abstract class AbortableBase
	{
		Thread m_workerThread;
		string m_name;
		/// <summary>
		/// Join timeout per attempt in ms: 5*60*1000 = 300000. Stop can block for up to
		/// attemptsTillAbort times 5 minutes.
		/// </summary>
		int c_maxWaitTime = (5 * 60 * 1000); //5 minutes wait time per one attempt

		int m_attemptsTillAbort;
		/// <summary>
		/// Abort flag, should be checked in inital method
		/// </summary>
		protected bool m_abort;

		/// <summary>
		/// Method to be called as starting point of worker thread
		/// </summary>
		protected abstract void WorkerThread(object initObject);

		/// <summary>
		/// Returns true if worker was started and thread still exist
		/// </summary>
		public bool IsStarted
		{
			get
			{
				return (m_workerThread != null);
			}
		}

		/// <summary>
		/// Constructor of class
		/// </summary>
		/// <param name="name">Thread name</param>
		/// <param name="attemptsTillAbort">number of attempts till abort is forced</param>
		public AbortableBase(string name, int attemptsTillAbort)
		{
			m_name = name;
			m_attemptsTillAbort = attemptsTillAbort;
		}

		/// <summary>
		/// Starts thread with no data passed
		/// </summary>
		public virtual void Start()
		{
			Start(null);
		}

		/// <summary>
		/// Start thread with data
		/// </summary>
		/// <param name="initObject">can be any type of class</param>
		public virtual void Start(object initObject)
		{
			// Start does not check IsStarted. Calling it again replaces the reference that Stop
			// works on.
			m_workerThread = new Thread(WorkerThread);
			m_workerThread.Name = m_name;
			m_workerThread.Start(initObject);
		}

		/// <summary>
		/// Stop worker thread. Sets abort flag, waits for the thread to exit and aborts it after the given number of attempts
		/// </summary>
		public virtual void Stop()
	{
			// This only asks the worker to stop; WorkerThread must poll m_abort to exit on its
			// own.
			m_abort = true;
			int attempts = 0;
			// Stop must follow Start, because m_workerThread is dereferenced here.
			while (m_workerThread.IsAlive && attempts < m_attemptsTillAbort)
			{
				m_workerThread.Join(c_maxWaitTime);
				attempts++;
			}
			// Abort happens only once every attempt is used up and the thread is still alive. With
			// 0 attempts a live thread is aborted at once.
			if (m_workerThread.IsAlive && attempts == m_attemptsTillAbort)
				m_workerThread.Abort();

			m_workerThread = null;
	}
}
}
