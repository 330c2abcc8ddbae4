using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.Graphics;
using Path = System.IO.Path;

namespace PriroZa.Helpers
{
	/// <summary>
	/// A video's thumbnail kept as a PNG named by its URL, for the large icon of the ready
	/// notification.
	/// </summary>
	class Thumbnail
	{
		string path;
		Bitmap bitmap;

		public Thumbnail(Context context, string url, Bitmap bitmap)
		{
			this.bitmap = bitmap;
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "thumbnails");
			Directory.CreateDirectory(folder);
			path = Path.Combine(folder, Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))) + ".png");
		}

		public void Save()
		{
			using (var stream = File.Create(path))
			{
				bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
			}
		}

		/// <summary>
		/// Null when no thumbnail was saved for the URL.
		/// </summary>
		public Bitmap BitmapForLargeNotificationIcon => File.Exists(path) ? BitmapFactory.DecodeFile(path) : null;
	}
}
