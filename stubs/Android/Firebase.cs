// Stand-in for Firebase Analytics (Xamarin.Firebase.Analytics): each event and its values go to the log.
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Firebase.Analytics
{
	public class FirebaseAnalytics
	{
		static readonly string TAG = "FirebaseAnalytics";
		static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

		public static FirebaseAnalytics GetInstance(Context context) => instance;

		public void LogEvent(string name, Bundle parameters)
		{
			Log.Info(TAG, name + ": " + string.Join(", ", parameters.KeySet().Select(k => k + "=" + parameters.Get(k))));
		}
	}
}
