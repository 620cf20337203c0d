/*
 * Maps a horse row for sqlite-net and data contract exchange, and derives display text from its
 * fields. Age comes from the static GetAgeNumeric, which the instance GetAgeNumeric calls with the
 * current date and the Hemisphere field. GetAge and GetAgeText wrap that call, and GetAgeColourSex
 * builds on GetAge. A DOB left at DateTime.MinValue counts as unset throughout. HorseImage is a
 * separate data type keyed by image file name.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SQLite;
using Xamarin.Forms;

namespace AldeTro
{
	[SQLite.Table("Horse"), DataContract]
	public class Horse
	{
		/// <summary>
		/// Unlike the other members, HorseID uses EmitDefaultValue = true, so an ID of 0 is still
		/// written when serialized.
		/// </summary>
		[SQLite.PrimaryKey, DataMember (EmitDefaultValue = true)]	public int		HorseID				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		BrandID				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Colour				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Boolean	CurrentHorse		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		CurrentLocationID	{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	CurrentStatus		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public DateTime	CurrentStatusDate	{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Dam					{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public DateTime	DOB					{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Boolean	Expired				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	FarSideBrands		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		ManagingOwnerID		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Markings			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Microchip			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Name				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	NearSideBrands		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public Boolean	PrimaryCarer		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	RedFlag				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Sex					{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Sire				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		StudCategoryID		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public int		TrainerID			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	TypeOfHorse			{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	OwnersDetailsStableReturn	{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Insurer				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public decimal	InsuredValue		{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public DateTime	InsuranceExpiryDate	{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String		Breed				{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public String	Hemisphere			{ get; set; }
		/// <summary>
		/// It has no DataMember, so it is not part of the data contract, but as a public property
		/// sqlite-net still maps it to a column.
		/// </summary>
		public int Papers { get; set; }
		
		[DataMember (EmitDefaultValue = false)] public string StableName { get; set; }
		[DataMember (EmitDefaultValue = false)]	public string Sales					{ get; set; }
		[DataMember (EmitDefaultValue = false)] public string LotNumber				{ get; set; }
		[DataMember (EmitDefaultValue = false)] public decimal PurchasePrice		{ get; set; }
		[DataMember (EmitDefaultValue = false)] public string SaleCurrency			{ get; set; }
		/// <summary>
		/// Indexed in SQLite, as is ShortlistTimeSlot, so queries that filter on these columns can
		/// use an index.
		/// </summary>
		[SQLite.Indexed, DataMember (EmitDefaultValue = false)]	public DateTime? ShortlistedDate	{ get; set; }
		[DataMember (EmitDefaultValue = false)]	public PushPeriod ShortlistPushPeriod	{ get; set; }
		[SQLite.Indexed, DataMember (EmitDefaultValue = false)]	public int ShortlistTimeSlot	{ get; set; }

		public static int GetAgeNumeric(DateTime dob, DateTime asAt, HorseHemisphere horsehemisphere)
		{
			// An unset DOB yields -1 here, whereas the instance GetAge throws instead.
			if (dob == DateTime.MinValue)
				return -1;
			
			// North counts calendar years only, so a horse born in December 2020 is 3 at any time
			// in 2023. South rolls over in August. When asAt falls in January to July, a birth
			// month of January to June gives the year difference and July to December one less.
			// From August on, both results are one higher. For example, with dob 15 Sep 2020 the
			// age is 2 on 1 Mar 2023 and 3 on 1 Aug 2023.
			if (horsehemisphere == HorseHemisphere.North)
				return asAt.Year - dob.Year;
			else
				return asAt.Month < 8 ? (dob.Month < 7 ? asAt.Year - dob.Year : asAt.Year - dob.Year - 1) : (dob.Month < 7 ? asAt.Year - dob.Year + 1 : asAt.Year - dob.Year);
		}

		public int GetAge()
		{
			// Throws rather than returning -1, so callers must check DOB first; GetAgeText and
			// GetAgeColourSex both do.
			if (DOB == DateTime.MinValue)
				throw new Exception("Cannot determine age. DOB not set.");
			return GetAgeNumeric ();
		}

		public int GetAgeNumeric()
		{
			// Only "N", in any case, selects North; null, "S" or any other value falls to South.
			HorseHemisphere horsehemisphere = string.Equals(Hemisphere, "N", StringComparison.InvariantCultureIgnoreCase) ? HorseHemisphere.North : HorseHemisphere.South;
			return Horse.GetAgeNumeric(DOB, DateTime.Now, horsehemisphere);
		}

		public string GetAgeText()
		{
			return DOB == DateTime.MinValue ? "-" : GetAge().ToString();
		}

        // Construct a nicely-formatted string of age, colour, gender
        public string GetAgeColourSex(bool showDob = false)
        {
            // A space is added before a part only when text already precedes it, so missing pieces
            // leave no gaps.
            var sb = new StringBuilder();

            if (DOB != DateTime.MinValue)
            {
                sb.Append(GetAge());
                sb.Append(" Y/O");
            }

            if (!string.IsNullOrEmpty(Colour))
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(Colour);
            }

            if (!string.IsNullOrEmpty(Sex))
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(Sex);
            }
			// Service provider 56 always gets the date of birth, whatever showDob was passed.
			if (App.Data.Config.ServiceProviderID == 56)
				showDob = true;
			
			if (showDob && DOB != DateTime.MinValue)
			{
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append("(dob ");
				sb.Append(DOB.ToString("dd/MM/yy"));
				sb.Append(')');
			}

            if (sb.Length == 0)
                return "";

            // Lower-cases everything after the first character, so "3 Y/O Bay Gelding" becomes "3
            // y/o bay gelding". A leading digit is unchanged by ToUpper.
            for (var i = 0; i < sb.Length; i++)
                sb[i] = i == 0 ? Char.ToUpper(sb[i]) : Char.ToLower(sb[i]);
            return sb.ToString();
        }

        /// <summary>
        /// Takes the text between the last '(' and the last ')' when the ')' comes after it: "Winx
        /// (AUS)" gives "AUS", and "Name ()" gives an empty string. A missing bracket, a reversed
        /// pair or an empty Name returns null.
        /// </summary>
        public string GetNicknameOrCountry()
        {
            // Horse names sometimes have a 'nickname' in brackets at the end - otherwise they are
            // suffixed by the original country code e.g. GB, IRE, NZ, AUS, USA
            if (!string.IsNullOrEmpty(Name))
            {
                int openBracket = Name.LastIndexOf('(');
                int closeBracket = Name.LastIndexOf(')');
                if (openBracket != -1 && closeBracket > openBracket)
                    return Name.Substring (openBracket + 1, closeBracket - openBracket - 1);
            }
            return null;
        }

		/// <summary>
		/// A null or empty Name comes back unchanged. Otherwise null is returned when Name contains
		/// '/' anywhere, or when it contains both Dam and Sire and both are set. Contains is a
		/// case-sensitive ordinal search, so Dam "Alpha", Sire "Beta" and Name "Alpha x Beta" give
		/// null.
		/// </summary>
		public string GetHorseName()
		{
			if (string.IsNullOrEmpty(Name))
				return Name;

			// If passed as dam/sire rather than horse name just return null so it doesn't show on the report
			if (   (!string.IsNullOrEmpty(Dam) && !string.IsNullOrEmpty(Sire) && Name.Contains (Dam) && Name.Contains (Sire)) 
				|| Name.Contains("/"))        
				return null;
			
			return Name;
		}
	}

	/// <summary>
	/// With no Table attribute, sqlite-net uses the class name as the table name when it is mapped.
	/// FileName is the primary key, so there is one row per file.
	/// </summary>
	[DataContract]
	public class HorseImage
	{
		[SQLite.PrimaryKey, DataMember (EmitDefaultValue = false)] public string FileName { get; set; }
		[DataMember (EmitDefaultValue = false)] public DateTime CaptureDate { get; set; }
		[DataMember (EmitDefaultValue = false)] public int HorseID { get; set; }
		[DataMember (EmitDefaultValue = false)] public float Width { get; set; }
		[DataMember (EmitDefaultValue = false)] public float Height { get; set; }
		[DataMember (EmitDefaultValue = false)] public int UserID { get; set; }
	}
}
