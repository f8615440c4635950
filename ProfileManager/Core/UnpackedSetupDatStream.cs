/*
 * Memory stream filled in its constructor with setup data for one platform, read from the list
 * file beside the running program. Each listed file under x64\ or x86\ becomes a header followed
 * by its raw bytes. Without a list file the stream is empty. Either way it ends positioned at its
 * start.
 */
using System;
using System.IO;
using System.Text;

namespace Setup.Core
{
    /// <summary>
    /// Setup data (the format Packer reads) built from the files an administrative install left in its x64 or x86
    /// folder, for a setup started from there; empty when there are none
    /// </summary>
    public class UnpackedSetupDatStream : MemoryStream
    {
        public UnpackedSetupDatStream(bool x64)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string listFile = Path.Combine(folder, UnpackedFileList.ListFileName);
            string platformFolder = String.Format(@"{0}\", x64 ? "x64" : "x86");

            if (File.Exists(listFile))
            {
                foreach (string line in File.ReadAllLines(listFile))
                {
                    string[] columns = line.Split(UnpackedFileList.Separator);
                    // Lines with fewer than three columns, or for the other platform, are skipped.
                    if (columns.Length < 3 || !columns[0].StartsWith(platformFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    AddFile(String.Format(@"{0}\{1}", folder.TrimEnd('\\', '/'), columns[0]), columns[1], columns[2]);
                }
                Log.Instance.Write(String.Format("Setup data ({0}) from {1}: {2} bytes", x64 ? "x64" : "x86", listFile, Length));
            }

            // Rewinds after writing, so a reader starts at the first header.
            Seek(0, SeekOrigin.Begin);
        }

        private void AddFile(string file, string releaseVersion, string targetDir)
        {
            byte[] content = File.ReadAllBytes(file);

            StringBuilder tags = new StringBuilder();
            tags.Append(String.Format("TV:{0}", releaseVersion));
            // Example: release flag "both" and target "Addin\Bin" give tags
            // "TV:both,TD:Addin,TD:Bin". Empty segments, as from "\Addin\\Bin\", are dropped.
            foreach (string part in targetDir.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                tags.Append(String.Format(",TD:{0}", part));
            }

            // Header for a 1234-byte file a.dll: "#a.dll-(1234)-(TV:both,TD:Addin,TD:Bin);". The
            // length is the content's byte count, and only the file name, without folders, is
            // written.
            byte[] header = Encoding.GetEncoding(28591).GetBytes(String.Format("#{0}-({1})-({2});", Path.GetFileName(file.Replace('\\', '/')), content.Length, tags));
            Write(header, 0, header.Length);
            Write(content, 0, content.Length);
        }
    }
}
