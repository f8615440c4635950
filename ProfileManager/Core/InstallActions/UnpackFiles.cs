/*
 * Extracts packed files from an installer stream, in which each entry is a header read by
 * Packer.ReadLine (file name, release tag, target subfolder, size) followed by that many bytes. An
 * administrative install copies the x64 and x86 streams as stored into x64 and x86 subfolders of
 * the install folder, and then saves the file list for uninstall. Otherwise DataStream is
 * decompressed into TempPath, keeping only the entries that match the chosen release or debug
 * build. Each extracted file is recorded both in m_unpackedFileList and in
 * Installer.Instance.UnpackedFiles, which CopyFiles and CleanupFiles later read. Rollback undoes
 * the FsManip changes and the list.
 */
using System;
using System.IO;
using Setup.Core.InstallActions.CommonActions;

namespace Setup.Core.InstallActions
{
	public class UnpackFiles : Base.InstallAction
	{
		private FsManip fsManip = new FsManip();

		private Stream m_selectedStream;

		private UnpackedFileList m_unpackedFileList = new UnpackedFileList();

		public UnpackFiles() : base(Localizer.Instance.GetText("UNPACK_FILES"))
		{
		}

		public override void Commit()
		{
			try
			{
				string installLocation;
				bool decompress = true;

				if (Installer.Instance.InitializeAs == Installer.Initialization.AdministrativeInstall)
				{
					// Unpack x64 files into x64 folder

					m_selectedStream = Installer.Instance.X64Stream;
					// SelectedFolder is created here because this step runs before the x64 and x86
					// subfolders are made under its normalized path.
					Directory.CreateDirectory(Installer.Instance.SelectedFolder);
					installLocation = fsManip.CreateDir(Installer.Instance.SelectedFolderNormalized, "x64");
					decompress = false; // There is nothing to decompress, it will copy itself when starting setup
					UnpackFilesFromSelectedStream(installLocation, decompress);

					// Unpack x86 files into x86 folder
					m_selectedStream = Installer.Instance.X86Stream;
					// The x86 stream is unpacked by the shared call below, with decompress still
					// false from the x64 pass.
					installLocation = fsManip.CreateDir(Installer.Instance.SelectedFolderNormalized, "x86");

				}
				else
				{
					// Unpack install files into temp folder
					m_selectedStream = Installer.Instance.DataStream;
					installLocation = Installer.Instance.TempPath;
					Directory.CreateDirectory(installLocation);
				}

				// Unpack files from above selected destination
				UnpackFilesFromSelectedStream(installLocation, decompress);

				// The list is saved only for an administrative install, after both streams are
				// done.
				if (Installer.Instance.InitializeAs == Installer.Initialization.AdministrativeInstall)
				{
					// Save unpacked files list - This information is needed for uninstallation
					m_unpackedFileList.Save();
				}
			}
			catch (DirectoryNotFoundException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_DIRNOTFOUND");
				Installer.Instance.Installation.Fail();
			}
			catch (IOException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_IOPROBLEM");
				Installer.Instance.Installation.Fail();
			}
			catch (NotSupportedException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_NOTSUPPORTED");
				Installer.Instance.Installation.Fail();
			}
			catch (UnauthorizedAccessException exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_UNAUTHORIZED");
				Installer.Instance.Installation.Fail();
			}
			catch (Exception exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));

				m_lastError = Localizer.Instance.GetText("EXCP_GENERAL");
				Installer.Instance.Installation.Fail();
			}
		}

		public override void Rollback()
		{
			fsManip.Rollback();
			m_unpackedFileList.Rollback();
		}

		private void UnpackFilesFromSelectedStream(string installLocation, bool decompress)
		{
			// Rewinding makes each pass start at the first header, so the stream must be seekable.
			m_selectedStream.Seek(0, SeekOrigin.Begin);

			while (Packer.ReadLine(m_selectedStream, out string fileName, out string releaseVersion, out string targetDir, out int binarySize))
			{
				bool skip;

				if (Installer.Instance.InitializeAs != Installer.Initialization.AdministrativeInstall)
				{
					// An entry is kept when its tag is "both", or matches the chosen build. For
					// example, "debug" with InstallDebugVersion false is not "both", fails the
					// release test and fails the debug test, so skip is true. Any other tag is
					// always skipped.
					skip = releaseVersion != "both" && !((releaseVersion == "release" && !Installer.Instance.InstallDebugVersion) || (releaseVersion == "debug" && Installer.Instance.InstallDebugVersion));
				}
				else
				{
					skip = false;
				}

				if (skip)
				{
					// A skipped entry's body is jumped over so that the next ReadLine starts at
					// the next header.
					m_selectedStream.Seek(binarySize, SeekOrigin.Current);
				}
				else
				{
					string targetFilename = String.Format(@"{0}\{1}", fsManip.CreateDir(installLocation, targetDir), fileName);
					Log.Instance.Write(String.Format("{0} {1}, {2}", decompress ? "Decompressing" : "Unpacking", fileName, targetFilename));

					ExtractFileFromStream(targetFilename, binarySize, decompress);
					m_unpackedFileList.Add(targetFilename, releaseVersion, targetDir);
					// The entry is appended to the shared list that CopyFiles copies from and
					// CleanupFiles deletes.
					Installer.Instance.UnpackedFiles.Add(new Installer.UnpackedFile()
					{
						SourceFullPath = targetFilename,
						FileName = fileName,
						TargetDir = targetDir
					});
				}
			}
		}

		private void ExtractFileFromStream(string targetFileName, int size, bool decompress)
		{
			// A compressed entry is first written to a temporary file, and DecompressAndRemoveFile
			// then turns it into the target file.
			var compressedFileName = decompress ? Path.GetTempFileName() : null;

			// Exactly size bytes are copied from the current position, which leaves the stream at
			// the next header.
			fsManip.CopyStreamPartToFile(m_selectedStream, size, decompress ? compressedFileName : targetFileName);
			if (decompress)
			{
				fsManip.DecompressAndRemoveFile(compressedFileName, targetFileName);
			}
		}
	}
}
