using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorCommunication.Utils;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorStorage;
using System;
using System.Globalization;

namespace Zaltavex.OutlookConnectorCommunication.Utils
{
    public class CalendarInitializer
    {
        /// <summary>
        /// Picks the calendar type and stores it in the connector settings. Detection failures
        /// leave it as Standard.
        /// </summary>
        public static void Initialize(CalendarDate date)
        {
            CalendarType calendarType = CalendarType.Standard;
            string cultureName = CultureInfo.CurrentCulture.Name;

            //Try to detect Thai calendar
            if (cultureName == "th-TH")
            {
                // Thai culture is decided by name alone, without checking the date.
                calendarType = CalendarType.Buddhist;
            }
            else
            {
                calendarType = DetectAlternativeCalendar(date);
            }

            Logger.Instance.WriteLog(LogLevel.NORMAL, string.Format("Detected calendar: {0}", calendarType));

            //Store detected calendar if any
            ConnectorSettings.Instance.DetectedCalendarType = calendarType;
        }

        private static int GetYear(DateTime dateTime)
        {
            int year = 0;
            string yearString = dateTime.ToString("yyyy");

            if (int.TryParse(yearString, out year))
            {
                return year;
            }

            return 0;
        }

        private static bool CalendarsAreEqual(int userYear, CalendarDate date, Calendar calendar)
        {
            //Initiaize date from calendar data - this is UTF so no need to convert it to cultrue's calendar
            DateTime dateTime = new DateTime(date.Year, date.Month, date.Day, new GregorianCalendar());

            //Convert it to whatever calendar we have been given
            int year = calendar.GetYear(dateTime);

            //Check if years are the same
            //We need to check also the close years, because the min year in Hijri calendar is 1389
            //this means that one year can be 1388.5 and other can be 1389.5 - so the value is the same although it should not
            return IsYearEquivalent(userYear, year);
        }

        private static bool IsYearEquivalent(int year1, int year2)
        {
            // Accepts a difference of at most one year, so 1402 matches 1401 through 1403.
            return year1 == year2 || (year1 >= year2 - 1 && year1 <= year2 + 1);
        }

        private static CalendarType DetectAlternativeCalendar(CalendarDate date)
        {
            CalendarType calendarType = CalendarType.Standard;

            try
            {
                //Size is zero when calendar is not well defined
                if (date.Year > 0)
                {
                    // The "yyyy" format uses the current culture's calendar, so this is the user's
                    // local year. It is 0 if parsing fails.
                    int year = GetYear(DateTime.Now);

                    // Persian is checked before Hijri, and the first match wins.
                    if (CalendarsAreEqual(year, date, new PersianCalendar()))
                    {
                        calendarType = CalendarType.Iranian;
                    }
                    else if (CalendarsAreEqual(year, date, new HijriCalendar()))
                    {
                        calendarType = CalendarType.Hijri;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Unable to detect calendar", ex);
            }

            return calendarType;
        }
    }
}
