// Stand-in for Android (Mono.Android's Android.Content.PM): the package manager and the manifest enums.
using System;
using AndroidHost;

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }

		public int VersionCode { get; internal set; }
	}

	/// <summary>
	/// Answers for the installed app from its manifest.
	/// </summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		PackageManager()
		{
		}

		/// <summary>
		/// The version of the app's package; another package is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			if (packageName != AppResources.PackageName)
				throw new InvalidOperationException("Package not found: " + packageName);
			return new PackageInfo { VersionName = AppResources.VersionName, VersionCode = AppResources.VersionCode };
		}
	}
}
namespace Android.Content.Res
{
	/// <summary>
	/// Text colours for view states.
	/// </summary>
	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors)
		{
			var plain = Array.FindIndex(states, s => s.Length == 0);
			DefaultColor = colors[plain >= 0 ? plain : colors.Length - 1];
		}

		/// <summary>
		/// The colour of a view in no special state.
		/// </summary>
		internal int DefaultColor { get; }
	}
}
