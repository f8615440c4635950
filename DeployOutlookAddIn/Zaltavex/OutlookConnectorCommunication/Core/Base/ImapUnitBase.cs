/*
 * Abstract base that adds to MultiThreadBase a private lock, an error text, a running flag, a
 * connection stream and a 4096-byte buffer allocated once in the constructor.
 */
using Zaltavex.GarviTra.Threads;
using System.IO;

namespace Zaltavex.OutlookConnectorCommunication.Core.Base
{
    public abstract class ImapUnitBase : MultiThreadBase
    {
        private readonly object m_locker = new object();

        protected string m_lastError;
        protected bool m_isRunning;

        protected object Locker { get { return m_locker; } }
        protected Stream m_connectStream;

        protected byte[] m_buffer;
        protected const int c_bufferSize = 4096;

        public ImapUnitBase() : base("ImapUnitBase")
        {
            m_buffer = new byte[c_bufferSize];
        }
    }
}
