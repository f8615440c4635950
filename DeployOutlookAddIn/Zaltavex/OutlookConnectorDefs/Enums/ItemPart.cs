/*
 * Item parts with values 0 to 4; aliases share them, e.g. PartHeader equals All.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ItemPart
    {
        Headers = 0,
        Body = 1,
        All = 2,
        None = 3,
        Static = 4,

        HEADER = Headers,
        HeaderOnly = Headers,
        PartHeader = All,
        BODY = Body,
        Full = Body
    }
}
