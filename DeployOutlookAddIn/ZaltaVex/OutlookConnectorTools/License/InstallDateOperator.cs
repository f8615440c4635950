using System;
using System.Globalization;
using System.IO;
using Zaltavex.GarviTra.Log;
using ZaltaVex.OutlookConnectorTools.Version;

namespace ZaltaVex.OutlookConnectorTools.License
{
    /// <summary>
    /// Determines the date the product was installed on ("yyyy-MM-dd").
    /// </summary>
    public static class InstallDateOperator
    {
        private const string c_dateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Input formats accepted by GetOlderDate. Output is always c_dateFormat, so a yyyyMMdd
        /// value comes back as yyyy-MM-dd.
        /// </summary>
        private static readonly string[] c_dateFormats = { "yyyy-MM-dd", "yyyyMMdd", "yyyy/MM/dd" };

        /// <summary>
        /// Returns the older of the creation dates of the install folder and of the database; today when neither exists.
        /// </summary>
        /// <param name="installLocation">Install folder of the product</param>
        /// <param name="databasePath">Path of the connector database</param>
        public static string GetInstallDate(string installLocation, string databasePath)
        {
            // The older of the two local creation dates; when neither path exists, the current
            // date from ServerVersion.GetInstallDate is used.
            string result = GetOlderDate(GetCreationDate(installLocation), GetCreationDate(databasePath));
            if (string.IsNullOrEmpty(result))
            {
                result = ServerVersion.GetInstallDate();
            }
            Logger.Instance.WriteLog(LogLevel.InfoLevel, string.Format("Install date: {0}", result));
            return result;
        }

        /// <summary>
        /// Returns the older of two dates ("yyyy-MM-dd"); the one that is known when the other is empty or unreadable,
        /// an empty string when neither is known.
        /// </summary>
        public static string GetOlderDate(string a, string b)
        {
            DateTime dateA;
            DateTime dateB;
            bool hasA = TryParseDate(a, out dateA);
            bool hasB = TryParseDate(b, out dateB);
            if (hasA && hasB)
            {
                // On a tie dateA is kept, which gives the same string.
                return (dateA <= dateB ? dateA : dateB).ToString(c_dateFormat, CultureInfo.InvariantCulture);
            }
            if (hasA)
            {
                return dateA.ToString(c_dateFormat, CultureInfo.InvariantCulture);
            }
            if (hasB)
            {
                return dateB.ToString(c_dateFormat, CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }

        /// <summary>
        /// Null, empty or unmatched input gives false; surrounding spaces are ignored.
        /// </summary>
        private static bool TryParseDate(string date, out DateTime result)
        {
            result = DateTime.MinValue;
            if (string.IsNullOrEmpty(date))
            {
                return false;
            }
            return DateTime.TryParseExact(date.Trim(), c_dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// Checks for a folder first, then a file. A missing path or any IO or access error gives
        /// an empty string, which GetOlderDate treats as unknown.
        /// </summary>
        private static string GetCreationDate(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    if (Directory.Exists(path))
                    {
                        return Directory.GetCreationTime(path).ToString(c_dateFormat, CultureInfo.InvariantCulture);
                    }
                    if (File.Exists(path))
                    {
                        return File.GetCreationTime(path).ToString(c_dateFormat, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEx(string.Format("Unable to read the creation date of {0}", path), ex);
            }
            return string.Empty;
        }
    }
}
