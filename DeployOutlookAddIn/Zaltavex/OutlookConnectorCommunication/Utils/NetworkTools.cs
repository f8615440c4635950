namespace Zaltavex.OutlookConnectorCommunication.Utils
{
    /// <summary>
    /// Functionality for calculating the speed of the communication
    /// </summary>
    public class NetworkTools
    {
        /// <summary>
        /// For example, 2048 bytes in 500 ms gives 4.
        /// </summary>
        public static double GetKiloBytesPerSecond(long bytes, long milliseconds)
        {
            // Zero time counts as 1 ms, avoiding division by zero.
            if (milliseconds == 0)
            {
                milliseconds = 1;
            }

            //Caclulated in bytes, but we prefer in KB
            return ((double)bytes / (double)milliseconds) / 1024 * 1000;
        }
    }
}
