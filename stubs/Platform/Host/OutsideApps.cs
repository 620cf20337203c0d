// Stand-in for Android: the other apps an intent can reach (browser, viewer, dialler, e-mail, file picker, camera), each a plain screen.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace AndroidHost
{
	/// <summary>
	/// Answers the implicit intents no activity of the app answers, with a screen of another app
	/// on top of the app's task: Back returns to the app, and a picker returns the file the
	/// Phone names.
	/// </summary>
	public static class OutsideApps
	{
		const string ImageCapture = "android.media.action.IMAGE_CAPTURE";

		/// <summary>
		/// The outside screen for the intent; throws when no app on the device handles it.
		/// </summary>
		internal static Type For(Intent intent)
		{
			switch (intent.Action)
			{
				case Intent.ActionView:
					var scheme = intent.Data?.ToString().Split(':')[0];
					return scheme == "http" || scheme == "https" ? typeof(Browser) : typeof(Viewer);
				case Intent.ActionDial:
					return typeof(Dialler);
				case Intent.ActionSend:
					return typeof(Mail);
				case Intent.ActionGetContent:
				case ImageCapture:
					return typeof(Picker);
				default:
					throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + (intent.Data != null ? " dat=" + intent.Data : "") + " }");
			}
		}

		/// <summary>
		/// True when a file picker or camera is waiting for a file.
		/// </summary>
		public static bool IsPicking => ActivityManager.Top is Picker;

		/// <summary>
		/// Answers the waiting picker or camera with the file; false when none is waiting.
		/// Runs on the UI thread.
		/// </summary>
		public static bool Pick(string path)
		{
			var picker = ActivityManager.Top as Picker;
			if (picker == null)
				return false;
			picker.Answer(Path.GetFullPath(path));
			return true;
		}

		/// <summary>
		/// A screen of another app: shows lines of text, tells the app nothing of its lifecycle.
		/// </summary>
		internal abstract class OutsideActivity : Activity
		{
			protected abstract string Name { get; }

			protected abstract string[] Lines { get; }

			public override string Title
			{
				get { return Name; }
				set { }
			}

			protected override void OnCreate(Bundle savedInstanceState)
			{
				var layout = new LinearLayout(this);
				foreach (var line in Lines)
					layout.AddView(new TextView(this) { Text = line });
				ContentView = layout;
			}

			protected override void OnStart()
			{
			}

			protected override void OnResume()
			{
			}

			protected override void OnPause()
			{
			}

			protected override void OnStop()
			{
			}

			protected override void OnDestroy()
			{
			}

			public override bool OnCreateOptionsMenu(Android.Views.IMenu menu) => false;
		}

		sealed class Browser : OutsideActivity
		{
			protected override string Name => "Browser";
			protected override string[] Lines => new[] { Intent.Data.ToString() };
		}

		sealed class Viewer : OutsideActivity
		{
			protected override string Name => "Viewer";
			protected override string[] Lines => new[] { Intent.Data + (Intent.MimeType != null ? " (" + Intent.MimeType + ")" : "") };
		}

		sealed class Dialler : OutsideActivity
		{
			protected override string Name => "Phone";
			protected override string[] Lines => new[] { "Dialling " + Intent.Data };
		}

		sealed class Mail : OutsideActivity
		{
			protected override string Name => "E-mail";

			protected override string[] Lines
			{
				get
				{
					var to = Intent.GetExtra(Intent.ExtraEmail);
					var addresses = to is string[] list ? string.Join(", ", list) : to?.ToString();
					return new[] { "To: " + addresses, "Type: " + Intent.MimeType };
				}
			}
		}

		/// <summary>
		/// A file picker or camera waiting for the Phone's pick command.
		/// </summary>
		internal sealed class Picker : OutsideActivity
		{
			protected override string Name => Intent.Action == Intent.ActionGetContent ? "Files" : "Camera";

			protected override string[] Lines => new[] { "Waiting for a file" + (Intent.MimeType != null ? " (" + Intent.MimeType + ")" : "") + ": pick FILE" };

			internal void Answer(string path)
			{
				var output = Intent.GetExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
				if (output != null)
				{
					var target = DeviceStorage.PathOf(output);
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(path, target, true);
					SetResult(Result.Ok);
				}
				else
				{
					SetResult(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
				}
				Finish();
			}
		}
	}
}
