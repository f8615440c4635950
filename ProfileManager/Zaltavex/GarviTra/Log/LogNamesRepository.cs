using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Zaltavex.GarviTra.Log
{
    public class LogNamesRepository
    {
        #region "Constructor"
        private LogNamesRepository() { }
        #endregion "Constructor"

        #region "Members"
        /// <summary>
        /// Instance exposing property.
        /// </summary>
        public static LogNamesRepository Instance
        {
            // Every other member is static, so the instance carries no state of its own.
            get { return Nested.instance; }
        }

        /// <summary>
        /// Indicates whether date directory name is created or not. 
        /// Is usefull when we create logs manual logout / forced logout from application.
        /// </summary>
        private static bool m_directoryGenerated = false;

        /// <summary>
        /// Compiled directory name.
        /// </summary>
        private static String m_directoryName = null;

        /// <summary>
        /// Indicates whether file is usual log file or not. 
        /// </summary>
        private static Regex RgxLogFileName = new Regex("^[0-9]{2}-[0-9]{2}-[0-9]{4}.txt$");

        #endregion "Members"

        #region "Methods"

        /// <summary>
        /// Generates log file name includes Date and dash when called stores log for current process.
        /// </summary>
        /// <returns>Returns generated name.</returns>
        public static string GetFileName()
        {
            DateTime now = DateTime.Now;
            int idx = 0;
            string fileName;
            do
            {
                // The name carries no directory, so File.Exists checks the current working
                // directory. The index is tried as 0, 1, 2 and so on.
                fileName = string.Format("{0:MM_dd_yyyy_hh_mm_ss}__{1}.txt", now, idx);
                ++idx;
            }
            while (File.Exists(fileName) && idx < 100);
            // After 100 taken names the loop stops, and the name with index 99 is returned even if
            // it exists.
            return fileName;
        }

        /// <summary>
        /// Checks "MM-DD-YYYY.txt" patter to see whether file name is generic log file name.
        /// </summary>
        /// <param name="fileName">File name we check.</param>
        /// <returns></returns>
        public static bool IsLogFileName(string fileName)
        {
            // Matches names built by GetDateFileName: two digits, dash, two digits, dash, four
            // digits, then the extension.
            return RgxLogFileName.IsMatch(fileName);
        }

        /// <summary>
        /// Generates log file name includes Date and dash when called, also by weekly, monthly and yearly basis.
        /// </summary>
        /// <returns>Return generated name.</returns>
        public static string GetDateFileName()
        {
            DateTime now = DateTime.Now;
            return string.Format("{0:MM-dd-yyyy}.txt", now);
        }

        /// <summary>
        /// Generates directory name includes Date and dash when called.
        /// </summary>
        /// <returns>Return directory name generated.</returns>
        public static string GetDirectoryName()
        {
            return GetDirectoryName(string.Empty);
        }

        /// <summary>
        /// Generates directory name includes Date and dash when called.
        /// </summary>
        /// <param name="initialDirectory">Custom directory within we create own directory.</param>
        /// <returns>Return directory name generated.</returns>
        public static string GetDirectoryName(string initialDirectory)
        {
            // The name is chosen once per process. Later calls return the cached value and ignore
            // their initialDirectory argument.
            if (!m_directoryGenerated)
            {
                DateTime now = DateTime.Now;
                int idx = 0;
                do
                {
                    // With an empty initialDirectory the result begins with a backslash. The index
                    // after '#' separates directories made within the same second.
                    m_directoryName = string.Format(@"{3}\{0:MMddyyyy}@{1:hhmmss}#{2}", now, now, idx, initialDirectory);
                    ++idx;
                }
                while (Directory.Exists(m_directoryName) && idx < 100);

                // The name is cached only if it is still free. If all 100 candidates exist, the
                // next call searches again. The directory itself is not created here.
                m_directoryGenerated = !Directory.Exists(m_directoryName);
            }

            return m_directoryName;
        }

        /// <summary>
        /// Default ecapsulation of values by two digits.
        /// </summary>
        /// <param name="value">Value we capsulate into string.</param>
        /// <returns>Returns capsulated value by two digits.</returns>
        public static string Encapsulate(int value)
        {
            // Example: 7 gives "07", and 42 stays "42".
            return Encapsulate(value, 2);
        }

        /// <summary>
        /// Encapsulate given digits number into string.
        /// </summary>
        /// <param name="value">Value we capsulate into string.</param>
        /// <param name="digits">Digit we want to encapsulate to.</param>
        /// <returns>Returns capsulated integer value by selected digits.</returns>
        public static string Encapsulate(int value, int digits)
        {
            String @string = string.Format("{0}", value);
            // Only 2 and 3 digits are padded. Any other digits value returns the plain number.
            // Example for 3: 7 gives "007", 42 gives "042", 123 is unchanged.
            switch (digits)
            {
                case 2:
                    if (value < 10)
                    {
                        @string = string.Format("0{0}", value);
                    }
                    break;
                case 3:
                    if (value < 10)
                    {
                        @string = string.Format("00{0}", value);
                    }
                    else if (value < 100)
                    {
                        @string = string.Format("0{0}", value);
                    }
                    break;
            }
            return @string;
        }

        /// <summary>
        /// Retrieves timestamp made of hours, minutes and seconds.
        /// </summary>
        /// <returns>Returns timestamp string.</returns>
        public static string GetTimeStamp()
        {
            return GetTimeStamp(false);
        }

        /// <summary>
        /// Retrieves standard timestamp made of day, month, year, hours, minutes and seconds.
        /// </summary>
        /// <returns>Returns timestamp string.</returns>
        public static string GetTimeStamp(bool date)
        {
            var now = DateTime.Now;
            if (date)
            {
                // Hour is 0 to 23, so the time part reads as, for example, "09:05:03.042",
                // followed by day and month.
                return string.Format("{0}:{1}:{2}.{3}-{4}/{5}",
                    Encapsulate(now.Hour), Encapsulate(now.Minute), Encapsulate(now.Second), Encapsulate(now.Millisecond, 3), Encapsulate(now.Day), Encapsulate(now.Month));
            }
            else
            {
                return string.Format("{0}:{1}:{2}.{3}",
                    Encapsulate(now.Hour), Encapsulate(now.Minute), Encapsulate(now.Second), Encapsulate(now.Millisecond, 3));
            }
        }

        #endregion "Methods"

        #region "Nested"
        class Nested
        {
            /// <summary>
            /// The type initializer of Nested runs once, so Instance needs no lock.
            /// </summary>
            internal static readonly LogNamesRepository instance = new LogNamesRepository();
        }

        #endregion "Nested"
    }
}
