namespace Setup.Core.InstallActions.CommonActions
{
    /// <summary>
    /// SHGetFolderPath flags: the folder's current or default path
    /// </summary>
    public enum SHGFP
    {
        /// <summary>
        /// Passed as flags; returns the folder's current, possibly redirected, path.
        /// </summary>
        TYPE_CURRENT = 0,
        TYPE_DEFAULT = 1
    }
}
