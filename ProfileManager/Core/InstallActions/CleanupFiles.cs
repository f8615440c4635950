/*
 * Deletes the files that an earlier unpack step recorded in Installer.Instance.UnpackedFiles, then
 * removes a few leftover files and folders from the install and log locations. If the list is
 * null, the installation is failed at once. A file that cannot be deleted logs the error, stores a
 * localized message and fails the installation, but the loop still goes on to the remaining files.
 * Errors in the second phase, which handles the extra files, the temp folder and the old logs, are
 * only logged. Rollback does nothing beyond logging.
 */
using System;
using System.IO;
using Zaltavex.OutlookConnectorStorage.Settings;

namespace Setup.Core.InstallActions
{
    public class CleanupFiles : Base.InstallAction
	{
		public CleanupFiles() : base(Localizer.Instance.GetText("CLEANUP_FILES"))
		{
		}

		public override void Commit()
		{
			Log.Instance.Write("Commiting cleanup files");

			// A null list means no unpack step has filled it. Nothing can be cleaned, so the
			// installation is failed instead of the loop throwing a NullReferenceException.
			if (Installer.Instance.UnpackedFiles == null)
			{
				Log.Instance.Write("Unpacked files are empty");
				Installer.Instance.Installation.Fail();
				return;
			}

			// Every failing file overwrites m_lastError, so only the message for the last failure
			// remains. Fail may be called once for each failing file.
			foreach (Installer.UnpackedFile uf in Installer.Instance.UnpackedFiles)
			{
				try
				{
					Log.Instance.Write(String.Format("Deleting {0}", uf.SourceFullPath));
					File.Delete(uf.SourceFullPath);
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

			try
			{
				Tools.DeleteFile(String.Format(@"{0}\internalreleasenotes.txt", Installer.Instance.SelectedFolder));
				Tools.DeleteFile(String.Format(@"{0}\IceWarp Outlook Sync.pdf", Installer.Instance.SelectedFolder));

				// The debug symbol and map files are removed from the install folder only when the
				// release build was installed.
				if (Installer.Instance.InstallDebugVersion == false)
				{
					Tools.DeleteFile(String.Format(@"{0}\Redemption64.dbg", Installer.Instance.SelectedFolder));
					Tools.DeleteFile(String.Format(@"{0}\Redemption64.map", Installer.Instance.SelectedFolder));
					Tools.DeleteFile(String.Format(@"{0}\Redemption.map", Installer.Instance.SelectedFolder));
				}

				// TempPath is where UnpackFiles extracts the files in a normal install. It is
				// handed to DeleteEmptyDirectory once the loop has removed the files.
				Tools.DeleteEmptyDirectory(Installer.Instance.TempPath);

				// The parent of the old logs directory is touched only when DeleteLogsDirectory
				// returns true.
				if (LogsPaths.DeleteLogsDirectory(LogsPaths.GetOldLogsDirectory()))
				{
					Tools.DeleteEmptyDirectory(LogsPaths.GetOldLogsParentDirectory());
				}
			}
			catch (Exception exc)
			{
				// Failures in this cleanup phase are only logged. They do not fail the
				// installation and do not set m_lastError.
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
			}
		}

		public override void Rollback()
		{
			Log.Instance.Write("Cleanup files cannot be rolled back");
		}
	}
}
