// Stand-in for the Android support libraries (Xamarin.Android.Support v4, v7 AppCompat/RecyclerView, Design): plain objects over the core stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
	public static class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();

			public Builder(Context context, string channelId)
			{
				n.ChannelId = channelId;
			}

			/// <summary>
			/// The icon id is ignored here; Android's builder stores it as the notification's small
			/// icon.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;

			public Builder SetLargeIcon(Bitmap icon)
			{
				n.LargeIcon = icon;
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				n.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				n.Text = text;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				n.ContentIntent = intent;
				return this;
			}

			/// <summary>
			/// The color is ignored here, unlike Android, which stores it on the notification.
			/// </summary>
			public Builder SetColor(int argb) => this;

			public Builder SetOngoing(bool ongoing)
			{
				n.Flags = ongoing ? n.Flags | NotificationFlags.OngoingEvent : n.Flags & ~NotificationFlags.OngoingEvent;
				return this;
			}

			public Notification Build() => n;
		}
	}
}

namespace Android.Support.V4.View
{
	/// <summary>
	/// A down and an up make a fling with the velocity of that move, or a tap when the finger did not move.
	/// </summary>
	public class GestureDetectorCompat : Java.Lang.Object
	{
		readonly GestureDetector.IOnGestureListener listener;
		MotionEvent down;

		public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Only Down and Up are handled, so scrolls, long presses and double taps never reach the
		/// listener, and flings are judged against a fixed 50 px/s, where Android reads its minimum
		/// from ViewConfiguration.
		/// </summary>
		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				down = e;
				return listener.OnDown(e);
			}
			if (e.Action != MotionEventActions.Up || down == null)
				return false;
			var start = down;
			down = null;
			var ms = Math.Max(1, e.EventTime - start.EventTime);
			float vx = (e.RawX - start.RawX) * 1000 / ms, vy = (e.RawY - start.RawY) * 1000 / ms;
			return Math.Abs(vx) > 50 || Math.Abs(vy) > 50 ? listener.OnFling(start, e, vx, vy) : listener.OnSingleTapUp(e);
		}
	}
}

namespace Android.Support.V4.Content.Res
{
	public static class ResourcesCompat
	{
		public static Drawable GetDrawable(Resources res, int id, Resources.Theme theme)
		{
			// The theme is ignored and the drawable is always decoded from a PNG file, unlike
			// Android, which also inflates XML and vector drawables.
			var drawable = new BitmapDrawable(res, BitmapFactory.DecodeResource(res, id));
			Android.Content.Res.AppRes.Drawables.AddOrUpdate(drawable, Android.Content.Res.AppRes.Name("Drawable", id));
			return drawable;
		}
	}
}

namespace Android.Support.V7.App
{
	public class ActionBar : Java.Lang.Object
	{
		/// <summary>
		/// Both display setters do nothing here; Android changes what the action bar shows.
		/// </summary>
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
		}

		public void SetDisplayShowHomeEnabled(bool showHome)
		{
		}
	}

	public class AppCompatActivity : Activity
	{
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
		{
			toolbar.Title = Title;
			SupportActionBar = new ActionBar();
		}

		public virtual bool OnSupportNavigateUp() => false;
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context)
		{
		}

		public string Title { get; set; }

		internal override string Describe() => Title == null ? null : "\"" + Title + "\"";
	}

	/// <summary>
	/// Binds every item at the next layout (posted), reusing its holders in order.
	/// </summary>
	public class RecyclerView : ViewGroup
	{
		Adapter adapter;
		LayoutManager layout;
		bool bindPosted;
		internal readonly List<ViewHolder> holders = new List<ViewHolder>();
		internal Android.Support.V7.Widget.Helper.ItemTouchHelper touchHelper;

		public RecyclerView(Context context) : base(context)
		{
		}

		public void SetAdapter(Adapter adapter)
		{
			this.adapter = adapter;
			adapter.view = this;
			RequestBind();
		}

		public void SetLayoutManager(LayoutManager layout)
		{
			this.layout = layout;
			RequestBind();
		}

		internal void RequestBind()
		{
			foreach (var h in holders)
				h.AdapterPosition = -1;
			if (bindPosted)
				return;
			bindPosted = true;
			Host.Post(Bind);
		}

		/// <summary>
		/// Every item is bound, not only visible ones, and the holder at index i is reused even
		/// when GetItemViewType(i) differs, unlike Android, which recycles holders per view type.
		/// </summary>
		void Bind()
		{
			bindPosted = false;
			if (adapter == null || layout == null)
				return;
			RemoveAllViews();
			var count = adapter.ItemCount;
			for (int i = 0; i < count; i++)
			{
				if (i == holders.Count)
					holders.Add(adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i)));
				holders[i].AdapterPosition = i;
				AddView(holders[i].ItemView);
				adapter.OnBindViewHolder(holders[i], i);
			}
			holders.RemoveRange(count, holders.Count - count);
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal RecyclerView view;

			public abstract int ItemCount { get; }

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public virtual int GetItemViewType(int position) => 0;

			public void NotifyDataSetChanged() => view?.RequestBind();
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView)
			{
				ItemView = itemView;
			}

			public View ItemView { get; }
			public int AdapterPosition { get; internal set; } = -1;
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context context)
		{
		}
	}
}

namespace Android.Support.V7.Widget.Helper
{
	public class ItemTouchHelper : Java.Lang.Object
	{
		public const int Left = 4, Right = 8;
		internal readonly Callback callback;

		public ItemTouchHelper(Callback callback)
		{
			this.callback = callback;
		}

		public void AttachToRecyclerView(RecyclerView recyclerView) => recyclerView.touchHelper = this;

		/// <summary>
		/// The user swipes the row away, in a direction the callback allows.
		/// </summary>
		internal void Swipe(RecyclerView view, RecyclerView.ViewHolder holder)
		{
			var swipe = (callback.GetMovementFlags(view, holder) >> 8) & 0xff;
			if (swipe == 0)
				throw new InvalidOperationException("the row can't be swiped");
			callback.OnSwiped(holder, (swipe & Left) != 0 ? Left : swipe & -swipe);
		}

		public abstract class Callback : Java.Lang.Object
		{
			public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (dragFlags | swipeFlags) | swipeFlags << 8 | dragFlags << 16;

			public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

			public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

			public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
		}
	}
}

namespace Android.Support.Design.Widget
{
	public class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context) : base(context)
		{
		}
	}

	public class TabItem : View
	{
		public TabItem(Context context) : base(context)
		{
		}

		public string Text { get; set; }
		internal TabLayout.Tab tab;

		internal override string Describe() => "\"" + Text + "\"" + (tab != null && tab.IsSelected ? " selected" : "");
	}

	/// <summary>
	/// Its tabs come from its TabItem children; tapping one selects it.
	/// </summary>
	public class TabLayout : ViewGroup
	{
		readonly List<Tab> tabs = new List<Tab>();
		IOnTabSelectedListener listener;
		Tab selected;

		public TabLayout(Context context) : base(context)
		{
		}

		internal override void Added(View child)
		{
			if (child is not TabItem item)
				return;
			var tab = item.tab = new Tab(this, tabs.Count);
			tabs.Add(tab);
			selected ??= tab;
			item.Click += (s, e) => tab.Select();
		}

		public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

		public void SetOnTabSelectedListener(IOnTabSelectedListener listener) => this.listener = listener;

		void Select(Tab tab)
		{
			if (tab == selected)
			{
				listener?.OnTabReselected(tab);
				return;
			}
			var old = selected;
			selected = tab;
			if (old != null)
				listener?.OnTabUnselected(old);
			listener?.OnTabSelected(tab);
		}

		public class Tab : Java.Lang.Object
		{
			readonly TabLayout parent;

			internal Tab(TabLayout parent, int position)
			{
				this.parent = parent;
				Position = position;
			}

			public int Position { get; }
			public bool IsSelected => parent.selected == this;

			public void Select() => parent.Select(this);
		}

		public interface IOnTabSelectedListener
		{
			void OnTabSelected(Tab tab);
			void OnTabUnselected(Tab tab);
			void OnTabReselected(Tab tab);
		}
	}

	public class Snackbar : Java.Lang.Object
	{
		public const int LengthLong = 0;
		readonly string text;

		Snackbar(string text)
		{
			this.text = text;
		}

		public static Snackbar Make(View view, string text, int duration) =>
			view != null ? new Snackbar(text) : throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");

		/// <summary>
		/// Only records the text; the duration is ignored and nothing is drawn, unlike Android.
		/// </summary>
		public void Show() => Host.Say("snackbar: " + text);
	}

	public class BottomSheetDialog : Dialog
	{
		public BottomSheetDialog(Context context) : base(context)
		{
		}
	}
}
