using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Remote
{
	/// <summary>
	/// Downloads a URL as up to MaxParts byte ranges at once, each with a RemoteFile into its own
	/// part file, then joins the parts into path in order. Parts left by a stop are resumed.
	/// </summary>
	internal class RemoteFileThreaded
	{
		const int MaxParts = 4;
		// Files smaller than two of these are loaded in one part.
		const long MinPartSize = 256 * 1024;

		string uid;
		string userAgent;
		string url;
		string path;
		Action<long, long> progress;
		Func<bool> stopCheck;

		public string Error { get; private set; } = "";

		public RemoteFileThreaded(string uid, string userAgent, string url, string path, Action<long, long> progress, Func<bool> stopCheck)
		{
			this.uid = uid;
			this.userAgent = userAgent;
			this.url = url;
			this.path = path;
			this.progress = progress;
			this.stopCheck = stopCheck;
		}

		string PartPath(int i)
		{
			return $"{path}.{uid}.part{i}";
		}

		public async Task<bool> DownloadAsync()
		{
			var total = await new RemoteFileSize(url, userAgent).GetSizeAsync();
			if (total < 1)
			{
				Error = "failed to get file size";
				return false;
			}

			// The part count depends only on the size, so a resumed download finds its parts again.
			var count = (int)Math.Clamp(total / MinPartSize, 1, MaxParts);
			var partSize = total / count;
			var loaded = new long[count];
			var results = await Task.WhenAll(Enumerable.Range(0, count).Select(i =>
			{
				var bytes = i == count - 1 ? total - i * partSize : partSize;
				return new RemoteFile(userAgent, url, PartPath(i), (cur, t) =>
				{
					lock (loaded)
					{
						loaded[i] = cur;
						progress(loaded.Sum(), total);
					}
				}, stopCheck, i * partSize, bytes).DownloadAsync();
			}));

			var failed = results.FirstOrDefault(r => !r.Item1);
			if (failed != null)
			{
				Error = failed.Item2;
				return false;
			}

			using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				for (var i = 0; i < count; ++i)
				{
					using (var part = File.OpenRead(PartPath(i)))
					{
						await part.CopyToAsync(output);
					}
				}
			}
			Cleanup();
			return true;
		}

		public void Cleanup()
		{
			for (var i = 0; i < MaxParts; ++i)
			{
				File.Delete(PartPath(i));
			}
		}
	}
}
