/*
 * Lists media files in three tabs (downloads, video, audio), all backed by one static
 * AndroidMediaFiles collection shared by every instance of the activity. The selected tab decides
 * which of the collection's lists the MediaFilesAdapter shows. Swipes, the delete-all menu and the
 * row pause/continue buttons all act on that collection. Tapping a finished item opens
 * VideoPlayerActivity; depending on its result, the file is reopened in an external app, and an
 * interstitial ad is shown on the next resume. Change events from the collection are subscribed
 * only while resumed, and are batched before rows are redrawn.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Media;
using Android.Content.PM;
using Android.Net;
using Android.Gms.Ads;
using Java.Interop;
using PriroZa.Implementation;
using PriroZa.Interfaces;
using PriroZa.Helpers;
using AlertDialog = Android.App.AlertDialog;

namespace PriroZa
{
	/// <summary>
	/// Screen size and orientation changes are handled in place, so rotating keeps this instance,
	/// its adapter and its ad views instead of recreating them.
	/// </summary>
	[Activity(Label = "@string/activity_downloads_name", Theme = "@style/AppTheme.NoActionBar", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
	public class DownloadsActivity : AppCompatActivity, TabLayout.IOnTabSelectedListener
	{
		static readonly string TAG = "PriroZa: " + typeof(DownloadsActivity).FullName;
		/// <summary>
		/// Static, and created by the first instance that finds it null, so every later instance
		/// sees the same collection.
		/// </summary>
		public static AndroidMediaFiles MediaFiles = null;
		/// <summary>
		/// Files reported as changed while a batch is waiting to flush; deduplicated before being
		/// added.
		/// </summary>
		List<IMediaFile> changedMediaFiles = new List<IMediaFile>();

		/// <summary>
		/// Values double as tab positions: OnTabSelected casts tab.Position to TabID and OnResume
		/// selects GetTabAt((int)tabID), so this order has to match the tab order in the layout.
		/// </summary>
		public enum TabID
		{
			Downloads,
			Video,
			Audio
		}

		IMediaFile mediaFileToPlay;
		/// <summary>
		/// Set after returning from the player and consumed by the next OnResume, which makes at
		/// most one show attempt.
		/// </summary>
		bool _showInterstitialAd;
		MediaFilesAdapter adapter;
		RecyclerView recyclerView;
		bool delayed;
		/// <summary>
		/// True when the caller passed a TabID extra; OnBackPressed uses it to choose between a
		/// normal back and bringing MainActivity to the front.
		/// </summary>
		bool hasParent;
		AdView bannerAd;
		TabID tabID;
		TabLayout tabLayout;
		InterstitialAd interstitialAd;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			Android.Util.Log.Debug(TAG, "OnCreate");

			// -1 means no tab was requested, so Downloads is used and hasParent stays false.
			// Example: an extra of 2 opens the Audio tab and sets hasParent.
			int id = Intent.GetIntExtra("TabID", -1);

			tabID = TabID.Downloads;
			if (id != -1)
			{
				tabID = (TabID)id;
				hasParent = true;
			}
			else
			{
				hasParent = false;
			}

			if (MediaFiles == null)
			{
				MediaFiles = new AndroidMediaFiles();
				// LoadAsync is not awaited, so the setup below does not wait for loading to
				// finish.
				MediaFiles.LoadAsync(this);
			}

			SetContentView(Resource.Layout.activity_downloads);

			adapter = new MediaFilesAdapter(this, tabID == TabID.Downloads ? MediaFiles.DownloadableMediaFiles : (tabID == TabID.Video ? MediaFiles.VideoMediaFiles : MediaFiles.AudioMediaFiles));
			adapter.ItemClick += MediaFile_ItemClick;

			recyclerView = FindViewById<RecyclerView>(Resource.Id.downloads);
			recyclerView.SetAdapter(adapter);

			SwipeController swipeController = new SwipeController();
			// A swipe deletes the file from the shared collection; this handler does not edit the
			// adapter's list itself.
			swipeController.OnSwipedHandler = (viewHolder) =>
			{
				var mediaFile = adapter.GetItem(viewHolder);
				MediaFiles.Delete(mediaFile);
			};

			ItemTouchHelper itemTouchhelper = new ItemTouchHelper(swipeController);
			itemTouchhelper.AttachToRecyclerView(recyclerView);

			LinearLayoutManager layoutManager = new LinearLayoutManager(this);
			recyclerView.SetLayoutManager(layoutManager);


			Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);

			tabLayout = FindViewById<TabLayout>(Resource.Id.format_tabs);
			tabLayout.SetOnTabSelectedListener(this);

			LinearLayout layout = FindViewById<LinearLayout>(Resource.Id.advertising_group);

			bannerAd = new AdView(this)
			{
				AdSize = AdSize.Banner,
				AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/DOWNLOADS_BANNER_AD_UNIT_ID"
			};

			AdRequest adRequest = new AdRequest.Builder().Build();
			bannerAd.LoadAd(adRequest);

			var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			layout.AddView(bannerAd, layoutParams);

			BannerAdListener bannerAdListener = new BannerAdListener(bannerAd);
			bannerAd.AdListener = bannerAdListener;

			// Loaded now and reloaded each time one is closed, so an ad can be ready when OnResume
			// is asked to show one.
			interstitialAd = new InterstitialAd(this);
			interstitialAd.AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/DOWNLOADS_INTERSTITIAL_AD_UNIT_ID";
			interstitialAd.LoadAd(new AdRequest.Builder().Build());
			interstitialAd.RewardedVideoAdClosed += InterstitialAd_RewardedVideoAdClosed;
		}


		private void InterstitialAd_RewardedVideoAdClosed(object sender, EventArgs e)
		{
			interstitialAd.LoadAd(new AdRequest.Builder().Build());
		}

		private void MediaFile_ItemClick(object sender, MediaFilesAdapterClickEventArgs e)
		{
			try
			{
				// Lookup or playback failures are only logged, so a bad tap cannot crash the list.
				IMediaFile mediaFile = adapter.GetItem(e.Position);
				PlayVideo(mediaFile);
			}
			catch (Exception)
			{
				Android.Util.Log.Error(TAG, "MediaFile_ItemClick click failed");
			}
		}

		void PlayVideo(IMediaFile mf)
		{
			// Only finished downloads play; taps on items still downloading are ignored.
			if (!(mf as IDownloadable).Finished)
				return;

			// The file reaches the player through a static field, not the intent, and is also
			// remembered here for OnActivityResult.
			VideoPlayerActivity.MediaFile = mf as AndroidMediaFile;
			mediaFileToPlay = mf;

			StartActivityForResult(new Intent(this, typeof(VideoPlayerActivity)), Consts.VideoPlayerActivityRequestCode);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == Consts.VideoPlayerActivityRequestCode)
			{
				if (mediaFileToPlay == null)
					return;

				// Result.FirstUser + 1 and + 2 both reopen the file in an external app, and any
				// other result skips that. In every case the pending file is cleared and an
				// interstitial is queued for OnResume.
				if (resultCode == Result.FirstUser + 1)
				{
					PlayVideoWithExternalPlayer(mediaFileToPlay);
				}
				else if (resultCode == Result.FirstUser + 2)
				{
					PlayVideoWithExternalPlayer(mediaFileToPlay);
				}

				mediaFileToPlay = null;
				_showInterstitialAd = true;
			}
		}

		void PlayVideoWithExternalPlayer(IMediaFile mediaFile)
		{
			// Tracks whether the chooser launched. If it did not (no app resolves the intent, or
			// building it threw), the finally block retries with a plain view intent. Only a
			// failure there shows the no-apps toast.
			bool started = false;

			try
			{
				Android.Net.Uri data = Android.Net.Uri.Parse(mediaFile.LocalFilePath);
				Intent intent = new Intent(Intent.ActionView, data);
				intent.SetDataAndType(data, "video/*");
				intent.AddFlags(ActivityFlags.GrantReadUriPermission);

				var intentChooser = Intent.CreateChooser(intent, GetString(Resource.String.title_play_with));

				// Resolution is checked on the plain intent, not the chooser, to learn whether any
				// app can handle the video.
				if (intent.ResolveActivity(PackageManager) != null)
				{
					started = true;

					StartActivity(intentChooser);
				}
				else
				{
					Toast.MakeText(this, GetString(Resource.String.title_play_with_no_apps), ToastLength.Short).Show();
				}
			}
			catch (Exception ex)
			{
				Android.Util.Log.Error(TAG, "PlayVideoWithExternalPlayer: " + ex.Message);
				Toast.MakeText(this, GetString(Resource.String.download_no_player), ToastLength.Short).Show();
			}
			finally
			{
				try
				{
					if (!started && mediaFile != null)
					{
						Android.Net.Uri data = Android.Net.Uri.Parse(mediaFile.LocalFilePath);
						Intent intent = new Intent(Intent.ActionView, data);
						intent.AddFlags(ActivityFlags.GrantReadUriPermission);
						intent.SetDataAndType(data, "video/*");

						StartActivity(intent);
					}
				}
				catch (Exception)
				{
					Toast.MakeText(this, GetString(Resource.String.title_play_with_no_apps), ToastLength.Short).Show();
				}
			}
		}

		void ReloadBannerAd()
		{
			// Requests a new banner only when none is in flight, so repeated resumes don't stack
			// requests.
			if (bannerAd != null)
			{
				if (!bannerAd.IsLoading)
				{
					AdRequest adRequest = new AdRequest.Builder().Build();
					bannerAd.LoadAd(adRequest);
				}
			}
		}

		protected override void OnResume()
		{
			Android.Util.Log.Debug(TAG, "OnResume");

			// Paired with the removals in OnPause, so handlers don't pile up across resumes and a
			// paused activity gets no callbacks.
			MediaFiles.MediaFileChanged += MediaFiles_MediaFileChanged;
			MediaFiles.MediaFilesCountChanged += MediaFiles_MediaFilesChanged;

			// Selecting the already-current tab goes through OnTabReselected into OnTabSelected,
			// reloading the adapter with anything that changed while paused.
			tabLayout.GetTabAt((int)tabID).Select();

			if (bannerAd != null)
			{
				bannerAd.Resume();
				ReloadBannerAd();
			}

			if (_showInterstitialAd)
			{
				try
				{
					// Cleared before trying, so a missing or failing ad is not retried on the next
					// resume.
					_showInterstitialAd = false;

					if (interstitialAd != null)
					{
						if (interstitialAd.IsLoaded)
						{
							interstitialAd.Show();
						}
					}
				}
				catch (Exception ex)
				{
					Android.Util.Log.Error(TAG, "Failed to show interstitialAd: " + ex.Message);
					// After a failure the ad is dropped, so later resumes skip showing one
					// entirely.
					interstitialAd = null;
				}
			}

			base.OnResume();
		}

		protected override void OnPause()
		{
			MediaFiles.MediaFileChanged -= MediaFiles_MediaFileChanged;
			MediaFiles.MediaFilesCountChanged -= MediaFiles_MediaFilesChanged;

			if (bannerAd != null)
			{
				bannerAd.Pause();
			}

			base.OnPause();
		}

		protected override void OnDestroy()
		{
			Android.Util.Log.Debug(TAG, "OnDestroy");

			adapter.SetContextDestroyed();
			bannerAd?.Destroy();

			base.OnDestroy();
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
		}

		void MediaFiles_MediaFilesChanged(IMediaFiles mediaFiles)
		{
			// On a count change, reselecting the current tab on the UI thread reloads the
			// adapter's list.
			RunOnUiThread(() =>
			{
				tabLayout.GetTabAt((int)tabID).Select();
			});
		}

		void MediaFiles_MediaFileChanged(IMediaFile mediaFile, string property)
		{
			// Batches row updates. The first change starts a 100 ms wait; changes arriving during
			// it are only collected, and then each collected file is refreshed once. Example:
			// three progress updates for one file within 100 ms lead to a single
			// OnMediaFileChanged call.
			RunOnUiThread(async () =>
			{
				if (!changedMediaFiles.Contains(mediaFile))
					changedMediaFiles.Add(mediaFile);

				if (delayed)
					return;

				delayed = true;

				await Task.Delay(100);

				Android.Util.Log.Error(TAG, "MediaFiles_MediaFileChanged: " + mediaFile.Uid);

				foreach (var mf in changedMediaFiles)
				{
					adapter.OnMediaFileChanged(mf);
				}

				changedMediaFiles.Clear();

				delayed = false;
			});
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.main_downloads, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;

			if (id == Resource.Id.action_downloads_delete_all)
			{
				// Copied now, so confirming deletes exactly the items shown when the menu was
				// tapped, even if the list changes while the dialog is open.
				List<IMediaFile> itemsToRemove = new List<IMediaFile>(adapter.Items);

				AlertDialog.Builder builder = new AlertDialog.Builder(this);
				builder.SetMessage(GetString(Resource.String.alert_delete_files));
				builder.SetPositiveButton("Да", (senderAlert, args2) =>
				{
					foreach (var mediaFile in itemsToRemove)
					{
						MediaFiles.Delete(mediaFile);
					}
				});
				builder.SetNegativeButton("Нет", (senderAlert, args2) => {});

				Dialog dialog = builder.Create();
				dialog.Show();
			}

			return base.OnOptionsItemSelected(item);
		}

		public override bool OnSupportNavigateUp()
		{
			OnBackPressed();
			return true;
		}

		public override void OnBackPressed()
		{
			// Without a tab extra there is no caller to return to, so MainActivity is brought to
			// the front, reusing an existing instance, instead of this activity finishing.
			if (!hasParent)
			{
				Intent intent = new Intent(Application.Context, typeof(MainActivity));
				intent.SetFlags(ActivityFlags.ReorderToFront);
				StartActivityIfNeeded(intent, 0);
			}
			else
			{
				base.OnBackPressed();
			}
		}

		public void OnTabReselected(TabLayout.Tab tab)
		{
			OnTabSelected(tab);
		}

		public void OnTabSelected(TabLayout.Tab tab)
		{
			tabID = (TabID) tab.Position;
			adapter.ReloadMediaFiles(tabID == TabID.Downloads ? MediaFiles.DownloadableMediaFiles : (tabID == TabID.Video ? MediaFiles.VideoMediaFiles : MediaFiles.AudioMediaFiles));
		}

		public void OnTabUnselected(TabLayout.Tab tab)
		{
		}

		/// <summary>
		/// Export makes this callable by name from a layout onClick attribute. The row is refreshed
		/// at once rather than waiting for a change event.
		/// </summary>
		[Export("OnPauseButtonClicked")]
		public void OnPauseButtonClicked(View v)
		{
			var mediaFile = adapter.GetMediaFileForPauseButton(v);
			MediaFiles.Pause(mediaFile);
			adapter.OnMediaFileChanged(mediaFile);
		}

		[Export("OnContinueButtonClicked")]
		public void OnContinueButtonClicked(View v)
		{
			// Same flow as pause, except Continue also needs this activity as a context.
			var mediaFile = adapter.GetMediaFileForContinueButton(v);
			MediaFiles.Continue(this, mediaFile);
			adapter.OnMediaFileChanged(mediaFile);
		}
	}
}
