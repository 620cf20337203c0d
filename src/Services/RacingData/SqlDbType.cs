namespace AldeTro.Services.RacingData
{

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.450")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://vendor.example/")]
	public enum SqlDbType
	{

		BigInt,

		Binary,

		Bit,

		Char,

		DateTime,

		Decimal,

		Float,

		Image,

		Int,

		Money,

		NChar,

		NText,

		NVarChar,

		Real,

		UniqueIdentifier,

		SmallDateTime,

		SmallInt,

		SmallMoney,

		Text,

		Timestamp,

		TinyInt,

		VarBinary,

		VarChar,

		Variant,

		Xml,

		Udt,

		Structured,

		Date,

		Time,

		DateTime2,

		DateTimeOffset,
	}
}
