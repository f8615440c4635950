/*
 * Buffers log lines in a MemoryStream until a file target exists, then CopyTo replays the whole
 * buffer into that target as a single write. WriteLog drops messages until Open has created the
 * stream and writer.
 */
using System;
using System.IO;
using Zaltavex.GarviTra.Interfaces;

namespace Zaltavex.GarviTra.Log
{
    internal class MemoryLog : ILogTarget, IDisposable
    {
        public Stream GetStream()
        {
            throw new NotSupportedException();
        }

        public void CopyTo(ILogTarget dest)
        {
            // Rewinding lets the reader start at the first buffered byte, and WriteLog flushes
            // every line, so ReadToEnd sees everything written so far.
            m_log.Seek(0, SeekOrigin.Begin);
            TextReader reader = new StreamReader(m_log);
            dest.WriteLog(reader.ReadToEnd());
        }

        public void WriteLog(string msg)
        {
            if (m_writter != null)
            {
                m_writter.WriteLine(msg);
                m_writter.Flush();
            }
        }

        public void Open()
        {
            if (m_log == null)
            {
                m_log = new MemoryStream();
                m_writter = new StreamWriter(m_log);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            if (m_writter != null)
            {
                m_writter.Flush();
                m_writter.Dispose();
                m_writter = null;
            }

            if (m_log != null)
            {
                m_log.Dispose();
                m_log = null;
            }
        }

        private Stream m_log;
        private TextWriter m_writter;
    }
}
