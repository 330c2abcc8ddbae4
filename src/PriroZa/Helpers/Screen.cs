/*
 * Returns the display's width and height in pixels from the activity's DisplayMetrics.
 */
using System.Drawing;
using Android.App;

namespace PriroZa.Helpers
{
	static class Screen
	{
		public static Size GetSize(Activity activity)
		{
			var metrics = activity.Resources.DisplayMetrics;
			return new Size(metrics.WidthPixels, metrics.HeightPixels);
		}
	}
}
