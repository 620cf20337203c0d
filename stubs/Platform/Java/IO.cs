// Stand-in for Java (Mono.Android's Java.IO): files by path on the device's storage.
namespace Java.IO
{
	/// <summary>
	/// Marks a Java object that can travel in an intent extra.
	/// </summary>
	public interface ISerializable
	{
	}

	/// <summary>
	/// A path on the device; nothing is created until the caller writes there.
	/// </summary>
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path;
		}

		public File(File parent, string child)
		{
			Path = System.IO.Path.Combine(parent.Path, child);
		}

		/// <summary>
		/// The path as given.
		/// </summary>
		public string Path { get; }

		/// <summary>
		/// The full path.
		/// </summary>
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

		public override string ToString() => Path;
	}
}
