// Stand-in for the phone: the host's part around the app, driven by text commands; after each it reads the screen back as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Device
{
	public class Phone
	{
		static readonly Regex Words = new Regex("\"([^\"]*)\"|(\\S+)");

		/// <summary>
		/// Starts the app's MainLauncher activity, as the launcher does.
		/// </summary>
		public Phone()
		{
			var launcher = Launcher();
			Host.Network = true;
			Host.Idle = false;
			Ui(() =>
			{
				while (Host.Top != null)
					Host.Destroy(Host.Top, false);
				Host.Windows.Clear();
				Host.Cancel(null);
				lock (Host.Said)
					Host.Said.Clear();
				lock (Host.Opened)
					Host.Opened.Clear();
				Host.Launch(launcher, new Intent(Host.App, launcher) { Action = Intent.ActionMain }, null, -1);
			});
			Host.Looper.Settle();
		}

		static Type Launcher()
		{
			foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				AssemblyName name;
				try
				{
					name = AssemblyName.GetAssemblyName(file);
				}
				catch (BadImageFormatException)
				{
					continue;
				}
				if (name.Name.StartsWith("System.") || name.Name.StartsWith("Microsoft."))
					continue;
				var assembly = Assembly.Load(name);
				if (!assembly.GetReferencedAssemblies().Any(r => r.Name == typeof(Activity).Assembly.GetName().Name))
					continue;
				var type = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				if (type != null)
					return type;
			}
			throw new InvalidOperationException("No MainLauncher activity in " + AppContext.BaseDirectory);
		}

		static void Ui(Action action) => Host.Looper.Send(_ => action(), null);

		/// <summary>
		/// Runs one command; the answer is the screen once the UI thread has settled, after an error line if the command failed.
		/// </summary>
		public string Run(string command)
		{
			var args = Words.Matches(command).Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
			string error = null;
			try
			{
				switch (args.FirstOrDefault() ?? "screen")
				{
					case "screen":
						break;
					case "wait":
						Thread.Sleep(TimeSpan.FromSeconds(double.Parse(args[1], CultureInfo.InvariantCulture)));
						break;
					case "network":
						Host.Network = args[1] == "on";
						break;
					case "idle":
						Host.Idle = args[1] == "on";
						break;
					case "js":
						Js(args);
						break;
					default:
						Ui(() => OnUi(args));
						break;
				}
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
			{
				error = "error: " + e.Message;
			}
			catch (Exception e)
			{
				Host.Crash(e);
			}
			Host.Looper.Settle();
			string screen = null;
			Ui(() => screen = Screen());
			return error == null ? screen : error + "\n" + screen;
		}

		static void OnUi(string[] args)
		{
			var activity = Host.Top;
			switch (args[0])
			{
				case "notification":
					(int Id, Notification N) note;
					lock (Host.Notes)
						note = Host.Notes.ElementAtOrDefault(int.Parse(args[1]) - 1);
					if (note.N == null)
						throw new ArgumentException("no notification " + args[1]);
					if ((note.N.Flags & NotificationFlags.AutoCancel) != 0)
						Host.Cancel(note.Id);
					note.N.ContentIntent?.Send();
					return;
				case "share":
					Host.Start(Host.App, new Intent(Intent.ActionSend).SetDataAndType(null, "text/plain").PutExtra(Intent.ExtraText, string.Join(" ", args.Skip(1))), -1);
					return;
			}
			if (activity == null)
				throw new ArgumentException("no app activity on the screen");
			switch (args[0])
			{
				case "tap":
					int n = 1;
					var counted = args.Length > 2 && int.TryParse(args[^1], out n);
					var view = Find(string.Join(" ", args[1..(counted ? ^1 : ^0)]), counted ? n : 1);
					// Android would take the x position from the finger, but views here have no x
					// geometry, so the tap lands at mid-width on the view's row. The Up event is
					// stamped 60 ms later, yet both events are sent at once, with no real delay
					// between them.
					Touch(activity, MotionEventActions.Down, Host.Width / 2, view.TapY, 0);
					Touch(activity, MotionEventActions.Up, Host.Width / 2, view.TapY, 60);
					break;
				case "type":
					((EditText)Find(args[1], 1)).Text = string.Join(" ", args.Skip(2));
					break;
				case "back":
					var window = Host.Windows.LastOrDefault(w => w.Owner == activity);
					if (window != null)
						window.Back();
					else
						activity.OnBackPressed();
					break;
				case "menu":
					var item = activity.menu?.Items.FirstOrDefault(m => AppRes.Name("Id", m.ItemId) == args[1]) ?? (args[1] == "home" ? new MenuItem(16908332, "home") : throw new ArgumentException("no menu item " + args[1]));
					// Like AppCompatActivity, a home item the app leaves unhandled leads to
					// OnSupportNavigateUp, but this code does not check that the action bar shows
					// Up.
					if (!activity.OnOptionsItemSelected(item) && item.ItemId == 16908332 && activity is AppCompatActivity compat)
						compat.OnSupportNavigateUp();
					break;
				case "swipe":
					var list = (RecyclerView)Find(args[1], 1);
					list.touchHelper.Swipe(list, list.holders[int.Parse(args[2]) - 1]);
					break;
				case "fling":
					float dx = float.Parse(args[1], CultureInfo.InvariantCulture), dy = float.Parse(args[2], CultureInfo.InvariantCulture);
					Touch(activity, MotionEventActions.Down, Host.Width / 2, Host.Height / 2, 0);
					// Only Down and Up are sent, with no Move events between them. The gesture's
					// length in milliseconds, from the fourth word of the command, is carried only
					// in the Up event's time stamp.
					Touch(activity, MotionEventActions.Up, Host.Width / 2 + dx, Host.Height / 2 + dy, long.Parse(args[3]));
					break;
				case "open":
					(Shown(activity.content).OfType<WebView>().FirstOrDefault() ?? throw new ArgumentException("no WebView on the screen")).Follow(args[1]);
					break;
				default:
					throw new ArgumentException("unknown command " + args[0]);
			}
		}

		/// <summary>
		/// The top window: the newest dialog or popup over the top activity, or the activity itself.
		/// </summary>
		static View TopRoot(Activity activity) => Host.Windows.LastOrDefault(w => w.Owner == activity)?.Root ?? activity.content;

		static void Touch(Activity activity, MotionEventActions action, float x, float y, long after)
		{
			var t = Environment.TickCount64;
			var e = new MotionEvent(action, x, y, t, t + after);
			var root = TopRoot(activity);
			if (root == activity.content)
				activity.DispatchTouchEvent(e);
			else
			{
				View.Layout(root, 0);
				root.DispatchTouchEvent(e);
			}
		}

		static IEnumerable<View> Shown(View view) => view == null || view.Visibility != ViewStates.Visible
			? Enumerable.Empty<View>()
			: new[] { view }.Concat((view as ViewGroup)?.children.SelectMany(Shown) ?? Enumerable.Empty<View>());

		static View Find(string name, int n)
		{
			var root = TopRoot(Host.Top);
			View.Layout(root, 0);
			return Shown(root).Where(v => (v.Id != 0 && AppRes.Name("Id", v.Id) == name) || (v as TextView)?.Text == name || (v as Android.Support.Design.Widget.TabItem)?.Text == name)
				.Skip(n - 1).FirstOrDefault() ?? throw new ArgumentException($"no view \"{name}\" ({n}) on the screen");
		}

		/// <summary>
		/// The page's script calls a method of an interface the app added to the WebView, on the script's own thread.
		/// </summary>
		static void Js(string[] args)
		{
			object target = null;
			Ui(() => target = Shown(Host.Top?.content).OfType<WebView>().Select(w => w.scripts.GetValueOrDefault(args[1])).FirstOrDefault(o => o != null));
			var method = target?.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>() is { } e && (e.Name ?? m.Name) == args[2])
				?? throw new ArgumentException($"no script interface {args[1]}.{args[2]}");
			Task.Run(() => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Skip(3).Select(a => new Java.Lang.String(a)).ToArray(), null)).GetAwaiter().GetResult();
		}

		static string Screen()
		{
			var s = new StringBuilder();
			var activity = Host.Top;
			if (activity == null)
				s.AppendLine("== home screen (no app activity)");
			else
			{
				s.AppendLine($"== {activity.GetType().Name} \"{activity.Title}\"");
				Print(s, activity.content, 1, null);
				if (activity.menu?.Items.Count > 0)
					s.AppendLine("  menu: " + string.Join(", ", activity.menu.Items.Select(m => $"{AppRes.Name("Id", m.ItemId)} \"{m.Title}\"")));
				foreach (var w in Host.Windows.Where(w => w.Owner == activity))
				{
					s.AppendLine("== " + w.Back.Target.GetType().Name);
					Print(s, w.Root, 1, null);
				}
			}
			lock (Host.Notes)
				for (int i = 0; i < Host.Notes.Count; i++)
					s.AppendLine($"notification {i + 1}: {Host.Notes[i].N}");
			lock (Host.Said)
			{
				Host.Said.ForEach(t => s.AppendLine(t));
				Host.Said.Clear();
			}
			lock (Host.Opened)
			{
				Host.Opened.ForEach(t => s.AppendLine("opened by the system: " + t));
				Host.Opened.Clear();
			}
			return s.ToString().TrimEnd();
		}

		/// <summary>
		/// Each shown view with an id or content: id, type, content; list rows are numbered from 1.
		/// </summary>
		static void Print(StringBuilder s, View view, int depth, string row)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				return;
			var id = view.Id != 0 ? AppRes.Name("Id", view.Id) : null;
			var text = view.Describe();
			if (row != null || id != null || text != null)
			{
				s.Append(' ', depth * 2).AppendLine(string.Join(" ", new[] { row, id, view.GetType().Name, text }.Where(p => p != null)));
				depth++;
			}
			if (view is ViewGroup group)
				for (int i = 0; i < group.children.Count; i++)
					Print(s, group.children[i], depth, view is RecyclerView || view is ListView ? $"[{i + 1}]" : null);
		}
	}
}
