using Common.Remote;

namespace Common.NordeVia
{
    /// <remarks>
    /// Note that media container can be both video and music container.
    /// </remarks>
    public interface IMediaFileFormat
    {
        string Url { get; }
        string ContainerFormat { get; }
        string VideoResolution { get; }
        IRemoteFileSize TotalSize { get; }
        bool NoAudio { get; }
        bool IsVideo { get; }
        /// <summary>
        /// Compares formats as descriptions; the FindEqual remark treats a match as independent of
        /// Url.
        /// </summary>
        bool IsEqualTo(IMediaFileFormat r);
    }
}
