/*
 * Holds one download's description and state, and raises Changed for every change, which
 * AndroidMediaFiles relays and uses to save. Only [JsonProperty] members are saved, so the speed
 * window and the conversion flag start fresh after a reload. The constructor fixes the local file
 * name once, avoiding files already on disk.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Common.NordeVia;
using Newtonsoft.Json;
using PriroZa.Helpers;
using PriroZa.Interfaces;

namespace PriroZa.Implementation
{
	/// <summary>
	/// One download and its state. Each change raises Changed with the property's name; a move
	/// between states is "State".
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class AndroidMediaFile : IMediaFile, IDownloadable
	{
		/// <summary>
		/// Json.NET writes these as numbers by default, so reordering or inserting values changes
		/// how saved lists read back.
		/// </summary>
		public enum DownloadState { Waiting, InProgress, Paused, Stopped, Finished, Failed }

		[JsonProperty] public string Uid { get; private set; }
		[JsonProperty] public string OriginalUrl { get; private set; }
		[JsonProperty] public string Title { get; private set; }
		[JsonProperty] public string ThumbnailUrl { get; private set; }
		[JsonProperty] public string Url { get; private set; }
		[JsonProperty] public string ContainerFormat { get; private set; }
		[JsonProperty] public string VideoResolution { get; private set; }
		[JsonProperty] public bool IsVideo { get; private set; }
		[JsonProperty] public string AudioTrackURL { get; private set; }
		[JsonProperty] public string AudioTrackContainerFormat { get; private set; }
		[JsonProperty] public string LocalFilePath { get; private set; }
		[JsonProperty] public long TotalBytes { get; private set; }
		[JsonProperty] public DownloadState State { get; private set; }
		[JsonProperty] public string FailMessage { get; private set; }

		internal event Action<IMediaFile, string> Changed;

		long downloadedBytes;
		long conversionProgress;
		/// <summary>
		/// speedTime and speedBytes mark where the current speed window started.
		/// </summary>
		DateTime speedTime = DateTime.Now;
		long speedBytes;

		/// <summary>
		/// Json.NET builds loaded files through this constructor, then sets the [JsonProperty]
		/// members through their private setters.
		/// </summary>
		[JsonConstructor]
		AndroidMediaFile()
		{
		}

		/// <summary>
		/// A new file waits for DownloadService. The file is named from the title and the container.
		/// </summary>
		public AndroidMediaFile(string originalUrl, string title, string thumbnailUrl, IMediaFileFormat format, IMediaFileFormat audioFormat, long totalBytes)
		{
			Uid = Guid.NewGuid().ToString();
			OriginalUrl = originalUrl;
			Title = title;
			ThumbnailUrl = thumbnailUrl;
			Url = format.Url;
			ContainerFormat = format.ContainerFormat;
			VideoResolution = format.VideoResolution;
			IsVideo = format.IsVideo;
			AudioTrackURL = audioFormat?.Url;
			AudioTrackContainerFormat = audioFormat?.ContainerFormat;
			TotalBytes = totalBytes;
			var folder = new DownloadPath().Value;
			// Characters not allowed in file names become underscores, e.g. "A/B: C" gives "A_B_
			// C".
			var name = Regex.Replace(title, @"[\\/:*?""<>|]", "_");
			var extension = ContainerFormat.ToLowerInvariant();
			LocalFilePath = Path.Combine(folder, $"{name}.{extension}");
			// A file already there keeps its name; the new one gets a number.
			for (var n = 1; File.Exists(LocalFilePath); ++n)
			{
				// E.g. with Clip.mp4 and Clip (1).mp4 already present, the file becomes Clip
				// (2).mp4.
				LocalFilePath = Path.Combine(folder, $"{name} ({n}).{extension}");
			}
		}

		public bool Waiting => State == DownloadState.Waiting;
		/// <summary>
		/// Stays true while the tracks are joined; the join stops when it turns false.
		/// </summary>
		public bool InProgress => State == DownloadState.InProgress;
		public bool Paused => State == DownloadState.Paused;
		public bool Stopped => State == DownloadState.Stopped;
		public bool Finished => State == DownloadState.Finished;
		public bool Failed => State == DownloadState.Failed;

		public bool ConversionInProgress { get; private set; }

		public long ConversionProgress
		{
			get => conversionProgress;
			set
			{
				conversionProgress = value;
				OnChanged(nameof(ConversionProgress));
			}
		}

		public long DownloadSpeed { get; private set; }

		/// <summary>
		/// Saved with the list so reloaded files keep their progress. During a load the setter runs
		/// before any handler is attached, so it raises nothing.
		/// </summary>
		[JsonProperty]
		public long DownloadedBytes
		{
			get => downloadedBytes;
			set
			{
				// The speed is measured over at least a second.
				var seconds = (DateTime.Now - speedTime).TotalSeconds;
				if (seconds >= 1)
				{
					// E.g. 3,000,000 more bytes over 1.5 s gives 2,000,000 bytes per second.
					// Updates within the second keep the last speed, and a drop in bytes gives 0.
					DownloadSpeed = Math.Max(0, (long)((value - speedBytes) / seconds));
					speedTime = DateTime.Now;
					speedBytes = value;
				}
				downloadedBytes = value;
				OnChanged(nameof(DownloadedBytes));
			}
		}

		/// <summary>
		/// Resets progress through the field, so only the ConversionInProgress change is raised.
		/// </summary>
		public void SetInConversion()
		{
			conversionProgress = 0;
			ConversionInProgress = true;
			OnChanged(nameof(ConversionInProgress));
		}

		public void Wait() => Move(DownloadState.Waiting);

		public void Start()
		{
			// The speed window restarts at the current byte count, so bytes loaded before a pause
			// never count toward the speed.
			speedTime = DateTime.Now;
			speedBytes = downloadedBytes;
			DownloadSpeed = 0;
			Move(DownloadState.InProgress);
		}

		public void Pause() => Move(DownloadState.Paused);
		public void Stop() => Move(DownloadState.Stopped);
		public void Finish() => Move(DownloadState.Finished);
		public void Fail() => Move(DownloadState.Failed);
		public void Fail(string message) => Move(DownloadState.Failed, message);

		/// <summary>
		/// Every move clears FailMessage and ConversionInProgress, so only Fail(message) leaves a
		/// message. A conversion ends on any state change, and only State is raised.
		/// </summary>
		void Move(DownloadState state, string failMessage = null)
		{
			State = state;
			FailMessage = failMessage;
			ConversionInProgress = false;
			OnChanged(nameof(State));
		}

		/// <summary>
		/// Handlers run synchronously on the thread that made the change.
		/// </summary>
		void OnChanged(string property) => Changed?.Invoke(this, property);
	}
}
