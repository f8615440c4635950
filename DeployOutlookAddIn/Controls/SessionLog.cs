/*
 * Shows notifications as a newest-first tree of colored, timestamped nodes, with any detail lines
 * as child nodes, capped at m_maxEvents entries. AddSessionLog builds and inserts one node.
 * ClearSessionLog empties the tree and moves itself onto the UI thread. Both wrap their changes in
 * SuspendLayout/BeginUpdate, with matching EndUpdate/ResumeLayout in finally blocks so the tree
 * redraws once. Failures are logged through m_log and not rethrown.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects;
using Zaltavex.OutlookConnectorStorage;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DeployOutlookAddIn.Controls
{
    /// <summary>
    /// Represents session log.
    /// </summary>
    public class SessionLog : CustomTreeView
    {
        #region Fields

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Log.
        /// </summary>
        Logger.Helper m_log = new Logger.Helper( "FormSessionLog" );

        /// <summary>
        /// Represents maximum number of events.
        /// </summary>
        int m_maxEvents = 200;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionLog"/> class.
        /// </summary>
        public SessionLog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows event in the session log
        /// </summary>
        /// <param name="notification">Notification to show.</param>
        public void AddSessionLog( NotificationLog notification )
        {
            // The finally block runs on every path, including the returns and after a caught
            // exception, so drawing and layout are always resumed.
            try
            {
                this.SuspendLayout( );
                BeginUpdate( );
                TreeNode node = new TreeNode( );
                // GetSessionLogColor picks the color from the notification type; an ERROR
                // notification, for example, is drawn blue.
                node.ForeColor = GetSessionLogColor( notification );
                
                bool hasDetails = false;
                var details = notification.Details;
                // Each detail string becomes a child node; null or empty Details leaves the node
                // childless and without the details suffix.
                if ( details != null && details.Count > 0 )
                {
                    foreach ( var detail in details )
                    {
                        node.Nodes.Add( detail );
                    }
                    hasDetails = true;
                }
                
                // Example: text "Sync failed" with two details gives "[<current local time>] Sync
                // failed (<localized details label>)", with the time in the current culture's
                // default format.
                node.Text = string.Format( "[{0}] {1}{2}", 
                    DateTime.Now, 
                    notification.Text,
                    hasDetails ? string.Format(" ({0})", Setup.Core.Localizer.Instance.GetText("NOTIFICATION_CENTER_DETAILS")) : "");
                m_log.WriteLog( LogLevel.DEBUG, string.Format( "Displaying notification: {0}", node.Text ) );
                if ( Nodes != null )
                {
                    // Inserting at index 0 keeps the newest entry on top. With m_maxEvents at 200,
                    // the 201st insert makes Count 201, and RemoveAt(200) drops the bottom, oldest
                    // node.
                    Nodes.Insert(0, node);
                    if (Nodes.Count > m_maxEvents)
                        Nodes.RemoveAt(m_maxEvents);
                }
                else
                {
                    m_log.WriteLog(LogLevel.ERROR, "Nodes are unexpectedly null");
                }
                return;
            }
            catch (Exception ex)
            {
                // The exception is logged by message only and swallowed, so callers never see it.
                m_log.WriteLog( LogLevel.ERROR, string.Format( "Session log problem: {0}", ex.Message ) );
                return;
            }
            finally
            {
                EndUpdate( );
                this.ResumeLayout( );
            }
        }

        /// <summary>
        /// Clears session log.
        /// </summary>
        public void ClearSessionLog( )
        {
            // From another thread the method re-runs itself on the UI thread through a blocking
            // Invoke, and that second call takes the direct path below.
            if ( this.InvokeRequired )
            {
                // While ConnectorSettings reports an abort, a cross-thread clear is dropped
                // instead of being marshalled.
                if ( ConnectorSettings.Instance.IsAborting )
                    return;
                this.Invoke( new Action( ( ) => ClearSessionLog( ) ) );
                return;
            }

            try
            {
                // The inner finally restores updating and layout even if Clear throws; the outer
                // catch then logs the message.
                try
                {
                    this.SuspendLayout( );
                    BeginUpdate( );
                    Nodes.Clear( );
                }
                finally
                {
                    EndUpdate( );
                    this.ResumeLayout( );
                }
            }
            catch ( Exception ex )
            {
                m_log.WriteLog( LogLevel.ERROR, ex.Message );
            }
        }

        #region Private Methods

        /// <summary>
        /// Each notification type maps to a fixed color; NOSTATUS and any unlisted type both fall
        /// back to black.
        /// </summary>
        private Color GetSessionLogColor( NotificationLog notification )
        {
            Color color;
            switch ( notification.NotificationType )
            {
                case NotificationLog.NotificationTypes.CRITICAL:
                    color = Color.Red;
                    break;
                case NotificationLog.NotificationTypes.ERROR:
                    color = Color.Blue;
                    break;
                case NotificationLog.NotificationTypes.INFORMATION:
                    color = Color.Brown;
                    break;
                case NotificationLog.NotificationTypes.NOSTATUS:
                    color = Color.Black;
                    break;
                case NotificationLog.NotificationTypes.SUCCESS:
                    color = Color.Green;
                    break;
                default:
                    color = Color.Black;
                    break;
            }
            return color;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose( );
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent( )
        {
            this.SuspendLayout( );
            this.ResumeLayout( false );
        }

        #endregion
    }
}
