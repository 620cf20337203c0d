/*
 * The base for list rows. A subclass names the layout to inflate through ViewLayoutID and fills an
 * inflated view in ConfigureView. The base holds the Tapped and LongClick handlers, which callers
 * fire through DoClick and DoLongClick. A row is Selectable only when Enabled is set and at least
 * one handler is attached.
 */
using System;
using AldeTro.UI.ListTemplate.Contract;
using AldeTro.UI.ListTemplate.Internal;
using Android.Views;

namespace AldeTro.UI.ListTemplate
{
	public abstract class Cell : IClickable, ILongClickable
	{
		public abstract int ViewLayoutID { get; }

		public abstract void ConfigureView (View view);

		public bool Enabled { get; set; }

		public event Action Tapped;
		public event Action LongClick;

		public bool HasClick {
			get { return this.Tapped != null; }
		}

		public bool HasLongClick{
			get { return this.LongClick != null; }
		}

		public virtual bool Selectable {
			get { return Enabled && (HasClick || HasLongClick); }
		}

		public object Tag { get; set; }

		protected Cell()
		{
			// The app's cell classes are registered up front; this adds a class from elsewhere
			// when its first instance is created.
			ViewTypeRegistry.Register (this.GetType ());
		}

		public void DoClick()
		{
			if ((object)this.Tapped != null) {
				this.Tapped();
			}
		}

		public void DoLongClick()
		{
			if ((object)this.LongClick != null) {
				this.LongClick();
			}
		}

		/// <summary>
		/// Drops every Tapped subscriber at once. The cell then stops being Selectable unless a
		/// LongClick handler remains.
		/// </summary>
		public void ClearClickHandler()
		{
			this.Tapped = null;
		}

		public void ClearLongClickHandler()
		{
			this.LongClick = null;
		}
	}
}
