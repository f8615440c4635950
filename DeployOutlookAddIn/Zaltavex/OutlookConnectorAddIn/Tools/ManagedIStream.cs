/*
 * Exposes a .NET stream to COM as IStream, so the MIME converter can read from it or write into
 * it. It has two modes. When built with a Stream, it forwards Read, Write, Seek, SetSize and Stat
 * to that wrapped stream. When built with no argument or a byte array, it uses its own
 * MemoryStream storage. Read, Write and Seek report their counts or positions through optional
 * pointers, written only when non-null. Commit does nothing, and Clone, CopyTo, LockRegion,
 * UnlockRegion and Revert throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Zaltavex.OutlookConnectorAddIn.Tools
{
	public class ManagedIStream : MemoryStream, IStream
	{
		/// <summary>
		/// Null means the instance uses its own MemoryStream storage; every IStream method branches
		/// on this.
		/// </summary>
		private Stream m_stream;

		public ManagedIStream() : base()
		{
		}

		public ManagedIStream(byte[] data) : base(data)
		{
		}

		public ManagedIStream(Stream stream)
		{
			m_stream = stream ?? throw new ArgumentNullException("ioStream");
		}

		/// <summary>
		/// Reads up to bufferSize bytes into the start of buffer and, if the pointer is non-null,
		/// writes the count read as a 32-bit value. A count of zero signals end of stream.
		/// </summary>
		public void Read(byte[] buffer, int bufferSize, IntPtr bytesReadPtr)
		{
			int readedBytes = 0;
			if (m_stream != null)
			{
				readedBytes = m_stream.Read(buffer, 0, bufferSize);
			}
			else
			{
				readedBytes = base.Read(buffer, 0, bufferSize);
			}

			if (bytesReadPtr != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.WriteInt32(bytesReadPtr, readedBytes);
			}
		}

		/// <summary>
		/// Maps COM origins 0, 1 and 2 to Begin, Current and End for the wrapped stream.
		/// Own-storage mode casts directly because SeekOrigin uses the same numbers, so an unknown
		/// origin throws only in delegating mode. The new position is written as a 64-bit value.
		/// </summary>
		public void Seek(long offset, int origin, IntPtr newPositionPtr)
		{
			long newPosition = 0;
			if (m_stream != null)
			{
				SeekOrigin seekOrigin;
				switch (origin)
				{
					case StreamConsts.STREAM_SEEK_SET:
						seekOrigin = SeekOrigin.Begin;
						break;
					case StreamConsts.STREAM_SEEK_CUR:
						seekOrigin = SeekOrigin.Current;
						break;
					case StreamConsts.STREAM_SEEK_END:
						seekOrigin = SeekOrigin.End;
						break;
					default:
						throw new ArgumentOutOfRangeException("origin");
				}

				newPosition = m_stream.Seek(offset, seekOrigin);
			}
			else
			{
				newPosition = base.Seek(offset, (SeekOrigin) origin);
			}

			if (newPositionPtr != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.WriteInt64(newPositionPtr, newPosition);
			}
		}

		public void SetSize(long libNewSize)
		{
			if (m_stream != null)
			{
				m_stream.SetLength(libNewSize);
			}
			else
			{
				base.SetLength(libNewSize);
			}
		}

		/// <summary>
		/// grfStatFlag is ignored. In delegating mode the size, stream type and access mode are
		/// filled, and a stream that can neither read nor write throws IOException. Own-storage
		/// mode sets only the size. Because STGM.READ is 0, a read-only stream reports mode 0.
		/// </summary>
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG streamStats, int grfStatFlag)
		{
			streamStats = new System.Runtime.InteropServices.ComTypes.STATSTG();
			if (m_stream != null)
			{
				streamStats.cbSize = m_stream.Length;
				streamStats.type = (int) STGTY.STGTY_STREAM;
				streamStats.grfMode = 0;

				if (m_stream.CanRead && m_stream.CanWrite)
				{
					streamStats.grfMode |= (int) STGM.READWRITE;
				}
				else if (m_stream.CanRead)
				{
					streamStats.grfMode |= (int) STGM.READ;
				}
				else if (m_stream.CanWrite)
				{
					streamStats.grfMode |= (int) STGM.WRITE;
				}
				else
				{
					throw new IOException("");
				}
			}
			else
			{
				streamStats.cbSize = this.Length;
			}
		}

		/// <summary>
		/// Reports bufferSize as the count written, since Stream.Write either writes every byte or
		/// throws.
		/// </summary>
		public void Write(byte[] buffer, int bufferSize, IntPtr bytesWrittenPtr)
		{
			if (m_stream != null)
			{
				m_stream.Write(buffer, 0, bufferSize);
			}
			else
			{
				base.Write(buffer, 0, bufferSize);
			}

			if (bytesWrittenPtr != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.WriteInt32(bytesWrittenPtr, bufferSize);
			}
		}

		/// <summary>
		/// DIRECT, READ and FAILIFTHERE are all 0, so they cannot be detected by bit tests.
		/// </summary>
		[Flags]
		public enum STGM
		{
			DIRECT = 0x00000000,
			TRANSACTED = 0x00010000,
			SIMPLE = 0x08000000,
			READ = 0x00000000,
			WRITE = 0x00000001,
			READWRITE = 0x00000002,
			SHARE_DENY_NONE = 0x00000040,
			SHARE_DENY_READ = 0x00000030,
			SHARE_DENY_WRITE = 0x00000020,
			SHARE_EXCLUSIVE = 0x00000010,
			PRIORITY = 0x00040000,
			DELETEONRELEASE = 0x04000000,
			NOSCRATCH = 0x00100000,
			CREATE = 0x00001000,
			CONVERT = 0x00020000,
			FAILIFTHERE = 0x00000000,
			NOSNAPSHOT = 0x00200000,
			DIRECT_SWMR = 0x00400000
		}

		public enum STGTY
		{
			STGTY_STORAGE = 1,
			STGTY_STREAM = 2,
			STGTY_LOCKBYTES = 3,
			STGTY_PROPERTY = 4
		}

		/// <summary>
		/// The STREAM_SEEK values are the ones Seek switches on.
		/// </summary>
		public sealed class StreamConsts
		{
			public const int LOCK_WRITE = 0x1;
			public const int LOCK_EXCLUSIVE = 0x2;
			public const int LOCK_ONLYONCE = 0x4;

			public const int STATFLAG_DEFAULT = 0x0;
			public const int STATFLAG_NONAME = 0x1;
			public const int STATFLAG_NOOPEN = 0x2;

			public const int STGC_DEFAULT = 0x0;
			public const int STGC_OVERWRITE = 0x1;
			public const int STGC_ONLYIFCURRENT = 0x2;
			public const int STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE = 0x4;

			public const int STREAM_SEEK_SET = 0x0;
			public const int STREAM_SEEK_CUR = 0x1;
			public const int STREAM_SEEK_END = 0x2;

			public StreamConsts()
			{
			}
		}

		// Interface Void Commit(Int32 grfCommitFlags)
		public void Commit(int flags)
		{
		}

		// Void Clone(IStream)
		// This is not CLR Stream.Clone()
		public void Clone(out IStream streamCopy)
		{
			streamCopy = null;
			throw new NotSupportedException();
		}

		public void CopyTo(IStream targetStream, long bufferSize, IntPtr buffer, IntPtr bytesWrittenPtr)
		{
			throw new NotSupportedException();
		}

		public void LockRegion(long offset, long byteCount, int lockType)
		{
			throw new NotSupportedException();
		}

		public void Revert()
		{
			throw new NotSupportedException();
		}

		public void UnlockRegion(long offset, long byteCount, int lockType)
		{
			throw new NotSupportedException();
		}
	}
}
