using System.Text.RegularExpressions;

namespace PriroZa
{
	/// <summary>
	/// A YouTube video page: watch?v=, youtu.be/ or shorts/.
	/// </summary>
	class YoutubeVideoURL
	{
		public bool Valid { get; }

		public YoutubeVideoURL(string url)
		{
			Valid = url != null && Regex.IsMatch(url, @"^https?://((www\.|m\.)?youtube\.com/(watch\?(.*&)?v=|shorts/)|youtu\.be/)[\w-]+", RegexOptions.IgnoreCase);
		}
	}

	/// <summary>
	/// A VK video page: vk.com/video-1_2, or a video opened over a list as video?z=video-1_2.
	/// </summary>
	class VKVideoURL
	{
		public bool Valid { get; }

		public VKVideoURL(string url)
		{
			Valid = url != null && Regex.IsMatch(url, @"^https?://(m\.)?vk\.com/(video|video\?(.*&)?z=video)-?\d+_\d+", RegexOptions.IgnoreCase);
		}
	}
}

namespace model
{
	class YoutubeVideoSearchUrl
	{
		/// <summary>
		/// {0} is the search text.
		/// </summary>
		public static string Pattern = "https://m.youtube.com/results?search_query={0}";

		public bool Valid { get; }

		public YoutubeVideoSearchUrl(string url)
		{
			Valid = url != null && Regex.IsMatch(url, @"^https?://(www\.|m\.)?youtube\.com/results\?(.*&)?search_query=", RegexOptions.IgnoreCase);
		}
	}

	class VKVideoSearchUrl
	{
		public static string Pattern = "https://m.vk.com/video?q={0}";

		public bool Valid { get; }

		public VKVideoSearchUrl(string url)
		{
			Valid = url != null && Regex.IsMatch(url, @"^https?://(m\.)?vk\.com/video\?(.*&)?q=", RegexOptions.IgnoreCase);
		}
	}
}
