namespace Licensing.Zaltavex
{
    /// <summary>
    /// License verification status.
    /// </summary>
    public enum LicenseVerificationStatus
    {
        /// <summary>
        /// License has been verified.
        /// </summary>
        Verified,

        /// <summary>
        /// License is not correct.
        /// </summary>
        Invalid,

        /// <summary>
        /// Could not verify your license.
        /// </summary>
        CouldNotVerify
    }
}
