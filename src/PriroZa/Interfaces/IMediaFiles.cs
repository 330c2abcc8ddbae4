/*
 * Read side of the download list: views by state and kind, lookup by Uid, and events for a file's
 * property change and for changes in which files the views hold.
 */
using System;
using System.Collections.Generic;

namespace PriroZa.Interfaces
{
    public interface IMediaFiles
    {
        event Action<IMediaFile, string> MediaFileChanged;
        event Action<IMediaFiles> MediaFilesCountChanged;

        /// <summary>
        /// Files not finished yet.
        /// </summary>
        IEnumerable<IMediaFile> DownloadableMediaFiles { get; }
        IEnumerable<IMediaFile> VideoMediaFiles { get; }
        IEnumerable<IMediaFile> AudioMediaFiles { get; }

        IMediaFile GetByUid(string uid);
    }
}
