/*
 * Sends a bare NOOP and records the counts the server reports in untagged lines while the command
 * runs. SetResponse matches each untagged line against RgxUntaggedResponse and stores the NUMBER
 * group under the RESPONSE name. The Expunge, Exists, Recent and Fetch properties read those
 * records back, so they only reflect the server's report once the tagged OK has been processed.
 */
using Zaltavex.OutlookConnectorCommunication.Commands.Base;
using Zaltavex.OutlookConnectorCommunication.Enums;
using System.Text.RegularExpressions;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// Command does nothing, just returns untagged responses.
    /// </summary>
    public class CmdNoop: ImapCommand
    {
        public CmdNoop()
            : base("CmdNoop")
        {
        }

        public override string GetCommandString()
        {
            base.GetCommandString();

            // m_commandString keeps the untagged "NOOP". Only the returned string carries the tag.
            return TagCommand(m_commandString = "NOOP");
        }

        public override void SetResponse(string response)
        {
            m_responseStatus = ValidateResponse(response);
            switch (m_responseStatus)
            {
                case ResponseStatus.Untagged:
                    if (ServerTerminatedConnection(response))
                        m_commandState = CommandState.Disconnected;
                    else
                    {
                        // Untagged lines that the pattern does not match record nothing, but they
                        // still keep the command in progress.
                        Match m = RgxUntaggedResponse.Match(response);
                        if (m.Success)
                            m_untaggedResponses.Add(m.Groups["RESPONSE"].Value, int.Parse(m.Groups["NUMBER"].Value));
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

        /// <summary>
        /// EXPUNGE count from the recorded untagged lines. It is 0 when the server sent no such
        /// line.
        /// </summary>
        public int Expunge
        {
            get
            {
                int value = 0;
                m_untaggedResponses.TryGetValue("EXPUNGE", out value);
                return value;
            }
        }

        /// <summary>
        /// EXISTS count, or 0 when it was not reported during this NOOP.
        /// </summary>
        public int Exists
        {
            get
            {
                int value = 0;
                m_untaggedResponses.TryGetValue("EXISTS", out value);
                return value;
            }
        }

        /// <summary>
        /// RECENT count, or 0 when it was not reported.
        /// </summary>
        public int Recent
        {
            get
            {
                int value = 0;
                m_untaggedResponses.TryGetValue("RECENT", out value);
                return value;
            }
        }

        /// <summary>
        /// FETCH number, or 0 when the server sent no FETCH line.
        /// </summary>
        public int Fetch
        {
            get
            {
                int value = 0;
                m_untaggedResponses.TryGetValue("FETCH", out value);
                return value;
            }
        }
    }
}
