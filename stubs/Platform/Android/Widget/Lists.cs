// Stand-in for Android (Mono.Android's Android.Widget lists and adapters): a ListView that asks its adapter for row views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// Supplies the rows of a list.
	/// </summary>
	public interface IListAdapter : Android.Runtime.IJavaObject
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		bool IsEnabled(int position);
	}

	/// <summary>
	/// Base of the app's adapters.
	/// </summary>
	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		protected BaseAdapter()
		{
		}

		protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual int GetItemViewType(int position) => 0;

		public virtual int ViewTypeCount => 1;

		public virtual bool IsEnabled(int position) => true;

		/// <summary>
		/// The lists ask for their rows again each time they are shown, so there is nothing to
		/// tell them.
		/// </summary>
		public virtual void NotifyDataSetChanged()
		{
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	/// <summary>
	/// An adapter over a list of items, each shown as the text of the resource's TextView.
	/// </summary>
	public class ArrayAdapter : BaseAdapter
	{
		internal readonly List<object> Objects = new List<object>();
		readonly Context Context;
		readonly int Resource;

		public ArrayAdapter(Context context, int textViewResourceId)
		{
			Context = context;
			Resource = textViewResourceId;
		}

		public override int Count => Objects.Count;

		public override Java.Lang.Object GetItem(int position) => Objects[position]?.ToString();

		public override long GetItemId(int position) => position;

		/// <summary>
		/// Inflates the resource, whose root must be a TextView, and shows the item's text.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? AndroidHost.AppResources.Inflate(Context, Resource, null);
			var text = view as TextView;
			if (text == null)
				throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
			text.Text = Objects[position]?.ToString();
			return view;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
		{
		}

		public void Add(T item)
		{
			Objects.Add(item);
		}

		public void Insert(T item, int index)
		{
			Objects.Insert(index, item);
		}
	}

	/// <summary>
	/// A view showing adapter rows, with item click events.
	/// </summary>
	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		internal void RaiseItemClick(View view, int position, long id)
		{
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
		}

		/// <summary>
		/// Raises ItemLongClick and tells whether a handler took it.
		/// </summary>
		internal bool RaiseItemLongClick(View view, int position, long id)
		{
			var args = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick?.Invoke(this, args);
			return ItemLongClick != null && args.Handled;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Position = position;
			}

			public int Position { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Position = position;
			}

			public bool Handled { get; set; }

			public int Position { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		protected AbsListView(Context context) : base(context)
		{
		}

		public virtual bool FastScrollEnabled { get; set; }

		public virtual bool FastScrollAlwaysVisible { get; set; }

		/// <summary>
		/// The Phone shows every row at once, so the list never scrolls.
		/// </summary>
		public event EventHandler<ScrollEventArgs> Scroll;

		public class ScrollEventArgs : EventArgs
		{
		}
	}

	/// <summary>
	/// A list of rows from its adapter.
	/// </summary>
	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}

		public virtual IListAdapter Adapter { get; set; }
	}
}
