// Stand-in for Android (Mono.Android's Android.Runtime): JNI handle types and the resource id hook.
namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2
	}

	/// <summary>
	/// Marks an enum parameter bound from a Java int.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.All)]
	public sealed class GeneratedEnumAttribute : System.Attribute
	{
	}

	/// <summary>
	/// A Java-bound interface; disposable like its handle.
	/// </summary>
	public interface IJavaObject : System.IDisposable
	{
	}

	public static class ResourceIdManager
	{
		/// <summary>
		/// Resource ids are the compiled constants here, so there is nothing to update.
		/// </summary>
		public static void UpdateIdValues()
		{
		}
	}
}
