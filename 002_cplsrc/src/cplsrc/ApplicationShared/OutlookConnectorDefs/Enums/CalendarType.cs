namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum CalendarType
    {
        Gregorian = 0,
        Hijri = 1,
        Jalali = 2,
        Thai = 3
    }
}
