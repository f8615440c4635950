/*
 * Writes log lines to a text file in a given directory, creating the directory and opening the
 * file as soon as the object is built. Open picks the file: a new file is created when the name is
 * free, otherwise it appends to the existing file or, if that fails, to a numbered sibling. Close
 * and Open release and reopen the file, while Dispose releases the writer and nulls it.
 */
using System;
using System.IO;
using Zaltavex.GarviTra.Interfaces;

namespace Zaltavex.GarviTra.Log
{
    public class FileLog : ILogTarget, IDisposable
    {
        private bool m_isDisposed;

        public FileLog(string directory, string fileName)
        {
            m_directory = directory;
            m_fileName = fileName;

            Open();
        }

        public void WriteLog(string message)
        {
            try
            {
                // Any exception here is caught and dropped, including when no writer is open, so a
                // failing log write does not reach the caller.
                m_logFile.WriteLine(message);
                // Flushing after each line keeps the file current on disk even if the process ends
                // before Dispose.
                m_logFile.Flush();
            }
            catch (Exception)
            {
            }
        }

        public void Close()
        {
            m_logFile.Close();        
        }

        public void Open()
        {
            Directory.CreateDirectory(m_directory);

            var fileName = Path.Combine(m_directory, m_fileName);
            if (!File.Exists(fileName))
            {
                m_logFile = File.CreateText(fileName);
            }
            else
            {
                var opened = true;
                // Tries the base name first, then base_1 to base_9, with the suffix after the
                // extension: for log.txt that is log.txt, log.txt_1 and so on up to log.txt_9.
                // After ten failed attempts the loop stops and m_logFile keeps its previous value.
                var fileNum = 0;
                var newFileName = fileName;

                do
                {
                    try
                    {
                        if (fileNum > 0)
                        {
                            newFileName = string.Format("{0}_{1}", fileName, fileNum);
                        }
                        fileNum++;

                        m_logFile = File.AppendText(newFileName);
                        opened = true;
                    }
                    catch (Exception)
                    {
                        opened = false;
                    }

                } while (!opened && fileNum < 10);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing.
            if (m_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    if (m_logFile != null)
                    {
                        m_logFile.Close();
                        m_logFile.Dispose();
                        m_logFile = null;
                    }
                }
                catch (Exception)
                {
                }
            }

            m_isDisposed = true;
        }

        public Stream GetStream()
        {
            return m_logFile.BaseStream;
        }

        private readonly string m_directory;
        private readonly string m_fileName;

        private StreamWriter m_logFile;
    }
}
