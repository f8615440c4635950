/*
 * Tests three queue types: a WorkerThreadBase subclass that drains a ThreadSafeQueue on its own
 * thread, a queue whose priority items come out first, and a per-folder queue that serves nothing
 * while sealed.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;
using Zaltavex.GarviTra.Threads;

namespace DeployOutlookAddIn.Tests
{
    public class ThreadsTests
    {
        private class Worker : WorkerThreadBase
        {
            public readonly List<string> Done = new List<string>();
            private readonly ThreadSafeQueue<string> m_queue;
            private readonly AutoResetEvent m_signal = new AutoResetEvent(false);

            public Worker(ThreadSafeQueue<string> queue)
            {
                m_name = "TestWorker";
                m_queue = queue;
                // Whenever the queue raises NewItemAdded, the waiting loop below wakes at once
                // instead of after its 50 ms timeout.
                m_queue.NewItemAdded += (sender, args) => m_signal.Set();
            }

            protected override void DoWorkerThread()
            {
                // Because WaitOne times out after 50 ms, m_abort is re-checked at least that often
                // even if nothing is added.
                while (!m_abort)
                {
                    string item;
                    // A null from Dequeue ends the inner loop, so each pass takes every queued
                    // item before waiting again.
                    while ((item = m_queue.Dequeue()) != null)
                    {
                        // Done is shared with the test thread, which polls its Count.
                        lock (Done)
                        {
                            Done.Add(item);
                        }
                    }
                    m_signal.WaitOne(50);
                }
            }
        }

        [Fact]
        public void WorkerThreadTakesQueuedItemsAndStops()
        {
            var queue = new ThreadSafeQueue<string>();
            var worker = new Worker(queue);
            worker.Start();
            queue.Enqueue("a");
            queue.Enqueue("b");
            // Polls at most 100 times 20 ms, about two seconds, and stops early once both items
            // are taken.
            for (int i = 0; i < 100 && worker.Done.Count < 2; i++)
            {
                Thread.Sleep(20);
            }
            worker.Stop(false, 5000);

            Assert.Equal(new[] { "a", "b" }, worker.Done);
            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void PriorityItemsLeaveFirst()
        {
            var queue = new MultiTypeThreadSafeQueue<string>();
            queue.Enqueue("normal");
            queue.EnqueuePriority("urgent");
            Assert.Equal("urgent", queue.Dequeue());
            Assert.Equal("normal", queue.Dequeue());
            Assert.Null(queue.Dequeue());
        }

        [Fact]
        public void FolderQueueServesCurrentFolderAndNothingWhileSealed()
        {
            var queue = new FolderBasedQueue<string>();
            queue.Enqueue("inbox", "i1");
            queue.Enqueue("sent", "s1");
            queue.EnqueuePriority("sent", "s0");
            queue.SetFolder("sent");
            queue.Seal();
            // While sealed, Dequeue gives null even though items wait.
            Assert.Null(queue.Dequeue());
            queue.Unseal();
            // In the current folder "sent", the priority item s0 leaves before s1; i1 from "inbox"
            // comes only after "sent" is empty.
            Assert.Equal("s0", queue.Dequeue());
            Assert.Equal("s1", queue.Dequeue());
            Assert.Equal("i1", queue.Dequeue());
        }
    }
}
