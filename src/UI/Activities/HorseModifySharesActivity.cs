/*
 * Lets the user change who owns a horse by editing an in-memory list of shares, each paired with
 * its owner, and writes nothing until the user saves. OnCreate loads the horse's current shares.
 * Selling or adding a share opens HorseModifySharesNewShareActivity. OnActivityResult turns that
 * screen's result into new Share objects, and AddNewTempShare merges them into the list while
 * closing superseded shares by setting their DOS. ReloadTempShares redraws the list after each
 * change. Saving needs the current shares to total exactly 1; they are then sent through the web
 * API, and the local rows are replaced with the copies the server returns.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AldeTro.UI.ListTemplate;
using Java.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Modify Ownership", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HorseModifySharesActivity : AldeTroListActivity
    {
        /// <summary>
        /// Intent extra keys this activity reads; Start writes the same key that OnCreate reads.
        /// </summary>
        public static class Args
        {
            public const string HorseId = "HorseId";
        }

        /// <summary>
        /// The same request code is used for adding a new share and for selling an existing one.
        /// OnActivityResult tells them apart by whether the result carries an InShareOID extra.
        /// </summary>
        public const int HORSEMODIFYSHARESREQUESTCODE = 9876;

        /// <summary>
        /// Pairs a share with its owner so the list can show names. The references are fixed after
        /// construction, but the Share object itself is changed in place, for example its DOS when
        /// it is superseded.
        /// </summary>
        public class ShareOwner
        {
            public Share Share { get; private set; }
            public Person Person { get; private set; }

            public ShareOwner(Share share, Person person)
            {
                Share = share;
                Person = person;
            }
        }

        /// <summary>
        /// Opens the editor for one horse; the id must be non-zero or OnCreate throws.
        /// </summary>
        public static void Start(Context context, int horseId)
        {
            var intent = new Intent(context, typeof(HorseModifySharesActivity));
            intent.PutExtra(Args.HorseId, horseId);
            context.StartActivity(intent);
        }

        /// <summary>
        /// The horse being edited. It is forwarded to the new-share screen and stamped on every
        /// Share built from that screen's result.
        /// </summary>
        int HorseId;

        //All the loaded in shares will be associated with a null DOS
        List<ShareOwner> _tempShareOwners;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.static_listview);

            // GetIntExtra returns 0 when the extra is missing, so 0 means no horse was given and
            // is rejected.
            HorseId = Intent.GetIntExtra(Args.HorseId, 0);
            if (HorseId == 0)
            {
                throw new ArgumentException(Args.HorseId);
            }

            _tempShareOwners = new List<ShareOwner>();
            // Shares whose owner has no local Person row are skipped, so they are neither shown
            // nor counted in the sum checked on save.
            foreach (Share share in App.Data.TalrotoSql.Shares.Where(s => s.HID == HorseId))
            {
                if (share.DOS != DateTime.MinValue) continue; /* this is a historic share, so ignore */

                Person shareOwner = App.Data.TalrotoSql.People.Where(p => p.PersonID == share.OID).FirstOrDefault();
                if (shareOwner == null)
                {
                    continue;
                }

                ShareOwner newSO = new ShareOwner(share, shareOwner);
                _tempShareOwners.Add(newSO);
            }
            ReloadTempShares();
        }

        public override void OnBackPressed()
        {
            // There is unsaved work if any entry has been closed (DOS set) or was created in this
            // session and never saved (SHID still 0). Only then is the user asked before leaving.
            bool somethingmightmatter = _tempShareOwners.Where(tso => tso.Share.DOS != DateTime.MinValue || tso.Share.SHID == 0).FirstOrDefault() != null;

            if (somethingmightmatter)
            {
                var alert = new AlertDialog.Builder(this);
                // Declared before the callbacks so the Cancel lambda can capture the dialog that
                // Create assigns below.
                var myDialog = (AlertDialog)null;

                alert.SetTitle("Discard Changes");
                alert.SetMessage("You have made changes to the ownership that have not been saved");
                alert.SetPositiveButton("Discard", (s, e) =>
                {
                    Finish();
                });
                alert.SetNegativeButton("Cancel", (s, e) => { myDialog.Dismiss(); });

                myDialog = alert.Create();
                myDialog.Show();
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Merges shares coming back from the new-share screen into the list. If the owner already
        /// holds a current share, its amount is added onto the incoming share and the old entry is
        /// closed. Its DOS becomes the day before the new DOP if it was bought earlier, otherwise
        /// the new DOP. Example: a current 0.25 plus an incoming 0.10 gives one current entry of
        /// 0.35 and a historic 0.25. Entries are only appended, never removed, so closed ones are
        /// still there for the save.
        /// </summary>
        void AddNewTempShare(Share[] newShares)
        {
            foreach (Share newShare in newShares)
            {
                ShareOwner oldShareOwner = _tempShareOwners.Where(t => t.Share.OID == newShare.OID && t.Share.DOS == DateTime.MinValue).FirstOrDefault();
                if (oldShareOwner != null)
                {
                    //This person already owns shares so we need to combine them
                    newShare.TheShare += oldShareOwner.Share.TheShare;

                    //Mark the old one as historic
                    if (oldShareOwner.Share.DOP < newShare.DOP) //if there is a clash in DOP
                        oldShareOwner.Share.DOS = newShare.DOP.AddDays(-1);
                    else
                        oldShareOwner.Share.DOS = newShare.DOP;
                }

                Person newShareOwner = App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == newShare.OID);
                ShareOwner newSO = new ShareOwner(newShare, newShareOwner);
                _tempShareOwners.Add(newSO);
            }
            ReloadTempShares();
        }

        /// <summary>
        /// Rebuilds the whole table after every change and swaps it in as the adapter. Only current
        /// entries (DOS still MinValue) are listed, largest share first, then by name.
        /// </summary>
        public void ReloadTempShares()
        {
            TableRoot root = new TableRoot();

            TableSection section = new TableSection("Owners");

            foreach (ShareOwner shareOwner in _tempShareOwners.Where(s => s.Share.DOS == DateTime.MinValue).OrderByDescending(so => so.Share.TheShare).ThenBy(so => so.Person.DisplayName))
            {

                // TheShare is a fraction of the whole horse, so 0.125 shows as 12.5% and 0.5 as
                // 50% with the "0.##" format.
                decimal percentage = shareOwner.Share.TheShare * 100;
                string gst = shareOwner.Share.GstRegistered ? "\nGst Registered" : "";

                TextCell cell = new TextCell(shareOwner.Person.DisplayName, percentage.ToString("0.##") + "%\nDOP: " + shareOwner.Share.DOP.ToShortDateString() + gst);

                // Each handler captures its own shareOwner, because the foreach variable is fresh
                // on each iteration, so the dialog sells the row that was tapped.
                cell.Tapped += () =>
                {
                    var alert = new AlertDialog.Builder(this);
                    var myDialog = (AlertDialog)null;

                    alert.SetPositiveButton("Sell Share", (s, e) =>
                    {
                        SellShare(shareOwner);
                    });
                    alert.SetNegativeButton("Cancel", (s, e) => { myDialog.Dismiss(); });

                    myDialog = alert.Create();
                    myDialog.Show();
                };
                section.Add(cell);
            }

            root.Add(section);
            ListAdapter = root;
        }

        void SellShare(ShareOwner shareOwner)
        {
            //We are selling the share, which means we need to: 
            //1) Mark the original share as being historic (start new share with DOP as the day after the old one finished)
            //2) Modify it so the amount is > 0 (else there's no point in them selling any)
            //3) Start with a new share (which we give a gst registration, DOP etc)

            Share share = shareOwner.Share;

            // Sell mode: the seller's share details are passed in, and the answer comes back
            // through OnActivityResult with this request code.
            Intent intent = new Intent(this, typeof(HorseModifySharesNewShareActivity));

            // Java Calendar months are zero-based while DateTime months run 1 to 12, hence the -1
            // here and the +1 when a calendar is read back. The calendar starts at the current
            // time; only year, month and day are set, and only those are read back.
            GregorianCalendar InShareDOP = new GregorianCalendar();
            InShareDOP.Set(CalendarField.Year, share.DOP.Year);
            InShareDOP.Set(CalendarField.Month, share.DOP.Month - 1);
            InShareDOP.Set(CalendarField.DayOfMonth, share.DOP.Day);

            intent.PutExtra(HorseModifySharesNewShareActivity.Args.HorseId, HorseId);
            intent.PutExtra(HorseModifySharesNewShareActivity.Args.InShareDOP, InShareDOP);
            intent.PutExtra(HorseModifySharesNewShareActivity.Args.InShareGstReg, share.GstRegistered);
            intent.PutExtra(HorseModifySharesNewShareActivity.Args.InShareOID, share.OID);
            // The fraction travels as a double and is cast back to decimal on return.
            intent.PutExtra(HorseModifySharesNewShareActivity.Args.InShareTheShare, (double)share.TheShare);

            this.StartActivityForResult(intent, HORSEMODIFYSHARESREQUESTCODE);
        }

        /// <summary>
        /// Turns the new-share screen's result into Share objects. The buyer's share is always
        /// created. In sell mode every list entry with the seller's id gets a DOS, and a remainder
        /// share is added if anything is left. Example: the seller holds 0.5 and sells 20%. The
        /// buyer gets 0.2, the seller's old entry is closed, and a new 0.3 entry starting on the
        /// sale date is added. Cancelled or other results just reach the base call.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                if (requestCode == HORSEMODIFYSHARESREQUESTCODE)
                {
                    List<Share> newShares = new List<Share>();
                    var NEW_OID = data.GetIntExtra("OutShareOID", 0);
                    var NEW_Share = data.GetDoubleExtra("OutShareTheShare", 0.0);
                    Calendar NEW_DOP_Cal = (Calendar)data.GetSerializableExtra("OutShareDOP");
                    // Zero-based Calendar month converted back to a 1-to-12 DateTime month.
                    DateTime NEW_DOP = new DateTime(NEW_DOP_Cal.Get(CalendarField.Year), NEW_DOP_Cal.Get(CalendarField.Month) + 1, NEW_DOP_Cal.Get(CalendarField.DayOfMonth));
                    bool NEW_GST = data.GetBooleanExtra("OutShareGstReg", false);

                    /* This IS SELLING THEM A SHARE */
                    var newShare = new Share()
                    {
                        HID = HorseId,
                        OID = NEW_OID,
                        TheShare = (decimal)NEW_Share,
                        GstRegistered = NEW_GST,
                        DOP = NEW_DOP,
                    };

                    newShares.Add(newShare);

                    // Only the sell path puts InShareOID into the result, so 0 here means a plain
                    // add.
                    int oldSharePersonId = data.GetIntExtra("InShareOID", 0);
                    if (oldSharePersonId != 0)
                    {

                        // If the old DOP is not before the sale date, the share is closed on its
                        // own DOP instead of the day before the sale.
                        foreach (ShareOwner so in _tempShareOwners.Where(so => so.Share.OID == oldSharePersonId))
                        {

                            if (so.Share.DOP < newShare.DOP)
                                so.Share.DOS = newShare.DOP.AddDays(-1);
                            else
                                so.Share.DOS = so.Share.DOP;
                        }

                        //Add in the remainging shares
                        double InShareOldShareValue = data.GetDoubleExtra("InShareTheShare", 0.0);

                        // Nothing is added when the seller sold the whole holding and the
                        // remainder is 0.
                        if (InShareOldShareValue > 0)
                        {
                            Calendar OLD_DOP_Cal = (Calendar)data.GetSerializableExtra("InShareDOP");
                            DateTime OLD_DOP = new DateTime(
                                OLD_DOP_Cal.Get(CalendarField.Year),
                                OLD_DOP_Cal.Get(CalendarField.Month) + 1,
                                OLD_DOP_Cal.Get(CalendarField.DayOfMonth));

                            bool OLD_GST = data.GetBooleanExtra("InShareGstReg", false);

                            var oldShare = new Share()
                            {
                                HID = HorseId,
                                OID = oldSharePersonId,
                                TheShare = (decimal)InShareOldShareValue,
                                GstRegistered = OLD_GST,
                                DOP = OLD_DOP
                            };

                            newShares.Add(oldShare);
                        }

                    }

                    // The buyer's share is first in the array, so if the buyer already owns a
                    // current share, AddNewTempShare merges the two.
                    AddNewTempShare(newShares.ToArray());
                }

            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.shares, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.AddShare:


                    Intent intent = new Intent(this, typeof(HorseModifySharesNewShareActivity));
                    intent.PutExtra(HorseModifySharesNewShareActivity.Args.HorseId, HorseId);
                    this.StartActivityForResult(intent, HORSEMODIFYSHARESREQUESTCODE);

                    return true;

                case Resource.Id.SaveShares:

                    // Only current entries count; closed ones stay in the list but not in the
                    // total. The decimal comparison is exact, so 0.33 + 0.33 + 0.33 = 0.99 is
                    // rejected. SaveSharesAsync is async void: it returns to the menu handler at
                    // its first await and handles its own errors and closing.
                    decimal tempShareSum = (_tempShareOwners.Where(tso => tso.Share.DOS == DateTime.MinValue).Sum(tso => tso.Share.TheShare));

                    if (tempShareSum == 1)
                    {
                        //Validated
                        SaveSharesAsync();
                    }
                    else
                    {
                        MessageBox.Show("Shares do not add up to 100%");
                    }

                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Sends the edited shares to the server. On success it copies the server's versions into
        /// the local database and returns Result.Ok to the caller. Any exception, from the web call
        /// or the local write, shows a message and keeps the screen open so the user can retry. The
        /// spinner is dismissed in every case.
        /// </summary>
        async void SaveSharesAsync()
        {
            Android.App.ProgressDialog progress = new Android.App.ProgressDialog(this);
            progress.SetMessage("Saving...");
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.Show();

            try
            {

                // Sends existing rows (SHID > 0), including those closed in this session, plus new
                // current ones. A share created here and closed again before saving (SHID 0 with
                // DOS set) is not sent.
                var shares = _tempShareOwners.Where(t => t.Share.SHID > 0 || t.Share.DOS == DateTime.MinValue)
                    .Select(t => t.Share)
                    .ToArray();

                // The web call is synchronous, so it runs on a worker thread while the spinner
                // shows.
                Share[] updatedShares = await Task.Run(() =>
                {
                    return App.Data.WebApi.InsertOrUpdateShares(
                        App.Data.Config.UserID, App.Data.Config.Password, shares, App.ClientVersion);
                });

                //commit the updated shares
                CommitSharesToLocalDB(updatedShares);

                SetResult(Result.Ok);
                Finish();
            }
            catch (System.Exception)
            {
                MessageBox.Show("Error saving shares, please check your internet connection!");
            }
            finally
            {
                progress.Dismiss();
            }
        }

        /// <summary>
        /// Replaces each local row with the server's version. Any row with the same SHID is deleted
        /// before the returned share is inserted, and a share whose SHID matches no local row is
        /// simply inserted.
        /// </summary>
        public static void CommitSharesToLocalDB(Share[] updatedShares)
        {
            foreach (Share shareChanged in updatedShares)
            {
                var share = App.Data.TalrotoSql.Shares.FirstOrDefault(sh => sh.SHID == shareChanged.SHID);
                if (share != null)
                {
                    App.Data.TalrotoSql.Shares.Delete(share);
                }

                App.Data.TalrotoSql.Shares.Insert(shareChanged);
            }

        }


    }
}
