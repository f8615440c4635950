/*
 * An immutable pairing of an email address with a folder name, both fixed by the constructor.
 */
namespace Zaltavex.OutlookConnectorDefs.Objects
{
  public sealed class Subscription
  {
    public string Email
    {
      get;
      private set;
    }

    public string Folder
    {
      get;
      private set;
    }

    public Subscription(string email, string folder)
    {
      Email = email;
      Folder = folder;
    }
  }
}
