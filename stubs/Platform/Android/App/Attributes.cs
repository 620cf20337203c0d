// Stand-in for Android (Mono.Android's Android.App attributes): manifest entries written as attributes.
using System;

namespace Android.App
{
	/// <summary>
	/// Declares an activity; the host reads Label for the title and MainLauncher for the start.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public bool Exported { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool Debuggable { get; set; }
	}

	/// <summary>
	/// The actions an activity answers; the host resolves implicit intents by them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name)
		{
		}

		public string Resource { get; set; }
	}

	public sealed class SearchManager : Java.Lang.Object
	{
		public const string Query = "query";
	}

	/// <summary>
	/// An intent sent later on the app's behalf; the app only passes null.
	/// </summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
	}
}
