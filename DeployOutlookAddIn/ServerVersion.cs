/*
 * Reads the build's version, revision and release flag from the BuildDate constants and compares
 * version strings. Compare takes the part of each string before the first space and ranks it with
 * a positive fourth dotted field above one without. Otherwise it packs the fields into one 64-bit
 * number with VersionToNum. Ties can fall back to the text after the first space. CompareVersions
 * maps the int result to the enum.
 */
using System;

namespace DeployOutlookAddIn
{
    public class ServerVersion
    {
        public enum ServerVersionResult { AlessB, AgreaterB, AequalB };

        public static string Ver
        {
            get
            {
                string ret = BuildDate.serverVersion.Trim();
                // Drops the first and last character of the trimmed constant.
                return ret.Substring(1,ret.Length-2);
            }
        }

        public static string RevNum
        {
            get 
            {
                string ret = BuildDate.svnRevision.Trim();
                // Takes the second space-separated token, so "r 123" gives "123"; with no space
                // the result is "".
                return strIndex(ret, 1, ' ');
            }
        }

        public static bool IsRelease 
        { 
            get
            {
                string ret = BuildDate.serverIsRelease.Trim();
                // Only the exact text "1" marks a release build.
                return (ret == "1");
            }
        }

        public static string VersionStr
        {
            get
            {
                // Release builds leave the build date out of the string.
                if (IsRelease)
                    return Ver + '.' + RevNum;
                else
                    return String.Format("{0}.{1} ({2})", Ver, RevNum, BuildDate.dateConstant);
            }
        }

        /// <summary>
        /// Gives "" for null or empty input and for an index past the last field.
        /// </summary>
        private static string strIndex(string s, int i, char delim )
        {
            if (String.IsNullOrEmpty(s)) 
                return "";

            var bnode = s.Split(delim);
            if (i >= bnode.Length)
                return "";

            return bnode[i];
        }

        private static Int64 strNumIndex(string s, int i, char delim)
        {
            try
            {
                // An empty or non-numeric field makes the conversion throw, and the catch turns
                // that into 0.
                return Convert.ToInt32(strIndex(s, i, delim));
            }
            catch { }
            return 0;
        }

        private static bool IsExtendedForm(string ver)
        {
            return (strNumIndex(ver, 3, '.') > 0);
        }

        private static Int64 VersionToNum(string ver)
        {
            Int64 ret = 0;
            try
            {
                // Each field gets its own decimal slot: "2.5.3-4.7" gives 200000000000 +
                // 5000000000 + 30000000 + 400000 + 7 = 205030400007.
                ret += strNumIndex(ver, 0, '.')*100000000000;
                ret += strNumIndex(ver, 1, '.')*1000000000;
                ret += strNumIndex(strIndex(ver, 2, '.'), 0, '-') * 10000000;
                ret += strNumIndex(strIndex(ver, 2, '.'), 1, '-') * 100000;
                ret += strNumIndex(ver, 3, '.');
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }

        public static ServerVersionResult CompareVersions(string a, string b)
        {
            int cmp = Compare(a, b);
            switch (cmp)
            {
                case -1: return ServerVersionResult.AlessB;
                case  0: return ServerVersionResult.AequalB;
                case  1: return ServerVersionResult.AgreaterB;
                default: return ServerVersionResult.AequalB;
            }
        }


        public static int Compare(string a, string b)
        {
            // Includes the suffix after the first space when the numbers tie.
            return Compare(a, b, true);
        }

        public static int Compare(string a, string b, bool comparenb)
        {
            bool extendedA = IsExtendedForm(strIndex(a,0,' '));
            bool extendedB = IsExtendedForm(strIndex(b,0,' '));
            // A version with a positive fourth field outranks one without it, whatever the other
            // fields hold.
            if (extendedA != extendedB)
            {
                if (extendedA)
                    return 1;
                else
                    return -1;
            }
            
            Int64 va = VersionToNum(strIndex(a,0,' '));
            Int64 vb = VersionToNum(strIndex(b,0,' '));
            if (comparenb && (va == vb))
            {
                String sa = strIndex(a,1,' ');
                String sb = strIndex(b,1,' ');
                if (sa == sb)
                        return 0;

                // A version with no suffix sorts above the same version with a suffix.
                if (sa == "")
                    return 1;

                if (sb == "")
                    return -1;

                return String.Compare(sa, sb);
            }
            else
            {
                if (va < vb)
                    return -1;

                if (va > vb)
                    return 1;

                return 0;
            }
        }

        public static string GetInstallDate()
        {
            DateTime date1 = DateTime.Now;
            // Uses the local clock.
            return String.Format("{0:yyyy-MM-dd}", date1);
        }




    }
}
