/*
 * Shows the documents and images stored for one horse, as a list read from the web API. The list
 * can be used to open an item in a viewer or, when started for a note, to hand the chosen item
 * back to the caller. Opening the activity or adding an item rebuilds the list with
 * LoadPhotosAsync, which fills thumbnails in the background through LoadThumbnailAsync. A file
 * picked from the menu is checked by type, then either passed to the pending-video flow or
 * prompted for a title and uploaded through SaveMedia.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Environment = System.Environment;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Xamarin;

using Talroto;
using Talroto.Threading;
using Talroto.Threading.Tasks;
using AldeTro.UI.ListTemplate;
using AldeTro.Util;

namespace AldeTro.UI.Activities {
	[Activity(Label = "Documents and Images", ScreenOrientation = ScreenOrientation.Portrait)]
	public class DocumentAndPhotoActivity : AldeTroListActivity {
		/// <summary>
		/// Files above 5 * 1024 * 1024 = 5,242,880 bytes are refused by SaveMedia unless cloud
		/// storage is enabled.
		/// </summary>
		private const int MaxFileSizeBytes = 5 * 1024 * 1024;

		/// <summary>
		/// Puts the horse id in the intent, because OnCreate throws when that extra is missing or
		/// zero.
		/// </summary>
		public static void Start(Context context, int horseID) {
			var intent = new Intent(context, typeof(DocumentAndPhotoActivity));
			intent.PutExtra(Args.HorseId, horseID);
			context.StartActivity(intent);
		}

		/// <summary>
		/// Thumbnails keyed by photo id, kept for the life of this activity instance, so rebuilding
		/// the list after an upload does not download them again.
		/// </summary>
		private Dictionary<int, Bitmap> CachedThumbnails = new Dictionary<int, Bitmap>();
		private int HorseID;
		private TableRoot Root;
		private CancellationTokenSource cts;

		/// <summary>
		/// Request code that OnActivityResult matches to know the result came from the file chooser
		/// started in AddPicture.
		/// </summary>
		public const int CHOOSEFILEREQUESTCODE = 9988;

		/// <summary>
		/// if a note is being added and not a media the we need to include photos when we will attach a note to a photo
		/// </summary>
		private bool NoteEntry;

		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);

			this.SetContentView(Resource.Layout.CustomListView);

			this.HorseID = this.Intent.GetIntExtra(Args.HorseId, 0);
			if (this.HorseID == 0) { throw new ArgumentNullException("HorseID"); }
			// Defaults to false, so a plain Start call gives the browsing mode where a tap opens
			// the item.
			this.NoteEntry = this.Intent.GetBooleanExtra(Args.NoteEntry, false);

			this.BuildTable();
		}

		private void BuildTable() {
#pragma warning disable 4014
			// The load runs without waiting here; the list shows a loading section until it
			// finishes or fails.
			this.LoadPhotosAsync();
#pragma warning restore 4014
		}

		private async void LoadPhotosAsync() {
			// The token comes from cts; the cancellation checks below stop building the table once
			// it is cancelled, and the OperationCanceledException handler keeps that quiet.
			var cancellationToken = Cancellation.Renew(ref this.cts);
			this.ListAdapter = new LoadingSection();

			try {
				// The web call and sorting run off the UI thread; items come back newest first by
				// their Created value.
				var photos = await Task.Run(
					() => App.Data.WebApi
						.GetPhotosForEntity(App.Data.Config.UserID, App.Data.Config.Password, this.HorseID, "Horse", App.ClientVersion)
						.OrderByDescending(p => p.Created)
						.ToArray()
					);
				cancellationToken.ThrowIfCancellationRequested();

				var table = new TableRoot();
				var section = new TableSection("");

				foreach (var photo in photos) {
					var photoId = photo.PhotoID;
					// Caption is the short date added, " - " and the file type, with an empty type
					// when the type is null.
					var caption = photo.DateAdded.ToShortDateString() + " - " + (photo.FileType ?? String.Empty);
					// Title and description are joined on separate lines, skipping null or empty
					// parts, so the detail is empty when both are missing.
					var detail = String.Join(Environment.NewLine, new[] { photo.Title, photo.Description }.Where(s => !String.IsNullOrEmpty(s)));

					var cell = new RightImageTextCell(caption, detail);
					// Every row starts with the document icon; only rows whose type is "image" in
					// any case try to replace it with a thumbnail.
					cell.ImageResourceID = Resource.Drawable.document;

					if (String.Equals(photo.FileType, "image", StringComparison.InvariantCultureIgnoreCase)) {
						this.LoadThumbnailAsync(cell, photoId);
					}

					cancellationToken.ThrowIfCancellationRequested();

					// photoId, caption and detail are copied into locals above so each handler
					// keeps the values of its own row.
					cell.Tapped += () => {
						Intent intent;
						// In note mode the tapped item goes back to the caller as extras under the
						// Args keys, and this activity closes.
						if (this.NoteEntry) {
							intent = new Intent();
							intent.PutExtra(Args.PhotoId, photoId);
							intent.PutExtra(Args.PhotoCaption, caption);
							intent.PutExtra(Args.PhotoDesc, detail);
							this.SetResult(Result.Ok, intent);
							this.Finish();
						} else {
							Android.Net.Uri uri = Android.Net.Uri.Parse(UIUtil.GetPhotoUrl(photoId));
							intent = new Intent(Intent.ActionView);
							intent.SetData(uri);
							this.StartActivity(intent);
						}
					};

					section.Add(cell);
				}

				// An empty result shows a single message row instead of a blank list.
				if (section.Count > 0) {
					table.Add(section);
				} else {
					var noItemsSection = new TableSection("");
					var noItemsCell = new TextCell("No Documents and Images Found", null);
					noItemsSection.Add(noItemsCell);
					table.Add(noItemsSection);
				}

				this.Root = table;
				this.ListAdapter = table;
			} catch (OperationCanceledException) {
				System.Console.WriteLine("Operation was cancelled");
			} catch (Exception ex) {
				MessageBox.Show("Unable to get Documents and Images. Please check your Internet connection.");
				this.ListAdapter = new ErrorSection(ex.ToString());
			}
		}

		/// <summary>
		/// Uses a cached bitmap when there is one; otherwise fetches a 128 by 128 image on a
		/// background thread, stores it in the cache and refreshes the list.
		/// </summary>
		private async void LoadThumbnailAsync(ImageTextCell listItem, int photoID) {
			if (this.CachedThumbnails.ContainsKey(photoID)) {
				listItem.Bitmap = this.CachedThumbnails[photoID];
				this.Root.NotifyDataSetChanged();
			} else {
				try {
					var bitmap = await Task.Run(() => UIUtil.GetImageFromUrlWithSize(UIUtil.GetPhotoUrl(photoID), 128, 128));
					listItem.Bitmap = bitmap;
					this.CachedThumbnails[photoID] = bitmap;
					this.Root.NotifyDataSetChanged();
				} catch (Exception ex) {
					// A failed thumbnail is only reported, so the row keeps the document icon.
					Insights.Report(ex);
				}
			}
		}

		private void AddPicture() {
			// Asks for any openable file of any type through a chooser; the choice arrives in
			// OnActivityResult.
			Intent baseIntent = new Intent(Intent.ActionGetContent);
			baseIntent.AddCategory(Intent.CategoryOpenable);
			baseIntent.SetType("*/*");
			Intent intent = Intent.CreateChooser(baseIntent, "Select A File");
			this.StartActivityForResult(intent, CHOOSEFILEREQUESTCODE);
		}

		public override bool OnCreateOptionsMenu(IMenu menu) {
			this.MenuInflater.Inflate(Resource.Menu.MediaMenu, menu);
			return true;
		}

		/// <summary>
		/// Extensions used to sort the picked file into image, video or other handling.
		/// </summary>
		private static string[] imageTypes = new[] { "jpeg", "jpg", "gif", "png", "bmp" };
		private static string[] videoTypes = new[] { "avi", "flv", "m4v", "mov", "mp4", "mpeg", "mpg", "rm", "vob", "webm", "wmv" };
		private static string[] audioTypes = new[] { "mp3", "amr", "m4a" };

		public override bool OnMenuItemSelected(int featureId, IMenuItem item) {
			switch (item.ItemId) {
				case Resource.Id.add_item:
					this.AddPicture();
					return true;
				default:
					return base.OnMenuItemSelected(featureId, item);
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data) {
			base.OnActivityResult(requestCode, resultCode, data);
			if (requestCode == CHOOSEFILEREQUESTCODE && resultCode == Result.Ok) {
				Android.Net.Uri uri = data.Data;
				// The extension is worked out from the content resolver's MIME type for the uri,
				// not from the file name.
				var extension = MimeTypeMap.Singleton.GetExtensionFromMimeType(this.ContentResolver.GetType(uri));
				bool isVideo = videoTypes.Contains(extension, StringComparer.OrdinalIgnoreCase);
				// Videos skip the title prompt here and go to the pending-video flow for this
				// horse, with an empty title and description.
				if (isVideo) {
					Func<Task> addVideoAsync = async () => {
						string filePath = uri.ToString();
						string description = "";
						string title = "";
						if (await VideoUI.PromptUserToAddPendingVideoAsync(description, title, filePath, new[] { this.HorseID })) {
							VideoUI.ShowPostPendingVideoAddConfirmation();
						}
					};
					Talroto.Threading.Tasks.TaskEx.AsVoid(addVideoAsync());
				} else if (extension == null || string.IsNullOrEmpty(((new[] { imageTypes, videoTypes, audioTypes }).SelectMany(s => s)).Where(s => extension.IndexOf(s, StringComparison.InvariantCultureIgnoreCase) >= 0).FirstOrDefault())) {
					UIUtil.ShowAlert(this, "Unsupported file type");
				} else {
					// The upload runs after the user enters a title, with a spinner shown until it
					// ends either way.
					UIUtil.PromptMessageText(this, "Title", "", async title => {
						var progressDialog = new ProgressDialog(this);
						progressDialog.SetMessage("Saving...");
						progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
						progressDialog.Show();
						try {
							try {
								var extensionUsed = ".jpg";
								string fileType = "Image";
								int? height = null;
								int? width = null;
								byte[] fileBytes;
								bool isVideoFile = videoTypes.Where(v => String.Equals(v, extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null;
								if (isVideoFile) {
									extensionUsed = "." + extension;
									fileType = "Video";
									fileBytes = GetBytesFromStream(this.ContentResolver.OpenInputStream(uri));
								} else {
									// Images are decoded and re-encoded as JPEG at quality 90, so
									// a "png" pick is uploaded with ".jpg" and type "Image", and
									// only images send a height and width.
									if (imageTypes.Where(v => String.Equals(v, extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null) {
										var stream = new MemoryStream();
										var bitmap = UIUtil.GetFullImageFromPath(this, uri);
										bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
										fileBytes = stream.ToArray();
										height = bitmap.Height;
										width = bitmap.Width;
									} else {
										// Other accepted files are uploaded byte for byte with
										// their own extension.
										extensionUsed = "." + extension;
										fileType = "Other";
										fileBytes = GetBytesFromStream(this.ContentResolver.OpenInputStream(uri));
									}
								}
								// The upload runs off the UI thread; the list is rebuilt only
								// after it succeeds.
								await Task.Run(() => SaveMedia(this.HorseID, title, extensionUsed, fileType, new StreamOrBytes(fileBytes), height, width));
								this.BuildTable();
							} catch (InvalidOperationException ex) {
								UIUtil.ShowAlert(this, ex.Message);
								Insights.Report(ex);
							} catch (Exception ex) {
								UIUtil.ShowAlert(this, "Error saving media, please check your internet connection.");
								Insights.Report(ex);
							}
						} finally {
							progressDialog.Dismiss();
						}
					});
				}
			}
		}

		private Photo[] GetPhotos() {
			return App.Data.WebApi
				.GetPhotosForEntity(App.Data.Config.UserID, App.Data.Config.Password, this.HorseID, "Horse", App.ClientVersion)
				.OrderByDescending(p => p.Created)
				.ToArray();
		}

		public static void SaveMedia(int horseID, string title, string extension, string fileType, StreamOrBytes fileBytes, int? height, int? width) {
			// The cloud storage setting decides the whole path: when disabled the bytes go inline
			// as base64 in the upload call, with videos and files over the size limit refused
			// first; when enabled no inline data is sent.
			var info = App.Data.WebApi.CloudStorageInfo(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion);
			if (string.Equals(fileType, "Video", StringComparison.OrdinalIgnoreCase) && !info.Enabled) {
				throw new InvalidOperationException("Cannot upload videos, please Contact Talroto to enable videos!");
			}
			if (fileBytes.Length > MaxFileSizeBytes && !info.Enabled) {
				throw new InvalidOperationException("File too large. Please contact Talroto to enable cloud storage.");
			}
			// The stored file name is the local time to the millisecond followed by the extension.
			Photo insertedPhoto = App.Data.WebApi.UploadPhoto(App.Data.Config.UserID, App.Data.Config.Password, horseID, "Horse", DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified), extension, fileType, title, DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension, App.Settings.BusinessID, width, height, (info.Enabled ? null : Convert.ToBase64String(fileBytes.ToBytes())), App.ClientVersion);
			if (insertedPhoto.PhotoID == 0) {
				throw new InvalidOperationException("PhotoID is 0 after upload");
			}

			// With cloud storage the bytes are sent separately under the new photo id, and the
			// returned hash is passed to UnexpirePhoto for that record.
			if (info.Enabled) {
				var storage = new AldeTro.Services.CloudStorage.TalrotoPremierCloudStorageV2Client(
					"https://cloudstorage.example/PremierCloudStorage/v2/"
					);
				var hash = storage.Upload(App.Data.Config.ServiceProviderID, insertedPhoto.PhotoID, insertedPhoto.ImageExtn, fileBytes.ToStream());

				App.Data.WebApi.UnexpirePhoto(App.Data.Config.UserID, App.Data.Config.Password, insertedPhoto.PhotoID, hash, App.ClientVersion);
			}
		}

		/// <summary>
		/// Reads the stream to its end from its current position and returns all bytes; the stream
		/// itself is left open.
		/// </summary>
		public static byte[] GetBytesFromStream(Stream stream) {
			using (var ms = new MemoryStream()) {
				stream.CopyTo(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Keys of the intent extras that this activity reads when started and writes into its
		/// result in note mode.
		/// </summary>
		public static class Args {
			public const string HorseId = "HorseId";
			/// <summary>
			/// if a note is being added and not a media the we need to include photos when we place an item in a Result
			/// </summary>
			public const string NoteEntry = "NoteEntry";
			public const string PhotoId = "PhotoId";
			public const string PhotoCaption = "PhotoCaption";
			public const string PhotoDesc = "PhotoDesc";
		}
	}
}
