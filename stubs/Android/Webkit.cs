// Stand-in for Android.Webkit (Mono.Android): a WebView that reads the page over HTTP for its title and calls its client; no script runs.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method)]
	public class JavascriptInterfaceAttribute : Attribute
	{
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool MediaPlaybackRequiresUserGesture { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 9; Phone Build/PQ3A.190801.002; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/74.0.3729.136 Mobile Safari/537.36";

		/// <summary>
		/// Zoom support is not kept, unlike Android's WebSettings, which stores it and reports it
		/// back.
		/// </summary>
		public void SetSupportZoom(bool support)
		{
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
		{
		}

		public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload)
		{
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
	}

	public class WebView : ViewGroup
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
		WebViewClient client = new WebViewClient();
		internal readonly Dictionary<string, Java.Lang.Object> scripts = new Dictionary<string, Java.Lang.Object>();
		string title;
		int generation;

		public WebView(Context context) : base(context)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }

		public void SetWebViewClient(WebViewClient client) => this.client = client;

		/// <summary>
		/// The object can be reached by name at once, whereas Android exposes it to a page only
		/// from that page's next load.
		/// </summary>
		public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => scripts[interfaceName] = obj;

		/// <summary>
		/// The load goes on in the background: started, then the page is read, then finished, each on the UI thread.
		/// </summary>
		public void LoadUrl(string url)
		{
			var g = ++generation;
			Url = url;
			title = "loading";
			Host.Post(() =>
			{
				if (g != generation)
					return;
				client.OnPageStarted(this, url, null);
				client.DoUpdateVisitedHistory(this, url, false);
				Task.Run(async () =>
				{
					string text;
					try
					{
						using var request = new HttpRequestMessage(HttpMethod.Get, url);
						request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
						using var response = await http.SendAsync(request);
						var html = await response.Content.ReadAsStringAsync();
						var m = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
						text = $"HTTP {(int)response.StatusCode}" + (m.Success ? " \"" + m.Groups[1].Value.Trim() + "\"" : "");
					}
					catch (Exception e)
					{
						text = "error: " + (e.InnerException ?? e).Message;
					}
					Host.Post(() =>
					{
						if (g != generation)
							return;
						title = text;
						client.OnPageFinished(this, url);
					});
				});
			});
		}

		/// <summary>
		/// The user follows a link on the page.
		/// </summary>
		internal void Follow(string url)
		{
			if (!client.ShouldOverrideUrlLoading(this, url))
				LoadUrl(url);
		}

		internal override string Describe() => Url + " " + title;
	}
}
