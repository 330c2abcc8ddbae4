/*
 * Wraps an Android WebView as a browser with a separate back history for each site section (VK
 * video, VK music, YouTube, GlazTV). The constructor configures the WebView and installs an
 * XWebViewClient. Each URL change from that client is pushed onto whichever stack is active and
 * then forwarded to onUrlChanged. The Open* methods choose the active stack and load its top
 * entry, and GoBack pops from it. historyStack is assigned only in OpenUrlsStack, so one of the
 * Open* methods has to run before URL changes arrive or GoBack is called.
 */
using Android.App;
using Android.Views;
using Android.Webkit;
using model;
using System;
using System.Collections.Generic;

namespace PriroZa.WebViewHelpers
{
    class GvBrowser
    {
        XWebViewClient webViewClient;
        WebView webView;
        Stack<string> historyStack;
        enum BrowserSources
        {
            No,
            Youtube,
            VkVideo,
            VkMusic,
            GlazTV
        }
        BrowserSources activeSource;

        Action<string, string> onUrlChanged;
        Action<WebView, string> onLoadPageStarted;
        Action<WebView, string> onLoadPageFinished;
        Func<string, bool> onShouldOverrideUrl;
        Action<string, string, string, string> onVkMusicDownload;

        public string CurrentUrl
        {
            get
            {
                return webView.Url;
            }
        }

        public string CurrentDomain {
            get
            {
                var uri = new Uri(CurrentUrl);
                return uri.Host;
            }
        }

        // Последний посещенный URL в разных разделах сайтов
        Stack<string> vkVideoHistoryStack = new Stack<string>();
        Stack<string> vkMusicHistoryStack = new Stack<string>();
        Stack<string> youtubeHistoryStack = new Stack<string>();

        public GvBrowser(Activity context, WebView webView, Action<string, string> onUrlChanged, Action<WebView, string> onLoadPageStarted, Action<WebView, string> onLoadPageFinished, Func <string, bool> onShouldOverrideUrl, Action<string, string, string, string> onVkMusicDownload)
        {
            this.webView = webView;
            this.onUrlChanged = onUrlChanged;
            this.onLoadPageStarted = onLoadPageStarted;
            this.onLoadPageFinished = onLoadPageFinished;
            this.onShouldOverrideUrl = onShouldOverrideUrl;
            this.onVkMusicDownload = onVkMusicDownload;

            var ws = webView.Settings;

            ws.JavaScriptEnabled = true;

            ws.MediaPlaybackRequiresUserGesture = true;

            // Позволяем использовать zoom
            ws.SetSupportZoom(true);
            ws.BuiltInZoomControls = true;

            webView.Settings.AllowUniversalAccessFromFileURLs = false;

            // The page-started callback passed here is empty; start notifications come from
            // OpenUrlsStack instead.
            webViewClient = new XWebViewClient((_prevUrl, url) =>
            {
                historyStack.Push(url);
                onUrlChanged(_prevUrl, url);
            }, (_, __) =>
            {
            }, onLoadPageFinished);
            webViewClient.HandleShouldOverrideUrl = url => onShouldOverrideUrl(url);
            webView.SetWebViewClient(webViewClient);
            // Page scripts can call JavaScriptInterface methods through the global name
            // "JSInterface".
            webView.AddJavascriptInterface(new JavaScriptInterface(context, onVkMusicDownload), "JSInterface");

            // Publishes this WebView's user agent to the shared constants for use by other code.
            Common.NordeVia.Consts.BrowserUserAgent = webView.Settings.UserAgentString;
        }

        internal void LoadUrl(string sharedUrl)
        {
            var youtubeUrl = new YoutubeVideoURL(sharedUrl);
            var vkUrl = new VKVideoURL(sharedUrl);

            // Only YouTube or VK video links are loaded; any other URL is ignored.
            if (youtubeUrl.Valid || vkUrl.Valid)
                webView.LoadUrl(sharedUrl);
        }

        internal bool GoBack()
        {
            // The top entry is the current page, so it is discarded and the one below is loaded;
            // that load pushes it back through the URL callback. For example, [a, b, c] becomes
            // [a, b] while b loads.
            if (historyStack.Count > 1)
            {
                historyStack.Pop();
                webView.LoadUrl(historyStack.Pop());
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OpenUrlsStack(BrowserSources source, Stack<string> stack, string mainUrl, bool needReload = false)
        {
            // Reopening the same section keeps the current page unless needReload is set.
            if (activeSource == source && !needReload) return;
            activeSource = source;

            historyStack = stack;
            // An empty stack is seeded with the section's start page.
            if (historyStack.Count < 1) historyStack.Push(mainUrl);

            // The entry is popped rather than peeked because loading it pushes it again through
            // the URL callback.
            var url = historyStack.Pop();
            onLoadPageStarted(webView, url);
            webView.LoadUrl(url);
        }

        internal void OpenVKVideoUrlsStack()
        {
            OpenUrlsStack(BrowserSources.VkVideo, vkVideoHistoryStack, "https://m.vk.com/video");
        }

        internal void OpenVKMusicUrlsStack()
        {
            // Clearing the stack and forcing a reload makes VK music always start from the audio
            // page.
            vkMusicHistoryStack.Clear();
            OpenUrlsStack(BrowserSources.VkMusic, vkMusicHistoryStack, "https://m.vk.com/audio", true);
        }

        internal void OpenYoutubeUrlsStack()
        {
            OpenUrlsStack(BrowserSources.Youtube, youtubeHistoryStack, "https://m.youtube.com/");
        }

        internal void OpenGlazTV()
        {
            // A new stack on each call means GlazTV keeps no history between visits.
            OpenUrlsStack(BrowserSources.GlazTV, new Stack<string>(), "http://m.glaz.tv/gv.html");
        }

        internal void LoadSearchPattern(string text)
        {
            // Text that is already a video or search URL is loaded as is. Other text is escaped
            // into the YouTube search pattern while YouTube is active, and into the VK pattern for
            // every other source.
            if (new YoutubeVideoURL(text).Valid 
                || new VKVideoURL(text).Valid 
                || new VKVideoSearchUrl(text).Valid 
                || new YoutubeVideoSearchUrl(text).Valid)
                webView.LoadUrl(text);
            else
                webView.LoadUrl(activeSource == BrowserSources.Youtube ? string.Format(YoutubeVideoSearchUrl.Pattern, Uri.EscapeDataString(text)) : string.Format(VKVideoSearchUrl.Pattern, Uri.EscapeDataString(text)));
        }
    }
}
