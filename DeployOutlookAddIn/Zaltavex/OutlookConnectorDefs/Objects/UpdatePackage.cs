/*
 * Describes an available update by version and download URL. It also holds a local file path, a
 * mutable progress state and an optional reminder time.
 */
using System;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
  public class UpdatePackage
  {
    /// <summary>
    /// The values are spaced like bit flags, but the enum is not marked [Flags] and State is
    /// assigned as one value. Found is zero, so a default UpdateState is Found.
    /// </summary>
    public enum UpdateState
    {
      Found = 0x0,
      Downloading = 0x2,
      Downloaded = 0x4,
      Installing = 0x8,
      Installed = 0x10,
      Dismissed = 0x20,
      Failed = 0x40,
      RemindMeLater = 0x80
    }

    public string Url
    {
      get;
      private set;
    }

    public string Version
    {
      get;
      private set;
    }

    public string FilePath
    {
      get;
      set;
    }

    public UpdateState State
    {
      get;
      set;
    }

    public DateTime? RemindMeOn
    {
      get;
      private set;
    }

    /// <summary>
    /// Starts with an empty file path and the state Found.
    /// </summary>
    public UpdatePackage(string version, string url)
      : this(version, url, String.Empty, UpdateState.Found)
    {
    }

    public UpdatePackage(string version, string url, string filePath, UpdateState state)
    {
      Url = url;
      Version = version;
      FilePath = filePath;
      State = state;
      RemindMeOn = null;
    }

    /// <summary>
    /// Only records the reminder time and leaves State unchanged.
    /// </summary>
    public void RemindMeLater(DateTime reminder)
    {
      RemindMeOn = reminder;
    }
  }
}
