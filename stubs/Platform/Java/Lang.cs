// Stand-in for Java (Mono.Android's Java.Lang): the base object of every Java-bound type.
namespace Java.Lang
{
	/// <summary>
	/// Base of the Java-bound types; disposable like a JNI handle.
	/// </summary>
	public class Object : System.IDisposable
	{
		/// <summary>
		/// The boxed value when the object was made from a .NET value.
		/// </summary>
		readonly object Value;

		public Object()
		{
		}

		public Object(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		Object(object value)
		{
			Value = value;
		}

		/// <summary>
		/// Releases the object; further use is the caller's fault, as with a JNI handle.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public override string ToString()
		{
			return Value != null ? Value.ToString() : base.ToString();
		}

		public static implicit operator Object(int value) => new Object(value);

		public static implicit operator Object(string value) => value == null ? null : new Object(value);
	}
}
