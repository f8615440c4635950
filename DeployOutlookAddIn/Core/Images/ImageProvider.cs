/*
 * Maps each synchronization state in SyncIcon to an icon file name and asks the shared
 * ImageResources instance for that icon each time GetSyncIcon is called.
 */
using System.Drawing;

namespace DeployOutlookAddIn.Core.Images
{
    public class ImageProvider
    {
        /// <summary>
        /// Synchronization handler icons
        /// </summary>
        public enum SyncIcon
        {
            Form = 0,
            Idle = 1,
            Synchronizing = 2,
            New_message = 3,
            No_connection = 4,
            Offline = 5,
            Update_available = 6
        };
        
        /// <summary>
        /// The icons
        /// </summary>
        private static string c_form = "newset_idle.ico";
        /// <summary>
        /// Form and Idle share this file name, so both states display the same icon.
        /// </summary>
        private static string c_idle = "newset_idle.ico";
        private static string c_synchronizing = "newset_synchronizing.ico";
        private static string c_noConnection = "newset_noconnection.ico";
        private static string c_newMessage = "newset_newmessage.ico";
        private static string c_updateAvailable = "newset_updateavailable.ico";
        private static string c_offline = "newset_offline.ico";

        /// <summary>
        /// Get icon
        /// </summary>
        /// <param name="name">icon name</param>
        private static Icon GetIcon(string name)
        {           
            // Returns whatever the resource provider yields for the file name; no check is made
            // here.
            return ImageResources.Instance.RequestIcon(name);
        }
                     
        /// <summary>
        /// Returns sync icon
        /// </summary>
        /// <param name="icon"> sync icon enum</param>
        public static Icon GetSyncIcon(SyncIcon icon)
        {
            //returns appropriate icon
            switch (icon)
            {
                case SyncIcon.Form:
                    return GetIcon(c_form);
                case SyncIcon.Idle:
                    return GetIcon(c_idle);
                case SyncIcon.No_connection:
                    return GetIcon(c_noConnection);
                case SyncIcon.New_message:
                    return GetIcon(c_newMessage);
                case SyncIcon.Update_available:
                    return GetIcon(c_updateAvailable);
                case SyncIcon.Offline:
                    return GetIcon(c_offline);
                case SyncIcon.Synchronizing:
                    return GetIcon(c_synchronizing);
                // A value outside the declared members, such as (SyncIcon)7 from a cast, falls
                // back to the idle icon.
                default:
                    return GetIcon(c_idle);
            }
        }
    }
}
