/*
 * Stores a source URL, file name, folders and user agent; DownloadAsync only asks RemoteFileSize
 * for the remote size and returns true when it is at least one byte.
 */
using System;
using System.Threading.Tasks;

namespace Common.Remote
{
	internal class DownloadableFile
	{
		string fileName;
		string folder;
		string tmpFolder;
		string url;
		string userAgent;

		public string Error { get; private set; }
		public DownloadableFile(string srcUrl, string fileName, string folder, string tmpFolder, string userAgent)
		{
			this.fileName = fileName;
			this.folder = folder;
			this.tmpFolder = tmpFolder;
			this.url = srcUrl;
			this.userAgent = userAgent;
		}

		public async Task<bool> DownloadAsync()
		{
			var urlFileSize = await new RemoteFileSize(url, userAgent).GetSizeAsync();

			if (urlFileSize < 1) return false;
			return true;

		}


	}
}
