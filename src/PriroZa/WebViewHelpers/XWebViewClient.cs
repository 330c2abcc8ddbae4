/*
 * Routes a WebView's page events to three callbacks passed in at construction, and leaves each
 * URL-loading decision to the HandleShouldOverrideUrl delegate. Each page start also feeds a
 * URL-change callback that gets both the previous and the new URL. The previous URL is kept in
 * this instance, so the comparison covers every page this client has seen.
 */
using Android.Graphics;
using Android.Webkit;
using System;

namespace PriroZa.WebViewHelpers
{
    /// <summary>
    /// Hands the page events to the browser's callbacks.
    /// </summary>
    class XWebViewClient : WebViewClient
    {
        string prevUrl;
        Action<string, string> onUrlChanged;
        Action<WebView, string> onPageStarted;
        Action<WebView, string> onPageFinished;

        /// <summary>
        /// True keeps the URL out of the WebView.
        /// </summary>
        public Func<string, bool> HandleShouldOverrideUrl { get; set; }

        public XWebViewClient(Action<string, string> onUrlChanged, Action<WebView, string> onPageStarted, Action<WebView, string> onPageFinished)
        {
            this.onUrlChanged = onUrlChanged;
            this.onPageStarted = onPageStarted;
            this.onPageFinished = onPageFinished;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // HandleShouldOverrideUrl is called with no null check, so it has to be assigned
            // before the WebView first navigates.
            return HandleShouldOverrideUrl(url);
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // Starting the same URL again, as on a reload, skips onUrlChanged. The first page ever
            // started reports (null, url), because prevUrl starts out null.
            if (url != prevUrl)
            {
                onUrlChanged(prevUrl, url);
                prevUrl = url;
            }
            onPageStarted(view, url);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            onPageFinished(view, url);
        }
    }
}
