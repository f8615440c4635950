/*
 * Converts time zones both ways between Outlook and the base64 TIME_ZONE_INFORMATION blob used by
 * the server. GetEASTimezone resolves the Outlook zone id through the system time zones, picks the
 * adjustment rule that covers the given date, and writes the blob field by field.
 * GetOutlookTimezone tries the event's zone id first, then a system zone matched from the decoded
 * blob, then Outlook's current zone. Initialize must run first, because GetOutlookTimezone reads
 * the zones from the stored application.
 */
using System;
using System.IO;
using System.Text;
using Redemption;
using Zaltavex.GarviTra.Log;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// Converts between Outlook time zones and the EAS time zone of the server's events
    /// (base64 of a TIME_ZONE_INFORMATION structure).
    /// </summary>
    public class TimezonesManager
    {
        /// <summary>
        /// The size is 4 + 64 + 16 + 4 + 64 + 16 + 4: bias, standard name, standard date, standard
        /// bias, daylight name, daylight date and daylight bias, which puts the daylight bias at
        /// offset 168.
        /// </summary>
        private const int c_timezoneInformationSize = 172;
        private const int c_nameSize = 64;
        private const int c_standardNameOffset = 4;
        private const int c_daylightBiasOffset = 168;

        private Outlook.Application m_application;

        private TimezonesManager()
        {
        }

        public static TimezonesManager Instance
        {
            get { return Nested.instance; }
        }

        public void Initialize(Outlook.Application application)
        {
            m_application = application;
        }

        /// <summary>
        /// Gets the EAS time zone of an Outlook time zone, with the daylight rule valid at the given date.
        /// </summary>
        public string GetEASTimezone(RDOTimezone timezone, DateTime date)
        {
            // An unknown id is logged and falls back to the local system zone, so a blob is still
            // produced, but it describes the local zone.
            TimeZoneInfo timeZoneInfo = FindTimeZoneInfo(timezone.ID);
            TimeZoneInfo.AdjustmentRule rule = GetAdjustmentRule(timeZoneInfo, date);

            byte[] data = new byte[c_timezoneInformationSize];
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream(data)))
            {
                // The bias is the number of minutes added to local time to reach UTC, hence the
                // sign flip: UTC+01:00 gives -60.
                writer.Write((int)-timeZoneInfo.BaseUtcOffset.TotalMinutes);
                WriteName(writer, timeZoneInfo.StandardName);
                WriteTransition(writer, rule, false, date);
                // The standard bias is always 0; the standard transition written just before it
                // comes from the rule's DaylightTransitionEnd.
                writer.Write(0);
                WriteName(writer, timeZoneInfo.DaylightName);
                WriteTransition(writer, rule, true, date);
                // A one-hour DaylightDelta is written as -60. With no rule it is 0, which
                // FindTimeZoneInfoId reads back as a zone without daylight saving.
                writer.Write(rule != null ? (int)-rule.DaylightDelta.TotalMinutes : 0);
            }
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Gets the Outlook time zone of an event: by its time zone id, else by the EAS time zone, else the current one.
        /// </summary>
        public Outlook.TimeZone GetOutlookTimezone(string easTimezone, string timezoneId)
        {
            Outlook.TimeZones timezones = m_application.TimeZones;
            Outlook.TimeZone result = null;

            // An id that Outlook does not know makes the indexer throw; FindOutlookTimezone turns
            // that into null so the next fallback runs.
            if (!string.IsNullOrEmpty(timezoneId))
            {
                result = FindOutlookTimezone(timezones, timezoneId);
            }

            if (result == null && !string.IsNullOrEmpty(easTimezone))
            {
                string id = FindTimeZoneInfoId(easTimezone);
                if (id != null)
                {
                    result = FindOutlookTimezone(timezones, id);
                }
            }

            if (result == null)
            {
                Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Time zone {0} not found, using the current one", timezoneId));
                result = timezones.CurrentTimeZone;
            }
            return result;
        }

        private static Outlook.TimeZone FindOutlookTimezone(Outlook.TimeZones timezones, string id)
        {
            try
            {
                return timezones[id];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static TimeZoneInfo FindTimeZoneInfo(string id)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Time zone {0} unknown ({1}), using the local one", id, ex.Message));
                return TimeZoneInfo.Local;
            }
        }

        private static string FindTimeZoneInfoId(string easTimezone)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(easTimezone);
            }
            catch (FormatException)
            {
                return null;
            }

            // Input shorter than the full structure, like undecodable base64, leaves the zone
            // unresolved, and GetOutlookTimezone then falls back to the current zone.
            if (data.Length < c_timezoneInformationSize)
            {
                return null;
            }

            int bias = BitConverter.ToInt32(data, 0);
            string standardName = Encoding.Unicode.GetString(data, c_standardNameOffset, c_nameSize).TrimEnd('\0');
            bool hasDaylight = BitConverter.ToInt32(data, c_daylightBiasOffset) != 0;

            // A name match returns at once, wherever it sits in the list. Otherwise the first zone
            // with the same base offset and the same daylight-saving support is kept: a bias of
            // -60 with a nonzero daylight bias picks the first listed UTC+01:00 zone that observes
            // daylight saving.
            string sameOffset = null;
            foreach (TimeZoneInfo timeZoneInfo in TimeZoneInfo.GetSystemTimeZones())
            {
                if (!string.IsNullOrEmpty(standardName) && (timeZoneInfo.StandardName == standardName || timeZoneInfo.Id == standardName))
                {
                    return timeZoneInfo.Id;
                }

                if (sameOffset == null && (int)-timeZoneInfo.BaseUtcOffset.TotalMinutes == bias && timeZoneInfo.SupportsDaylightSavingTime == hasDaylight)
                {
                    sameOffset = timeZoneInfo.Id;
                }
            }
            return sameOffset;
        }

        private static TimeZoneInfo.AdjustmentRule GetAdjustmentRule(TimeZoneInfo timeZoneInfo, DateTime date)
        {
            if (!timeZoneInfo.SupportsDaylightSavingTime)
            {
                return null;
            }

            foreach (TimeZoneInfo.AdjustmentRule rule in timeZoneInfo.GetAdjustmentRules())
            {
                // Only the date part is compared, so a rule still applies on its last day. A zone
                // without daylight saving, or a date outside every rule, gives null, and the blob
                // then has zeroed transitions.
                if (rule.DateStart <= date.Date && date.Date <= rule.DateEnd)
                {
                    return rule;
                }
            }
            return null;
        }

        private static void WriteName(BinaryWriter writer, string name)
        {
            byte[] buffer = new byte[c_nameSize];
            byte[] text = Encoding.Unicode.GetBytes(name ?? string.Empty);
            // At most 62 bytes (31 UTF-16 characters) are copied, so the last two bytes of the
            // 64-byte field stay zero as a terminator; longer names are cut.
            Array.Copy(text, buffer, Math.Min(text.Length, c_nameSize - 2));
            writer.Write(buffer);
        }

        // SYSTEMTIME: year, month, day of week, day, hour, minute, second, milliseconds
        private static void WriteTransition(BinaryWriter writer, TimeZoneInfo.AdjustmentRule rule, bool daylight, DateTime date)
        {
            if (rule == null)
            {
                writer.Write(new byte[16]);
                return;
            }

            TimeZoneInfo.TransitionTime transition = daylight ? rule.DaylightTransitionStart : rule.DaylightTransitionEnd;
            DateTime timeOfDay = transition.TimeOfDay;
            // A fixed-date rule writes the year of the given date and the day of the month. A
            // floating rule writes year 0, the day of the week, and the rule's week number in the
            // day field.
            writer.Write((ushort)(transition.IsFixedDateRule ? date.Year : 0));
            writer.Write((ushort)transition.Month);
            writer.Write((ushort)(transition.IsFixedDateRule ? 0 : (int)transition.DayOfWeek));
            writer.Write((ushort)(transition.IsFixedDateRule ? transition.Day : transition.Week));
            writer.Write((ushort)timeOfDay.Hour);
            writer.Write((ushort)timeOfDay.Minute);
            writer.Write((ushort)timeOfDay.Second);
            writer.Write((ushort)timeOfDay.Millisecond);
        }

        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly TimezonesManager instance = new TimezonesManager();
        }
    }
}
