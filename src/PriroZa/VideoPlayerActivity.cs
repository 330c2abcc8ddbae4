using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using PriroZa.Implementation;

namespace PriroZa
{
	/// <summary>
	/// Plays a downloaded file. It answers FirstUser + 1 when the file can't be played here and
	/// FirstUser + 2 when the user asks for another player.
	/// </summary>
	[Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar")]
	public class VideoPlayerActivity : Activity
	{
		static readonly string TAG = "PriroZa: " + typeof(VideoPlayerActivity).FullName;

		/// <summary>
		/// Set by the caller before the activity starts.
		/// </summary>
		public static AndroidMediaFile MediaFile;

		VideoView videoView;
		GestureDetectorCompat gestureDetector;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_video_player);

			videoView = FindViewById<VideoView>(Resource.Id.videoView);
			videoView.Error += (s, e) =>
			{
				Android.Util.Log.Error(TAG, "Can't play " + MediaFile.LocalFilePath);
				FinishWithResult(Result.FirstUser + 1);
			};
			videoView.Completion += (s, e) => Finish();

			// Left and right seek by 10 ms a pixel, up asks for another player, down closes.
			gestureDetector = new GestureDetectorCompat(this, new DetectSwipeGestureListener(
				dx => videoView.SeekTo(System.Math.Max(0, videoView.CurrentPosition - (int)dx * 10)),
				dx => videoView.SeekTo(videoView.CurrentPosition + (int)dx * 10),
				dy => FinishWithResult(Result.FirstUser + 2),
				dy => Finish()));

			videoView.SetVideoPath(MediaFile.LocalFilePath);
			videoView.Start();
		}

		void FinishWithResult(Result result)
		{
			SetResult(result);
			Finish();
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return gestureDetector.OnTouchEvent(e) || base.OnTouchEvent(e);
		}
	}
}
