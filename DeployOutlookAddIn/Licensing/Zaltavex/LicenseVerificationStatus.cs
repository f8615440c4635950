/*
 * Results of a license verification; LicenseOK aliases Verified.
 */
namespace Licensing.Zaltavex
{
    public enum LicenseVerificationStatus
    {
        Verified,
        Invalid,
        CouldNotVerify,
        LicenseOK = Verified
    }
}
