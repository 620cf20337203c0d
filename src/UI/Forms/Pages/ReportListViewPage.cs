/*
 * Shows report rows as a grouped list of name and value pairs. The constructor only stores the
 * rows and creates an empty ListView. Each OnAppearing rebuilds the source from the current rows,
 * taking each row's RowFields dictionary as one group whose entries become cells. Cells bind to
 * the Key and Value of each entry, group headers are blank labels, and taps clear the selection.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using AldeTro.Composites;
using System.Collections.ObjectModel;

namespace AldeTro.UI.Forms.Pages
{
    public class ReportListViewPage : ContentPage
    {
        /// <summary>
        /// Held by reference; SetUpListView copies from it on each appearance, so later changes
        /// show only on the next OnAppearing.
        /// </summary>
        ObservableCollection<ReportRow> ReportRowCollection;
        ObservableCollection<Dictionary<string, string>> RowDictionaryCollection;
        

        ListView ListView;

        public ReportListViewPage(ObservableCollection<ReportRow> rows, string title)
            : base()
        {
            ReportRowCollection = rows;

            BackgroundColor = Color.White;
            Title = title;
            Content = ListView = new ListView();
        }

        protected override void OnAppearing()
        {
            SetUpListView();
        }

        void SetUpListView()
        {
            // A new collection is built on every call, so the list reflects the rows as they are
            // at that moment.
            RowDictionaryCollection = new ObservableCollection<Dictionary<string, string>>();

            foreach(ReportRow row in ReportRowCollection)
            {
                RowDictionaryCollection.Add( row.RowFields );
            }

            ListView.ItemsSource = RowDictionaryCollection;

            ListView.BackgroundColor = Color.White;

            ListView.ItemTemplate = CreateItemTemplate();

            // With grouping on, each dictionary is enumerated as a group of KeyValuePair entries,
            // which is why the item template binds to Key and Value.
            ListView.IsGroupingEnabled = true;
            // Headers are empty labels with no binding, so groups are separated without titles.
            ListView.GroupHeaderTemplate = new DataTemplate( () =>
            {
                return new ViewCell()
                {
                    View = new Label()
                };
            });

            ListView.ItemTapped += 
                delegate( object s, ItemTappedEventArgs e )
                {
                    // Clearing SelectedItem after each tap keeps rows from staying highlighted;
                    // the list has no other tap action.
                    if ( e.Item == null )
                    {
                        return;
                    }

                    ( ( ListView )s ).SelectedItem = null;
                };
        }


        /// <summary>
        /// Each cell puts the field name in a bold label 150 units wide with its value beside it,
        /// so values line up in one column.
        /// </summary>
        DataTemplate CreateItemTemplate()
        {
            return new DataTemplate( () =>
            {
                var stackLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = new Thickness( 10, 5, 10, 5 )
                };

                var labelKey = 
                    new Label()
                    { 
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Start,
                        MinimumWidthRequest = 150,
                        TextColor = Color.Black,
                        WidthRequest = 150
                    };
                labelKey.SetBinding( Label.TextProperty, "Key" );
                stackLayout.Children.Add( labelKey );

                var labelValue = new Label() 
                { 
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = Color.Black
                };
                labelValue.SetBinding( Label.TextProperty, "Value" );
                stackLayout.Children.Add( labelValue );

                return new ViewCell()
                {
                    View = stackLayout
                };
            } );
        }
    }
}
