using System;
using System.Diagnostics;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.GarviTra.Other
{
    /// <summary>
    /// Logs elapsed time between points, tagged with the timer name and a running counter that is
    /// never reset.
    /// </summary>
    public class PerformanceTimer
    {
        /// <summary>
        /// The actual datetime
        /// </summary>
        private DateTime m_now;

        /// <summary>
        /// This datetime has been saved
        /// </summary>
        private DateTime m_saved;

        /// <summary>
        /// Performance timer Name
        /// </summary>
        private string m_name;

        /// <summary>
        /// Counter for logger
        /// </summary>
        private int m_counter;

        /// <summary>
        /// Initialise new time performance object
        /// </summary>
        /// <param name="name">Name of the object</param>
        public PerformanceTimer(string name)
        {
            m_name = name;
            Reset();
        }

        /// <summary>
        /// Debug reset
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugReset()
        {
            Reset();
        }

        /// <summary>
        /// Reset saved an now datetime.
        /// </summary>
        public void Reset()
        {
            // Both reference points are set to the same instant.
            m_now = DateTime.Now;
            m_saved = m_now;
        }

        /// <summary>
        /// Save now for 
        /// </summary>
        public void Save()
        {
            m_saved = DateTime.Now;
        }
        /// <summary>
        /// Print performance log from saved date
        /// </summary>
        /// <param name="text">Descriptive text</param>
        public void Recall(string text)
        {
            // Measures from the last Save without resetting, so repeated calls give growing
            // totals.
            DoPerformanceLog(text, m_saved, false); 
        }

        /// <summary>
        /// Debug do performance
        /// </summary>
        /// <param name="text">Descriptive text to log</param>
        [Conditional("DEBUG")]
        public void DebugDoPerformanceLog(string text)
        {
            DoPerformanceLog(text);
        }
        
        /// <summary>
        /// Print performance log from actual date
        /// </summary>
        /// <param name="text">Descriptive text</param>
        public void DoPerformanceLog(string text)
        {
            // Measures from the last Reset, then resets. That reset also overwrites the Save
            // point.
            DoPerformanceLog(text, m_now, true);
        }

        /// <summary>
        /// Print performance log from specific date
        /// </summary>
        /// <param name="text">Descriptive text</param>
        /// <param name="startTime">Start time</param>
        /// <param name="reset">Reset once ellapsed</param>
        private void DoPerformanceLog(string text, DateTime startTime, bool reset)
        {
            DateTime end = DateTime.Now;
            // The counter is incremented before it is written, so the first line shows 1. Example:
            // "[PERFORMANCE] <Load> parsed (1), [00:00:01.2500000]".
            Logger.Instance.WriteLog(LogLevel.InformPriority, string.Format("[PERFORMANCE] <{0}> {1} ({2}), [{3}]", m_name, text, ++m_counter, end - startTime));

            if (reset)
            {
                Reset();
            }
        }
    }
}
