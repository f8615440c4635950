/*
 * Named outcomes of an update choice; NotSet, zero, is the default.
 */
namespace DeployOutlookAddIn.Forms
{
    public enum UpdateResult
    {
        NotSet = 0,
        Dismiss = 1,
        Update = 2,
        RemindLater = 3,
    }

}
