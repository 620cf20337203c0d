/*
 * Holds a list of options and a selected string value; setting SelectedValue raises ValueChanged.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AldeTro.UI.Forms
{
	public class SegmentedControl : Xamarin.Forms.View, IViewContainer<SegmentedControlOption>
	{
		public delegate void ValueChangedEventHandler(object sender, System.EventArgs e);

		public IList<SegmentedControlOption> Children { get; set; }

		public SegmentedControl()
		{
			Children = new List<SegmentedControlOption>();
		}

		public event ValueChangedEventHandler ValueChanged;

		string selectedValue;

		public string SelectedValue
		{
			get { return selectedValue; }
			// Raises ValueChanged on every assignment, even when the value is unchanged or null.
			// With no handlers attached, it only stores the value.
			set 
			{ 
				selectedValue = value;

				if (ValueChanged != null)
					ValueChanged(this, EventArgs.Empty);
			}
		}
	}
}
