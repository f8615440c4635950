using System.Security.Cryptography.X509Certificates;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
  /// <summary>
  /// Represent an stored SSL certificate, containing basic properties and the findable certificate itself
  /// </summary>


  public class StoredCertificate
  {
    /// <summary>
    /// Self explanatory
    /// </summary>
    public string Hostname
    {
      get;
      private set;
    }

    /// <summary>
    /// Hash of the certificate used for match upon sync start
    /// </summary>
    public string UniqueId
    {
      get;
      private set;
    }

    /// <summary>
    /// Said by the end user
    /// </summary>
    public bool IsTrusted
    {
      get;
      private set;
    }

    /// <summary>
    /// Can not be denied
    /// </summary>
    public bool IsPermanent
    {
      // Derived, not stored: always equal to IsTrusted, so a trusted certificate is permanent and
      // an untrusted one never is.
      get
      {
        return IsTrusted;
      }
    }

    /// <summary>
    /// Generated certificate which is getting stored
    /// </summary>
    public X509Certificate2 Certificate
    {
      get;
      private set;
    }

    /// <summary>
    /// Used for this object construction
    /// </summary>
    public StoredCertificate(string uniqueId, bool isTrusted, string hostname, X509Certificate2 certificate)
    {
      // The argument order differs from the property order: unique id, trust flag, hostname, then
      // certificate.
      UniqueId = uniqueId;
      IsTrusted = isTrusted;
      Hostname = hostname;
      Certificate = certificate;
    }
  }
}
