using Zaltavex.GarviTra.Log;
using System;
using System.IO;
using System.Linq;

namespace GarviTra.Buffers
{
	/// <summary>
	/// Wraps one file on disk. Disposing closes the file and then deletes it, so the file does not
	/// outlive the object.
	/// </summary>
	public class FileBuffer : Zaltavex.GarviTra.Other.DisposableBase
	{
		System.IO.FileStream m_stream;
		string m_fileName;

		public bool IsOpened
		{
			get
			{
				// A null stream is the only closed state. Close resets it to null, so Size and
				// Position read 0 afterwards.
				return m_stream != null;
			}
		}

		public string FileName
		{
			get
			{
				return m_fileName;
			}
		}

		/// <summary>
		/// Returns size of file opened
		/// </summary>
		public long Size
		{
			get
			{
				if (IsOpened)
				{
					return m_stream.Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// Returns Position in file
		/// </summary>
		public long Position
		{
			get
			{
				if (IsOpened)
				{
					return m_stream.Position;
				}
				return 0;
			}
		}

		public FileBuffer()
			: this(Zaltavex.GarviTra.Other.CustomPath.GetTempFileName())
		{
		}

		public FileBuffer(string fileName)
		{
			m_fileName = fileName;
		}

		/// <summary>
		/// Open file to write, creates it if it does not exist.
		/// </summary>
		public void Open()
		{
			// FileMode.Open keeps the existing content and starts at position 0, so a Write after
			// Open overwrites from the start instead of appending.
			if (!System.IO.File.Exists(m_fileName))
				m_stream = System.IO.File.Create(m_fileName);
			else
				m_stream = System.IO.File.Open(m_fileName, System.IO.FileMode.Open);
		}

		/// <summary>
		/// Close file
		/// </summary>
		public void Close()
		{
			if (m_stream != null)
			{
				m_stream.Close();
				m_stream.Dispose();
				m_stream = null;
			}
		}

		/// <summary>
		/// Read a block of up to 4096 bytes starting from current position
		/// </summary>
		/// <param name="size"></param>
		/// <param name="validBytes">How many bytes in returning array are valid</param>
		public byte[] Read(
			int size,
			out int validBytes)
		{
			byte[] buffer = null;
			validBytes = 0;
			// A closed buffer and end of file both return null with validBytes 0.
			if (m_stream != null && m_stream.CanRead)
			{
				// The array is always 4096 bytes long; only the first validBytes entries hold file
				// data.
				buffer = new byte[4096];
				if ((validBytes = m_stream.Read(buffer, 0, buffer.Length)) == 0)
				{
					// nothing read
					buffer = null;
				}
			}
			return buffer;
		}

		/// <summary>
		/// Add buffer data to current stream. no flush is executed
		/// </summary>
		/// <param name="buffer"></param>
		public void Write(byte[] buffer)
		{
			Write(buffer, false);
		}


		/// <summary>
		/// Add buffer data to current stream.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="flush">if true flush is executed after writing buffer</param>
		public void Write(byte[] buffer, bool flush)
		{
			// A write to a closed buffer is dropped without an error.
			if (m_stream != null  && m_stream.CanWrite)
			{
				m_stream.Write(buffer, 0, buffer.Length);
				if (flush)
					m_stream.Flush();
			}
		}

		/// <summary>
		/// Deletes file... should used carefully
		/// </summary>
		public void Delete()
		{
			try
			{
				if (IsOpened)
				{
				  //close it before deletion
				  Close();
				}
				// This also runs when the file was never opened. A failure is logged, not thrown.
				System.IO.File.Delete(m_fileName);
			}
			catch (Exception ex)
			{
				Logger.WriteEx(string.Format("FileBuffer failed to delete file {0}", m_fileName), ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!m_isDisposed)
			{
				// The flag is set before cleanup, so a second Dispose call, or one made after
				// Close or Delete failed, does nothing.
				m_isDisposed = true;
				if (disposing)
				{
					try
					{
						Close();
						Delete();

					}
					catch (Exception ex)
					{

						Logger.WriteEx("Failed to dispose FileBuffer", ex);
					}

				}
			}

		}
	}
}
