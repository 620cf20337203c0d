// Stand-in for Android (Mono.Android's Android.Content.ISharedPreferences): named settings kept in a file.
namespace Android.Content
{
	/// <summary>
	/// A named set of settings.
	/// </summary>
	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		string GetString(string key, string defValue);
		int GetInt(string key, int defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	/// <summary>
	/// Changes to a set of settings, written by Commit.
	/// </summary>
	public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		bool Commit();
	}
}
