using System;

namespace Zaltavex.GarviTra.Threads
{
    /// <summary>
    /// Defines folder based queue event.
    /// </summary>
    public delegate void FolderQueueEventDelegate(object sender, EventArgs args);
}
