/*
 * Plain horse id, name and standing flag, with no table or serialization attributes.
 */
using SQLite;

namespace AldeTro
{
	public class StallionStub
	{
		public int HorseID { get; set; }
		public string HorseName { get; set; }
		public bool IsStanding { get; set; }
	}
}
