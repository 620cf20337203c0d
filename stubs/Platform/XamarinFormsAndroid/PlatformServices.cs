// Stand-in for Xamarin.Forms.Platform.Android: the platform services that Xamarin.Forms calls on the device.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// Main-thread posts, timers, sizes and streams for Xamarin.Forms, on the stand-in device.
	/// </summary>
	sealed class AndroidPlatformServices : IPlatformServices
	{
		static readonly HttpClient Http = new HttpClient();

		public bool IsInvokeRequired => !MainThread.IsCurrent;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

		public Ticker CreateTicker() => new HostTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
			var text = new StringBuilder();
			foreach (var b in hash)
				text.Append(b.ToString("x2"));
			return text.ToString();
		}

		/// <summary>
		/// Font sizes in points as Android's theme gives them.
		/// </summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro:
					return 10;
				case NamedSize.Small:
				case NamedSize.Caption:
					return 12;
				case NamedSize.Medium:
				case NamedSize.Body:
				case NamedSize.Subtitle:
					return 16;
				case NamedSize.Large:
					return 22;
				case NamedSize.Title:
					return 24;
				case NamedSize.Header:
					return 96;
				default:
					return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

		public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(DeviceStorage.FilesDirectory, ".isolated"));

		/// <summary>
		/// Opens the address in the browser, as a view intent from the Forms context.
		/// </summary>
		public void OpenUriAction(Uri uri)
		{
			var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri));
			intent.SetFlags(global::Android.Content.ActivityFlags.NewTask);
			Forms.Context.StartActivity(intent);
		}

		/// <summary>
		/// Calls back on the main thread after each interval while the callback returns true.
		/// </summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			MainThread.PostDelayed(() =>
			{
				if (callback())
					StartTimer(interval, callback);
			}, interval);
		}

		public void QuitApplication()
		{
			MainThread.Post(ActivityManager.FinishAll);
		}

		/// <summary>
		/// Views have no native size on the Phone.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

		/// <summary>
		/// Animation ticks about sixty times a second on the main thread.
		/// </summary>
		sealed class HostTicker : Ticker
		{
			Timer Timer;

			protected override void EnableTimer()
			{
				Timer = new Timer(_ => MainThread.Post(() => SendSignals(-1)), null, 0, 16);
			}

			protected override void DisableTimer()
			{
				Timer?.Dispose();
				Timer = null;
			}
		}

		/// <summary>
		/// The app's isolated storage: a folder under its files.
		/// </summary>
		sealed class IsolatedStorage : IIsolatedStorageFile
		{
			readonly string Root;

			public IsolatedStorage(string root)
			{
				Root = root;
				Directory.CreateDirectory(root);
			}

			string Full(string path) => Path.Combine(Root, path);

			public Task CreateDirectoryAsync(string path)
			{
				Directory.CreateDirectory(Full(path));
				return Task.CompletedTask;
			}

			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
		}
	}

	/// <summary>
	/// A portrait phone screen of 360 by 640 points.
	/// </summary>
	sealed class AndroidDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1080, 1920);

		public override Size ScaledScreenSize => new Size(360, 640);

		public override double ScalingFactor => 3;
	}

	/// <summary>
	/// The system resources of an Android theme; none are defined.
	/// </summary>
	sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}
