using System;
using System.Linq;
using System.Text;
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorObjects.Objects
{
  /// <summary>
  /// Avaliable rights, that may be giver to a specific user who is not the owner
  /// </summary>
  public class FolderRights
  {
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
    /// Used for removing this user from ZaltaVex rights (via <code>XoopAssignRights</code>
    /// </summary>
    public bool Remove
    {
      get;
      set;
    }

    /// <summary>
    /// Uses the same letters and mapping as UserPermissions; a null string throws. Remove is not
    /// encoded in the rights string and starts false.
    /// </summary>
    public FolderRights(string rights)
    {
      SetRightsString(rights);
    }

    /// <summary>
    /// Gets all the permissions as a string<para />Used <code>this.Serialize()</code>
    /// </summary>
    public string GetRightsString()
    {
      // The output order is fixed as a, r, ip, sw, et, l, k, x, so "xlr" comes back as "rlx".
      // Remove is never written here.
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
      // This only ever sets flags to true, so calling it on an existing object merges rights and
      // cannot revoke any. To drop a right, clear the property directly.
      if (rights.Contains("a"))
      {
        Administer = true;
      }
      if (rights.Contains("r"))
      {
        ItemsRead = true;
      }
      // Paired rights need both letters: "ip" grants ItemsWrite, while "i" alone grants nothing. A
      // single letter from a pair is therefore lost on a round trip through GetRightsString.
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
  }
}
