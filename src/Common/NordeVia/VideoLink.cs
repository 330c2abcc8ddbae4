/*
 * Base for the page readers. Lists and strings start empty rather than null, so a reader that
 * finds nothing returns a link that is Invalid rather than one that throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.NordeVia
{
	/// <summary>
	/// What the page readers fill in; a page with no formats is invalid.
	/// </summary>
	internal abstract class VideoLink : IVideoLink
	{
		public IEnumerable<IMediaFileFormat> VideoFormats { get; protected set; } = new List<IMediaFileFormat>();
		public IEnumerable<IMediaFileFormat> AudioFormats { get; protected set; } = new List<IMediaFileFormat>();
		public string Author { get; protected set; } = "";
		public int Duration { get; protected set; }
		public string Title { get; protected set; } = "";
		public string ThumbnailURL { get; protected set; } = "";
		public bool Valid => VideoFormats.Any() || AudioFormats.Any();
		public bool Invalid => !Valid;
		public string OriginURL { get; protected set; }

		/// <summary>
		/// Returns the first video format, then the first audio format, whose description IsEqualTo
		/// the given one, or null when none does.
		/// </summary>
		public IMediaFileFormat FindEqual(IMediaFileFormat origin)
		{
			return VideoFormats.Concat(AudioFormats).FirstOrDefault(f => f.IsEqualTo(origin));
		}
	}
}
