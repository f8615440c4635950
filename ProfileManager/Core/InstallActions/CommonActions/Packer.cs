/*
 * Parses one packed-file header at a time from a stream. Bytes are read up to a ';' terminator,
 * matched against a "#name-(size)-(flags)" pattern, and split into file name, payload size,
 * release version and target folder. The stream is left just past the ';', so a caller can read or
 * skip the payload bytes that follow.
 */
namespace Setup.Core.InstallActions.CommonActions
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    public class Packer
    {
        public static bool ReadLine(System.IO.Stream stream, out string fileName, out string releaseVersion, out string targetDir, out int size)
        {
            bool retVal = true;
            StringBuilder builder = new StringBuilder();
            Regex regex = new Regex(@"#(?<FILENAME>.+)-\((?<SIZE>.+)\)-\((?<DEPLOYFLAG>.+)\)");
            fileName = null;
            releaseVersion = String.Empty;
            targetDir = String.Empty;
            size = 0;

            int b = -1;
            // Each byte is cast straight to a char, so the header is read at one byte per
            // character. If the stream ends (-1) before a ';' arrives, the method returns false.
            while (stream.CanRead && (b = stream.ReadByte()) != ';' && b != -1)
            {
                builder.Append((char)b);
            }

            if (b != -1)
            {
                string line = builder.ToString();

                Match match = regex.Match(line);
                if (retVal = match.Success)
                {
                    fileName = match.Groups["FILENAME"].Value;
                    // This replaces the match result. A size that is not an integer also returns
                    // false, although fileName has already been set.
                    retVal = int.TryParse(match.Groups["SIZE"].Value, out size);
                    string[] tags = match.Groups["DEPLOYFLAG"].Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    StringBuilder targetDirBuilder = new StringBuilder();
                    // Example: flags "TV:2.1,TD:bin,TD:x86" give releaseVersion "2.1" and
                    // targetDir "bin\x86\". A later TV: tag replaces an earlier one, and tags with
                    // any other three-character prefix are ignored.
                    foreach (string tag in tags)
                    {
                        string tagTypeName = tag.Substring(0, 3);
                        string tagValue = tag.Substring(3, tag.Length - 3);
                        switch (tagTypeName)
                        {
                            case "TV:":
                                releaseVersion = tagValue;
                                break;
                            case "TD:":
                                targetDirBuilder.Append(String.Format("{0}\\", tagValue));
                                break;
                        }
                    }
                    targetDir = targetDirBuilder.ToString();
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
