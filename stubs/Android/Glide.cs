// Stand-in for Glide (Xamarin.Android.Glide): downloads the image with HttpClient and sets it into the ImageView.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Engine;
using Com.Bumptech.Glide.Request;
using Com.Bumptech.Glide.Request.Target;

namespace Com.Bumptech.Glide
{
	public class Glide
	{
		public static RequestManager With(Context context) => new RequestManager();
	}

	public class RequestManager
	{
		public RequestBuilder Load(string model) => new RequestBuilder(model);
	}

	public class RequestBuilder
	{
		static readonly HttpClient http = new HttpClient();
		readonly string model;
		IRequestListener listener;

		internal RequestBuilder(string model)
		{
			this.model = model;
		}

		public RequestBuilder Listener(IRequestListener listener)
		{
			this.listener = listener;
			return this;
		}

		// Downloads and decodes off the UI thread, then answers on it.
		public void Into(ImageView view)
		{
			var target = new ImageViewTarget(view);
			var javaModel = new Java.Lang.String(model);
			// Each call downloads afresh with no cache and does not cancel an earlier request for
			// the same ImageView, so a slower earlier download can land last; Glide caches and
			// clears the view's previous request.
			Task.Run(async () =>
			{
				Bitmap bitmap = null;
				string error = null;
				try
				{
					var bytes = await http.GetByteArrayAsync(model);
					bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
					if (bitmap == null)
						error = "Failed to decode " + model;
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
				Android.App.Application.SynchronizationContext.Post(_ =>
				{
					if (bitmap == null)
						listener?.OnLoadFailed(new GlideException(error), javaModel, target, true);
					else if (listener == null || !listener.OnResourceReady(bitmap, javaModel, target, DataSource.Remote, true))
						view.SetImageBitmap(bitmap);
				}, null);
			});
		}
	}
}

namespace Com.Bumptech.Glide.Load
{
	public enum DataSource { Remote }
}

namespace Com.Bumptech.Glide.Load.Engine
{
	public class GlideException : Exception
	{
		public GlideException(string message) : base(message)
		{
		}
	}
}

namespace Com.Bumptech.Glide.Request
{
	public interface IRequestListener
	{
		bool OnLoadFailed(GlideException p0, Java.Lang.Object p1, ITarget p2, bool p3);
		bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, ITarget p2, DataSource p3, bool p4);
	}
}

namespace Com.Bumptech.Glide.Request.Target
{
	public interface ITarget
	{
	}

	public class ImageViewTarget : ITarget
	{
		public ImageViewTarget(ImageView view)
		{
			View = view;
		}

		public View View { get; }
	}
}
