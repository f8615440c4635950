/*
 * Runs one operation on a worker thread and then notifies subscribers. Subclasses implement
 * DoOperation, setting m_eventArgs and m_isValid. The sealed DoWorkerThread calls DoOperation and
 * then raises OperationCompleted with whatever m_eventArgs holds, which is null if the subclass
 * never set it. Adding and removing handlers and raising the event all use one lock object.
 */
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.GarviTra.Threads;

namespace Zaltavex.OutlookConnectorCore.Core.Operations.Base
{
  public abstract class ThreadOperationBase : WorkerThreadBase
  {
    public delegate void ThreadOperationCompletedEventHandler(object sender, ThreadOperationCompletedEventArgs e);

    public event ThreadOperationCompletedEventHandler OperationCompleted
    {
      add
      {
        lock (Locker)
        {
          m_operationCompleted += value;
        }
      }
      remove
      {
        lock (Locker)
        {
          m_operationCompleted -= value;
        }
      }
    }

    protected bool m_isValid;
    protected ThreadOperationCompletedEventArgs m_eventArgs;

    private readonly object m_locker = new object();
    private ThreadOperationCompletedEventHandler m_operationCompleted;

    protected object Locker
    {
      get
      {
        return m_locker;
      }
    }

    /// <summary>
    /// Reads m_isValid without the lock, so the value means something only after DoOperation has
    /// finished.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return m_isValid;
      }
    }

    protected abstract void DoOperation();

    private void OnThreadOperationCompleted(ThreadOperationCompletedEventArgs e)
    {
      ThreadOperationCompletedEventHandler handler;
      // The delegate is copied under the lock and invoked outside it. Delegates are immutable, so
      // the copy is a stable snapshot, and threads adding or removing handlers are not blocked
      // while handlers run.
      lock (m_locker)
      {
        handler = m_operationCompleted;
      }
      if (handler != null)
      {
        handler(this, e);
      }
    }

    protected sealed override void DoWorkerThread()
    {
      DoOperation();
      OnThreadOperationCompleted(m_eventArgs);
    }
  }
}
