/*
 * Data contract pairing a TypeOfHorse value with an Include flag; it carries no SQLite mapping.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[DataContract]
	public class HorseType
	{
		[DataMember(EmitDefaultValue = false)]
		public string TypeOfHorse { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public Boolean Include { get; set; }
	}
}
