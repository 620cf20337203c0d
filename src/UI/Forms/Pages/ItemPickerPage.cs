/*
 * Shows a list of AdHocValueListValue items by their Value text, in black on a white list, and
 * reports the item the user taps. A tap stores the item in SelectedItem, raises ItemSelectedEvent
 * with this page as sender and the tap arguments, then pops the page through FormsNavigator.
 * Subscribers can therefore read the chosen item from SelectedItem on the sender while handling
 * the event.
 */
using System;
using Xamarin.Forms;
using AldeTro.Composites;

namespace AldeTro.UI.Forms.Pages
{
    public class ItemPickerPage : ContentPage
    {
        private readonly FormsNavigator FormsNavigator = new FormsNavigator();

        private AdHocValueListValue[] ItemSource;
        public AdHocValueListValue SelectedItem;

        public PickerCell Cell;

        private ListView ListView;

        public ItemPickerPage(string title, AdHocValueListValue[] itemSource, PickerCell cell)
        {
            this.Title = title;
            this.ItemSource = itemSource;
            this.Cell = cell;
            
            this.Content = ListView = new ListView
            {
                BackgroundColor = Color.White,
                SeparatorColor = Color.White,
                HasUnevenRows = true,
            };

            this.FillList();
        }

        public event EventHandler ItemSelectedEvent;

        void FillList()
        {
            ListView.ItemsSource = this.ItemSource;

            this.ListView.ItemTapped += async (s, e) =>
            {
                // SelectedItem is set before the event fires so handlers can read it, and the page
                // is popped only after the handlers return.
                SelectedItem = (AdHocValueListValue)e.Item;
                this.ItemSelectedEvent?.Invoke(this, e);
                await this.FormsNavigator.PopPage(this.Navigation);
            };

            var cell = new DataTemplate(typeof(BlackTextCell));
            // Each row's text binds to the item's Value property, so the items must expose it.
            cell.SetBinding(TextCell.TextProperty, nameof(AdHocValueListValue.Value));
            ListView.ItemTemplate = cell;
        }

        internal class BlackTextCell : TextCell
        {
            public BlackTextCell()
            {
                TextColor = Color.Black;
            }
        }
    }
}
