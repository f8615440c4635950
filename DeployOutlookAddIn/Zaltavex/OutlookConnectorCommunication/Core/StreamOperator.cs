using System.Linq;

namespace Zaltavex.OutlookConnectorCommunication.Core
{
    using System;
    using System.IO;
    using System.Net.Security;
    using System.Security.Authentication;
    using System.Text;

    /// <summary>
    /// Class that handle stream operation. Basically it's just helper class that
    /// provide functionality for writing and reading from <see cref="Stream"/>.
    /// </summary>
    public class StreamOperator : IDisposable
    {
        /// <summary>
        /// Stream representation.
        /// </summary>
        private Stream m_stream;

        /// <summary>
        /// Buffer for reading operation
        /// </summary>
        private byte[] m_readBuffer = new byte[4096];

        /// <summary>
        /// Buffer for write operation
        /// </summary>
        private byte[] m_writeBuffer = new byte[4096];

        /// <summary>
        /// The stream may be null here. ReadStream and WriteStream use m_stream without a null
        /// check, so a stream must be attached before they are called.
        /// </summary>
        public StreamOperator(Stream stream)
        {
            AttachStream(stream);
        }

        /// <summary>
        /// Initialize stream.
        /// </summary>
        /// <param name="readTimeout">Time in milliseconds to wait for read operation to complete.</param>
        /// <param name="writeTimeout">Time in milliseconds to wait for write operation to complete.</param>
        public void Initialize(int readTimeout, int writeTimeout)
        {
            if (m_stream != null)
            {
                // The Stream base class throws InvalidOperationException from these setters when
                // the stream does not support timeouts.
                m_stream.ReadTimeout = readTimeout;
                m_stream.WriteTimeout = writeTimeout;

            }
            else
            {
                throw new System.Exception("Stream is null");
            }
        }

        /// <summary>
        /// Replaces the reference without closing the previous stream, so the caller still owns the
        /// old one.
        /// </summary>
        public void AttachStream(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// Read from connected stream.
        /// </summary>
        /// <param name="size">Number of bytes to read.</param>
        /// <param name="validBytes">Returns number of valid bytes inside returned array.</param>
        /// <returns>Returns read data.</returns>
        public byte[] ReadStream(int size, out int validBytes)
        {
            // The whole buffer of the requested size is returned, and only the first validBytes
            // are data. A value of 0 means the stream is unreadable or at its end. A single read
            // may return fewer bytes than requested.
            validBytes = 0;
            byte[] buffer = new byte[size];

            if (m_stream.CanRead)
            {
                validBytes = m_stream.Read(buffer, 0, buffer.Length);
            }
 
            return buffer;
        }


        /// <summary>
        /// Write to connected stream.
        /// </summary>
        /// <param name="message">Message represented as UTF8 encoded string.</param>
        /// <returns>True if message was written to stream.</returns>
        public bool WriteStream(string message)
        {
            // Encoding.UTF8.GetBytes emits no byte-order mark. For non-ASCII text the byte count
            // exceeds the character count.
            return WriteStream(Encoding.UTF8.GetBytes(message));
        }

        /// <summary>
        /// Write to connected stream.
        /// </summary>
        /// <param name="message">Array of bytes to write.</param>
        /// <returns>True if message was written to stream.</returns>
        public bool WriteStream(byte[] message)
        {
            return WriteStream(message, message.Length);
        }

        /// <summary>
        /// Write to connected stream.
        /// </summary>
        /// <param name="message">Array of bytes to write.</param>
        /// <param name="validBytes">Number of valid bytes to write to stream.</param>
        /// <returns>True if message was written to stream.</returns>
        public bool WriteStream(byte[] message, int validBytes)
        {
            bool retVal = true;
            if (m_stream.CanWrite)
            {
                // validBytes must not exceed message.Length, or Write throws. The flush after each
                // write pushes the bytes out before the caller waits for a reply.
                m_stream.Write(message, 0, validBytes);
                m_stream.Flush();
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Control what happends after we stop using Stream object.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_stream != null)
                {
                    if (m_stream is SslStream)
                    {
                        ((SslStream)m_stream).Close();
                    }
                    else
                    {
                        m_stream.Close();
                    }
                    m_stream.Dispose();
                    // Set to null so a second Dispose does nothing. Initialize then throws "Stream
                    // is null".
                    m_stream = null;
                }             
               
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }
    }
}
