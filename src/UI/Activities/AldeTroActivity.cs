/*
 * Base activity that turns the action bar's home arrow into a back button. Each OnStart enables
 * the arrow whenever an ActionBar exists, and selecting that menu item finishes the activity.
 */
using System;
using Android.App;
using Android.Views;

namespace AldeTro.UI.Activities
{
    public class AldeTroActivity : Activity
    {
        private bool _showBackButton;
        public bool ShowBackButton
        {
            get { return _showBackButton; }
            // Setting true needs an ActionBar, while false is accepted without one and only
            // touches the bar if it exists.
            set
            {
                if (value && ActionBar == null)
                {
                    throw new InvalidOperationException("Cannot set ShowBackButton to true on an activity which does not have an ActionBar.");
                }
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
            // This runs on every start, so any value assigned earlier is overwritten with whether
            // the ActionBar exists.
            ShowBackButton = ActionBar != null;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // We don't know how to use R.Id.home because it is an Android library resource
            if (item.ItemId == 16908332)
            {
                // Finishing returns to whatever lies beneath on the back stack, and returning true
                // consumes the event.
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
