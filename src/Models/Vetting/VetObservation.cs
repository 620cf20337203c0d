/*
 * Records what a vet saw on a nominated horse's left and right jugular, plus free comments, and
 * renders it all as one comma-separated line.
 */
using System.Linq;
using System.Text;
using Talroto.Collections.Tables;

namespace AldeTro.Models.Vetting
{
	public class VetJugularObservation
	{
		public bool Mark { get; set; }
		public string Size { get; set; }
		public string Age { get; set; }
		public bool BloodInHair { get; set; }

		public override string ToString()
		{
			// Lists only what was observed, in a fixed order, skipping false flags and null or
			// empty text. Mark true with Size "2cm" gives "Mark, Size: 2cm", and nothing set gives
			// an empty string.
			StringBuilder sb = new StringBuilder();
			if (this.Mark)
			{
				Append(sb, "Mark");
			}
			if (!string.IsNullOrEmpty(this.Size))
			{
				Append(sb, "Size: " + this.Size);
			}
			if (!string.IsNullOrEmpty(this.Age))
			{
				Append(sb, "Age: " + this.Age);
			}
			if (this.BloodInHair)
			{
				Append(sb, "Blood in hair");
			}

			return sb.ToString();
		}

		private static void Append(StringBuilder sb, string s)
		{
			// A separator goes in only before the second and later parts, so there is never a
			// leading comma.
			if (sb.Length != 0) { sb.Append(", "); }
			sb.Append(s);
		}
	}

	public class VetObservation
	{
		public int NominationID { get; }
		public int HorseID { get; }

		public VetJugularObservation LeftJugular { get; }
		public VetJugularObservation RightJugular { get; }

		public string Comments { get; set; }

		public VetObservation(int nominationID, int horseID)
		{
			this.NominationID = nominationID;
			this.HorseID = horseID;

			// Both jugular objects exist from construction and cannot be replaced, so callers fill
			// them in through their setters.
			this.LeftJugular = new VetJugularObservation();
			this.RightJugular = new VetJugularObservation();
		}

		public override string ToString()
		{
			string leftJugularDescription = this.LeftJugular.ToString();
			string rightJugularDescription = this.RightJugular.ToString();

			if (string.IsNullOrEmpty(leftJugularDescription) == false)
			{
				leftJugularDescription = "Left Jugular: " + leftJugularDescription;
			}
			if (string.IsNullOrEmpty(rightJugularDescription) == false)
			{
				rightJugularDescription = "Right Jugular: " + rightJugularDescription;
			}

			// Empty parts are dropped before joining. With only comments the result is the
			// comments alone, and with nothing recorded it is empty.
			string s = string.Join(", ", new string[] { leftJugularDescription, rightJugularDescription, this.Comments }.Where(part => !string.IsNullOrEmpty(part)).ToArray());
			return s;
		}

		/// <summary>
		/// A single static in-memory table shared by all observations.
		/// </summary>
		public static ITable<VetObservation> All { get; } = new ListTable<VetObservation>();
	}
}
