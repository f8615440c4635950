/*
 * Singleton that forwards installer messages to the shared logger. Write logs at normal priority,
 * and WriteException passes the message and exception through unchanged.
 */
using System;
using Zaltavex.GarviTra.Log;

namespace Setup.Core
{
    /// <summary>
    /// Installer log; writes through the GarviTra logger
    /// </summary>
    public class Log
    {
        private Log()
        {
        }

        public static Log Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        public void Write(string message)
        {
            Logger.Instance.WriteLog(LogLevel.NormalPriority, message);
        }

        public void WriteException(string message, Exception exception)
        {
            Logger.Instance.WriteException(message, exception);
        }

        /// <summary>
        /// The empty static constructor makes the instance get created on the first Instance
        /// access, not earlier.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly Log instance = new Log();
        }
    }
}
