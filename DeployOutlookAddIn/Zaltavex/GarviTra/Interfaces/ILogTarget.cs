using System;

namespace Zaltavex.GarviTra.Interfaces
{
    /// <summary>
    /// Target of the logger (file or memory).
    /// </summary>
    public interface ILogTarget : IDisposable
    {
        /// <summary>
        /// Open the target.
        /// </summary>
        void Open();

        /// <summary>
        /// Close the target.
        /// </summary>
        void Close();

        /// <summary>
        /// Write one log line.
        /// </summary>
        /// <param name="message">Message to log</param>
        void WriteLog(string message);
    }
}
