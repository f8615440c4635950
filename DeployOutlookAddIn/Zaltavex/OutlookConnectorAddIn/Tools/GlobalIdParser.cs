/*
 * Turns Outlook's hex GlobalAppointmentID into an iCalendar UID. When a UID is embedded after a
 * vCal-Uid marker, that text is returned; any other id comes back as uppercase hex with its four
 * instance-date bytes cleared. Input that is empty, of odd length, not hex, or shorter than 40
 * bytes is returned unchanged.
 */
using System;
using System.Globalization;
using System.Text;

namespace Zaltavex.OutlookConnectorAddIn.Tools
{
    /// <summary>
    /// Derives the iCalendar UID of an appointment from Outlook's GlobalAppointmentID (PidLidGlobalObjectId).
    /// </summary>
    public static class GlobalIdParser
    {
        // class id (16 bytes), instance date (4), creation time (8), reserved (8), size (4), data
        private const int c_instanceDateOffset = 16;
        /// <summary>
        /// These follow the layout above: 36 = 16 + 4 + 8 + 8, and 40 = 36 + 4.
        /// </summary>
        private const int c_sizeOffset = 36;
        private const int c_dataOffset = 40;
        private const string c_vCalUidMarker = "vCal-Uid";

        /// <summary>
        /// Gets the UID: the text kept in a "vCal-Uid" global id, otherwise the hex global id without its instance date.
        /// </summary>
        public static string GetId(string globalAppointmentId)
        {
            if (string.IsNullOrEmpty(globalAppointmentId) || (globalAppointmentId.Length % 2) != 0)
            {
                return globalAppointmentId;
            }

            byte[] data = new byte[globalAppointmentId.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                if (!byte.TryParse(globalAppointmentId.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
                {
                    return globalAppointmentId;
                }
            }

            if (data.Length < c_dataOffset)
            {
                return globalAppointmentId;
            }

            int size = BitConverter.ToInt32(data, c_sizeOffset);
            int markerLength = c_vCalUidMarker.Length;
            // The embedded form needs the data to start with the eight marker bytes, followed by a
            // 32-bit value of 1 and at least one byte of UID (size above 12). The declared size
            // must also fit inside the array.
            if (size > markerLength + 4 && c_dataOffset + size <= data.Length
                && Encoding.ASCII.GetString(data, c_dataOffset, markerLength) == c_vCalUidMarker
                && BitConverter.ToInt32(data, c_dataOffset + markerLength) == 1)
            {
                int uidOffset = c_dataOffset + markerLength + 4;
                // The text runs from byte 52 up to 40 + size, so a size of 20 yields 8 bytes of
                // UTF-8; trailing NULs are then trimmed.
                return Encoding.UTF8.GetString(data, uidOffset, c_dataOffset + size - uidOffset).TrimEnd('\0');
            }

            // Because these four bytes are cleared, ids that differ only in them produce the same
            // UID.
            for (int i = c_instanceDateOffset; i < c_instanceDateOffset + 4; i++)
            {
                data[i] = 0;
            }

            StringBuilder result = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                result.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return result.ToString();
        }
    }
}
