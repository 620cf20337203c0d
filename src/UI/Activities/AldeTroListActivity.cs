/*
 * Base list screen that passes ListView taps and long presses to the Cell at that position, which
 * handles them itself through IClickable or ILongClickable. The handlers are attached in OnStart
 * and OnResume and removed in OnPause. The action bar's Home button closes the activity.
 */
using System;
using Android.App;
using Android.Widget;
using AldeTro.UI.ListTemplate;
using AldeTro.UI.ListTemplate.Contract;

namespace AldeTro.UI.Activities
{
    public class AldeTroListActivity : ListActivity
    {
        private bool _showBackButton = false;
        public bool ShowBackButton
        {
            get { return _showBackButton; }
            set
            {
                // Turning the button off needs no ActionBar, and then only the field changes.
                if (value && ActionBar == null)
                    throw new InvalidOperationException("Cannot set ShowBackButton to true on an activity which does not have an ActionBar.");

                _showBackButton = value;
                if (ActionBar != null)
                {
                    ActionBar.SetDisplayHomeAsUpEnabled(value);
                    ActionBar.SetHomeButtonEnabled(value);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // OnStart is followed by OnResume, and both register the handlers, so removing them
            // first keeps each handler attached once and each click fires once.
            DeregisterEvents();
            RegisterEvents();

            // The button is shown whenever an action bar exists, which also keeps the setter from
            // throwing.
            ShowBackButton = ActionBar!=null;
        }

        protected override void OnResume()
        {
            base.OnResume();

            DeregisterEvents();
            RegisterEvents();
        }

        protected override void OnPause()
        {
            base.OnPause();

            DeregisterEvents();
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // Home is the up button enabled by ShowBackButton, and finishing returns to the
            // activity beneath.
            if (item.ItemId == global::Android.Resource.Id.Home) //see http://developer.android.com/training/implementing-navigation/ancestral.html#SupportingAPI4
            {
                this.Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void RegisterEvents()
        {
            this.ListView.ItemClick += this.ForwardListViewItemClick;
            this.ListView.ItemLongClick += this.ForwardListViewItemLongClick;
        }

        private void DeregisterEvents()
        {
            this.ListView.ItemClick -= this.ForwardListViewItemClick;
            this.ListView.ItemLongClick -= this.ForwardListViewItemLongClick;
        }

        private void ForwardListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var clickable = this.GetItemAtPosition(e.Position) as IClickable;
            if (clickable != null)
                clickable.DoClick();
        }

        private void ForwardListViewItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            var longClickable = this.GetItemAtPosition(e.Position) as ILongClickable;
            if (longClickable != null)
            {
                longClickable.DoLongClick();
                // Only a long press that a cell took is marked handled, so the others fall through
                // to normal handling.
                e.Handled = true;
            }
        }

        /// <summary>
        /// After the warning this returns null, and both forwarders then do nothing.
        /// </summary>
        private Cell GetItemAtPosition(int position)
        {
            var indexable = this.ListAdapter as IIndexable<Cell>;
            if (indexable != null)
                return indexable[position];

            MessageBox.Show("Warning: ListAdapter does not implement IIndexable. Unable to forward event");
            return null;
        }
    }
}
