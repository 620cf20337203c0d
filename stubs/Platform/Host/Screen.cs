// Stand-in for Android: the window manager's part, holding the dialogs on screen, the toasts and what went to the world outside.
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace AndroidHost
{
	/// <summary>
	/// What is on screen besides the activity: open dialogs (the last on top), toasts and the
	/// messages, calls and SMS the app sent out, kept until the Phone takes them.
	/// </summary>
	public static class Screen
	{
		static readonly object Gate = new object();
		static readonly List<Dialog> DialogList = new List<Dialog>();
		static readonly List<string> ToastList = new List<string>();
		static readonly List<string> EventList = new List<string>();

		/// <summary>
		/// The dialogs on screen, bottom first.
		/// </summary>
		public static IReadOnlyList<Dialog> Dialogs
		{
			get
			{
				lock (Gate)
					return DialogList.ToArray();
			}
		}

		internal static void AddDialog(Dialog dialog)
		{
			lock (Gate)
				DialogList.Add(dialog);
		}

		internal static void RemoveDialog(Dialog dialog)
		{
			lock (Gate)
				DialogList.Remove(dialog);
		}

		/// <summary>
		/// Closes the windows of an activity that is gone, as Android does when it leaks them.
		/// </summary>
		internal static void DropDialogs(Activity activity)
		{
			lock (Gate)
			{
				foreach (var dialog in DialogList.Where(d => d.Context?.OwnerActivity == activity).ToList())
				{
					dialog.Showing = false;
					DialogList.Remove(dialog);
				}
			}
		}

		internal static void AddToast(string text)
		{
			lock (Gate)
				ToastList.Add(text);
		}

		/// <summary>
		/// Records something the device did outside the app (an SMS sent, a file recorded).
		/// </summary>
		public static void AddEvent(string text)
		{
			lock (Gate)
				EventList.Add(text);
		}

		/// <summary>
		/// Takes the toasts shown since the last call.
		/// </summary>
		public static List<string> TakeToasts()
		{
			lock (Gate)
			{
				var list = ToastList.ToList();
				ToastList.Clear();
				return list;
			}
		}

		/// <summary>
		/// Takes the device events since the last call.
		/// </summary>
		public static List<string> TakeEvents()
		{
			lock (Gate)
			{
				var list = EventList.ToList();
				EventList.Clear();
				return list;
			}
		}

		internal static void Clear()
		{
			lock (Gate)
			{
				foreach (var dialog in DialogList)
					dialog.Showing = false;
				DialogList.Clear();
			}
		}
	}
}
