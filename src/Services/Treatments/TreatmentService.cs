using System;
using System.Data;

namespace AldeTro.Services.Treatments
{
	/// <summary>
	/// Client of the treatments web service.
	/// </summary>
	public class TreatmentService : SoapHttpClient
	{
		public TreatmentService()
			: base("https://www.vendor.example/webservices/Treatments.asmx", "http://vendor.example/")
		{
		}

		/// <summary>
		/// The provider's treatments of one type dated from from to to, one row each, with the
		/// columns Provider, Name, Microchip, ProcedureDate, DateClear, WorksheetMessage,
		/// Comments, ProcedureDescription, ProcedureTypeName and Practitioner.
		/// </summary>
		public DataTable TreatmentsForGridExternalRange(int serviceProviderID, DateTime from, DateTime to, int treatmentType)
		{
			return ReadData<DataTable>(Invoke("TreatmentsForGridExternalRange", ("serviceProviderID", serviceProviderID), ("from", from), ("to", to), ("treatmentType", treatmentType)));
		}
	}
}
