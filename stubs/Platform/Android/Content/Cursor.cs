// Stand-in for Android (Mono.Android's Android.Database cursor and ContentResolver.Query): the media store answers a file URI with its path.
using Android.Net;

namespace Android.Database
{
	/// <summary>
	/// Rows of a content query.
	/// </summary>
	public interface ICursor : System.IDisposable
	{
		bool MoveToFirst();
		int GetColumnIndexOrThrow(string columnName);
		string GetString(int columnIndex);
	}
}
namespace Android.Content
{
	public partial class ContentResolver
	{
		/// <summary>
		/// The media store's one row for a file URI: its _data column is the file's path.
		/// </summary>
		public Android.Database.ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			return new FileCursor(projection, AndroidHost.DeviceStorage.PathOf(uri));
		}

		sealed class FileCursor : Java.Lang.Object, Android.Database.ICursor
		{
			readonly string[] Columns;
			readonly string Path;

			public FileCursor(string[] columns, string path)
			{
				Columns = columns;
				Path = path;
			}

			public bool MoveToFirst() => true;

			public int GetColumnIndexOrThrow(string columnName)
			{
				var index = System.Array.IndexOf(Columns, columnName);
				if (index < 0 || columnName != Android.Provider.MediaStore.MediaColumns.Data)
					throw new System.ArgumentException("column '" + columnName + "' does not exist");
				return index;
			}

			public string GetString(int columnIndex) => Path;
		}
	}
}
