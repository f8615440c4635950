/*
 * Write buffer for batched database calls. Add collects items and calls the subclass's
 * PerformDatabaseOperation once the threshold count is reached, Flush writes whatever remains, and
 * FastAdd writes at once. Each write clears the buffer whether or not it succeeded.
 */
using System;
using System.Collections.Generic;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core.FastDatabase
{
    public abstract class FastDatabaseBase<T>
    {
        protected Database m_database;
        protected int m_threshold;
        protected List<T> m_items;
        protected bool m_destructed;

        public FastDatabaseBase(Database database, int threshold)
        {
            m_database = database;
            m_threshold = threshold;
            m_items = new List<T>();
        }

        /// <summary>
        /// With a threshold of 1 or less, each Add writes immediately. Items from a failed write
        /// are dropped, and the false result is returned.
        /// </summary>
        public bool Add(T item)
        {
            bool successed = true;
            DestructCheck();

            this.m_items.Add(item);
            if (this.m_items.Count >= m_threshold)
            {
                successed = PerformDatabaseOperation();
                this.m_items.Clear();
            }
            return successed;
        }

        public bool Flush()
        {
            bool successed = true;
            DestructCheck();

            if (this.m_items.Count > 0)
            {
                successed = PerformDatabaseOperation();
                this.m_items.Clear();
            }
            return successed;
        }

        /// <summary>
        /// Joins the shared buffer, so any items already waiting go out in the same call. A null
        /// item writes nothing and returns true.
        /// </summary>
        public bool FastAdd(T item)
        {
            bool successed = true;
            DestructCheck();

            if (item != null)
            {
                this.m_items.Add(item);
                successed = PerformDatabaseOperation();
                this.m_items.Clear();
            }
            return successed;
        }

        protected abstract bool PerformDatabaseOperation();

        /// <summary>
        /// Does not flush. Once called, every public method, including a second Destruct, throws
        /// InvalidOperationException.
        /// </summary>
        public void Destruct()
        {
            DestructCheck();
            m_destructed = true;
        }

        private void DestructCheck()
        {
            if (m_destructed)
            {
                throw new InvalidOperationException("Structure destructed");
            }
        }
    }
}
