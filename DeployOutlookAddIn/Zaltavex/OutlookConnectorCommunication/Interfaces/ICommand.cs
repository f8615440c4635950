using Zaltavex.OutlookConnectorCommunication.Enums;

namespace Zaltavex.OutlookConnectorCommunication.Interfaces
{
    /// <summary>
    /// A command of the communication protocol, driven by its client.
    /// </summary>
    public interface ICommand
    {
        CommandState CurrentCommandState { get; }

        ResponseStatus CurrentResponseStatus { get; }

        void Reset();

        string GetCommandString();

        void SetResponse(string response);

        /// <summary>
        /// Only the first validBytes entries of the returned array hold data; the array may be
        /// longer.
        /// </summary>
        byte[] GetData(out int validBytes);

        void SetData(byte[] data);
    }
}
