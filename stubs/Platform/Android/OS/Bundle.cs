// Stand-in for Android (Mono.Android's Android.OS.Bundle and IParcelable): a map of values.
using System.Collections.Generic;

namespace Android.OS
{
	/// <summary>
	/// Marks a value that can travel in an intent extra.
	/// </summary>
	public interface IParcelable
	{
	}

	/// <summary>
	/// Named values, as carried by intents.
	/// </summary>
	public sealed class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public int GetInt(string key) => Values.TryGetValue(key, out var v) && v is int i ? i : 0;

		public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
	}
}
