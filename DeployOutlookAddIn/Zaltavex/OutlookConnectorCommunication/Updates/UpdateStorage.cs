using System;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCommunication.Updates
{
    /// <summary>
    /// Keeps the state of the update package in the connector settings (UPDATEVERSION, UPDATEURL, UPDATEREMIND,
    /// UPDATEDISMISSEDVERSION, UPDATEDISMISSDATE, UPDATEDISMISSFOR). Dates are stored as minutes since the Epoch.
    /// </summary>
    public class UpdateStorage
    {
        /// <summary>
        /// Stored dates are whole minutes counted from this UTC origin; see ToMinutes and
        /// TryGetDate.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Loads the last update package found, with its dismissed or remind-me-later state; null when none was found.
        /// </summary>
        public UpdatePackage Load()
        {
            UpdatePackage package = null;
            string version = ConnectorSettings.Instance.UpdateVersion;
            string url = ConnectorSettings.Instance.UpdateUrl;

            // A version of "0" counts as no package, so Load returns null, just as it does for an
            // empty version or URL.
            if (!string.IsNullOrEmpty(version) && version != "0" && !string.IsNullOrEmpty(url))
            {
                package = new UpdatePackage(version, url);

                DateTime remindOn;
                // Dismissal is checked first, so a dismissed version ignores any stored remind-me
                // date. The comparison is exact, so a newer version is not treated as dismissed.
                if (version == ConnectorSettings.Instance.UpdateDismissedVersion)
                {
                    package.State = UpdatePackage.UpdateState.Dismissed;
                }
                else if (TryGetDate(ConnectorSettings.Instance.UpdateRemindOn, out remindOn))
                {
                    package.RemindMeLater(remindOn);
                    package.State = UpdatePackage.UpdateState.RemindMeLater;
                }
            }

            return package;
        }

        /// <summary>
        /// Saves the update package and its dismissed or remind-me-later state.
        /// </summary>
        public void Save(UpdatePackage package)
        {
            if (package == null)
            {
                return;
            }

            try
            {
                // Version and URL are saved before the state, so they persist even when the state
                // is neither Dismissed nor RemindMeLater or the state write fails.
                ConnectorSettings.Instance.UpdateVersion = package.Version;
                ConnectorSettings.Instance.UpdateUrl = package.Url;
                ConnectorSettings.Instance.SaveUpdateVersion();

                switch (package.State)
                {
                    case UpdatePackage.UpdateState.Dismissed:
                        ConnectorSettings.Instance.UpdateDismissedVersion = package.Version;
                        ConnectorSettings.Instance.UpdateDismissDate = ToMinutes(DateTime.Now);
                        ConnectorSettings.Instance.Save();
                        break;
                    case UpdatePackage.UpdateState.RemindMeLater:
                        // Without a date nothing is written and the previous UPDATEREMIND value
                        // stays.
                        if (package.RemindMeOn.HasValue)
                        {
                            ConnectorSettings.Instance.UpdateRemindOn = ToMinutes(package.RemindMeOn.Value);
                            ConnectorSettings.Instance.Save();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("[UPDATES] Unable to save the update state", ex);
            }
        }

        /// <summary>
        /// Whether the notification of the package is to be delayed: the version was dismissed less than UPDATEDISMISSFOR days ago,
        /// or the user asked to be reminded later and that time has not come.
        /// </summary>
        public bool IsPostponed(UpdatePackage package)
        {
            DateTime date;
            switch (package.State)
            {
                case UpdatePackage.UpdateState.Dismissed:
                    // The stored version must also match, so a Dismissed state on a newer package
                    // does not postpone it. Example: dismissed on the 1st with UPDATEDISMISSFOR 7,
                    // the package stays postponed until the same time on the 8th.
                    return package.Version == ConnectorSettings.Instance.UpdateDismissedVersion
                        && TryGetDate(ConnectorSettings.Instance.UpdateDismissDate, out date)
                        && DateTime.Now < date.AddDays(ConnectorSettings.Instance.UpdateDismissFor);
                case UpdatePackage.UpdateState.RemindMeLater:
                    return package.RemindMeOn.HasValue && DateTime.Now < package.RemindMeOn.Value;
                default:
                    return false;
            }
        }

        private static string ToMinutes(DateTime date)
        {
            // Seconds are truncated. Example: 01:30:45 UTC on 1970-01-01 gives "90".
            return ((long)(date.ToUniversalTime() - Epoch).TotalMinutes).ToString();
        }

        private static bool TryGetDate(string minutes, out DateTime date)
        {
            long value;
            date = DateTime.MinValue;
            // Non-numeric, zero or negative values mean no date, so an empty setting reads as
            // unset.
            if (long.TryParse(minutes, out value) && value > 0)
            {
                date = Epoch.AddMinutes(value).ToLocalTime();
                return true;
            }

            return false;
        }
    }
}
