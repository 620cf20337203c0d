/*
 * Lets the user type a text message and send it by SMS to people linked to one horse. Start passes
 * the horse ID in the intent, and OnCreate refuses to run without it. BuildTable shows a content
 * cell plus one checkbox per person whose interest in that horse is "Current Owner" or "Interested
 * Party", pre-checking those marked Notify. Checked people are held in Recipients and the typed
 * text in MessageContents. The send menu item calls SendTexts, which texts each distinct mobile
 * number and closes the screen only if every send succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Telephony;
using Android.Views;
using AlertDialog = Android.App.AlertDialog;
using Object = System.Object;
using AldeTro.Models.Filters.Horses;
using AldeTro.UI.ListTemplate;
using Uri = Android.Net.Uri;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "SMS Interested Parties", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SMSInterestedParties : AldeTroListActivity
    {
        public static class Args
        {
            public const string HorseId = "HorseId";
        }

        public static void Start(Context context, int horseId)
        {
            var intent = new Intent(context, typeof(SMSInterestedParties));
            intent.PutExtra(Args.HorseId, horseId);
            context.StartActivity(intent);
        }

        private int HorseId;

        private string MessageContents;
        private List<Person> Recipients;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TemplateList);

            // A missing extra reads as 0, which is rejected by throwing, so the screen cannot open
            // without a horse.
            HorseId = Intent.GetIntExtra(Args.HorseId, 0);

            if (HorseId == 0)
            {
                throw new ArgumentException("Horse Id is 0");
            }

            // Created before BuildTable, which adds the pre-checked people to it.
            Recipients = new List<Person>();

            BuildTable();
        }

        private void BuildTable()
        {
            var root = new TableRoot();
            var contentSection = new TableSection("Content");
            var contentItem = new TextCell(null, null);
            contentItem.Tapped += () =>
            {
                // The prompt opens with the current caption as its text; the callback stores the
                // result and redraws the table.
                UIUtil.PromptMessageText(this, "Content", contentItem.Caption, (content) =>
                {
                    MessageContents = content;
                    contentItem.Caption = MessageContents;
                    root.NotifyDataSetChanged();
                });
            };
            contentSection.Add(contentItem);
            root.Add(contentSection);

            var recipientsSection = new TableSection("Recipients");
            // Joins that horse's interest rows to their people and orders by description, then
            // display name, both case-insensitively, so current owners are listed before
            // interested parties. A person holding both descriptions gets two rows and can be
            // added to Recipients twice.
            var people = (from hi in App.Data.TalrotoSql.HorseInterest.Where(hi => hi.HorseID == HorseId && (hi.Description == "Current Owner" || hi.Description == "Interested Party"))
                          join p in App.Data.TalrotoSql.People
                              on hi.PersonID equals p.PersonID
                          select new { HorseInterest = hi, Person = p }).OrderBy(hip => hip.HorseInterest.Description, StringComparer.InvariantCultureIgnoreCase).ThenBy(hip => hip.Person.DisplayName, StringComparer.InvariantCultureIgnoreCase);

            foreach (var hip in people)
            {
                var hi = hip.HorseInterest;
                var person = hip.Person;
                var personItem = new CheckBoxCell(person.DisplayName, hi.Description);
                // Rows flagged Notify start checked and are already recipients before any tap.
                if (hi.Notify)
                {
                    personItem.IsChecked = true;
                    Recipients.Add(person);
                }
                
                personItem.Tapped += () =>
                {
                    personItem.IsChecked = !personItem.IsChecked;
                    if (personItem.IsChecked)
                    {
                        Recipients.Add(person);
                    }
                    else
                    {
                        // List.Remove takes out only the first matching entry, so a person added
                        // from two rows stays a recipient until both rows are unchecked.
                        Recipients.Remove(person);
                    }

                    root.NotifyDataSetChanged();
                };
                recipientsSection.Add(personItem);
            }
            root.Add(recipientsSection);

            ListAdapter = root;
        }

        private bool SendTexts()
        {
            // Recipients without a mobile number are skipped, and Distinct drops repeated numbers,
            // so people sharing a number, or listed twice, get one message.
            var numbers = Recipients.Where(p => !string.IsNullOrEmpty(p.Mobile)).Select(p => p.Mobile).Distinct().ToArray();

            SmsManager smsManager = SmsManager.Default;

            bool success = true;
            int sent = 0;
            string failures = "Failed to Send to: ";

            foreach (String destinationAddress in numbers)
            {
                // Each number is tried separately, so a failure for one does not stop the rest.
                try
                {
                    var parts = smsManager.DivideMessage(MessageContents);
                    smsManager.SendMultipartTextMessage(destinationAddress, null, parts, null, null);
                    sent += 1;
                }
                catch (Exception)
                {
                    success = false;
                    failures += destinationAddress + ",";
                }
            }

            if (!success)
            {
                // Removes the trailing comma; with failures for A and B the text becomes "Failed
                // to Send to: A,B". This runs only after at least one failure has appended a
                // comma.
                failures = failures.Substring(0, failures.Length - 1);
                UIUtil.ShowAlert(this, failures);
            }
            else
            {
                MessageBox.Show("Messages Sent.");
            }
            // With no numbers to send to, the loop does nothing and the result is success.
            return success;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.SMSInterestedPartiesMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_send:
                    // Closes only on full success; otherwise the screen stays open, and sending
                    // again texts every number, including those that already succeeded.
                    if (SendTexts())
                    {
                        Finish();
                    }
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
