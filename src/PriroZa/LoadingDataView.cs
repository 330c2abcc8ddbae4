/*
 * Shows a loading overlay taken from a cached layout, adds it at the bottom of the first child of
 * the activity's content view, and removes it on Close. Show must run before Close or
 * OutsideVisibleArea, since it alone sets view and emptyArea.
 */
using System;
using Android.App;
using Android.Views;

namespace PriroZa
{
	class LoadingDataView
	{
		private Activity parent;
		private ICachedAndroidViews cachedViews;
		private bool canceled;
		private View view;
		private View emptyArea;

		public bool Closed { get => canceled; }

		public LoadingDataView(Activity parent, ICachedAndroidViews cachedViews)
		{
			this.parent = parent;
			this.cachedViews = cachedViews;
		}

		public void Show()
		{
			var view = cachedViews.GetView(Resource.Layout.loading);
			if (view == null)
				throw new Exception("No view found for LoadingDataView");
			this.view = view;
			emptyArea = view.FindViewById(Resource.Id.emptyArea);
			var p = new WindowManagerLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent,
				WindowManagerTypes.Application, WindowManagerFlags.Fullscreen, Android.Graphics.Format.Translucent);
			p.Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
			view.LayoutParameters = p;
			var decor = (ViewGroup)((ViewGroup)parent.FindViewById(Resource.Id.content)).GetChildAt(0);
			decor.AddView(view, view.LayoutParameters);
			view.Visibility = ViewStates.Visible;
		}

		private void Hide()
		{
			// Repeated Close calls skip the removal once the view is gone, but still set canceled.
			if (view.Visibility == ViewStates.Gone)
				return;
			view.Visibility = ViewStates.Gone;
			var decor = (ViewGroup)((ViewGroup)parent.FindViewById(Resource.Id.content)).GetChildAt(0);
			decor.RemoveView(view);

		}

		public void Close()
		{
			Hide();
			canceled = true;
		}

		internal bool OutsideVisibleArea(MotionEvent ev)
		{
			var cover = new Android.Graphics.Rect();
			emptyArea.GetGlobalVisibleRect(cover);
			// Raw coordinates are screen-based, matching the global rectangle; returns true when
			// the touch lies inside emptyArea.
			return cover.Contains((int)ev.RawX, (int)ev.RawY);
		}
	}
}
