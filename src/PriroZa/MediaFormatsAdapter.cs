/*
 * Lists the formats a media file can be saved in, marks one as selected with a checked icon and
 * loads each format's total size in the background. Every holder created is kept in holders, so
 * selection changes can repaint icons directly without rebinding, while SelectedFormat is what
 * each bind compares against. A row tap is turned into the tapped IMediaFileFormat and raised
 * through ItemClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Content.Res;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common.NordeVia;
using PriroZa.Helpers;
using Java.Lang;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace PriroZa
{
	class MediaFormatsAdapter : RecyclerView.Adapter
	{
		public event EventHandler<IMediaFileFormat> ItemClick;
		public event EventHandler<MediaFormatsAdapterClickEventArgs> ItemLongClick;

		List<IMediaFileFormat> items;

		View selectedFormatView;
		Android.App.Activity parentActivity;
		/// <summary>
		/// Compared by reference in OnBindViewHolder; null means no row is checked.
		/// </summary>
		public IMediaFileFormat SelectedFormat;
		Android.Graphics.Drawables.Drawable uncheckedIcon;
		Android.Graphics.Drawables.Drawable checkedIcon;

		public MediaFormatsAdapter(Android.App.Activity parent, IMediaFileFormat[] mediaFormats, IMediaFileFormat selectedFormat)
		{
			this.items = mediaFormats.ToList();
			parentActivity = parent;
			SelectedFormat = selectedFormat;
			uncheckedIcon = ResourcesCompat.GetDrawable(parentActivity.Resources, Resource.Drawable.ic_check_circle_unchecked_white, null);
			checkedIcon = ResourcesCompat.GetDrawable(parentActivity.Resources, Resource.Drawable.ic_check_circle_checked_white, null);

		}

		/// <summary>
		/// Grows with each holder created and is never trimmed, so it covers rows both on and off
		/// screen.
		/// </summary>
		List<MediaFormatsAdapterViewHolder> holders = new List<MediaFormatsAdapterViewHolder>();
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = null;

			var id = Resource.Layout.MediaFormatListItem;

			itemView = LayoutInflater.From(parent.Context).Inflate(id, parent, false);

			var vh = new MediaFormatsAdapterViewHolder(itemView, OnClick, OnLongClick);
			holders.Add(vh);
			return vh;
		}

		/// <summary>
		/// As async void, the bind returns to RecyclerView at the await, and the size display is
		/// finished later once the size arrives.
		/// </summary>
		public override async void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			var item = items[position];

			var holder = viewHolder as MediaFormatsAdapterViewHolder;

			holder.ContainerType.Text = items[position].ContainerFormat;
			// A container of "m4a" in any letter case is labelled MP3.
			if (items[position].ContainerFormat.Equals("M4A", StringComparison.CurrentCultureIgnoreCase))
			{
				holder.ContainerType.Text = "MP3";
			}
			holder.VideoResolution.Text = items[position].VideoResolution;

			if (item == SelectedFormat)
			{
				holder.CheckIcon.SetImageDrawable(checkedIcon);
			}
			else
			{
				holder.CheckIcon.SetImageDrawable(uncheckedIcon);
			}

			// The spinner shows and the size stays hidden until a size arrives; a size of zero or
			// less leaves the spinner showing.
			holder.TotalSizeLoadProgress.Visibility = ViewStates.Visible;
			holder.TotalSize.Visibility = ViewStates.Gone;


			var size = await items[position].TotalSize.GetSizeAsync();
			// A holder bound again meanwhile shows another row, which its own bind fills.
			if (size > 0 && holder.AdapterPosition == position)
			{
				holder.TotalSize.Text = new FileSizeString(size).ShortWithUnits;
				holder.TotalSizeLoadProgress.Visibility = ViewStates.Gone;
				holder.TotalSize.Visibility = ViewStates.Visible;
			}


		}


		public override int ItemCount => items.Count;

		public List<IMediaFileFormat> Items => items;

		public void UnselectAllItems()
		{
			// Resets the icon on every created holder, bound or not, and then clears the
			// selection.
			foreach (var holder in holders)
			{
				holder.CheckIcon.SetImageDrawable(uncheckedIcon);
			}
			SelectedFormat = null;
		}

		public void SelectItem(IMediaFileFormat item)
		{
			// The holder is found before UnselectAllItems runs; the item must be on a row
			// currently bound at that position, because First throws when no holder matches.
			var position = items.IndexOf(item);
			var holder = holders.Where(h => h.AdapterPosition == position).First();
			UnselectAllItems();
			// Set after the reset so that the reset does not overwrite the new checked icon.
			holder.CheckIcon.SetImageDrawable(checkedIcon);
			SelectedFormat = item;
		}

		void OnClick(MediaFormatsAdapterClickEventArgs args)
		{
			// Positions at or past the end of items are dropped; otherwise handlers receive the
			// format itself rather than the click args.
			if (args.Position >= items.Count()) return;

			ItemClick?.Invoke(this, items[args.Position]);
		}

		void OnLongClick(MediaFormatsAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
	}

	/// <summary>
	/// One row of the format list; a tap on it raises click with the row's position.
	/// </summary>
	public class MediaFormatsAdapterViewHolder : RecyclerView.ViewHolder
	{
		public ImageView CheckIcon { get; }
		public TextView ContainerType { get; }
		public TextView VideoResolution { get; }
		public TextView TotalSize { get; }
		public View TotalSizeLoadProgress { get; }

		public MediaFormatsAdapterViewHolder(View itemView, Action<MediaFormatsAdapterClickEventArgs> clickListener,
							Action<MediaFormatsAdapterClickEventArgs> longClickListener) : base(itemView)
		{
			CheckIcon = itemView.FindViewById<ImageView>(Resource.Id.check_icon);
			ContainerType = itemView.FindViewById<TextView>(Resource.Id.container_type);
			VideoResolution = itemView.FindViewById<TextView>(Resource.Id.video_resolution);
			TotalSize = itemView.FindViewById<TextView>(Resource.Id.total_size);
			TotalSizeLoadProgress = itemView.FindViewById(Resource.Id.total_size_progress);
			itemView.Click += (sender, e) => clickListener(new MediaFormatsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
		}
	}

	public class MediaFormatsAdapterClickEventArgs : EventArgs
	{
		public View View { get; set; }
		public int Position { get; set; }
	}
}
