using System;
using System.IO;
using System.Net.Security;

namespace Zaltavex.OutlookConnectorCommunication.Core
{
    /// <summary>
    /// Helper class which performs read/write operations over Network/Secure Stream.
    /// </summary>
    public class StreamOperator : IDisposable
    {
        #region Members

        /// <summary>
        /// Physical network stream over which we can read or write.
        /// </summary>
        private Stream m_stream;

        /// <summary>
        /// Preallocated read buffer.
        /// </summary>
        private byte[] m_readBuffer = new byte[4096];

        /// <summary>
        /// Preallocated write buffer.
        /// </summary>
        private byte[] m_writeBuffer = new byte[4096];

        #endregion Members

        #region Constructor/Destructor

        /// <summary>
        /// Constructor a object.
        /// </summary>
        /// <param name="stream">Network/Plain stream.</param>
        public StreamOperator(Stream stream)
        {
            AttachStream(stream);
        }

        #endregion Constructor\Destructor

        #region Methods

        /// <summary>
        /// Initialize stream timeouts.
        /// </summary>
        /// <param name="readTimeout">Value which we wait when reading bytes from stream.</param>
        /// <param name="writeTimeout">Value which we wait when writing bytes from stream.</param>
        public void Initialize(int readTimeout, int writeTimeout)
        {
            // Streams that do not support timeouts throw InvalidOperationException when these are
            // set.
            if (m_stream != null)
            {
                m_stream.ReadTimeout = readTimeout;
                m_stream.WriteTimeout = writeTimeout;
            }
            else
            {
                throw new Exception("Stream is null");
            }
        }

        /// <summary>
        /// Attach stream to this StreamOperator object.
        /// </summary>
        /// <param name="stream"></param>
        public void AttachStream(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// Read stream with timeout.
        /// </summary>
        /// <returns>Returns number of valid bytes within returned array.</returns>
        public byte[] ReadStream(int size, out int validBytes)
        {
            validBytes = 0;
            // A new array is allocated on each call.
            var buffer = new byte[size];
            if (m_stream.CanRead)
            {
                // Read may return fewer bytes than requested, and 0 at end of stream. Callers must
                // use validBytes, not the array length. Example: size 4096 with 100 bytes arrived
                // gives a 4096-byte array and validBytes 100.
                validBytes = m_stream.Read(buffer, 0, buffer.Length);
            }

            return buffer;
        }

        /// <summary>
        /// Write string into stream.
        /// </summary>
        /// <param name="message">String we want to write.</param>
        /// <returns>Returns true if everything goes ok, otherise returns false.</returns>
        public bool WriteStream(string message)
        {
            // ASCII encoding replaces each non-ASCII character with '?'.
            return WriteStream(System.Text.Encoding.ASCII.GetBytes(message));
        }

        /// <summary>
        /// Write byte array to stream.
        /// </summary>
        /// <param name="message">Byte array we want to write.</param>
        /// <returns>Returns true if everything goes ok, otherise returns false.</returns>
        public bool WriteStream(byte[] message)
        {
            return WriteStream(message, message.Length);
        }

        /// <summary>
        /// Write byte array for given amount of bytes into stream.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="validBytes"></param>
        /// <returns></returns>
        public bool WriteStream(byte[] message, int validBytes)
        {
            bool result = true;
            if (m_stream.CanWrite)
            {
                // Exceptions from Write or Flush propagate. False is returned only when the stream
                // is not writable.
                m_stream.Write(message, 0, validBytes);
                // Flushing after each write sends the data before the method returns.
                m_stream.Flush();
            }
            else
            {
                result = false;
            }

            return result;
        }

        #endregion Methods

        #region IDisposable Support

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Setting the field to null makes a second Dispose do nothing. Any exception
                // during closing is swallowed.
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
                    m_stream = null;
                }

                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }

        #endregion IDisposable Support
    }
}
