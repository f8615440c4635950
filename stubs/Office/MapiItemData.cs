// Stand-in for the typed views Outlook and Redemption give of a MAPI message (contact fields, appointment times and time zones, recurrence defaults): shared so both object models read and write the same properties.
using System;
using System.Globalization;
using System.Text;

namespace OfficeStandIn.Mapi
{
    internal static class ContactData
    {
        public static string Get(MapiMessage message, string field)
        {
            var bag = message.Properties;
            switch (field)
            {
                case "FullName":
                    if (bag.Contains(Key(field)))
                    {
                        return bag.GetString(Key(field));
                    }
                    return Join(" ", Get(message, "Title"), Get(message, "FirstName"), Get(message, "MiddleName"), Get(message, "LastName"), Get(message, "Suffix"));
                case "FileAs":
                    if (bag.Contains(Key(field)))
                    {
                        return bag.GetString(Key(field));
                    }
                    var last = Get(message, "LastName");
                    var first = Get(message, "FirstName");
                    if (last.Length > 0 && first.Length > 0)
                    {
                        return last + ", " + first;
                    }
                    return last.Length > 0 ? last : (first.Length > 0 ? first : Get(message, "CompanyName"));
                default:
                    return bag.GetString(Key(field));
            }
        }

        /// <summary>
        /// Setting FullName stores it only under its own key, and FirstName and LastName stay as
        /// they were. Outlook's ContactItem.FullName setter instead splits the name into title,
        /// first, middle, last and suffix parts.
        /// </summary>
        public static void Set(MapiMessage message, string field, string value)
        {
            message.Properties.Set(Key(field), value);
            if (field == "FullName" || field == "FirstName" || field == "LastName")
            {
                message.Properties.Set(Tags.DisplayName, Get(message, "FullName"));
                if (!message.Properties.Contains(Tags.Subject) || message.Properties.GetString(Tags.Subject).Length == 0 || field == "FullName")
                {
                    message.Properties.Set(Tags.Subject, Get(message, "FullName"));
                }
            }
        }

        public static object Key(string field)
        {
            switch (field)
            {
                case "Email1Address":
                    return Tags.Email1Address;
                case "Email2Address":
                    return Tags.Email2Address;
                case "Email3Address":
                    return Tags.Email3Address;
                default:
                    return Tags.Named("contact", field);
            }
        }

        private static string Join(string separator, params string[] parts)
        {
            var builder = new StringBuilder();
            foreach (var part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(separator);
                    }
                    builder.Append(part);
                }
            }
            return builder.ToString();
        }
    }

    internal static class AppointmentData
    {
        public static readonly string StartTimeZoneKey = Tags.Named("appointment", "StartTimeZone");
        public static readonly string EndTimeZoneKey = Tags.Named("appointment", "EndTimeZone");
        private static readonly string GlobalIdKey = Tags.Named("appointment", "GlobalAppointmentID");
        private static readonly string OrganizerKey = Tags.Named("appointment", "Organizer");

        public static DateTime ToUtc(DateTime local)
        {
            if (local >= MapiMessage.NoDate || local == DateTime.MinValue)
            {
                return local;
            }
            return DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
        }

        public static DateTime FromUtc(DateTime utc)
        {
            if (utc >= MapiMessage.NoDate || utc == DateTime.MinValue)
            {
                return utc;
            }
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// A local time shown in the given zone (the stand-in's StartInStartTimeZone / EndInEndTimeZone).
        /// </summary>
        public static DateTime InZone(DateTime local, string zoneId)
        {
            var zone = FindZone(zoneId);
            if (zone == null || local >= MapiMessage.NoDate)
            {
                return local;
            }
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(local, DateTimeKind.Local), zone);
        }

        /// <summary>
        /// The system time zone of that id, or null.
        /// </summary>
        public static TimeZoneInfo FindZone(string zoneId)
        {
            try
            {
                return string.IsNullOrEmpty(zoneId) ? null : TimeZoneInfo.FindSystemTimeZoneById(zoneId);
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
        }

        public static string GlobalAppointmentId(MapiMessage message)
        {
            var id = message.Properties.GetString(GlobalIdKey);
            if (id.Length == 0)
            {
                id = "040000008200E00074C5B7101A82E00800000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                message.Properties.Set(GlobalIdKey, id);
            }
            return id;
        }

        public static void SetGlobalAppointmentId(MapiMessage message, string id)
        {
            message.Properties.Set(GlobalIdKey, id);
        }

        public static string Organizer(MapiMessage message)
        {
            var organizer = message.Properties.GetString(OrganizerKey);
            return organizer.Length > 0 ? organizer : message.Properties.GetString(Tags.SenderName);
        }

        public static void SetOrganizer(MapiMessage message, string organizer)
        {
            message.Properties.Set(OrganizerKey, organizer);
        }

        /// <summary>
        /// The item's recurrence, created as Outlook does on first use (weekly on the start's weekday).
        /// </summary>
        public static MapiRecurrence GetOrCreateRecurrence(MapiMessage message, object startTag)
        {
            if (message.Recurrence == null)
            {
                var start = message.Properties.GetDate(startTag);
                if (start >= MapiMessage.NoDate)
                {
                    start = DateTime.Today;
                }
                message.Recurrence = new MapiRecurrence
                {
                    RecurrenceType = 1,
                    DayOfWeekMask = 1 << (int)start.DayOfWeek,
                    PatternStartDate = start.Date
                };
            }
            return message.Recurrence;
        }

        public static int GetIntOrDefault(MapiMessage message, object tag, int defaultValue)
        {
            return message.Properties.Contains(tag) ? message.Properties.GetInt(tag) : defaultValue;
        }
    }

    internal static class TaskData
    {
        public static int GetPercentComplete(MapiMessage message)
        {
            var value = message.Properties.Get(Tags.TaskPercentComplete);
            return value == null ? 0 : (int)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture) * 100);
        }

        public static void SetPercentComplete(MapiMessage message, int percent)
        {
            message.Properties.Set(Tags.TaskPercentComplete, percent / 100.0);
        }

        public static void SetComplete(MapiMessage message, bool complete)
        {
            message.Properties.Set(Tags.TaskComplete, complete);
            if (complete)
            {
                message.Properties.Set(Tags.TaskStatus, 2);
                SetPercentComplete(message, 100);
                if (!message.Properties.Contains(Tags.TaskDateCompleted))
                {
                    message.Properties.Set(Tags.TaskDateCompleted, DateTime.Today);
                }
            }
            else if (message.Properties.GetInt(Tags.TaskStatus) == 2)
            {
                message.Properties.Set(Tags.TaskStatus, 0);
            }
        }
    }
}
