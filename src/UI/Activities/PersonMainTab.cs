/*
 * Shows one person's details as a read-only table. A Main section holds the names, organisation
 * and a tappable email, followed by phone, address and notes sections that appear only when they
 * have content. The person id comes from the personID extra, and the person, addresses and comms
 * numbers are read from the local database once in OnCreate.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Environment = System.Environment;

using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Person", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PersonMainTab : AldeTroListActivity
    {
        #region Activity inners

        public static class Args
        {
            public const string PersonID = "personID";
        }

        #endregion

        #region Activity

        private int _personID;
        private Address[] addresses;
        private CommsNumber[] commsNumbers;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _personID = this.Intent.GetIntExtra(Args.PersonID, 0);
            // A missing or zero id throws instead of showing an empty page.
            if (_personID == 0)
                throw new Exception("No personID was passed in");

            // SingleOrDefault returns null when no row has this id and throws when more than one
            // does.
            var person = App.Data.TalrotoSql.People.SingleOrDefault(p => p.PersonID == _personID);

            // Load lists
            addresses = App.Data.TalrotoSql.Addresses.Where(a => a.PersonID == _personID).ToArray();
            commsNumbers = App.Data.TalrotoSql.CommsNumbers.Where(a => a.PersonID == _personID).ToArray();

            var root = new TableRoot();

            // Main 
            var main = new TableSection("Main");

            main.Add(new TextCell(person.DisplayName, "Display Name"));

            main.Add(new TextCell(person.FirstName, "First Name"));

            main.Add(new TextCell(person.Surname, "Surname"));

            main.Add(new TextCell(person.Organisation, "Organisation"));

            // Email gets a row only when it is set. Tapping it sends an ActionSend intent of type
            // message/rfc822 addressed to this person.
            if (!string.IsNullOrEmpty(person.Email))
            {
                var emailTextCell = new TextCell
                {
                    Caption = "Email",
                    Value = person.Email,
                };
                emailTextCell.Tapped += () =>
                {
                    var emailIntent = new Intent(Intent.ActionSend);
                    emailIntent.SetType("message/rfc822");
                    emailIntent.PutExtra(Intent.ExtraEmail, new string[] { person.Email });
                    StartActivity(emailIntent);
                };
                main.Add(emailTextCell);
            }

            root.Add(main);

            // Comms Numbers
            if (commsNumbers.Count() > 0)
            {
                var phoneSection = new TableSection("Phones");
                foreach (var commsNumber in commsNumbers)
                {
                    var numberString = commsNumber.TheNumber;

                    var type = commsNumber.Type;
                    // Preferred numbers get a marker: the type "Mobile" becomes "Mobile
                    // (preferred)", and an empty type becomes "(preferred)".
                    if (commsNumber.Preferred)
                    {
                        if (string.IsNullOrEmpty(type))
                        {
                            type = "(preferred)";
                        }
                        else
                        {
                            type = type + " (preferred)";
                        }
                    }

                    var cell = new TextCell
                    {
                        Caption = numberString,
                        Value = type,
                    };
                    // ActionDial with a tel: URI opens the dialer with the number filled in and
                    // does not place the call.
                    cell.Tapped += () =>
                    {
                        var callIntent = new Intent(Intent.ActionDial);
                        callIntent.SetData(Android.Net.Uri.Parse("tel:" + commsNumber.TheNumber));
                        StartActivity(callIntent);
                    };

                    phoneSection.Add(cell);
                }

                root.Add(phoneSection);
            }

            // Address List
            if (addresses.Any(a => !string.IsNullOrEmpty(a.GetAddressString(Environment.NewLine))))
            {
                // This section is added only when some address formats to non-empty text, and
                // blank addresses are skipped inside it, so it never shows empty.
                var addressSection = new TableSection("Address");
                foreach (var address in addresses)
                {
                    var formattedAddress = address.GetAddressString(Environment.NewLine);

                    if (!string.IsNullOrEmpty(formattedAddress))
                    {
                        // Addresses not flagged PrimaryAddress are labelled "Old".
                        var addressCell = new TextCell
                        {
                            Caption = formattedAddress,
                            Value = address.PrimaryAddress ? "Primary" : "Old",
                        };

                        addressSection.Add(addressCell);
                    }
                }
                root.Add(addressSection);
            }

            // Notes
            if (!string.IsNullOrEmpty(person.Comments))
            {
                // Comments appear as a single caption-only cell in their own Notes section, added
                // only when they are not empty.
                var addressSection = new TableSection("Notes");
                var addressCell = new TextCell
                {
                    Caption = person.Comments,
                };
                addressSection.Add(addressCell);
                root.Add(addressSection);
            }

            // Do root setup stuff
            ListAdapter = root;

            SetContentView(Resource.Layout.AdapterList);
        }

        #endregion
    }
}
