// Stand-in for MAPI properties under Outlook and Redemption: property tags (int and schema names), the property bag every stand-in item and folder keeps, and the tags the stand-in's typed properties use.
using System;
using System.Collections.Generic;
using System.Globalization;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Interop.Redemption")]

namespace OfficeStandIn.Mapi
{
    internal static class Tags
    {
        public const string ProptagPrefix = "http://schemas.microsoft.com/mapi/proptag/0x";
        public const string IdPrefix = "http://schemas.microsoft.com/mapi/id/";
        public const string StringPrefix = "http://schemas.microsoft.com/mapi/string/";

        private const string PsetidTask = "{00062003-0000-0000-C000-000000000046}";
        private const string PsetidAppointment = "{00062002-0000-0000-C000-000000000046}";
        private const string PsetidCommon = "{00062008-0000-0000-C000-000000000046}";
        private const string PsetidAddress = "{00062004-0000-0000-C000-000000000046}";
        private const string PsetidPublicStrings = "{00020329-0000-0000-C000-000000000046}";

        public const int Importance = 0x00170003;
        public const int MessageClass = 0x001A001F;
        public const int ReadReceiptRequested = 0x0029000B;
        public const int Sensitivity = 0x00360003;
        public const int Subject = 0x0037001F;
        public const int SentOn = 0x00390040;
        public const int ReceivedByEmailAddress = 0x0076001F;
        public const int TransportMessageHeaders = 0x007D001F;
        public const int SenderName = 0x0C1A001F;
        public const int RecipientType = 0x0C150003;
        public const int SenderEmailAddress = 0x0C1F001F;
        public const int DeleteAfterSubmit = 0x0E01000B;
        public const int DisplayTo = 0x0E04001F;
        public const int ReceivedTime = 0x0E060040;
        public const int MessageFlags = 0x0E070003;
        public const int TodoItemFlags = 0x0E2B0003;
        public const int Body = 0x1000001F;
        public const int RtfCompressed = 0x10090102;
        public const int Html = 0x1013001F;
        public const int IconIndex = 0x10800003;
        public const int LastVerbExecuted = 0x10810003;
        public const int FlagStatus = 0x10900003;
        public const int FollowupIcon = 0x10950003;
        public const int AttrHidden = 0x10F4000B;
        public const int DisplayName = 0x3001001F;
        public const int AddressType = 0x3002001F;
        public const int EmailAddress = 0x3003001F;
        public const int CreationTime = 0x30070040;
        public const int LastModificationTime = 0x30080040;
        public const int ContainerClass = 0x3613001F;
        public const int AttachFileName = 0x3707001F;
        public const int AttachMimeTag = 0x370E001F;
        public const int AttachContentId = 0x3712001F;
        public const int RecipientFlags = 0x5FFD0003;

        public const string TaskStatus = IdPrefix + PsetidTask + "/81010003";
        public const string TaskPercentComplete = IdPrefix + PsetidTask + "/81020005";
        public const string TaskStartDate = IdPrefix + PsetidTask + "/81040040";
        public const string TaskDueDate = IdPrefix + PsetidTask + "/81050040";
        public const string TaskDateCompleted = IdPrefix + PsetidTask + "/810F0040";
        public const string TaskComplete = IdPrefix + PsetidTask + "/811C000B";
        public const string TaskRecurring = IdPrefix + PsetidTask + "/8126000B";

        public const string AppointmentSequence = IdPrefix + PsetidAppointment + "/82010003";
        public const string BusyStatus = IdPrefix + PsetidAppointment + "/82050003";
        public const string Location = IdPrefix + PsetidAppointment + "/8208001F";
        public const string AppointmentStart = IdPrefix + PsetidAppointment + "/820D0040";
        public const string AppointmentEnd = IdPrefix + PsetidAppointment + "/820E0040";
        public const string AllDayEvent = IdPrefix + PsetidAppointment + "/8215000B";
        public const string MeetingStatus = IdPrefix + PsetidAppointment + "/82170003";
        public const string AppointmentRecurring = IdPrefix + PsetidAppointment + "/8223000B";

        public const string ReminderMinutesBeforeStart = IdPrefix + PsetidCommon + "/85010003";
        public const string ReminderTime = IdPrefix + PsetidCommon + "/85020040";
        public const string ReminderSet = IdPrefix + PsetidCommon + "/8503000B";
        public const string ReminderNextTime = IdPrefix + PsetidCommon + "/85600040";

        public const string Email1Address = IdPrefix + PsetidAddress + "/8083001F";
        public const string Email2Address = IdPrefix + PsetidAddress + "/8093001F";
        public const string Email3Address = IdPrefix + PsetidAddress + "/80A3001F";

        public const string Categories = StringPrefix + PsetidPublicStrings + "/Keywords";

        /// <summary>
        /// The stand-in's key for a typed property that has no tag of its own here (e.g. "contact:CompanyName").
        /// </summary>
        public static string Named(string area, string name)
        {
            return "name:" + area + ":" + name;
        }

        /// <summary>
        /// Normalizes a property tag (int, or a schema name) to one key, so that 0x0E070003 and
        /// "http://schemas.microsoft.com/mapi/proptag/0x0E070003" reach the same value; the property type
        /// (low word) is returned separately and does not take part in the key.
        /// </summary>
        public static string Key(object tag, out int propType)
        {
            propType = 0;
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }
            if (tag is int || tag is uint || tag is long || tag is short)
            {
                return TagKey(unchecked((int)Convert.ToInt64(tag)), out propType);
            }
            var name = tag as string;
            if (name == null)
            {
                throw new ArgumentException("Unsupported property tag " + tag);
            }
            if (name.StartsWith(ProptagPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return TagKey(ParseHex(name.Substring(ProptagPrefix.Length)), out propType);
            }
            if (name.StartsWith(IdPrefix, StringComparison.OrdinalIgnoreCase))
            {
                var rest = name.Substring(IdPrefix.Length);
                var slash = rest.IndexOf('/');
                if (slash > 0)
                {
                    var guid = rest.Substring(0, slash).ToUpperInvariant();
                    var id = rest.Substring(slash + 1);
                    if (id.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        id = id.Substring(2);
                    }
                    var value = ParseHex(id);
                    if (id.Length > 4)
                    {
                        propType = value & 0xFFFF;
                        value = (value >> 16) & 0xFFFF;
                    }
                    return "id:" + guid + "/" + value.ToString("X4", CultureInfo.InvariantCulture);
                }
            }
            if (name.StartsWith(StringPrefix, StringComparison.OrdinalIgnoreCase))
            {
                var rest = name.Substring(StringPrefix.Length);
                var slash = rest.IndexOf('/');
                if (slash > 0)
                {
                    var guid = rest.Substring(0, slash).ToUpperInvariant();
                    var propertyName = rest.Substring(slash + 1);
                    var typeSuffix = propertyName.LastIndexOf("/0x", StringComparison.OrdinalIgnoreCase);
                    if (typeSuffix > 0)
                    {
                        propType = ParseHex(propertyName.Substring(typeSuffix + 3)) & 0xFFFF;
                        propertyName = propertyName.Substring(0, typeSuffix);
                    }
                    return "str:" + guid + "/" + propertyName;
                }
            }
            if (string.Equals(name, "urn:schemas:httpmail:date", StringComparison.OrdinalIgnoreCase))
            {
                return TagKey(SentOn, out propType);
            }
            // Any other string is kept as its own key with no check, so a name that Outlook's
            // PropertyAccessor would reject still stores and reads a value here.
            return name;
        }

        public static object Coerce(object value, int propType)
        {
            if (value == null || value is DBNull || value is System.Reflection.Missing)
            {
                return null;
            }
            switch (propType)
            {
                case 0x0002:
                    return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case 0x0003:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case 0x0005:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case 0x000B:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case 0x0014:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case 0x001E:
                case 0x001F:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                // No time zone conversion is made and the value is kept as given, whereas MAPI
                // keeps PT_SYSTIME values in UTC.
                case 0x0040:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        private static string TagKey(int tag, out int propType)
        {
            propType = tag & 0xFFFF;
            return "tag:" + ((tag >> 16) & 0xFFFF).ToString("X4", CultureInfo.InvariantCulture);
        }

        private static int ParseHex(string text)
        {
            return unchecked((int)uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Properties of one MAPI object, keyed by normalized tag.
    /// </summary>
    internal sealed class PropertyBag
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public object Get(object tag)
        {
            int propType;
            var key = Tags.Key(tag, out propType);
            lock (m_values)
            {
                object value;
                // A property that was never set reads as null here, whereas Outlook's
                // PropertyAccessor.GetProperty raises an error for it.
                return m_values.TryGetValue(key, out value) ? value : null;
            }
        }

        public bool Contains(object tag)
        {
            int propType;
            var key = Tags.Key(tag, out propType);
            lock (m_values)
            {
                return m_values.ContainsKey(key);
            }
        }

        public void Set(object tag, object value)
        {
            int propType;
            var key = Tags.Key(tag, out propType);
            var coerced = Tags.Coerce(value, propType);
            lock (m_values)
            {
                if (coerced == null)
                {
                    m_values.Remove(key);
                }
                else
                {
                    m_values[key] = coerced;
                }
            }
        }

        public string GetString(object tag)
        {
            var value = Get(tag);
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int GetInt(object tag)
        {
            var value = Get(tag);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(object tag)
        {
            var value = Get(tag);
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public DateTime GetDate(object tag)
        {
            var value = Get(tag);
            return value == null ? MapiMessage.NoDate : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The stored values by normalized key (for saving an item to a file).
        /// </summary>
        public List<KeyValuePair<string, object>> Entries()
        {
            lock (m_values)
            {
                return new List<KeyValuePair<string, object>>(m_values);
            }
        }

        /// <summary>
        /// Stores a value under an already normalized key (for loading an item from a file).
        /// </summary>
        public void SetRaw(string key, object value)
        {
            lock (m_values)
            {
                m_values[key] = value;
            }
        }

        public void CopyTo(PropertyBag target)
        {
            lock (m_values)
            {
                lock (target.m_values)
                {
                    foreach (var pair in m_values)
                    {
                        target.m_values[pair.Key] = pair.Value is byte[] bytes ? (byte[])bytes.Clone() : pair.Value;
                    }
                }
            }
        }

        public int ApproximateSize()
        {
            var size = 0;
            lock (m_values)
            {
                foreach (var value in m_values.Values)
                {
                    if (value is string text)
                    {
                        size += text.Length * 2;
                    }
                    else if (value is byte[] bytes)
                    {
                        size += bytes.Length;
                    }
                    else
                    {
                        size += 8;
                    }
                }
            }
            return size;
        }
    }
}
