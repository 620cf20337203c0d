/*
 * Row type for a horse's sale catalog entry, holding lot, price, party IDs, tax and stable names.
 * It has one method that composes the catalog name with an agent note.
 */
using System;
using System.Runtime.Serialization;

namespace AldeTro
{
	[SQLite.Table("HorseSale"), DataContract]
	public class HorseSale
	{
		/// <summary>
		/// HorseSaleID and HorseID use EmitDefaultValue = true, so a zero value is still written,
		/// unlike the remaining members.
		/// </summary>
		[SQLite.PrimaryKey, DataMember (EmitDefaultValue = true)]	public int		HorseSaleID			{ get; set; }
		[DataMember (EmitDefaultValue = true)]	public int		HorseID				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		SaleID				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		LotNumber			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	SoldStatus			{ get; set; }
		// Catalog meta information
		[DataMember (EmitDefaultValue = false)]	public int		T1					{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		T4					{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		OBSubmitted			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	CatalogName			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	VendorName2			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		BloodTestsRequired	{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Boolean	AsAgent				{ get; set; }

        [DataMember (EmitDefaultValue = false)]	public decimal Price		        { get; set; }
        [DataMember (EmitDefaultValue = false)]	public int BuyerID					{ get; set; }
        [DataMember (EmitDefaultValue = false)]	public int SupplierID				{ get; set; }
        [DataMember (EmitDefaultValue = false)]	public int CatalogVendorID			{ get; set; }
        [DataMember (EmitDefaultValue = false)]	public decimal TaxPercent           { get; set; }

        [DataMember (EmitDefaultValue = false)]	public String Stable           { get; set; }
        [DataMember (EmitDefaultValue = false)]	public String Stable2           { get; set; }
        [DataMember (EmitDefaultValue = false)]	public String Stable3           { get; set; }

		/// <summary>
		/// Returns CatalogName, adding a suffix only when AsAgent is set. CatalogName "Stud A" with
		/// VendorName2 "Vendor B" gives "Stud A (As Agent for Vendor B)", and without VendorName2
		/// it gives "Stud A (As Agent)". A null CatalogName concatenates as empty, giving " (As
		/// Agent)". When AsAgent is false, CatalogName is returned as is, possibly null.
		/// </summary>
		public string GetOnAccountOfName()
		{
			if (AsAgent)
			{
				if (!string.IsNullOrEmpty(VendorName2))
					return CatalogName + " (As Agent for " + VendorName2 + ")";
				return CatalogName + " (As Agent)";
			}
			return CatalogName;
		}
	}
}
