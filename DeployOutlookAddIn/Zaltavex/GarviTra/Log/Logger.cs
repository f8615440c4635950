using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Zaltavex.GarviTra.Interfaces;
using ZaltaVex.OutlookConnectorTools.Threads;

namespace Zaltavex.GarviTra.Log
{
    /// <summary>
    /// Static logger class.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Determine if the logs should rotate
        /// </summary>
        public bool Rotate { get; set; } = true;

        /// <summary>
        /// Determine if the log should identify the thread id.
        /// </summary>
        public bool LogThreadId { get; set; } = true;

        /// <summary>
        /// Determine if the log should trim to 2000 chars.
        /// </summary>
        public bool TrimMessage { get; set; } = true;

        /// <summary>
        /// Logger constructor
        /// </summary>
        private Logger()
        {
        }
        
        /// <summary>
        /// Logger instance
        /// </summary>
        public static Logger Instance => Nested.instance;


        /// <summary>
        /// Determnie if the log is enabled.
        /// </summary>
        public bool Enabled
        {
            // Monitor locks are reentrant, so WriteLog can read Enabled while already holding
            // m_locker.
            get
            {
                lock (m_locker)
                {
                    return m_enabled;
                }
            }
            set
            {
                lock (m_locker)
                {
                    m_enabled = value;
                }
            }
        }

        /// <summary>
        /// Determine if the logs should rotate bu size in bytes.
        /// </summary>
        public long RotateBySize { get; set; }

        /// <summary>
        /// Determine if the log should log the priority of the logs.
        /// </summary>
        public bool LogPriority { get; set; }

        /// <summary>
        /// Write a simple log message
        /// </summary>
        /// <param name="msg"></param>
        public static void Write(string msg)
        {
            Instance.WriteLog(msg);
        }

        /// <summary>
        /// Write detailed exception log messsage.
        /// </summary>
        /// <param name="msg">Descriptive message</param>
        /// <param name="ex">Exception catched</param>
        public static void WriteEx(string msg, Exception ex)
        {
            Instance.WriteException(msg, ex);
        }

        /// <summary>
        /// Write leveled log
        /// </summary>
        /// <param name="level">Level of the log</param>
        /// <param name="msg">Descriptive message.</param>
        public static void Write(LogLevel level, string msg)
        {
            Instance.WriteLog(level, msg);
        }

        /// <summary>
        /// Set the loglevel
        /// </summary>
        /// <param name="level">The log level to be set</param>
        public void SetLogLevel(LogLevel level)
        {
            m_logLevel = level;
        }

        /// <summary>
        /// Create log instance
        /// </summary>
        /// <param name="fullPath">Full path to log</param>
        /// <param name="fileName">Logfile name</param>
        public void CreateLog(string fullPath, string fileName)
        {
            lock (m_locker)
            {
                // Size rotation is set up on the first CreateLog only. The given name becomes the
                // template, so "app.log" turns into "00001.app.log". RotateBySize must be set
                // before this first call.
                if (RotateBySize > 0 && string.IsNullOrEmpty(m_fileNameTemplate))
                {
                    m_fileNameTemplate = fileName;
                    m_logFileNum = 1;
                    fileName = "00001." + fileName;
                }

                // Lines buffered in a MemoryLog before a file was chosen are copied into the new
                // file; the memory log is then disposed.
                var memLog = m_log as MemoryLog;
                // Path and name are kept for RestartLog and CleanLog.
                m_log = new FileLog(m_fullPath = fullPath, m_fileName = fileName);

                if (memLog != null)
                {
                    memLog.CopyTo(m_log);
                    memLog.Dispose();
                }
            }
        }

        /// <summary>
        /// Enables the logger to store messages in memory. This logs may be don't presist in case of power failure.
        /// </summary>
        public void CreateMemoryLog()
        {
            lock (m_locker)
            {
                m_log = new MemoryLog();
            }
        }

        /// <summary>
        /// Create log instance
        /// </summary>
        /// <param name="fullPath">Full path to the log.</param>
        public void CreateLog(string fullPath)
        {
            CreateLog(fullPath, LogNamesRepository.GetDateFileName());
        }

        /// <summary>
        /// Restart the log
        /// </summary>
        public void RestartLog()
        {
            lock (m_locker)
            {
                // A MemoryLog is never restarted; its buffer stays until CreateLog replaces it.
                if (m_log != null && !(m_log is MemoryLog))
                {
                    m_log.Close();
                    m_log.Dispose();
                    // Size rotation starts counting again for the new file.
                    m_writtenSize = 0;

                    string fileName;
                    if (RotateBySize <= 0)
                    {
                        fileName = LogNamesRepository.GetDateFileName();
                    }
                    else
                    {
                        // The number is incremented before use: after "00001.app.log" comes
                        // "00002.app.log". Five-digit padding widens past 99999.
                        fileName = string.Format("{0:00000}.{1}", ++m_logFileNum, m_fileNameTemplate);
                    }

                    // Re-enters m_locker on the same thread; this is allowed because Monitor is
                    // reentrant.
                    CreateLog(m_fullPath, fileName);
                }
            }
        }

        /// <summary>
        /// Close and delete log. The file will be close and deleted, new file will be created.
        /// </summary>
        /// <returns>True if the log was cleaned, false othervise.</returns>
        public bool CleanLog()
        {
            lock (m_locker)
            {
                try
                {
                    if (m_log != null)
                    {
                        // Closed and disposed before the delete so the file handle is released.
                        m_log.Close();
                        m_log.Dispose();
                        File.Delete(Path.Combine(m_fullPath, m_fileName));
                        CreateLog(m_fullPath, m_fileName);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    WriteEx("Failed to clean logs", ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Delete old logs from logging directory. 
        /// </summary>
        /// <param name="days">Preserved days</param>
        public void DeleteLogs(int days)
        {
           // Counterpart of LogPacker's filter. With days 7, a log file created 7.5 days ago is
           // deleted. A failing file is logged and the loop goes on.
           try
           {
               var files = Directory.GetFiles(m_fullPath);
               var now = DateTime.Now;

               foreach (var item in files)
               {

                   if (LogNamesRepository.IsLogFileName(Path.GetFileName(item)))
                   {
                       var lastModification = File.GetCreationTime(item);
                       if ((now - lastModification).TotalDays > days)
                       {
                           try
                           {
                               File.Delete(item);
                           }
                           catch (Exception ex)
                           {
                               WriteEx(string.Format("Failed to delete log file {0}",item), ex);
                           }
                       }
                   }
               }
           }
           catch (Exception ex)
           {
               WriteEx("Failed to delete log files", ex);
           }
        }

        /// <summary>
        /// Get log entry counter in format.
        /// </summary>
        /// <returns>Return log entry counter</returns>
        public string GetCounter()
        {
            lock (m_locker)
            {
                // Eight hex digits: a counter of 255 gives "000000FF". In the default unchecked
                // context it wraps after int.MaxValue, and the next value prints as "80000000".
                return string.Format("{0:X8}", m_logEntryCounter++);
            }
        }

        /// <summary>
        /// Log operation with normal prioritybin format <suject>[id] message
        /// </summary>
        /// <param name="publisher">Publisher of the log.</param>
        /// <param name="counter">Counter</param>
        /// <param name="message">Message to log</param>
        public void WriteLog(string publisher, string counter, string message)
        {
            WriteLog(LogLevel.NormalPriority, publisher, counter, message);
        }

        /// <summary>
        /// Write Log
        /// </summary>
        public void WriteLog(string message)
        {
            WriteLog(LogLevel.NormalPriority, message);
        }

        public void WriteException(string desc, Exception exp)
        {
            // Only one level is unwrapped. When there is an inner exception, the outer message and
            // stack are not written.
            var innerException = exp.InnerException ?? exp;
            WriteLog(LogLevel.Error, "Exception in " + desc + " " + innerException.Message + " " + innerException.StackTrace);
        }


        /// <summary>
        /// Log operation with specified priority in format \n<date> [id] message
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="publisher">Publisher of the log.</param>
        /// <param name="counter">Counter</param>
        /// <param name="message">Message to log</param>
        public void WriteLog(LogLevel level, string publisher, string counter, string message)
        {
            lock (m_locker)
            {
                if (Enabled)
                {
                    // Date rotation applies only when size rotation is off. It starts a new file
                    // as soon as today's date name differs from the current one.
                    if (Rotate && RotateBySize <= 0 && m_fileName != LogNamesRepository.GetDateFileName())
                    {
                        RestartLog();
                    }

                    // Size is checked before writing, so a file can pass the limit by one message.
                    // Example: a limit of 1000 with 990 written and a 200-character line gives
                    // 1190; the next write rotates.
                    if (RotateBySize > 0 && m_writtenSize >= RotateBySize)
                    {
                        RestartLog();
                    }
                
                    if ((int) level >= (int) m_logLevel && m_log != null)
                    {
                        // Gives "[counter] <publisher> (level) message"; with LogPriority off the
                        // brackets stay empty, as "() ".
                        var decoratedMessage = DecorateLog("[" + counter + "] <" + publisher + "> " + "(" +
                                               (LogPriority ? string.Format("{0}", level) : "") + ") " + message);
                        m_log.WriteLog(decoratedMessage);
                        // Counts characters, not encoded bytes.
                        m_writtenSize += decoratedMessage.Length;
                    }
                }
            }
        }       

        /// <summary>
        /// Write Byte Log
        /// </summary>
        public void WriteByteLog(string fileName, byte[] array)
        {
            lock (m_locker)
            {
                if (Enabled)
                {
                    var filePath = Path.Combine(m_fullPath, fileName);
                    // File.Create overwrites any file of the same name in the log directory.
                    using (var stream = File.Create(filePath))
                    {
                        if (stream != null)
                        {
                            stream.Write(array, 0, array.Length);
                            stream.Close();
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Log operation with specified priority in format \n<date> [id] message
        /// </summary>
        /// <param name="level">Level of the log.</param>
        /// <param name="message">Message to log</param>
        public void WriteLog(LogLevel level, string message)
        {
            lock (m_locker)
            {
                // This overload neither rotates nor adds to m_writtenSize; only the publisher
                // overload does.
                if (Enabled && (int) level >= (int) m_logLevel && m_log != null)
                {
                    m_log.WriteLog(DecorateLog(message));
                }
            }
        }

        /// <summary>
        /// Close Logger
        /// </summary>
        public void Close()
        {
            if (m_log != null)
            {
                m_log.Close();
            }
        }

        /// <summary>
        /// Open Logger
        /// </summary>
        public void Open()
        {
            if (m_log != null)
            {
                m_log.Open();
            }
        }

        /// <summary>
        /// Decorate the log with unix timestamp and current thread identification
        /// </summary>
        /// <param name="message">Log message</param>
        /// <returns>Returns a decorated logmessage</returns>
        private string DecorateLog(string message)
        {
	        // The timestamp comes from LogNamesRepository while rotating, otherwise it is UTC in
	        // "yyyy-MM-dd HH:mm:ss".
	        var timeStamp = Rotate ? LogNamesRepository.GetTimeStamp() : DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
	        // Logs both the managed thread id and the operating-system thread id.
	        var managedThreadId = LogThreadId ? String.Format("[MID:#{0},TID:#{1}]", Thread.CurrentThread.ManagedThreadId, ThreadTools.GetCurrentThreadId()) : "";
            
	        const int logMessageMaxLengh = 2000;
            if (TrimMessage)
            {
                if (message.Length > logMessageMaxLengh)
                {
                    // Only the message is cut to 2000 characters; timestamp and thread prefixes
                    // are added after, so a full line can be longer.
                    message = message.Substring(0, logMessageMaxLengh);
                }
            }
            
	        // An unnamed thread gives "[#]".
	        return "[" + timeStamp + "]" + managedThreadId + "[#" + Thread.CurrentThread.Name + "] " + message;
        }


        /// <summary>
        /// Helper class that avoid repeating the publisher, and generate automaticly counters for logging operations.
        /// </summary>
        public class Helper
        {
            private readonly string m_publisher;
            private readonly string m_counter;

            /// <summary>
            /// Helper constructor.
            /// </summary>
            /// <param name="publisher">Publisher of logs.</param>
            public Helper(string publisher)
            {
                m_publisher = publisher;
                // Taken once, so every line from this helper carries the same counter. That groups
                // one helper's entries in the log.
                m_counter = Instance.GetCounter();
            }

            /// <summary>
            /// Write Log
            /// </summary>
            /// <param name="level">Level of the log</param>
            /// <param name="message">Message to log</param>
            public void WriteLog(LogLevel level, string message)
            {
                Instance.WriteLog(level, m_publisher, m_counter, message);
            }

            /// <summary>
            /// Write debug log. Only on debug mode.
            /// </summary>
            /// <param name="message">Message to log</param>
            [Conditional("DEBUG")]
            public void WriteDebugLog(string message)
            {
                Instance.WriteLog(LogLevel.DebugPriority, m_publisher, m_counter, message);
            }

            /// <summary>
            /// Write Bytes Log
            /// </summary>
            /// <param name="message">Message to log</param>
            /// <param name="array">Array to log</param>
            public void WriteByteLog(string message, byte[] array)
            {
                // The GUID name, without extension, keeps each dump from overwriting another in
                // the log directory.
                var fileName = Guid.NewGuid().ToString();

                // The file name is logged before the bytes are written, so it appears even if the
                // write fails.
                WriteLog(LogLevel.DebugPriority, string.Format("{0}, saved to {1}", message, fileName));
                Instance.WriteByteLog(fileName, array);
            }

            /// <summary>
            /// Close log and release file
            /// </summary>
            public void Close()
            {
            }
        }


        /// <summary>
        /// Registrator singleton implementation.
        /// </summary>
        public class Registrator
        {
            /// <summary>
            /// Registrator instance
            /// </summary>
            public static Registrator Instance => instance;

            /// <summary>
            /// Constructor of Registrator
            /// </summary>
            Registrator()
            {
            }

            /// <summary>
            /// Static Singleton instance.
            /// </summary>
            static readonly Registrator instance = new Registrator();

            /// <summary>
            /// Array of opened logs.
            /// </summary>
            private List<Helper> m_openedLogs = new List<Helper>();

            /// <summary>
            /// Register log helper.
            /// </summary>
            /// <param name="helper">Helper to be registred</param>
            public void Register(Helper helper)
            {
                // Helpers stay registered; none are ever removed.
                m_openedLogs.Add(helper);
            }

            /// <summary>
            /// Close all logs
            /// </summary>
            public void Close()
            {
                foreach (Helper item in m_openedLogs)
                {
                    item.Close();
                }
            }
        }

        /// <summary>
        /// The static constructor makes the Logger be created on first access to Instance, not
        /// earlier when the runtime first loads Logger's type.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly Logger instance = new Logger();
        }

        private ILogTarget m_log;

        private int m_logEntryCounter;

        private LogLevel m_logLevel = LogLevel.NormalPriority;

        private string m_fullPath;

        private string m_fileName;

        private readonly object m_locker = new object();

        private bool m_enabled;

        private long m_writtenSize;

        private int m_logFileNum = 1;

        /// <summary>
        /// Empty means size rotation has not been set up yet; CreateLog fills it on its first call.
        /// </summary>
        private string m_fileNameTemplate = string.Empty;
    }
}
