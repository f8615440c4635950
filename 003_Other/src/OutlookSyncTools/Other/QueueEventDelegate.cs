using System;

namespace ZaltaVex.OutlookConnectorTools
{
    /// <summary>
    /// Defines queue event.
    /// </summary>
    public delegate void QueueEventDelegate(object sender, EventArgs args);
}
