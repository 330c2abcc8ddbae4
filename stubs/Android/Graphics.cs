// Stand-in for Android's bitmaps and drawables (Mono.Android): real pixels through SkiaSharp.
using System;
using System.IO;
using System.Linq;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat { Png }

		readonly SKBitmap sk;

		internal Bitmap(SKBitmap sk)
		{
			this.sk = sk;
		}

		public int Width => sk.Width;
		public int Height => sk.Height;

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
			return new Bitmap(src.sk.Resize(src.sk.Info.WithSize(dstWidth, dstHeight), sampling));
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using var data = sk.Encode(SKEncodedImageFormat.Png, quality);
			data?.SaveTo(stream);
			return data != null;
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeStream(Stream stream) => Decode(SKData.Create(stream));

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(SKData.CreateCopy(data.AsSpan(offset, length)));

		public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Decode(SKData.Create(pathName)) : null;

		// The drawable's name comes from the app's Resource.Drawable constants, as aapt made them.
		public static Bitmap DecodeResource(Resources res, int id)
		{
			var name = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => a.GetTypes())
				.Where(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource")
				.SelectMany(t => t.GetFields())
				.First(f => f.GetValue(null) is int value && value == id).Name;
			return DecodeFile(Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", name + ".png"));
		}

		// Like Android, data that is no image gives null.
		static Bitmap Decode(SKData data)
		{
			using (data)
			using (var codec = SKCodec.Create(data))
				return codec == null ? null : new Bitmap(SKBitmap.Decode(codec));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class BitmapDrawable : Drawable
	{
		/// <summary>
		/// Resources are ignored here, so no density scaling is applied, unlike Android's
		/// BitmapDrawable.
		/// </summary>
		public BitmapDrawable(Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}

	public class ColorDrawable : Drawable
	{
		/// <summary>
		/// The color is dropped here, unlike Android's ColorDrawable, which keeps it and reports it
		/// through its Color property.
		/// </summary>
		public ColorDrawable(Color color)
		{
		}
	}
}
