namespace Zaltavex.GarviTra.Threads
{
    /// <summary>
    /// Body of one worker thread of a MultiThreadBase.
    /// </summary>
    public delegate void DoWorkerThreadHandler();
}
