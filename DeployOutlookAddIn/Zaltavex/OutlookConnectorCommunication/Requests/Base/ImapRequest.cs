/*
 * Abstract base for IMAP requests that tracks request status and error details and counts
 * completed item batches. Subclasses fill m_itemsBatches, advance m_completedBatches and implement
 * ReportItemIsCompleted. IsCompleted compares the counter against the batch count. ItemCompleted
 * and RequestCompleted subscriptions are stored in protected delegate fields guarded by
 * m_handlerLocker. The On methods take a snapshot under that lock and invoke it outside the lock.
 * Dispose drops all subscribers, so no events reach them afterwards.
 */
using Zaltavex.OutlookConnectorCommunication.Requests.Batches;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorObjects.Objects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Zaltavex.OutlookConnectorCommunication.Requests.Base
{
    public abstract class ImapRequest : IDisposable
    {
        #region Constants

        #endregion

        #region Declarations
        public enum ErrorType
        {
            None,
            UnableToConnect,
            UnableToAuthenticate,
            NetworkInterrupted,
            ExecutionError,
            LastErrorCode
        }

        /// <summary>
        /// Every request starts InProgress in the constructor; subclasses move it to Failed or
        /// Passed.
        /// </summary>
        public enum ReuqestStatus
        {
            InProgress,
            Failed,
            Passed
        }

        /// <summary>
        /// Protected so subclasses can read the delegates; writes from outside the event accessors
        /// should take HandlerLocker.
        /// </summary>
        protected ErrorOccuredHandler m_errorOccured;
        protected RequestCompletedHandler m_requestCompleted;
        protected ItemCompletedHandler m_itemCompleted;

        public ReuqestStatus RequestStatus { get; protected set; }
        public ErrorType RequestErrorType { get; protected set; }
        public int LastErrorCode { get; protected set; }

        /// <summary>
        /// Two locks keep subscriber changes apart from subclass state: this one guards the
        /// delegates, and m_locker is exposed through Locker for subclasses.
        /// </summary>
        private readonly object m_handlerLocker = new object();
        private readonly object m_locker = new object();

        /// <summary>
        /// Batches making up the request; their count is the target for m_completedBatches.
        /// </summary>
        protected List<ItemBatch> m_itemsBatches = new List<ItemBatch>();
        protected bool m_isDisposed = false;
        protected bool m_isPrioritized = false;

        protected int m_completedBatches = 0;

        /// <summary>
        /// Within this class and its subclasses, the name Task resolves to this nested type rather
        /// than the imported System.Threading.Tasks.Task.
        /// </summary>
        public abstract class Task
        {
            public Task()
            {
            }
        }
        #endregion

        #region Initialization

        public ImapRequest()
        {
            RequestStatus = ReuqestStatus.InProgress;
        }

        #endregion

        #region Properties
        public bool IsPrioritized
        {
            get
            {
                return m_isPrioritized;
            }
            protected set
            {
                m_isPrioritized = value;
            }
        }

        /// <summary>
        /// Read without a lock; a request with no batches reports completed at once (0 == 0).
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return this.m_completedBatches == m_itemsBatches.Count;
            }
        }
        #endregion

        #region Events
        public event RequestCompletedHandler RequestCompleted
        {
            add
            {
                lock (m_handlerLocker)
                {
                    m_requestCompleted += value;
                }
            }
            remove
            {
                lock (m_handlerLocker)
                {
                    m_requestCompleted -= value;
                }
            }
        }

        public event ItemCompletedHandler ItemCompleted
        {
            add
            {
                lock (m_handlerLocker)
                {
                    m_itemCompleted += value;
                }
            }
            remove
            {
                lock (m_handlerLocker)
                {
                    m_itemCompleted -= value;
                }
            }
        }
        #endregion

        #region Methods

        #region Internal
        protected object Locker
        {
            get
            {
                return m_locker;
            }
        }

        protected object HandlerLocker
        {
            get
            {
                return m_handlerLocker;
            }
        }

        /// <summary>
        /// Subclasses record a finished task here, typically advancing batch progress and raising
        /// the events.
        /// </summary>
        public abstract void ReportItemIsCompleted(Task task);
        #endregion

        protected virtual void OnItemCompleted(ItemCompletedEventArgs e)
        {
            ItemCompletedHandler handler;
            lock (m_handlerLocker)
            {
                handler = m_itemCompleted;
            }
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnRequestCompleted(RequestCompletedEventArgs e)
        {
            RequestCompletedHandler handler;
            lock (m_handlerLocker)
            {
                handler = m_requestCompleted;
            }
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Standard dispose pattern; Dispose(bool) guards against repeated calls with m_isDisposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    // Clearing the delegates detaches all subscribers, so later On calls find null
                    // and raise nothing.
                    m_itemCompleted = null;
                    m_requestCompleted = null;
                }
                m_isDisposed = true;
            }
        }
        #endregion
    }
}
