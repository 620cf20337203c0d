/*
 * Flattens a list of TableSection adapters into one Android list adapter, with a header row before
 * each section's cells. Every lookup walks the sections in order, counting headers and cells until
 * it reaches the requested flat position, so its cost grows with the rows before it. Header
 * captions live in a separate ArrayAdapter, which Add and Insert keep in the same order as
 * Sections. Each caption is copied when its section is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using AldeTro.UI.ListTemplate.Internal;
using AldeTro.UI.ListTemplate.Contract;

namespace AldeTro.UI.ListTemplate
{
	public class TableRoot : BaseAdapter, IIndexable<Cell>
	{
		private readonly ArrayAdapter<string> HeaderAdapter = new ArrayAdapter<string> (Application.Context, 2131427382);
		private readonly List<Section> Sections = new List<Section>();

		private sealed class Section
		{
			public string Title { get; }
			public TableSection Adapter { get; }

			public Section(string title, TableSection adapter)
			{
				Title = title;
				Adapter = adapter;
			}
		}

		public override int Count
		{
			get
			{
				var c = 0;
				foreach (var section in Sections)
					c += section.Adapter.Count + 1;
				return c;
			}
		}

		public TableSection[] Adapters => Sections.Select(s => s.Adapter).ToArray();

		public Cell this[int index]
		{
			get { return GetItemAtPosition(index); }
		}

		public TableRoot()
		{
		}

		public TableRoot(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public void Add (TableSection adapter)
		{
			var caption = adapter.Caption;
			HeaderAdapter.Add (caption);

			Sections.Add (new Section (caption, adapter));
		}

		public void Insert (int index, TableSection adapter)
		{
			var caption = adapter.Caption;
			HeaderAdapter.Insert (caption, index);

			Sections.Insert (index, new Section (caption, adapter));
		}

		public override int ViewTypeCount {
			// the header layout is an extra type
			get { return ViewTypeRegistry.Count + 1; }
		}

		/// <summary>
		/// Headers take type 0, and each cell class takes its registry index plus one, matching
		/// ViewTypeCount. This way a recycled view only comes back to a row of the same class.
		/// </summary>
		public override int GetItemViewType (int position)
		{
			var item = GetItemAtPosition (position);

			// type #0 is reserved for the headers
			return item == null ? 0 : ViewTypeRegistry.Get (item.GetType ()) + 1;
		}

		/// <summary>
		/// pos counts headers passed and offset counts cells passed, so pos + offset is the flat
		/// position under test. With section A (2 cells) and section B (1 cell), position 0 is A's
		/// header, 1 and 2 are A's cells, 3 is B's header and 4 is B's cell. Position 3 yields
		/// null, and so does any position past Count.
		/// </summary>
		public Cell GetItemAtPosition(int position)
		{

			var pos = 0;
			var offset = 0;

			foreach (var section in Sections)
			{
				if (position == pos + offset)
					return null;

				pos++;

				foreach (var item in section.Adapter)
				{
					if (position == (pos + offset))
						return item;

					offset++;
				}
			}

			return null;
		}

		public override bool IsEnabled (int position)
		{
			var item = GetItemAtPosition (position);
			return item != null && item.Selectable;
		}

		/// <summary>
		/// Uses the same walk as GetItemAtPosition. For a header, pos is the section's index, which
		/// is also its caption's index in HeaderAdapter.
		/// </summary>
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var pos = 0;
			var offset = 0;

			foreach (var section in Sections)
			{
				if (position == pos + offset)
					return HeaderAdapter.GetView (pos, convertView, parent);

				pos++;

				var adapter = section.Adapter;
				for (var i = 0; i < adapter.Count; i++)
				{
					if (position == (pos + offset))
						return section.Adapter.GetView(i, convertView, parent);

					offset++;
				}
			}

			return null; // This shouldn't be reachable since the count of the root adapter is equivalent to the sections and headers
		}

		public override long GetItemId(int position) => position;

		public override Java.Lang.Object GetItem(int position) => position;
	}
}
