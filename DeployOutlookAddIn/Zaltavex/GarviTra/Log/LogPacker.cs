using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Runtime.Remoting.Messaging;
using System.Text;

namespace Zaltavex.GarviTra.Log
{
    public class LogPacker
    {
        private LogPackerAsyncCompletedEventHandler m_logPackerCompleted;

        private bool m_isRunning;
        private string m_logPath;
        private string m_targetPath;
        private int m_days;
        private Exception m_error;
        private const string m_fileName = "synclogs.iwreport";

        /// <summary>
        /// Determine if the logger is running
        /// </summary>
        public bool IsRunning => m_isRunning;

        /// <summary>
        /// Object to allow 2 threads for common resources.
        /// </summary>
        protected object Locker => m_locker;

        /// <summary>
        /// Target path of created files.
        /// </summary>
        public string TargetPath => m_targetPath;

        /// <summary>
        /// Name and path of created file
        /// </summary>
        public string TargetFile => $"{TargetPath}\\{m_fileName}";

        /// <summary>
        /// Event triggered when packed finishd.
        /// </summary>
        public event LogPackerAsyncCompletedEventHandler LogPackerCompleted
        {
            add
            {
                lock (Locker)
                {
                    m_logPackerCompleted += value;
                }
            }
            remove
            {
                lock (Locker)
                {
                    m_logPackerCompleted -= value;
                }
            }
        }

        /// <summary>
        /// LogPacker laried by one thread at a time.
        /// </summary>
        private readonly object m_locker = new object();

        public delegate void LogPackerAsyncCompletedEventHandler(
            object sender, LogPackerAsyncCompletedEventArgs e);
        
        /// <summary>
        /// Log packer invoke delegate.
        /// </summary>
        private delegate void LogPackerDelegate();

        /// <summary>
        /// LOG PACKER constructor.
        /// </summary>
        /// <param name="logPath">Path of target files</param>
        /// <param name="days">Collected recents days</param>
        /// <param name="targetPath">Target path of what will be collected log archive</param>
        public LogPacker(string logPath, int days, string targetPath)
        {
            this.m_logPath = logPath;
            m_targetPath = targetPath;
            m_days = days;
        }

        /// <summary>
        /// Begin async packer
        /// </summary>
        public IAsyncResult BeginLogPacker()
        {
            IAsyncResult result = null;
            lock (Locker)
            {
                var worker = new LogPackerDelegate(DoLogPacker);
                result = worker.BeginInvoke(LogPackerCallback,
                    AsyncOperationManager.CreateOperation(null));

                m_isRunning = true;
            }

            return result;
        }

        /// <summary>
        /// Delegated method for pack
        /// </summary>
        private void DoLogPacker()
        {
            try
            {
                var list = new List<string>();
                var files = Directory.GetFiles(m_logPath);
                
                foreach (var file in files)
                {
                    var fileName = Path.GetFileName(file);
                    if (LogNamesRepository.IsLogFileName(fileName))
                    {
                        var lastModification = File.GetCreationTime(file);
                        if ((DateTime.Now - lastModification).TotalDays <= m_days)
                        {
                            list.Add(file);
                        }
                    }
                }

                PackFiles(list);
            }
            catch (Exception ex)
            {
                Logger.WriteEx("Failed to pack log files", ex);
                m_error = ex;
            }
        }

        private string PackFiles(List<string> filesToPack)
        {
            string ret = null;

            var buffer = new byte[4096];
            using var targetStream = File.Open($"{m_targetPath}\\{m_fileName}", FileMode.Create);
            using var gzip = new GZipStream(targetStream, CompressionMode.Compress, false);

            foreach (var item in filesToPack)
            {
                var delimiterBytes = Encoding.ASCII.GetBytes( $"------------------------------------------------------------------------------\n\n{item}\n------------------------------------------------------------------------------\n\n");
                gzip.Write(delimiterBytes, 0, delimiterBytes.Length);

                using var inputStream = File.OpenRead(item);
                int n;
                while ((n = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    gzip.Write(buffer, 0, n);
                }

                inputStream.Close();
            }

            gzip.Close();
            targetStream.Close();

            return ret;
        }

        /// <summary>
        /// Begin Log Packer callback
        /// </summary>
        private void LogPackerCallback(IAsyncResult asyncResult)
        {
            lock (Locker)
            {
                var worker = (LogPackerDelegate)((AsyncResult)asyncResult).AsyncDelegate;
                worker.EndInvoke(asyncResult);
                m_isRunning = false;

                var e = new LogPackerAsyncCompletedEventArgs(new LogPackerResult(), false, m_error);
                var state = (AsyncOperation)asyncResult.AsyncState;
                state.PostOperationCompleted(delegate (object args) { OnLogPackerCompleted((LogPackerAsyncCompletedEventArgs)args); }, e);
            }
        }

        /// <summary>
        /// Callback for logpacker completed
        /// </summary>
        private void OnLogPackerCompleted(LogPackerAsyncCompletedEventArgs e)
        {
            LogPackerAsyncCompletedEventHandler handler;

            lock (m_locker)
            {
                handler = m_logPackerCompleted;
            }
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Packer stored data
        /// </summary>
        public class LogPackerResult
        {
        }

        /// <summary>
        /// To categorize the errors
        /// </summary>
        public enum LogPackerError
        {
            None = 0,
            AccessDenied = 1
        }

        /// <summary>
        /// Event arguments for dispatching in the handled event
        /// </summary>
        public class LogPackerAsyncCompletedEventArgs : AsyncCompletedEventArgs
        {
            /// <summary>
            /// LogPacker data package
            /// </summary>
            public LogPackerResult DataPack { get;
                private set; }

            /// <summary>
            /// LogPacker async Event.
            /// </summary>
            /// <param name="dataPack">Packed data</param>
            /// <param name="cancelled">if the operation has been </param>
            public LogPackerAsyncCompletedEventArgs(LogPackerResult dataPack, bool cancelled) :
                this(dataPack, cancelled, LogPackerError.None)
            {
            }

            public LogPackerAsyncCompletedEventArgs(LogPackerResult dataPack, bool cancelled, LogPackerError error) :
                base(null, cancelled, null)
            {
                DataPack = dataPack;
            }

            public LogPackerAsyncCompletedEventArgs(LogPackerResult dataPack, bool cancelled, Exception error) :
                base(error, cancelled, null)
            {
                DataPack = dataPack;
            }
        }
    }
}
