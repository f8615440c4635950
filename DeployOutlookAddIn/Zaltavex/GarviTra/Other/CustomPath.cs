using System;
using System.IO;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.GarviTra.Other
{
    /// <summary>
    /// Path class only completed
    /// </summary>
    public class CustomPath
    {
        /// <summary>
        /// Object with immediately initialization 
        /// </summary>
        private static readonly object m_locker = new object();
        /// <summary>
        /// Every access creates a new Random instance.
        /// </summary>
        public static Random StaticRandom
        {
            get
            {
                return new Random();
            }

        }

        /// <summary>
        /// Get Temporary file name with extension.
        /// </summary>
        /// <param name="path">The path of the file</param>
        /// <returns>Return the file name with full path</returns>
        public static string GetTempFileName(string path)
        {
            // Creates the file in the given directory, with no prefix and the "tmp" extension.
            return GetTempFileName(path, string.Empty, Extensions.Tmp);
        }


        /// <summary>
        /// Get Temporary file name with extension.
        /// </summary>
        /// <returns>Return the file name with full path</returns>
        public static string GetTempFileName()
        {
            // Uses the system temporary directory.
            return GetTempFileName(string.Empty, Extensions.Tmp);
        }


        /// <summary>
        /// Get temporary File
        /// </summary>
        /// <param name="prefix">Prefix name of file</param>
        /// <param name="extension">Extension name of file</param>
        /// <returns>Return file name</returns>
        public static string GetTempFileName(string prefix, string extension)
        {
            return GetTempFileName(Path.GetTempPath(), prefix, extension);
        }

        /// <summary>
        /// Method that retuns temporary file.
        /// </summary>
        /// <param name="path">Path of file</param>
        /// <param name="prefix">Prefix of file name</param>
        /// <param name="extension">Extension of file</param>
        public static string GetTempFileName(string path, string prefix, string extension)
        {
            string fileName;
            // The lock makes the existence check and the file creation one step for callers in
            // this process. Creating the empty file reserves the name before the lock is released.
            lock (m_locker)
            {
                do
                {
                    // Name is prefix + "iwc" + (TickCount plus 0–499) + "." + extension. For
                    // example, an empty prefix, tick 1000 and random 42 give "iwc1042.tmp".
                    fileName = Path.Combine(path, string.Format("{0}iwc{1}.{2}", prefix, Environment.TickCount + StaticRandom.Next(500), extension));

                } while (File.Exists(fileName));

                Logger.Write($"Creating temp file {fileName}");
                var stream = File.Create(fileName);
                stream.Close();
            }

            return fileName;
        }

        /// <summary>
        /// Contain a lits of Extensions
        /// </summary>
        public class Extensions
        {
            /// <summary>
            /// Tmp extension
            /// </summary>
            public static string Tmp = "tmp";

            /// <summary>
            /// Exe extension
            /// </summary>
            public static string Exe = "exe";
        }
    }
}
