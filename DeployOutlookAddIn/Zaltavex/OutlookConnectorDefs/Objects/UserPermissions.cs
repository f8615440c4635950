using System.Text;
using System.Text.RegularExpressions;
using Setup.Core;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
  /// <summary>
  /// Represents an permission of a given user for a given store
  /// </summary>
  public class UserPermissions
  {
    /// <summary>
    /// One ACL entry of the form email/friendly-name, with its rights letters mapped to flags. The
    /// flags and RemoveUser stay editable after construction.
    /// </summary>
    private string m_originalData;

    private string m_permissions;

    private string m_friendlyName;

    private string m_email;

    /// <summary>
    /// Used for removing this user from ZaltaVex rights (via <code>XoopAssignRights</code>
    /// </summary>
    private bool m_removeUser;

    private bool m_isValid = false;

    public bool RemoveUser
    {
      get
      {
        return m_removeUser;
      }
      set
      {
        m_removeUser = value;
      }
    }

    private bool IsAnyone
    {
      get
      {
        return m_email == "anyone";
      }
    }

    public string DisplayName 
    {
      get
      {
        // The anyone entry always shows the localized text and ignores any friendly name.
        if (IsAnyone)
        {
          return Localizer.Instance.GetText(@"AR_ANYONE");
        }
        if (string.IsNullOrEmpty(m_friendlyName))
        {
          return m_email;
        }
        // The email comes first, then the friendly name in quotes and a trailing space: email a@b
        // with name Bob gives a@b "Bob" .
        return string.Format("{1} \"{0}\" ", m_friendlyName, m_email);
      }
    }

    public string Email
    {
      get
      {
        return m_email;
      }
    }

    /// <summary>
    /// Need when permissions of the user are being changed - previous one get removed by <code>XoopAssignRights</code>
    /// </summary>
    public string OriginalData
    {
      get
      {
        return m_originalData;
      }
    }

    public bool IsValid
    {
      get
      {
        return m_isValid;
      }
    }

    /// <summary>
    /// Allows user to modify any permissions of this folder or item, as well as view private property of items and edit the ACL for this folder
    /// <para></para>
    /// <code>a</code>
    /// </summary>
    public bool Administer
    {

      get;
      set;
    }

    /// <summary>
    /// Allows get to read items in the folder
    /// <para></para>
    /// <code>r</code>
    /// </summary>
    public bool ItemsRead
    {
      get;
      set;
    }

    /// <summary>
    /// Allows creation of items within the folder
    /// <para></para>
    /// <code>i</code> and <code>p</code>
    /// </summary>
    public bool ItemsWrite
    {
      get;
      set;
    }

    /// <summary>
    /// Allows modifications of items within the folder
    /// <para></para>
    /// <code>s</code> and <code>w</code>
    /// </summary>
    public bool ItemsModify
    {
      get;
      set;
    }

    /// <summary>
    /// Allows deletion of items in the folder
    /// <para></para>
    /// <code>e</code> and <code>t</code>
    /// </summary>
    public bool ItemsDelete
    {
      get;
      set;
    }

    /// <summary>
    /// Allows the subtree of this folder to be visible to get (if it is not already)
    /// <para></para>
    /// <code>l</code>
    /// </summary>
    public bool FolderRead
    {
      get;
      set;
    }

    /// <summary>
    /// Allows creation of subfolders below this folder
    /// <para></para>
    /// <code>k</code>
    /// </summary>
    public bool FolderWrite
    {
      get;
      set;
    }

    /// <summary>
    /// Allows renaming of this folder and deletion of the folder or any subtree below this folder
    /// <para></para>
    /// <code>x</code>
    /// </summary>
    public bool FolderDelete
    {
      get;
      set;
    }

    /// <summary>
    /// Without explicit rights, the user gets "lr", which means ItemsRead and FolderRead only.
    /// </summary>
    public UserPermissions(string originalData) : this(originalData, "lr")
    {
    }

    public UserPermissions(string originalData, string permissions)
    {
      m_originalData = originalData;

      // All flags start false and SetRightsString only ever sets them to true, so the result
      // mirrors the string. A null rights string throws here.
      SetRightsString(m_permissions = permissions);
      // Parse never changes its result from true, so IsValid is true for every object that
      // finishes construction.
      m_isValid = Parse();
    }

    /// <summary>
    /// EMAIL takes the shortest non-empty text up to a slash; FRIENDLYNAME takes the rest, which
    /// may be empty.
    /// </summary>
    private static Regex RgxContact = new Regex(@"(?<EMAIL>.+?)/(?<FRIENDLYNAME>.*)");

    private bool Parse()
    {
      bool result = true;
      // anyone without permissions
      if (m_originalData == "anyone/")
      {
        m_email = "anyone";
      }
      else if (RgxContact.IsMatch(m_originalData))
      {
        Match rgxMatch = RgxContact.Match(m_originalData);
        if (rgxMatch.Success)
        {
          m_email = rgxMatch.Groups[@"EMAIL"].Value;
          string friendlyName = rgxMatch.Groups[@"FRIENDLYNAME"].Value;
          try
          {
            // An empty friendly name leaves m_friendlyName null, so DisplayName shows the email
            // alone.
            if(!string.IsNullOrEmpty(friendlyName))
            {
              // The name is read as Base64 of UTF-8 text. If decoding fails, as with "xyz", the
              // raw text is kept.
              m_friendlyName = Encoding.UTF8.GetString(System.Convert.FromBase64String(friendlyName));
            }
          }
          catch(System.Exception)
          {
            m_friendlyName = friendlyName;
          }
        }
      }
      else
      {
        // There is no slash after the first character, so the whole string is taken as the email.
        m_email = m_originalData;
      }
      if (m_email.Length > 1 && m_email.EndsWith("/"))
      {
        m_email = m_email.TrimEnd('/');
      }
      return result;
    }

    /// <summary>
    /// Gets all the permissions as a string<para />Used <code>this.Serialize()</code>
    /// </summary>
    public string GetRightsString()
    {
      // Letters are written in a fixed order whatever the input order, so "lr" comes back as "rl".
      // Each paired right writes both of its letters.
      StringBuilder permissions = new StringBuilder();
      if (Administer)
      {
        permissions.Append("a");
      }
      if (ItemsRead)
      {
        permissions.Append("r");
      }
      if (ItemsWrite)
      {
        permissions.Append("ip");
      }
      if (ItemsModify)
      {
        permissions.Append("sw");
      }
      if (ItemsDelete)
      {
        permissions.Append("et");
      }
      if (FolderRead)
      {
        permissions.Append("l");
      }
      if (FolderWrite)
      {
        permissions.Append("k");
      }
      if (FolderDelete)
      {
        permissions.Append("x");
      }
      return permissions.ToString();
    }

    /// <summary>
    /// Assings propper values for permissions, based on the inserted string
    /// </summary>
    public void SetRightsString(string rights)
    {
      if (rights.Contains("a"))
      {
        Administer = true;
      }
      if (rights.Contains("r"))
      {
        ItemsRead = true;
      }
      // Both letters are needed: "i" alone leaves ItemsWrite unset. The same holds for s/w and
      // e/t.
      if (rights.Contains("i") && rights.Contains("p"))
      {
        ItemsWrite = true;
      }
      if (rights.Contains("s") && rights.Contains("w"))
      {
        ItemsModify = true;
      }
      if (rights.Contains("e") && rights.Contains("t"))
      {
        ItemsDelete = true;
      }
      if (rights.Contains("l"))
      {
        FolderRead = true;
      }
      if (rights.Contains("k"))
      {
        FolderWrite = true;
      }
      if (rights.Contains("x"))
      {
        FolderDelete = true;
      }
    }

    /// <summary>
    /// Used for evaluating if the permissions should matched when sent and return
    /// </summary>
    public string GetUniqueHash()
    {
      // This depends only on the original user string, not on the rights, so a change of rights
      // keeps the same hash.
      return string.Format("{0}", m_originalData);
    }
  }
}
