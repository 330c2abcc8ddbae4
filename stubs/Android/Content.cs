// Stand-in for Android.Content (Mono.Android): contexts, intents, the package manager and resources.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string ConnectivityService = "connectivity";
		public const string PowerService = "power";

		public Resources Resources => Resources.Instance;
		public PackageManager PackageManager => PackageManager.Instance;
		public string PackageName => AppRes.Package;
		public ContentResolver ContentResolver => ContentResolver.Instance;

		public string GetString(int resId) => Resources.GetString(resId);

		public Java.Lang.Object GetSystemService(string name) => name switch
		{
			NotificationService => NotificationManager.Instance,
			ConnectivityService => new Android.Net.ConnectivityManager(),
			PowerService => new PowerManager(),
			_ => null
		};

		public void StartActivity(Intent intent) => Host.Start(this, intent, -1);

		/// <summary>
		/// Any intent goes to Host.StartService and an empty ComponentName comes back, whereas
		/// Android returns the started service's name, or null when no service matches.
		/// </summary>
		public ComponentName StartService(Intent intent)
		{
			Host.StartService(intent);
			return new ComponentName();
		}

		public ComponentName StartForegroundService(Intent intent) => StartService(intent);
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
	}

	public class ComponentName : Java.Lang.Object
	{
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		ReorderToFront = 131072,
		ClearTop = 67108864,
		NewTask = 268435456
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string CategoryDefault = "android.intent.category.DEFAULT";

		internal System.Type Component;
		Intent chooserTarget;
		string chooserTitle;

		public Intent(string action, Android.Net.Uri uri = null)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, System.Type type)
		{
			Component = type;
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public string Package { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Bundle Extras { get; private set; }

		public Intent PutExtra(string name, string value)
		{
			(Extras ??= new Bundle()).PutString(name, value);
			return this;
		}

		public string GetStringExtra(string name) => Extras?.GetString(name);

		public int GetIntExtra(string name, int defaultValue) => Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			Type = type;
			return this;
		}

		public Intent SetPackage(string packageName)
		{
			Package = packageName;
			return this;
		}

		public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser) { chooserTarget = target, chooserTitle = title };

		/// <summary>
		/// No package is queried here: an explicit component always resolves, and an implicit
		/// intent resolves only if Host.SystemCanOpen accepts it.
		/// </summary>
		public ComponentName ResolveActivity(PackageManager pm) => Component != null || Host.SystemCanOpen(this) ? new ComponentName() : null;

		public override string ToString() => chooserTarget != null
			? $"chooser \"{chooserTitle}\" for {chooserTarget}"
			: $"{Action?.Substring(Action.LastIndexOf('.') + 1)} {Data}{(Type != null ? " (" + Type + ")" : "")}{(Component != null ? " " + Component.Name : "")}";
	}

	public interface IDialogInterface
	{
	}

	public interface IDialogInterfaceOnDismissListener
	{
		void OnDismiss(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		/// <summary>
		/// The which argument is dropped, so these args carry no button index; Android's
		/// DialogClickEventArgs exposes it as Which.
		/// </summary>
		public DialogClickEventArgs(int which)
		{
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024
	}

	public enum LaunchMode
	{
		SingleTask = 2
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		/// <summary>
		/// Only this app is known; its versions come from AndroidManifest.xml.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName == AppRes.Package
			? new PackageInfo { VersionCode = int.Parse(AppRes.ManifestValue("versionCode")) }
			: throw new NameNotFoundException(packageName);

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}
}

namespace Android.Content.Res
{
	public enum Orientation
	{
		Portrait = 1,
		Landscape = 2
	}

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	/// <summary>
	/// The app's resources on a fixed 1080x1920 portrait phone.
	/// </summary>
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { WidthPixels = Host.Width, HeightPixels = Host.Height };
		/// <summary>
		/// Each call gives a new Configuration that is always Portrait, unlike Android, which
		/// reports the current orientation.
		/// </summary>
		public Configuration Configuration => new Configuration();

		public string GetString(int id) => AppRes.String(id);

		public class Theme : Java.Lang.Object
		{
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}
