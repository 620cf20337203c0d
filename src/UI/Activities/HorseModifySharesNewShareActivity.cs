/*
 * Collects one new share for a horse (buyer, date of purchase, percentage and GST flag) and
 * returns it to the calling screen as intent extras. Started with only a horse id, it records a
 * plain addition. Started with InShare extras, it works in sell mode: it shows the current owner,
 * caps the percentage at that owner's holding and also returns the seller's remainder. Values
 * entered through the table's dialogs are kept in fields and only checked when Accept is chosen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AldeTro.UI.ListTemplate;
using Java.Util;
using System;
using System.Linq;

namespace AldeTro.UI.Activities
{

    [Activity(Label = "Modify Share", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HorseModifySharesNewShareActivity : AldeTroListActivity
    {
        /// <summary>
        /// Keys shared with HorseModifySharesActivity. The result intent below and the caller spell
        /// the In and Out keys as literal strings, so a rename here must be matched in both places.
        /// </summary>
        public static class Args
        {
            public const string HorseId = "HorseId";
            public const string InShareTheShare = "InShareTheShare";
            public const string InShareOID = "InShareOID";
            public const string InShareDOP = "InShareDOP";
            public const string InShareDOS = "InShareDOS";
            public const string InShareGstReg = "InShareGstReg";


            public const string OutShareTheShare = "OutShareTheShare";
            public const string OutShareOID = "OutShareOID";
            public const string OutShareDOP = "OutShareDOP";
            public const string OutShareDOS = "OutShareDOS";
            public const string OutShareGstReg = "OutShareGstReg";
        }

        /// <summary>
        /// Set only in sell mode; its presence is what switches BuildTable and Accept into selling.
        /// </summary>
        Share OldShare;

        int HorseId;
        /// <summary>
        /// The percentage as typed (25 for a quarter), not the fraction stored on Share.
        /// </summary>
        double TheShare;
        DateTime SelectedDOP = DateTime.Today;
        Person SelectedPerson = null;
        bool GstRegistered = false;

        /// <summary>
        /// Upper bound for TheShare: 100 for a plain add, the seller's own percentage in sell mode.
        /// </summary>
        double MaxPercentage = 100.0;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.static_listview);

            Intent intent = this.Intent;
            HorseId = intent.GetIntExtra(Args.HorseId, 0);

            if (HorseId == 0)
            {
                throw new ArgumentException(Args.HorseId);
            }

            // A non-zero seller id means sell mode, and the other In extras are then read to
            // rebuild the seller's share.
            var oldShareOid = intent.GetIntExtra(Args.InShareOID, 0);
            if (oldShareOid != 0)
            {

                var oldShareTheShare = intent.GetDoubleExtra(Args.InShareTheShare, 0.0);

                Calendar InShareDOP = (Calendar)intent.GetSerializableExtra(Args.InShareDOP);
                // Calendar months are zero-based, hence the +1.
                DateTime parsedInShareDOP = new DateTime(InShareDOP.Get(CalendarField.Year), InShareDOP.Get(CalendarField.Month) + 1, InShareDOP.Get(CalendarField.DayOfMonth));

                bool oldShareGSTReg = intent.GetBooleanExtra(Args.InShareGstReg, false);

                OldShare = new Share()
                {
                    HID = HorseId,
                    OID = oldShareOid,
                    TheShare = (decimal)oldShareTheShare,
                    GstRegistered = oldShareGSTReg,
                    DOP = parsedInShareDOP
                };
            }

            BuildTable();
        }

        /// <summary>
        /// Builds the form once. Each tap handler updates its field and its cell's text, then calls
        /// NotifyDataSetChanged so the list redraws without being rebuilt.
        /// </summary>
        void BuildTable()
        {

            TableRoot root = new TableRoot();

            if (OldShare != null)
            {
                //In this case we are SELLING THEM THE HORSE
                TableSection oldShareSection = new TableSection("Current Owner");

                string oldShareOwnerName = App.Data.TalrotoSql.People.Where(p => p.PersonID == OldShare.OID).FirstOrDefault().DisplayName;

                decimal percentage = OldShare.TheShare * 100;
                string gst = OldShare.GstRegistered ? "\nGst Registered" : "";

                TextCell shareOwnerEl = new TextCell(oldShareOwnerName, percentage.ToString("0.##") + "%\nDOP: " + OldShare.DOP.ToShortDateString() + gst);
                // Example: a seller holding 0.5 shows 50% and caps the entry at 50.
                MaxPercentage = (double)percentage;

                oldShareSection.Add(shareOwnerEl);
                root.Add(oldShareSection);
            }

            TableSection dopSection = new TableSection("Date of Purchase");
            TextCell dopEl = new TextCell("Date", SelectedDOP.ToShortDateString());
            dopEl.Tapped += () =>
            {
                EventHandler<DatePickerDialog.DateSetEventArgs> dsl = (sender, args) =>
                {
                    SelectedDOP = args.Date;
                    dopEl.Value = args.Date.ToShortDateString();
                    root.NotifyDataSetChanged();
                };

                // DatePickerDialog takes a zero-based month, so the current DOP's month is shifted
                // down by one.
                new DatePickerDialog(this, dsl, SelectedDOP.Year, SelectedDOP.Month - 1, SelectedDOP.Day).Show();
            };
            dopSection.Add(dopEl);
            root.Add(dopSection);

            TableSection personSection = new TableSection("Person");
            TextCell personEl = new TextCell("Select", string.Empty);

            personEl.Tapped += () =>
            {
                // Limits the picker to people in the role described as "Owner" (matched
                // case-insensitively) and preselects the current choice, passing 0 when there is
                // none.
                int roleId = App.Data.TalrotoSql.Roles.Where(r => string.Equals(r.RoleDescription, "Owner", StringComparison.OrdinalIgnoreCase)).FirstOrDefault().RoleID;

                UIUtil.PersonSelectDialog(this, roleId, "Select Owner", SelectedPerson == null ? 0 : SelectedPerson.PersonID, (int pid, string pName) =>
                {
                    Person person = App.Data.TalrotoSql.People.Where(p => p.PersonID == pid).FirstOrDefault();

                    SelectedPerson = person;
                    personEl.Value = person.DisplayName;
                    root.NotifyDataSetChanged();
                });
            };
            personSection.Add(personEl);
            root.Add(personSection);

            TableSection shareSection = new TableSection("");

            TextCell shareEl = new TextCell("Share (%)", string.Empty);
            shareEl.Tapped += () =>
            {
                UIUtil.PromptStringSingleNumeric(this, "Share", shareEl.Value, (value) =>
                {
                    // TryParse writes straight into TheShare and stores 0 on failure. A bad entry
                    // therefore also fails the range check on Accept until a valid number is
                    // entered.
                    if (double.TryParse(value, out TheShare))
                    {
                        shareEl.Value = value;
                        root.NotifyDataSetChanged();
                    }
                    else
                    {
                        MessageBox.Show("Please enter in a number");
                    }
                });
            };

            shareSection.Add(shareEl);

            CheckBoxCell gstEl = new CheckBoxCell("Registered for GST", null);
            gstEl.Tapped += () =>
            {
                // The checkbox is flipped by hand on each tap, and the field copies its new state.
                gstEl.IsChecked = !gstEl.IsChecked;
                GstRegistered = gstEl.IsChecked;
                root.NotifyDataSetChanged();
            };

            shareSection.Add(gstEl);
            root.Add(shareSection);

            ListAdapter = root;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.ok, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.Accept:

                    // Example: with MaxPercentage 50, entries of 0 and 50.5 are rejected and 50 is
                    // accepted.
                    if (TheShare <= 0 || TheShare > MaxPercentage)
                    {
                        UIUtil.ShowAlert(this, "Share percentage must be higher than 0 and less than or equal to " + MaxPercentage + ".");
                    }
                    else if (SelectedPerson == null)
                    {
                        UIUtil.ShowAlert(this, "Please select a person for this share.");
                    }
                    else
                    {
                        // Turns the percentage into a fraction rounded to two places, using
                        // decimal.Round's default round-half-to-even rule: 25 gives 0.25, 33.333
                        // gives 0.33, and 12.5 gives 0.125, which rounds to 0.12.
                        var calcShare = (double)decimal.Round(((decimal)TheShare / 100), 2);

                        var intent = new Intent();

                        // Only the date parts are set; the caller reads back just year, month and
                        // day.
                        GregorianCalendar NEW_DOP = new GregorianCalendar();
                        NEW_DOP.Set(CalendarField.Year, SelectedDOP.Year);
                        NEW_DOP.Set(CalendarField.Month, SelectedDOP.Month - 1);
                        NEW_DOP.Set(CalendarField.DayOfMonth, SelectedDOP.Day);

                        if (OldShare != null)
                        {
                            //Pass back the details of the [share being sold]

                            if (SelectedPerson.PersonID == OldShare.OID)
                            {
                                UIUtil.ShowAlert(this, "Cannot sell share to same person.");
                                return true;
                            }

                            // The seller's remainder, for example 0.5 - 0.2 = 0.3. Selling the
                            // whole holding leaves 0, which the caller treats as no remainder.
                            double newShareAmount = (double)OldShare.TheShare - calcShare;

                            intent.PutExtra("InShareOID", OldShare.OID);
                            intent.PutExtra("InShareTheShare", newShareAmount);


                            intent.PutExtra("InShareGstReg", OldShare.GstRegistered);
                            // The remainder share starts on the sale date, the same date the
                            // buyer's share gets.
                            intent.PutExtra("InShareDOP", NEW_DOP);

                        }

                        intent.PutExtra("OutShareOID", SelectedPerson.PersonID);
                        intent.PutExtra("OutShareGstReg", GstRegistered);
                        intent.PutExtra("OutShareTheShare", calcShare); //decimal isnt serializable so use a double
                        intent.PutExtra("OutShareDOP", NEW_DOP);

                        // The caller's OnActivityResult reads these extras. The In keys are
                        // present only in sell mode, which is how the caller detects a sale.
                        SetResult(Result.Ok, intent);
                        Finish();

                    }

                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
