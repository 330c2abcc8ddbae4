// Stand-in for Android.App (Mono.Android): activities, services, dialogs and notifications, run by the Host's one activity stack.
using System;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataMimeType { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		FirstUser = 1
	}

	public class Application : Context
	{
		public static Context Context => Host.App;

		/// <summary>
		/// Posts to the single UI looper thread.
		/// </summary>
		public static SynchronizationContext SynchronizationContext => Host.Looper;
	}

	public class Activity : Context
	{
		internal bool resumed, finishing;
		internal Activity caller;
		internal int requestCode = -1;
		internal Result result = Result.Canceled;
		internal Intent resultData;
		internal View content;
		internal Android.Views.Menu menu;

		public Intent Intent { get; set; }

		public string Title => AppRes.Text(GetType().GetCustomAttributes(typeof(ActivityAttribute), false) is ActivityAttribute[] a && a.Length > 0 && a[0].Label != null
			? a[0].Label : AppRes.ManifestValue("label"));

		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public MenuInflater MenuInflater => new MenuInflater();

		protected internal virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected internal virtual void OnResume()
		{
		}

		protected internal virtual void OnPause()
		{
		}

		protected internal virtual void OnDestroy()
		{
		}

		protected internal virtual void OnNewIntent(Intent intent)
		{
		}

		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed() => Finish();

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public virtual bool DispatchTouchEvent(MotionEvent ev)
		{
			if (content != null)
			{
				View.Layout(content, 0);
				if (content.DispatchTouchEvent(ev))
					return true;
			}
			return OnTouchEvent(ev);
		}

		public virtual bool OnTouchEvent(MotionEvent e) => false;

		public void SetContentView(int layoutResID) => content = LayoutInflater.Inflate(layoutResID, null);

		public View FindViewById(int id) => content?.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public void RunOnUiThread(Action action)
		{
			if (Host.Looper.OnThread)
				action();
			else
				Host.Post(action);
		}

		public void StartActivityForResult(Intent intent, int requestCode) => Host.Start(this, intent, requestCode);

		public bool StartActivityIfNeeded(Intent intent, int requestCode)
		{
			if (intent.Component == GetType())
				return false;
			Host.Start(this, intent, requestCode);
			return true;
		}

		public void SetResult(Result resultCode, Intent data = null)
		{
			result = resultCode;
			resultData = data;
		}

		public void Finish() => Host.Finish(this);

		/// <summary>
		/// Every activity on the Host stack is marked finishing at once, and all are destroyed in
		/// one later posted pass whatever their affinity; Android finishes only this activity and
		/// those below it that share its affinity.
		/// </summary>
		public void FinishAffinity()
		{
			foreach (var a in Host.Stack.ToArray())
				a.finishing = true;
			Host.Post(() =>
			{
				while (Host.Top != null)
					Host.Destroy(Host.Top, false);
			});
		}
	}

	public enum StartCommandResult
	{
		Sticky = 1
	}

	[Flags]
	public enum StartCommandFlags
	{
	}

	public abstract class Service : Context
	{
		internal int startId;
		int foregroundId;

		public virtual void OnCreate()
		{
		}

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnDestroy()
		{
		}

		public void StartForeground(int id, Notification notification)
		{
			foregroundId = id;
			Host.Notify(id, notification);
		}

		public void StopForeground(bool removeNotification)
		{
			if (removeNotification)
				Host.Cancel(foregroundId);
		}

		public void StopSelf() => Host.StopService(this);
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal View content;
		internal IDialogInterfaceOnDismissListener dismissListener;
		internal IDialogInterfaceOnCancelListener cancelListener;
		Win window;

		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public void SetContentView(int layoutResID) => content = LayoutInflater.From(Context).Inflate(layoutResID, null);

		public View FindViewById(int id) => content?.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public void Show() => window ??= Host.AddWindow(Context as Activity, content, Cancel);

		public void Dismiss()
		{
			if (window == null)
				return;
			Host.Windows.Remove(window);
			window = null;
			dismissListener?.OnDismiss(this);
		}

		public void Cancel()
		{
			if (window == null)
				return;
			cancelListener?.OnCancel(this);
			Dismiss();
		}
	}

	public class AlertDialog : Dialog
	{
		AlertDialog(Context context) : base(context)
		{
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string message;
			readonly (string Text, EventHandler<DialogClickEventArgs> Handler)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[2];
			IDialogInterfaceOnDismissListener onDismiss;
			IDialogInterfaceOnCancelListener onCancel;

			public Builder(Context context)
			{
				this.context = context;
			}

			public Builder SetMessage(string message)
			{
				this.message = message;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons[0] = (text, handler);
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons[1] = (text, handler);
				return this;
			}

			public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
			{
				onDismiss = listener;
				return this;
			}

			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener)
			{
				onCancel = listener;
				return this;
			}

			/// <summary>
			/// The dialog's content is a message and its buttons; a button answers and closes the dialog.
			/// </summary>
			public AlertDialog Create()
			{
				var dialog = new AlertDialog(context) { dismissListener = onDismiss, cancelListener = onCancel };
				var root = new LinearLayout(context);
				if (message != null)
					root.AddView(new TextView(context) { Text = message });
				for (int i = 0; i < 2; i++)
				{
					if (buttons[i].Text == null)
						continue;
					var (text, handler) = buttons[i];
					var which = -1 - i;
					var button = new Button(context) { Text = text };
					button.Click += (s, e) =>
					{
						handler?.Invoke(dialog, new DialogClickEventArgs(which));
						dialog.Dismiss();
					};
					root.AddView(button);
				}
				dialog.content = root;
				return dialog;
			}
		}
	}

	public enum NotificationImportance
	{
		Default = 3,
		Max = 5
	}

	public enum NotificationVisibility
	{
		Public = 1
	}

	[Flags]
	public enum NotificationFlags
	{
		OngoingEvent = 2,
		AutoCancel = 16
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 1073741824
	}

	public class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// The name and importance are dropped and EnableVibration does nothing, so only the id is
		/// kept; Android stores these settings on the channel.
		/// </summary>
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
		}

		public string Id { get; }
		public NotificationVisibility LockscreenVisibility { get; set; }

		public void EnableVibration(bool vibration)
		{
		}
	}

	public class Notification : Java.Lang.Object
	{
		internal string ChannelId, Title, Text;
		internal PendingIntent ContentIntent;
		internal Bitmap LargeIcon;

		public NotificationFlags Flags { get; set; }

		public override string ToString() => Title + ": " + Text + ((Flags & NotificationFlags.OngoingEvent) != 0 ? " (ongoing)" : "") + (LargeIcon != null ? $" [icon {LargeIcon.Width}x{LargeIcon.Height}]" : "");

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();

			public Builder(Context context)
			{
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				n.ContentIntent = intent;
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				n.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				n.Text = text;
				return this;
			}

			/// <summary>
			/// SetSmallIcon and SetVisibility ignore their argument here, while Android stores both
			/// on the built notification.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;

			public Builder SetVisibility(NotificationVisibility visibility) => this;

			public Notification Build() => n;
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();

		public static NotificationManager FromContext(Context context) => Instance;

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (Host.Channels)
				Host.Channels.Add(channel.Id);
		}

		public void Notify(int id, Notification notification) => Host.Notify(id, notification);

		public void Cancel(int id) => Host.Cancel(id);

		public void CancelAll() => Host.Cancel(null);
	}

	public class PendingIntent : Java.Lang.Object
	{
		readonly Intent intent;
		readonly PendingIntentFlags flags;
		bool sent;

		PendingIntent(Intent intent, PendingIntentFlags flags)
		{
			this.intent = intent;
			this.flags = flags;
		}

		/// <summary>
		/// The context and requestCode are ignored, and each call makes a new object; Android can
		/// hand back an existing PendingIntent for an equal intent and request code.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, flags);

		/// <summary>
		/// Starts the activity as the system does; a one-shot intent works once.
		/// </summary>
		internal void Send()
		{
			// A second Send of a one-shot intent silently does nothing here; Android cancels a
			// one-shot PendingIntent after its first send, and later sends fail with
			// CanceledException.
			if (sent && (flags & PendingIntentFlags.OneShot) != 0)
				return;
			sent = true;
			Host.Start(Host.App, intent, -1);
		}
	}
}
