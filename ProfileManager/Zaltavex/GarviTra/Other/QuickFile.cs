using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Zaltavex.GarviTra.Other
{
    public static class QuickFile
    {
        /// <summary>
        /// Writes given message into specified file path. Also checks if file not already exists .
        /// If so then message is appended otherwise file is created.
        /// </summary>
        /// <param name="inputString">Input string we want to write into file.</param>
        /// <param name="filePath">Path where compiled logs file is stored.</param>
        /// <returns>Returns true if everything goes ok, otherwise returns false.</returns>
        public static bool SaveStringToFile(string inputString, string filePath)
        {
            // Null or empty text or path returns false and touches nothing; I/O errors are thrown,
            // not turned into false.
            var result = false;
            if (!String.IsNullOrEmpty(inputString) && !String.IsNullOrEmpty(filePath))
            {
                StreamWriter sw = null;
                try
                {
                    var directory = Path.GetDirectoryName(filePath);
                    // A bare file name has no directory part and is written relative to the
                    // current directory.
                    if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // Existing files are appended to; new ones are created.
                    if (File.Exists(filePath))
                    {
                        sw = File.AppendText(filePath);
                    }
                    else
                    {
                        sw = File.CreateText(filePath);
                    }
                    sw.Write(inputString);
                    result = true;
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }

            return result;
        }

        public static string GetTempDirectory()
        {
            string tempDirectory;
            do
            {
                // Retries random names until one is not in use, then creates that directory.
                tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }
            while (Directory.Exists(tempDirectory));
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        /// <summary>
        /// Writes given base64 message into specified file path. Also checks if file not already exists .
        /// If so then is overwritten otherwise created.
        /// </summary>
        /// <param name="inputString">Input string we want to write into file.</param>
        /// <param name="filePath">Path where compiled logs file is stored.</param>
        /// <returns>Returns true if everything goes ok, otherwise returns false.</returns>
        public static bool SaveBase64StringToFile(string inputString, string filePath)
        {
            var result = false;
            // Empty text returns false; text that is not valid base64 throws FormatException.
            if (!String.IsNullOrEmpty(inputString))
            {
                result = SaveDataToFile(Convert.FromBase64String(inputString), filePath);
            }

            return result;
        }

        /// <summary>
        /// Writes given data into specified file path. Also checks if file not already exists .
        /// If so then is overwritten otherwise created.
        /// </summary>
        /// <param name="data">Input data we want to write into file.</param>
        /// <param name="filePath">Path where our file will be stored.</param>
        /// <returns>Returns true if everything goes ok, otherwise returns false.</returns>
        public static bool SaveDataToFile(byte[] data, string filePath)
        {
            var result = false;
            if (data != null && !String.IsNullOrEmpty(filePath))
            {
                FileStream fs = null;
                try
                {
                    var directory = Path.GetDirectoryName(filePath);
                    if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // File.Create truncates an existing file; an empty array leaves a zero-length
                    // file and still returns true.
                    fs = File.Create(filePath, 1024);
                    if (fs != null)
                    {
                        fs.Write(data, 0, data.Length);
                        result = true;
                    }
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads all data from specified file path.
        /// </summary>
        /// <param name="filePath">Path of the file we want to read.</param>
        /// <returns>Returns data from file.</returns>
        public static byte[] ReadFile(string filePath)
        {
            var data = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            byte[] buffer;
            try
            {
                // The length is cast to int, so the file must be smaller than 2 GiB.
                var length = (int)data.Length;
                buffer = new byte[length];
                int sum;
                var num = 0;
                // Read may return fewer bytes than asked, so it loops; e.g. a 10-byte file read as
                // 6 then 4 bytes, after which 0 bytes are requested and 0 returned.
                while ((sum = data.Read(buffer, num, length - num)) > 0)
                    num += sum;
            }
            finally
            {
                data.Close();
            }

            return buffer;
        }


        /// <summary>
        /// Returns file data encoded to base64 string.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string LoadFileToBase64String(string filePath)
        {
            return Convert.ToBase64String(ReadFile(filePath));
        }
        
        /// <summary>
        /// Returns file data decoded as UTF8 string.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string LoadFileToUTF8String(string filePath)
        {
            var data = ReadFile(filePath);
            // A UTF-8 byte order mark at the start is kept as U+FEFF in the result.
            return System.Text.Encoding.UTF8.GetString(data);
        }
    }
}
