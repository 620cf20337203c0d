/*
 * Lists the notes for the horse whose ID comes from the Intent, fetched from App.Data.WebApi and
 * sorted newest first. A loading placeholder shows until the fetch finishes, and then the notes
 * list or an error section replaces it. Each note collects links, its photo URL plus any http or
 * https URLs in the text. Tapping opens a single link directly or offers a chooser when there are
 * several.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities {
    /// <summary>
    /// A screen to see the notes for a particular horse.
    /// </summary>
    [Activity]
    public class HorseNotesActivity : AldeTroListActivity {
        public static class Args {
            public const string HorseID = "HorseID";
        }

        /// <summary>
        /// Defaults to 0 when the Intent has no HorseID extra.
        /// </summary>
        int HorseID;

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SimpleListActivity);

            HorseID = Intent.GetIntExtra(Args.HorseID, 0);

            // The title comes from the local table and is empty when the horse is not found there.
            Title = App.Data.TalrotoSql.Horses.Find(HorseID)?.Name ?? "";

            // This placeholder stays until FillListAsync swaps in the notes or an error section.
            ListAdapter = new LoadingSection();
            FillListAsync();
        }

        async void FillListAsync() {
            try {
                var root = new TableSection("");

                // Load the notes for the horse, newest first
                foreach (var note in await Task.Run(() => App.Data.WebApi.GetNotesForEntity(App.Data.Config.UserID, App.Data.Config.Password, HorseID, "Horse", App.ClientVersion).OrderByDescending(n => n.NotesDate).ToArray())) {
                    var n = note; // because of closure

                    var cell = new RightImageTextCell(null, null) {
                        Caption = n.NotesDate.ToShortDateString() + ": " + n.NotesSubject,
                        Value = (n.Notes ?? String.Empty).Trim(),
                    };

                    var links = new List<string>();
                    // A non-zero PhotoID puts the photo URL first, so it is index 0 in the
                    // chooser.
                    if (n.PhotoID != 0) {
                        cell.ImageResourceID = 2131165519;
                        cell.ImageScaleType = ImageView.ScaleType.FitCenter;

                        links.Add(UIUtil.GetPhotoUrl(n.PhotoID));
                    }
                    // Case-insensitive match of "http:" or "https:" followed by characters up to
                    // whitespace or a double quote.
                    foreach (Match match in Regex.Matches(n.Notes ?? String.Empty, @"(?i)https?:[^\s""]*")) {
                        try {
                            var rawUrl = match.Value;
                            // The parsed result is discarded; a URL whose parse throws is simply
                            // left out of links.
                            Android.Net.Uri.Parse(rawUrl);
                            links.Add(rawUrl);
                        } catch (Exception) {
                            Console.WriteLine("Invalid link");
                        }
                    }

                    // A note with no links gets no tap handler.
                    if (links.Count > 0) {
                        if (links.Count == 1) {
                            cell.Tapped += () => {
                                var uri = Android.Net.Uri.Parse(links[0]);
                                var intent = new Intent(Intent.ActionView);
                                intent.SetData(uri);
                                StartActivity(intent);
                            };
                        } else {
                            // The chooser lists the raw URLs, and the chosen index maps straight
                            // back into links.
                            cell.Tapped += () => UIUtil.SelectSingleDialog(this, "Select Link", "", links.ToArray(), selectedIndex => {
                                var uri = Android.Net.Uri.Parse(links[selectedIndex]);
                                var intent = new Intent(Intent.ActionView);
                                intent.SetData(uri);
                                StartActivity(intent);
                            });
                        }
                    }

                    root.Add(cell);
                }

                ListAdapter = root;
            } catch (Exception ex) {
                MessageBox.Show("Unable to download notes. Please check your Internet connection.");
                Console.WriteLine("Horse notes download failed: {0}", ex);
                ListAdapter = new ErrorSection(ex.ToString());
            }
        }
    }
}
