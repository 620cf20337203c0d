// Stand-in for Android (Mono.Android's Android.OS): the device's build values, storage folders and wake locks.
using System;
using AndroidHost;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Honeycomb = 11,
		Tiramisu = 33
	}

	/// <summary>
	/// Fixed values for the stand-in device.
	/// </summary>
	public class Build : Java.Lang.Object
	{
		public static string Model => "Phone";

		public static string Manufacturer => "Console";

		public class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

			public static int Sdk => (int)SdkInt;
		}
	}

	/// <summary>
	/// External storage: a folder under the Phone's data folder.
	/// </summary>
	public class Environment : Java.Lang.Object
	{
		public static string DirectoryMovies => "Movies";

		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(DeviceStorage.ExternalStorageDirectory);

		/// <summary>
		/// A shared folder of that type on external storage; made on first use.
		/// </summary>
		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			var path = System.IO.Path.Combine(DeviceStorage.ExternalStorageDirectory, type);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 1,
		ScreenDim = 6,
		Full = 26,
		OnAfterRelease = 536870912
	}

	/// <summary>
	/// Wake locks; the stand-in device never sleeps, so a lock only counts its holders.
	/// </summary>
	public sealed class PowerManager : Java.Lang.Object
	{
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

		public sealed class WakeLock : Java.Lang.Object
		{
			int Held;

			public void Acquire()
			{
				Held++;
			}

			/// <summary>
			/// Releasing a lock not held throws, as on Android.
			/// </summary>
			public void Release()
			{
				if (Held == 0)
					throw new InvalidOperationException("WakeLock under-locked");
				Held--;
			}
		}
	}
}
