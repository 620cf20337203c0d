// Stand-in for Android (Mono.Android's Android.App.ListActivity): an activity around one list.
using Android.Widget;
using AndroidHost;

namespace Android.App
{
	/// <summary>
	/// An activity whose content holds a ListView with the id android:id/list; without a content
	/// view it shows a plain list.
	/// </summary>
	public class ListActivity : Activity
	{
		/// <summary>
		/// The list of the content view.
		/// </summary>
		public virtual ListView ListView
		{
			get
			{
				if (ContentView == null)
					ContentView = new ListView(this) { Id = Android.Resource.Id.List };
				var list = FindViewById<ListView>(Android.Resource.Id.List);
				if (list == null)
					throw new System.InvalidOperationException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
				return list;
			}
		}

		/// <summary>
		/// Sets the content; an adapter given before goes to the new content's list, as on Android.
		/// </summary>
		public override void SetContentView(int layoutResID)
		{
			var adapter = ContentView?.FindViewById<ListView>(Android.Resource.Id.List)?.Adapter;
			base.SetContentView(layoutResID);
			if (adapter != null)
				ListAdapter = adapter;
		}

		/// <summary>
		/// The adapter of the list.
		/// </summary>
		public virtual IListAdapter ListAdapter
		{
			get { return ListView.Adapter; }
			set { ListView.Adapter = value; }
		}
	}
}
