using System;

namespace ZaltaVex.OutlookConnectorTools.Threads
{
    /// <summary>
    /// Thread helpers.
    /// </summary>
    public static class ThreadTools
    {
        /// <summary>
        /// Gets the operating system id of the current thread.
        /// </summary>
        public static int GetCurrentThreadId()
        {
#pragma warning disable 618
            // Returns the native OS thread id, which differs from ManagedThreadId; warning 618
            // marks this API as obsolete.
            return AppDomain.GetCurrentThreadId();
#pragma warning restore 618
        }
    }
}
