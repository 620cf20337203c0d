/*
 * Pairs each horse with its procedure details and offers grouping and sort options over those
 * pairs. The options key on the first letter of the horse's name, on procedure descriptions of one
 * procedure type, or on those of any of several types. Group buckets the pairs by a string key and
 * orders the buckets, while SortKeySelector gives each pair one sort string and falls back to "-"
 * when nothing applies.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Talroto;

namespace AldeTro.Models.Procedures.Trackwork
{
	public sealed class HorseAndProcedure
	{
		public Horse Horse { get; private set; }
		public ProcedureItemDetail[] ProcedureDetails { get; private set; }

		public HorseAndProcedure(Horse horse, ProcedureItemDetail[] procedureDetails)
		{
			Horse = horse;
			ProcedureDetails = procedureDetails;
		}

		/// <summary>
		/// Scans in array order and returns the first detail whose procedure type ID matches, or
		/// null when none does.
		/// </summary>
		public ProcedureItemDetail MatchingProcedure(int procedureTypeID)
		{
			foreach (var pd in ProcedureDetails)
			{
				if (pd.Procedure.ProcedureTypeID == procedureTypeID)
				{
					return pd;
				}
			}
			return null;
		}
	}

	internal sealed class HorseGroupingOrSortOption : GroupingOrSortOption
	{
		public HorseGroupingOrSortOption()
			: base("Horse")
		{
		}

		/// <summary>
		/// Keys on the name's first character, so "Bolt" and "Blaze" share group "B"; null or empty
		/// names go to "-". Groups are ordered by key with the default string ordering.
		/// </summary>
		public override IEnumerable<IGrouping<string, HorseAndProcedure>> Group(IEnumerable<HorseAndProcedure> items)
		{
			return
				from horseAndProc in items
				group horseAndProc by (
					!string.IsNullOrEmpty(horseAndProc.Horse.Name) 
						? horseAndProc.Horse.Name[0].ToString() 
						: "-"
				) into g
				orderby g.Key
				select g;
		}

		public override string SortKeySelector(HorseAndProcedure item)
		{
			string nickname;
			// When the configured service provider ID is 475, the nickname or country is used,
			// falling back to the name if that is empty.
			if (App.Data.Config.ServiceProviderID == 475)
			{
				nickname = item.Horse.GetNicknameOrCountry();
				if (string.IsNullOrEmpty(nickname))
					nickname = item.Horse.Name;
			}
			else
			{
				nickname = item.Horse.Name;
			}

			return !string.IsNullOrEmpty(nickname) ? nickname : "-";
		}

		public override bool Equals(object obj)
		{
			// Any two instances of this type are equal, which matches the hash of the fixed title
			// "Horse".
			return obj != null && obj.GetType() == GetType();
		}

		public override int GetHashCode()
		{
			return Title.GetHashCode();
		}
	}

	internal sealed class ProcedureTypeGroupingOrSortOption : GroupingOrSortOption
	{
		public ProcedureType ProcedureType { get; private set; }

		public ProcedureTypeGroupingOrSortOption(ProcedureType procedureType)
			: base(procedureType.ProcedureTypeName ?? "")
		{
			ProcedureType = procedureType;
		}

		public override IEnumerable<IGrouping<string, HorseAndProcedure>> Group(IEnumerable<HorseAndProcedure> items)
		{
			// Horses with no detail of this type are left out. A horse appears once per matching
			// detail, so details with different descriptions place it in several groups.
			return (
				from procList in
					from i in items
					from pd in i.ProcedureDetails.Where(p => p.Procedure.ProcedureTypeID == ProcedureType.ProcedureTypeID)
					select new { pd, i }
				group procList.i by procList.pd.Procedure.Description
			).OrderBy(g => g.Key, AlphanumericStringCompararer.Instance);
		}

		public override string SortKeySelector(HorseAndProcedure item)
		{
			// Min uses the default string ordering, not the comparer used to order groups; "-" is
			// returned when no detail matches.
			return item.ProcedureDetails
				.Where(p => p.Procedure.ProcedureTypeID == ProcedureType.ProcedureTypeID)
				.Select(p => p.Procedure.Description)
				.DefaultIfEmpty("-")
				.Min();
		}

		public override bool Equals(object obj)
		{
			var other = obj as ProcedureTypeGroupingOrSortOption;
			return other != null && other.ProcedureType == ProcedureType;
		}

		public override int GetHashCode()
		{
			return Title.GetHashCode();
		}
	}

	internal sealed class MultiProcedureTypeGroupingOrSortOption : GroupingOrSortOption
	{
		public ProcedureType[] ProcedureTypes { get; private set; }
		/// <summary>
		/// Holds the selected type IDs for lookups during grouping and sorting.
		/// </summary>
		readonly HashSet<int> ProcedureTypeIDs;

		public MultiProcedureTypeGroupingOrSortOption(params ProcedureType[] procedureTypes)
			: base(string.Join(" OR ", procedureTypes.Select(pt => pt.ProcedureTypeName ?? "")))
		{
			ProcedureTypes = procedureTypes.ToArray(); // copy
			ProcedureTypeIDs = new HashSet<int>(procedureTypes.Select(pt => pt.ProcedureTypeID));
		}

		public override IEnumerable<IGrouping<string, HorseAndProcedure>> Group(IEnumerable<HorseAndProcedure> items)
		{
			return (
				from procList in
					from i in items
					from pd in i.ProcedureDetails.Where(p => ProcedureTypeIDs.Contains(p.Procedure.ProcedureTypeID))
					select new { pd, i }
				group procList.i by procList.pd.Procedure.Description
			).OrderBy(g => g.Key, AlphanumericStringCompararer.Instance);
		}

		public override string SortKeySelector(HorseAndProcedure item)
		{
			return item.ProcedureDetails
				.Where(p => ProcedureTypeIDs.Contains(p.Procedure.ProcedureTypeID))
				.Select(p => p.Procedure.Description)
				.DefaultIfEmpty("-")
				.Min();
		}

		public override int GetHashCode()
		{
			return Title.GetHashCode();
		}
	}
}
