// Stand-in for Android.Widget (Mono.Android): plain widget objects, no drawing; the phone prints what they hold.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		public TextView(Context context) : base(context)
		{
		}

		public string Text { get; set; } = "";

		/// <summary>
		/// The limit is ignored, unlike Android, which keeps it and caps the lines the view shows.
		/// </summary>
		public void SetMaxLines(int maxLines)
		{
		}

		internal override string Describe() => "\"" + Text + "\"";
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			Clickable = true;
		}
	}

	public class ImageView : View
	{
		Bitmap bitmap;
		Drawable drawable;

		public ImageView(Context context) : base(context)
		{
		}

		public void SetImageBitmap(Bitmap bm)
		{
			bitmap = bm;
			drawable = null;
		}

		public void SetImageDrawable(Drawable d)
		{
			drawable = d;
			bitmap = (d as BitmapDrawable)?.Bitmap;
		}

		public override Bitmap DrawingCache => bitmap;

		internal override string Describe() => (drawable != null && AppRes.Drawables.TryGetValue(drawable, out var name) ? name + " " : "")
			+ (bitmap != null ? $"bitmap {bitmap.Width}x{bitmap.Height}" : "none");
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
			Clickable = true;
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		public int Max { get; set; } = 100;
		public int Progress { get; set; }

		internal override string Describe() => Progress + "/" + Max;
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public float Weight { get; set; }
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}

	public interface IListAdapter
	{
		int Count { get; }
		View GetView(int position, View convertView, ViewGroup parent);
	}

	/// <summary>
	/// Each item is shown in the given layout: in the layout's TextView (or the layout itself).
	/// </summary>
	public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
	{
		readonly Context context;
		readonly int resource;
		readonly IList<T> objects;

		public ArrayAdapter(Context context, int resource, IList<T> objects)
		{
			this.context = context;
			this.resource = resource;
			this.objects = objects;
		}

		public int Count => objects.Count;

		public View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
			var text = view as TextView ?? First(view);
			text.Text = objects[position]?.ToString();
			return view;
		}

		static TextView First(View view) => view as TextView ?? (view as ViewGroup)?.children.Select(First).FirstOrDefault(t => t != null);
	}

	public class ListView : ViewGroup
	{
		IListAdapter adapter;

		public ListView(Context context) : base(context)
		{
		}

		public IListAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				RemoveAllViews();
				// Every item gets a row at once and nothing refreshes later, whereas Android's
				// ListView makes rows only for what fits and rebuilds them when the adapter
				// reports changes.
				for (int i = 0; i < (adapter?.Count ?? 0); i++)
					AddView(adapter.GetView(i, null, this));
			}
		}
	}

	public enum ToastLength
	{
		Short = 0
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;

		Toast(string text)
		{
			this.text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		/// <summary>
		/// Instead of showing on the screen for a time, the text only becomes one line of the next
		/// screen read-out, and the duration is ignored.
		/// </summary>
		public void Show() => Host.Say("toast: " + text);
	}

	public class PopupWindow : Java.Lang.Object
	{
		readonly View content;
		Win window;

		public PopupWindow(View contentView, int width, int height, bool focusable)
		{
			content = contentView;
		}

		public void SetBackgroundDrawable(Drawable background)
		{
		}

		/// <summary>
		/// Gravity, offsets and the size given to the constructor are ignored, so the popup is
		/// simply stacked as a new window over the activity's content.
		/// </summary>
		public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => window ??= Host.AddWindow((Android.App.Activity)parent.Context, content, Dismiss);

		public void Dismiss()
		{
			Host.Windows.Remove(window);
			window = null;
		}
	}

	/// <summary>
	/// Plays by the clock: the length comes from ffprobe, a file it can't read is an error.
	/// </summary>
	public class VideoView : View
	{
		string path;
		int duration = -1, position, generation;
		bool playing, startWanted;
		DateTime since;
		Timer timer;

		public VideoView(Context context) : base(context)
		{
		}

		public event EventHandler Completion;
		public event EventHandler<Android.Media.MediaPlayer.ErrorEventArgs> Error;

		public int CurrentPosition => playing ? Math.Min(duration, position + (int)(DateTime.Now - since).TotalMilliseconds) : position;

		public void SetVideoPath(string path)
		{
			this.path = path;
			Task.Run(() =>
			{
				double seconds = -1;
				try
				{
					// The length comes from an outside ffprobe process and nothing is decoded,
					// unlike Android's VideoView, which prepares the file with a media player.
					var p = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{path}\"") { RedirectStandardOutput = true, RedirectStandardError = true });
					var output = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					if (p.ExitCode != 0 || !double.TryParse(output.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
						seconds = -1;
				}
				catch (Exception)
				{
				}
				Host.Post(() =>
				{
					if (seconds < 0)
					{
						Error?.Invoke(this, new Android.Media.MediaPlayer.ErrorEventArgs());
						return;
					}
					duration = (int)(seconds * 1000);
					if (startWanted)
						Start();
				});
			});
		}

		public void Start()
		{
			startWanted = true;
			if (duration < 0 || playing)
				return;
			if (position >= duration)
				position = 0;
			playing = true;
			since = DateTime.Now;
			Schedule();
		}

		public void SeekTo(int msec)
		{
			// Before the length is known, duration is -1, so any seek ends at 0, whereas Android's
			// VideoView keeps the seek and applies it once prepared.
			position = Math.Max(0, Math.Min(duration, msec));
			since = DateTime.Now;
			Schedule();
		}

		void Schedule()
		{
			timer?.Dispose();
			var g = ++generation;
			if (playing)
				timer = new Timer(_ => Host.Post(() =>
				{
					if (g != generation || !playing)
						return;
					position = duration;
					playing = false;
					Completion?.Invoke(this, EventArgs.Empty);
				}), null, Math.Max(0, duration - position), Timeout.Infinite);
		}

		internal override string Describe() => $"{path} {(playing ? "playing" : "paused")} {CurrentPosition}/{duration} ms";
	}
}
