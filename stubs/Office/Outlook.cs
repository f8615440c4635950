// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): only the types and members the add-in calls.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlCategoryColor
    {
        olCategoryColorNone = -1,
        olCategoryColorRed = 0
    }
}
