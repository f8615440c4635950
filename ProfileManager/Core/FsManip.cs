/*
 * Performs install-time file system work and records the directories it creates and the files it
 * writes, so Rollback can undo them. CreateDir builds a path one segment at a time under a base
 * folder. The copy, stream and decompress methods write files and add their targets to the file
 * set. Rollback deletes recorded files first, then recorded directories, logging and skipping each
 * failure. DeployStream is static, writes into the installer's temp folder and records nothing.
 */
using Zaltavex.OutlookConnectorDefs.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

namespace Setup.Core
{
	internal class FsManip
	{
		/// <summary>
		/// Only directories that did not exist before CreateDir reached them are added, so Rollback
		/// leaves pre-existing folders alone.
		/// </summary>
		HashSet<string> createdDirectorySet = new HashSet<string>();
		/// <summary>
		/// Every destination written through this instance is added, including files that CopyFile
		/// overwrote, so Rollback deletes those too.
		/// </summary>
		HashSet<string> createdFileSet = new HashSet<string>();

		/// <summary>
		/// Creates new directory in given folder.
		/// </summary>
		/// <param name="location">Base directory for creating new folder.</param>
		/// <param name="dir">Name of new folder to create. May be full path. Then location parameter is unnecessary.</param>
		/// <returns>Full path to created directory.</returns>
		public string CreateDir(string location, string dir)
		{
			// Checked even when dir is a full path, so location must always name an existing
			// folder.
			if (!Directory.Exists(location))
			{
				throw new IOException(string.Format("Target folder doesn't exist: {0}", location));
			}

			if (string.IsNullOrEmpty(dir))
			{
				return location;
			}

			// Example: location C:\Base and dir Sub\Leaf give C:\Base\Sub, then C:\Base\Sub\Leaf,
			// each created if absent. For a full path D:\X the first part D: gets a separator.
			// Path.Combine then drops location for the rooted D:\, and the next step yields D:\X
			// instead of the drive-relative D:X.
			string[] parts = dir.Split(Path.DirectorySeparatorChar);
			string path = location;

			foreach (string part in parts)
			{
				path = Path.Combine(path, part.EndsWith(Path.VolumeSeparatorChar.ToString()) ? part + Path.DirectorySeparatorChar : part);
				if (!Directory.Exists(path))
				{
					createdDirectorySet.Add(path);
					Directory.CreateDirectory(path);
					Log.Instance.Write(string.Format("Created directory: {0}", path));
				}
			}

			return path;
		}

		public void CopyFile(string sourceFile, string destFile)
		{
			File.Copy(sourceFile, destFile, true);
			createdFileSet.Add(destFile);
			Log.Instance.Write(string.Format("Created file {0}", destFile));
		}

		private void CopyTo(Stream source, Stream destination)
		{
			byte[] buf = new byte[0x1000];
			int n;
			while ((n = source.Read(buf, 0, buf.Length)) != 0)
			{
				destination.Write(buf, 0, n);
			}
		}

		public void CopyStreamToFile(Stream sourceStream, string destFile)
		{
			using (FileStream destFileStream = File.Create(destFile))
			using (sourceStream)
			{
				createdFileSet.Add(destFile);
				// The source must be seekable. It is rewound so the whole content is copied, and
				// the using block disposes it afterwards.
				sourceStream.Seek(0, SeekOrigin.Begin);
				CopyTo(sourceStream, destFileStream);
				Log.Instance.Write(string.Format("Created file from stream: {0}", destFile));
			}
		}

		public void CopyStreamPartToFile(Stream sourceStream, int size, string destFile)
		{
			using (FileStream destFileStream = File.Create(destFile))
			{
				createdFileSet.Add(destFile);

				// Copies at most size bytes in 4 KB chunks from the current position, without
				// rewinding, and leaves the source open. Example: size 5000 reads 4096, then 904.
				// If the source ends early the file is shorter than size.
				int idx = 0;
				byte[] buffer = new byte[0x1000];
				while (idx < size)
				{
					int targetBufferSize = (size - idx) < 0x1000 ? (size - idx) : 0x1000;
					int readBytes = sourceStream.Read(buffer, 0, targetBufferSize);
					if (readBytes <= 0)
					{
						break;
					}
					destFileStream.Write(buffer, 0, readBytes);
					idx += readBytes;
				}
				Log.Instance.Write(string.Format("Created file from stream part: {0}", destFile));
			}
		}

		public static string DeployStream(Stream stream, string name)
		{
			string fullPath = null;

			if (Directory.CreateDirectory(Installer.Instance.TempPath).Exists)
			{
				fullPath = string.Format("{0}\\{1}", Installer.Instance.TempPath, name);

				using (Stream outputStream = File.Create(fullPath))
				{
					stream.Seek(0, SeekOrigin.Begin);
					byte[] buffer = new byte[0x2000];
					int bytesRead;
					while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						outputStream.Write(buffer, 0, bytesRead);
					}
				}
			}

			return fullPath;
		}

		public void DecompressAndRemoveFile(string sourceFilename, string destFilename)
		{
			// Recorded before the source is opened, so a failed open or decompression still leaves
			// the target to Rollback.
			createdFileSet.Add(destFilename);
			using (FileStream sourceFileStream = File.OpenRead(sourceFilename))
			using (FileStream destFileStream = File.Create(destFilename))
			{
				GZipStream zippedStream = new GZipStream(sourceFileStream, CompressionMode.Decompress, false);
				int bytesRead = 0;

				byte[] buffer = new byte[0x1000];
				while ((bytesRead = zippedStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					destFileStream.Write(buffer, 0, bytesRead);
				}
				Log.Instance.Write(string.Format("Decompressed file: {0}", destFilename));
			}

			try
			{
				File.Delete(sourceFilename);
				Log.Instance.Write(string.Format("Removed file: {0}", sourceFilename));
			}
			finally
			{
				// Removed whether or not the delete succeeded; this matters only if an earlier
				// copy recorded the compressed source.
				createdFileSet.Remove(sourceFilename);
			}
		}

		public void Rollback()
		{
			Log.Instance.Write("Rollback Begin");

			foreach (string file in createdFileSet)
			{
				try
				{
					File.Delete(file);
					Log.Instance.Write(string.Format("Deleted file: {0}", file));
				}
				catch(Exception e)
				{
					Log.Instance.Write(string.Format("Failed to delete file: {0}. Error: {1}", file, e.ToString()));
				}
			}
			createdFileSet.Clear();

			// Non-recursive Directory.Delete fails on non-empty folders. The set is walked in
			// reverse so that, when enumeration follows insertion, deeper folders created later go
			// before their parents.
			foreach (string directory in createdDirectorySet.Reverse())
			{
				try
				{
					Directory.Delete(directory);
					Log.Instance.Write(string.Format("Deleted directory: {0}", directory));
				}
				catch (Exception e)
				{
					Log.Instance.Write(string.Format("Failed to delete directory: {0}. Error: {1}", directory, e.ToString()));
				}
			}
			createdDirectorySet.Clear();

			Log.Instance.Write("Rollback End");
		}
	}
}
