/*
 * Orders .NET Framework detection results, lowest version first.
 */
namespace Setup.Core.InstallActions
{
    public enum DotNetVersion
    {
        DotNetNotFound,
        DotNet45,
        DotNet451,
        DotNet452,
        DotNet46,
        DotNet461,
        DotNet462,
        DotNet47,
        DotNet471,
        DotNetUnknown,
        /// <summary>
        /// Alias: equals DotNetUnknown, so both compare equal.
        /// </summary>
        DotNetNewer = DotNetUnknown
    }
}
