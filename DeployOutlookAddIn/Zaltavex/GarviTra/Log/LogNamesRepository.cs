using System;
using System.Text.RegularExpressions;

namespace Zaltavex.GarviTra.Log
{
    /// <summary>
    /// Manages the name of the directories and files used by the logger.
    /// </summary>
    public class LogNamesRepository
    {
        /// <summary>
        /// Set when the directory name has been generated.
        /// </summary>
        private static bool m_directoryGenerated;

        /// <summary>
        /// Directory name for the logger.
        /// </summary>
        private static string m_directoryName;

        /// <summary>
        /// Regex to determine format of a log file.
        /// </summary>
        private static readonly Regex RgxLogFileName = new Regex("^[0-9]{2}-[0-9]{2}-[0-9]{4}.txt$");

        /// <summary>
        /// LogNamesRepository constructor
        /// </summary>
        private LogNamesRepository()
        {
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static LogNamesRepository Instance => Nested.instance;


        /// <summary>
        /// Get the filename based on date.
        /// </summary>
        /// <returns>Returns the generated filename.</returns>
        public static string GetFileName()
        {
            // DateTime.Now is read once, so every candidate in the loop shares the same timestamp
            // and only the counter changes.
            var date = DateTime.Now;
            var i = 0;
            string ret;

            do
            {
                // "hh" is the 12-hour clock, so morning and evening runs can give the same name;
                // the __i counter separates them. File.Exists resolves the name against the
                // current directory.
                ret = $"{date:MM_dd_yyyy_hh_mm_ss}__{i}.txt";
                i++;
            } while (System.IO.File.Exists(ret) && i < 100);

            return ret;
        }

        /// <summary>
        /// Determines if given parameter is a valid logfile name. 
        /// </summary>
        public static bool IsLogFileName(string fileName)
        {
            // Matches the names built by GetDateFileName, such as "MM-dd-yyyy.txt".
            return RgxLogFileName.IsMatch(fileName);
        }

        /// <summary>
        /// Get file name for daily based files.
        /// </summary>
        public static string GetDateFileName()
        {
            var date = DateTime.Now;
            return $"{date:MM-dd-yyyy}.txt";
        }

        /// <summary>
        /// Get the directory name.
        /// </summary>
        /// <returns>Returns the directory name.</returns>
        public static string GetDirectoryName()
        {
            return GetDirectoryName(string.Empty);
        }

        /// <summary>
        /// Get the directory name.
        /// </summary>
        /// <param name="initialDirectory">Initial path containing the directory</param>
        /// <param name="force">Whether the generator must generate the name.</param>
        public static string GetDirectoryName(string initialDirectory, bool force = false)
        {
            // The name is computed once per process and cached in static state. Pass force to
            // build a fresh one.
            if (!m_directoryGenerated || force)
            {
                var date = DateTime.Now;
                var i = 0;
                do
                {
                    // Format is MMddyyyy@hhmmss#i under initialDirectory; i counts up until a
                    // directory of that name does not exist.
                    m_directoryName = System.IO.Path.Combine(initialDirectory,
                        $"{date:MMddyyyy}@{date:hhmmss}#{i}");

                    i++;
                } while (System.IO.Directory.Exists(m_directoryName) && i < 100);

                // Marked generated only if the chosen directory does not exist yet. Otherwise the
                // next call tries again.
                m_directoryGenerated = !System.IO.Directory.Exists(m_directoryName);
            }

            return m_directoryName;
        }

        /// <summary>
        /// Make 2 digits value from int.
        /// </summary>
        public static string Encapsulate(int value)
        {
            return Encapsulate(value, 2);
        }

        /// <summary>
        /// Create string from int with leading zeros.
        /// </summary>
        /// <param name="value">Value to be encapsulated.</param>
        /// <param name="digits">Number of digits.</param>
        /// <returns>String in 00 .. 01.</returns>
        public static string Encapsulate(int value, int digits)
        {
            // Only 2 and 3 digits are padded; any other digit count returns the plain number.
            // Examples: (7,2) gives "07", (7,3) gives "007", (45,3) gives "045", and (123,2) gives
            // "123".
            var ret = $"{value}";
            switch (digits)
            {
                case 2:
                    if (value < 10)
                    {
                        ret = $"0{value}";
                    }

                    break;
                case 3:
                    if (value < 10)
                    {
                        ret = $"00{value}";
                    }
                    else if (value < 100)
                    {
                        ret = $"0{value}";
                    }

                    break;
            }

            return ret;
        }

        /// <summary>
        /// Get time stamp string filled %2d:%2d:%2d.%3d
        /// </summary>
        public static string GetTimeStamp()
        {
            return GetTimeStamp(false);
        }

        /// <summary>
        /// Get timestamp with day and month.
        /// </summary>
        public static string GetTimeStamp(bool date)
        {
            var now = DateTime.Now;
            if (date)
            {
                // Hour is 0–23 here. Example: 9:05:03 and 42 ms on day 4 of month 11 gives
                // "09:05:03.042-04/11".
                return
                    $"{Encapsulate(now.Hour)}:{Encapsulate(now.Minute)}:{Encapsulate(now.Second)}.{Encapsulate(now.Millisecond, 3)}-{Encapsulate(now.Day)}/{Encapsulate(now.Month)}";
            }
            return
                $"{Encapsulate(now.Hour)}:{Encapsulate(now.Minute)}:{Encapsulate(now.Second)}.{Encapsulate(now.Millisecond, 3)}";
        }

        /// <summary>
        /// Nested singleton referrer.
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// An explicit static constructor keeps the runtime from initialising instance early,
            /// so the singleton is created on first access to Instance.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly LogNamesRepository instance = new LogNamesRepository();
        }
    }
}
