namespace DeployOutlookAddIn.Enums
{
    /// <summary>
    /// FormChangePassword form types.
    /// </summary>
    public enum ChangePasswordFormType
    {
        /// <summary>
        /// Password NOT Force by server.
        /// </summary>
        Common,

        /// <summary>
        /// Password Force by server.
        /// </summary>
        ServerRequire
    }   
}
