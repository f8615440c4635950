/*
 * Creates Installer.Instance.SelectedFolder when it does not exist and remembers in
 * m_folderCreated whether it did so. Rollback deletes the folder only when this action created it
 * and the run is not a repair, so a folder that already existed is never removed. Commit errors
 * are mapped to localized messages and fail the installation, while Rollback errors are only
 * logged.
 */
using System;
using System.IO;

namespace Setup.Core.InstallActions
{
	public class CreateFolders : Base.InstallAction
	{
		/// <summary>
		/// This flag is set only after CreateDirectory succeeds. It guards Rollback against
		/// deleting a folder that existed before the installation.
		/// </summary>
		private bool m_folderCreated = false;

		public CreateFolders() : base(Localizer.Instance.GetText("CREATE_FOLDERS"))
		{
		}

		public override void Commit()
		{
			try
			{
				// An existing folder is reused as it is and m_folderCreated stays false.
				if (!Directory.Exists(Installer.Instance.SelectedFolder))
				{
					Directory.CreateDirectory(Installer.Instance.SelectedFolder);
					m_folderCreated = true;
					Log.Instance.Write(String.Format("Folder {0} created", Installer.Instance.SelectedFolder));
				}
				else
				{
					Log.Instance.Write(String.Format("Folder {0} already exists", Installer.Instance.SelectedFolder));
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
			try
			{
				// A repair never removes the folder, even if this action created it.
				if (Installer.Instance.InitializeAs != Installer.Initialization.Repair)
				{
					if (m_folderCreated && Directory.Exists(Installer.Instance.SelectedFolder))
					{
						// The delete is recursive, so it also removes anything that other actions
						// copied into the folder.
						Directory.Delete(Installer.Instance.SelectedFolder, true);
					}

					Log.Instance.Write(String.Format("Folder {0} deleted", Installer.Instance.SelectedFolder));
				}
			}
			catch (Exception exc)
			{
				Log.Instance.Write(String.Format("{0} {1}", exc.Message, exc.StackTrace));
			}
		}
	}
}
