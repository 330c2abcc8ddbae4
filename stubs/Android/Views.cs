// Stand-in for Android.Views (Mono.Android): views are plain objects with no drawing; each shown view is one row down the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public class View : Java.Lang.Object
	{
		internal ViewGroup parent;
		internal int top, bottom;
		bool clickable;

		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		internal bool Clickable { get => clickable || Click != null; set => clickable = value; }
		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;

		/// <summary>
		/// Lays the shown views of a window out as rows from y down; a parent spans its own row and its children's.
		/// </summary>
		internal static int Layout(View view, int y)
		{
			view.top = y;
			y += Host.Row;
			if (view is ViewGroup group)
				foreach (var child in group.children.Where(c => c.Visibility != ViewStates.Gone))
					y = Layout(child, y);
			view.bottom = y;
			return y;
		}

		internal View Root => parent == null ? this : parent.Root;

		internal bool IsShown => Visibility == ViewStates.Visible && (parent == null ? Host.IsRoot(this) : parent.IsShown);

		internal int TapY => top + Host.Row / 2;

		internal virtual string Describe() => null;

		public View FindViewById(int id) => Find(id);

		public T FindViewById<T>(int id) where T : View => Find(id) as T;

		internal virtual View Find(int id) => Id == id ? this : null;

		/// <summary>
		/// Unlike Android, which gives the view's own clipped bounds on the screen, this stub lays
		/// the whole window out as one row per view and always reports the full host width, so a
		/// parent's rectangle also covers its children's rows.
		/// </summary>
		public bool GetGlobalVisibleRect(Rect r)
		{
			Layout(Root, 0);
			r.Set(0, top, Host.Width, bottom);
			return IsShown;
		}

		/// <summary>
		/// Nothing is drawn, so DrawingCache stays null for plain views, where Android would give a
		/// bitmap of the view after this call.
		/// </summary>
		public void BuildDrawingCache()
		{
		}

		public virtual Bitmap DrawingCache => null;

		public bool Post(Action action)
		{
			Host.Post(action);
			return true;
		}

		public bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		/// <summary>
		/// A clickable view takes the touch and is clicked when the finger lifts.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable)
				return false;
			if (e.Action == MotionEventActions.Up)
				PerformClick();
			return true;
		}

		public class TouchEventArgs : EventArgs
		{
			/// <summary>
			/// The motion event is dropped, so unlike Xamarin's TouchEventArgs this one has no
			/// Event property for handlers to read.
			/// </summary>
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public void AddView(View child) => AddView(child, child.LayoutParameters);

		public void AddView(View child, LayoutParams p)
		{
			if (child.parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = p ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			child.parent = this;
			children.Add(child);
			Added(child);
		}

		internal virtual void Added(View child)
		{
		}

		public void RemoveView(View view)
		{
			if (children.Remove(view))
				view.parent = null;
		}

		public void RemoveAllViews()
		{
			foreach (var child in children)
				child.parent = null;
			children.Clear();
		}

		internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

		/// <summary>
		/// The touch goes to the top-most shown child under it; if none takes it, this view tries.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			for (int i = children.Count - 1; i >= 0; i--)
			{
				var child = children[i];
				// The hit test uses only the child's row band on y and ignores x, unlike Android,
				// which checks the child's full bounds.
				if (child.Visibility == ViewStates.Visible && e.RawY >= child.top && e.RawY < child.bottom && child.DispatchTouchEvent(e))
					return true;
			}
			return base.DispatchTouchEvent(e);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			/// <summary>
			/// Width and height are thrown away: unlike Android's LayoutParams, there are no Width
			/// or Height properties to read back.
			/// </summary>
			public LayoutParams(int width, int height)
			{
			}
		}
	}

	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 1,
		Center = 17,
		Bottom = 80
	}

	public enum WindowManagerTypes
	{
		Application = 2
	}

	[Flags]
	public enum WindowManagerFlags
	{
		Fullscreen = 1024
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Format format) : base(w, h)
		{
		}

		public GravityFlags Gravity { get; set; }
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;

		LayoutInflater(Context context)
		{
			this.context = context;
		}

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot) => AppRes.Inflate(context, resource, root, attachToRoot);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
	}

	public interface IMenu
	{
	}

	internal class MenuItem : Java.Lang.Object, IMenuItem
	{
		internal MenuItem(int id, string title)
		{
			ItemId = id;
			Title = title;
		}

		public int ItemId { get; }
		internal string Title { get; }
	}

	internal class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();
	}

	public class MenuInflater : Java.Lang.Object
	{
		public void Inflate(int menuRes, IMenu menu) => AppRes.InflateMenu(menuRes, (Menu)menu);
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1
	}

	/// <summary>
	/// A touch at screen coordinates; the window starts at the screen's top, so GetX/GetY equal RawX/RawY.
	/// </summary>
	public class MotionEvent : Java.Lang.Object
	{
		/// <summary>
		/// The down time is dropped, so unlike Android this event has no DownTime.
		/// </summary>
		internal MotionEvent(MotionEventActions action, float x, float y, long downTime, long eventTime)
		{
			Action = action;
			RawX = x;
			RawY = y;
			EventTime = eventTime;
		}

		public MotionEventActions Action { get; }
		public float RawX { get; }
		public float RawY { get; }
		public long EventTime { get; }

		public float GetX() => RawX;
		public float GetY() => RawY;
	}

	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			bool OnSingleTapUp(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
		}
	}
}
