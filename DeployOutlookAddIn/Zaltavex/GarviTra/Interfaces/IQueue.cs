using Zaltavex.GarviTra.Threads;

namespace Zaltavex.GarviTra.Interfaces
{
    /// <summary>
    /// Queue of requests shared by the worker threads.
    /// </summary>
    public interface IQueue<T> where T : class
    {
        /// <summary>
        /// Raised when a new item is added.
        /// </summary>
        event QueueEventDelegate NewItemAdded;

        bool IsEmpty { get; }

        int Count { get; }

        void Enqueue(T request);

        /// <summary>
        /// Counterpart of Enqueue; what Dequeue returns on an empty queue is left to the
        /// implementation.
        /// </summary>
        T Dequeue();

        void Clear();
    }
}
