namespace Zaltavex.OutlookConnectorCommunication.Utils
{
    /// <summary>
    /// Gregorian date reported by the server (SERVERYEAR), used to detect the calendar of the user.
    /// </summary>
    public struct CalendarDate
    {
        public int Year { get; private set; }

        public int Month { get; private set; }

        public int Day { get; private set; }

        /// <summary>
        /// Chaining to this() zero-initialises the struct so the auto-properties can be assigned in
        /// the constructor.
        /// </summary>
        public CalendarDate(int year, int month, int day) : this()
        {
            Year = year;
            Month = month;
            Day = day;
        }
    }
}
