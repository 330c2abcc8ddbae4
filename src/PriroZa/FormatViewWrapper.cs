/*
 * Fills a bottom sheet dialog with one link's video and audio formats, its title, a thumbnail and
 * a banner ad, then reports the user's pick. Show must run first, because it builds the adapters
 * and wires the handlers that Release, Reload and the download button rely on. Only one item is
 * highlighted across both lists, and the download button raises OnFormatSelected once and then
 * dismisses the dialog. Reload swaps in new format lists and keeps the current pick if an equal
 * format is still present. Glide callbacks either show a fallback image or save a thumbnail of the
 * loaded one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Gms.Ads;
using Android.Graphics;
using PriroZa.Helpers;

namespace PriroZa
{
	class FormatViewWrapper : Java.Lang.Object, Com.Bumptech.Glide.Request.IRequestListener
	{
		View downloadButton;
		View videoInfoBanner;
		MediaFormatsAdapter videoFormatsAdapter;
		MediaFormatsAdapter audioFormatsAdapter;

		bool canceled = false;
		/// <summary>
		/// Set by the download click and by Release; once true, further clicks and Reload calls do
		/// nothing.
		/// </summary>
		bool finished = false;
		bool animated = false;
		ViewGroup viewGroup;
		Android.Support.V4.View.GestureDetectorCompat gestureDetectorCompat;
		Rect downloadButtonRect;
		float prevY = -1;
		float viewInitialY = -1;
		string thumbUrl = "";
		string title = "";
		IEnumerable<Common.NordeVia.IMediaFileFormat> videoFormats;
		IEnumerable<Common.NordeVia.IMediaFileFormat> audioFormats;
		ICachedAndroidViews cachedViews;
		Bitmap noThumbBmp;
		BottomSheetDialog dlg;
		Activity rootActivity;
		Android.Gms.Ads.AdView bannerAd;

		public Common.NordeVia.IVideoLink VideoLinkInfo;
		/// <summary>
		/// The single format picked across both lists; null when both lists are empty.
		/// </summary>
		Common.NordeVia.IMediaFileFormat SelectedFormat { set; get; }

		public event OnFormatSelectedHandler OnFormatSelected;
		public delegate void OnFormatSelectedHandler(FormatViewWrapper source, Common.NordeVia.IVideoLink vl, Common.NordeVia.IMediaFileFormat mf);

		/// <summary>
		/// Only stores its arguments; the dialog is not touched until Show.
		/// </summary>
		public FormatViewWrapper(BottomSheetDialog dlg, Activity rootActivity, Common.NordeVia.IVideoLink videoLinkInfo, string thumbUrl, string title, IEnumerable<Common.NordeVia.IMediaFileFormat> videoFormats, IEnumerable<Common.NordeVia.IMediaFileFormat> audioFormats, ICachedAndroidViews cachedViews)
		{
			this.dlg = dlg;
			this.rootActivity = rootActivity;
			this.cachedViews = cachedViews;

			this.title = title;
			this.thumbUrl = thumbUrl;

			this.videoFormats = videoFormats;
			this.audioFormats = audioFormats;

			VideoLinkInfo = videoLinkInfo;
		}

		public void Show()
		{
			if (dlg == null)
				throw new Exception("No view found for LoadingDataView");

			noThumbBmp = BitmapFactory.DecodeResource(rootActivity.Resources, Resource.Drawable.images);

			// The default pick is the first video format; an audio format is picked only when
			// there are no video formats. Example: 0 video and 2 audio formats select the first
			// audio one.
			Common.NordeVia.IMediaFileFormat format = videoFormats.Count() > 0 ? videoFormats.First() : null;

			videoFormatsAdapter = new MediaFormatsAdapter(rootActivity, videoFormats.ToArray(), format);

			if(format != null)
				SelectedFormat = format;

			videoFormatsAdapter.ItemClick += VideoFormatsAdapter_ItemClick;

			RecyclerView formatListView = dlg.FindViewById<RecyclerView>(Resource.Id.format_list);
			formatListView.SetAdapter(videoFormatsAdapter);

			LinearLayoutManager layoutManager = new LinearLayoutManager(rootActivity);
			formatListView.SetLayoutManager(layoutManager);

			downloadButton = dlg.FindViewById(Resource.Id.fab);
			downloadButton.Click += DownloadButton_Click;

			videoInfoBanner = dlg.FindViewById<View>(Resource.Id.video_info);
			ImageView imageView = dlg.FindViewById<ImageView>(Resource.Id.image);
			imageView.SetImageBitmap(noThumbBmp);

			TextView titleView = dlg.FindViewById<TextView>(Resource.Id.title);
			Com.Bumptech.Glide.Glide.With(rootActivity).Load(thumbUrl).Listener(this).Into(imageView);
			titleView.Text = title;

			RecyclerView audioFormatListView = dlg.FindViewById<RecyclerView>(Resource.Id.format_list_audio);

			if (audioFormats.Count() > 0)
			{
				audioFormatListView.Visibility = ViewStates.Visible;

				View audioTitle = dlg.FindViewById<View>(Resource.Id.separator_audio);
				audioTitle.Visibility = ViewStates.Visible;

				if (format == null)
				{
					format = audioFormats.Count() > 0 ? audioFormats.First() : null;
					SelectedFormat = format;
					audioFormatsAdapter = new MediaFormatsAdapter(rootActivity, audioFormats.ToArray(), format);
				}
				else
				{
					// With a video default, the audio list starts with nothing highlighted.
					audioFormatsAdapter = new MediaFormatsAdapter(rootActivity, audioFormats.ToArray(), null);
				}

				audioFormatsAdapter.ItemClick += AudioFormatsAdapter_ItemClick;

				audioFormatListView.SetAdapter(audioFormatsAdapter);

				var audioFormatManager = new LinearLayoutManager(rootActivity);
				audioFormatListView.SetLayoutManager(audioFormatManager);
			}
			else
			{
				audioFormatListView.Visibility = ViewStates.Gone;

				View audioTitle = dlg.FindViewById<View>(Resource.Id.separator_audio);
				audioTitle.Visibility = ViewStates.Gone;
			}

			LinearLayout layout = dlg.FindViewById<LinearLayout>(Resource.Id.advertising_group);

			bannerAd = new AdView(rootActivity)
			{
				AdSize = AdSize.Banner,
				AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/FORMATS_BANNER_AD_UNIT_ID"
			};

			AdRequest adRequest = new AdRequest.Builder().Build();
			bannerAd.LoadAd(adRequest);

			var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			layout.AddView(bannerAd, layoutParams);

			BannerAdListener bannerAdListener = new BannerAdListener(bannerAd);
			bannerAd.AdListener = bannerAdListener;

			dlg.Show();
		}

		private void DownloadButton_Click(object sender, EventArgs e)
		{
			if (finished)
				return;

			finished = true;

			OnFormatSelected?.Invoke(this, VideoLinkInfo, SelectedFormat);

			dlg.Dismiss();
		}

		private void AudioFormatsAdapter_ItemClick(object sender, Common.NordeVia.IMediaFileFormat format)
		{
			// Clearing the other list first keeps a single highlighted item across both lists.
			videoFormatsAdapter.UnselectAllItems();
			audioFormatsAdapter?.SelectItem(format);
			SelectedFormat = format;
		}

		private void VideoFormatsAdapter_ItemClick(object sender, Common.NordeVia.IMediaFileFormat format)
		{
			audioFormatsAdapter?.UnselectAllItems();
			videoFormatsAdapter.SelectItem(format);
			SelectedFormat = format;
		}

		public void Release()
		{
			// Requires Show to have run first, since it dereferences the video adapter and
			// download button that Show creates.
			finished = true;

			videoFormatsAdapter.ItemClick -= VideoFormatsAdapter_ItemClick;
			if (audioFormatsAdapter != null)
				audioFormatsAdapter.ItemClick -= AudioFormatsAdapter_ItemClick;

			downloadButton.Click -= DownloadButton_Click;

			bannerAd?.Destroy();
		}

		public bool OnLoadFailed(Com.Bumptech.Glide.Load.Engine.GlideException p0, Java.Lang.Object p1, Com.Bumptech.Glide.Request.Target.ITarget p2, bool p3)
		{
			// Returning true tells Glide the failure is handled, so it applies no error drawable
			// of its own and the view keeps the bundled fallback bitmap. Assumes the target is an
			// ImageViewTarget.
			var target = p2 as Com.Bumptech.Glide.Request.Target.ImageViewTarget;
			var ivThumb = target.View as ImageView;
			ivThumb.SetImageBitmap(noThumbBmp);
			return true;
		}

		/// <summary>
		/// Returning false lets Glide put the image into the view as usual, after this returns; so
		/// the thumbnail copy is made on the UI thread after that, and saved off it.
		/// </summary>
		public bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, Com.Bumptech.Glide.Request.Target.ITarget p2, Com.Bumptech.Glide.Load.DataSource p3, bool p4)
		{
			var target = p2 as Com.Bumptech.Glide.Request.Target.ImageViewTarget;
			var ivThumb = target.View as ImageView;
			ivThumb.Post(() =>
			{
				ivThumb.BuildDrawingCache();
				Bitmap bitmap = ivThumb.DrawingCache;

				Thumbnail thumbnail = new Thumbnail(rootActivity, thumbUrl, BitmapHelper.CreateThumbnailOfSize(rootActivity, 128, bitmap));
				System.Threading.Tasks.Task.Run(() => thumbnail.Save());
			});
			return false;
		}

		internal void OnResume()
		{
			// Forwards lifecycle to the banner; the owner has to call this and OnPause, because
			// this wrapper gets no lifecycle callbacks of its own.
			if (bannerAd != null)
			{
				bannerAd.Resume();
				ReloadBannerAd();
			}
		}

		void ReloadBannerAd()
		{
			if (bannerAd != null)
			{
				if (!bannerAd.IsLoading)
				{
					AdRequest adRequest = new AdRequest.Builder().Build();
					bannerAd.LoadAd(adRequest);
				}
			}
		}

		internal void OnPause()
		{
			if (bannerAd != null)
			{
				bannerAd.Pause();
			}
		}

		internal void Reload(IEnumerable<Common.NordeVia.IMediaFileFormat> videoFormats, IEnumerable<Common.NordeVia.IMediaFileFormat> audioFormats)
		{
			if (finished)
				return;

			Common.NordeVia.IMediaFileFormat videoSelFormat = null;
			Common.NordeVia.IMediaFileFormat audioSelFormat = null;

			// The current pick is looked up with IsEqualTo in both new lists, so an equal format
			// survives the reload even when the list objects are new.
			foreach (var videoFormat in videoFormats)
			{
				if (videoFormat.IsEqualTo(SelectedFormat))
				{
					videoSelFormat = videoFormat;
					break;
				}
			}

			foreach (var audioFormat in audioFormats)
			{
				if (audioFormat.IsEqualTo(SelectedFormat))
				{
					audioSelFormat = audioFormat;
					break;
				}
			}

			// If the pick is gone, fall back as Show does: first video, else first audio, else
			// null.
			if (videoSelFormat == null && audioSelFormat == null)
			{
				videoSelFormat = videoFormats.Count() > 0 ? videoFormats.First() : null;

				if (videoSelFormat == null)
				{
					audioSelFormat = audioFormats.Count() > 0 ? audioFormats.First() : null;
				}
			}

			// Adapters are refreshed only if Show created them. The audio adapter exists only when
			// Show had audio formats, so otherwise new audio formats are not displayed here.
			if (videoFormatsAdapter != null)
			{
				videoFormatsAdapter.UnselectAllItems();
				videoFormatsAdapter.Items.Clear();
				videoFormatsAdapter.Items.AddRange(videoFormats);
				videoFormatsAdapter.SelectedFormat = videoSelFormat;
				videoFormatsAdapter.NotifyDataSetChanged();
			}

			if (audioFormatsAdapter != null)
			{
				audioFormatsAdapter.UnselectAllItems();
				audioFormatsAdapter.Items.Clear();
				audioFormatsAdapter.Items.AddRange(audioFormats);
				audioFormatsAdapter.SelectedFormat = audioSelFormat;
				audioFormatsAdapter.NotifyDataSetChanged();
			}

			// If both lists held a match, the video match wins.
			SelectedFormat = videoSelFormat ?? audioSelFormat;
		}
	}
}
