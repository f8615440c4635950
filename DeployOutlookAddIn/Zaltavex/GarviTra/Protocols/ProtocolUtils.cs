using System;
using System.Collections.Generic;
using System.Text;

namespace Zaltavex.GarviTra.Protocols
{
	public static class ProtocolUtils
	{
		/// <summary>
		/// Gets date in EAS format: yyyy-MM-ddTHH:mm:ss.fff
		/// </summary>
		/// <returns></returns>
		public static string GetEasDate(DateTime time)
		{
			// No time zone conversion is done. For example, 2016-03-05 07:04:09.045 gives
			// "2016-03-05T07:04:09.045".
			return string.Format("{0}-{1}-{2}T{3}:{4}:{5}.{6}",
				time.Year,
				Encapsulate(time.Month, 2),
				Encapsulate(time.Day, 2),
				Encapsulate(time.Hour, 2),
				Encapsulate(time.Minute, 2),
				Encapsulate(time.Second, 2),
				Encapsulate(time.Millisecond, 3)
				);
		}

		/// <summary>
		/// Same fields with no separators and no milliseconds, e.g. "20160305T070409".
		/// </summary>
		public static string GetVersitDate(DateTime time)
		{
			return string.Format("{0}{1}{2}T{3}{4}{5}",
				time.Year,
				Encapsulate(time.Month, 2),
				Encapsulate(time.Day, 2),
				Encapsulate(time.Hour, 2),
				Encapsulate(time.Minute, 2),
				Encapsulate(time.Second, 2)
				);
		}

		/// <summary>
		/// "Z" is appended without converting the time, so the caller must pass a UTC value.
		/// </summary>
		public static string GetEasDateZulu(DateTime time)
		{
			return string.Format("{0}Z", GetEasDate(time));
		}

		public static string GetVersitDateZulu(DateTime time)
		{
			return string.Format("{0}Z", GetVersitDate(time));
		}

		static string GetDateMonth(int m)
		{
			switch (m)
			{
				case 1: return "Jan";
				case 2: return "Feb";
				case 3: return "Mar";
				case 4: return "Apr";
				case 5: return "May";
				case 6: return "Jun";
				case 7: return "Jul";
				case 8: return "Aug";
				case 9: return "Sep";
				case 10: return "Oct";
				case 11: return "Nov";
				case 12: return "Dec";
				default:
					return "";

			}
		}

		/// <summary>
		/// Month names come from GetDateMonth rather than "MMM", so they stay English under any
		/// current culture. The result starts with a space and is quoted. Because of the UTC
		/// conversion the offset is always +0000.
		/// </summary>
		public static string GetIMAPDate(DateTime time)
		{
			//convert to universal time first
			var tm = time.ToUniversalTime();
			// date should be in format dd-MMM-yyyy hh:mm:ss -hhmm i.e. 26-Jan-2016 17:34:54 +0100
			return string.Format(" \"{0:dd}-{1}-{0:yyyy} {0:HH}:{0:mm}:{0:ss} +0000\"", tm, GetDateMonth(tm.Month));
		}

		/// <summary>
		/// Returns boolean texttual value
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string GetBool(bool value)
		{
			if (value)
				return "1";

			return "0";
		}


		/// <summary>
		/// Encapsulates value with zeroes or other chars to given digits
		/// </summary>
		/// <param name="value"></param>
		/// <param name="digits"></param>
		/// <returns></returns>
		public static string Encapsulate(int value, int digits)
		{
			// Only digits 2 and 3 pad. Wider values are unchanged: (7,3) gives "007", (45,3) gives
			// "045", (123,2) gives "123".
			string ret = string.Format("{0}", value);
			switch (digits)
			{
				case 2:
					// add zero at the begining
					if (value < 10)
						ret = string.Format("0{0}", value);
					break;
				case 3:
					// ok. this is not clean... but work
					if (value < 10)
						ret = string.Format("00{0}", value);
					else if (value < 100)
						ret = string.Format("0{0}", value);
					break;
			}
			return ret;
		}

		public static string GetCommaList(List<string> list)
		{
			// A null or empty list gives "". Items are joined with ", ", so ["a","b"] gives "a,
			// b".
			StringBuilder sb = new StringBuilder();
			if (list != null)
			{
				foreach (var item in list)
				{
					if (sb.Length > 0)
					{
						sb.Append($", {item}");
					}
					else
						sb.Append(item);
				}
			}
			return sb.ToString();
		}
	}
}
