/*
 * Offers the user an update described by the server sync data: OnCreate fills in the version text,
 * description and what's-new list, and the download button decides what follows. An empty link
 * closes the screen, a link without .apk opens in a browser, and an .apk link is downloaded into
 * the public Downloads folder on a background task that posts progress to the UI thread. On
 * success the download is recorded and the package installer launched. An existing file for this
 * version starts the download step without a tap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.Remote;
using Environment = Android.OS.Environment;

namespace PriroZa
{
    [Activity(MainLauncher = false, Label = "NordeVia")]
    public class NewVersionActivity : Activity
    {
        static readonly string TAG = "PriroZa.NewVersionActivity";

        List<string> newInVersionItems;
        AppServerSyncData.NewVersionData newVersionData;
        /// <summary>
        /// Written by the background task and read by both the download loop and RemoteFile's
        /// cancel callback.
        /// </summary>
        bool downloadIsCanceled;
        string apkLocalPath;

        ProgressBar progress;
        TextView loadedLabel;

        public static string DownloadsPath => System.IO.Path.Combine(
            Environment.ExternalStorageDirectory.AbsolutePath, Environment.DirectoryDownloads);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.NewVersionDialog);

            newVersionData = AppSettingsManager.AppServerSyncData.NewVersion;
            // The file name carries the version code, e.g. code 42 gives gv_setup_v42.apk, so
            // files of different versions do not collide.
            apkLocalPath = System.IO.Path.Combine(DownloadsPath, $"gv_setup_v{newVersionData.VersionCode}.apk");
            progress = FindViewById<ProgressBar>(Resource.Id.progress);
            loadedLabel = FindViewById<TextView>(Resource.Id.LoadedLabel);
            FindViewById<View>(Resource.Id.ProgressLayout).Visibility = ViewStates.Gone;

            newInVersionItems = new List<string>();

            foreach (var item in newVersionData.WhatsNew)
                newInVersionItems.Add(item);

            var list = FindViewById<ListView>(Resource.Id.WhatsNewList);
            var adapter = new ArrayAdapter<string>(this, Resource.Layout.WhatsNewListItem, newInVersionItems);
            list.Adapter = adapter;

            FindViewById<TextView>(Resource.Id.VersionText).Text = AppSettingsManager.AppServerSyncData.NewVersion.VersionText;
            FindViewById<TextView>(Resource.Id.DescriptionLabel).Text = AppSettingsManager.AppServerSyncData.NewVersion.Description;
            FindViewById<Button>(Resource.Id.downloadButton).Click += YesButton;

            // Skips the tap; the download step then decides whether the existing file can be
            // reused.
            if (File.Exists(apkLocalPath))
            {
                YesButton(null, null);
                return;
            }
        }
        
        void YesButton(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(newVersionData.Link))
            {
                Finish();
                return;
            }

            if (!newVersionData.Link.Contains(".apk"))
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(newVersionData.Link));
                intent.AddFlags(ActivityFlags.NewTask);
                // Tries one specific browser package first; if it is missing, the catch clears the
                // package so the system picks any handler for the link.
                intent.SetPackage("com.android.chrome");

                try
                {
                    StartActivity(intent);
                }
                catch (ActivityNotFoundException)
                {
                    intent.SetPackage(null);
                    this.StartActivity(intent);
                }

                Finish();
                return;
            }

            // Replaces the buttons with the progress bar, so the download cannot be started twice.
            FindViewById<View>(Resource.Id.cancelButton).Visibility = ViewStates.Gone;
            FindViewById<View>(Resource.Id.downloadButton).Visibility = ViewStates.Gone;
            FindViewById<View>(Resource.Id.ProgressLayout).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.DescriptionLabel).Visibility = ViewStates.Gone;

            DownloadVersionAsync();
        }

        private void DownloadVersionAsync()
        {
            // Created cold and started at the end of this method; the body runs on a thread-pool
            // thread, so each view change goes through RunOnUiThread.
            var task = new Task(() =>
            {
                bool ok = false;
                long fileSize = 0;
                // A recorded download of the same version code whose file still exists with the
                // recorded total length is reused: ok is set and the cancel flag raised, so the
                // loop below never runs.
                if (AppSettingsManager.LastDownloadedInstaller != null
                    && AppSettingsManager.LastDownloadedInstaller.VersionCode == newVersionData.VersionCode
                    && File.Exists(AppSettingsManager.LastDownloadedInstaller.FilePath))
                {
                    if (new FileInfo(AppSettingsManager.LastDownloadedInstaller.FilePath).Length ==
                        AppSettingsManager.LastDownloadedInstaller.TotalSize)
                    {
                        ok = true;
                        downloadIsCanceled = true;
                        fileSize = AppSettingsManager.LastDownloadedInstaller.TotalSize;
                    }
                }

                // Each pass makes one Download call and breaks whatever its result. An exception
                // raises the cancel flag, so after the one-second pause the loop ends with ok
                // still false.
                while (!downloadIsCanceled)
                {
                    try
                    {
                        var rf = new RemoteFile(
                            Common.NordeVia.Consts.BackendUserAgent,
                            newVersionData.Link, apkLocalPath, (c, t) =>
                            {
                                // Called off the UI thread with current and total bytes; the total
                                // is kept for the install record. For example, 2,500,000 of
                                // 10,000,000 bytes shows 25%.
                                fileSize = t;
                                this.RunOnUiThread(() =>
                                {
                                    progress.Max = (int)fileSize;
                                    progress.Progress = (int)c;
                                    var percents = (int)((float)c / t * 100);
                                    loadedLabel.Text = $"{this.GetString(Resource.String.download_speed)} {percents}%";
                                });
                            }, () => downloadIsCanceled, 0, 0);

                        string error = "";
                        ok = rf.Download(ref error);
                    }
                    catch (Exception ex)
                    {
                        Android.Util.Log.Error(TAG, "Failed to download apk: " + ex.Message);
                        downloadIsCanceled = true;
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }

                    break;
                }

                this.RunOnUiThread(() =>
                {
                    // The record lets a later attempt reuse this file; FinishAffinity then closes
                    // this activity together with those below it in the task that share its
                    // affinity.
                    if (ok)
                    {
                        AppSettingsManager.LastDownloadedInstaller = new AppSettings.DownloadedInstallInfo()
                        {
                            VersionCode = newVersionData.VersionCode,
                            FilePath = apkLocalPath,
                            TotalSize = fileSize
                        };

                        Install();
                        FinishAffinity();
                    }
                    else
                    {
                        // The next start offers the new version again.
                        Toast.MakeText(this, GetString(Resource.String.fail_reason_message_default), ToastLength.Short).Show();
                        Finish();
                    }
                });
            });

            task.Start();
        }

        /// <summary>
        /// A view intent with the APK MIME type hands the file to the system package installer.
        /// </summary>
        private void Install()
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(apkLocalPath)),
                "application/vnd.android.package-archive");
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent);
        }

        /// <summary>
        /// Left empty, so the back button does nothing and the screen closes only through the paths
        /// above.
        /// </summary>
        public override void OnBackPressed()
        {
        }

    }
}
