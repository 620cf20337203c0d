using System;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using AldeTro.UI.ListTemplate.Internal;
using AldeTro.UI.ListTemplate.Contract;

namespace AldeTro.UI.ListTemplate
{
	/// <summary>
	/// One section's rows. It can also be used as an adapter on its own, using registry view types
	/// without the header shift.
	/// </summary>
	public class TableSection : BaseAdapter<Cell>, IEnumerable<Cell>, IIndexable<Cell>
	{
		/// <summary>
		/// Gets or sets the caption of the section.
		/// </summary>
		/// <value>The text of the caption to be displayed.</value>
		public string Caption { get; set; }

		public override int Count
		{
			get { return Items.Count; }
		}

		public override int ViewTypeCount {
			// since an adapter can't be added to a TableView with no rows, safe to return 1 if there
			// are no registered types, if that is the case, none of them have been instansiated
			get { return Math.Max (1, ViewTypeRegistry.Count); }
		}

		public override Cell this[int index]
		{
			get { return Items[index]; }
		}

		private readonly List<Cell> Items = new List<Cell>();

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the section.
		/// </summary>
		/// <param name="caption">Caption to display for the section.</param>
		public TableSection(string caption = "")
		{
			this.Caption = caption;
		}

		#endregion

		#region Manipulation

		public void Add (Cell item)
		{
			Items.Add (item);
		}

		public void AddAll(IEnumerable<Cell> items)
		{
			Items.AddRange (items);
		}

		public void Insert (int index, Cell item)
		{
			Items.Insert (index, item);
		}

		public void Remove (Cell item)
		{
			// Removing an item that is not present only logs a message and does not throw.
			if (!Items.Remove (item))
				Console.WriteLine ("Attempted to remove an item which was not in the underlying list.");
		}

		/// <summary>
		/// Has the same effect as Clear.
		/// </summary>
		public void RemoveAll()
		{
			Items.RemoveRange (0, Items.Count);
		}

		public void Clear()
		{
			Items.Clear ();
		}

		#endregion

		#region BaseAdapter

		/// <summary>
		/// returns a View for the item in the Adapter at specified position
		/// </summary>
		/// <param name="position">Index of the item within the Adapter, zero origin</param>
		/// <param name="convertView">An existing View to use, may be null</param>
		/// <param name="parent">The parent ViewGroup of the Adapter</param>
		/// <returns>A View for the item in the Adapter at specified position</returns>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// An out-of-range position throws from List.
			var cell = this[position];

			// if no view to update, create one
			if (convertView == null)
				convertView = CreateView (cell.ViewLayoutID);

			// A recycled view may be missing the IDs this cell expects; on failure a new view is
			// inflated and tried once. A second failure is thrown to the caller.
			try {
				cell.ConfigureView (convertView);
			} catch (Exception e) {
				Console.WriteLine ("Error configuring supplied view: {0}", e);
				Console.WriteLine ("Attempting to recreate view from scratch.");

				convertView = CreateView (cell.ViewLayoutID);
				cell.ConfigureView (convertView);

			}
			// Greys out or blocks the row view whenever the cell cannot be selected.
			convertView.Enabled = cell.Selectable;

			return convertView;
		}

		private View CreateView(int viewLayoutID)
		{
			Console.WriteLine ("TemplateListAdapter: creating new view.");

			// Inflated with a null parent, so the root layout parameters in the XML are ignored.
			// The Application context means no activity theme is applied.
			using (var inflater = LayoutInflater.From (Application.Context)) {
				var view = inflater.Inflate (viewLayoutID, null);

				return view;
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override Java.Lang.Object GetItem(int position)
		{
			// Could wrap an Object around Cell but not could not reference the data later, 
			// returning the position object effectively does nothing
			return position;
		}

		public override int GetItemViewType (int position)
		{
			return ViewTypeRegistry.Get (this[position].GetType ());
		}

		public override bool IsEnabled (int position)
		{
			// Looks only at tap handlers; TableRoot uses Selectable, which also counts long-press
			// handlers and Enabled.
			return this[position].HasClick;
		}

		#endregion

		#region Enumeration

		/// <summary>
		/// Walks over a snapshot, so the section can be changed while it is being enumerated.
		/// </summary>
		public IEnumerator<Cell> GetEnumerator()
		{
			// not ideal since we're creating a new list for each one, but there won't be a clone
			// for non-generic enumerables and this method must be hit at least once anyway
			return Items.ToList().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
