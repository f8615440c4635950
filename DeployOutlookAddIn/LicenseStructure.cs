/*
 * Parses a license XML string into its expiry date, update expiry date and state text, and turns
 * the dates into DateTime values and day counts relative to today. The text is read once in the
 * constructor, and each date property parses its string again on every read.
 */
using System;
using System.IO;
using System.Xml.XPath;

namespace DeployOutlookAddIn
{
    public class LicenseStructure
    {
        private readonly string m_license;

        public string ExpiresOn { get; private set; }

        public string UpdateExpiresOn { get; private set; }

        public string State { get; private set; }

        /// <summary>
        /// Throws if ExpiresOn is missing or not in year/month/day form; ExpiresInDays catches the
        /// same failures instead.
        /// </summary>
        public DateTime ExpiresOnDate
        {
            get
            {
                return GetDate(ExpiresOn);
            }
        }

        public DateTime UpdateExpiresOnDate
        {
            get
            {
                return GetDate(UpdateExpiresOn);
            }
        }

        public int ExpiresInDays
        {
            get
            {
                return GetDays(ExpiresOn);
            }
        }

        public int UpdateExpiresInDays
        {
            get
            {
                return GetDays(UpdateExpiresOn);
            }
        }

        public LicenseStructure(string license)
        {
            m_license = license;
            Parse(m_license);
        }
        private void Parse(string license)
        {
            // Malformed XML throws out of the constructor.
            var doc = new XPathDocument(new StringReader(license));
            XPathNavigator navigator = doc.CreateNavigator();

            var expression = navigator.Compile("/licenseinfo/expires_on");
            XPathNodeIterator iterator = navigator.Select(expression);
            // Each value is taken from the first matching element; a missing element leaves its
            // property null.
            if (iterator.MoveNext())
            {
                XPathNavigator nav2 = iterator.Current.Clone();
                this.ExpiresOn = nav2.Value;
            }

            expression = navigator.Compile("/licenseinfo/update_expires_on");
            iterator = navigator.Select(expression);
            if (iterator.MoveNext())
            {
                XPathNavigator nav2 = iterator.Current.Clone();
                this.UpdateExpiresOn = nav2.Value;
            }

            expression = navigator.Compile("/licenseinfo/state");
            iterator = navigator.Select(expression);
            if (iterator.MoveNext())
            {
                XPathNavigator nav2 = iterator.Current.Clone();
                this.State = nav2.Value;
            }
        }

        private int GetDays(string date)
        {
            try
            {
                // Both values fall at midnight, so the difference is whole days, and a past date
                // gives a negative count.
                TimeSpan days = GetDate(date) - DateTime.Today;
                return (int)days.TotalDays;
            }
            catch(Exception e)
            {
                Zaltavex.GarviTra.Log.Logger.WriteEx($"Failed to get days from date {date}", e);
                // Returned for a missing or unparsable date.
                return -1;
            }
        }
        private DateTime GetDate(string date)
        {
            char[] chArray2 = new char[] { '/' };
            // Expects three slash-separated numbers in year, month, day order. Fewer parts throw
            // IndexOutOfRangeException, and non-numeric parts or an impossible day throw as well.
            string[] strArray = date.Split(chArray2);
            DateTime time = new DateTime(Convert.ToInt32(strArray[0]), Convert.ToInt32(strArray[1]), Convert.ToInt32(strArray[2]));
            return time;
        }
    }
}
