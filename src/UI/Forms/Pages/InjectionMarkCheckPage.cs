/*
 * Shows a vet check of a horse's left and right jugular veins for one nomination, on a
 * Xamarin.Forms page. The constructor finds that nomination's observation in VetObservation.All,
 * or inserts a new one. Each time the page appears, it rebuilds its content with inputs bound to
 * that observation. When it disappears, it hands the observation to VetObservation.All.Update.
 */
using System.Collections.Generic;
using System.Linq;
using AldeTro.Models.Vetting;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
	public class InjectionMarkCheckPage : ContentPage
	{
		readonly VetObservation VetObservation;

		public InjectionMarkCheckPage(int horseID, int nominationID)
		{
			// The lookup matches on nominationID alone, and horseID is used only when a new
			// observation is created, so an existing record for the nomination is reused whatever
			// its horse.
			VetObservation = VetObservation.All.FirstOrDefault(o => o.NominationID == nominationID);
			if (VetObservation == null)
				VetObservation.All.Insert(VetObservation = new VetObservation(nominationID, horseID));

			BackgroundColor = Color.White;
			Title = "Vet check";
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The content is rebuilt on every appearance, so returning to the page replaces the
			// previous views with new ones bound to the same observation.
			FillTable();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// This runs on every disappearance, which includes pushing another page on top, not
			// only leaving this one.
			VetObservation.All.Update(VetObservation);
		}

		void FillTable()
		{
			var stackLayout = new StackLayout { Padding = 8, Spacing = 12 };
			foreach (var v in CreateJugularSection("Left Jugular", VetObservation.LeftJugular))
				stackLayout.Children.Add(v);
			foreach (var v in CreateJugularSection("Right Jugular", VetObservation.RightJugular))
				stackLayout.Children.Add(v);

			stackLayout.Children.Add(new Label { Text = "Comment", TextColor = UIConstants.SlateGrayForms });
			// The comment entry is bound to the whole observation, not to either jugular.
			stackLayout.Children.Add(new Entry { TextColor = Color.Black, Keyboard = UIConstants.SentenceKeyboard }.Bind(Entry.TextProperty, VetObservation, o => o.Comments));

			Content = new ScrollView { BackgroundColor = Color.White, Content = stackLayout };
		}

		/// <summary>
		/// Yields one jugular's views in display order: a heading, Size and Age text rows, a Mark
		/// switch row, then an 8-unit spacer that separates this section from the next.
		/// </summary>
		static IEnumerable<View> CreateJugularSection(string name, VetJugularObservation observation)
		{
			yield return new Label { Text = name, TextColor = UIConstants.SlateGrayForms };

			yield return new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
	            {
	                new Label { Text = "Size", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, WidthRequest = 50 },
	                new Entry { TextColor = Color.Black, Keyboard = UIConstants.SentenceKeyboard, HorizontalOptions = LayoutOptions.FillAndExpand }.Bind(Entry.TextProperty, observation, j => j.Size),
	            }
			};

			yield return new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
	            {
	                new Label { Text = "Age", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, WidthRequest = 50 },
	                new Entry { TextColor = Color.Black, Keyboard = UIConstants.SentenceKeyboard, HorizontalOptions = LayoutOptions.FillAndExpand }.Bind(Entry.TextProperty, observation, j => j.Age),
	            }
			};

			yield return new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
	            {
	                new Label { Text = "Mark", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, WidthRequest = 50 },
	                new Switch().Bind(Switch.IsToggledProperty, observation, j => j.Mark),
	            }
			};

			yield return new BoxView { HeightRequest = 8 };
		}
	}
}
