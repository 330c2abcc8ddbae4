/*
 * Maps each download outcome to a fixed event name and its string parameters. LogAsync then packs
 * them into a Bundle and logs the event on a thread-pool task that callers may await.
 */
using System.Threading.Tasks;
using Android.OS;
using Firebase.Analytics;

namespace PriroZa.Helpers
{
	/// <summary>
	/// Sends the download events to Firebase Analytics off the calling thread.
	/// </summary>
	static class AnalyticsLogger
	{
		public static Task LogDownloadOKAsync(FirebaseAnalytics analytics, string host, string container, string resolution, string url) =>
			LogAsync(analytics, "download_ok", "host", host, "container", container, "resolution", resolution, "url", url);

		public static Task LogDownloadFailedAsync(FirebaseAnalytics analytics, string host, string container, string resolution, string url, string error) =>
			LogAsync(analytics, "download_failed", "host", host, "container", container, "resolution", resolution, "url", url, "error", error);

		public static Task LogNoDiskSpaceForDownloadAsync(FirebaseAnalytics analytics, string error) =>
			LogAsync(analytics, "download_no_disk_space", "error", error);

		public static Task LogDownloadFatalAsync(FirebaseAnalytics analytics, string error) =>
			LogAsync(analytics, "download_fatal", "error", error);

		static Task LogAsync(FirebaseAnalytics analytics, string name, params string[] keysAndValues)
		{
			return Task.Run(() =>
			{
				var bundle = new Bundle();
				// keysAndValues alternates key and value, e.g. "host", host, "url", url. An odd
				// count makes the last key read past the end and faults the returned task.
				for (int i = 0; i < keysAndValues.Length; i += 2)
				{
					bundle.PutString(keysAndValues[i], keysAndValues[i + 1]);
				}
				analytics.LogEvent(name, bundle);
			});
		}
	}
}
