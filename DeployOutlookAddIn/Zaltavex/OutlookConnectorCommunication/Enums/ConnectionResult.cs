namespace Zaltavex.OutlookConnectorCommunication.Enums
{
    /// <summary>
    /// Result of connecting to the server.
    /// </summary>
    public enum ConnectionResult
    {
        /// <summary>
        /// No connection could be made.
        /// </summary>
        NotConnected,
        /// <summary>
        /// Connected (and secured when the settings ask for TLS).
        /// </summary>
        Connected,
        /// <summary>
        /// Connected, but the TLS channel could not be set up (the certificate was not trusted).
        /// </summary>
        CertificateNotTrusted
    }
}
