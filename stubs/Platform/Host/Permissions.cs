// Stand-in for Android: the runtime permissions granted to the app, kept in the data folder like the device keeps them.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AndroidHost
{
	/// <summary>
	/// Permissions start denied; a request grants them for good.
	/// </summary>
	public static class Permissions
	{
		static string FilePath => Path.Combine(DeviceStorage.DataDirectory, "permissions.txt");

		static HashSet<string> Granted()
		{
			return File.Exists(FilePath) ? new HashSet<string>(File.ReadAllLines(FilePath)) : new HashSet<string>();
		}

		public static bool IsGranted(string permission)
		{
			lock (typeof(Permissions))
				return Granted().Contains(permission);
		}

		internal static void Grant(string permission)
		{
			lock (typeof(Permissions))
			{
				var granted = Granted();
				if (granted.Add(permission))
					File.WriteAllLines(FilePath, granted.OrderBy(p => p));
			}
		}
	}
}
