using System;

namespace Zaltavex.GarviTra.Threads
{
    /// <summary>
    /// Defines queue event.
    /// </summary>
    public delegate void QueueEventDelegate(object sender, EventArgs args);
}
