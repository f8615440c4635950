/*
 * Four calendar systems with fixed values; the later members are aliases sharing those values.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum CalendarType
    {
        Gregorian = 0,
        Hijri = 1,
        Jalali = 2,
        Thai = 3,

        Greg = Gregorian,
        Standard = Gregorian,
        Arab = Hijri,
        Pers = Jalali,
        Iranian = Jalali,
        Buddhist = Thai
    }
}
