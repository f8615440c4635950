/*
 * Static helpers save strings, base64 text and byte arrays to files, and read files back as bytes,
 * base64 or UTF-8 text. The save methods create a missing parent directory first and return false
 * without touching disk when the input or path is empty. The two Load methods both go through
 * ReadFile, and GetTempDirectory creates a new randomly named folder under the system temp path.
 */
using System;
using System.IO;
using System.Text;

namespace Zaltavex.GarviTra.Other
{
    public static class QuickFile
    {
        /// <summary>
        /// Appends to an existing file rather than replacing it, and returns true only after the
        /// write succeeds; I/O exceptions propagate to the caller once the finally block has closed
        /// the writer.
        /// </summary>
        public static bool SaveStringToFile(string inputString, string filePath)
        {
            var result = false;
            if (!string.IsNullOrEmpty(inputString) && !string.IsNullOrEmpty(filePath))
            {
                StreamWriter file = null;
                try
                {
                    var fileDir = Path.GetDirectoryName(filePath);
                    // For a bare name such as log.txt, GetDirectoryName returns an empty string,
                    // so the file goes to the current directory and no folder is created.
                    if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
                    {
                        Directory.CreateDirectory(fileDir);
                    }

                    if (File.Exists(filePath))
                    {
                        file = File.AppendText(filePath);
                    }
                    else
                    {
                        file = File.CreateText(filePath);
                    }

                    file.Write(inputString);
                    result = true;
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get temporary directory.
        /// </summary>
        /// <returns>Return a directory name in tempoerary path.</returns>
        public static string GetTempDirectory()
        {
            string tempDirectory;
            do
            {
                // GetRandomFileName gives an 8.3-style random name; the loop retries until no
                // folder by that name exists, then creates it.
                tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            } while (Directory.Exists(tempDirectory));

            Directory.CreateDirectory(tempDirectory);

            return tempDirectory;
        }

        /// <summary>
        /// An invalid base64 string makes Convert.FromBase64String throw FormatException before
        /// anything is written, while an empty or null string returns false.
        /// </summary>
        public static bool SaveBase64StringToFile(string inputString, string filePath)
        {
            if (!string.IsNullOrEmpty(inputString))
            {
                var content = Convert.FromBase64String(inputString);
                return SaveDataToFile(content, filePath);
            }

            return false;
        }

        public static bool SaveDataToFile(byte[] data, string filePath)
        {
            var result = false;
            if (data != null && !string.IsNullOrEmpty(filePath))
            {
                FileStream file = null;
                try
                {
                    var fileDir = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
                    {
                        Directory.CreateDirectory(fileDir);
                    }

                    // Unlike SaveStringToFile, File.Create truncates an existing file, so the data
                    // replaces what was there; 1024 is the buffer size.
                    file = File.Create(filePath, 1024);
                    if (file != null)
                    {
                        file.Write(data, 0, data.Length);
                        result = true;
                    }
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }

            return result;
        }

        public static byte[] ReadFile(string filePath)
        {
            //http://msdn.microsoft.com/en-us/library/system.io.file.readallbytes.aspx

            // Open file for reading
            var file = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            try
            {
                // Create a byte array of file stream length
                var length = (int)file.Length;
                var bytes = new byte[length];

                // Read blocks of bytes from stream until the byte array is filled
                var offset = 0;
                int read;
                // Each pass asks only for the bytes still missing. For a 10-byte file, once offset
                // reaches 10 the request is for 0 bytes, Read returns 0 and the loop ends.
                while ((read = file.Read(bytes, offset, length - offset)) > 0)
                {
                    offset += read;
                }

                // Return the byte data
                return bytes;
            }
            finally
            {
                // Close the File Stream
                file.Close();
            }
        }

        public static string LoadFileToBase64String(string filePath)
        {
            var data = ReadFile(filePath);

            // Convert the binary input into Base64 UUEncoded output 
            return Convert.ToBase64String(data);
        }

        public static string LoadFileToUTF8String(string filePath)
        {
            var data = ReadFile(filePath);
            // Encoding.UTF8.GetString does not strip a byte order mark, so a file that starts with
            // one yields a leading U+FEFF character.
            return Encoding.UTF8.GetString(data);
        }
    }
}
