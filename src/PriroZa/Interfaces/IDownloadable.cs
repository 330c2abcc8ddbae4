namespace PriroZa.Interfaces
{
    /// <summary>
    /// One state at a time: Waiting, InProgress, Paused, Stopped, Finished or Failed.
    /// </summary>
    public interface IDownloadable
    {
        bool Waiting { get; }
        bool InProgress { get; }
        bool Paused { get; }
        bool Stopped { get; }
        bool Finished { get; }
        bool Failed { get; }
        string FailMessage { get; }

        long TotalBytes { get; }
        long DownloadedBytes { get; set; }
        /// <summary>
        /// Bytes per second.
        /// </summary>
        long DownloadSpeed { get; }

        void Wait();
        void Start();
        void Pause();
        void Stop();
        void Finish();
        void Fail();
        void Fail(string message);
    }
}
