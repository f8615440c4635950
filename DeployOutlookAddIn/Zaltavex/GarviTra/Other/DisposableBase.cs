using System;

namespace Zaltavex.GarviTra.Other
{
	/// <summary>
	/// Base for disposable types. It holds no resources of its own; Dispose(bool) only records that
	/// disposal happened.
	/// </summary>
	public abstract class DisposableBase : IDisposable
	{
        protected bool m_isDisposed;

        #region IDisposable implementation

        /// <summary>
        ///     Implementation of the Dispose pattern (see https://msdn.microsoft.com/en-us/library/b1yfkh5e(vs.100).aspx)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Implementation of the Dispose pattern (see https://msdn.microsoft.com/en-us/library/b1yfkh5e(vs.100).aspx)
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return early. Subclasses can read m_isDisposed to skip work they have
            // already done.
            if (m_isDisposed)
            {
                return;
            }

            m_isDisposed = true;
        }

        #endregion
    }
}
