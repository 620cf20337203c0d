// The Phone's driver: boots the app on the Android stand-in, runs the user's commands, lets the work settle and reads the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AndroidHost;

namespace AldeTro.Phone
{
	/// <summary>
	/// Plays the device for the app: starts it as Android does, takes commands as a user gives
	/// them, and after each lets the UI thread, the app's requests and progress dialogs settle
	/// before it reads the screen. Tests drive the app through it too.
	/// </summary>
	public sealed class PhoneDriver
	{
		/// <summary>
		/// The longest a settle waits for work to finish.
		/// </summary>
		public TimeSpan SettleTimeout { get; set; } = TimeSpan.FromSeconds(60);

		/// <summary>
		/// How long everything must stay quiet before the work counts as settled.
		/// </summary>
		public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(300);

		/// <summary>
		/// Boots the device with its data folder and taps the app's icon.
		/// </summary>
		public void Start(string dataDirectory)
		{
			HttpWatch.Start();
			AppHost.Boot(typeof(AldeTroApplication), dataDirectory);
			AppHost.Launch();
			Settle();
		}

		/// <summary>
		/// Waits until the UI thread has nothing due, no request is in flight, no progress dialog
		/// is open and no thread-pool work is queued, all for the quiet time; or until the timeout.
		/// Background work that runs without a request or a progress dialog may outlast it: the
		/// wait command gives it longer.
		/// </summary>
		public void Settle()
		{
			var deadline = DateTime.UtcNow + SettleTimeout;
			var quietSince = DateTime.MaxValue;
			while (DateTime.UtcNow < deadline)
			{
				Thread.Sleep(20);
				var busy = MainThread.IsBusy
					|| MainThread.NextDue < Quiet
					|| HttpWatch.InFlight > 0
					|| ThreadPool.PendingWorkItemCount > 0
					|| Screen.Dialogs.Any(d => d is Android.App.ProgressDialog);
				if (busy)
				{
					quietSince = DateTime.MaxValue;
					continue;
				}
				var now = DateTime.UtcNow;
				if (quietSince == DateTime.MaxValue)
					quietSince = now;
				if (now - quietSince >= Quiet && now - MainThread.LastWorkAt >= Quiet)
					return;
			}
		}

		/// <summary>
		/// Reads the screen on the UI thread.
		/// </summary>
		public ScreenModel Read() => MainThread.Invoke(ScreenModel.Read);

		/// <summary>
		/// The screen as text, followed by the toasts, device events and crashes since the last call.
		/// </summary>
		public string Show()
		{
			var text = new StringBuilder();
			try
			{
				text.Append(Read());
			}
			catch (Exception ex)
			{
				text.AppendLine(Crash(ex));
			}
			foreach (var toast in Screen.TakeToasts())
				text.AppendLine("Toast: " + toast);
			foreach (var e in Screen.TakeEvents())
				text.AppendLine("Device: " + e);
			foreach (var crash in MainThread.TakeCrashes())
				text.AppendLine(Crash(crash));
			return text.ToString();
		}

		static string Crash(Exception ex) => "The app crashed: " + string.Join(Environment.NewLine + "  ", ex.ToString().Split('\n').Take(20).Select(l => l.TrimEnd()));

		/// <summary>
		/// Runs one command line and returns what the Phone prints after it: the screen, or a
		/// message when the command cannot be done. Blank lines and # comments print nothing.
		/// </summary>
		public string Execute(string line)
		{
			try
			{
				return Run(line);
			}
			catch (Exception ex)
			{
				return Crash(ex) + Environment.NewLine;
			}
		}

		string Run(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				return "";
			var space = line.IndexOf(' ');
			var verb = space < 0 ? line : line.Substring(0, space);
			var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			string error;
			switch (verb)
			{
				case "show":
					error = null;
					break;
				case "tap":
					error = OnTarget(rest, t => t.Tap, (t, a) => a());
					break;
				case "hold":
					error = OnTarget(rest, t => t.Hold, (t, a) => a());
					break;
				case "type":
					var cut = SplitTarget(rest);
					error = cut == null ? "Usage: type TARGET TEXT" : OnTarget(cut.Item1, t => t.Type, (t, a) => a(cut.Item2));
					break;
				case "choose":
					error = Choose(rest);
					break;
				case "menu":
					return Menu(rest);
				case "back":
					MainThread.Post(ActivityManager.Back);
					error = null;
					break;
				case "pick":
					if (MainThread.Invoke(() => OutsideApps.IsPicking))
					{
						MainThread.Post(() => OutsideApps.Pick(rest));
						error = null;
					}
					else
						error = "No file picker or camera is waiting for a file.";
					break;
				case "scan":
					error = MicrochipScannerDevice.Scan(rest) ? null : "The microchip scanner is not connected.";
					break;
				case "wait":
					Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
					error = null;
					break;
				default:
					return "Unknown command: " + verb + Environment.NewLine;
			}
			if (error != null)
				return error + Environment.NewLine;
			Settle();
			return Show();
		}

		/// <summary>
		/// Splits "TARGET TEXT": a quoted target may hold spaces; otherwise the target is the
		/// first word.
		/// </summary>
		static Tuple<string, string> SplitTarget(string rest)
		{
			if (rest.StartsWith("\""))
			{
				var end = rest.IndexOf('"', 1);
				if (end < 0)
					return null;
				return Tuple.Create(rest.Substring(1, end - 1), rest.Substring(end + 1).TrimStart());
			}
			var space = rest.IndexOf(' ');
			return space < 0 ? Tuple.Create(rest, "") : Tuple.Create(rest.Substring(0, space), rest.Substring(space + 1));
		}

		/// <summary>
		/// Finds the target on the UI thread and queues the action there, as a touch is queued;
		/// returns a message when there is no such target or it cannot take the action.
		/// </summary>
		string OnTarget<T>(string name, Func<Target, T> action, Action<Target, T> run) where T : class
		{
			name = name.Trim('"');
			return MainThread.Invoke(() =>
			{
				var screen = ScreenModel.Read();
				var found = Find(screen.Targets.Where(t => action(t) != null).ToList(), name);
				if (found == null)
					return (Find(screen.Targets, name) != null ? "That cannot be done to " : "Nothing on screen matches ") + "\"" + name + "\".";
				var chosen = action(found);
				MainThread.Post(() => run(found, chosen));
				return null;
			});
		}

		/// <summary>
		/// #N is row N, and "#N TARGET" a target inside row N; otherwise an id name, then the exact
		/// text (a row's first text, then its others), then text in any case, then text that starts
		/// with the name; last, "TEXT@K" is the K-th target (from 1) whose text starts with TEXT.
		/// </summary>
		static Target Find(List<Target> targets, string name)
		{
			if (name.StartsWith("#") && int.TryParse(name.Substring(1), out var row))
				return targets.FirstOrDefault(t => t.Row == row);
			var inRow = Regex.Match(name, @"^#(\d+) +(.+)$");
			if (inRow.Success)
				return Find(targets.Where(t => t.InRow == int.Parse(inRow.Groups[1].Value)).ToList(), inRow.Groups[2].Value);
			return FindByName(targets, name) ?? FindNth(targets, Regex.Match(name, @"^(.+)@(\d+)$"));
		}

		static Target FindNth(List<Target> targets, Match nth)
		{
			if (!nth.Success)
				return null;
			var text = nth.Groups[1].Value;
			bool Start(string s) => s != null && s.StartsWith(text, StringComparison.OrdinalIgnoreCase);
			var same = targets.Where(t => Start(t.Text) || t.Parts.Any(Start)).ToList();
			var k = int.Parse(nth.Groups[2].Value);
			return k >= 1 && k <= same.Count ? same[k - 1] : null;
		}

		static Target FindByName(List<Target> targets, string name)
		{
			bool Exact(string text) => text == name;
			bool AnyCase(string text) => string.Equals(text, name, StringComparison.OrdinalIgnoreCase);
			bool Start(string text) => text != null && text.StartsWith(name, StringComparison.OrdinalIgnoreCase);
			return targets.FirstOrDefault(t => t.Id == name)
				?? targets.FirstOrDefault(t => Exact(t.Text))
				?? targets.FirstOrDefault(t => t.Parts.Any(Exact))
				?? targets.FirstOrDefault(t => AnyCase(t.Text))
				?? targets.FirstOrDefault(t => t.Parts.Any(AnyCase))
				?? targets.FirstOrDefault(t => Start(t.Text))
				?? targets.FirstOrDefault(t => t.Parts.Any(Start));
		}

		string Choose(string text)
		{
			var hasDialog = MainThread.Invoke(() => Screen.Dialogs.Count > 0);
			if (!hasDialog)
				return "No dialog is open.";
			return OnTarget(text, t => t.Tap, (t, a) => a());
		}

		/// <summary>
		/// Shows the options menu, or chooses the item named by its title or id.
		/// </summary>
		string Menu(string item)
		{
			var items = MainThread.Invoke(ActivityManager.OptionsMenu);
			if (item.Length == 0)
			{
				var text = new StringBuilder("-- Menu --" + Environment.NewLine);
				if (items.Count == 0)
					text.AppendLine("  (no menu)");
				foreach (var i in items)
					text.AppendLine("  * " + i.Value + (AppResources.IdName(i.Key) is string id ? " (" + id + ")" : ""));
				return text.ToString();
			}
			var name = item.Trim('"');
			var chosen = items.Where(i => string.Equals(i.Value, name, StringComparison.OrdinalIgnoreCase) || AppResources.IdName(i.Key) == name)
				.Concat(items.Where(i => i.Value != null && i.Value.StartsWith(name, StringComparison.OrdinalIgnoreCase)))
				.Select(i => (KeyValuePair<int, string>?)i).FirstOrDefault();
			if (chosen == null)
				return "The menu has no item \"" + name + "\"." + Environment.NewLine;
			MainThread.Post(() => ActivityManager.SelectMenuItem(chosen.Value.Key, chosen.Value.Value));
			Settle();
			return Show();
		}
	}

	/// <summary>
	/// Counts the app's HTTP requests in flight, from the HTTP client's diagnostic events, and
	/// tells of each request as it starts.
	/// </summary>
	public static class HttpWatch
	{
		static int Count;
		static bool Started;

		public static int InFlight => Volatile.Read(ref Count);

		public static event Action<HttpRequestMessage> RequestStarted;

		public static void Start()
		{
			if (Started)
				return;
			Started = true;
			DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
			{
				if (listener.Name == "HttpHandlerDiagnosticListener")
					listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
					{
						if (e.Key == "System.Net.Http.HttpRequestOut.Start")
						{
							Interlocked.Increment(ref Count);
							if (e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) is HttpRequestMessage request)
								RequestStarted?.Invoke(request);
						}
						else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
							Interlocked.Decrement(ref Count);
					}));
			}));
		}

		sealed class Observer<T> : IObserver<T>
		{
			readonly Action<T> OnNextAction;

			public Observer(Action<T> onNext)
			{
				OnNextAction = onNext;
			}

			public void OnCompleted()
			{
			}

			public void OnError(Exception error)
			{
			}

			public void OnNext(T value) => OnNextAction(value);
		}
	}
}
