// Stand-in for Android (Mono.Android's Android.Provider): media store names and the device's secure settings.
namespace Android.Provider
{
	public sealed class MediaStore : Java.Lang.Object
	{
		public const string ExtraOutput = "output";

		public class MediaColumns
		{
			public const string Data = "_data";
		}
	}

	public sealed class Settings : Java.Lang.Object
	{
		public sealed class Secure : Java.Lang.Object
		{
			public const string AndroidId = "android_id";

			/// <summary>
			/// The stand-in device's fixed Android ID; no other setting is known.
			/// </summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				return name == AndroidId ? "5e7a1d2c3b4f6a80" : null;
			}
		}
	}
}
