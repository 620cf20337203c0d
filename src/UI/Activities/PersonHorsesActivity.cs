/*
 * Shows the horses linked to one person, whose id comes from the PersonId extra (0 if absent). An
 * Owned Horses section is built from share rows joined to horses, and a Horse interest section
 * from interest rows joined to horses. Each section is sorted by horse name and is left out when
 * it is empty. Every cell opens that horse's tabs, and owned horses with a current location get a
 * second caption line from GetHorseLocationDetailString.
 */
using System.Linq;

using Android.App;
using Android.OS;

using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Person", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PersonHorsesActivity : AldeTroListActivity
    {
        public static class Args
        {
            public const string PersonId = "PersonId";
        }

        private int PersonID;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Shares are filtered by OID and materialised before the join, and only shares whose
            // DOS is still the default DateTime are listed as owned.
            PersonID = this.Intent.GetIntExtra(Args.PersonId, 0);

            // Owned horses
            var sharedHorses = (from share in App.Data.TalrotoSql.Shares.Where(s => s.OID == PersonID).ToArray()
                                join horse in App.Data.TalrotoSql.Horses on share.HID equals horse.HorseID
                                where share.DOS == default(System.DateTime)
                                orderby horse.Name
                                select new { share, horse }).ToArray();

            var sections = new TableRoot();
            var ownedSection = new TableSection("Owned Horses");
            foreach (var sharehorseCopy in sharedHorses)
            {
                // The share is scaled by 100 and shown with at most two decimals: 0.25 gives "Name
                // (25%)" and 0.3333 gives "Name (33.33%)".
                var sharePercent = sharehorseCopy.share.TheShare * 100;
                var name = string.Format("{0} ({1:0.##}%)", sharehorseCopy.horse.Name, sharePercent);
                if (sharehorseCopy.horse.CurrentLocationID != 0)
                {
                    name += System.Environment.NewLine + GetHorseLocationDetailString(sharehorseCopy.horse);
                }

                var cell = new TextCell
                {
                    Caption = name,
                    Value = sharehorseCopy.horse.GetAgeColourSex(),
                };
                cell.Tapped += () => HorseTabActivity.Start(this, sharehorseCopy.horse.HorseID);

                ownedSection.Add(cell);
            }

            if (ownedSection.Count > 0)
            {
                sections.Add(ownedSection);
            }

            //Interest in Horses
            var interestsSection = new TableSection("Horse interest");

            // Interest rows whose Description is exactly "Current Owner", compared
            // case-sensitively, are left out of this section.
            var horseInterests = (from hi in App.Data.TalrotoSql.HorseInterest.Where(hi => hi.PersonID == PersonID).Where(hi => !string.Equals(hi.Description, "Current Owner"))
                                  join hor in App.Data.TalrotoSql.Horses on hi.HorseID equals hor.HorseID
                                  orderby hor.Name
                                  select new { Horse = hor, HorseInterest = hi }).ToArray();

            foreach (var hi in horseInterests)
            {
                var cell = new TextCell(hi.Horse.Name ?? string.Empty, hi.Horse.GetAgeColourSex() + " (" + (hi.HorseInterest.Description ?? string.Empty) + ")");
                // When Notify is false, a "(do not notify)" marker is appended after the interest
                // description.
                if (!hi.HorseInterest.Notify)
                {
                    cell.Value += " (do not notify)";
                }

                cell.Tapped += () => HorseTabActivity.Start(this, hi.Horse.HorseID);

                interestsSection.Add(cell);
            }

            if (interestsSection.Count != 0)
            {
                sections.Add(interestsSection);
            }


            ListAdapter = sections;

            SetContentView(Resource.Layout.AdapterList);
        }

        /// <summary>
        /// Builds "&lt;status&gt; since &lt;arrival date&gt; (&lt;weeks&gt;w &lt;days&gt;d) at
        /// &lt;person&gt;". The status and person parts are dropped when their ids are 0 or not
        /// found, and an empty string is returned when the location itself is missing.
        /// </summary>
        private static string GetHorseLocationDetailString(Horse horse)
        {
            string locDetails = string.Empty;
            var location = App.Data.TalrotoSql.Locations.SingleOrDefault(l => l.LocationID == horse.CurrentLocationID);
            if (location == null)
                return string.Empty;

            var locationStatus = location.StatusID == 0 ? null : App.Data.TalrotoSql.LocationStatuses.FirstOrDefault(ls => ls.StatusID == location.StatusID);
            var personAtLocation = location.PersonID == 0 ? null : App.Data.TalrotoSql.People.Find(location.PersonID);
            if (locationStatus != null)
            {
                locDetails += locationStatus.Description + " since ";
            }
            var timeGone = System.DateTime.Now.Date.Subtract(location.DateOfArrival);
            var formattedTimeGone = location.DateOfArrival.ToShortDateString() + " (";
            // For example, 17 days gives 2 weeks and 3 days, shown as "(2w 3d)", and 14 days gives
            // "(2w)". Zero days, or an arrival later than today, gives "()", because integer
            // division truncates toward zero and only positive parts are written.
            int weeksGone = timeGone.Days / 7;
            int daysGone = timeGone.Days - (weeksGone * 7);
            if (weeksGone > 0)
                formattedTimeGone += weeksGone.ToString() + "w";
            if (daysGone > 0)
            {
                if (weeksGone > 0)
                    formattedTimeGone += " ";
                formattedTimeGone += daysGone.ToString() + "d";
            }
            formattedTimeGone += ")";
            locDetails += formattedTimeGone;
            if (personAtLocation != null)
            {
                locDetails += " at " + personAtLocation.DisplayName;
            }

            return locDetails;
        }
    }
}
