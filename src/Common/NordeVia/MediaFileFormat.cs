/*
 * Describes one downloadable track by URL, container, resolution or bitrate label and two flags.
 * Each instance makes one RemoteFileSize for its URL with the browser user agent.
 */
using Common.Remote;

namespace Common.NordeVia
{
	public class MediaFileFormat : IMediaFileFormat
	{
		public string Url { get; }
		public string ContainerFormat { get; }
		public string VideoResolution { get; }
		public IRemoteFileSize TotalSize { get; }
		public bool NoAudio { get; }
		public bool IsVideo { get; }

		public MediaFileFormat(string url, string containerFormat, string videoResolution, bool noAudio, bool isVideo)
		{
			Url = url;
			ContainerFormat = containerFormat;
			VideoResolution = videoResolution;
			NoAudio = noAudio;
			IsVideo = isVideo;
			// One instance, so a size read once is kept.
			TotalSize = new RemoteFileSize(url, Consts.BrowserUserAgent);
		}

		public bool IsEqualTo(IMediaFileFormat r)
		{
			// Only the description is compared, not the URL or the size, so the same format from a
			// fresh page read still matches when its URL differs; null never matches.
			return r != null && r.ContainerFormat == ContainerFormat && r.VideoResolution == VideoResolution && r.NoAudio == NoAudio && r.IsVideo == IsVideo;
		}
	}
}
