/*
 * A tab activity base that shows an Up/home button in the action bar whenever one exists, and
 * closes the activity when that button is pressed. The setter keeps the stored flag and the action
 * bar in step.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;

namespace AldeTro.UI.Activities
{
    public class AldeTroTabActivity : TabActivity
    {
        private bool _showBackButton;
        public bool ShowBackButton
        {
            get
            {
                return this._showBackButton;
            }
            set
            {
                // Turning the button on needs an action bar; turning it off is allowed without
                // one.
                if (value && this.ActionBar == null)
                {
                    throw new InvalidOperationException("Cannot set ShowBackButton to true on an activity which does not have an ActionBar.");
                }
                
                this._showBackButton = value;
                
                if (this.ActionBar != null)
                {
                    this.ActionBar.SetDisplayHomeAsUpEnabled(value);
                    this.ActionBar.SetHomeButtonEnabled(value);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Set on every start, so the button appears exactly when an action bar is present.
            this.ShowBackButton = this.ActionBar != null;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }
            
            return base.OnOptionsItemSelected(item);
        }
    }
}
