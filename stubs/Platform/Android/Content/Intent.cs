// Stand-in for Android (Mono.Android's Android.Content.Intent): what to start, with its extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		NewDocument = 524288,
		ClearTop = 67108864,
		NewTask = 268435456,
		SingleTop = 536870912
	}

	/// <summary>
	/// Names an activity (explicit) or an action for whoever answers it (implicit), with data
	/// and extras.
	/// </summary>
	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSearch = "android.intent.action.SEARCH";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		internal const string ActionChooser = "android.intent.action.CHOOSER";
		internal const string ExtraIntent = "android.intent.extra.INTENT";
		internal const string ExtraTitle = "android.intent.extra.TITLE";

		internal Type Component;
		internal ActivityFlags Flags;
		internal string MimeType;
		/// <summary>
		/// Android keeps an intent's categories as a set, so adding the same category twice leaves
		/// one entry; this list keeps every call's entry, duplicates included.
		/// </summary>
		internal readonly List<string> Categories = new List<string>();
		Bundle ExtrasBundle;

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public string Action { get; private set; }

		public Android.Net.Uri Data { get; private set; }

		/// <summary>
		/// The extras, or null when none were put.
		/// </summary>
		public Bundle Extras => ExtrasBundle;

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			MimeType = null;
			return this;
		}

		public Intent SetType(string type)
		{
			MimeType = type;
			Data = null;
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			MimeType = type;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent AddCategory(string category)
		{
			Categories.Add(category);
			return this;
		}

		/// <summary>
		/// Only the type is kept and the context is ignored, whereas Android builds the component
		/// from the context's package name and the class name.
		/// </summary>
		public Intent SetClass(Context packageContext, Type type)
		{
			Component = type;
			return this;
		}

		Intent Put(string name, object value)
		{
			if (ExtrasBundle == null)
				ExtrasBundle = new Bundle();
			ExtrasBundle.Values[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, bool value) => Put(name, value);
		public Intent PutExtra(string name, double value) => Put(name, value);
		public Intent PutExtra(string name, int[] value) => Put(name, value);
		public Intent PutExtra(string name, string[] value) => Put(name, value);
		public Intent PutExtra(string name, IParcelable value) => Put(name, value);
		public Intent PutExtra(string name, Java.IO.ISerializable value) => Put(name, value);

		T Get<T>(string name, T defaultValue)
		{
			object value = null;
			return ExtrasBundle != null && ExtrasBundle.Values.TryGetValue(name, out value) && value is T ? (T)value : defaultValue;
		}

		internal object GetExtra(string name) => Get<object>(name, null);

		public string GetStringExtra(string name) => Get<string>(name, null);
		public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
		public double GetDoubleExtra(string name, double defaultValue) => Get(name, defaultValue);
		public int[] GetIntArrayExtra(string name) => Get<int[]>(name, null);
		public Java.IO.ISerializable GetSerializableExtra(string name) => Get<Java.IO.ISerializable>(name, null);

		/// <summary>
		/// Wraps the intent in a chooser that lets the user pick the app that answers it.
		/// </summary>
		public static Intent CreateChooser(Intent target, string title)
		{
			// Unlike Android's createChooser, the target's URI grant-permission flags are not
			// copied onto the chooser intent, and the title extra is put even when it is null.
			return new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
		}
	}
}
