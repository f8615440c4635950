/*
 * Runs several named worker threads: each handler registered with AddWorkerThreadHandlers gets its
 * own foreground STA thread when Start runs, and Stop either sets m_abort and joins every thread
 * or aborts them all.
 */
using System.Collections.Generic;
using System.Threading;

namespace Zaltavex.GarviTra.Threads
{
	public abstract class MultiThreadBase
	{
		protected bool m_abort;
		protected string m_name;
		protected List<Thread> m_workerThreads = new List<Thread>();
		protected Dictionary<string, DoWorkerThreadHandler> m_workerThreadHandlers = new Dictionary<string, DoWorkerThreadHandler>();

		public MultiThreadBase(string name)
		{
			m_name = name;
		}

		public void AddWorkerThreadHandlers(string name, DoWorkerThreadHandler handler)
		{
			// Dictionary.Add throws on a duplicate name, so each name can be registered only once.
			m_workerThreadHandlers.Add(name, handler);
		}

		public virtual void Start()
		{
			Thread worker;
			foreach (var item in m_workerThreadHandlers)
			{
				worker = new Thread(item.Value.Invoke);
				worker.Name = string.Format("{0}", item.Key);
				worker.IsBackground = false;
				// Apartment state must be set before Start, since setting it afterwards throws.
				worker.SetApartmentState(ApartmentState.STA);
				worker.Start();
				m_workerThreads.Add(worker);

			}
		}

		public virtual void Stop()
		{
			Stop(false, null);
		}

		public virtual void Stop(bool shutdownByForce, int? milliseconds)
		{
			if (!shutdownByForce)
			{
				m_abort = true;
				foreach (Thread item in m_workerThreads)
				{
					// The timeout applies per thread, so three threads with 1000 ms can hold Stop
					// for up to three seconds.
					if (milliseconds != null)
							item.Join(milliseconds.Value);
					else
						item.Join();
				}
			}
			else
			{
				foreach (Thread item in m_workerThreads)
				{
					item.Abort();
				}
			}
		}
	}
}
