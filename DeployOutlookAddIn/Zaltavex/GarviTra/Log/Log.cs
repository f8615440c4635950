/*
 * Static logging front end that passes each message straight to the shared Setup.Core.Log
 * instance; the overload taking a LogLevel drops the level and writes the bare message.
 */
using System;
using System.Threading;

namespace Zaltavex.GarviTra.Log
{
    public class Logger
    {
        public static void Write(string msg)
        {
            Setup.Core.Log.Instance.Write(msg);
        }

        public static void WriteEx(string msg, Exception ex)
        {
            Setup.Core.Log.Instance.WriteException(msg, ex);
        }

        public static void Write(LogLevel level, string msg)
        {
            Setup.Core.Log.Instance.Write(msg);
        }

        /// <summary>
        /// Builds "[time][#thread name] message" from the current UTC long time string and the
        /// current thread's name; threadTime is empty, so nothing appears between the two bracket
        /// groups.
        /// </summary>
        private string DecorateLog(string message)
        {
            String currentTime = DateTime.UtcNow.ToLongTimeString();
            String threadTime = "";
            return "[" + currentTime + "]" + threadTime + "[#" + Thread.CurrentThread.Name + "] " + message;
        }
    }


}
