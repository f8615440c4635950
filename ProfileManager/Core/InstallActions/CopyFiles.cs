/*
 * Copies the installation payload into Installer.Instance.SelectedFolder, with every copy made
 * through one shared FsManip so that Rollback can undo them. In an administrative install it
 * copies the running setup executable and its assemblies, and then uses ResourceManip to copy
 * resources into a Resources subfolder. Otherwise it copies each file in
 * Installer.Instance.UnpackedFiles into its target subfolder. It then places a renamed copy of the
 * setup, and its setup data, in an Uninstall subfolder. Copy errors are logged, mapped to a
 * localized message in m_lastError, and fail the installation.
 */
using System;
using System.IO;
using System.Reflection;

namespace Setup.Core.InstallActions
{
	public class CopyFiles : Base.InstallAction
	{
		/// <summary>
		/// Reads resources either from a resource assembly file or from a loose Resources
		/// directory. GetResourceNameList sets setupDll, and GetResourceStream uses it to choose
		/// the source, so the name list must be built before any stream is opened.
		/// </summary>
		private class ResourceManip
		{
			/// <summary>
			/// Both names are relative paths, so File.Exists and Directory.Exists resolve them
			/// against the process's current directory.
			/// </summary>
			private readonly string resourceAssemblyName = Installer.GetResourceAssemblyName();
			private readonly string resourcesDirName = "Resources";
			private Assembly setupDll;

			public ResourceManip()
			{
			}

			private string[] GetResourceNameList()
			{
				// The assembly takes precedence. Once it is loaded, setupDll is non-null and every
				// stream comes from its manifest resources.
				if (File.Exists(resourceAssemblyName))
				{
					setupDll = Assembly.LoadFrom(resourceAssemblyName);
					return setupDll.GetManifestResourceNames();
				}

				if (Directory.Exists(resourcesDirName))
				{
					// The directory entries are reduced to bare file names so that they have the
					// same form as resource names for the exclusion check and for the target name.
					string[] fileList = Directory.GetFiles(resourcesDirName);

					for (int i = 0; fileList.Length > i; i += 1)
					{
						fileList[i] = Path.GetFileName(fileList[i]);
					}

					return fileList;
				}

				// Returns null when neither the assembly nor the directory exists.
				return null;
			}

			private Stream GetResourceStream(string resourceName)
			{
				if (setupDll == null)
				{
					// With no assembly loaded, the resource name is a file name inside the
					// Resources directory, opened read-only.
					return new FileStream(String.Format(@"{0}\{1}", resourcesDirName, resourceName), FileMode.Open, FileAccess.Read);
				}

				return Tools.GetStream(resourceName, setupDll);
			}

			public void CopyResources(FsManip fsManip)
			{
				Log.Instance.Write("Copying Resources Started");

				var resourceNameList = GetResourceNameList();

				// Resources whose names exactly match one of these three entries are skipped.
				// Array.Exists uses String.Equals, which is case-sensitive.
				var excludedNamesList = new string[]
				{
					String.Format(@"{0}.Resources.setup.x86.dat", Installer.GetResourceSourceName()),
					String.Format(@"{0}.Resources.setup.x64.dat", Installer.GetResourceSourceName()),
					String.Format(@"{0}.Properties.Resources.resources", Installer.GetResourceSourceName())
				};

				// Resources always land in a Resources subfolder of the install folder, whatever
				// their source.
				var targetFolder = fsManip.CreateDir(Installer.Instance.SelectedFolder, resourcesDirName);

				foreach (string resourceName in resourceNameList)
				{
					if (Array.Exists(excludedNamesList, new Predicate<string>((s) => s.Equals(resourceName))))
					{
						Log.Instance.Write(string.Format("Skipped copy of resource: {0}", resourceName));
						continue;
					}

					var stream = GetResourceStream(resourceName);
					var targetFilename = string.Format(@"{0}\{1}", targetFolder, Installer.ResourceNameToFileName(resourceName));

					Log.Instance.Write(String.Format("Copying resource {0}", resourceName));
					fsManip.CopyStreamToFile(stream, targetFilename);
				}

				Log.Instance.Write("Copying Resources Completed");
			}
		}

		/// <summary>
		/// A single FsManip records every directory and file created by this action, so Rollback
		/// can undo all of them.
		/// </summary>
		private FsManip fsManip = new FsManip();

		public CopyFiles()
			: base(Localizer.Instance.GetText("COPY_FILES"))
		{
		}

		public override void Commit()
		{
			Log.Instance.Write("Commiting copy files");

			try
			{
				if (Installer.Instance.InitializeAs == Installer.Initialization.AdministrativeInstall)
				{
					CopyItself(null, Installer.Instance.ExeName);
					var resourceManip = new ResourceManip();
					resourceManip.CopyResources(fsManip);
				}
				else
				{
					foreach (Installer.UnpackedFile uf in Installer.Instance.UnpackedFiles)
					{
						var targetDir = fsManip.CreateDir(Installer.Instance.SelectedFolder, uf.TargetDir);
						string targetFilename = String.Format(@"{0}\{1}", targetDir, uf.FileName);
						fsManip.CopyFile(uf.SourceFullPath, targetFilename);
					}

					// In a normal install the setup copy goes into the Uninstall subfolder under
					// the fixed name OutlookSync.exe, with its setup data beside it.
					CopyItself("Uninstall", Installer.Instance.ExeName, "OutlookSync.exe");
					CopySetupData("Uninstall");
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
		}

		private void CopyItself(string targetFolder, string exeName, string targetFilename = null)
		{
			Log.Instance.Write("Copying itself");

			var setupFolder = fsManip.CreateDir(Installer.Instance.SelectedFolder, targetFolder);
			// When no target name is given, the executable's own file name is kept. For example,
			// exeName "C:\\x\\setup.exe" with a null targetFilename gives setupFolder\\setup.exe.
			string targetSetup = String.Format(@"{0}\{1}", setupFolder, targetFilename ?? Path.GetFileName(exeName));

			fsManip.CopyFile(Installer.Instance.ExeName, targetSetup);
			// The assemblies that the setup executable needs are copied into the same folder,
			// through the same FsManip so that they roll back too.
			Install.AddProfileManager.CopyAssemblies(fsManip, Installer.Instance.ExeName, setupFolder);
		}

		/// <summary>
		/// Copies the setup data of a setup started from an administrative install folder (setup.files and the packed files
		/// it lists, read by UnpackedSetupDatStream) beside the copy of the setup, where its uninstall finds the installed files
		/// </summary>
		private void CopySetupData(string targetFolder)
		{
			// The trailing separator is trimmed so that the formatted paths below do not contain a
			// doubled backslash.
			string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
			string listFile = String.Format(@"{0}\{1}", folder, UnpackedFileList.ListFileName);

			if (File.Exists(listFile))
			{
				var setupFolder = fsManip.CreateDir(Installer.Instance.SelectedFolder, targetFolder);
				foreach (string line in File.ReadAllLines(listFile))
				{
					// Lines with fewer than three columns are skipped. The first column is a path
					// relative to the setup folder.
					string[] columns = line.Split(UnpackedFileList.Separator);
					if (columns.Length < 3)
					{
						continue;
					}
					// This creates the subfolder part of the relative path. For example,
					// "x64\\a\\b.dll" gives "x64\\a". With no backslash, LastIndexOf returns -1,
					// Max turns it into 0, and the subfolder is empty.
					fsManip.CreateDir(setupFolder, columns[0].Substring(0, Math.Max(columns[0].LastIndexOf('\\'), 0)));
					fsManip.CopyFile(String.Format(@"{0}\{1}", folder, columns[0]), String.Format(@"{0}\{1}", setupFolder, columns[0]));
				}
				// The list file itself is copied after the files it names.
				fsManip.CopyFile(listFile, String.Format(@"{0}\{1}", setupFolder, UnpackedFileList.ListFileName));
			}
		}
	}
}
