// Stand-in for Android.OS, .Net, .Util, .Runtime, .Provider and .Media (Mono.Android): device state from the Host's switches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void PutString(string key, string value) => values[key] = value;

		public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

		public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

		public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

		public ICollection<string> KeySet() => values.Keys;
	}

	public enum BuildVersionCodes
	{
		P = 28
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Always reports API level 28 here; on Android it is the device's own level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}

	public static class Environment
	{
		public static string DirectoryDownloads => "Download";

		/// <summary>
		/// $HOME/sdcard with its standard Download folder, made on first use.
		/// </summary>
		public static Java.IO.File ExternalStorageDirectory =>
			new Java.IO.File(Directory.CreateDirectory(Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? ".", "sdcard", DirectoryDownloads)).Parent.FullName);
	}

	public class PowerManager : Java.Lang.Object
	{
		public bool IsDeviceIdleMode => Host.Idle;
	}

	public interface IBinder
	{
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string value;

		Uri(string value)
		{
			this.value = value;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

		public override string ToString() => value;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		/// <summary>
		/// Always true here; Android's NetworkInfo reports the actual connection state.
		/// </summary>
		public bool IsConnected => true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>
		/// Null while the device's network is off.
		/// </summary>
		public NetworkInfo ActiveNetworkInfo => Host.Network ? new NetworkInfo() : null;
	}
}

namespace Android.Util
{
	/// <summary>
	/// Logcat: lines go to standard error.
	/// </summary>
	public static class Log
	{
		static void Write(char level, string tag, string msg) => Console.Error.WriteLine($"{level}/{tag}: {msg}");

		public static void Debug(string tag, string msg) => Write('D', tag, msg);
		public static void Info(string tag, string msg) => Write('I', tag, msg);
		public static void Error(string tag, string msg) => Write('E', tag, msg);
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>
			/// The device's id: one per $HOME.
			/// </summary>
			public static string GetString(ContentResolver resolver, string name) => name == AndroidId
				? Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.GetEnvironmentVariable("HOME") ?? ""))).Substring(0, 16).ToLowerInvariant()
				: null;
		}
	}
}

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		public class ErrorEventArgs : EventArgs
		{
		}
	}
}
