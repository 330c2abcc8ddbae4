/*
 * Shows an image advert over the current activity at most once per 60-minute window. ShowAsync
 * loads the saved show time and daily counter into a static cache, and once the window has passed
 * it builds a request URL, fetches a JSON packet naming two images and a click target, downloads
 * the image for the current orientation and hands it to MessageManager anchored on a view. The
 * settings are updated and written back afterwards on every path, and a static flag stops
 * overlapping calls.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.NordeVia;
using Common.Remote;
using PriroZa.Helpers;
using Newtonsoft.Json;
using Environment = System.Environment;
using FileMode = System.IO.FileMode;
using FileNotFoundException = System.IO.FileNotFoundException;

namespace PriroZa
{
    class MyAdvert
    {
        static readonly string TAG = "PriroZa: " + typeof(MyAdvert).FullName;

        /// <summary>
        /// Shared by all instances and filled lazily by LoadSettingsAsync, so the file is read once
        /// per process, while writes follow every show attempt.
        /// </summary>
        static Settings settings = null;
        /// <summary>
        /// False while a ShowAsync call is running; a second call in that time returns at once
        /// instead of waiting.
        /// </summary>
        static bool showFinished = true;
        const int TimeoutMinutes = 60;

        Activity activity;
        string clientId;

        public string MyAdvertFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal), "myadv.json");

        /// <summary>
        /// Persisted state: when the current window started and how many windows have elapsed
        /// today; the counter becomes part of the request URL.
        /// </summary>
        class Settings
        {
            [JsonProperty]
            public DateTime LastShowed { get; set; }
            [JsonProperty]
            public int DailyCounter { get; set; }
        }

        /// <summary>
        /// Shape of the server's JSON reply: a click target and one image URL per orientation.
        /// </summary>
        class DataPacket
        {
            [JsonProperty]
            public string Target { get; set; }
            [JsonProperty]
            public string LandscapeImg { get; set; }
            [JsonProperty]
            public string PortraitImg { get; set; }
        }

        public MyAdvert(Activity context, string clientId)
        {
            activity = context;
            this.clientId = clientId;
        }

        public async void ShowAsync()
        {
            if (!showFinished)
                return;

            showFinished = false;

            try
            {
                await LoadSettingsAsync();
                
                Log.Debug(TAG, $"settings loaded: {settings.LastShowed}, {settings.DailyCounter}");

                // Under TimeoutMinutes since LastShowed, nothing is fetched. For example, last
                // shown at 10:00 and called at 10:30 gives 30 minutes and returns here, while
                // 11:05 gives 65 and continues.
                if (!Timeout())
                    return;
                
                Log.Debug(TAG, "timeout");

                string url = BuildUrl();
                Log.Debug(TAG, "Builded url: " + url);

                var syncInfo = await new JsonObjectRemoteReader<DataPacket>(
                    new HttpGetStringReader(url, Common.NordeVia.Consts.BrowserUserAgent, () => false, false)).ReadAsync();

                string imgUrl = activity.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape 
                    ? syncInfo.LandscapeImg : syncInfo.PortraitImg;

                Log.Debug(TAG, "Ad image url: " + imgUrl);

                var bitmap = await LoadAdBitmapAsync(imgUrl);
                if (bitmap == null)
                {
                    Log.Debug(TAG, "Bitmap load failed");
                    return;
                }
                
                Log.Debug(TAG, "Bitmap loaded");

                // Zero means this activity has no anchor view, so the fetched bitmap is dropped
                // unshown.
                var id = GetResourceForAd();
                if (id == 0)
                    return;

                Log.Debug(TAG, "Showing Ad");
                MessageManager.ShowImageWindow(activity, activity.FindViewById<View>(id), bitmap, syncInfo.Target);
            }
            catch (Exception ex)
            {
                Log.Debug(TAG, "Failed: " + ex.Message);
            }
            finally
            {
                // Runs after early returns and failures too, so an elapsed window is used up even
                // when no ad was displayed.
                SaveSettings();

                showFinished = true;
            }
        }

        /// <summary>
        /// Only MainActivity has an anchor view; every other activity gets 0.
        /// </summary>
        int GetResourceForAd()
        {
            int id = 0;
            if (activity is MainActivity)
                id = Resource.Id.GoToSearchButton;

            return id;
        }

        /// <summary>
        /// Decodes on a thread-pool thread to keep the UI thread free, and turns any exception into
        /// null, which ShowAsync treats as a failed load.
        /// </summary>
        static async Task<Bitmap> LoadAdBitmapAsync(string imgUrl)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return BitmapHelper.CreateBitmapFromUrl(imgUrl);
                }
                catch 
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Any language other than Russian takes the first endpoint; counter 2 and a 1080x1920
        /// screen give a path ending in -2 and size=1080x1920.
        /// </summary>
        string BuildUrl()
        {
            System.Drawing.Size size = GetScreenSize();

            if (!Java.Util.Locale.Default.Language.Equals("ru"))
                return $"http://adserver.example/nordevia-en-test-sync-2-{settings.DailyCounter}?id={clientId}&size={size.Width}x{size.Height}";
            else
                return $"http://adserver.example/nordevia-ru-test-sync-2-{settings.DailyCounter}?id={clientId}&size={size.Width}x{size.Height}";
        }

        System.Drawing.Size GetScreenSize()
        {
            return Screen.GetSize(activity);
        }

        bool DayChanged()
        {
            return DateTime.Now.Date != settings.LastShowed.Date;
        }

        bool Timeout()
        {
            return DateTime.Now.Subtract(settings.LastShowed).TotalMinutes >= TimeoutMinutes;
        }

        /// <summary>
        /// A missing or unreadable file gives defaults whose LastShowed is TimeoutMinutes plus one
        /// minute ago, so the first Timeout check passes.
        /// </summary>
        async Task LoadSettingsAsync()
        {
            if (settings != null)
                return;

            try
            {
                using (var reader = File.OpenText(MyAdvertFilePath))
                {
                    var fileText = await reader.ReadToEndAsync();
                    settings = JsonConvert.DeserializeObject<Settings>(fileText);
                }
            }
            catch
            {
                settings = new Settings();
                settings.LastShowed = DateTime.Now.AddMinutes(-TimeoutMinutes - 1);
                settings.DailyCounter = 0;
            }
        }

        /// <summary>
        /// Resets the counter when LastShowed falls on another calendar day, then, only if the
        /// window has elapsed, counts a new window and restarts it from now. The URL was built
        /// before this, so a new day's first request still carries the previous day's count, e.g.
        /// 5, after which the counter becomes 1. Write errors are only logged.
        /// </summary>
        void SaveSettings()
        {
            try
            {
                if (DayChanged())
                    settings.DailyCounter = 0;

                if (Timeout())
                {
                    settings.DailyCounter++;
                    settings.LastShowed = DateTime.Now;
                }

                var jsonText = JsonConvert.SerializeObject(settings);
                File.WriteAllText(MyAdvertFilePath, jsonText);
                Log.Debug(TAG, $"New settings saved:  {settings.LastShowed}, {settings.DailyCounter}");
            }
            catch (Exception ex)
            {
                Log.Debug(TAG, "Failed SaveSettings: " + ex.Message);
            }
        }
    }
}
