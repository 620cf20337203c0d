/*
 * Downloads a horse news feed as XML, deserialises it, and shows its events as a list grouped into
 * date sections, newest first. OnCreate and the refresh menu both go through FillTable to
 * FillTableAsync, which shows a loading placeholder, fetches the XML, parses it on a background
 * thread and builds a TableRoot of cells. Race events open a runners list when tapped, and photo
 * events open the photo in a viewer. Photo cells also receive thumbnails from LoadPhotos, which
 * caches bitmaps per photo and refreshes the shared Root. If loading fails for any reason other
 * than cancellation, the list shows a single error cell instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace AldeTro.UI.Activities
{
	[Android.App.Activity(Label="News Feed",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	public class NewsFeedActivity : AldeTroListActivity
	{
		#region Activity View
		public static void Start(Android.Content.Context ctxt)
		{
			var intent = new Android.Content.Intent(ctxt,typeof(NewsFeedActivity));
			ctxt.StartActivity(intent);
		}
		#endregion

		#region Life Cycle
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.MyLayoutWithListViewHeader18Px);
			FillTable();
			UIUtil.SetScrollProperties(ListView);
		}
		/// <summary>
		/// Shared by every load and handed to Renew by reference to get the token for the current
		/// load.
		/// </summary>
		CancellationTokenSource FillTableCTS;
		/// <summary>
		/// Cancellation ends quietly here. Every other failure is already turned into an error cell
		/// inside FillTableAsync.
		/// </summary>
		private async void FillTable()
		{
			try
			{
				await FillTableAsync();
			}
			catch(OperationCanceledException)
			{
				return;
			}
		}
		async Task FillTableAsync()
		{
			var fillTableCT = Talroto.Threading.Cancellation.Renew(ref FillTableCTS);
			// The loading placeholder stays until either the built table or the error table
			// replaces it.
			ListAdapter = new AldeTro.UI.ListTemplate.LoadingSection();
			try
			{
				var newsFeedXml = await ProcureNewsFeedXml();
				// Deserialise re-encodes the string as UTF-8 bytes, so a declaration claiming
				// utf-16 would contradict the bytes the reader sees.
				newsFeedXml = newsFeedXml.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>",string.Empty);
				// The token is checked after each await, so a cancelled load stops before it
				// touches the adapter again.
				fillTableCT.ThrowIfCancellationRequested();

				var root = await Task.Run(()=>Deserialise(newsFeedXml));
				fillTableCT.ThrowIfCancellationRequested();

				// Flattens the events of all feeds, pairing each event with its feed so its horse
				// list and provider ID stay reachable.
				var allEvents = from f in root.Feeds from e in f.Events select new {Feed=f,Event=e};
				// Sorting newest first keeps each day's events next to each other, which the
				// section grouping below relies on.
				var events = allEvents.OrderByDescending(e=>e.Event.Date).ToArray();

				Title = "News Feed";
				var tableRoot = new AldeTro.UI.ListTemplate.TableRoot();
				// This placeholder section is never added to the table. Date headings are never
				// empty, so the first event always starts a real section.
				var currentSection = new AldeTro.UI.ListTemplate.TableSection(string.Empty);
				foreach(var ev in events)
				{
					var horse = ev.Feed.Horses.FirstOrDefault(h=>h.HorseID == ev.Event.HorseID);
					// The horse is looked up only within the event's own feed. A missing horse
					// aborts the whole build and shows the error cell.
					if (horse == null) throw new InvalidOperationException("Horse cannot be found in the feed.");

					var dateHeading = ev.Event.Date.Date.ToShortDateString();
					// Comparing only with the current section works because same-day events are
					// consecutive after the sort.
					if (currentSection == null || !string.Equals(currentSection.Caption,dateHeading))
					{
						currentSection = new AldeTro.UI.ListTemplate.TableSection(dateHeading);
						tableRoot.Add(currentSection);
					}


					var leftText = Talroto.Text.TextUtil.JoinNonEmpty(Environment.NewLine,new[]{horse.Name,ev.Event.Type});
					// Turns paragraph markup into blank lines, e.g. "<p>A</p><p>B</p>" becomes
					// "A", a blank line, then "B".
					var evDetail = (ev.Event.Text ?? string.Empty).Replace("</p><p>",Environment.NewLine+Environment.NewLine)
																  .Replace("<p>",string.Empty)
																  .Replace("</p>",string.Empty)
																  .Replace("&amp;","&");
					var evTitle = ev.Event.Title ?? string.Empty;
					if (string.Equals(ev.Event.Type,"Results",StringComparison.OrdinalIgnoreCase)
						&& ev.Event.FinishPosition != 0)
					{
						// For results with a position, e.g. position 3 and title T, the title
						// becomes "3" plus NumericSuffix(3) plus " @ T".
						evTitle = Talroto.Text.TextUtil.JoinNonEmpty(" ",new[]{ev.Event.FinishPosition.ToString() + Talroto.Text.TextUtil.NumericSuffix(ev.Event.FinishPosition)+" @",evTitle});
					}
					// Drops the detail when it only repeats the title.
					if (string.Equals(evTitle,evDetail,StringComparison.OrdinalIgnoreCase)) evDetail = string.Empty;
					// A time of exactly 00:00 counts as date-only and shows nothing. 14:05 gives
					// "[Updated 14:05]".
					var evTime = ev.Event.Date.Hour != 0 || ev.Event.Date.Minute != 0 ? "[Updated "+ev.Event.Date.ToString("HH:mm")+"]" : string.Empty;

					var rightText = Talroto.Text.TextUtil.JoinNonEmpty(Environment.NewLine,new[]{evTitle,evDetail,evTime});
					var cell = new AldeTro.UI.ListTemplate.RightImageTextCell(leftText,rightText ?? string.Empty);
					// A race code takes precedence, so an event with both a race and a photo opens
					// the race.
					if (ev.Event.RaceCode != 0)
					{
						cell.Tapped += ()=>{
							// The horse ID is passed only for the configured service provider's
							// feed. Other feeds pass 0.
							int hid = ev.Feed.ServiceProviderID == App.Data.Config.ServiceProviderID ? ev.Event.HorseID : 0;
							RunnersFieldsListActivity.Start(this,ev.Event.RaceCode,ev.Event.RaceEntryCode,hid,ev.Event.Type);
						};
					}
					else if (ev.Event.PhotoID != 0 && ev.Feed.ServiceProviderID == App.Data.Config.ServiceProviderID)
					{
						cell.Tapped += ()=>{
							var imageUri = Android.Net.Uri.Parse(UIUtil.GetPhotoUrl(ev.Event.PhotoID));
							var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
							intent.SetData(imageUri);
							StartActivity(intent);
						};
						cell.ImageResourceID = Resource.Drawable.my_photo_blue;
						// Only .jpg photos get a thumbnail. Other types keep the photo icon.
						if (string.Equals(ev.Event.PhotoType,".jpg",StringComparison.OrdinalIgnoreCase))
						{
							LoadPhotos(cell,ev.Event.PhotoID);
						}
					}
					currentSection.Add(cell);
				}
				ListAdapter = tableRoot;
				// LoadPhotos refreshes the list through Root, so Root must point at the table the
				// cells belong to.
				Root = tableRoot;
			}
			catch(OperationCanceledException)
			{
				// Rethrown so FillTable ends silently instead of showing cancellation as an error
				// cell.
				throw;
			}
			catch(Exception x)
	        {
				var tableRoot = new AldeTro.UI.ListTemplate.TableRoot();
				var section = new AldeTro.UI.ListTemplate.TableSection("Error");
				var cell = new AldeTro.UI.ListTemplate.RightImageTextCell("Error",x.ToString());
				cell.ImageResourceID = Resource.Drawable.my_alert;
				section.Add(cell);
				tableRoot.Add(section);
				ListAdapter = tableRoot;
				Root = tableRoot;
			}
		}
		AldeTro.UI.ListTemplate.TableRoot Root;
		/// <summary>
		/// Keyed by photo ID and kept for the life of the activity, so a refresh reuses thumbnails
		/// already downloaded.
		/// </summary>
		Dictionary<int,Android.Graphics.Bitmap> CachedImages = new Dictionary<int,Android.Graphics.Bitmap>();
		private async void LoadPhotos(AldeTro.UI.ListTemplate.ImageTextCell listItem, int photoID)
		{
			if (CachedImages.ContainsKey(photoID))
			{
				listItem.Bitmap = CachedImages[photoID];
				Root.NotifyDataSetChanged();
				return;
			}
			
			try
			{
				// The download and resize to 128x128 run off the UI thread. The cell, cache and
				// refresh are updated after the await.
				var bmp = await Task.Run(()=>UIUtil.GetImageFromUrlWithSize(UIUtil.GetPhotoUrl(photoID),128,128));
				listItem.Bitmap = bmp;
				CachedImages[photoID] = bmp;
				Root.NotifyDataSetChanged();
			}
			catch(Exception x)
			{
				// A failed thumbnail shows an alert but leaves the cell with its icon.
				UIUtil.ShowAlert(this,"ERROR"+x.ToString());
			}
		}
		#endregion
		#region Menu
		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.refresh,menu);
			return true;
		}
		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{
			if (item.ItemId == Resource.Id.RefreshMenuItem){
				// Reloads the whole feed and rebuilds the table.
				FillTable();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
		#endregion
		async Task<string> ProcureNewsFeedXml()
		{
			using(var client = new WebClient())
			{
				// The user ID and password are escaped because they may contain any characters.
				// Breed and client version are inserted as they are.
				var url = string.Format("{0}/NewsFeedXml?u={1}&p={2}&breed={3}&v={4}",
						App.Data.WebApi.ServiceUrl,
						Uri.EscapeDataString(App.Data.Config.UserID ?? string.Empty),
						Uri.EscapeDataString(App.Data.Config.Password ?? string.Empty),
						App.Settings.Breed,
						App.ClientVersion);
				// Nothing after this await needs the UI thread. The await in FillTableAsync
				// resumes on its own context.
				var xmlString = await client.DownloadStringTaskAsync(url).ConfigureAwait(false);
				return xmlString;
			}
		}
		private FeedRoot Deserialise(string newsFeedXml)
		{
			var xmlSerializer = new XmlSerializer(typeof(FeedRoot));
			// DTDs are ignored and there is no resolver, so no external resource is fetched while
			// reading.
			using(var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(newsFeedXml)))
			using(var reader = XmlReader.Create(ms,new XmlReaderSettings{DtdProcessing = DtdProcessing.Ignore, XmlResolver = null}))
			{
				return (FeedRoot) xmlSerializer.Deserialize(reader);
			}
		}
		[System.Xml.Serialization.XmlType("myhorses")]
		public class FeedRoot
		{
			/// <summary>
			/// XmlElement on the list maps repeated feed elements that sit directly under the root,
			/// with no wrapping element.
			/// </summary>
			[System.Xml.Serialization.XmlElement("feed")]
			public List<Feed> Feeds { get;set;}
		}

		[System.Xml.Serialization.XmlType("feed")]
		public class Feed
		{
			[System.Xml.Serialization.XmlAttribute("serviceproviderid")]
			public int ServiceProviderID { get;set;}
			[System.Xml.Serialization.XmlElement("horse")]
			public List<FeedHorse> Horses { get;set;}
			[System.Xml.Serialization.XmlElement("event")]
			public List<FeedEvent> Events { get;set;}
		}
		[System.Xml.Serialization.XmlType("horse")]
		public class FeedHorse
		{
			[System.Xml.Serialization.XmlAttribute("hid")]
			public int HorseID { get;set;}
			[System.Xml.Serialization.XmlAttribute("name")]
			public string Name { get;set;}
			[System.Xml.Serialization.XmlAttribute("sire")]
			public string Sire { get;set;}
			[System.Xml.Serialization.XmlAttribute("age")]
			public string Age { get;set;}
			[System.Xml.Serialization.XmlAttribute("type")]
			public string Type { get;set;}
			[System.Xml.Serialization.XmlAttribute("colour")]
			public string Colour { get;set;}
			[System.Xml.Serialization.XmlAttribute("sex")]
			public string Sex { get;set;}
			[System.Xml.Serialization.XmlAttribute("location")]
			public string Location { get;set;}
			[System.Xml.Serialization.XmlAttribute("property")]
			public string Property { get;set;}
		}
		[System.Xml.Serialization.XmlType("event")]
		public class FeedEvent
		{
			/// <summary>
			/// Date attributes must be in xs:dateTime form. Any other form makes deserialisation
			/// throw, which ends in the error cell.
			/// </summary>
			[System.Xml.Serialization.XmlAttribute("date")]
			public DateTime Date { get;set;}
			[System.Xml.Serialization.XmlAttribute("type")]
			public string Type { get;set;}
			[System.Xml.Serialization.XmlAttribute("title")]
			public string Title { get;set;}
			[System.Xml.Serialization.XmlAttribute("hid")]
			public int HorseID { get;set;}
			[System.Xml.Serialization.XmlAttribute("photoid")]
			public int PhotoID { get;set;}
			[System.Xml.Serialization.XmlAttribute("phototype")]
			public string PhotoType { get;set;}
			[System.Xml.Serialization.XmlAttribute("racecode")]
			public int RaceCode { get;set;}
			[System.Xml.Serialization.XmlAttribute("raceentrycode")]
			public int RaceEntryCode { get;set;}
			[System.Xml.Serialization.XmlAttribute("finishposition")]
			public int FinishPosition { get;set;}
			[System.Xml.Serialization.XmlAttribute("racetime")]
			public DateTime RaceTime { get;set;}
			/// <summary>
			/// Holds the element's text content, which may contain paragraph markup cleaned up when
			/// the cell is built.
			/// </summary>
			[System.Xml.Serialization.XmlText]
			public string Text { get;set;}
		}
	}
}
