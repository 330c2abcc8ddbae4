namespace PriroZa.Interfaces
{
    public interface IMediaFile
    {
        string Uid { get; }
        string OriginalUrl { get; }
        string Title { get; }
        string ThumbnailUrl { get; }
        string Url { get; }
        string ContainerFormat { get; }
        string VideoResolution { get; }
        /// <summary>
        /// Null when the main track already has audio.
        /// </summary>
        string AudioTrackURL { get; }
        string AudioTrackContainerFormat { get; }
        string LocalFilePath { get; }
        bool ConversionInProgress { get; }
        /// <summary>
        /// Percent of the track join done.
        /// </summary>
        long ConversionProgress { get; set; }

        void SetInConversion();
    }
}
