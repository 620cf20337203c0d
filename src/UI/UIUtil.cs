/*
 * Static Android UI helpers: they build service URLs that carry the user's credentials, download
 * and shrink images, and show AlertDialog prompts and pickers that report choices through
 * callbacks. The horse-type, person, business and state pickers turn their data into strings or
 * DialogItem rows and hand them to the generic SelectSingleDialog or SelectDialog. Microchip
 * handling starts in MicrochipSearch. It matches a scanned number against local horses and then
 * branches into a studbook name check, a studbook search, manual assignment or the
 * MicrochipResponders chain. Many methods read and write the shared App.Settings and App.Data
 * state, and the microchip flow opens screens on AldeTroApplication.TopLevelActivity.
 */
using Android.Content;
using Android.App;
using Android.OS;
using Environment = System.Environment;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Talroto;
using Android.Net;
using Android.Graphics;
using System.Net;
using System.Diagnostics;
using AldeTro.UI.Activities;
using AldeTro.UI.HorseList;
using Talroto.Linq;
using AldeTro.Models.Filters.People;
using Android.Provider;
using Java.IO;
using Talroto.Text;
using Android.Database;
using Talroto.Collections.Generic;
using Talroto.Threading;
using Uri = Android.Net.Uri;
using Activity = Android.App.Activity;

namespace AldeTro.UI
{
	internal static class UIUtil
	{
		/// <summary>
		/// Callback used by SelectDialog and its wrappers. It receives the chosen DialogItem's ID
		/// and Text, so the prepended null-label row arrives as ID 0 with its label.
		/// </summary>
		public delegate void ItemSelected(int personID, string displayName);

		/// <summary>
		/// Milliseconds that the fast-scroll thumb stays forced visible after a scroll event in
		/// SetScrollProperties.
		/// </summary>
		const int FastScrollShowLengthMills = 500;
		/// <summary>
		/// API level compared exactly against Build.VERSION.SdkInt, so the thumb workaround runs on
		/// this one level only.
		/// </summary>
		const int KitKatSdkNum = 19;
		/// <summary>
		/// Gets the photo url.
		/// </summary>
		/// <returns>The photo url.</returns>
		/// <param name="photoID">Photo I.</param>
		public static String GetPhotoUrl (int photoID)
		{
			// The user ID, the escaped password (empty when null) and the client version travel in
			// the query string. ServiceUrl is joined by plain concatenation, so it must already
			// end in a path separator.
			return String.Format (App.Data.WebApi.ServiceUrl + "StreamFileOrRedirect?u={0}&p={1}&fileid={2}&v={3}", 
				App.Data.Config.UserID, System.Uri.EscapeDataString(App.Data.Config.Password ?? ""), photoID, System.Uri.EscapeUriString(App.ClientVersion));
		}

		/// <summary>
		/// Gets the image from URL with size.
		/// </summary>
		/// <returns>The image from URL with size.</returns>
		/// <param name="url">URL.</param>
		/// <param name="maxWidth">Max width.</param>
		/// <param name="maxHeight">Max height.</param>
		public static Bitmap GetImageFromUrlWithSize (String url, int maxWidth, int maxHeight)
		{
			// Stays null when the download returns no bytes.
			Bitmap retVal = null;
			// DownloadData is synchronous and blocks the calling thread; network errors propagate
			// to the caller.
			using (var wc = new WebClient ()) {
				byte[] imageData = wc.DownloadData (url);
				if (imageData != null && imageData.Length > 0) {
					var options = new BitmapFactory.Options ();
					// A decode with InJustDecodeBounds only fills OutWidth and OutHeight and
					// allocates no pixels, so dummy is not a usable bitmap.
					options.InJustDecodeBounds = true;
					var dummy = BitmapFactory.DecodeByteArray (imageData, 0, imageData.Length, options);
					var width = options.OutWidth;
					var height = options.OutHeight;
					var newWidth = maxWidth;
					var newHeight = maxHeight;
					// The longer side chooses the axis. For a 4000x3000 image with an 800x800
					// limit, sample = 5, which rounds down to 4, so the decode is 1000x750 and the
					// scale is to 800x600.
					if (width > height) {
						var sample = Math.Max (1, width / newWidth);
						options.InSampleSize = GetPreviousPowerOfTwo (sample);
						// The long cast keeps height * newWidth from overflowing int before the
						// division. A maxWidth of 0 throws DivideByZeroException one line above.
						newHeight = (int)((long)height * newWidth / width);
					} else {
						// Portrait and square images are fitted by height; a maxHeight of 0 throws
						// here.
						var sample = Math.Max (1, height / newHeight);
						options.InSampleSize = GetPreviousPowerOfTwo (sample);
						newWidth = (int)((long)width * newHeight / height);
					}
					// The second decode reads real pixels, reduced by InSampleSize, which limits
					// memory before the exact resize.
					options.InJustDecodeBounds = false;
					Bitmap bm = BitmapFactory.DecodeByteArray (imageData, 0, imageData.Length, options);
					// Scales to the exact computed size without filtering, so the aspect ratio of
					// the original is kept.
					retVal = Bitmap.CreateScaledBitmap (bm, newWidth, newHeight, false);
					bm.Dispose ();
				}
			}
			return retVal;
		}
		/// <summary>
		/// Gets the previous power of two.
		/// </summary>
		/// <returns>The previous power of two.</returns>
		/// <param name="num">Number.</param>
		static int GetPreviousPowerOfTwo (int num)
		{
			// Returns the largest power of two not above num, and 1 for any num of 1 or less. For
			// num = 5 it steps 1, 2, then sees 8 > 5 and returns 4.
			int start = 1;
			while (start < num) {
				int next = start << 1;
				// An exact power such as 8 is returned as is instead of dropping to 4.
				if (num == next)
					return next;
				if (num < next)
					return start;
				start = next;
			}
			return start;
		}

		/// <summary>
		/// Gets the full image from path.
		/// </summary>
		/// <returns>The full image from path.</returns>
		/// <param name="ctxt">Text.</param>
		/// <param name="path">Path.</param>
		public static Bitmap GetFullImageFromPath (Context ctxt, Uri path)
		{
			// Decodes at full resolution with no sampling; BitmapFactory returns null when the
			// content is not a decodable image.
			return BitmapFactory.DecodeStream (ctxt.ContentResolver.OpenInputStream (path));
		}

		/// <summary>
		/// Gets the full image from URL.
		/// </summary>
		/// <returns>The full image from URL.</returns>
		/// <param name="url">URL.</param>
		public static Bitmap GetFullImageFromUrl (String url)
		{
			Bitmap retVal = null;
			using (var wc = new WebClient ()) {
				byte[] imageData = wc.DownloadData (url);
				if (imageData != null && imageData.Length > 0) {
					var options = new BitmapFactory.Options ();
					// Same download as GetImageFromUrlWithSize, but with no bounds pass or
					// resizing, so large images are kept at full size.
					retVal = BitmapFactory.DecodeByteArray (imageData, 0, imageData.Length, options);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Prompts the message text.
		/// </summary>
		/// <param name="ctxt">Text.</param>
		/// <param name="title">Title.</param>
		/// <param name="currentValue">Current value.</param>
		/// <param name="onUpdate">On update.</param>
		public static void PromptMessageText (this Context ctxt, String title, String currentValue, Action<string> onUpdate)
		{
			// Six-line editor whose keyboard capitalises sentences; the text starts as the current
			// value.
			var input = new EditText (ctxt);
			input.SetLines (6);
			input.InputType = Android.Text.InputTypes.TextFlagCapSentences;
			input.Gravity = GravityFlags.Top;
			input.Text = currentValue;
	
			// Puts the cursor after the existing text; null or empty values are skipped because
			// there is no length to select to.
			if (!String.IsNullOrEmpty(currentValue))
				input.SetSelection (currentValue.Length);
			
			var popUp = new AlertDialog.Builder (ctxt);
			popUp.SetTitle (title);
			popUp.SetView (input);
			var dialog = popUp.Create ();
			// Only OK reports the text, even when it is unchanged; Cancel and back dismiss without
			// calling onUpdate.
			dialog.SetButton ("OK", (s, e) => {
				onUpdate (input.Text);
			});
			dialog.SetButton2 ("Cancel", (s, e) => {
				dialog.Dismiss ();
			});
			dialog.Show ();
			// Focus and the soft keyboard are requested after Show so that they apply to the field
			// now on screen.
			input.RequestFocus ();
			var imm1 = (InputMethodManager)ctxt.GetSystemService (Context.InputMethodService);
			imm1.ShowSoftInput (input, Android.Views.InputMethods.ShowFlags.Implicit);
		}
		/// <summary>
		/// Prompts the string single.
		/// </summary>
		/// <param name="ctxt">Text.</param>
		/// <param name="title">Title.</param>
		/// <param name="currentValue">Current value.</param>
		/// <param name="onUpdate">On update.</param>
		public static void PromptStringSingle (this Context ctxt, String title, String currentValue, Action<string> onUpdate)
		{
			var builder = new AlertDialog.Builder (ctxt);
			builder.SetTitle (title);
			var input = new EditText (ctxt) {
				Text = currentValue
			};
			input.SetSingleLine (true);
			builder.SetView (input);
			//Setting message manually and performing action on button click
			builder.SetPositiveButton ("OK", (s, e) => {
				onUpdate (input.Text);
			});
			builder.SetNeutralButton ("Cancel", (s, e) => {
			});
			builder.Show ();
		}

		public static void PromptStringSingleNumeric (this Context ctxt, String title, String currentValue, Action<string> onUpdate)
		{
			var builder = new AlertDialog.Builder (ctxt);
			builder.SetTitle (title);
			var input = new EditText (ctxt);
			input.Text = currentValue;
			input.SetSingleLine (true);
			// ClassNumber limits the keyboard to digits, but the value still comes back as a
			// string and may be empty.
			input.InputType = Android.Text.InputTypes.ClassNumber;
			builder.SetView (input);
			builder.SetPositiveButton ("OK", (_, e) => {
				onUpdate (input.Text);
			});
			// There is no Cancel button; closing the dialog by back or an outside tap never calls
			// onUpdate.
			builder.Show ();
		}
		/// <summary>
		/// Shows the alert.
		/// </summary>
		/// <param name="ctxt">Text.</param>
		/// <param name="text">Text.</param>
		public static void ShowAlert (Context ctxt, String text)
		{
			var builder = new AlertDialog.Builder (ctxt);
			builder.SetMessage (text);
			var alert = builder.Create ();
			// The only button closes the alert; nothing is reported back.
			alert.SetButton ("OK", (s, e) => {
				alert.Dismiss ();
			});
			alert.Show ();
		}


		/// <summary>
		/// Selects a horse type from dialog.
		/// </summary>
		/// <param name="cxt">Text.</param>
		/// <param name="selectedItem">Selected item.</param>
		/// <param name="onItemSelected">On item selected.</param>
		public static void SelectDialogHorseType (Context cxt, string selectedItem, Action<string> onItemSelected)
		{
			var items = new List<String> ();
			// The leading empty entry is the "no type" choice. It is preselected when selectedItem
			// is "" and is returned as "".
			items.Add ("");
			items.AddRange (App.Data.TalrotoSql.HorseTypes.Select (ht => ht.TypeOfHorse));
			SelectSingleDialog (
				ctxt: cxt,
				title: "Horse Type",
				selectedItem: selectedItem,
				items: items.ToArray (),
				onItemSelected: (index) => onItemSelected (items [index])
			);
		}

		/// <summary>
		/// Selects a single dialog.
		/// </summary>
		/// <param name="ctxt">Text.</param>
		/// <param name="title">Title.</param>
		/// <param name="selectedItem">Selected item.</param>
		/// <param name="items">Items.</param>
		/// <param name="onItemSelected">On item selected.</param>
		public static void SelectSingleDialog (this Context ctxt, string title, string selectedItem, string[] items, Action<int> onItemSelected)
		{
			// Gives -1 when selectedItem is null or absent, so no row is checked. With duplicate
			// strings, the first one wins.
			var selectedIndex = Array.IndexOf (items, selectedItem);
			var items2 = items;
			var popUp = new AlertDialog.Builder (ctxt);
			// Declared before the handler so the handler can close it; it is assigned by Create
			// before any tap can happen.
			AlertDialog dialog = null;
			popUp.SetTitle (title);
			// A tap closes the dialog at once, since there is no OK button; a null onItemSelected
			// just skips the callback.
			popUp.SetSingleChoiceItems (items2, selectedIndex, (s, e) => {
				selectedIndex = e.Which;
				dialog.Dismiss ();
				onItemSelected?.Invoke (selectedIndex);
			});
			dialog = popUp.Create ();
			dialog.Show ();
		}

		/// <summary>
		/// Selects a single dialog person.
		/// </summary>
		/// <param name="ctxt">Text.</param>
		/// <param name="title">Title.</param>
		/// <param name="selectedItem">Selected item.</param>
		/// <param name="items">Items.</param>
		/// <param name="onItemSelected">On item selected.</param>
		public static void SelectSingleDialogPerson (Context ctxt, string title, Person selectedItem, Person[] items, Action<Person> onItemSelected)
		{
			var itemsAsString = items.Select (p => p.DisplayName).ToArray ();
			// The preselection matches by DisplayName, so people who share a name resolve to the
			// first of them. A null selectedItem maps to "" and checks nothing unless a name is
			// empty. The callback gets the Person at the tapped index.
			SelectSingleDialog (ctxt, title, selectedItem == null ? "" : selectedItem.DisplayName, itemsAsString, (index) => onItemSelected (items [index]));
		}

		public static void SelectMultiDialog (this Context ctxt, string title, bool[] selectedItems, string[] items, Action<string[]> onItemsSelected)
		{
			var popUp = new AlertDialog.Builder (ctxt);
			AlertDialog dialog = null;
			popUp.SetTitle (title);
			// selectedItems is the caller's array and is changed in place on every toggle, so it
			// keeps those changes even after Cancel.
			popUp.SetMultiChoiceItems (items, selectedItems, (s, e) => {
				selectedItems [e.Which] = e.IsChecked;
			});
			popUp.SetPositiveButton ("OK", (s, e) => {
				var list = new List<string> ();
				// Results follow the order of items and assume that both arrays have the same
				// length.
				for (int i = 0; i < selectedItems.Length; ++i) {
					if (selectedItems [i])
						list.Add (items [i]);
				}
				if (onItemsSelected != null)
					onItemsSelected (list.ToArray ());

				dialog.Dismiss ();
			});
			popUp.SetNegativeButton ("Cancel", (s, e) => {
				dialog.Dismiss ();
			});
			dialog = popUp.Create ();
			dialog.Show ();
		}

		/// <summary>
		/// Sets the scroll properties.
		/// </summary>
		/// <param name="listview">Listview.</param>
		public static void SetScrollProperties (ListView listview)
		{
			if (listview != null) {

				//now enabling fast scroll
				listview.FastScrollEnabled = true;
				// On API 19 the thumb is forced visible while scrolling and hidden after a pause
				// of FastScrollShowLengthMills.
				if ((int)Build.VERSION.SdkInt == KitKatSdkNum) {
					CancellationTokenSource cts = null;
					listview.Scroll += async (object sender, AbsListView.ScrollEventArgs e) => {
						// cts is captured once per list view and shared by every handler call. The
						// cancellation check after the delay decides whether this call may hide
						// the thumb.
						var ct = Cancellation.Renew (ref cts);
						listview.FastScrollAlwaysVisible = true;
						await Task.Delay (FastScrollShowLengthMills);
						if (ct.IsCancellationRequested)
							return;
						listview.FastScrollAlwaysVisible = false;
					};
				}
			}
		}

		/// <summary>
		/// Gets the media data path from URI.
		/// </summary>
		/// <returns>The media data path from URI.</returns>
		/// <param name="context">Context.</param>
		/// <param name="contentUri">Content URI.</param>
		public static string GetMediaDataPathFromURI (Activity context, Uri contentUri)
		{
			// Asks only for the MediaStore data column of the URI and returns the value in the
			// first row.
			string imagePath = MediaStore.MediaColumns.Data;
			using (var cursor = context.ContentResolver.Query (contentUri, new [] { imagePath }, null, null, null)) {
				var columnIndex = cursor.GetColumnIndexOrThrow (imagePath);
				// The result of MoveToFirst is not checked; when the query finds no row, GetString
				// throws on the unpositioned cursor.
				cursor.MoveToFirst ();
				return cursor.GetString (columnIndex);
			}
		}

		/// <summary>
		/// Views the image.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="imagePath">Image path.</param>
		public static void ViewImage (Context context, string imagePath)
		{
			var file = new File (imagePath);
			// A missing file is reported in a message box and nothing is launched.
			if (!file.Exists ()) {
				MessageBox.Show ("Cannot view image: file does not exist.");
				return;
			}

			var uri = Uri.FromFile (file);
			var intent = new Intent ();
			intent.SetAction (Intent.ActionView);
			intent.SetDataAndType (uri, "image/*");
			context.StartActivity (intent);
		}

		/// <summary>
		/// Puts up dialog with people to select, also alows for null.
		/// </summary>
		/// <param name="cxt">Context.</param>
		/// <param name="roleID">Role I.</param>
		/// <param name="dialogTitle">Dialog title.</param>
		/// <param name="currentPersonID">Current person I.</param>
		/// <param name="onItemSelected">On item selected.</param>
		public static void PersonSelectDialog (Context cxt, int roleID, string dialogTitle, int currentPersonID, ItemSelected onItemSelected)
		{
			// Only current, non-expired people are offered.
			IEnumerable<Person> people = from row in App.Data.TalrotoSql.People
										 where !row.Expired && row.CurrentPerson == true
										 select row;

			ICollectionFilter<Person> personRoleFilter = new PersonRoleFilter (App.Data.TalrotoSql, roleID);
			// For the FenteNo provider, when the role's description is "Owner" (ignoring case),
			// people must also be ManagingOwnerID of at least one current, non-expired horse.
			// Distinct removes repeats for people who manage several horses. An unknown roleID
			// yields a null description and skips this filter.
			if (App.Data.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo && String.Equals (App.Data.TalrotoSql.Roles.Find (roleID)?.RoleDescription, "Owner", StringComparison.OrdinalIgnoreCase)) {
				personRoleFilter = CollectionFilter.And (CollectionFilter.Create<Person> (entities => 
					entities.Join (App.Data.TalrotoSql.Horses.Where (h => !h.Expired && h.CurrentHorse == true),
					person => person.PersonID,
					horse => horse.ManagingOwnerID,
					(person, horse) => person).Distinct ()), personRoleFilter);

			}

			// Sorted by display name, with PersonID as each row's ID.
			IEnumerable<DialogItem> items = personRoleFilter.Filter (people).OrderBy (p => p.DisplayName).Select (p => new DialogItem (p.PersonID, p.DisplayName));
			// A "None" row with ID 0 is prepended, so choosing it reports personID 0.
			SelectDialog (cxt, items, currentPersonID, dialogTitle, "None", onItemSelected);
		}

		/// <summary>
		/// Handles putting up a dialog for user to select businesses.
		/// </summary>
		/// <param name="cxt">Context.</param>
		/// <param name="onItemSelected">On item selected.</param>
		public static void BusinessSelectDialog (Context cxt, ItemSelected onItemSelected)
		{
			var people = new List<Person> ();
			// Each non-expired Parms row adds its person when that person exists and is not
			// expired. Two rows that point to one person add that person twice.
			var e = App.Data.TalrotoSql.Parms.GetEnumerator();
			while (e.MoveNext()) {
				var parmsRow = e.Current;
				// Only populate the Businesses list with Non-Expired Parms.
				if (!parmsRow.Expired) {
					var person = App.Data.TalrotoSql.People.FirstOrDefault (p => p.PersonID == parmsRow.PersonID);
					if (person != null && !person.Expired)
						people.Add (person);
				}
			}
			int currentID = App.Settings.BusinessID;
			var items = people.OrderBy (p => p.DisplayName).Select (p => new DialogItem (p.PersonID, p.DisplayName)).ToList ();
			// A null label means there is no "None" row. The choice is saved to
			// App.Settings.BusinessID before the caller's callback runs.
			SelectDialog (cxt, items, currentID, "Select Business", null, (id, displayName) => {
				App.Settings.BusinessID = id;
				onItemSelected (id, displayName);
			});
		}

		/// <summary>
		/// Puts up dialog to select state.
		/// </summary>
		/// <param name="cxt">Context.</param>
		/// <param name="onItemSelected">On item selected.</param>
		public static void StateSelectDialog (Context cxt, ItemSelected onItemSelected)
		{
			// AuState names are sorted and given IDs by their 1-based position, which leaves ID 0
			// for "All States".
			var states = Enum.GetNames (typeof(AuState)).OrderBy (s => s).ToArray ();
			var items = new List<DialogItem> ();
			for (var i = 0; i < states.Length; i++) {
				var state = states [i];
				items.Add (new DialogItem (i + 1, state));
			}
			int currentIndex = 0;
			// With sorted states [A, B, C] and a stored "B", IndexOf gives 1, so currentIndex is
			// 2, the ID of B. An unknown stored name gives -1 + 1 = 0, which selects All States.
			if (App.Settings.State != null)
				currentIndex = Array.IndexOf (states, App.Settings.State) + 1;
			SelectDialog (cxt, items, currentIndex, "Select State", "All States", (index, state) => {
				// The label is stored as is, so "All States" is saved and maps back to 0 on the
				// next call. The callback receives an empty string for it instead.
				App.Settings.State = state;
				onItemSelected (index, state == "All States" ? String.Empty : state);
			});
		}

		/// <summary>
		/// Selects a dialog.
		/// </summary>
		/// <param name="cxt">Context.</param>
		/// <param name="listItems">List items.</param>
		/// <param name="currentPersonID">Current person I.</param>
		/// <param name="dialogTitle">Dialog title.</param>
		/// <param name="nullLabel">Null label.</param>
		/// <param name="onItemSelected">On item selected.</param>
		public static void SelectDialog (Context cxt, IEnumerable<DialogItem> listItems, int currentPersonID, string dialogTitle, string nullLabel, ItemSelected onItemSelected)
		{
			// Materialised so that the null row can be inserted and rows can be found by index.
			var items = listItems.ToList ();
			if (nullLabel != null) {
				// The null row takes ID 0; if a real item also has ID 0, the null row is matched
				// first.
				items.Insert (0, new DialogItem (0, nullLabel));
			}

			// Preselects the first row whose ID equals currentPersonID, or no row (-1) when none
			// match.
			int selectedIndex = -1;
			for (int i = 0; i < items.Count; ++i) {
				if (items [i].ID == currentPersonID) {
					selectedIndex = i;
					break;
				}
			}

			var text = items.Select (i => i.Text).ToArray ();
			var popUp = new AlertDialog.Builder (cxt);
			AlertDialog dialog = null;
			popUp.SetTitle (dialogTitle);
			popUp.SetSingleChoiceItems (text, selectedIndex, (s, e) => {
				// ElementAtOrDefault gives null for an index out of range, and then no callback
				// runs.
				var item = items.ElementAtOrDefault (e.Which);
				dialog.Dismiss ();
				if (onItemSelected != null && item != null)
					onItemSelected (item.ID, item.Text);
			});
			dialog = popUp.Create ();
			dialog.Show ();
		}

		/// <summary>
		/// Handles exceptions.
		/// </summary>
		/// <param name="ex">Ex.</param>
		public static void HandleException (Exception ex)
		{
			// Shows a generic retry message, then reports the exception for diagnostics.
			MessageBox.Show ("An error has occurred. Please retry operation and contact Talroto Technology if the issue persists.");
			Xamarin.Insights.Report (ex);
		}

		/// <summary>
		/// Gets number of current (active) filters on HorseViewBy. Only gets filters relating to HorseViewBy.
		/// </summary>
		/// <returns>The active filter count.</returns>
		public static int GetActiveFilterCount ()
		{
			// Counts seven HorseViewBy settings: string filters count when non-empty and ID
			// filters count when non-zero.
			int i = 0;
			if (!String.IsNullOrEmpty (App.Settings.HorseType))
				i++;
			if (!String.IsNullOrEmpty (App.Settings.Breed))
				i++;
			if (!String.IsNullOrEmpty (App.Settings.Sex))
				i++;
			if (!String.IsNullOrEmpty (App.Settings.HorseAge))
				i++;
			if (App.Settings.TrainerID != 0)
				i++;
			if (App.Settings.PropertyID != 0)
				i++;
			if (!String.IsNullOrEmpty (App.Settings.Paddock))
				i++;
			// The postfix increment returns the value before incrementing, so the result is the
			// plain count.
			return i++;
		}

		/// <summary>
		/// ID/text pair for SelectDialog rows; ID 0 is taken by the optional null-label row.
		/// </summary>
		public sealed class DialogItem
		{
			public int ID { get; set; }

			public string Text { get; set; }

			public DialogItem ()
			{
			}

			public DialogItem (int id, string text)
			{
				ID = id;
				Text = text;
			}
		}

		/// <summary>
		/// Carries the scanned number so that each read can be reported; in this file it is
		/// reported, not thrown.
		/// </summary>
		public sealed class MicrochipReadDiagException : Exception
		{
			public string MicrochipNumber { get; }

			public MicrochipReadDiagException (string microchipNumber)
			{
				MicrochipNumber = microchipNumber;
			}
		}

		public static void MicrochipSearch (string microchip)
		{
			// Every read is reported before validation, including empty or short numbers.
			Xamarin.Insights.Report (new MicrochipReadDiagException (microchip));

			// Numbers shorter than 14 characters are ignored without any message.
			if (string.IsNullOrEmpty (microchip) || microchip.Length < 14) {
				return;
			}
			if (AldeTroApplication.TopLevelActivity == null) {
				// Without an activity nothing can be launched, so return here rather than crashing.
				return;
			}
			try {
				// Stored microchips are trimmed but the scanned value is not. Among non-expired
				// matches, current horses sort first.
				var horse = App.Data.TalrotoSql.Horses
					.Where (h => !string.IsNullOrEmpty (h.Microchip) && h.Microchip.Trim () == microchip && !h.Expired)
					.OrderByDescending (h => h.CurrentHorse)
					.FirstOrDefault ();

				// A HorseID of 0 counts as not found.
				if (horse != null && horse.HorseID != 0) {
					string studbookName = null;
					// Any failure in the optional studbook lookup is shown as a message, and the
					// flow goes on with a null name, which skips the name check.
					if (App.Config.PerformStudbookLookupAfterMicrochipRead()) {
						try {
							studbookName = ResolveStudbookNameAndUpdateRICE (horse, microchip);
						} catch (Exception ex) {
							MessageBox.Show (ex.ToString ());
						}
					}
					// The rename prompt appears only when the studbook name differs, ignoring
					// case. "No" opens the horse directly, bypassing the responders.
					if (studbookName != null && !string.Equals (studbookName, horse.Name, StringComparison.OrdinalIgnoreCase)) {
						new PopUpDialog {
							Title = "Horse Name doesn't match",
							Text = "Do you wish to update this horse's name to: " + studbookName,
							Buttons =
								{
									{ "No", () => HorseTabActivity.Start (AldeTroApplication.TopLevelActivity, horse.HorseID, false)},
									{ "Yes", () => 
										{ 
											// The progress dialog covers only the fetch, rename,
											// upload and local save; HandleMicrochipScanned runs
											// after it closes, even when the update failed.
											using (ShowProgressDialog ("Updating horse..."))
											try 
											{
												// A fresh server copy is renamed and uploaded, so
												// other fields follow the server rather than the
												// local record.
												var serverHorseCopy =	App.Data.WebApi.GetHorseById (App.Data.Config.UserID, App.Data.Config.Password, horse.HorseID, App.ClientVersion);
												serverHorseCopy.Name = studbookName;
												var updatedHorse = App.Data.WebApi.UpdateHorse (App.Data.Config.UserID, App.Data.Config.Password, serverHorseCopy, App.ClientVersion);
												Talroto.TypeMapping.Map (updatedHorse, horse);

												// Save the new horse into the database
												App.Data.TalrotoSql.Horses.Update (horse);
											} 
											catch (Exception ex) 
											{
												MessageBox.Show ($"Failed to Update Horse:{Environment.NewLine}{ex}");
											}
											HandleMicrochipScanned (horse);
										} }
								}
						}.Show ();
					} else {
						HandleMicrochipScanned (horse);
					}
				} else if (App.Data.Config.PerformStudbookLookupAfterMicrochipRead()) {
					new PopUpDialog {
						Title = "Horse not found in the database",
						Text = "Would you like to search Studbook for the horse?",
						Buttons =
						{
							{ "Yes", () => StudbookMicrochipSearchAsync (microchip) },
						},
						DefaultButton = { Text = "No" }
					}.Show ();
				} else if (App.Data.Config.SalesSupported()) {
					MessageBox.Show ("Not found", $"Microchip {microchip} could not be found.");
				} else {
					new PopUpDialog {
						Title = "Select horse?",
						Text = "A horse with the given microchip number could not be found in your database. Would you like to manually assign this microchip number to an existing horse?",
						Buttons =
						{
							{ "Yes" , () => SelectHorseToAssignMicrochipNumberTo(microchip) },
						},
						DefaultButton = { Text = "No (Cancel)" }
					}.Show ();
				}
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				// Cancellation is swallowed silently; every other exception goes to the generic
				// handler.
				UIUtil.HandleException (ex);
			}
		}

		static void SelectHorseToAssignMicrochipNumberTo (string microchip)
		{
			// The horse IDs picked on the selection screen are passed on with the scanned number.
			ProceduresAddSelectHorse.Start (horseIDs => HandleMultipleHorsesSelected (horseIDs, microchip));
		}

		static async void HandleMultipleHorsesSelected (int[] horseIDs, string microchip)
		{
			// An empty selection does nothing.
			if (horseIDs.Length == 0)
				return;

			// Horses are processed one at a time: check the local record, fetch the server copy,
			// set the microchip, upload with retry, then copy back and save locally.
			foreach (var horseID in horseIDs)
			{
				var localHorse = App.Data.TalrotoSql.Horses.Find (horseID);
				// A horse missing locally throws, which stops the remaining horses.
				if (localHorse == null) throw new InvalidOperationException ($"Unable to find horse {horseID} on the mobile.");
	
				// Download a current copy of the horse from the server.
				var serverHorse = App.Data.WebApi.GetHorseById (App.Data.Config.UserID, App.Data.Config.Password, horseID, App.ClientVersion);
				// A horse missing on the server ends the whole run; horses already processed stay
				// updated.
				if (serverHorse == null) {
					MessageBox.Show ("Unable to find horse on the server.");
					return;
				}
	
				// Update the microchip on the copy of the server horse.
				serverHorse.Microchip = microchip;

				// The upload repeats until it succeeds or the user picks anything but Retry, which
				// abandons this horse and all later ones.
				while (true) {
					try {
						// Push up the changes.
						await Task.Run (() => App.Data.WebApi.UpdateHorse (App.Data.Config.UserID, App.Data.Config.Password, serverHorse, App.ClientVersion));
						break;
					} catch (Exception ex) {
						Xamarin.Insights.Report (ex);
						var dialog = new PopUpDialog {
							Title = "Update failed",
							Text = "Update failed. Retry?",
						};
						var retryButton = dialog.Buttons.Add ("Retry");
						var button = await dialog.ShowDialogAsync ();
						if (button != retryButton) {
							return;
						}
					}
				}

				// Update the local copy of the horse with the updated information.
				Talroto.TypeMapping.Map (serverHorse, localHorse);
				App.Data.TalrotoSql.Horses.Update (localHorse);
			}

			// One horse opens its screen; several get a single confirmation message.
			if (horseIDs.Length == 1) {
				// Open the horses screen
				HorseTabActivity.Start (AldeTroApplication.TopLevelActivity, horseIDs [0], false);
			} else {
				MessageBox.Show ("All horses updated.");
			}
		}

		static void HandleMicrochipScanned (Horse horse)
		{
			// Responders are asked in order, and the first one that returns true ends the
			// handling.
			foreach (var responder in MicrochipResponders.All) {
				if (responder.MicrochipRead (horse))
					return;
			}
			// If no responders handled the event, just open the horse.
			HorseTabActivity.Start (AldeTroApplication.TopLevelActivity, horse.HorseID, false);
		}

		static string ResolveStudbookNameAndUpdateRICE (Horse horse, string microchip)
		{
			// The local horse is overwritten with the server copy and saved before the studbook
			// lookup, so it is refreshed even when the names match.
			var serverHorse = App.Data.WebApi.GetHorseById (App.Data.Config.UserID, App.Data.Config.Password, horse.HorseID, App.ClientVersion);

			// Destination goes last.
			Talroto.TypeMapping.Map (serverHorse, horse);
			App.Data.TalrotoSql.Horses.Update (horse);

			// Looks up by the scanned number; the result is null when studbook has no match or the
			// match has no name.
			var studbookHorse = App.Data.WebApi.GetHorseByMicrochip (App.Data.Config.UserID, App.Data.Config.Password, microchip, App.ClientVersion);
			return studbookHorse?.Name;
		}

		static async void StudbookMicrochipSearchAsync (string microchip)
		{
			// The progress dialog stays up through the follow-up dialogs or the screen launch and
			// closes when the using block ends.
			using (ShowProgressDialog ("Searching...")) {
				try {
					var studbookHorse = await Task.Run (() => App.Data.WebApi.GetHorseByMicrochip (App.Data.Config.UserID, App.Data.Config.Password, microchip, App.ClientVersion));
					// With no match, the user may add a new current horse prefilled with the
					// scanned microchip.
					if (studbookHorse == null) {
						new PopUpDialog {
							Title = "Horse not found",
							Text = "Would you like to add the horse manually?",
							Buttons =
							{
								{ "Yes", () => {
										var newHorse = new Horse (){ CurrentHorse = true, Expired = false, Microchip = microchip };
										AddHorseActivity.Start (AldeTroApplication.TopLevelActivity, newHorse);
									}
								},
							},
							DefaultButton = { Text = "No" }
						}.Show ();
					} else if (studbookHorse.HorseID > 0) {
						// A positive HorseID is treated as an existing server record: it is
						// inserted locally and the cached horse list is cleared so that lists show
						// it, then it is opened.
						App.Data.TalrotoSql.Horses.Insert (studbookHorse);
						ViewByBaseActivity<Horse, HorseViewBy, HorseOrderBy, HorseListItemTemplate>.ClearListCache ();
						HorseTabActivity.Start (AldeTroApplication.TopLevelActivity, studbookHorse.HorseID, false);
					} else {
						// An empty name or "Unnamed Foal" is rebuilt from the parents, sire first
						// unless the first Parms row sets UnnamedDamFirst. With sire "A" and dam
						// "B" this gives "A/B".
						if (string.IsNullOrEmpty (studbookHorse.Name) || studbookHorse.Name.Equals ("Unnamed Foal", StringComparison.OrdinalIgnoreCase)) {
							if (!string.IsNullOrEmpty (studbookHorse.Sire) && !string.IsNullOrEmpty (studbookHorse.Dam)) {
								// First() throws when there are no Parms rows, and the catch below
								// reports that as a lookup failure.
								var unnamedDamFirst = App.Data.TalrotoSql.Parms.First ().UnnamedDamFirst;
								studbookHorse.Name = unnamedDamFirst
									? studbookHorse.Dam + "/" + studbookHorse.Sire
									: studbookHorse.Sire + "/" + studbookHorse.Dam;
							}
							// A two-digit year is appended whenever DOB is set, even when no
							// parent name could be built.
							if (studbookHorse.DOB != DateTime.MinValue) {
								studbookHorse.Name = studbookHorse.Name + " " + studbookHorse.DOB.ToString ("yy");
							}
						}

						AddHorseActivity.Start (AldeTroApplication.TopLevelActivity, studbookHorse);
					}
				} catch (Exception ex) {
					// Any failure is logged to the console and shown as a connectivity message.
					System.Console.WriteLine ($"Unable to lookup horse by microchip: {ex}");
					MessageBox.Show ("Unable to perform lookup. Please check your Internet connection.");					
				}
			}
		}

		static IDisposable ShowProgressDialog (string message)
		{
			// Non-cancellable and tied to TopLevelActivity. The returned IDisposable closes it, so
			// a using block bounds its lifetime.
			var prog = new ProgressDialog (AldeTroApplication.TopLevelActivity);
			prog.SetCancelable (false);
			prog.SetMessage (message);
			prog.Show ();
			
			return Disposable.Create (() => prog.Dismiss ());
		}

		public static string GetBrandUrl (int brandID)
		{
			// Same credential query as GetPhotoUrl, but joined to ServiceUrl through
			// UrlUtil.Combine rather than plain concatenation.
			var path = $"GetBrandImage?u={App.Data.Config.UserID}&p={System.Uri.EscapeDataString(App.Data.Config.Password ?? "")}&brandID={brandID}&v={System.Uri.EscapeUriString(App.ClientVersion)}";
			return UrlUtil.Combine (App.Data.WebApi.ServiceUrl, path);
		}
	}
}
