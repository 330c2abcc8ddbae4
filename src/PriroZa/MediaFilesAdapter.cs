/*
 * Shows media downloads in a RecyclerView, one row per IMediaFile, drawing each row's download
 * state, byte counts, speed and thumbnail. OnBindViewHolder hands each row to ShowItem, which
 * draws it and records in holdersByItem which holder currently shows which item. That map lets
 * button views and holders be traced back to their items, and lets OnMediaFileChanged redraw one
 * visible row without a full refresh. ReloadMediaFiles swaps the whole array and clears the map
 * before asking the list to rebind, and row taps reach ItemClick through the holder's click
 * lambda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using PriroZa.Helpers;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Com.Bumptech.Glide;
using PriroZa.Interfaces;

namespace PriroZa
{
	class MediaFilesAdapter : RecyclerView.Adapter
	{
		public event EventHandler<MediaFilesAdapterClickEventArgs> ItemClick;
		public event EventHandler<MediaFilesAdapterClickEventArgs> ItemLongClick;

		/// <summary>
		/// Snapshot taken with ToArray, so later changes to the caller's sequence are not seen
		/// until ReloadMediaFiles replaces it.
		/// </summary>
		IMediaFile[] items;

		/// <summary>
		/// Decoded once in the constructor and set on every row before its thumbnail load, so a
		/// recycled row never keeps the previous item's picture.
		/// </summary>
		Bitmap noPhotoBmp;
		Context context;
		/// <summary>
		/// Set by SetContextDestroyed and never reset; while true, ShowItem starts no thumbnail
		/// loads and rows keep the placeholder.
		/// </summary>
		bool contextDestroyed;

		public MediaFilesAdapter(Context context, IEnumerable<IMediaFile> data)
		{
			this.items = data.ToArray();
			this.context = context;

			noPhotoBmp = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.ic_nophoto);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = null;

			var id = Resource.Layout.MediaFileListItem;

			itemView = LayoutInflater.From(parent.Context).Inflate(id, parent, false);

			var vh = new MediaFilesAdapterViewHolder(itemView, OnClick, OnLongClick);
			return vh;
		}

		/// <summary>
		/// Maps an item to the holder it was last bound to. ShowItem removes the item's entry and
		/// any other item's entry for the same holder before adding it back, so rebinding never
		/// hits a duplicate key on Add and a recycled holder belongs to its new item alone.
		/// </summary>
		Dictionary<IMediaFile, MediaFilesAdapterViewHolder> holdersByItem = new Dictionary<IMediaFile, MediaFilesAdapterViewHolder>();

		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			var item = items[position];

			var holder = viewHolder as MediaFilesAdapterViewHolder;


			ShowItem(item, holder);
		}

		internal IMediaFile GetItem(RecyclerView.ViewHolder viewHolder)
		{
			// Finds the item whose current holder has the same hash code as the given holder;
			// returns null when that holder is not in the map, e.g. after ReloadMediaFiles cleared
			// it and before it is bound again.
			return holdersByItem.FirstOrDefault(x => x.Value.GetHashCode() == viewHolder.GetHashCode()).Key;
		}

		internal IMediaFile GetItem(long position)
		{
			return items[position];
		}

		void ShowItem(IMediaFile item, MediaFilesAdapterViewHolder holder)
		{
			// Both mappings touching this pair are dropped first because the Add at the end of
			// ShowItem needs the item absent; the stale keys are copied with ToList since a
			// dictionary cannot be changed while it is being enumerated.
			holdersByItem.Remove(item);
			foreach (var stale in holdersByItem.Where(x => x.Value == holder).Select(x => x.Key).ToList())
				holdersByItem.Remove(stale);

			// Every status panel and both buttons start hidden so that only the matching branch
			// below shows one; otherwise a recycled row would keep panels from its old item.
			holder.DownloadedMediaInfo.Visibility = ViewStates.Gone;
			holder.DownloadingMediaInfo.Visibility = ViewStates.Gone;
			holder.FailedMediaInfo.Visibility = ViewStates.Gone;
			holder.PausedMediaInfo.Visibility = ViewStates.Gone;
			holder.WaitingMediaInfo.Visibility = ViewStates.Gone;
			holder.ConversionMediaInfo.Visibility = ViewStates.Gone;

			holder.ContinueButton.Visibility = ViewStates.Gone;
			holder.PauseButton.Visibility = ViewStates.Gone;

			// Every download state and byte count below is read through this IDownloadable view of
			// the item.
			IDownloadable downloadable = item as IDownloadable;

			// States are checked in a fixed priority: finished, failed, waiting, paused, in
			// progress, then converting, and only the first true one is shown; e.g. an item both
			// Finished and Failed shows as downloaded.
			if (downloadable.Finished)
			{
				holder.Progress.Visibility = ViewStates.Gone;
				holder.DownloadedMediaInfo.Visibility = ViewStates.Visible;
			}
			else if (downloadable.Failed)
			{
				holder.FailedMediaInfo.Visibility = ViewStates.Visible;
				// A null or empty FailMessage falls back to the default reason string.
				holder.FailedMediaInfoText.Text = string.IsNullOrEmpty(downloadable.FailMessage) ? context.GetString(Resource.String.fail_reason_message_default) : downloadable.FailMessage;
				holder.Progress.Visibility = ViewStates.Gone;
			}
			else if (downloadable.Waiting)
			{
				holder.WaitingMediaInfo.Visibility = ViewStates.Visible;
				holder.Progress.Visibility = ViewStates.Visible;
				// Invisible hides the button while still reserving its space in the layout, unlike
				// Gone.
				holder.ContinueButton.Visibility = ViewStates.Invisible;
			}
			else if (downloadable.Paused)
			{
				holder.PausedMediaInfo.Visibility = ViewStates.Visible;
				holder.ContinueButton.Visibility = ViewStates.Visible;
				holder.Progress.Visibility = ViewStates.Visible;
			}
			else if (downloadable.InProgress)
			{
				holder.DownloadingMediaInfo.Visibility = ViewStates.Visible;
				holder.PauseButton.Visibility = ViewStates.Visible;
				holder.Progress.Visibility = ViewStates.Visible;
			}
			else if (item.ConversionInProgress)
			{
				holder.Progress.Visibility = ViewStates.Visible;
				holder.ConversionMediaInfo.Visibility = ViewStates.Visible;
			}

			holder.Title.Text = item.Title;
			holder.Image.SetImageBitmap(noPhotoBmp);
			holder.ContainerFormat.Text = item.ContainerFormat;
			// A container of "m4a" in any letter case is labelled MP3.
			if (holder.ContainerFormat.Text.Equals("M4A", StringComparison.CurrentCultureIgnoreCase))
			{
				holder.ContainerFormat.Text = "MP3";
			}
			holder.VideoResolution.Text = item.VideoResolution;

			holder.DownloadedMediaBytes.Text = new FileSizeString(downloadable.DownloadedBytes).ShortWithUnits;
			holder.TotalMediaBytes.Text = new FileSizeString(downloadable.TotalBytes).ShortWithUnits;
			holder.DownloadSpeed.Text = new DownloadSpeedString(downloadable.DownloadSpeed).ShortWithUnits;
			// The finished-row file size shows TotalBytes, the same value as the total shown while
			// downloading.
			holder.DownloadedMediaFileSize.Text = new FileSizeString(downloadable.TotalBytes).ShortWithUnits;

			if (!contextDestroyed)
			{
				Glide.With(context)
								  .Load(item.ThumbnailUrl)
								  .Into(holder.Image);
			}

			// Rows with a visible progress bar get a one-line title at weight 1; all other rows
			// get two lines at weight 2.
			if (holder.Progress.Visibility == ViewStates.Visible)
			{
				holder.Title.SetMaxLines(1);
				(holder.Title.LayoutParameters as LinearLayout.LayoutParams).Weight = 1f;

				// Byte counts may exceed int range, so both bar values are clamped: with
				// TotalBytes 3,000,000,000, Max becomes 2,147,483,647, and DownloadedBytes
				// 2,500,000,000 sets Progress to that same Max.
				holder.Progress.Max = int.MaxValue < downloadable.TotalBytes ? int.MaxValue : (int)downloadable.TotalBytes;
				holder.Progress.Progress = downloadable.DownloadedBytes > holder.Progress.Max ? holder.Progress.Max : (int)downloadable.DownloadedBytes;
			}
			else
			{
				holder.Title.SetMaxLines(2);
				(holder.Title.LayoutParameters as LinearLayout.LayoutParams).Weight = 2f;
			}

			// Recorded only after the row is drawn; the removals at the top ensure Add finds no
			// existing key.
			holdersByItem.Add(item, holder);

		}

		internal void ReloadMediaFiles(IEnumerable<IMediaFile> allFiles)
		{
			items = allFiles.ToArray();
			// Old mappings are discarded because NotifyDataSetChanged rebinds every row, and
			// ShowItem re-adds each one as it draws.
			holdersByItem.Clear();
			NotifyDataSetChanged();
		}

		internal IMediaFile GetMediaFileForContinueButton(View v)
		{
			// Matches the clicked view's hash code against each mapped holder's ContinueButton;
			// the result is null if the button's row is not in the map.
			return holdersByItem.FirstOrDefault(x => x.Value.ContinueButton.GetHashCode() == v.GetHashCode()).Key;
		}

		internal IMediaFile GetMediaFileForPauseButton(View v)
		{
			return holdersByItem.FirstOrDefault(x => x.Value.PauseButton.GetHashCode() == v.GetHashCode()).Key;
		}

		internal void OnMediaFileChanged(IMediaFile mediaFile)
		{
			// The file is located by hash code only to confirm it is still listed; a file no
			// longer in items is ignored.
			int index = Array.FindIndex(items, x => x.GetHashCode() == mediaFile.GetHashCode());

			if (index < 0) return;

			// Only a row currently mapped to this file is redrawn in place; an unbound file picks
			// up its state when it is next bound.
			if (holdersByItem.ContainsKey(mediaFile))
			{
				ShowItem(mediaFile, holdersByItem[mediaFile]);
			}
		}

		public override int ItemCount => items.Length;

		public IEnumerable<IMediaFile> Items => items;

		void OnClick(MediaFilesAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
		void OnLongClick(MediaFilesAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);

		/// <summary>
		/// After this call, no new thumbnail loads start for any row.
		/// </summary>
		internal void SetContextDestroyed()
		{
			contextDestroyed = true;
		}
	}

	/// <summary>
	/// One row of the downloads list; a tap on it raises click with the row's position.
	/// </summary>
	public class MediaFilesAdapterViewHolder : RecyclerView.ViewHolder
	{
		public TextView Title { get; }
		public ImageView Image { get; }
		public TextView ContainerFormat { get; }
		public TextView VideoResolution { get; }
		public ProgressBar Progress { get; }
		public View DownloadedMediaInfo { get; }
		public TextView DownloadedMediaFileSize { get; }
		public View DownloadingMediaInfo { get; }
		public TextView DownloadedMediaBytes { get; }
		public TextView TotalMediaBytes { get; }
		public TextView DownloadSpeed { get; }
		public View FailedMediaInfo { get; }
		public TextView FailedMediaInfoText { get; }
		public View PausedMediaInfo { get; }
		public View WaitingMediaInfo { get; }
		public View ConversionMediaInfo { get; }
		public View PauseButton { get; }
		public View ContinueButton { get; }

		public MediaFilesAdapterViewHolder(View itemView, Action<MediaFilesAdapterClickEventArgs> clickListener,
							Action<MediaFilesAdapterClickEventArgs> longClickListener) : base(itemView)
		{
			Title = itemView.FindViewById<TextView>(Resource.Id.title);
			Image = itemView.FindViewById<ImageView>(Resource.Id.image);
			ContainerFormat = itemView.FindViewById<TextView>(Resource.Id.container_format);
			VideoResolution = itemView.FindViewById<TextView>(Resource.Id.video_resolution);
			Progress = itemView.FindViewById<ProgressBar>(Resource.Id.progress);
			DownloadedMediaInfo = itemView.FindViewById(Resource.Id.downloaded_media_info);
			DownloadedMediaFileSize = itemView.FindViewById<TextView>(Resource.Id.downloaded_media_file_size);
			DownloadingMediaInfo = itemView.FindViewById(Resource.Id.downloading_media_info);
			DownloadedMediaBytes = itemView.FindViewById<TextView>(Resource.Id.downloaded_media_bytes);
			TotalMediaBytes = itemView.FindViewById<TextView>(Resource.Id.total_media_bytes);
			DownloadSpeed = itemView.FindViewById<TextView>(Resource.Id.download_speed);
			FailedMediaInfo = itemView.FindViewById(Resource.Id.failed_media_info);
			FailedMediaInfoText = itemView.FindViewById<TextView>(Resource.Id.failed_media_info_text);
			PausedMediaInfo = itemView.FindViewById(Resource.Id.paused_media_info);
			WaitingMediaInfo = itemView.FindViewById(Resource.Id.waiting_media_info);
			ConversionMediaInfo = itemView.FindViewById(Resource.Id.conversion_media_info);
			PauseButton = itemView.FindViewById(Resource.Id.pause_button);
			ContinueButton = itemView.FindViewById(Resource.Id.continue_button);
			// AdapterPosition is read when the tap happens, not when the holder is built, so a
			// recycled holder reports the row it currently shows.
			itemView.Click += (sender, e) => clickListener(new MediaFilesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
		}
	}

	public class MediaFilesAdapterClickEventArgs : EventArgs
	{
		public View View { get; set; }
		public int Position { get; set; }
	}
}
