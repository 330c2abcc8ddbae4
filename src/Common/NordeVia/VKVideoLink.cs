/*
 * Fetches a VK video page with the browser user agent and pulls the title, thumbnail and mp4
 * sources out of its HTML with regular expressions. Each source tag of type video/mp4 becomes one
 * video format that has audio.
 */
using Common.Remote;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Common.NordeVia
{
	/// <summary>
	/// Reads the mp4 sources of a VK video page's player.
	/// </summary>
	internal class VKVideoLink : VideoLink
	{
		public static async Task<IVideoLink> ReadAsync(string pageUrl, Func<bool> needStop)
		{
			var page = await new HttpGetStringReader(pageUrl, Consts.BrowserUserAgent, needStop).ReadAsync();
			var link = new VKVideoLink { OriginURL = pageUrl };
			// Falls back from og:title to the title tag and then to an empty string, so Title is
			// never null.
			link.Title = Find(page, @"<meta[^>]*property=""og:title""[^>]*content=""([^""]*)""") ?? Find(page, @"<title>([^<]*)</title>") ?? "";
			link.ThumbnailURL = Find(page, @"<meta[^>]*property=""og:image""[^>]*content=""([^""]*)""") ?? Find(page, @"<video[^>]*poster=""([^""]*)""") ?? "";
			// E.g. a src ending in .480.mp4 gives the label 480p; with no number there, Find
			// returns null and the label is just "p".
			link.VideoFormats = Regex.Matches(page, @"<source[^>]*>").Select(m => m.Value)
				.Where(tag => tag.Contains("type=\"video/mp4\""))
				.Select(tag => Find(tag, @"src=""([^""]*)"""))
				// The quality is in the file name, e.g. .720.mp4
				.Select(src => new MediaFileFormat(src, "mp4", Find(src, @"\.(\d+)\.mp4") + "p", false, true))
				.ToList<IMediaFileFormat>();
			return link;
		}

		static string Find(string text, string pattern)
		{
			var m = Regex.Match(text, pattern);
			// Only the first capture group is used, HTML-decoded so entities such as &amp; in URLs
			// become plain characters; null on no match lets callers chain fallbacks with ??.
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}
	}
}
