// Stand-in for the Zaltavex groupware server: line and byte I/O over one accepted TCP connection (IMAP, SMTP, HTTP).
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zaltavex.Stubs.GroupwareServer
{
    public class LineConnection : IDisposable
    {
        private const int MaxLine = 16 * 1024 * 1024;

        private readonly TcpClient m_client;
        private Stream m_stream;
        private readonly byte[] m_buffer = new byte[16384];
        private int m_pos;
        private int m_len;

        public LineConnection(TcpClient client)
        {
            m_client = client;
            m_client.NoDelay = true;
            m_stream = client.GetStream();
        }

        public string Remote
        {
            get
            {
                try
                {
                    return m_client.Client.RemoteEndPoint.ToString();
                }
                catch (Exception)
                {
                    return "?";
                }
            }
        }

        /// <summary>
        /// Reads one line without its CR LF; null at the end of the stream.
        /// </summary>
        public byte[] ReadLineBytes()
        {
            MemoryStream line = new MemoryStream();
            while (true)
            {
                if (m_pos >= m_len && !Fill())
                {
                    return line.Length > 0 ? line.ToArray() : null;
                }
                byte b = m_buffer[m_pos++];
                if (b == (byte)'\n')
                {
                    byte[] data = line.ToArray();
                    if (data.Length > 0 && data[data.Length - 1] == (byte)'\r')
                    {
                        Array.Resize(ref data, data.Length - 1);
                    }
                    return data;
                }
                line.WriteByte(b);
                if (line.Length > MaxLine)
                {
                    throw new IOException("line too long");
                }
            }
        }

        public string ReadLine()
        {
            byte[] data = ReadLineBytes();
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Reads exactly count bytes (an IMAP literal).
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (done < count)
            {
                if (m_pos >= m_len && !Fill())
                {
                    throw new EndOfStreamException("connection closed inside a literal");
                }
                int n = Math.Min(count - done, m_len - m_pos);
                Buffer.BlockCopy(m_buffer, m_pos, data, done, n);
                m_pos += n;
                done += n;
            }
            return data;
        }

        /// <summary>
        /// STARTTLS: the server side of the TLS handshake on this connection; everything after it goes through TLS.
        /// </summary>
        public void StartTls(X509Certificate2 certificate)
        {
            SslStream ssl = new SslStream(m_stream, false);
            ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
            m_stream = ssl;
            m_pos = 0;
            m_len = 0;
        }

        public void Write(byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
            m_stream.Flush();
        }

        public void WriteLine(string line)
        {
            Write(Encoding.UTF8.GetBytes(line + "\r\n"));
        }

        public void Dispose()
        {
            try
            {
                m_stream.Dispose();
                m_client.Close();
            }
            catch (Exception)
            {
            }
        }

        private bool Fill()
        {
            m_pos = 0;
            m_len = m_stream.Read(m_buffer, 0, m_buffer.Length);
            return m_len > 0;
        }
    }
}
