using System;
using System.IO;
using System.Linq;

namespace Zaltavex.GarviTra.Other
{
    public class CustomPath
    {
        #region Enums

        /// <summary>
        /// Helper class which prevents from passing bad files extensions.
        /// </summary>
        public class Extensions
        {
            #region Members

            // Helper members for more accurate selector.
            public static string Tmp = "tmp";
            /// <summary>
            /// Extensions carry no leading dot; GetTempFileName inserts it.
            /// </summary>
            public static string Exe = "exe";

            #endregion
        }

        /// <summary>
        /// Identifies what extensions can be passed within temporary directories and temporary files.
        /// </summary>
        public enum ExtensionType
        {
            Exe,
            Tmp
        }

        #endregion

        #region Members

        /// <summary>
        /// Contains maximum value of how many attempts we try to create temporary file.
        /// </summary>
        const int m_maxAttempts = 100000000;

        /// <summary>
        /// Lock to prevent problems with file name creation collision.
        /// </summary>
        private static readonly object m_locker = new object();

        #endregion

        /// <summary>
        /// Returns temporary file name and subsequent checking if this file is already in use.
        /// </summary>
        /// <returns></returns>
        public static string GetTempFileName()
        {
            return GetTempFileName(string.Empty, ExtensionType.Tmp);
        }

        /// <summary>
        /// Returns temporary file name and subsequent checking if this file is already in use.
        /// Allows also to set prefix for file name and file extension.
        /// </summary>
        /// <param name="prefix">Prefix of temporary file.</param>
        /// <param name="type">Type of extetnsion, currently './Exe' and './Tmp'</param>
        /// <returns>Returns created file path.</returns>
        public static string GetTempFileName(string prefix, ExtensionType type)
        {
            switch (type)
            {
                case CustomPath.ExtensionType.Exe:
                    {
                        return GetTempFileName(prefix, CustomPath.Extensions.Exe);
                    }
                case CustomPath.ExtensionType.Tmp:
                // Any value outside the enum falls back to the tmp extension.
                default:
                    {
                        return GetTempFileName(prefix, CustomPath.Extensions.Tmp);
                    }
            }
        }

        /// <summary>
        /// Helper method for GetTempFileName publics.
        /// </summary>
        /// <param name="prefix">Prefix of temporary file.</param>
        /// <param name="extension">Extension of temporary file.</param>
        /// <returns></returns>
        private static string GetTempFileName(string prefix, string extension)
        {
            var tmpDir = Path.GetTempPath();
            string tmpFile;
            // The lock only serializes callers inside this process, covering both the choice of
            // name and the creation of the file.
            lock (m_locker)
            {
                var attempt = 0;
                do
                {
                    // Result is temp path, then prefix, then "iwc", then ticks. Ticks advance in
                    // 100 ns steps, so a retry usually gets a new name.
                    tmpFile = string.Format("{0}{3}iwc{1}.{2}", tmpDir, DateTime.Now.Ticks, extension, prefix);
                    ++attempt;
                }
                while (File.Exists(tmpFile) && attempt < m_maxAttempts);

                // Creating the empty file at once reserves the name, so the next caller sees it
                // through File.Exists. If the attempt limit is reached, File.Create truncates the
                // existing file.
                File.Create(tmpFile).Close();
            }

            return tmpFile;
        }
    }
}
