/*
 * Runs media downloads in an Android foreground service, with one background thread for each start
 * command that carries a media file uid. Each worker claims its uid in a shared list, so only one
 * worker handles a given file at a time. A worker downloads the main track and, when an audio
 * track URL is set, a separate audio track, then joins the two with FFmpeg into the file's local
 * path. Pause, cancel, lost connection and device idle mode are signalled by private exceptions,
 * which the worker's retry loop turns into waiting, retrying or cleanup. A shared worker counter
 * drives the ongoing progress notification and stops the service when the last worker ends.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Common.NordeVia;
using Common.Remote;
using Firebase.Analytics;
using PriroZa.Helpers;
using PriroZa.Implementation;
using PriroZa.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PriroZa
{
    [Service]
    public class DownloadService : Service
    {
        /// <summary>
        /// This one id is used by the foreground progress notification in RegisterForegroundService
        /// and UpdateNotification, and by the cancel in UnregisterForegroundService, so all three
        /// address the same notification.
        /// </summary>
        int notificationId = 373654351;
        static readonly string TAG = "PriroZa: " + typeof(DownloadService).FullName;
        /// <summary>
        /// Counts running workers. It is changed only through Interlocked: incremented in
        /// OnStartCommand and decremented in WorkerCleanup. Dropping below 1 stops the service.
        /// </summary>
        int workersCounter;
        Notification notification;
        object accessLock = new object();
        /// <summary>
        /// Uids of media files currently claimed by a worker, read and written only under
        /// accessLock.
        /// </summary>
        List<string> runningWorkers = new List<string>();

        /// <summary>
        /// Each finished file takes the next value through Interlocked.Increment, so the first
        /// ready notification gets id 2 and ready notifications don't replace one another.
        /// </summary>
        static int downloadReadyNotificationsStartId = 1;
        /// <summary>
        /// Serializes notification rebuilds coming from several worker threads.
        /// </summary>
        object notificationLock = new object();

        public static void CreateNotificationChannel(Context context)
        {
            // Create the NotificationChannel, but only on API 26+ because
            // the NotificationChannel class is new and not in the support library
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // Registers two channels: one at maximum importance for the ongoing progress
                // notification, and one at default importance for the ready notifications. Both
                // have vibration off and are public on the lock screen.
                string name = context.GetString(Resource.String.notification_channel_name_download);
                NotificationImportance importance = NotificationImportance.Max;
                NotificationChannel channel = new NotificationChannel(Consts.NotificationsChannelDownloadServiceID, name, importance);
                channel.EnableVibration(false);
                channel.LockscreenVisibility = NotificationVisibility.Public;
                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);

                name = context.GetString(Resource.String.notification_channel_name_download_ready);
                importance = NotificationImportance.Default;
                channel = new NotificationChannel(Consts.NotificationsChannelDownloadReadyID, name, importance);
                channel.EnableVibration(false);

                channel.LockscreenVisibility = NotificationVisibility.Public;
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        public static void Start(Context ctx, string uid)
        {
            var i = new Intent(ctx, typeof(DownloadService));
            // OnStartCommand reads the uid back from this "Uid" extra and ignores a command
            // without it.
            i.PutExtra("Uid", uid);

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // A service started this way on API 26+ must call StartForeground soon after;
                // RegisterForegroundService does that on the first counted command.
                ctx.StartForegroundService(i);
            }
            else
            {
                ctx.StartService(i);
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            Log.Debug(TAG, "OnCreate: the service is initializing.");

            // Resetting the flag makes the first counted command of this instance post the
            // foreground notification.
            initialized = false;
        }

        /// <summary>
        /// Every path returns Sticky. A restart delivers a null intent, which is ignored and not
        /// counted, as only a command that runs a worker is.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent == null)
            {
                return StartCommandResult.Sticky;
            }

            if (intent.Extras == null)
            {
                return StartCommandResult.Sticky;
            }

            string mediaFileUid = intent.Extras.GetString("Uid");
            if (string.IsNullOrEmpty(mediaFileUid))
            {
                return StartCommandResult.Sticky;
            }

            // Incremented before the worker starts, so the notification text built inside the
            // worker already counts it. Each way a worker ends runs WorkerCleanup once, which
            // decrements it again.
            Interlocked.Increment(ref workersCounter);
            Log.Debug(TAG, string.Format("OnStartCommand: The service is starting. workersCounter={0}", workersCounter));
            Log.Debug(TAG, string.Format("OnStartCommand: {0} notificationId = {1}", mediaFileUid, notificationId));

            // Posts the generic notification only once per instance; later commands rely on
            // UpdateNotification to show the count.
            RegisterForegroundService();
            RunWorker(startId, mediaFileUid);
            return StartCommandResult.Sticky;
        }

        void RunWorker(int startedId, string mediaFileUid)
        {
            // The whole download runs on its own thread, so OnStartCommand returns at once. The
            // outer catch logs failures that happen before the retry loop, such as a missing media
            // list or file, to analytics, and then cleanup and a notification refresh still run.
            Thread workerThread = new Thread(() =>
            {
                try
                {
                    // Set only after a join fails because of idle mode. From then on, each pass
                    // skips the connection wait and the downloads, and retries only the join with
                    // the track paths kept from before.
                    var internetConnectionBroken = false;

                    AndroidMediaFiles mediaFiles = DownloadsActivity.MediaFiles;
                    if (mediaFiles == null)
                    {
                        Log.Error(TAG, "RunWorker: MediaFiles == null");
                        throw new Exception("RunWorker: MediaFiles == null");
                    }

                    // The check and the registration of the uid happen under one lock, so only one
                    // worker per media file gets past here. Gives up after about 30 s if another
                    // worker still holds the uid, which stays with that worker.
                    if (!WaitForWorkerWithSameMediaFileFinished(mediaFileUid))
                    {
                        // Returning here skips the cleanup at the end of the thread, so this call
                        // is the only decrement of the counter for this worker.
                        WorkerCleanup(startedId, null);
                        return;
                    }

                    Log.Debug(TAG, $"{startedId}:{mediaFileUid}: Started download");

                    IMediaFile mf = mediaFiles.GetByUid(mediaFileUid);
                    if (mf == null)
                    {
                        Log.Error(TAG, "RunWorker: media file with id " + mediaFileUid + " == null");
                        throw new Exception("RunWorker: media file with id " + mediaFileUid + " == null");
                    }

                    lock (notificationLock)
                    {
                        // The text reflects workersCounter, which already includes this worker.
                        UpdateNotification();
                    }

                    var videoPath = "";
                    var audioPath = "";

                    while (true)
                    {
                        try
                        {
                            // Reset on every pass so the catch blocks delete only files named
                            // during this attempt; a join that idle mode broke keeps its tracks
                            // for the next pass.
                            if (!internetConnectionBroken)
                            {
                                videoPath = "";
                                audioPath = "";
                            }
                            
                            // Polls every 2 s until the device is online, so a download started
                            // offline waits instead of failing.
                            while (!new InternetConnection(this).IsConnected)
                            {
                                if (internetConnectionBroken)
                                {
                                    break;
                                }

                                Thread.Sleep(2000);
                            }
                            
                            // Waits in 10 s steps for idle mode to end before retrying the pending
                            // join.
                            while (internetConnectionBroken && new DeviceHelper(this).IsIdleMode)
                            {
                                Thread.Sleep(10000);
                            }

                            // A file put into waiting by an earlier broken connection or idle mode
                            // is switched back to started before the next attempt.
                            if ((mf as IDownloadable).Waiting)
                            {
                                (mf as IDownloadable).Start();
                            }

                            if (!internetConnectionBroken)
                            {
                                // With an audio track URL, the main track goes to a temporary
                                // ".bak" path and the join writes the final file. Without one, the
                                // main track is written straight to the local path and audioPath
                                // is null, which skips the join.
                                videoPath = DownloadMainTrack(startedId, mf, !string.IsNullOrEmpty(mf.AudioTrackURL));
                                audioPath = DownloadAudioTrack(startedId, mf);

                                // Fix file size to 100% in the case if file size and download size are different due to file headers, chunk length, etc.
                                (mf as IDownloadable).DownloadedBytes = (mf as IDownloadable).TotalBytes;
                            }

                            if (!string.IsNullOrEmpty(audioPath))
                            {
                                // Sets the file's conversion state before the join, whose progress
                                // callback below updates ConversionProgress.
                                mf.SetInConversion();

                                JoinTracks(startedId,
                                    videoPath,
                                    audioPath,
                                    mf.LocalFilePath,
                                    () =>
                                    {
                                        // The join's stop predicate is "no longer in progress", so
                                        // pausing or cancelling the file during conversion ends
                                        // FFmpeg.
                                        return !(mf as IDownloadable).InProgress;
                                    },
                                    delegate (long total, long cur)
                                    {
                                        // total is the media duration and cur the processed time,
                                        // both in whole seconds parsed from FFmpeg output. For
                                        // example, 30 of 120 s gives 25.
                                        mf.ConversionProgress = (long)((float)cur / total * 100);
                                    });

                                // The separate tracks are deleted only after a join that returned
                                // without throwing.
                                SafeDeleteFile(audioPath);
                                SafeDeleteFile(videoPath);
                            }

                            OnDownloadOK(startedId, mf);

                            // The host label is "vk.com" when the original URL parses as a VK
                            // video URL, and "youtube.com" otherwise.
                            AnalyticsLogger.LogDownloadOKAsync(FirebaseAnalytics.GetInstance(this), (new VKVideoURL(mf.OriginalUrl)).Valid ? "vk.com" : "youtube.com", mf.ContainerFormat, mf.VideoResolution, mf.OriginalUrl);

                            ShowFinishMessage(mf);

                            // Leaves the retry loop; every exit other than continue falls through
                            // to the final cleanup.
                            break;
                        }
                        catch (DownloadPausedException)
                        {
                            Log.Debug(TAG, "Download was stopped");
                            // Unlike cancel and failure, a pause deletes none of the files.
                            break;
                        }
                        catch (InternetConnectionIsBrokenException)
                        {
                            Log.Debug(TAG, "InternetConnectionIsBrokenException was stopped");
                            (mf as IDownloadable).Wait();
                            // Retries from the connection wait. The flag is still false, so both
                            // downloads start again.
                            continue;
                        }
                        catch (DeviceIsInIdleModeException)
                        {
                            Log.Debug(TAG, "DeviceIsInIdleModeException is in Idle mode");
                            (mf as IDownloadable).Wait();
                            // The next pass skips the downloads and waits for idle mode to end
                            // before joining again.
                            internetConnectionBroken = true;
                            continue;
                        }
                        catch (DownloadCanceledException)
                        {
                            Log.Debug(TAG, "Download was canceled");
                            // A cancel removes both separate tracks and the final file, then marks
                            // the file failed.
                            SafeDeleteFile(audioPath);
                            SafeDeleteFile(videoPath);
                            SafeDeleteFile(mf.LocalFilePath);
                            (mf as IDownloadable).Fail();
                            Cleanup(mf.Uid);
                            break;
                        }
                        catch (Exception ex)
                        {       
                            Log.Debug(TAG, "Download was failed: " + ex.Message);
                            SafeDeleteFile(audioPath);
                            SafeDeleteFile(videoPath);
                            SafeDeleteFile(mf.LocalFilePath);

                            var download_path = new DownloadPath();
                            var disk_info = new AvailableDiskSize(download_path.Value);

                            // A failure is reported as lack of disk space when free space is below
                            // twice the total size. For example, a 400 MB file with 700 MB free is
                            // reported that way.
                            if (disk_info.ValueBytes < (mf as IDownloadable).TotalBytes * 2)
                            {
                                AnalyticsLogger.LogNoDiskSpaceForDownloadAsync(FirebaseAnalytics.GetInstance(this), ex.Message);
                                (mf as IDownloadable).Fail(GetString(Resource.String.download_error_no_disk_space));
                            }
                            else
                            {
                                AnalyticsLogger.LogDownloadFailedAsync(FirebaseAnalytics.GetInstance(this), (new VKVideoURL(mf.OriginalUrl)).Valid ? "vk.com" : "youtube.com", mf.ContainerFormat, mf.VideoResolution, mf.OriginalUrl, ex.Message);
                                (mf as IDownloadable).Fail();
                            }

                            Cleanup(mf.Uid);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AnalyticsLogger.LogDownloadFatalAsync(FirebaseAnalytics.GetInstance(this), ex.Message);
                }

                WorkerCleanup(startedId, mediaFileUid);

                lock (notificationLock)
                {
                    UpdateNotification();
                }
            });

            workerThread.Start();
        }

        private void SafeDeleteFile(string path)
        {
            // Ignores an empty path, a missing file and any delete error. This lets the catch
            // blocks pass paths that were never set or were already removed.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch
            {
            }
        }

        private void ShowFinishMessage(IMediaFile mf)
        {
            // Posts only when the file reports finished. Tapping the notification opens
            // DownloadsActivity.
            if ((mf as IDownloadable).Finished)
            {
                // Get to download ready intent
                var downloadReadyIntent = new Intent(this, typeof(DownloadsActivity));
                downloadReadyIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                var downloadReadyPendingIntent = PendingIntent.GetActivity(this, 0, downloadReadyIntent, 0);

                Notification downloadOkNotification = new NotificationCompat.Builder(this, Consts.NotificationsChannelDownloadReadyID)
                    .SetSmallIcon(Resource.Drawable.ic_notification_file_download)
                    .SetLargeIcon(new Thumbnail(this, mf.ThumbnailUrl, null).BitmapForLargeNotificationIcon)
                    .SetContentTitle(this.Resources.GetString(Resource.String.notification_download_ready_title))
                    .SetContentText(mf.Title)
                    .SetContentIntent(downloadReadyPendingIntent)
                    .SetColor(Color.Rgb(14, 70, 132))
                    .Build();

                // The notification is removed when the user taps it.
                downloadOkNotification.Flags = NotificationFlags.AutoCancel;

                var downloadReadyNotificationId = Interlocked.Increment(ref downloadReadyNotificationsStartId);
                Console.WriteLine($"downloadReadyNotificationsStartId={downloadReadyNotificationId}");
                NotificationManager.FromContext(this).Notify(downloadReadyNotificationId, downloadOkNotification);
            }
        }

        void Download(int startedId, string uid, string url, string filePath, Action<long> progress, Func<bool> needStop, Func<bool> needPause)
        {
            // The stop callback copies needStop and needPause into these locals. After the
            // download task completes, their last sampled values decide which exception is thrown.
            bool stop = false;
            bool pause = false;

            var hasProgress = 0;

            RemoteFileThreaded file = new RemoteFileThreaded(uid, Common.NordeVia.Consts.BrowserUserAgent, url, filePath, (cur, total) =>
            {
                if ((cur % 51200L) < 51200L)
                {
                    // Once any progress arrives this becomes 1. The failure message then starts
                    // with "P1" instead of "P0", which records whether any bytes came in.
                    hasProgress = 1;
                    progress(cur);
                }
            }, () =>
            {
                stop = needStop();
                pause = needPause();

                if (stop || pause)
                {
                    Log.Debug(TAG, $"{startedId}:Request to stop download of {uid} media file.");
                }

                return stop || pause;
            });

            var isOk = file.DownloadAsync();
            // Blocks the worker thread until the download task completes.
            isOk.Wait();
            var result = isOk.Result;

            // The checks run in order: pause, cancel, connection, result. A file that is both
            // paused and stopped is therefore treated as paused, and its partial file is kept.
            if (pause)
            {
                throw new DownloadPausedException();
            }

            if (stop)
            {
                file.Cleanup();
                throw new DownloadCanceledException();
            }

            // Checked before the result, so even a download that reported success is retried when
            // the device is offline at this point.
            if (!(new InternetConnection(this)).IsConnected)
            {
                throw new InternetConnectionIsBrokenException();
            }

            if (!result)
            {
                // Removes the partial file before the failure is thrown, so the worker's catch
                // block deals with a download that is already cleaned up.
                file.Cleanup();
                throw new Exception($"P{hasProgress},{file.Error}");
            }
        }

        private void JoinTracks(int startedId, string videoTrackPath, string audioFilePath, string resultFilePath, Func<bool> needStop, Action<long, long> progress)
        {
            // Returns without doing anything when any of the three paths is empty.
            if (string.IsNullOrEmpty(audioFilePath))
            {
                return;
            }

            if (string.IsNullOrEmpty(resultFilePath))
            {
                return;
            }


            if (string.IsNullOrEmpty(videoTrackPath))
            {
                return;
            }

            bool awaitResult = true;
            Exception awaitError = null;
            
            try
            {
                // Runs the FFmpeg join synchronously. An exception from Wait arrives wrapped in
                // AggregateException, and its message becomes the error text below.
                Task<bool> task = JoinAudioAndVideo(videoTrackPath, audioFilePath, resultFilePath, needStop, progress);
                task.Wait();

                awaitResult = task.Result;
            }
            catch (Exception ex)
            {
                awaitResult = false;
                awaitError = ex;
            }

            if (!awaitResult)
            {
                Log.Debug(TAG, "JoinAudioAndVideo failed");

                // The stop predicate passed in is "not in progress", so a cancel during the join
                // also surfaces here as a pause.
                if (needStop())
                {
                    throw new DownloadPausedException();
                }

                // Idle mode is checked after the stop request, so a pause wins over idle mode.
                if ((new DeviceHelper(this)).IsIdleMode)
                {
                    throw new DeviceIsInIdleModeException();
                }

                var errorText = "Unknown Error";
                if (awaitError != null)
                {
                    errorText = awaitError.Message;
                }
                throw new Exception("JoinTracks: " + errorText);
            }
        }

        private string DownloadAudioTrack(int startedId, IMediaFile mf)
        {
            // Returns null when there is no audio URL, which tells the worker loop to skip the
            // join.
            if (string.IsNullOrEmpty(mf.AudioTrackURL))
            {
                return null;
            }

            string file_path = TempTrackPath(mf, mf.AudioTrackContainerFormat);

            // Captures the main track's byte count once. Audio progress is then added on top, so
            // one progress value covers both downloads.
            var downloadedVideoFileBytes = (mf as IDownloadable).DownloadedBytes;

            Download(startedId, mf.Uid, mf.AudioTrackURL, file_path, (cur) =>
            {
                (mf as IDownloadable).DownloadedBytes = downloadedVideoFileBytes + cur;
            }, () => { return (mf as IDownloadable).Stopped; }, () => { return (mf as IDownloadable).Paused; });

            return file_path;
        }

        private string DownloadMainTrack(int startedId, IMediaFile mf, bool needMediaJoin)
        {
            string file_path = mf.LocalFilePath;

            if(needMediaJoin)
            {
                // When a join is needed, the main track is kept apart under a ".bak" name in the
                // temporary folder.
                file_path = TempTrackPath(mf, "bak");
            }

            Download(startedId, mf.Uid, mf.Url, file_path, (cur) =>
            {
                (mf as IDownloadable).DownloadedBytes = cur;
            }, () => { return (mf as IDownloadable).Stopped; }, () => { return (mf as IDownloadable).Paused; });

            return file_path;
        }

        private static string GetTempPath()
        {
            return new DownloadPath().DefaultPath;
        }

        /// <summary>
        /// A track kept apart until the join: the file's name with the extension added, in the
        /// temporary folder.
        /// </summary>
        internal static string TempTrackPath(IMediaFile mf, string extension)
        {
            // For example, a local path ending in "clip.mp4" with extension "bak" gives
            // "clip.mp4.bak" in the default download folder.
            return Path.Combine(GetTempPath(), (new FileInfo(mf.LocalFilePath)).Name + "." + extension);
        }

        void WorkerCleanup(int startedId, string mediaFileUid)
        {
            // When the last worker ends, StopForeground(true) removes the progress notification
            // and StopSelf ends the service. The uid is released after this check.
            if (Interlocked.Decrement(ref workersCounter) < 1)
            {
                StopForeground(true);
                StopSelf();
            }

            lock (accessLock)
            {
                // Passing null releases nothing, which leaves a uid owned by another worker in
                // place.
                runningWorkers.Remove(mediaFileUid);
            }

            Log.Debug(TAG, $"{startedId}:{mediaFileUid}: Download finished. workersCounter={workersCounter}");
        }

        void OnDownloadOK(int startedId, IMediaFile mf)
        {
            Log.Debug(TAG, $"{startedId}:Media file {mf.Uid} downloaded successfully.");

            (mf as IDownloadable).Finish();
        }

        // Return "false" if we have to stop waiting
        private bool WaitForWorkerWithSameMediaFileFinished(string mediaFileUid)
        {
            // The uid is checked up to 30 times, one second apart.
            int wait_time = 30; // sec;
            bool is_in_worker_collection = true;

            while (true)
            {
                if (wait_time < 1)
                {
                    break;
                }

                lock (accessLock)
                {
                    is_in_worker_collection = runningWorkers.Contains(mediaFileUid);
                    
                    if (!is_in_worker_collection)
                    {
                        runningWorkers.Add(mediaFileUid);
                        break;
                    }
                }

                Thread.Sleep(1000);
                wait_time--;
            }

            // wait_time reaches 0 only when all 30 checks found the uid taken. A claim made on the
            // last check breaks out first, with wait_time at 1.
            if (wait_time < 1)
            {
                return false;
            }

            return true;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means the service can only be started, not bound.
            return null;
        }

        public override void OnDestroy()
        {
            Log.Debug(TAG, "OnDestroy: The service is shutting down.");

            // Resets the flag and cancels the progress notification, so a recreated instance posts
            // it again.
            initialized = false;
            UnregisterForegroundService();

            base.OnDestroy();
        }

        void UpdateNotification()
        {
            // With no running workers, nothing is rebuilt.
            if (workersCounter < 1)
            {
                return;
            }

            string text = "";
            // Chooses the singular or plural string and replaces "{value1}" with the count. For
            // example, 3 workers gives the plural text with "3".
            if (workersCounter == 1)
            {
                text = this.Resources.GetString(Resource.String.label_1_download_pogress).Replace(@"{value1}", workersCounter.ToString());
            }
            else
            {
                text = this.Resources.GetString(Resource.String.label_NN_downloads_progress).Replace(@"{value1}", workersCounter.ToString());
            }

            // Get to downloads intent
            var downloadsIntent = new Intent(this, typeof(DownloadsActivity));
            downloadsIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            var downloadsPendingIntent = PendingIntent.GetActivity(this, 0, downloadsIntent, 0);

            Notification progressNotification = new NotificationCompat.Builder(this, Consts.NotificationsChannelDownloadServiceID)
                .SetSmallIcon(Resource.Drawable.ic_notification_file_download)
                .SetContentTitle(this.Resources.GetString(Resource.String.notification_download_progress_title))
                .SetContentText(text)
                .SetContentIntent(downloadsPendingIntent)
                .SetColor(Color.Rgb(14, 70, 132))
                .SetOngoing(true)
                .Build();

            // Calling StartForeground again with the same id replaces the ongoing notification
            // instead of adding one.
            StartForeground(notificationId, progressNotification);
        }

        void UnregisterForegroundService()
        {
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.Cancel(notificationId);
        }

        bool initialized = false;

        void RegisterForegroundService()
        {
            // Only the first call after OnCreate or OnDestroy posts the notification.
            if (initialized)
            {
                return;
            }

            initialized = true;

            Notification progressNotification = new NotificationCompat.Builder(this, Consts.NotificationsChannelDownloadServiceID)
                .SetSmallIcon(Resource.Drawable.ic_notification_file_download)
                .SetContentTitle(this.Resources.GetString(Resource.String.notification_download_progress_title))
                .SetContentText(this.Resources.GetString(Resource.String.label_downloads_activity_progress_indicator))
                .SetColor(Color.Rgb(14, 70, 132))
                .SetOngoing(true)
                .Build();

            StartForeground(notificationId, progressNotification);
        }

        void StopWorkerWithUid(string uid)
        {
            Log.Debug(TAG, $"StopWorkerWithUid: {uid}: The service started cleanup.");
        }

        void Cleanup(string uid)
        {
            // Only writes a log entry with the uid.
            Log.Debug(TAG, $"Cleanup: {uid}: The service started cleanup.");
        }

        private async Task<bool> JoinAudioAndVideo(string inputVideoFile, string inputAudioFile, string outputFile, Func<bool> isStop, Action<long, long> progressDelegate)
        {
            // Copies the audio and video streams into the output without re-encoding. Each path is
            // quoted so that spaces in file names are allowed.
            string cmd = "-i \"" + inputVideoFile + "\" -i \"" + inputAudioFile + "\" -acodec copy -vcodec copy \"" + outputFile + "\"";

            var audioFileInfo = new FileInfo(inputAudioFile);

            var audioFileLen = (double)(audioFileInfo.Length);

            string output = "";
            var duration = 0;

            var result = await FFMpeg.Xamarin.FFmpegLibrary.Run(this, GetString(Resource.String.title_join_media_progress), cmd, isStop, delegate (string str)
            {
                try
                {
                    // Every line FFmpeg prints is collected, because success is judged from the
                    // whole output at the end.
                    output += str;

                    // The first "Duration:" line sets the total length in seconds. For example,
                    // "Duration: 00:02:05.30," gives 125, with the fraction dropped.
                    if (duration == 0)
                    {
                        // time used to determine the duration of the media file
                        Regex re1 = new Regex(@"Duration: ([0-9]+):([0-9]+):([0-9]+)\..*,", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        Match m1 = re1.Match(str);

                        if (m1.Success)
                        {
                            duration = Convert.ToInt32(m1.Groups[1].Value) * 60 * 60;
                            duration += Convert.ToInt32(m1.Groups[2].Value) * 60;
                            duration += Convert.ToInt32(m1.Groups[3].Value);
                        }
                    }
                    else
                    {
                        var progress_seconds = 0;
                        // Once the duration is known, each "time=" line gives the processed
                        // seconds, reported with the duration as the total.
                        Regex re = new Regex(@"time=([0-9]+):([0-9]+):([0-9]+)\..* b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        Match m = re.Match(str);

                        if (m.Success)
                        {
                            progress_seconds = Convert.ToInt32(m.Groups[1].Value) * 60 * 60;
                            progress_seconds += Convert.ToInt32(m.Groups[2].Value) * 60;
                            progress_seconds += Convert.ToInt32(m.Groups[3].Value);

                            progressDelegate(duration, progress_seconds);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse error is only logged, so the join itself continues.
                    Log.Error(TAG, "JoinAudioAndVideoAsync: " + ex.Message);
                }
            });

            // Success means FFmpeg printed its "muxing overhead" summary; the value returned by
            // Run is not checked.
            return output.Contains(@"muxing overhead");
        }

        /// <summary>
        /// Thrown by Download when the pause check asked to stop, and by JoinTracks when its stop
        /// predicate is true. The worker loop then leaves without deleting files.
        /// </summary>
        class DownloadPausedException : Exception
        {
        }

        /// <summary>
        /// Thrown by Download when the device is offline after the download returns. The worker
        /// loop then puts the file into waiting and retries.
        /// </summary>
        class InternetConnectionIsBrokenException : Exception
        {
        }

        /// <summary>
        /// Thrown only by JoinTracks when a join fails during idle mode. It sends the worker loop
        /// into rejoin-only mode.
        /// </summary>
        class DeviceIsInIdleModeException : Exception
        {
        }

        /// <summary>
        /// Thrown by Download when the stop check asked to stop. The worker loop then deletes all
        /// files and marks the file failed.
        /// </summary>
        class DownloadCanceledException : Exception
        {
        }
    }
}
