using System.Data;

namespace AldeTro.Services.RacingData
{
	/// <summary>
	/// Client of the racing data web service.
	/// </summary>
	public class RacingDataService : SoapHttpClient
	{
		public RacingDataService()
			: base("https://www.vendor.example/webservices/RacingData.asmx", "http://vendor.example/")
		{
		}

		/// <summary>
		/// The fields of a race. Table 0 holds one row: race name, prize money. Table 1 holds one
		/// row per runner: caption, details (lines separated by carriage returns), race entry
		/// code.
		/// </summary>
		public DataSet GetMobileFieldsDS(int raceID, int serviceProviderID)
		{
			return ReadData<DataSet>(Invoke("GetMobileFieldsDS", ("raceID", raceID), ("serviceProviderID", serviceProviderID)));
		}
	}
}
