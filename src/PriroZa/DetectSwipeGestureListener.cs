/*
 * Turns fling gestures into swipe callbacks. OnFling measures how far the touch moved between the
 * start and end events. When the horizontal or vertical distance falls within a fixed range, it
 * calls the matching direction handler with that distance. The two axes are checked independently,
 * so one diagonal fling can fire both a horizontal and a vertical callback.
 */
using Android.App;
using Android.Support.V4.View;
using Android.Views;
using System;

namespace PriroZa
{
	internal class DetectSwipeGestureListener : Android.Views.GestureDetector.SimpleOnGestureListener
	{
		static int MIN_SWIPE_DISTANCE_X = 100;
		static int MIN_SWIPE_DISTANCE_Y = 100;
		static int MAX_SWIPE_DISTANCE_X = 1000;
		static int MAX_SWIPE_DISTANCE_Y = 1000;

		Activity activity;

		Action<float> onSwipeLeft;
		Action<float> onSwipeRight;
		Action<float> onSwipeUp;
		Action<float> onSwipeDown;

		public DetectSwipeGestureListener(Action<float> onSwipeLeft, Action<float> onSwipeRight, Action<float> onSwipeUp, Action<float> onSwipeDown)
		{
			this.onSwipeDown = onSwipeDown;
			this.onSwipeLeft = onSwipeLeft;
			this.onSwipeRight = onSwipeRight;
			this.onSwipeUp = onSwipeUp;
		}

		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			// The deltas are start minus end, so a finger moving left or up gives a positive
			// value. For example, a start x of 500 and an end x of 300 gives dx 200, which is
			// within 100..1000, so onSwipeLeft(200) is called.
			float dx = e1.GetX() - e2.GetX();
			float dy = e1.GetY() - e2.GetY();

			float abs_dx = System.Math.Abs(dx);
			float abs_dy = System.Math.Abs(dy);

			if (abs_dx >= MIN_SWIPE_DISTANCE_X &&
				abs_dx <= MAX_SWIPE_DISTANCE_X)
			{
				if (dx > 0)
				{
					onSwipeLeft(abs_dx);
				}
				else
				{
					onSwipeRight(abs_dx);
				}
			}

			if (abs_dy >= MIN_SWIPE_DISTANCE_Y &&
				abs_dy <= MAX_SWIPE_DISTANCE_Y)
			{
				if (dy > 0)
				{
					onSwipeUp(abs_dy);
				}
				else if (velocityY > 1500)
				{
					System.Console.WriteLine($"velocityY: {velocityY}");
					onSwipeDown(abs_dy);
				}
			}

			// Returns true whether or not any callback fired.
			return true;
		}
	}
}
