/*
 * Shows one horse as a sectioned, tappable list built from the JSON horse passed in the starting
 * Intent and from lookups in App.Data.TalrotoSql. Two jobs finish after OnCreate returns: a brand
 * image download refreshes the Brands cell, and a server fetch of shares can rebuild the Owners
 * section in place. Changing the trainer sends the update to App.Data.WebApi, stores the returned
 * horse in the local table, and writes it back into this activity's own Intent with
 * HorseDataChanged set. Root is assigned last, and the late callbacks depend on it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Talroto.Threading;
using AldeTro.UI.ListTemplate;
using Newtonsoft.Json;

namespace AldeTro.UI.Activities {
    [Activity(Label = "Horse", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HorseMainActivity : AldeTroListActivity {
        /// <summary>
        /// Intent extra keys: HorseSerialized holds the horse as JSON, and HorseDataChanged is set
        /// to true only after a successful trainer change.
        /// </summary>
        public static class Args {
            public const string HorseSerialized = "Horse";
            public const string HorseDataChanged = "HorseUpdated";
        }

        Horse Horse;

        /// <summary>
        /// Passed by ref to Cancellation.Renew each time the owners reload starts; the token it
        /// returns is checked after the server call returns.
        /// </summary>
        CancellationTokenSource RefreshDataCTS;
        /// <summary>
        /// Kept so ReloadOwnersSectionAsync can clear and refill this same section object, which
        /// stays inside the adapter.
        /// </summary>
        TableSection OwnersSection;
        /// <summary>
        /// Set only at the very end of OnCreate; the brand-image callback compares its captured
        /// root with this field before notifying.
        /// </summary>
        TableRoot Root;

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SimpleListActivity);

            // A JSON "null" payload deserializes to null, and the check below turns that into an
            // exception that stops the screen.
            Horse = JsonConvert.DeserializeObject<Horse>(Intent.GetStringExtra(Args.HorseSerialized));

            if (Horse == null) {
                throw new InvalidOperationException("No horseID was passed in.");
            }

            var root = new TableRoot();

            var ageColourSexTxt = Horse.GetAgeColourSex(false);
            // DateTime.MinValue means no date of birth; a DOB of 5 March 2019 appends " (born
            // 05/03/19)".
            if (Horse.DOB != DateTime.MinValue) {
                ageColourSexTxt += string.Format(" (born {0:dd/MM/yy})", Horse.DOB);
            }

            var mainSection = new TableSection("Main") {
                new TextCell(Horse.Name, "Name"),
                new TextCell(Horse.Sire, "Sire"),
                new TextCell(Horse.Dam, "Dam"),
                new TextCell(ageColourSexTxt, "Age/Colour/Sex"),
                new TextCell(Horse.Microchip, "Microchip"),
            };

            if (!String.IsNullOrEmpty(Horse.RedFlag)) {
                mainSection.Add(new RightImageTextCell(Horse.RedFlag, "Red flag") {
                    ImageResourceID = 2131165525
                });
            }

            root.Add(mainSection);

            // The Trainer section appears when a trainer is set, or when the user is a vet, in
            // which case it reads "No trainer set".
            if (Horse.TrainerID > 0 || App.Data.Config.IsVet) {
                string trainerTxt = null;
                if (Horse.TrainerID > 0) {
                    var trainer = App.Data.TalrotoSql.People.Find(Horse.TrainerID);
                    trainerTxt = trainer == null ? "Trainer set but not found!" : trainer.DisplayName;
                } else {
                    trainerTxt = "No trainer set";
                }
                var trainerItem = new TextCell(trainerTxt, null);
                // For this provider, tapping opens the trainer's person screen; every other
                // provider gets the change-trainer selector instead.
                if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo) {
                    trainerItem.Tapped += () => {
                        PersonTabActivity.Start(this, Horse.TrainerID);
                    };
                } else {
                    trainerItem.Value = "Change Trainer";

                    // The role lookup runs while the screen is built, so a missing "Trainer" role
                    // (matched ignoring case) makes OnCreate throw before any tap.
                    var trainerRole = App.Data.TalrotoSql.Roles.FirstOrDefault(r => string.Equals(r.RoleDescription, "Trainer", StringComparison.OrdinalIgnoreCase));
                    if (trainerRole == null)
                        throw new InvalidOperationException("No Trainer role found, please reload the data");

                    var roleId = trainerRole.RoleID;

                    // Built on the first tap and cached by the ?? assignment, so later taps reuse
                    // the same handler.
                    UIUtil.ItemSelected trainerSel = null;

                    trainerItem.Tapped += () => {
                        UIUtil.PersonSelectDialog(this, roleId, "Change Trainer", Horse.TrainerID, trainerSel ?? (trainerSel = async (id, name) => {
                            try {
                                // Fetches a fresh copy of the horse from the server instead of
                                // sending the local one; if the server returns null, the selection
                                // is dropped silently.
                                var horse = await Task.Run(() => App.Data.WebApi.GetHorseById(App.Data.Config.UserID, App.Data.Config.Password, Horse.HorseID, App.ClientVersion));
                                if (horse == null)
                                    return;

                                horse.TrainerID = id;
                                var newHorse = await Task.Run(() => App.Data.WebApi.UpdateHorse(App.Data.Config.UserID, App.Data.Config.Password, horse, App.ClientVersion));

                                // The horse returned by the server, not the edited copy, is what
                                // goes into the local table and the Intent.
                                App.Data.TalrotoSql.Horses.Update(newHorse);

                                trainerItem.Caption = name;
                                root.NotifyDataSetChanged();

                                // Rewrites this activity's own Intent, so the stored JSON and the
                                // changed flag follow every successful trainer change.
                                Intent.PutExtra(Args.HorseSerialized, JsonConvert.SerializeObject(newHorse));
                                Intent.PutExtra(Args.HorseDataChanged, true);
                            } catch (Exception ex) {
                                // Any failure in the fetch, update or local store ends here; the
                                // caption and Intent are left unchanged.
                                MessageBox.Show("Failed to Update Horse\n" + ex.Message);
                            }
                        }));
                    };
                }

                var section = new TableSection("Trainer") { trainerItem };
                root.Add(section);
            }

            if (App.Data.Config.MainScreenShowPeople) {
                // Shareholders
                OwnersSection = new TableSection("Owners");
                // Local shares for this horse with an unset DOS are joined to People by OID, so a
                // share without a matching person is dropped. They are sorted by share, largest
                // first, then by name.
                foreach (var share_person in App.Data.TalrotoSql.Shares.Where(s => s.HID == Horse.HorseID).Where(s => s.DOS == DateTime.MinValue).Join(App.Data.TalrotoSql.People, s => s.OID, p => p.PersonID, (s, p) => new { Share = s, Person = p }).OrderByDescending(sp => sp.Share.TheShare).ThenBy(so => so.Person.DisplayName).ToArray()) {
                    var share = share_person.Share;
                    var person = share_person.Person;

                    // TheShare is a fraction: 0.25 becomes "25%" and 0.3333 becomes "33.33%".
                    var sharePercentage = share.TheShare * 100;

                    var item = new TextCell(person.DisplayName, sharePercentage.ToString("0.##") + "%");
                    item.Tapped += () => {
                        PersonTabActivity.Start(this, person.PersonID);
                    };
                    OwnersSection.Add(item);
                }

                // The section is added, and the server refresh started, only when the local table
                // already has at least one owner for this horse.
                if (OwnersSection.Count > 0) {
                    root.Add(OwnersSection);
                    ReloadOwnersSectionAsync();
                }

                // Interested parties
                var interestedParties = new TableSection("Interested Parties");
                // Only interest rows whose Description is exactly "Interested Party"
                // (case-sensitive) are listed, sorted by person name.
                foreach (var horseInterest_person in App.Data.TalrotoSql.HorseInterest.Where(hi => hi.HorseID == Horse.HorseID && hi.Description == "Interested Party").Join(App.Data.TalrotoSql.People, hi => hi.PersonID, p => p.PersonID, (hi, p) => new { HorseInterest = hi, Person = p }).OrderBy(hip => hip.Person.DisplayName).ToArray()) {
                    var horseInterest = horseInterest_person.HorseInterest;
                    var person = horseInterest_person.Person;

                    var descr = horseInterest.Description;
                    if (!horseInterest.Notify)
                        descr += " - DO NOT NOTIFY";

                    var item = new TextCell(person.DisplayName, descr);
                    item.Tapped += () => {
                        PersonTabActivity.Start(this, person.PersonID);
                    };
                    interestedParties.Add(item);
                }

                if (interestedParties.Count > 0) {
                    root.Add(interestedParties);
                }
            }

            // A location ID of 0 means no location; an ID with no matching row also leaves the
            // section out.
            if (Horse.CurrentLocationID != 0) {
                var location = App.Data.TalrotoSql.Locations.FirstOrDefault(l => l.LocationID == Horse.CurrentLocationID);

                if (location != null) {
                    var section = new TableSection("Location");

                    // A StatusID of 0 skips the lookup, so no Status row is shown.
                    var status = location.StatusID == 0 ? null : App.Data.TalrotoSql.LocationStatuses.FirstOrDefault(ls => ls.StatusID == location.StatusID);

                    if (status != null) {
                        section.Add(new TextCell("Status", status.Description));
                    }

                    var property = location.PersonID == 0 ? null : App.Data.TalrotoSql.People.FirstOrDefault(p => p.PersonID == location.PersonID);

                    // The elapsed time is split into weeks and leftover days: 17 days gives "(2w
                    // 3d)", 14 gives "(2w)", and 0 gives "()".
                    var daysAgo = DateTime.Now.Date - location.DateOfArrival;

                    string dateTxt = (location.DateOfArrival).ToShortDateString() + " (";
                    var wksAgo = daysAgo.Days / 7;
                    var daysNetOfWks = daysAgo.Days - (7 * wksAgo);
                    if (wksAgo > 0) {
                        dateTxt += wksAgo + "w";
                    }

                    if (daysNetOfWks > 0) {
                        if (wksAgo > 0)
                            dateTxt += " ";

                        dateTxt += daysNetOfWks + "d";
                    }

                    dateTxt += ")";

                    section.Add(new TextCell("Date", dateTxt));

                    if (property != null) {
                        var item = new TextCell("Property", property.DisplayName);
                        item.Tapped += () => {
                            PersonTabActivity.Start(this, property.PersonID);
                        };
                        section.Add(item);
                    }

                    // Uses the first paddock row for the horse and adds it only when that paddock
                    // ID resolves.
                    var horsePaddock = App.Data.TalrotoSql.HorsePaddocks.FirstOrDefault(hp => hp.HorseID == Horse.HorseID);
                    if (horsePaddock != null) {
                        Paddock paddock;
                        if (App.Data.TalrotoSql.Paddocks.TryFind(horsePaddock.PaddockID, out paddock)) {
                            section.Add(new TextCell("Paddock", paddock.PaddockName));
                        }
                    }

                    root.Add(section);
                }
            }

            var nearSideBrandsCell = new RightImageTextCell(Horse.NearSideBrands, "Near side brands");

            var brands = new TableSection("Brands") {
                nearSideBrandsCell,
                new TextCell(Horse.FarSideBrands, "Off side brands"),
                new TextCell(Horse.Markings, "Markings"),
            };
            // A BrandID of 0 skips the download, and the near-side cell keeps no image.
            if (Horse.BrandID != 0) {
                var brandImageUrl = UIUtil.GetBrandUrl(Horse.BrandID);

                // Runs the download on a background thread; any failure swaps in a fallback image
                // resource, and errors while notifying are swallowed.
                async System.Threading.Tasks.Task DownloadAndSetImageAsync() {
                    try {
                        var img = await System.Threading.Tasks.Task.Run(() => UIUtil.GetImageFromUrlWithSize(brandImageUrl, 128, 128));
                        nearSideBrandsCell.Bitmap = img;
                    } catch {
                        nearSideBrandsCell.ImageResourceID = 2131165527;
                    }

                    try {
                        // Notifies only when OnCreate has finished and stored this root in Root.
                        if (ReferenceEquals(root, Root)) {
                            root.NotifyDataSetChanged();
                        }
                    } catch (Exception) {
                    }
                }

                // Started without awaiting, so OnCreate keeps building while the image loads.
                _ = DownloadAndSetImageAsync();
            }

            root.Add(brands);

            // Breeding summary for broodmares when stud tables are in use.
            if (App.Data.Config.NeedsStudTables()) {
                // Both spellings of broodmare are accepted, ignoring case.
                if (string.Equals(Horse.TypeOfHorse, "Brood Mare", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Horse.TypeOfHorse, "Broodmare", StringComparison.OrdinalIgnoreCase)) {
                    var breedingSummary = AldeTro.Models.Breeding.HorseBreedingInfo.GetBreedingDescription(Horse, App.Data.TalrotoSql, true);
                    if (!String.IsNullOrEmpty(breedingSummary)) {
                        var breedingSection = new TableSection("Breeding Summary") {
                            new TextCell(breedingSummary, null)
                        };
                        root.Add(breedingSection);
                    }
                }
            }

            // The adapter is set before Root, so Root being set implies the list is already
            // showing.
            ListAdapter = root;

            Root = root;
        }

        /// <summary>
        /// Blocking server call; ReloadOwnersSectionAsync runs it through Task.Run to keep it off
        /// the main thread.
        /// </summary>
        Share[] GetSharesForHorse() {
            return App.Data.WebApi.GetSharesForHorse(App.Data.Config.UserID, App.Data.Config.Password, Horse.HorseID, App.ClientVersion);
        }

        // Fetch an updated shareholders list and replace the existing
        // shareholders section's contents. The section instance remains
        // the same.
        async void ReloadOwnersSectionAsync() {
            // Renewing the source gives a new token for this run.
            var ct = Cancellation.Renew(ref RefreshDataCTS);
            try {
                // bg thread:
                var ownerShares = await Task.Run(GetSharesForHorse);
                // back on main thread:
                ct.ThrowIfCancellationRequested();

                // Compares the server's full share count with the local count of all shares for
                // the horse, sold ones included; the section is rebuilt only when the two counts
                // differ.
                int ownerCount = ownerShares.Length;
                var horseShareCountInDb = App.Data.TalrotoSql.Shares
                                                .Where(sh => sh.HID == Horse.HorseID)
                                                .ToArray();
                if (ownerCount == horseShareCountInDb.Length) {
                    // no change

                } else {
                    // Built the same way as the initial Owners list: unset DOS, joined to People,
                    // sorted by share and then by name.
                    var shareholders = ownerShares
                        .Where(sh => sh.DOS == DateTime.MinValue)
                        .Join(App.Data.TalrotoSql.People, s => s.OID, p => p.PersonID, (s, p) => new { Share = s, Person = p })
                        .OrderByDescending(sp => sp.Share.TheShare)
                        .ThenBy(so => so.Person.DisplayName);

                    // Clearing and refilling the same section object keeps the reference already
                    // held by Root valid.
                    OwnersSection.Clear();
                    OwnersSection.AddAll(shareholders.Select(so => {
                        var formattedOwnerPercentage = so.Share.TheShare * 100;
                        var item = new TextCell(so.Person.DisplayName, formattedOwnerPercentage.ToString("0.##") + "%");
                        item.Tapped += () => {
                            PersonTabActivity.Start(this, so.Person.PersonID);
                        };
                        return item;
                    }));

                    // The server shares are written to the local table before the list refreshes,
                    // so later local counts match the server.
                    HorseModifySharesActivity.CommitSharesToLocalDB(ownerShares);

                    Root.NotifyDataSetChanged();
                }
            } catch (Exception) {
                // probably the task was cancelled:
                System.Console.WriteLine("Cancelled");
            }
        }
    }
}
