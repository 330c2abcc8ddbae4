// Stand-in for the Android system around the app: the UI looper, resources and layouts, the activity stack, services, windows and notifications.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
	/// <summary>
	/// The single UI thread: runs posted work in order, so RunOnUiThread and await continuations run on it.
	/// </summary>
	internal sealed class UiLooper : SynchronizationContext
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		readonly Thread thread;
		int busy;
		DateTime lastWork = DateTime.Now;

		public UiLooper()
		{
			DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		internal bool OnThread => Thread.CurrentThread == thread;

		void Loop()
		{
			SetSynchronizationContext(this);
			foreach (var work in queue.GetConsumingEnumerable())
			{
				busy = 1;
				try
				{
					work();
				}
				catch (Exception e)
				{
					// A crash here is logged and recorded, and the loop goes on with the next work
					// item, unlike Android, which kills the process on an uncaught exception.
					Host.Crash(e);
				}
				lastWork = DateTime.Now;
				busy = 0;
			}
		}

		public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (OnThread)
			{
				d(state);
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				queue.Add(() =>
				{
					try
					{
						d(state);
					}
					catch (Exception e)
					{
						error = e;
					}
					done.Set();
				});
				done.Wait();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
		}

		/// <summary>
		/// Counts HTTP requests in flight (from .NET's HttpClient diagnostics), whose answers will come back as posts.
		/// </summary>
		sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
		{
			internal static int Active;

			public void OnNext(DiagnosticListener listener)
			{
				if (listener.Name == "HttpHandlerDiagnosticListener")
					listener.Subscribe(this);
			}

			public void OnNext(KeyValuePair<string, object> e)
			{
				if (e.Key == "System.Net.Http.HttpRequestOut.Start")
					Interlocked.Increment(ref Active);
				else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
					Interlocked.Decrement(ref Active);
			}

			public void OnCompleted()
			{
			}

			public void OnError(Exception error)
			{
			}
		}

		/// <summary>
		/// Waits until nothing was posted for a short while (at most a few seconds while work keeps coming).
		/// </summary>
		internal void Settle()
		{
			var end = DateTime.Now.AddSeconds(3);
			while (DateTime.Now < end && (queue.Count > 0 || busy == 1 || HttpWatch.Active > 0 || DateTime.Now - lastWork < TimeSpan.FromMilliseconds(300)))
				Thread.Sleep(30);
		}
	}

	/// <summary>
	/// The device's network switch, put in front of the proxy that .NET's HTTP uses: off, new requests fail.
	/// </summary>
	internal sealed class NetSwitch : IWebProxy
	{
		static readonly Uri Dead = new Uri("http://127.0.0.1:9");
		readonly IWebProxy inner;

		public NetSwitch(IWebProxy inner)
		{
			this.inner = inner;
		}

		public ICredentials Credentials { get; set; }

		public Uri GetProxy(Uri destination) => Host.Online ? inner?.GetProxy(destination) : Dead;

		public bool IsBypassed(Uri host) => Host.Online && (inner == null || inner.IsBypassed(host));
	}
}

namespace Android.Content.Res
{
	/// <summary>
	/// The app's resources: id names from its Resource class, strings from values/*.xml, views from layout XML.
	/// </summary>
	internal static class AppRes
	{
		static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		internal static readonly string Dir = Path.Combine(AppContext.BaseDirectory, "Resources");
		static Dictionary<string, Dictionary<int, string>> names;
		static Dictionary<string, string> strings;
		static XElement manifest;
		internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, string> Drawables = new System.Runtime.CompilerServices.ConditionalWeakTable<object, string>();

		internal static IEnumerable<Assembly> AppAssemblies => AppDomain.CurrentDomain.GetAssemblies()
			.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(AppRes).Assembly.GetName().Name));

		static Dictionary<string, Dictionary<int, string>> Names
		{
			get
			{
				if (names != null)
					return names;
				var found = AppAssemblies.Select(a => a.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested)).Where(t => t != null).ToList();
				if (found.Count == 0)
					return new Dictionary<string, Dictionary<int, string>>();
				return names = found.SelectMany(t => t.GetNestedTypes()).GroupBy(k => k.Name).ToDictionary(g => g.Key, g => g
					.SelectMany(k => k.GetFields()).Where(f => f.IsLiteral && f.FieldType == typeof(int))
					.GroupBy(f => (int)f.GetValue(null)).ToDictionary(f => f.Key, f => f.First().Name));
			}
		}

		internal static string Name(string kind, int id) => Names.TryGetValue(kind, out var m) && m.TryGetValue(id, out var n) ? n : null;

		internal static int Id(string kind, string name) => Names.TryGetValue(kind, out var m) ? m.FirstOrDefault(p => p.Value == name).Key : 0;

		internal static string String(int id)
		{
			strings ??= Directory.GetFiles(Path.Combine(Dir, "values"), "*.xml").SelectMany(f => XElement.Load(f).Elements("string"))
				.GroupBy(e => (string)e.Attribute("name")).ToDictionary(g => g.Key, g => g.First().Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n"));
			var name = Name("String", id);
			return name != null && strings.TryGetValue(name, out var s) ? s : throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
		}

		/// <summary>
		/// An attribute's text: "@string/name" is looked up, anything else is literal.
		/// </summary>
		internal static string Text(string value) => value != null && value.StartsWith("@string/") ? String(Id("String", value.Substring(8))) : value;

		internal static XElement Manifest => manifest ??= XElement.Load(new[] { "AndroidManifest.xml", "Properties/AndroidManifest.xml" }
			.Select(p => Path.Combine(AppContext.BaseDirectory, p)).First(File.Exists));

		internal static string Package => (string)Manifest.Attribute("package");

		internal static string ManifestValue(string name) => (string)Manifest.Attribute(A + name);

		static XElement Load(string kind, int id) => XElement.Load(Path.Combine(Dir, kind.ToLowerInvariant(), (Name(kind, id) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"))) + ".xml"));

		internal static View Inflate(Context context, int layout, ViewGroup root, bool attach)
		{
			var view = Build(context, Load("Layout", layout), root);
			if (root != null && attach)
				root.AddView(view);
			return view;
		}

		static View Build(Context context, XElement x, ViewGroup parent)
		{
			var tag = x.Name.LocalName;
			if (tag == "include")
				return Build(context, Load("Layout", Id("Layout", ((string)x.Attribute("layout")).Substring(8))), parent);
			var view = (View)Activator.CreateInstance(TypeOf(tag), context);
			// Width and height are always match_parent and wrap_content here, and layout_width,
			// layout_height and every attribute other than id, text, src, visibility and onClick
			// are ignored, unlike Android's inflater.
			view.LayoutParameters = parent is LinearLayout ? new LinearLayout.LayoutParams(-1, -2) : new ViewGroup.LayoutParams(-1, -2);
			var id = (string)x.Attribute(A + "id");
			if (id != null)
				view.Id = Id("Id", id.Substring(id.IndexOf('/') + 1));
			var text = Text((string)x.Attribute(A + "text"));
			if (text != null && view is TextView tv)
				tv.Text = text;
			if (text != null && view is Android.Support.Design.Widget.TabItem ti)
				ti.Text = text;
			var src = (string)x.Attribute(A + "src");
			if (src != null && view is ImageView iv)
				iv.SetImageDrawable(Android.Support.V4.Content.Res.ResourcesCompat.GetDrawable(context.Resources, Id("Drawable", src.Substring(10)), null));
			var visibility = (string)x.Attribute(A + "visibility");
			if (visibility != null)
				view.Visibility = Enum.Parse<ViewStates>(visibility, true);
			var onClick = (string)x.Attribute(A + "onClick");
			if (onClick != null)
				view.Click += (s, e) => context.GetType().GetMethods()
					.First(m => m.Name == onClick || m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == onClick)
					.Invoke(context, BindingFlags.DoNotWrapExceptions, null, new object[] { view }, null);
			foreach (var child in x.Elements())
				((ViewGroup)view).AddView(Build(context, child, (ViewGroup)view));
			return view;
		}

		/// <summary>
		/// "TextView" is Android.Widget.TextView (or .Views, .Webkit); "android.support.v7.widget.Toolbar" is Android.Support.V7.Widget.Toolbar.
		/// </summary>
		static Type TypeOf(string tag)
		{
			var names = tag.Contains('.')
				? new[] { string.Join(".", tag.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1))) }
				: new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(n => n + tag).ToArray();
			return names.SelectMany(n => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n))).FirstOrDefault(t => t != null)
				?? throw new InvalidOperationException("Binary XML file: Error inflating class " + tag);
		}

		internal static void InflateMenu(int menu, Android.Views.Menu into)
		{
			foreach (var item in Load("Menu", menu).Elements("item"))
			{
				var id = (string)item.Attribute(A + "id");
				into.Items.Add(new MenuItem(Id("Id", id.Substring(id.IndexOf('/') + 1)), Text((string)item.Attribute(A + "title"))));
			}
		}
	}
}

namespace Android.App
{
	/// <summary>
	/// A window over an activity: a dialog or a popup.
	/// </summary>
	internal class Win
	{
		internal Activity Owner;
		internal View Root;
		internal Action Back;
	}

	/// <summary>
	/// The system: one activity stack, the running services, windows, notifications and what the app said or opened.
	/// </summary>
	internal static class Host
	{
		/// <summary>
		/// The screen is always 1080 by 1920 pixels here, whatever display the process runs on.
		/// </summary>
		internal const int Row = 80, Width = 1080, Height = 1920;
		internal static readonly Android.Runtime.UiLooper Looper = new Android.Runtime.UiLooper();
		internal static readonly Application App = new Application();
		internal static readonly List<Activity> Stack = new List<Activity>();
		internal static readonly List<Win> Windows = new List<Win>();
		internal static readonly List<(int Id, Notification N)> Notes = new List<(int, Notification)>();
		internal static readonly HashSet<string> Channels = new HashSet<string>();
		internal static readonly List<string> Said = new List<string>(), Opened = new List<string>();
		internal static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
		internal static volatile bool Network = true, Idle;

		static Host()
		{
			var net = new Android.Runtime.NetSwitch(WebRequest.DefaultWebProxy);
			WebRequest.DefaultWebProxy = net;
			HttpClient.DefaultProxy = net;
		}

		internal static bool Online => Network && !Idle;

		internal static Activity Top => Stack.LastOrDefault();

		internal static void Post(Action action) => Looper.Post(_ => action(), null);

		internal static void Say(string text)
		{
			lock (Said)
				Said.Add(text);
		}

		internal static void Crash(Exception e)
		{
			Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
			Say("crash: " + e.GetType().Name + ": " + e.Message);
		}

		internal static Win AddWindow(Activity owner, View root, Action back)
		{
			var win = new Win { Owner = owner, Root = root, Back = back };
			Windows.Add(win);
			return win;
		}

		internal static bool IsRoot(View root) => Stack.Any(a => a.content == root) || Windows.Any(w => w.Root == root);

		/// <summary>
		/// Starts an app activity (posted, as on Android), or hands the intent to the system's apps.
		/// </summary>
		internal static void Start(Context from, Intent intent, int requestCode)
		{
			// Acts as a device without Chrome: an intent aimed at that package fails, as Android
			// does when the target app is missing.
			if (intent.Package == "com.android.chrome")
				throw new ActivityNotFoundException("No Activity found to handle " + intent);
			var type = intent.Component ?? AppActivity(intent);
			if (type != null)
				Post(() => Launch(type, intent, from as Activity, requestCode));
			else if (intent.Action == Intent.ActionChooser || SystemCanOpen(intent))
			{
				lock (Opened)
					Opened.Add(intent.ToString());
				Log.Info("ActivityManager", "START " + intent);
			}
			else
				throw new ActivityNotFoundException("No Activity found to handle " + intent);
		}

		static Type AppActivity(Intent intent) => AppRes.AppAssemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.IsSubclassOf(typeof(Activity))
			&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && (f.DataMimeType == null || f.DataMimeType == intent.Type)));

		/// <summary>
		/// The phone's own apps: a browser for web links and viewers (player, installer) for files that exist.
		/// </summary>
		internal static bool SystemCanOpen(Intent intent)
		{
			// Only a browser for http and https links and viewers for existing files are known
			// here; on Android any installed app with a matching intent filter could take the
			// intent.
			if (intent.Action != Intent.ActionView || intent.Data == null)
				return false;
			var uri = intent.Data.ToString();
			return uri.StartsWith("http://") || uri.StartsWith("https://") || File.Exists(uri.StartsWith("file://") ? uri.Substring(7) : uri);
		}

		static void Pause(Activity a)
		{
			if (a.resumed)
				a.OnPause();
			a.resumed = false;
		}

		static void Resume(Activity a)
		{
			if (!a.resumed)
				a.OnResume();
			a.resumed = true;
			if (a.menu == null)
			{
				a.menu = new Android.Views.Menu();
				a.OnCreateOptionsMenu(a.menu);
			}
		}

		internal static void Launch(Type type, Intent intent, Activity caller, int requestCode)
		{
			var existing = Stack.LastOrDefault(a => a.GetType() == type);
			var singleTask = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == Android.Content.PM.LaunchMode.SingleTask;
			if (existing != null && (intent.Flags & ActivityFlags.ReorderToFront) != 0 && !singleTask)
			{
				if (existing != Top)
				{
					Pause(Top);
					Stack.Remove(existing);
					Stack.Add(existing);
					existing.OnNewIntent(intent);
				}
				Resume(existing);
				return;
			}
			if (existing != null && (singleTask || (intent.Flags & ActivityFlags.ClearTop) != 0))
			{
				while (Top != existing)
					Destroy(Top, false);
				if (singleTask)
				{
					Pause(existing);
					existing.OnNewIntent(intent);
					Resume(existing);
					return;
				}
				// With ClearTop on a standard activity, the old instance is destroyed too and a
				// new one is made, as Android does without SingleTop.
				Destroy(existing, false);
			}
			if (Top != null)
				Pause(Top);
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			activity.caller = caller;
			activity.requestCode = requestCode;
			Stack.Add(activity);
			// Only OnCreate, OnResume, OnPause and OnDestroy are called here; Android also calls
			// OnStart and OnStop around them.
			activity.OnCreate(null);
			if (Stack.Contains(activity) && !activity.finishing)
				Resume(activity);
		}

		internal static void Finish(Activity a)
		{
			a.finishing = true;
			Post(() => Destroy(a, true));
		}

		/// <summary>
		/// Removes the activity; finishing the top one answers its caller and resumes the one below.
		/// </summary>
		internal static void Destroy(Activity a, bool resumeBelow)
		{
			if (!Stack.Contains(a))
				return;
			Pause(a);
			Stack.Remove(a);
			if (resumeBelow && a.requestCode >= 0 && Stack.Contains(a.caller))
				a.caller.OnActivityResult(a.requestCode, a.result, a.resultData);
			if (resumeBelow && Top != null)
				Resume(Top);
			// The activity's windows are dropped silently, where Android logs a leaked window.
			Windows.RemoveAll(w => w.Owner == a);
			a.OnDestroy();
		}

		internal static void StartService(Intent intent) => Post(() =>
		{
			if (!Services.TryGetValue(intent.Component, out var service))
			{
				Services[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
				service.OnCreate();
			}
			service.OnStartCommand(intent, 0, ++service.startId);
		});

		internal static void StopService(Service service) => Post(() =>
		{
			if (Services.TryGetValue(service.GetType(), out var running) && running == service)
			{
				Services.Remove(service.GetType());
				service.OnDestroy();
			}
		});

		internal static void Notify(int id, Notification n)
		{
			if (n.ChannelId == null || !Channels.Contains(n.ChannelId))
			{
				Log.Error("NotificationService", $"No Channel found for pkg={AppRes.Package}, channelId={n.ChannelId}, id={id}");
				return;
			}
			lock (Notes)
			{
				var i = Notes.FindIndex(x => x.Id == id);
				if (i >= 0)
					Notes[i] = (id, n);
				else
					Notes.Add((id, n));
			}
		}

		internal static void Cancel(int? id)
		{
			lock (Notes)
				Notes.RemoveAll(x => id == null || x.Id == id);
		}
	}
}
