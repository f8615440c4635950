/*
 * Downloads the file at DownloadUrl on a worker thread into a temporary file, then renames it in
 * the system temp folder after the URL's last path segment and notifies UpdateDownloadCompleted
 * subscribers. DoWorkerThread starts an asynchronous WebClient transfer and then idles until
 * aborted; OnDownloadFileCompleted, raised by WebClient when the transfer ends, moves or deletes
 * the file and wakes the waiting worker. Stop cancels a pending transfer before handing over to
 * the base class. The URL and the handler delegate are guarded by one shared lock, while the
 * in-progress flag is volatile.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

using Zaltavex.GarviTra.Threads;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;

namespace Zaltavex.OutlookConnectorCommunication.Updates
{
    public class Downloader : WorkerThreadBase
    {
        private string                                                  m_downloadUrl;
        private WebClient                                               m_client;
        /// <summary>
        /// Set at the end of the completion callback so the worker's wait returns at once instead
        /// of after its one-second timeout.
        /// </summary>
        private AutoResetEvent                                          m_autoReset = new AutoResetEvent(false);
        private string                                                  m_file;
        /// <summary>
        /// Volatile because the worker, Stop and the WebClient callback write it while
        /// IsDownloading reads it from other threads.
        /// </summary>
        private volatile bool                                           m_downloadInProgress;
        private Action<object, DownloadEventArgs>                       m_downloadCompletedHandler;
        private readonly object                                         m_locker = new object();

        protected object Locker                             { get{return m_locker;}}

        public bool IsDownloading                                       { get {return m_downloadInProgress;} }
        public string DownloadUrl                                       { get {lock (Locker) return m_downloadUrl;} set{lock (Locker) m_downloadUrl = value;} }
        /// <summary>
        /// Subscribers change under Locker; OnDownloadCompleted copies the delegate under the same
        /// lock and invokes it outside it.
        /// </summary>
        public event Action<object, DownloadEventArgs>                  UpdateDownloadCompleted {add {lock (Locker) m_downloadCompletedHandler += value;} remove{lock (Locker) m_downloadCompletedHandler -= value;}}

        public class DownloadEventArgs : EventArgs
        {
            public string DownloadedUpdate { get; private set; }

            public DownloadEventArgs(string file)
            {
                DownloadedUpdate = file;
            }
        }

        protected override void DoWorkerThread()
        {
            string url = m_downloadUrl;
            m_file = CustomPath.GetTempFileName();
            m_downloadInProgress = true;

            m_client = new WebClient();
            m_client.DownloadFileCompleted += OnDownloadFileCompleted;
            m_client.DownloadFileAsync(new Uri(url), m_file);

            // Keeps the worker alive until m_abort is set; the 1000 ms timeout means an abort is
            // noticed within about a second even if the event is never signalled.
            while (!m_abort)
                m_autoReset.WaitOne(1000);
        }

        public override void Stop()
        {
            // Local copy because m_client is null until the worker thread has started a transfer.
            WebClient client = m_client;
            if (client != null)
                client.CancelAsync();
            m_downloadInProgress = false;

            base.Stop();
        }

        private void OnDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Detached so this client raises no further completion calls into this object.
            m_client.DownloadFileCompleted -= OnDownloadFileCompleted;
            m_downloadInProgress = false;

            string[] tokens = m_downloadUrl.Split('/');

            if (e.Error == null && !e.Cancelled && tokens != null && tokens.Length > 0)
            {
                string fileName = tokens.Last();
                string path = Path.GetTempPath();
                bool isFileRemoved = true;

                if (!string.IsNullOrEmpty(fileName))
                {
                    // GetTempPath ends with a separator, so plain concatenation forms the full
                    // path.
                    string installFile = string.Format("{0}{1}", path, fileName);

                    // An older file of the same name must go first; if it cannot be removed, the
                    // move is skipped and subscribers are not notified.
                    if (File.Exists(installFile))
                    {
                        isFileRemoved = DeleteFile(installFile);
                    }
                    
                    if (isFileRemoved)
                    {
                        try
                        {
                            File.Move(m_file, installFile);
                            OnDownloadCompleted(installFile);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.WriteException("Unable to move file", ex);
                        }
                    }
                }
            }
            else
            {
                // On error or cancellation the temporary file is deleted, and subscribers are
                // still notified with its path.
                Logger.Instance.WriteLog(LogLevel.Error, "Update download failed or was cancelled");
                DeleteFile(m_file);
                OnDownloadCompleted(m_file);
            }

            m_autoReset.Set();
        }

        private bool DeleteFile (string fileName)
        {
            bool isFileRemoved = true;

            try
            {
                File.Delete(fileName);
                // File.Delete does not throw for a missing file, so success is judged by checking
                // again that the file is gone.
                isFileRemoved = !File.Exists(fileName);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to delete file", ex);
                isFileRemoved = false;
            }

            return isFileRemoved;
        }

        private void OnDownloadCompleted(string file)
        {
            Action<object, DownloadEventArgs> handler;
            lock (m_locker)
            {
                handler = m_downloadCompletedHandler;
            }

            if (handler != null)
            {
                handler(this, new DownloadEventArgs(file));
            }
        }
    }
}
