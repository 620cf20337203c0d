/*
 * Lists current, unexpired people who hold an unexpired "Owner" role, grouped alphabetically, and
 * reports the chosen person IDs to a callback. Start packs that callback into StartArgs and hands
 * it through the static starter, and OnCreate takes it back before building the list. In
 * single-select mode a tap reports one ID and closes the screen. The menu can switch to
 * multiselect, where taps toggle a tick and Ok reports every ticked ID. The callback always runs
 * inside try/finally, so Finish runs even if the callback throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Environment = System.Environment;
using Android.Views;
using Android.Widget;

using Talroto;
using AldeTro.UI.ListTemplate;

namespace AldeTro.UI.Activities
{
	[Activity(Label = "Select Client", ScreenOrientation = ScreenOrientation.Portrait)]
	public class ProceduresAddSelectClient : AldeTroListActivity
	{
		/// <summary>
		/// One shared starter carries StartArgs from the static Start call to the new instance's
		/// OnCreate, since a delegate cannot travel in an Intent extra.
		/// </summary>
		private static readonly ActivityStarter<ProceduresAddSelectClient, StartArgs> Starter = new ActivityStarter<ProceduresAddSelectClient, StartArgs>();

		private sealed class StartArgs
		{
#pragma warning disable CS0649
			public Action<int[]> OnpersonIDsSelected;
#pragma warning restore CS0649
		}

		public static void Start(Action<int[]> onpersonIDsSelected)
		{
			var args = new StartArgs { OnpersonIDsSelected = onpersonIDsSelected };
			Starter.StartActivity(args);
		}


		private bool Multiselect;
		private Action<int[]> OnpersonIDsSelected;

		public static class Extras
		{
			public const string personIDs = "personIDs";
		}

		private static class OptionsMenuItems
		{
			public const int Multiselect = 0;
			public const int SingleSelect = 1;
			public const int Ok = 2;
		}

		/// <summary>
		/// A cell counts as ticked when its ImageResourceID is nonzero, so the tick icon is also
		/// the selection state. Adapter entries that are not person cells are skipped, and the scan
		/// is lazy, so it runs again on every use.
		/// </summary>
		private IEnumerable<personImageItem> TickedItems
		{
			get
			{
				// This cast relies on FillList having already set ListAdapter to a TableRoot.
				var adapter = (TableRoot)ListAdapter;
				for (var i = 0; i < adapter.Count; i++)
				{
					if (adapter[i] is personImageItem item && item.ImageResourceID != 0)
						yield return item;
				}
			}
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ListViewLayout);

			// Gets back the StartArgs that Start stored for this intent, including the callback
			// that taps and Ok will invoke.
			var args = Starter.ConsumeArg(Intent);
			OnpersonIDsSelected = args.OnpersonIDsSelected;

			var listView = FindViewById<ListView>(Android.Resource.Id.List);
			listView.FastScrollEnabled = true;
			FillList();
		}

		sealed class personImageItem : ImageTextCell
		{
			public readonly Person Person;
			public personImageItem(Person person, bool damFirst)
				: base(person.DisplayName, BuildDetail(person, damFirst))
			{
				Person = person;
			}
			/// <summary>
			/// A slash appears only when both names exist, and a line break only when a name comes
			/// before the organisation. For example, "Ann", "Lee" and "Hill Farm" give "Ann/Lee", a
			/// new line, then "Hill Farm".
			/// </summary>
			static string BuildDetail(Person person, bool damFirst)
			{
				var detail = new StringBuilder();
				var firstName = person.FirstName;
				var surname = person.Surname;
				var organisation = person.Organisation;
				if (!String.IsNullOrEmpty(firstName))
					detail.Append(firstName);
				if (!String.IsNullOrEmpty(surname))
				{
					if (detail.Length > 0)
						detail.Append('/');
					detail.Append(surname);
				}
				if (!String.IsNullOrEmpty(organisation))
				{
					if (!String.IsNullOrEmpty(firstName) || !String.IsNullOrEmpty(surname))
						detail.Append(Environment.NewLine);
					detail.Append(organisation);
				}
				return detail.ToString();
			}
		}
		private async void FillList()
		{
			var adapter = new TableRoot();
			var role = App.Data.TalrotoSql.Roles.FirstOrDefault(r => r.RoleDescription.Equals("Owner", StringComparison.OrdinalIgnoreCase));
			// If no Owner role exists, roleid stays 0, so only PersonRoles rows with RoleID 0 can
			// match.
			int roleid = 0;
			if (role != null)
			{
				roleid = role.RoleID;
			}
			var people = await Task.Run(() => App.Data.TalrotoSql.People.Where(p => p.Expired == false && p.CurrentPerson == true).ToArray());
			// A DateExpired of DateTime.MinValue marks a role row as still active. The join yields
			// the person once per matching row, so someone with two active Owner rows appears
			// twice.
			people = await Task.Run(() => people
				.Join(
					App.Data.TalrotoSql.PersonRoles.Where(pr => pr.RoleID == roleid).AsEnumerable().Where(pr => pr.DateExpired == DateTime.MinValue),
					p => p.PersonID,
					pr => pr.PersonID,
					(p, pr) => p
				).ToArray());
			// Names are sorted before grouping, so sections and their members follow display-name
			// order. Null or empty names fall into a "-" section.
			var groups =
				from h in people.OrderBy(h => h.DisplayName)
				group h by (h.DisplayName is object && h.DisplayName.Length != 0 ? char.ToUpperInvariant(h.DisplayName[0]).ToString() : "-");
			// Falls back to false when there is no Parms row for the current business.
			var damFirst = App.Data.TalrotoSql.Parms.Find(App.Settings.BusinessID)?.UnnamedDamFirst ?? false;
			foreach (var group in groups)
			{
				var section = new TableSection(group.Key);
				foreach (var person in group)
				{
					var cell = new personImageItem(person, damFirst);
					cell.Tapped += () =>
					{
						if (Multiselect)
						{
							// Toggles between the accept icon and 0, then refreshes the list and
							// counts the ticks again for the title.
							cell.ImageResourceID = cell.ImageResourceID == 0 ? Resource.Drawable.ic_action_accept : 0;
							adapter.NotifyDataSetChanged();
							Title = string.Format("Select people ({0} selected)", TickedItems.Count());
						}
						else
							try
							{
								// Single-select hands back a one-element array with the tapped
								// person's ID.
								OnpersonIDsSelected(new int[] { person.PersonID });
							}
							finally
							{
								Finish();
							}
					};
					section.Add(cell);
				}
				adapter.Add(section);
			}
			ListAdapter = adapter;
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			// The menu is rebuilt from scratch each time, showing Ok in multiselect mode and
			// Multiselect otherwise.
			menu.Clear();
			if (Multiselect)
				menu.Add(0, OptionsMenuItems.Ok, 0, "Ok");
			else
				menu.Add(0, OptionsMenuItems.Multiselect, 0, "Multiselect");
			return base.OnPrepareOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == OptionsMenuItems.Ok)
			{
				// The IDs are collected before Finish. If nothing is ticked, the callback gets an
				// empty array.
				var personIDs = TickedItems.Select(i => i.Person.PersonID).ToArray();
				try
				{
					OnpersonIDsSelected(personIDs);
				}
				finally
				{
					Finish();
				}
			}
			else if (item.ItemId == OptionsMenuItems.Multiselect)
			{
				// Only sets the flag. The Ok item appears the next time the menu is prepared.
				Multiselect = true;
				Title = "Select people";
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}
