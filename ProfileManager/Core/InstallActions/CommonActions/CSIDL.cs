namespace Setup.Core.InstallActions.CommonActions
{
    /// <summary>
    /// Shell folder ids (SHGetFolderPath)
    /// </summary>
    public enum CSIDL
    {
        /// <summary>
        /// Start Menu Programs folder shared by all users.
        /// </summary>
        COMMON_PROGRAMS = 0x0017
    }
}
