/*
 * Gives the NordeVia folder under the external Downloads directory, and the free space on a path's
 * drive.
 */
using System.IO;
using Environment = Android.OS.Environment;

namespace PriroZa.Helpers
{
	/// <summary>
	/// The folder downloads go to, created on first use.
	/// </summary>
	class DownloadPath
	{
		public string DefaultPath
		{
			get
			{
				var path = Path.Combine(Environment.ExternalStorageDirectory.AbsolutePath, Environment.DirectoryDownloads, "NordeVia");
				// Runs on each read; it does nothing when the folder already exists.
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public string Value => DefaultPath;
	}

	class AvailableDiskSize
	{
		string path;

		public AvailableDiskSize(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// Read fresh on every access.
		/// </summary>
		public long ValueBytes => new DriveInfo(path).AvailableFreeSpace;
	}
}
