/*
 * Base for IMAP subscription commands: it turns a Subscription into one tagged line of the form
 * <command> "<path>" and maps the server's reply to a command state.
 */
using System;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorCommunication.Utils;
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.GarviTra.Log;

namespace Zaltavex.OutlookConnectorCommunication.Commands.Base
{
    public abstract class CmdSubscriptionBase : ImapCommand
    {
        #region Constructor and data members
        private Subscription m_subscription;

        private string m_command;
        public CmdSubscriptionBase(Subscription subscription, string command)
            : base("CmdSubscription")
        {
            m_subscription = subscription;
            m_command = command;
        }
        #endregion

        public override string GetCommandString()
        {
            base.GetCommandString();
            return TagCommand(m_commandString = string.Format("{0} \"{1}\"", m_command, CreatePath()));
        }

        /// <summary>
        /// With email user1, an empty folder or "*" gives ~user1. An empty email with folder Inbox
        /// gives Inbox. Otherwise the result is ~user1/Inbox.
        /// </summary>
        private string CreatePath()
        {
            string path = null;
            if (string.IsNullOrEmpty(m_subscription.Folder) || m_subscription.Folder.Equals("*"))
            {
                path = string.Format("~{0}", m_subscription.Email);
            }
            else if (string.IsNullOrEmpty(m_subscription.Email))
            {
                path = m_subscription.Folder;
            }
            else
            {
                path = string.Format("~{0}/{1}", m_subscription.Email, m_subscription.Folder);
            }

            // The length cap is applied before escaping, so each backslash or quote escaped below
            // makes the sent path longer than the capped text.
            if (path != null && path.Length > 65535)
            {
                path = path.Substring(0, 65535);
            }

            if (path != null)
            {
                // CR and LF are dropped so the path stays on one command line. Backslashes are
                // doubled before quotes are escaped; in the other order, the backslash added
                // before each quote would itself be doubled.
                path = path.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            }

            return path;
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    return;

                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    return;

                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    return;

                // An untagged line is an intermediate reply, so the command stays in progress
                // unless the server reports that it is closing the connection.
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        m_commandState = CommandState.InProgress;
                    }
                    return;

                default:
                    m_commandState = CommandState.Error;
                    return;
            }
        }
    }
}
