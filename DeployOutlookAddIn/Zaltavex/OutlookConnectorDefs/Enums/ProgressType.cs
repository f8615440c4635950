/*
 * Two progress display modes with values 0 and 1.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ProgressType
    {
        Continual = 0,
        Marquee = 1
    }
}
