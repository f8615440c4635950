namespace Zaltavex.OutlookConnectorCore.Provisions
{
    /// <summary>
    /// Mode of provisioning
    /// </summary>
    public enum ProvisionMode
    {
        /// <summary>
        /// NotProvisioned is zero, so an unset mode means not provisioned.
        /// </summary>
        NotProvisioned,
        ForcedOnce,
        Forced
    }
}
