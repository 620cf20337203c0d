// Stand-in for Android (Mono.Android's Android.Views.View and ViewGroup): the in-memory view tree that the Phone prints and taps.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		Top = 48
	}

	/// <summary>
	/// A context with a theme; activities derive from it.
	/// </summary>
	public class ContextThemeWrapper : ContextWrapper
	{
	}

	/// <summary>
	/// One element of a screen, found by its id and clicked by the Phone.
	/// </summary>
	public class View : Java.Lang.Object
	{
		static long NextToken = 1;
		readonly IntPtr Token = new IntPtr(System.Threading.Interlocked.Increment(ref NextToken));

		public View(Context context)
		{
			ViewContext = context;
		}

		internal Context ViewContext { get; }

		internal ViewGroup ParentGroup;

		/// <summary>
		/// The view's id (a Resource.Id value), or 0.
		/// </summary>
		public virtual int Id { get; set; }

		public virtual ViewStates Visibility { get; set; }

		public virtual bool Enabled { get; set; } = true;

		public virtual string ContentDescription { get; set; }

		/// <summary>
		/// Identifies the window the view is in, for the input method.
		/// </summary>
		public virtual IntPtr WindowToken => Token;

		public event EventHandler Click;

		/// <summary>
		/// The view itself when it has the id, else the first such view below it.
		/// </summary>
		public T FindViewById<T>(int id) where T : View
		{
			return FindView(id) as T;
		}

		internal virtual View FindView(int id)
		{
			return Id == id && id != 0 ? this : null;
		}

		internal Android.Graphics.Color Background;

		public virtual void SetBackgroundColor(Android.Graphics.Color color)
		{
			Background = color;
		}

		public virtual bool RequestFocus()
		{
			return Visibility == ViewStates.Visible && Enabled;
		}

		/// <summary>
		/// A tap on the view: its click handlers run when it is enabled.
		/// </summary>
		internal virtual bool PerformClick()
		{
			if (!Enabled)
				return false;
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		internal bool HasClickHandler => Click != null;

		/// <summary>
		/// The views directly below this one.
		/// </summary>
		internal virtual IEnumerable<View> ChildViews => Array.Empty<View>();
	}

	/// <summary>
	/// A view that holds other views.
	/// </summary>
	public abstract class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		public virtual void AddView(View child)
		{
			child.ParentGroup?.Children.Remove(child);
			child.ParentGroup = this;
			Children.Add(child);
		}

		internal override View FindView(int id)
		{
			var self = base.FindView(id);
			if (self != null)
				return self;
			foreach (var child in Children)
			{
				var found = child.FindView(id);
				if (found != null)
					return found;
			}
			return null;
		}

		internal override IEnumerable<View> ChildViews => Children;
	}

	/// <summary>
	/// A layout element the stand-in has no class for: it only holds its children.
	/// </summary>
	internal sealed class PlainViewGroup : ViewGroup
	{
		public PlainViewGroup(Context context) : base(context)
		{
		}
	}
}
