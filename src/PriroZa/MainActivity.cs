/*
 * Main screen: a WebView over the video sites with a floating button that reads the open page's
 * formats behind a cancellable loading view and lists them in a bottom sheet. A chosen format, or
 * a VK music track from the browser, has its size read, becomes an AndroidMediaFile in the shared
 * list and is handed to DownloadService by Uid. Shared links open in the browser, and a newer
 * server version opens NewVersionActivity.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Common.NordeVia;
using PriroZa.Implementation;
using PriroZa.WebViewHelpers;

namespace PriroZa
{
	/// <summary>
	/// The start: browses the video sites and turns the chosen format into a download.
	/// </summary>
	[Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
	[IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "text/plain")]
	public class MainActivity : AppCompatActivity
	{
		static readonly string TAG = "PriroZa: " + typeof(MainActivity).FullName;

		GvBrowser browser;
		FabButton fabButton;
		CachedViews cachedViews = new CachedViews();
		// The latest loading view, which DispatchTouchEvent may close.
		LoadingDataView loadingDataView;
		FormatViewWrapper formatViewWrapper;
		MyAdvert myAdvert;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_main);

			// The list is shared through DownloadsActivity and made once per process. LoadAsync is
			// not awaited, so downloads added before it ends stay ahead of the saved ones.
			if (DownloadsActivity.MediaFiles == null)
			{
				DownloadsActivity.MediaFiles = new AndroidMediaFiles();
				DownloadsActivity.MediaFiles.LoadAsync(this);
			}

			DownloadService.CreateNotificationChannel(this);

			// The loading layout is inflated once and kept in cachedViews for the loading views.
			cachedViews.SetView(Resource.Layout.loading, LayoutInflater.Inflate(Resource.Layout.loading, null));
			fabButton = new FabButton(FindViewById<FloatingActionButton>(Resource.Id.fab), ReadVideoLinkAsync);

			// Links to other apps' schemes (intent://, vk://) are not loaded in the WebView.
			browser = new GvBrowser(this, FindViewById<WebView>(Resource.Id.webView),
				(prevUrl, url) => fabButton.Update(url),
				(view, url) => fabButton.Hide(),
				(view, url) => fabButton.Update(url),
				url => !url.StartsWith("http"),
				OnVkMusicDownload);

			FindViewById(Resource.Id.youtubeButton).Click += (s, e) => browser.OpenYoutubeUrlsStack();
			FindViewById(Resource.Id.vkVideoButton).Click += (s, e) => browser.OpenVKVideoUrlsStack();
			FindViewById(Resource.Id.vkMusicButton).Click += (s, e) => browser.OpenVKMusicUrlsStack();
			FindViewById(Resource.Id.glazTVButton).Click += (s, e) => browser.OpenGlazTV();
			FindViewById(Resource.Id.GoToSearchButton).Click += (s, e) => browser.LoadSearchPattern(FindViewById<EditText>(Resource.Id.searchText).Text);
			FindViewById(Resource.Id.downloadsButton).Click += (s, e) => StartActivity(new Intent(this, typeof(DownloadsActivity)));

			myAdvert = new MyAdvert(this, Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId));

			// YouTube opens first; a share intent that started the activity then loads its link
			// over it.
			browser.OpenYoutubeUrlsStack();
			OpenSharedUrl(Intent);
			CheckNewVersionAsync();
		}

		// With SingleTask launch mode, a share to the running activity arrives here instead of
		// creating a new one.
		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			OpenSharedUrl(intent);
		}

		void OpenSharedUrl(Intent intent)
		{
			if (intent.Action == Intent.ActionSend)
			{
				browser.LoadUrl(intent.GetStringExtra(Intent.ExtraText));
			}
		}

		// async void, so every failure is caught and only logged here, including a missing sync
		// result.
		async void CheckNewVersionAsync()
		{
			try
			{
				await AppSettingsManager.SyncAsync();
				var versionCode = PackageManager.GetPackageInfo(PackageName, 0).VersionCode;
				// E.g. a server VersionCode of 12 with 11 installed opens NewVersionActivity; an
				// equal or lower code does nothing.
				if (AppSettingsManager.AppServerSyncData.NewVersion != null && AppSettingsManager.AppServerSyncData.NewVersion.VersionCode > versionCode)
				{
					StartActivity(new Intent(this, typeof(NewVersionActivity)));
				}
			}
			catch (Exception ex)
			{
				Android.Util.Log.Error(TAG, "CheckNewVersionAsync: " + ex.Message);
			}
		}

		async Task ReadVideoLinkAsync()
		{
			var url = browser.CurrentUrl;
			// The local copy keeps this read's view even after a newer read replaces
			// loadingDataView.
			var loading = loadingDataView = new LoadingDataView(this, cachedViews);
			loading.Show();

			try
			{
				// Any URL that is not a valid YouTube video URL goes to the VK reader; both stop
				// reading once the loading view is closed.
				IVideoLink videoLink = new YoutubeVideoURL(url).Valid
					? await YoutubeVideoLink.ReadAsync(url, () => loading.Closed)
					: await VKVideoLink.ReadAsync(url, () => loading.Closed);

				// The user closed the loading view: the result is dropped.
				if (loading.Closed)
					return;

				loading.Close();

				// Invalid means the page gave no video or audio formats.
				if (videoLink.Invalid)
				{
					MessageManager.ShowMessage(this, GetString(Resource.String.message_no_formats));
					return;
				}

				ShowFormats(videoLink);
			}
			catch (Exception ex)
			{
				Android.Util.Log.Error(TAG, "ReadVideoLinkAsync: " + ex.Message);
				// A load the user cancelled fails silently apart from the log.
				if (loading.Closed)
					return;

				loading.Close();
				MessageManager.ShowMessage(this, ex.Message);
			}
		}

		void ShowFormats(IVideoLink videoLink)
		{
			var dlg = new BottomSheetDialog(this);
			dlg.SetContentView(Resource.Layout.formats_sheet);

			// Only one format sheet wrapper lives at a time; the old one is released first.
			formatViewWrapper?.Release();
			formatViewWrapper = new FormatViewWrapper(dlg, this, videoLink, videoLink.ThumbnailURL, videoLink.Title, videoLink.VideoFormats, videoLink.AudioFormats, cachedViews);
			formatViewWrapper.OnFormatSelected += (source, vl, format) =>
			{
				// A video-only format gets the first audio format as its audio track.
				var audioFormat = format.NoAudio ? vl.AudioFormats.FirstOrDefault() : null;
				// Not awaited: the sizes are read and the download added in the background, with
				// errors shown as messages.
				AddDownloadAsync(vl.OriginURL, vl.Title, vl.ThumbnailURL, format, audioFormat);
			};
			formatViewWrapper.Show();
		}

		void OnVkMusicDownload(string thumbUrl, string title, string mp3Url, string mp3DurationText)
		{
			// The duration text fills the resolution slot, and IsVideo false puts the finished
			// file among the audio files.
			AddDownloadAsync(browser.CurrentUrl, title, thumbUrl, new MediaFileFormat(mp3Url, "mp3", mp3DurationText, false, false), null);
		}

		async void AddDownloadAsync(string originalUrl, string title, string thumbUrl, IMediaFileFormat format, IMediaFileFormat audioFormat)
		{
			try
			{
				// Sizes are read before the file is made, and the audio track's size is added, so
				// TotalBytes covers both tracks. If either read throws, no download is added.
				var totalBytes = await format.TotalSize.GetSizeAsync();
				if (audioFormat != null)
				{
					totalBytes += await audioFormat.TotalSize.GetSizeAsync();
				}

				var mediaFile = new AndroidMediaFile(originalUrl, title, thumbUrl, format, audioFormat, totalBytes);
				DownloadsActivity.MediaFiles.Add(mediaFile);
				DownloadService.Start(this, mediaFile.Uid);
			}
			catch (Exception ex)
			{
				Android.Util.Log.Error(TAG, "AddDownloadAsync: " + ex.Message);
				MessageManager.ShowMessage(this, ex.Message);
			}
		}

		public override bool DispatchTouchEvent(MotionEvent ev)
		{
			// A touch in the loading view's empty area cancels the load.
			if (loadingDataView != null && !loadingDataView.Closed && ev.Action == MotionEventActions.Up && loadingDataView.OutsideVisibleArea(ev))
			{
				loadingDataView.Close();
				return true;
			}
			return base.DispatchTouchEvent(ev);
		}

		public override void OnBackPressed()
		{
			if (!browser.GoBack())
			{
				base.OnBackPressed();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			myAdvert.ShowAsync();
			// The format sheet wrapper follows the activity's resume, pause and destroy.
			formatViewWrapper?.OnResume();
		}

		protected override void OnPause()
		{
			formatViewWrapper?.OnPause();
			base.OnPause();
		}

		protected override void OnDestroy()
		{
			formatViewWrapper?.Release();
			base.OnDestroy();
		}
	}
}
