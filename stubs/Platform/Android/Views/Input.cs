// Stand-in for Android (Mono.Android's Android.Views keys, surfaces and input method): what the app's keys, camera preview and keyboard calls need.
namespace Android.Views
{
	public enum Keycode
	{
		Back = 4
	}

	public class KeyEvent : Java.Lang.Object
	{
	}

	public enum SurfaceType
	{
		PushBuffers = 3
	}

	/// <summary>
	/// The drawing surface of a SurfaceView.
	/// </summary>
	public class Surface : Java.Lang.Object
	{
	}

	public interface ISurfaceHolder
	{
		void AddCallback(ISurfaceHolderCallback callback);
		void SetType(SurfaceType type);
		Surface Surface { get; }
	}

	public interface ISurfaceHolderCallback
	{
		void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
		void SurfaceCreated(ISurfaceHolder holder);
		void SurfaceDestroyed(ISurfaceHolder holder);
	}

	/// <summary>
	/// A view with a surface for the camera preview; the surface is created once the view is on
	/// screen and a callback is added.
	/// </summary>
	public class SurfaceView : View
	{
		readonly SurfaceHolderImpl SurfaceHolder;

		public SurfaceView(Android.Content.Context context) : base(context)
		{
			SurfaceHolder = new SurfaceHolderImpl();
		}

		public virtual ISurfaceHolder Holder => SurfaceHolder;

		sealed class SurfaceHolderImpl : ISurfaceHolder
		{
			public Surface Surface { get; } = new Surface();

			/// <summary>
			/// Tells the callback that the surface exists, after the current work.
			/// </summary>
			public void AddCallback(ISurfaceHolderCallback callback)
			{
				AndroidHost.MainThread.Post(() =>
				{
					callback.SurfaceCreated(this);
					callback.SurfaceChanged(this, Android.Graphics.Format.Opaque, 1280, 720);
				});
			}

			public void SetType(SurfaceType type)
			{
			}
		}
	}
}
namespace Android.Views.InputMethods
{
	[System.Flags]
	public enum HideSoftInputFlags
	{
		None = 0
	}

	[System.Flags]
	public enum ShowFlags
	{
		Implicit = 1
	}

	/// <summary>
	/// The soft keyboard; the Phone types from the console, so it has nothing to show.
	/// </summary>
	public sealed class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(System.IntPtr windowToken, HideSoftInputFlags flags) => true;

		public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) => true;
	}
}
