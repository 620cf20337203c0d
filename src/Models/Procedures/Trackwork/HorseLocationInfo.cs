using System;
using Talroto;

namespace AldeTro.Models.Procedures.Trackwork
{
	/// <summary>
	/// A combination of location, location status, property, and horse sale, as well as the horse itself.
	/// </summary>
	public class HorseLocationInfo
	{
		public Horse Horse { get; }
		public Location Location { get; }
		public LocationStatus LocationStatus { get; }
		public Person Property { get; }
		public HorseSale HorseSale { get; }

		/// <summary>
		/// This can be mutated by clients.
		/// </summary>
		public Paddock Paddock { get; set; }

		/// <summary>
		/// Horse is required; every other part may be null.
		/// </summary>
		public HorseLocationInfo(Horse horse, Location location = null, LocationStatus locationStatus = null, Person property = null, HorseSale horseSale = null)
		{
			// Throws here so that Horse is never null on any instance.
			if (horse == null)
				throw new ArgumentNullException("horse");

			Horse = horse;
			Location = location;
			LocationStatus = locationStatus;
			Property = property;
			HorseSale = horseSale;
		}
	}
}
