/*
 * Shows a horse sketch with tappable touch points above a table of past lameness scorings for one
 * horse, and lets the user create, load, edit, save or delete a scoring. The Model property holds
 * the scoring being edited, or null when none is open. Setting it re-renders every touch point and
 * rebuilds the toolbar. Touch points read and write lamenesses in Model, and the nested DataModel
 * keeps an untouched snapshot so it can tell whether anything changed. FillTable loads saved
 * scorings off the UI thread and runs again after each save or delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Android.Content;
using Talroto;
using Talroto.Collections.Generic;
using AldeTro.Composites;
using AldeTro.Data.DataContext;
using AldeTro.Models.Vetting;
using Xamarin.Forms;
using RelativeLayout = Xamarin.Forms.RelativeLayout;

namespace AldeTro.UI.Forms.Pages
{
	public partial class LamenessPage : ContentPage
	{
		/// <summary>
		/// Holds the sketch and its touch points and fills the top half of the page.
		/// </summary>
		private readonly RelativeLayout RelativeLayout;
		private readonly TouchPoint[] TouchPoints;
		private readonly TableView TableView;

		public int HorseID { get; }

		public int ProcedureID { get; }

		public int NominationID { get; }

		private CancellationTokenSource FillTableCTS;

		private DataModel _model;

		/// <summary>
		/// Null means no scoring is open. Each assignment updates every touch point (they turn
		/// disabled when null) and swaps the toolbar between "New" and date/Cancel/Save.
		/// </summary>
		private DataModel Model {
			get => _model;
			set {
				_model = value;

				foreach (var tp in TouchPoints)
					tp.Update();

				RefreshToolbarItems();
			}
		}



		public LamenessPage(int horseID, int procedureID, int nominationID)
		{
			HorseID = horseID;
			ProcedureID = procedureID;
			NominationID = nominationID;

			var horse = App.Data.TalrotoSql.Horses.Find(horseID);
			Title = horse.Name ?? "";

			RelativeLayout = new RelativeLayout();

			var image = new Image {
				Source = ImageSource.FromFile("horsesketch.jpg"),
			};

			// Touch point coordinates are pixel positions within this 768x480 sketch, and the
			// frame scales that size to fit the layout and centres it.
			var imageSize = new Size(768, 480);

			Func<Rectangle> imageFrame = () => BoundsCalculation.ScaleToFitAndCenter(imageSize, new Size(RelativeLayout.Width, RelativeLayout.Height));

			RelativeLayout.Children.Add(image,
				Constraint.RelativeToParent(p => imageFrame().X),
				Constraint.RelativeToParent(p => imageFrame().Y),
				Constraint.RelativeToParent(p => imageFrame().Width),
				Constraint.RelativeToParent(p => imageFrame().Height));

			// The listed service provider gets only the four limb points. Every other provider
			// gets sixteen joint points plus the four limbs at separate positions.
			if (App.Config.ServiceProviderID == (int)ServiceProviderType.FenteNo)     // Limbs only for this service provider
			{
				TouchPoints = new[] {
					new TouchPoint(this, Limb.RightFore, 240, 314),
					new TouchPoint(this, Limb.LeftFore, 343, 317),
					new TouchPoint(this, Limb.RightRear, 564, 311),
					new TouchPoint(this, Limb.LeftRear, 490, 330),
				};
			}
			else
			{
				TouchPoints = new[] {
					new TouchPoint(this, Joint.RightCarpus, 253, 267),
					new TouchPoint(this, Joint.RightCannon, 240, 314),
					new TouchPoint(this, Joint.RightForeFetlock, 220, 375),
					new TouchPoint(this, Joint.RightForeHoof, 193, 430),

					new TouchPoint(this, Joint.LeftCarpus, 334, 271),
					new TouchPoint(this, Joint.LeftCannon, 343, 317),
					new TouchPoint(this, Joint.LeftForeFetlock, 363, 371),
					new TouchPoint(this, Joint.LeftForeHoof, 407, 411),

					new TouchPoint(this, Joint.RightStifle, 541, 260),
					new TouchPoint(this, Joint.RightHock, 564, 311),
					new TouchPoint(this, Joint.RightRearFetlock, 589, 360),
					new TouchPoint(this, Joint.RightRearHoof, 617, 399),

					new TouchPoint(this, Joint.LeftStifle, 497, 260),
					new TouchPoint(this, Joint.LeftHock, 490, 330),
					new TouchPoint(this, Joint.LeftRearFetlock, 474, 384),
					new TouchPoint(this, Joint.LeftRearHoof, 452, 420),

					new TouchPoint(this, Limb.RightFore, 252, 215),
					new TouchPoint(this, Limb.LeftFore, 335, 221),
					new TouchPoint(this, Limb.RightRear, 548, 200),
					new TouchPoint(this, Limb.LeftRear, 471, 204),
				};
			}

			// Buttons are square with a side of one fifteenth of the rendered image width. For
			// example, at 600 wide the side is 40, so a point at X 240 is placed at v.X +
			// 240/768*600 - 20 = v.X + 167.5, which centres the button on the sketch position.
			Func<View, double> buttonSide = v => v.Width / 15;
			var relativeSide = Constraint.RelativeToView(image, (p, v) => buttonSide(v));
			foreach (var touchPoint in TouchPoints) {
				RelativeLayout.Children.Add(touchPoint,
					Constraint.RelativeToView(image, (p, v) => v.X + touchPoint.RelativeX / imageSize.Width * v.Width - buttonSide(v) / 2),
					Constraint.RelativeToView(image, (p, v) => v.Y + touchPoint.RelativeY / imageSize.Height * v.Height - buttonSide(v) / 2),
					relativeSide,  // width
					relativeSide   // height
				);
			}

			TableView = new TableView {
				HasUnevenRows = true
			};

			var layout = new RelativeLayout() {
				BackgroundColor = Color.White,
			};

			// The sketch area takes the top half of the page and the table the bottom half.
			layout.Children.Add(RelativeLayout,
				null, null,
				Constraint.RelativeToParent(p => p.Width),
				Constraint.RelativeToParent(p => p.Height / 2));

			layout.Children.Add(TableView,
				null, Constraint.RelativeToParent(p => p.Height / 2),
				Constraint.RelativeToParent(p => p.Width),
				Constraint.RelativeToParent(p => p.Height / 2));

			Content = layout;

			// Assigned to the field so the setter's refresh does not run inside the constructor;
			// OnAppearing does that refresh.
			_model = DataModel.CreateNew(HorseID, ProcedureID, NominationID);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			foreach (var tp in TouchPoints)
				tp.Update();

			RefreshToolbarItems();
			FillTable();
		}

		private void RefreshToolbarItems()
		{
			ToolbarItems.Clear();
			if (Model == null) {
				ToolbarItems.Add(new ToolbarItem {
					Text = "New",
					Command = new Command(() => Model = DataModel.CreateNew(HorseID, ProcedureID, NominationID)),
				});
			}
			else {
				ToolbarItems.Add(new ToolbarItem {
					Text = Model.ProcedureHistory.ProcedureDate.ToShortDateString(),
					Command = new Command(ChangeDate),
				});
				ToolbarItems.Add(new ToolbarItem {
					Text = "Cancel",
					Command = new Command(
						() => Model = null
					)
				});
				ToolbarItems.Add(new ToolbarItem {
					Text = "Save",
					Command = new Command(PreSaveScoring),
				});
			}
		}

		/// <summary>
		/// Shows a loading root, then replaces it with the built table. The token comes from
		/// FillTableCTS, renewed on every call. A cancelled build leaves the root to a later call,
		/// and any other failure shows the exception in the table.
		/// </summary>
		private async void FillTable() {

			// Populate a TableRoot which displays each scoring, and allows the user to load it.

			TableView.Root = TableViewUtil.CreateLoadingRoot();

			var ct = Talroto.Threading.Cancellation.Renew(ref FillTableCTS);

			try {
				TableView.Root = await BuildTableRootAsync(ct);
			} catch (OperationCanceledException) {
				// Do nothing - table will be re-populated by progress of preceding code
			} catch (Exception ex) {
				TableView.Root = TableViewUtil.CreateExceptionRoot(ex);
			}
		}

		private async Task<TableRoot> BuildTableRootAsync(CancellationToken ct)
		{
			var root = new TableRoot();
			var section = new TableSection("Lameness readings");

			// Scorings are listed newest first. The token only stops the work before it starts and
			// is checked again after the query returns.
			var scorings = await Task.Run(() => DataModel.GetHorseLamenessScorings(HorseID), ct);

			ct.ThrowIfCancellationRequested();

			foreach (var scoring in scorings.OrderByDescending(s => s.ProcedureHistory.ProcedureDate)) {
				var fourJoints = LamenessModel.BuildDescription(scoring);
				var cell = new TextCell {
					Text = scoring.ProcedureHistory.ProcedureDate.ToShortDateString(),
					TextColor = Color.Black,
					Detail = fourJoints,
					DetailColor = UIConstants.SlateGrayForms,
				};

				// A description containing "incomplete", in any case, is shown in red.
				if (fourJoints.IndexOf("incomplete", StringComparison.OrdinalIgnoreCase) != -1)
					cell.DetailColor = Color.Red;

				// Tapping loads that scoring for editing. When the open scoring has unsaved
				// changes, the user must confirm discarding them first.
				cell.Tapped += async (a, b) => {
					if (Model != null && Model.IsDirty) {
						var discard = await DisplayAlert(null, "Do you wish to discard your current changes?", "Yes", "No");
						if (!discard) return;
					}

					Model = DataModel.FromExistingScoring(scoring);
				};

				var deleteAction = new MenuItem { Text = "Delete" };
				// Deleting expires the scoring's procedure history, then reloads the table so it
				// disappears.
				deleteAction.Clicked += (a, b) => {
					DataModel.Delete(scoring);
					FillTable();
				};
				cell.ContextActions.Add(deleteAction);

				section.Add(cell);
			}

			root.Add(section);

			return root;
		}

		/// <summary>
		/// Opens a native date picker on the current procedure date and writes the picked date
		/// back, refreshing the toolbar so its date text updates.
		/// </summary>
		private void ChangeDate()
		{
			var current = Model.ProcedureHistory.ProcedureDate;

			// Android months are zero-based, hence Month - 1. A date in March is passed as 2.
			var dialog = new DatePickerDialog(
				AldeTroApplication.TopLevelActivity,
				(s, e) => {
					Model.ProcedureHistory.ProcedureDate = e.Date;
					RefreshToolbarItems();
				},
				current.Year, current.Month - 1, current.Day);

			dialog.Show();
		}

		/// <summary>
		/// A button for one joint or limb, placed at RelativeX/RelativeY in sketch pixels. It shows
		/// the average score of its lameness and opens a slider dialog to edit it.
		/// </summary>
		private class TouchPoint : Xamarin.Forms.Button
		{
			public LamenessPage Page { get; }

			public JointOrLimb Joint { get; }

			/// <summary>
			/// Readings that cannot coexist with this one: a joint's own limb, or a limb's joints.
			/// Applying a reading here clears those points.
			/// </summary>
			public ISet<JointOrLimb> AntiRequisites { get; }

			public double RelativeX { get; }

			public double RelativeY { get; }

			public TouchPoint(LamenessPage page, Joint joint, double relativeX, double relativeY)
				: this(page, joint, relativeX, relativeY, new[] { joint.Limb }) { }

			public TouchPoint(LamenessPage page, Limb limb, double relativeX, double relativeY)
				: this(page, limb, relativeX, relativeY, limb.Joints) { }

			private TouchPoint(LamenessPage page, JointOrLimb joint, double relativeX, double relativeY, IEnumerable<JointOrLimb> antiRequisites)
			{
				Page = page;
				Joint = joint;
				RelativeX = relativeX;
				RelativeY = relativeY;
				AntiRequisites = new HashSet<JointOrLimb>(antiRequisites);

				if (joint is Limb)
					BackgroundColor = new Color(.8, .8, .8, .8);

				try {
					FontSize = Device.GetNamedSize(NamedSize.Micro, this);
				} catch { }

				Clicked += HandleClick;

				Update();
			}

			/// <summary>
			/// Looks up the open scoring's lameness for this joint or limb, returning null when
			/// there is none. Model must not be null.
			/// </summary>
			public Lameness FindLameness()
			{
				if (!Page.Model.Lamenesses.TryGetItem(Joint, out var lameness))
					return null;

				return lameness;
			}

			/// <summary>
			/// The sliders edit captured locals, which start from the existing reading or 0. Ok
			/// applies them, Cancel does nothing, and Clear is offered only when a reading already
			/// exists.
			/// </summary>
			private void HandleClick(object sender, EventArgs a)
			{
				var lameness = FindLameness();

				decimal grade = lameness?.Grade ?? 0, flexion = lameness?.Flexion ?? 0, effusion = lameness?.Effusion ?? 0;

				var context = AldeTroApplication.TopLevelActivity;

				// Prompt for input
				var builder = new Android.App.AlertDialog.Builder(context);
				builder.SetTitle(Joint.Name);

				// Sliders run 0 to 10 in whole steps, mapped to 0 to 5 in half steps. A grade of
				// 2.5 sets progress 5 and is shown as "Grade: 2.5". A stored 1.3 truncates to
				// progress 2, so it is shown and re-saved as 1.
				Action<SeekBar, TextView> setText = (bar, txt) =>
					txt.Text = $"{txt.ContentDescription}: {(bar.Progress / 2.0):0.##}";

				var container = new LinearLayout(context) {
					Orientation = Orientation.Vertical
				};

				var gradeLabel = new TextView(context) { ContentDescription = "Grade" };
				var gradeSlider = new SeekBar(context) { Max = 10, Progress = (int)(grade * 2) };
				setText(gradeSlider, gradeLabel);
				gradeSlider.ProgressChanged += (s, e) => {
					grade = e.Progress / 2m;
					setText(gradeSlider, gradeLabel);
				};

				container.AddView(gradeLabel);
				container.AddView(gradeSlider);

				// Limbs are scored by grade only. Joints also get flexion and effusion sliders.
				if (!(Joint is Limb)) {
					var flexionLabel = new TextView(context) { ContentDescription = "Flexion" };
					var flexionSlider = new SeekBar(context) { Max = 10, Progress = (int)(flexion * 2) };
					setText(flexionSlider, flexionLabel);
					flexionSlider.ProgressChanged += (s, e) => {
						flexion = e.Progress / 2m;
						setText(flexionSlider, flexionLabel);

					};

					container.AddView(flexionLabel);
					container.AddView(flexionSlider);

					var effusionLabel = new TextView(context) { ContentDescription = "Effusion" };
					var effusionSlider = new SeekBar(context) { Max = 10, Progress = (int)(effusion * 2) };
					setText(effusionSlider, effusionLabel);
					effusionSlider.ProgressChanged += (s, e) => {
						effusion = e.Progress / 2m;
						setText(effusionSlider, effusionLabel);
					};

					container.AddView(effusionLabel);
					container.AddView(effusionSlider);
				}

				builder.SetPositiveButton("Ok", (s, e) => {
					Apply(grade, flexion, effusion);
				});
				builder.SetNegativeButton("Cancel", (s, e) => { });
				if (lameness != null) {
					builder.SetNeutralButton("Clear", (s, e) => {
						Clear();
					});
				}
				builder.SetView(container);
				builder.Show();
			}

			/// <summary>
			/// Creates the lameness when missing, then fetches it again through the collection so
			/// the same keyed instance is edited. For limbs, flexion and effusion are stored as
			/// null.
			/// </summary>
			private void Apply(decimal grade, decimal flexion, decimal effusion)
			{
				var lameness = FindLameness();

				if (lameness == null) {
					Page.Model.Lamenesses.Add(new Lameness {
						Joint = Joint.Key,
					});

					Update();
					lameness = FindLameness();
				}

				lameness.Grade = grade;
				lameness.Flexion = (Joint is Limb) ? new decimal?() : flexion;
				lameness.Effusion = (Joint is Limb) ? new decimal?() : effusion;
				OnLamenessChanged();
			}

			/// <summary>
			/// Removes this point's reading from the open scoring. A failed removal of an item just
			/// found throws, since the collection would then be inconsistent.
			/// </summary>
			private void Clear()
			{
				var lameness = FindLameness();

				if (lameness != null) {
					if (!Page.Model.Lamenesses.Remove(lameness))
						throw new InvalidOperationException();

					Update();
				}
			}

			/// <summary>
			/// Clears every touch point whose joint or limb is an anti-requisite of this one. Clear
			/// does not call back here, so clearing does not cascade.
			/// </summary>
			private void OnLamenessChanged()
			{
				Update();

				foreach (var tp in AntiRequisites.Join(Page.TouchPoints, ar => ar, tp => tp.Joint, (ar, tp) => tp))
					tp.Clear();
			}

			/// <summary>
			/// Property changes are batched, and the finally block commits them on every early
			/// return.
			/// </summary>
			public void Update()
			{
				BatchBegin();

				try {
					IsEnabled = Page.Model != null;
					TextColor = Color.Black;

					if (!IsEnabled) {
						Text = String.Empty;
						BackgroundColor = Joint is Limb ? new Color(.6, .6, .6, .2) : new Color(.8, .8, .8, .2);
						return;
					}

					var lameness = FindLameness();
					// The shown score is the reading's average, formatted to one decimal, or "-"
					// when there is no reading.
					var score = lameness == null ? (decimal?)null : LamenessModel.CalculateAverage(lameness);

					Text = score?.ToString("0.#") ?? "-";

					if (score == null && Joint is Limb) {
						BackgroundColor = new Color(.6, .6, .6, .8);
						return;
					}

					if (score == null) {
						BackgroundColor = new Color(.8, .8, .8, .8);
						return;
					}

					// Colour bands use half-open ranges: below 1, 1 to 2, 2 to 3, 3 to 4, 4 to 5,
					// and 5 or more. For example, 2.5 falls in the third band.
					if (score < 1) {
						BackgroundColor = new Color(0.09019607843137255, 1, 0.12549019607843137, 0.8);
						return;
					}

					if (score < 2) {
						BackgroundColor = new Color(.47843137254901963, .7450980392156863, .41568627450980394, .8);
						return;
					}

					if (score < 3) {
						BackgroundColor = new Color(.9411764705882353, .8784313725490196, .1843137254901961, .8);
						return;
					}

					if (score < 4) {
						BackgroundColor = new Color(.9686274509803922, .7294117647058823, .21176470588235294, .8);
						return;
					}

					if (score < 5) {
						BackgroundColor = new Color(1, 0, 0, .8);
						return;
					}

					// Grade 5: black
					BackgroundColor = Color.Black;
					TextColor = Color.White;
				} finally {
					BatchCommit();
				}
			}
		}


		/// <summary>
		/// Saves only when something changed. On success the editor is closed and the table
		/// reloaded. On failure a popup shows the message and stack trace, and Model is kept so the
		/// edits are not lost.
		/// </summary>
		private void SaveScoring()
		{
			// Attempt to save scoring, and display an error on failure

			if (!Model.IsDirty) {
				MessageBox.Show("No changes have been made to this scoring.");
				return;
			}

			try {
				Model.Save();
				Model = null;
				FillTable();
			} catch (Exception ex) {
				var popup = new PopUpDialog {
					Title = ex.Message,
					Text = ex.StackTrace,
					DefaultButton = PopUpDialogButton.OK,
				};
				popup.Show();
			}
		}

		/// <summary>
		/// Pairs the scoring as loaded (the comparison fields) with editable clones of it, so edits
		/// never touch the loaded objects until Save.
		/// </summary>
		private sealed class DataModel
		{
			private readonly ProcedureHistory ComparisonProcedureHistory;

			private readonly IReadOnlyCollection<Lameness> ComparisonLamenesses;

			/// <summary>
			/// The new history has no ID yet, so Save inserts it. A procedure ID of 0 is resolved
			/// by Save.
			/// </summary>
			public static DataModel CreateNew(int horseID, int procedureID, int nominationID) =>
				new DataModel(new ProcedureHistory {
					HorseID = horseID,
					Comments = string.Empty,
					Complete = true,
					Created = DateTime.Now,
					ProcedureDate = DateTime.Now,
					ProcedureID = procedureID,
					UserID = App.Data.Config.UserID,
					ProviderID = App.Settings.BusinessID,
					Quantity = 1,
					NominationID = nominationID,
				}, Enumerable.Empty<Lameness>());

			public static DataModel FromExistingScoring(LamenessPackaged scoring) =>
				new DataModel(scoring.ProcedureHistory, scoring.Lamenesses);

			public ProcedureHistory ProcedureHistory { get; }

			public KeyedCollection<JointOrLimb, Lameness> Lamenesses { get; }

			/// <summary>
			/// Dirty when the history differs or the lameness sequence differs from the snapshot.
			/// The sequence is compared in order, so the same readings in another order also count
			/// as changed.
			/// </summary>
			public bool IsDirty =>
				!Comparers.ProcedureHistory.Equals(ProcedureHistory, ComparisonProcedureHistory)
				|| !Lamenesses.SequenceEqual(ComparisonLamenesses, Comparers.Lameness);


			private DataModel(ProcedureHistory procedureHistory, IEnumerable<Lameness> lamenesses)
			{
				ComparisonProcedureHistory = procedureHistory;
				ComparisonLamenesses = lamenesses.ToArray();

				ProcedureHistory = Comparers.ProcedureHistory.TypeMapping.Clone(procedureHistory);
				// Readings are keyed by JointOrLimb parsed from each lameness's Joint text, which
				// lets the touch points look them up by their Joint.
				Lamenesses = new KeyedCollection<JointOrLimb, Lameness>(ComparisonLamenesses.Select(Comparers.Lameness.TypeMapping.Clone<Lameness>), l => JointOrLimb.Parse(l.Joint));
			}

			/// <summary>
			/// Returns one package per unexpired lameness history of the horse, with its unexpired
			/// lamenesses. A history with no lamenesses gets an empty array, because a lookup
			/// yields an empty sequence for a missing key.
			/// </summary>
			public static LamenessPackaged[] GetHorseLamenessScorings(int horseID)
			{
				// Find procedure histories which refer to a valid lameness
				// procedure, and which are related to this horse

				// Loads everything into memory, then does a join. There are
				// better ways to do this, but given current table sizes,
				// performance is adequate.

				var procedureHistories = App.Data.TalrotoSql.ProcedureHistory
					.Where(ph => ph.HorseID == horseID && !ph.Expired)
					.AsEnumerable()
					.Where(ph => {
						var procedure = App.Data.TalrotoSql.Procedures.Find(ph.ProcedureID);
						return procedure != null && VetCheck.IsLamenessProcedure(procedure);
					}).ToDictionary(ph => ph.ProcedureHistoryID);

				var lamenessesLookup = App.Data.TalrotoSql.Lamenesses
					.Where(l => !l.Expired)
					.AsEnumerable()
					.Where(l => procedureHistories.ContainsKey(l.ProcedureHistoryID))
					.ToLookup(l => l.ProcedureHistoryID);

				var results = new List<LamenessPackaged>(procedureHistories.Count);
				foreach (var procHist in procedureHistories.Values) {
					var packaged = new LamenessPackaged {
						ProcedureHistory = procHist,
						Lamenesses = lamenessesLookup[procHist.ProcedureHistoryID].ToArray()
					};
					results.Add(packaged);
				}

				return results.ToArray();
			}

			/// <summary>
			/// Runs inside a data transaction and, when BasicSync exists, a sync transaction. Both
			/// are completed only after every step succeeds.
			/// </summary>
			public void Save()
			{
				// Copy for thread safety
				var jointsCopy = Lamenesses.ToArray();
				var procHistoryCopy = ProcedureHistory;

				using(var dataScope = App.Data.TalrotoSql.CreateTransactionScope())
				using (var syncScope = App.Data.BasicSync?.CreateTransactionScope()) {

					// Without a procedure ID, exactly one current lameness procedure must exist.
					// None or several throws before anything is written.
					if (procHistoryCopy.ProcedureID == 0) {
						var procedures = GetLamenessProcedures().ToArray();
						if (procedures.Length == 0)
							throw new InvalidOperationException("Unable to find procedure with internal description 'Lameness'");
						if (procedures.Length > 1)
							throw new InvalidOperationException("Multiple lameness procedures found in the database. ProcedureID must be specified.");

						procHistoryCopy.ProcedureID = procedures[0].ProcedureID;
					}

					// General procedure history
					procHistoryCopy = procHistoryCopy.ProcedureHistoryID == 0
						? App.Data.ProcedureHistoryManager.Insert(procHistoryCopy)
						: App.Data.ProcedureHistoryManager.Update(procHistoryCopy);

					// The insert or update result supplies the history ID that every reading must
					// reference.
					foreach (var j in jointsCopy)
						j.ProcedureHistoryID = procHistoryCopy.ProcedureHistoryID;

					// Get existing
					var oldJoints = new HashSet<Lameness>(App.Data.TalrotoSql.Lamenesses.Where(s => s.ProcedureHistoryID == procHistoryCopy.ProcedureHistoryID && !s.Expired));

					// Save changes
					foreach (var joint in jointsCopy) {
						// New readings are inserted unless already expired, and existing ones are
						// updated. Each saved ID is then struck from the set of stored readings.
						if (joint.LamenessID == 0) {
							if (!joint.Expired)
								App.Data.LamenessManager.Insert(joint);
						}
						else {
							App.Data.LamenessManager.Update(joint);
						}

						// Pull out from list of available joints to expire
						oldJoints.RemoveWhere(v => v.LamenessID == joint.LamenessID);
					}

					// Any joints left should be expired
					foreach (var old in oldJoints)
						App.Data.LamenessManager.Update(old, l => l.Expired = true);

					dataScope.Complete();
					syncScope?.Complete();
				}
			}

			/// <summary>
			/// A procedure counts as lameness when it is current and either flagged IsLame or
			/// internally described as "Lameness", ignoring case.
			/// </summary>
			private static IEnumerable<Procedure> GetLamenessProcedures()
			{
				return App.Data.TalrotoSql.Procedures.AsEnumerable().Where(p =>
					p.CurrentProcedure
					&& (p.IsLame || string.Equals(p.InternalProcedureDescription, "Lameness", StringComparison.OrdinalIgnoreCase)));
			}

			/// <summary>
			/// Expires only the procedure history. Its lamenesses stay as they are, and the listing
			/// hides them because it skips expired histories.
			/// </summary>
			public static void Delete(LamenessPackaged scoring)
			{
				var ph = App.Data.TalrotoSql.ProcedureHistory.Find(scoring.ProcedureHistory.ProcedureHistoryID);

				App.Data.ProcedureHistoryManager.Update(ph, obj => obj.Expired = true);
			}

			/// <summary>
			/// Shared comparers for dirty checks. Their TypeMapping is also used to clone the
			/// loaded records.
			/// </summary>
			private static class Comparers
			{
				public static TypeMappingEqualityComparer<ProcedureHistory> ProcedureHistory { get; } = new TypeMappingEqualityComparer<ProcedureHistory>();

				public static TypeMappingEqualityComparer<Lameness> Lameness { get; } = new TypeMappingEqualityComparer<Lameness>();
			}
		}
	}
}
