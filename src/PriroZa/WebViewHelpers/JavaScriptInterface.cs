using Android.App;
using Android.Webkit;
using System;

namespace PriroZa.WebViewHelpers
{
    public class JavaScriptInterface : Java.Lang.Object
    {
        private Activity context;
        private Action<string, string, string, string> onVkMusicDownload; // thumbUrl, title, mp3Url, mp3DurationText

        /** Instantiate the interface and set the context */
        public JavaScriptInterface(Activity context, Action<string, string, string, string> onVkMusicDownload)
        {
            this.context = context;
            this.onVkMusicDownload = onVkMusicDownload;
        }

        /**
         * Pass a music track from the web page to the download handler
         */
        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export]
        public void downloadVKMusicMp3(Java.Lang.String thumbUrl, Java.Lang.String title, Java.Lang.String mp3Link, Java.Lang.String mp3DurationText)
        {
            // Bridge calls arrive on a WebView background thread, so the handler is moved to the
            // UI thread.
            context.RunOnUiThread(() =>
            {
                onVkMusicDownload(thumbUrl.ToString(), title.ToString(), mp3Link.ToString(), mp3DurationText.ToString());
            });
        }
    }
}
