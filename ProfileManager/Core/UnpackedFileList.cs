using System;
using System.Collections.Generic;
using System.IO;

namespace Setup.Core
{
    /// <summary>
    /// List of the files an administrative install unpacked (still packed, in the x64 and x86 folders), saved beside
    /// the copied setup; UnpackedSetupDatStream builds the setup data from it again
    /// </summary>
    public class UnpackedFileList
    {
        /// <summary>
        /// Name of the saved list in the administrative install folder
        /// </summary>
        public const string ListFileName = "setup.files";

        /// <summary>
        /// Separates the columns of a line: file (relative to the folder), deploy flag (release, debug, both), target folder
        /// </summary>
        public const char Separator = '|';

        /// <summary>
        /// Each entry is {file, deploy flag, target folder}. Add stores null flags and targets as
        /// empty strings.
        /// </summary>
        private readonly List<string[]> m_files = new List<string[]>();
        private string m_savedList;

        public void Add(string file, string releaseVersion, string targetDir)
        {
            m_files.Add(new string[] { file, releaseVersion ?? string.Empty, targetDir ?? string.Empty });
        }

        /// <summary>
        /// Writes one line per entry to SelectedFolderNormalized followed by ListFileName. They are
        /// joined with no separator, so the folder must end in one. Paths inside the folder become
        /// relative: folder "C:\A\" with "C:\A\x64\a.cab" gives "x64\a.cab|release|bin".
        /// </summary>
        public void Save()
        {
            string folder = NormalizePath(Installer.Instance.SelectedFolderNormalized);
            string listFile = String.Format(@"{0}{1}", Installer.Instance.SelectedFolderNormalized, ListFileName);

            using (StreamWriter writer = File.CreateText(listFile))
            {
                // Set right after the file is created, so Rollback also removes a list left half
                // written by an exception.
                m_savedList = listFile;
                foreach (string[] file in m_files)
                {
                    string relativePath = NormalizePath(file[0]);
                    if (relativePath.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    {
                        relativePath = relativePath.Substring(folder.Length);
                    }
                    writer.WriteLine(String.Join(Separator.ToString(), new string[] { relativePath.TrimStart('\\'), file[1], file[2] }));
                }
            }

            Log.Instance.Write(String.Format("Saved list of {0} unpacked files: {1}", m_files.Count, listFile));
        }

        public void Rollback()
        {
            // Does nothing before Save or after an earlier Rollback.
            if (!String.IsNullOrEmpty(m_savedList))
            {
                try
                {
                    File.Delete(m_savedList);
                    Log.Instance.Write(String.Format("Deleted file: {0}", m_savedList));
                }
                catch (Exception e)
                {
                    Log.Instance.Write(String.Format("Failed to delete file: {0}. Error: {1}", m_savedList, e.Message));
                }
                m_savedList = null;
            }
        }

        /// <summary>
        /// Backslashes only, no doubled ones
        /// </summary>
        public static string NormalizePath(string path)
        {
            // Null becomes empty, and "a//b\\\c" becomes "a\b\c".
            string normalized = (path ?? string.Empty).Replace('/', '\\');
            while (normalized.Contains(@"\\"))
            {
                normalized = normalized.Replace(@"\\", @"\");
            }
            return normalized;
        }
    }
}
