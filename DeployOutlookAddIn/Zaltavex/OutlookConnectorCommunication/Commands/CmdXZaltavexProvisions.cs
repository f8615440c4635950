/*
 * Requests the server's provisions with x-zaltavex-provisions and gathers each untagged "*
 * PROVISION " line into LoadedProvisions. The text after that prefix is handed to the Provision
 * constructor. Other untagged lines keep the command in progress without being stored, and the
 * tagged reply sets the final state. Each instance starts with an empty list that only grows as
 * responses arrive.
 */
using System;
using System.Collections.Generic;

using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdXZaltavexProvisions : ImapCommand
    {
        public List<Provision> LoadedProvisions
        {
            get;
            private set;
        }
		
        public CmdXZaltavexProvisions() : base("CmdXZaltavexProvisions")
        {
            // The list starts empty, so callers can read it even when no provision lines arrive.
            LoadedProvisions = new List<Provision>();
        }

        public override string GetCommandString()
        {
            return TagCommand(String.Format("x-zaltavex-provisions"));
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                    {
                        m_commandState = CommandState.Disconnected;
                    }
                    else
                    {
                        // Parsing happens before the state update, so every non-terminating
                        // untagged line is offered to ParseProvision.
                        ParseProvision(response);
                        m_commandState = CommandState.InProgress;
                    }
                    break;
                case ResponseStatus.Ok:
                    m_commandState = CommandState.Completed;
                    break;
                case ResponseStatus.No:
                    m_commandState = CommandState.NoCommand;
                    break;
                case ResponseStatus.Bad:
                    m_commandState = CommandState.BadCommand;
                    break;
                default:
                    m_commandState = CommandState.Error;
                    break;
            }
        }

        private void ParseProvision(string response)
        {
            // Empty lines, lines of 65535 characters or more, and lines without the exact
            // case-sensitive prefix are all skipped.
            if ((!string.IsNullOrEmpty(response)) && (response.Length < 65535))
            {
                string prefix = "* PROVISION ";

                if (response.StartsWith(prefix))
                {
	                // For "* PROVISION abc", the Provision receives "abc".
	                var provision = new Provision(response.Substring(prefix.Length));
	                LoadedProvisions.Add(provision);
                }
            }
        }
    }
}
