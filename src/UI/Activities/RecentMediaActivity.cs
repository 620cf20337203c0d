/*
 * Fetches recent "Horse" photos from the web API, groups them by the day they were added, and
 * shows them as dated sections of cells titled with the horse name and file type. LoadMediaAsync
 * first shows a loading placeholder. It then replaces it with the result table, a no-media message
 * or an error section. Image entries get thumbnails loaded separately, cached by photo ID for the
 * activity's lifetime, and pushed to the table through Root. Tapping a cell opens an action dialog
 * to view the media and, when the horse is known locally, to open the horse or create a note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Environment = System.Environment;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using AldeTro.UI.ListTemplate;
using Talroto.Linq;
using Android.Content.PM;
using Android.Graphics;
using Talroto.Threading;
using System.Threading;

namespace AldeTro.UI.Activities
{
    [Activity(Label = "Recent Media", ScreenOrientation = ScreenOrientation.Portrait)]
	public class RecentMediaActivity : AldeTroListActivity
    {
		/// <summary>
		/// Keyed by PhotoID and never cleared, so reloads reuse bitmaps that were already
		/// downloaded.
		/// </summary>
		private readonly IDictionary<int, Bitmap> CachedThumbnails = new Dictionary<int, Bitmap>();
		/// <summary>
		/// The table currently shown. Thumbnail loads call NotifyDataSetChanged on it.
		/// </summary>
		private TableRoot Root;
		private CancellationTokenSource cts;

		protected override void OnCreate(Bundle bundle)
        {
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ListViewLayout);
            BuildTable();
        }

		private void BuildTable()
        {			
			LoadMediaAsync();

		}

		async void LoadMediaAsync()
		{
			// The token is checked after grouping and after each cell is built. Cancellation then
			// surfaces as an OperationCanceledException, which is caught below.
			var cancellationToken = Cancellation.Renew(ref cts);
			ListAdapter = new LoadingSection();
			var root = new TableRoot();
			try
			{

				var photos = await Task.Run(() => App.Data.WebApi
						.GetRecentPhotosForEntity(App.Data.Config.UserID, App.Data.Config.Password, "Horse", App.ClientVersion)
						.OrderByDescending(p => p.Created).ToArray());

				if (!photos.Any())
				{
					var section = new TableSection("");
					var cell = new TextCell("No recent media found.");
					section.Add(cell);
					root.Add(section);
					Root = root;
					ListAdapter = root;
					return;
				}
                // Grouped by the calendar day of DateAdded, newest day first. Photos added on 3
                // and 5 March form two sections, with 05/03 shown first.
                var photoGroups = photos
                    .GroupBy(g => g.DateAdded.Date)
                    .Select(g => new { PhotoDate = g.Key, Photos = g.OrderByDescending(p => p.Created).ToArray() })
                     .OrderByDescending(g => g.PhotoDate);
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var photoGroup in photoGroups)
                {


                    var section = new TableSection(photoGroup.PhotoDate.ToString("dd/MM/yyyy"));

                    IList<RightImageTextCell> documents = new List<RightImageTextCell>();

                    foreach (var oldphoto in photoGroup.Photos)
                    {
                        // Copied into locals so the Tapped closure captures this photo's values.
                        var photo = oldphoto;
                        var photoID = photo.PhotoID;
                        var horse = App.Data.TalrotoSql.Horses.Find(photo.EntityID);

                        var horsename = horse?.Name;
                        // A photo whose horse is missing locally gets a placeholder name, and its
                        // dialog omits the horse-specific buttons.
                        if (horse == null)
                        {
                            horsename = "** Unknown horse, please reload data **";
                        }
                        var title = string.Concat(horsename, " - ", photo.FileType ?? string.Empty);
                        // Only non-empty Title and Description values are joined, one per line.
                        var caption = string.Join(Environment.NewLine, new[] { photo.Title, photo.Description }.Where(s => !String.IsNullOrEmpty(s)));
                        var cell = new RightImageTextCell(title, caption) { ImageResourceID = Resource.Drawable.ic_action_event };
                        if (String.Equals(photo.FileType, "image", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Fire-and-forget. Its refresh goes to whatever Root holds when the
                            // download finishes.
                            LoadThumbnailAsync(cell, photoID);
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        cell.Tapped += async () =>
                        {
                            var downloadDialog = new PopUpDialog { Title = "Actions" };

                            downloadDialog.Buttons.Add("View media", () =>
                            {
                                // Opens the photo URL in whichever app handles ACTION_VIEW.
                                var uri = Android.Net.Uri.Parse(UIUtil.GetPhotoUrl(photoID));
                                var intent = new Intent(Intent.ActionView);
                                intent.SetData(uri);
                                StartActivity(intent);
                            });

                            if (horse != null)
                            {
                                downloadDialog.Buttons.Add("View horse", () =>
                                {
                                    HorseTabActivity.Start(this, horse, false);
                                });
                                if (App.Data.Config.NoteEntryAllowed)
                                {
                                    downloadDialog.Buttons.Add("Create note", () =>
                                    {
                                        NoteEntryActivity.Start(AldeTroApplication.TopLevelActivity, photo.EntityID, NoteSubType.Progress);
                                    });
                                }
                            }

                            await downloadDialog.ShowDialogAsync();
                        };
                        documents.Add(cell);
                    }
                    // Sorts by caption, which overrides the Created order inside a day. OrderBy is
                    // stable, so equal captions keep their newest-first order.
                    documents = documents.OrderBy(c => c.Caption).ToList();
                    section.AddAll(documents);
                    root.Add(section);
                }
                Root = root;
                ListAdapter = root;
            }
            catch (OperationCanceledException) //If a new query take place while images are loading
            {
                Console.WriteLine("Operation was cancelled");
            }
            catch (Exception ex)
            {
                // Any other failure shows a message and puts the exception text in an error
                // section in place of the list.
                MessageBox.Show("Unable to get Documents and Images. Please check your Internet connection.");
                ListAdapter = new ErrorSection(ex.ToString());
            }
        }

		/// <summary>
		/// Reuses a cached bitmap when there is one. Otherwise it downloads a 128x128 image on a
		/// background thread, caches it and refreshes the table. Two requests for the same ID
		/// before either finishes both download, and the later one wins. Failures are only logged,
		/// and the cell keeps its icon.
		/// </summary>
		async void LoadThumbnailAsync(ImageTextCell listItem, int photoID)
		{
			if (CachedThumbnails.ContainsKey(photoID))
			{
				listItem.Bitmap = CachedThumbnails[photoID];
				Root.NotifyDataSetChanged();
				return;
			}

			try
			{
				var image = await Task.Run(() => UIUtil.GetImageFromUrlWithSize(UIUtil.GetPhotoUrl(photoID), 128, 128));
				listItem.Bitmap = image;
				CachedThumbnails[photoID] = image;
				Root?.NotifyDataSetChanged();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Unable to load thumbnail: " + ex.Message);
			}
		}
	}
}
