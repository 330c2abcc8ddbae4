/*
 * Fetches a YouTube page, cuts out the JSON object assigned to ytInitialPlayerResponse and reads
 * details and formats from it with Json.NET. Muxed formats become video formats with audio.
 * Adaptive ones split into video-only formats marked NoAudio and audio formats labelled by
 * bitrate. Entries without a plain url are skipped.
 */
using Common.Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Common.NordeVia
{
	/// <summary>
	/// Reads the formats from the ytInitialPlayerResponse JSON of a YouTube page.
	/// </summary>
	internal class YoutubeVideoLink : VideoLink
	{
		public static async Task<IVideoLink> ReadAsync(string pageUrl, Func<bool> needStop)
		{
			var page = await new HttpGetStringReader(pageUrl, Consts.BrowserUserAgent, needStop).ReadAsync();
			var link = new YoutubeVideoLink { OriginURL = pageUrl };
			var start = Regex.Match(page, @"ytInitialPlayerResponse\s*=\s*\{");
			// With no player JSON on the page, the link comes back with empty lists and so is
			// Invalid.
			if (!start.Success) return link;

			// Load reads just the one object, whatever follows it.
			var player = JObject.Load(new JsonTextReader(new StringReader(page.Substring(start.Index + start.Length - 1))));
			var details = player["videoDetails"];
			if (details != null)
			{
				link.Title = (string)details["title"];
				link.Author = (string)details["author"];
				link.Duration = details.Value<int>("lengthSeconds");
				// The last entry of the thumbnail list is taken; a missing level anywhere gives
				// null.
				link.ThumbnailURL = (string)details["thumbnail"]?["thumbnails"]?.LastOrDefault()?["url"];
			}

			var formats = player["streamingData"]?["formats"]?.Where(f => f["url"] != null) ?? Enumerable.Empty<JToken>();
			var adaptive = player["streamingData"]?["adaptiveFormats"]?.Where(f => f["url"] != null) ?? Enumerable.Empty<JToken>();
			// Adaptive formats are either video with no audio or audio alone.
			link.VideoFormats = formats.Select(f => Format(f, false))
				.Concat(adaptive.Select(f => Format(f, true)).Where(f => f.IsVideo)).ToList();
			link.AudioFormats = adaptive.Select(f => Format(f, false)).Where(f => !f.IsVideo).ToList();
			return link;
		}

		static IMediaFileFormat Format(JToken f, bool noAudio)
		{
			// e.g. video/mp4; codecs="avc1.42001E, mp4a.40.2"
			var type = ((string)f["mimeType"]).Split(';')[0].Trim();
			var isVideo = type.StartsWith("video/");
			// audio/mp4 becomes m4a; any other type keeps its subtype, e.g. video/webm gives webm.
			var container = type == "audio/mp4" ? "m4a" : type.Split('/')[1];
			// Audio gets a bitrate label instead: 131072 bits per second gives "131 kbps" by
			// integer division.
			var resolution = isVideo ? (string)f["qualityLabel"] : $"{f.Value<long>("bitrate") / 1000} kbps";
			return new MediaFileFormat((string)f["url"], container, resolution, noAudio, isVideo);
		}
	}
}
