using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Common.Remote;
using Newtonsoft.Json;
using PriroZa.Interfaces;

namespace PriroZa.Implementation
{
	/// <summary>
	/// All downloads, newest first. The list is saved as JSON on every move between states.
	/// </summary>
	public class AndroidMediaFiles : IMediaFiles
	{
		List<AndroidMediaFile> files = new List<AndroidMediaFile>();

		public event Action<IMediaFile, string> MediaFileChanged;
		public event Action<IMediaFiles> MediaFilesCountChanged;

		public static string FilePath => Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "mediafiles.json");

		public IEnumerable<IMediaFile> DownloadableMediaFiles => Where(f => !f.Finished);
		public IEnumerable<IMediaFile> VideoMediaFiles => Where(f => f.Finished && f.IsVideo);
		public IEnumerable<IMediaFile> AudioMediaFiles => Where(f => f.Finished && !f.IsVideo);

		IEnumerable<IMediaFile> Where(Func<AndroidMediaFile, bool> match)
		{
			lock (files)
				return files.Where(match).ToArray();
		}

		public IMediaFile GetByUid(string uid)
		{
			lock (files)
				return files.FirstOrDefault(f => f.Uid == uid);
		}

		public void Add(AndroidMediaFile mediaFile)
		{
			lock (files)
				files.Insert(0, mediaFile);
			mediaFile.Changed += OnMediaFileChanged;
			Save();
			MediaFilesCountChanged?.Invoke(this);
		}

		/// <summary>
		/// Removes the file, the temporary tracks that DownloadService names beside it, and the
		/// parts of each, which a paused, waiting or failed download leaves.
		/// </summary>
		public void Delete(IMediaFile mediaFile)
		{
			var file = (AndroidMediaFile)mediaFile;
			lock (files)
				files.Remove(file);
			file.Changed -= OnMediaFileChanged;
			file.Stop();
			foreach (var path in new[] { file.LocalFilePath, DownloadService.TempTrackPath(file, "bak"), DownloadService.TempTrackPath(file, file.AudioTrackContainerFormat) })
			{
				new RemoteFileThreaded(file.Uid, null, null, path, null, null).Cleanup();
				File.Delete(path);
			}
			Save();
			MediaFilesCountChanged?.Invoke(this);
		}

		public void Pause(IMediaFile mediaFile) => (mediaFile as IDownloadable).Pause();

		public void Continue(Context context, IMediaFile mediaFile)
		{
			(mediaFile as IDownloadable).Wait();
			DownloadService.Start(context, mediaFile.Uid);
		}

		/// <summary>
		/// Adds the saved files after any added meanwhile. A download that was running when the app
		/// died comes back paused, for the user to continue.
		/// </summary>
		public async Task LoadAsync(Context context)
		{
			if (!File.Exists(FilePath))
				return;

			var loaded = JsonConvert.DeserializeObject<List<AndroidMediaFile>>(await File.ReadAllTextAsync(FilePath));
			foreach (var file in loaded)
			{
				if (file.InProgress || file.Waiting)
					file.Pause();
				file.Changed += OnMediaFileChanged;
			}

			lock (files)
				files.AddRange(loaded);
			MediaFilesCountChanged?.Invoke(this);
		}

		void OnMediaFileChanged(IMediaFile mediaFile, string property)
		{
			if (property == nameof(AndroidMediaFile.State))
			{
				Save();
				// A finished file moves from the downloads tab to the video or audio tab.
				if ((mediaFile as IDownloadable).Finished)
					MediaFilesCountChanged?.Invoke(this);
			}
			MediaFileChanged?.Invoke(mediaFile, property);
		}

		void Save()
		{
			lock (files)
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(files));
		}
	}
}
