/*
 * Shows one horse as a tabbed screen and offers per-horse actions from its options menu. The horse
 * arrives either as serialized JSON or as an ID that is looked up in the local SQL store. OnCreate
 * resolves the horse, starts a background cloud-storage query without awaiting it, and then builds
 * the tabs. Configuration flags and the service provider decide which tabs and menu items exist.
 * Results from the camera, note entry and ownership screens return through OnActivityResult. A
 * photo is then saved as a titled JPEG, and a saved note or ownership change rebuilds the tabs.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AldeTro.Composites;
using AldeTro.Data;
using AldeTro.UI.Dialogues;
using AldeTro.UI.Forms;
using AldeTro.UI.Forms.Pages;
using AldeTro.Util;
using Array = System.Array;
using Enumerable = System.Linq.Enumerable;
using File = Java.IO.File;
using Path = System.IO.Path;
using Resource = AldeTro.Resource;
using Stream = System.IO.Stream;
using MemoryStream = System.IO.MemoryStream;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Android.Views;
using Android.Runtime;
using Android.Text;
using Android.Views.InputMethods;

using Talroto;
using Talroto.Collections;
using Talroto.Collections.Generic;
using Talroto.Threading;
using Talroto.Threading.Tasks;
using Guid = System.Guid;
using Intent = Android.Content.Intent;
using StringComparison = System.StringComparison;
using Uri = System.Uri;
using Debug = System.Diagnostics.Debug;
using Android.Media;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Net;

namespace AldeTro.UI.Activities
{
	[Activity(Label = "Horse", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class HorseTabActivity : AldeTroTabActivity
	{
		/// <summary>
		/// Intent extra keys that OnCreate reads. The Start overloads write the same values as
		/// literals.
		/// </summary>
		public static class Args
		{
			public const string HorseID = "horseID";
			public const string HorseSerialized = "horse";
		}


		/// <summary>
		/// Request codes that match the cases handled in OnActivityResult.
		/// </summary>
		private static class Req
		{
			public const int TakePicture = 0;
			public const int TextNote = 9854;
			public const int ModifyOwnership = 9855;
		}

		private int HorseID;
		private Horse Horse;
		/// <summary>
		/// Kept as a field so the default menu branch can check it for a "HorseUpdated" flag after
		/// the main tab has used it.
		/// </summary>
		internal Intent horseMainActivityIntent = new Intent();

		public static void Start(Context context, int horseID, bool startActivityForResult = false)
		{
			var intent = new Intent(context, typeof(HorseTabActivity));
			intent.PutExtra("horseID", horseID);

			// Android requires NewTask when an activity is started from a non-activity context
			// such as the Application.
			if (context is Application)
			{
				intent.SetFlags(ActivityFlags.NewTask);
			}
			if (!startActivityForResult)
				context.GetActivity().StartActivity(intent);
			else
				context.GetActivity().StartActivityForResult(intent, 0);
		}

		public static void Start(Context context, Horse horse, bool startActivityForResult = false)
		{
			var intent = new Intent(context, typeof(HorseTabActivity));
			// The whole horse is serialized, so OnCreate takes the first branch and skips the
			// database lookup.
			intent.PutExtra("horse", JsonConvert.SerializeObject(horse));

			if (context is Application)
			{
				intent.SetFlags(ActivityFlags.NewTask);
			}
			if (!startActivityForResult)
				context.GetActivity().StartActivity(intent);
			else
				context.GetActivity().StartActivityForResult(intent, 0);
		}


		#region Life cycle

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Tabs);

			// The serialized horse takes precedence, and the ID extra is read only when "horse" is
			// absent or empty.
			if (!string.IsNullOrEmpty(this.Intent.Extras.GetString("horse")))
			{
				Horse = JsonConvert.DeserializeObject<Horse>(this.Intent.Extras.GetString("horse"));
				// HorseID is taken from the deserialized object, so the tabs and menu actions all
				// use the same ID.
				HorseID = Horse.HorseID;
			}

			else
			{
				HorseID = this.Intent.Extras.GetInt("horseID");
				Horse = App.Data.TalrotoSql.Horses.FirstOrDefault(h => h.HorseID == HorseID);

			}

			Title = Horse.Name;

			// PopulateCloudStorageInfo is async void and not awaited, so BuildTable runs at once
			// and CloudEnabled stays false until the web call returns.
			PopulateCloudStorageInfo();
			BuildTable();
		}

		/// <summary>
		/// Stays false when the cloud query fails or has not finished yet.
		/// </summary>
		bool CloudEnabled = false;

		async void PopulateCloudStorageInfo()
		{
			try
			{
				// Task.Run keeps the blocking web call off the UI thread. The await then resumes
				// on the UI thread, where CloudEnabled and the message box are touched.
				CloudStorageInfo cloudInfo = await Task.Run<CloudStorageInfo>(() =>
				{
					return App.Data.WebApi.CloudStorageInfo(App.Data.Config.UserID, App.Data.Config.Password, App.ClientVersion);
				});
				CloudEnabled = cloudInfo.Enabled;
			}
			catch (Exception)
			{
				MessageBox.Show("Error getting cloud information");
			}
		}

		#endregion
		
		private void BuildTable()
		{
			// Clearing first lets this method run again after a note or ownership result without
			// adding the tabs twice.
			TabHost.ClearAllTabs();
			TabHost.SetBackgroundColor(Color.White);

			Android.Widget.TabHost.TabSpec tabSpec;
			horseMainActivityIntent = new Intent(this, typeof(HorseMainActivity));
			// The main tab receives the whole serialized horse under "Horse", while the other tabs
			// receive only the ID under "HorseID".
			horseMainActivityIntent.PutExtra("Horse", JsonConvert.SerializeObject(Horse));
			horseMainActivityIntent.AddFlags(ActivityFlags.ClearTop);
			tabSpec = TabHost.NewTabSpec("main");
			tabSpec.SetIndicator("Main");
			tabSpec.SetContent(horseMainActivityIntent);
			TabHost.AddTab(tabSpec);

			// The Results tab and the Notes tab exclude each other. For example, a FenteNo
			// provider with procedures enabled gets Main, Results and Procedures, and the menu
			// adds a Notes item instead.
			if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
			{
				tabSpec = TabHost.NewTabSpec("results");
				var intent = new Intent(this, typeof(HorseResultsActivity));
				intent.PutExtra("HorseID", HorseID);
				intent.AddFlags(ActivityFlags.ClearTop);
				tabSpec.SetIndicator("Results");
				tabSpec.SetContent(intent);
				TabHost.AddTab(tabSpec);
			}

			else if (App.Data.Config.HorseScreenShowNotes)
			{
				tabSpec = TabHost.NewTabSpec("notes");
				var intent = new Intent(this, typeof(HorseNotesActivity));
				intent.PutExtra("HorseID", HorseID);
				intent.AddFlags(ActivityFlags.ClearTop);
				tabSpec.SetIndicator("Notes");
				tabSpec.SetContent(intent);
				TabHost.AddTab(tabSpec);
			}

			if (App.Data.Config.HorseScreenShowProcedures)
			{
				tabSpec = TabHost.NewTabSpec("procedures");
				var intent = new Intent(this, typeof(HorseProceduresActivity));
				intent.PutExtra("HorseID", HorseID);
				intent.AddFlags(ActivityFlags.ClearTop);
				tabSpec.SetIndicator("Procedures");
				tabSpec.SetContent(intent);
				TabHost.AddTab(tabSpec);
			}

			// The camera writes to this fixed file, and OnActivityResult reads the same path back,
			// so each capture overwrites the previous one.
			TakePhotoFile = new File(Android.OS.Environment.ExternalStorageDirectory, "photo.jpg");


		}

		//=============================================
		// Menu

		File TakePhotoFile = null;

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			var inflater = this.MenuInflater;
			inflater.Inflate(Resource.Menu.HorseMenu, menu);

			if (!App.Data.Config.MainScreenShowLameness)
				menu.RemoveItem(Resource.Id.menu_lameness);

			// Voice notes need both an FTP user name and an FTP password. Either one being empty
			// removes the item.
			if ((string.IsNullOrEmpty(App.Data.Config.FtpUserName) || string.IsNullOrEmpty(App.Data.Config.FtpPassword)))
				menu.RemoveItem(Resource.Id.menu_voice_note);
			if (!App.Data.Config.MainScreenShowProcedures)
				menu.RemoveItem(Resource.Id.menu_procedures);
			if (!App.Data.Config.NoteEntryAllowed)
				menu.RemoveItem(Resource.Id.menu_write_note);
			if (!App.Data.Config.HorseScreenShowRaceDetails)
			{
				menu.RemoveItem(Resource.Id.entries);
				menu.RemoveItem(Resource.Id.results);
			}

			if (!App.Data.Config.HorseScreenModifyOwnership)
				menu.RemoveItem(Resource.Id.ownership);

			if (!App.Data.Config.HorseScreenShowDocumentsAndPhotos)
				menu.RemoveItem(Resource.Id.take_photo);

			// Video needs both note entry and documents/photos enabled.
			if (!App.Data.Config.NoteEntryAllowed || !App.Data.Config.HorseScreenShowDocumentsAndPhotos)
				menu.RemoveItem(Resource.Id.take_video);

			if (!App.Data.Config.HorseScreenSendSMS)
				menu.RemoveItem(Resource.Id.sms_interested);

			if (!App.Data.Config.HorseScreenShowDocumentsAndPhotos)
				menu.RemoveItem(Resource.Id.menu_documents_but_no_payment);

			// Providers of this type get no Notes tab, so notes are offered as a menu item here
			// instead.
			if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
			{
				var item_Notes = menu.Add("Notes");
				item_Notes.SetOnMenuItemClickListener(new MenuItemClickListener(() =>
				{
					var intent = new Intent(this, typeof(HorseNotesActivity));
					intent.PutExtra("HorseID", HorseID);
					StartActivity(intent);
				}));
			}


			// A horse that is not current gets an empty menu, and this also removes the Notes item
			// added above.
			if (!Horse.CurrentHorse)
				menu.Clear();

			return true;
		}


		public override bool OnOptionsItemSelected(IMenuItem item)
			{
				switch (item.ItemId)
				{
				case Resource.Id.menu_lameness:
					FormsUtil.StartActivity(new Xamarin.Forms.NavigationPage(new LamenessPage(HorseID, 0, 0)));
					return true;
				case Resource.Id.menu_voice_note:
					RecordVoiceNotesActivity.Start(this, HorseID, NoteSubType.Progress, 0);
					return true;
				case Resource.Id.take_photo:
					var takePhotoOrVideoEvent = new Android.Content.Intent();
					// EXTRA_OUTPUT tells the camera app to write the full-size image to
					// TakePhotoFile rather than return a thumbnail.
					takePhotoOrVideoEvent.SetAction("android.media.action.IMAGE_CAPTURE");

					takePhotoOrVideoEvent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Android.Net.Uri.FromFile(TakePhotoFile));

					StartActivityForResult(takePhotoOrVideoEvent, Req.TakePicture);
					return true;

				case Resource.Id.menu_procedures:
					ProcedureAddActivity.Start(0, HorseID, 0);
					return true;
				case Resource.Id.menu_write_note:
					Intent noteEntryIntent = new Intent(this, typeof(NoteEntryActivity));
					noteEntryIntent.PutExtra(NoteEntryActivity.Args.HorseID, HorseID);
					noteEntryIntent.PutExtra(NoteEntryActivity.Args.TextNoteType, NoteSubType.Progress.ToString());
					StartActivityForResult(noteEntryIntent, Req.TextNote);
					return true;
				case Resource.Id.menu_documents_but_no_payment:
					DocumentAndPhotoActivity.Start(this, HorseID);
					return true;

				case Resource.Id.entries:
					var intent = new Android.Content.Intent(this, typeof(HorseEntriesActivity));
					intent.PutExtra("HorseID", HorseID);
					StartActivity(intent);
					return true;
				case Resource.Id.results:
					var intent2 = new Android.Content.Intent(this, typeof(HorseResultsActivity));
					intent2.PutExtra("HorseID", HorseID);
					StartActivity(intent2);
					return true;

				case Resource.Id.ownership:
					Intent modifyOwnershipIntent = new Intent(this, typeof(HorseModifySharesActivity));
					modifyOwnershipIntent.PutExtra("HorseId", HorseID);
					StartActivityForResult(modifyOwnershipIntent, Req.ModifyOwnership);
					return true;

				case Resource.Id.take_video:
					TakeVideoActivity.Start(this, HorseID);
					return true;

				case Resource.Id.sms_interested:
					SMSInterestedParties.Start(this, HorseID);
					return true;

				default:
					// Marks this activity's result Ok before base handling when the main tab
					// reported an update. HorsesListActivity starts this screen for result with
					// code 0 and reloads its list on Ok.
					if (horseMainActivityIntent.GetBooleanExtra("HorseUpdated", false))
						this.SetResult(Result.Ok);

					return base.OnOptionsItemSelected(item);
			}
		}


		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Photo carrying
			switch (requestCode)
			{
				case Req.TakePicture:

					if (resultCode == Result.Ok)
					{
						// The image is already in TakePhotoFile, so the result intent's data is
						// not needed.
						var tempPath = TakePhotoFile.Path;
						
						SavePhoto(tempPath);
					}

					break;
				case Req.TextNote:
					if (resultCode == Result.Ok)
					{
						// Rebuilding recreates every tab intent, so the tabs show the new note or
						// ownership data.
						BuildTable();
					}

					break;

				case Req.ModifyOwnership:
					if (resultCode == Result.Ok)
					{
						BuildTable();
					}
					break;
				default:
					break;
			}

		}

		/// <summary>
		/// Asks for a title first, and all saving happens in the prompt's callback.
		/// </summary>
		private void SavePhoto(string imagePath)
		{
			UIUtil.PromptMessageText(this, "Title", String.Empty, new Action<string>(async title =>
			{
				ProgressDialog progress = new ProgressDialog(this);
				progress.SetMessage("Saving...");
				progress.SetProgressStyle(ProgressDialogStyle.Spinner);
				progress.Show();
			
				try
				{
					using (var bitmap = BitmapFactory.DecodeFile(imagePath))
					using (MemoryStream byteOutputStream = new MemoryStream())
					{

						// JPEG at quality 90. The stream is rewound because Compress leaves the
						// position at the end, and a reader would otherwise see no bytes.
						bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, byteOutputStream);
						byteOutputStream.Position = 0;
						// Size is read on the UI thread before the background save, while the
						// bitmap is still open.
						var height = bitmap.Height;
						var width = bitmap.Width;

						// The await sits inside both using blocks, so the stream and bitmap stay
						// open until SaveMedia finishes.
						await Task.Run(() =>
						{
							DocumentAndPhotoActivity.SaveMedia(HorseID, title, ".jpg", CloudDocumentType.Image.ToString(), new StreamOrBytes(byteOutputStream), height, width);
						});

						MessageBox.Show("Photo saved.");
					}
				}
				catch(Exception)
				{
					// Any failure, including a decode or compression error, produces this same
					// connection message.
					UIUtil.ShowAlert(this, "Unable to save photo, please check your internet connection.");
					return;
				}
				finally
				{
					// Runs on success and on failure, including the early return, so the spinner
					// never stays on screen.
					progress.Dismiss();
				}

			}));



		}

		//=============================================
	}

}
