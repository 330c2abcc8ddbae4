using System.Collections.Generic;

namespace Common.NordeVia
{
    internal interface IVideoLink
    {
        /// <summary>
        /// Video and audio formats are listed separately; IsVideo and NoAudio describe each format
        /// further.
        /// </summary>
        IEnumerable<IMediaFileFormat> VideoFormats { get; }
        IEnumerable<IMediaFileFormat> AudioFormats { get; }
        string Author { get; }
        int Duration { get; }
        string Title { get; }
        string ThumbnailURL { get; }
        /// <summary>
        /// Valid and Invalid are separate members, so check the one you mean.
        /// </summary>
        bool Valid { get; }
        bool Invalid { get; }
        string OriginURL { get; }

        /// <summary>
        /// Given a similar media file format (abstract _i.e._ not 'Url' specific).
        /// return a format that is actually equal to it.
        /// </summary>
        IMediaFileFormat FindEqual(IMediaFileFormat origin);
    }
}
