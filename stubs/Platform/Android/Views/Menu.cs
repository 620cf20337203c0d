// Stand-in for Android (Mono.Android's Android.Views menus): options menus filled from the app's menu XML or in code.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
	public interface IMenu : Android.Runtime.IJavaObject
	{
		IMenuItem Add(string title);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem FindItem(int id);
		void Clear();
		void RemoveItem(int id);
	}

	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		IMenuItem SetTitle(string title);
		IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
	}

	public interface IMenuItemOnMenuItemClickListener
	{
		bool OnMenuItemClick(IMenuItem item);
	}

	/// <summary>
	/// The items of an options menu in order.
	/// </summary>
	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		public IMenuItem Add(string title) => Add(0, 0, 0, title);

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Title = title, Order = order };
			var i = Items.Count;
			while (i > 0 && Items[i - 1].Order > order)
				i--;
			Items.Insert(i, item);
			return item;
		}

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

		public void Clear() => Items.Clear();

		/// <summary>
		/// Every item with the id is removed; Android's menu removes only the first item with that
		/// id.
		/// </summary>
		public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public string Title;
		public int Order;
		public bool Visible = true;
		public IMenuItemOnMenuItemClickListener Listener;

		public IMenuItem SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
		{
			Listener = menuItemClickListener;
			return this;
		}
	}

	/// <summary>
	/// Fills a menu from the app's menu XML.
	/// </summary>
	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context)
		{
		}

		public virtual void Inflate(int menuRes, IMenu menu)
		{
			// The cast accepts only this stub's Menu, so any other IMenu implementation throws
			// InvalidCastException, while Android inflates into any menu it is given.
			AndroidHost.AppResources.InflateMenu(menuRes, (Menu)menu);
		}
	}

	/// <summary>
	/// Builds views from the app's layout XML.
	/// </summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context Context;

		LayoutInflater(Context context)
		{
			Context = context;
		}

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public virtual View Inflate(int resource, ViewGroup root)
		{
			return AndroidHost.AppResources.Inflate(Context, resource, root);
		}
	}
}
