/*
 * A Forms list cell that shows a caption over an optional detail line in a padded vertical stack,
 * with an optional accessory view to the right in its own container. Text, Detail and their colors
 * are bindable. Their change callbacks push each new value into the private labels, and a label
 * whose text is null or empty is hidden. The constructor builds the horizontal body. The
 * AccessoryView setter later adds to or removes from that body.
 */
using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Forms
{
	public class AccessoryViewCell : Xamarin.Forms.ViewCell
	{
		private readonly Xamarin.Forms.Label CaptionLabel;
		private readonly Xamarin.Forms.Label DetailLabel;
		private Xamarin.Forms.View _accessoryView;
		private Xamarin.Forms.Layout _accessoryViewContainer;

		public Xamarin.Forms.View AccessoryView
		{
			get { return _accessoryView; }
			set
			{
				// This cast only holds while View is still the horizontal StackLayout built in the
				// constructor. If a different View is assigned to the cell, every later set of
				// AccessoryView throws here.
				var body = (Xamarin.Forms.StackLayout)View;

				// The previous container is removed first, so setting AccessoryView repeatedly
				// replaces the accessory rather than stacking several. Setting null just removes
				// it.
				if (_accessoryViewContainer != null)
					body.Children.Remove(_accessoryViewContainer);

				_accessoryView = value;

				if (_accessoryView != null)
				{
					_accessoryView.HorizontalOptions = Xamarin.Forms.LayoutOptions.Center;
					var container = new Xamarin.Forms.StackLayout { Orientation = Xamarin.Forms.StackOrientation.Vertical, VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand };

					// The container goes after the text stack, so it sits at the right. Because
					// the text stack is FillAndExpand, the text takes the remaining width and the
					// accessory keeps its own size.
					body.Children.Add(_accessoryViewContainer = container);
					container.Children.Add(_accessoryView);
				}
			}
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public Xamarin.Forms.Color TextColor
		{
			get { return (Xamarin.Forms.Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}

		public string Detail
		{
			get { return (string)GetValue(DetailProperty); }
			set { SetValue(DetailProperty, value); }
		}

		public Xamarin.Forms.Color DetailColor
		{
			get { return (Xamarin.Forms.Color)GetValue(DetailColorProperty); }
			set { SetValue(DetailColorProperty, value); }
		}

		public AccessoryViewCell()
		{
			CaptionLabel = new Xamarin.Forms.Label { VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center, VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand };
			DetailLabel = new Xamarin.Forms.Label { VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center, VerticalOptions = Xamarin.Forms.LayoutOptions.Center };
			Text = null;
			Detail = null;
			TextColor = Xamarin.Forms.Color.Black;
			DetailColor = UIConstants.SlateGrayForms;

			var body = new Xamarin.Forms.StackLayout
			{
				Orientation = Xamarin.Forms.StackOrientation.Horizontal,
				Children =
						   {
							   new Xamarin.Forms.StackLayout
							   {
								   Orientation = Xamarin.Forms.StackOrientation.Vertical,
								   HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
								   Padding = new Xamarin.Forms.Thickness(16, 2),
								   Spacing = 0,
								   Children =
												{
													CaptionLabel,
													DetailLabel
												}
							   }
						 }
			};

			this.View = body;
		}

		/// <summary>
		/// The work is done in propertyChanging with newValue, so the label gets the new text as
		/// the value is set. For example, Text = "" or null hides the caption label, and any other
		/// text shows it again.
		/// </summary>
		public static Xamarin.Forms.BindableProperty TextProperty = BindablePropertyX.Create<AccessoryViewCell, string>(c => c.Text, default(string),
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				var cell = (AccessoryViewCell)bindable;
				cell.CaptionLabel.Text = (string)newValue;
				cell.CaptionLabel.IsVisible = !string.IsNullOrEmpty((string)newValue);
			});

		/// <summary>
		/// The default here is Color.Default, but the constructor assigns Black to the caption and
		/// SlateGrayForms to the detail, so a new cell starts with those colors.
		/// </summary>
		public static Xamarin.Forms.BindableProperty TextColorProperty = BindablePropertyX.Create<AccessoryViewCell, Xamarin.Forms.Color>(c => c.TextColor, Xamarin.Forms.Color.Default,
			propertyChanging: (bindable, oldValue, newValue) => { ((AccessoryViewCell)bindable).CaptionLabel.TextColor = (Xamarin.Forms.Color)newValue; });

		public static Xamarin.Forms.BindableProperty DetailProperty = BindablePropertyX.Create<AccessoryViewCell, string>(c => c.Detail, default(string),
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				var cell = (AccessoryViewCell)bindable;
				cell.DetailLabel.Text = (string)newValue;
				cell.DetailLabel.IsVisible = !string.IsNullOrEmpty((string)newValue);
			});

		public static Xamarin.Forms.BindableProperty DetailColorProperty = BindablePropertyX.Create<AccessoryViewCell, Xamarin.Forms.Color>(c => c.DetailColor, Xamarin.Forms.Color.Default,
			propertyChanging: (bindable, oldValue, newValue) => { ((AccessoryViewCell)bindable).DetailLabel.TextColor = (Xamarin.Forms.Color)newValue; });
	}
}
