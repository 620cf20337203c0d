/*
 * Edits one communications number (description, type, number, preferred flag) in a one-section
 * list and hands the edited values back to the calling activity instead of saving them. Start
 * passes an id. OnCreate loads the matching record into the fields when that id is nonzero, then
 * BuildTable binds those fields to cells whose tap handlers update both the field and the cell.
 * Choosing Save in the options menu packs the fields into a result intent under the Args keys and
 * finishes the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AldeTro.UI;
using AldeTro.UI.ListTemplate;
using System;
using System.Linq;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Edit Numbers", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PersonEditCommsActivty : AldeTroListActivity
    {
        /// <summary>
        /// Extra keys shared by the launch intent and the result intent; a caller reading the
        /// returned values must use these same names.
        /// </summary>
        public static class Args {
            public const string CommsId = "commsId";
            public const string Description = "description";
            public const string Number = "number";
            public const string Type = "type";
            public const string Preferred = "preferred";
        }

        /// <summary>
        /// Choices offered by the Description and Type pickers. The description handler compares
        /// against these exact strings to work out the type, so renaming an entry here means
        /// changing that comparison too.
        /// </summary>
        private string[] CommsDescriptions = new string[] { "Phone Work", "Phone Home", "Fax Work", "Fax Home", "Mobile" };
        private string[] CommsTypes = new string[] { "Fax", "Mobile", "Phone" };

        private string _description;
        private string _number;
        private string _type;
        private bool _preferred;
        private int _commsId;

        public static void Start(Activity activity, int commsId, int requestCode)
        {
            var intent = new Intent(activity, typeof(PersonEditCommsActivty));
            // This literal key equals Args.CommsId, which OnCreate reads back.
            intent.PutExtra("commsId", commsId);
            activity.StartActivityForResult(intent, requestCode);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ListViewActivity);

            // A missing extra yields 0, which is treated as a new entry: the fields stay null or
            // false and the cells start empty. A nonzero id with no matching record throws instead
            // of opening a blank editor.
            _commsId = Intent.GetIntExtra(Args.CommsId, 0);
            if (_commsId != 0)
            {
                var commsNumber = App.Data.TalrotoSql.CommsNumbers.FirstOrDefault(c => c.CommsID == _commsId);
                if (commsNumber == null) throw new InvalidOperationException("No commnumber found for " + _commsId);

                _description = commsNumber.Description;
                _number = commsNumber.TheNumber;
                _type = commsNumber.Type;
                _preferred = commsNumber.Preferred;
            }

            BuildTable();
        }

        private void BuildTable()
        {
            var root = new TableRoot();
            var section = new TableSection("");
            var descriptionItem = new TextCell("Description", _description);
            var typeItem = new TextCell("Type", _type);
            var numberItem = new TextCell("Number", _number);
            var preferredItem = new CheckBoxCell("Preferred");

            descriptionItem.Tapped += () =>
            {
                UIUtil.SelectSingleDialog(this, "Description", _description, CommsDescriptions, (index) =>
                {
                    _description = CommsDescriptions[index];
                    // Picking a description also overwrites the type. For example, "Fax Home" sets
                    // "Fax", and anything that is neither a Phone nor a Fax entry sets "Mobile";
                    // in this list that is only "Mobile". The Type cell is updated too, so both
                    // rows show the same state after the redraw.
                    if(_description == "Phone Work" || _description == "Phone Home") {
                        _type = "Phone";
                    }
                    else if (_description == "Fax Work" || _description == "Fax Home") {
                        _type = "Fax";
                    }
                    else {
                        _type = "Mobile";
                    }

                    descriptionItem.Value = _description;
                    typeItem.Value = _type;
                    root.NotifyDataSetChanged();
                });
            };

            typeItem.Tapped += () =>
            {
                // The type can still be picked on its own afterwards, so it may disagree with the
                // description until the next description pick resets it.
                UIUtil.SelectSingleDialog(this, "Type", _type, CommsTypes, (index) =>
                {
                    var type = CommsTypes[index];
                    _type = type;
                    typeItem.Value = _type;
                    root.NotifyDataSetChanged();
                });
            };

            numberItem.Tapped += () =>
            {
                UIUtil.PromptStringSingleNumeric(this, "Number", _number, (value) =>
                {
                    _number = value;
                    numberItem.Value = _number;
                    root.NotifyDataSetChanged();
                });
            };

            // The checkbox starts from the loaded value. Each tap flips it and copies the new
            // state into _preferred so that Save returns it.
            preferredItem.IsChecked = _preferred;
            preferredItem.Tapped += () =>
            {
                preferredItem.IsChecked = !preferredItem.IsChecked;
                _preferred = preferredItem.IsChecked;
                root.NotifyDataSetChanged();
            };

            section.Add(descriptionItem);
            section.Add(typeItem);
            section.Add(numberItem);
            section.Add(preferredItem);

            root.Add(section);

            ListAdapter = root;
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.optionsMenu_save, menu);
            return true;
        }

        public override bool OnMenuItemSelected(int featureId, Android.Views.IMenuItem item)
        {
            switch(item.ItemId)
            {
                case Resource.Id.optionsMenu_save:
                    // Save returns every field, including a commsId of 0 for a new entry, so the
                    // caller can tell a new entry from an existing one. No record is written by
                    // this activity itself.
                    var resultIntent = new Intent();
                    resultIntent.PutExtra(Args.CommsId, _commsId);
                    resultIntent.PutExtra(Args.Description, _description);
                    resultIntent.PutExtra(Args.Number, _number);
                    resultIntent.PutExtra(Args.Type, _type);
                    resultIntent.PutExtra(Args.Preferred, _preferred);
                    SetResult(Android.App.Result.Ok, resultIntent);
                    Finish();
                return true;
            }
            return base.OnMenuItemSelected(featureId, item);
        }
    }
}
