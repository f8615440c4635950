/*
 * Converts a date held in the user's detected non-Gregorian calendar into the matching Gregorian
 * DateTime. The calendar is picked from the connector settings on each call, and for Gregorian or
 * unknown types the date passes through unchanged. The reverse direction only logs and returns its
 * input.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorAddIn.Tools
{
	public static class CalendarConvert
	{
		public static DateTime ConvertFromAlternativeCalendar(DateTime dateTime)
		{
			Calendar calendar;
			
			// we need some alternative calendar
			if ((calendar = GetCalendar()) != null)
			{
				// convert correct datetime to calendar converted datetime
				var convertedDateTime =
					calendar.ToDateTime(dateTime.Year,
						dateTime.Month,
						dateTime.Day,
						dateTime.Hour,
						dateTime.Minute,
						dateTime.Second,
						dateTime.Millisecond);

				StackTrace st = new StackTrace();
				Logger.Instance.WriteLog(string.Format("From alternative date: {0}, to gregorian date: {1}\n{2}\n\n", dateTime, convertedDateTime, st.ToString()));
				return convertedDateTime;
			}

			return dateTime;
		}

		public static DateTime ConvertToAlternativeCalendar(DateTime dateTime)
		{
			Logger.Instance.WriteLog(string.Format("Conversion requested from date: {0} to alternative date attempt requested, dismissed.", dateTime));
			return dateTime;
		}
		
		/// <summary>
		/// Calls to this method are compiled out unless LOG_DATE_CONVERTS is defined where they are
		/// made.
		/// </summary>
		[Conditional("LOG_DATE_CONVERTS")]
		public static void LogDate(string log, DateTime dateTime)
		{
			Logger.Instance.WriteLog(string.Format("Converter: {0} - {1}", log, dateTime));
		}

		private static Calendar GetCalendar()
		{
			switch (ConnectorSettings.Instance.DetectedCalendarType)
			{
				case CalendarType.Greg:
					return null;
				case CalendarType.Thai:
					return new ThaiBuddhistCalendar();
				case CalendarType.Arab:
					return new HijriCalendar();
				case CalendarType.Pers:
					return new PersianCalendar();
				default:
					return null;
			}
		}
	}

}
