/*
 * Loads a bitmap from a URL and rescales bitmaps to a thumbnail size.
 */
using System;
using Android.Content;
using Android.Graphics;
using Common.Remote;

namespace PriroZa.Helpers
{
	static class BitmapHelper
	{
		/// <summary>
		/// Scales the bitmap so that its longer side is size pixels.
		/// </summary>
		public static Bitmap CreateThumbnailOfSize(Context context, int size, Bitmap bitmap)
		{
			// E.g. 1280×720 with size 320 gives scale 0.25 and a 320×180 result, keeping the
			// aspect ratio.
			float scale = (float)size / Math.Max(bitmap.Width, bitmap.Height);
			return Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale), true);
		}

		public static Bitmap CreateBitmapFromUrl(string url)
		{
			// The request runs synchronously with the browser user agent, blocking the calling
			// thread until the stream is decoded.
			var request = new WebRequestBuilder().AddUrl(url).AddMethod("GET").AddUserAgent(Common.NordeVia.Consts.BrowserUserAgent).Build();
			using (var response = request.GetResponse())
			using (var stream = response.GetResponseStream())
			{
				return BitmapFactory.DecodeStream(stream);
			}
		}
	}
}
