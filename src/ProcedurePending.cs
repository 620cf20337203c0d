/*
 * Defines a procedure queued against a horse, held in the ProceduresPending SQLite table and
 * serialized as a data contract that omits default-valued members. It also carries a
 * ProcedureHistoryID link and exposes its own id to the sync layer through ISyncEntity.
 * CreateWithAmbientSettings builds a new record by fixing status, date and quantity, then calls
 * ApplyAmbientSettings to pull four ids from App.Settings.
 */
using System;
using System.Runtime.Serialization;
using AldeTro.Sync;
using SQLite;

namespace AldeTro
{
	[DataContract]
	[Table("ProceduresPending")]
	public class ProcedurePending : ISyncEntity
	{
		[DataMember(EmitDefaultValue = false)]
		[PrimaryKey]
		public int ProcedurePendingID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int HorseID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int ProcedureID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public DateTime ProcedureDate { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public decimal Qty { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public decimal Weight { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string InvoiceMessage { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string WorksheetMessage { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int DaysFrom { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int DaysTo { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Comments { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int ProviderID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int PerformedByID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int StatusID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int Location { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int PaddockID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Reason { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Microchip { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int ProcedureHistoryID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public bool Expired { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public decimal DispensingFee { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int TrainerID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int PersonID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public DateTime? FromDate { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public DateTime? ToDate { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public ProcedurePendingStatus PendingStatus { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int NominationID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public DateTime? ProcedureWhen { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int SaleID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int? LinkedProcedureID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int ProcedureSequence { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public bool RequiresConfirmation { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int HorseSaleID { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public decimal Latitude { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public decimal Longitude { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public Guid EntityGuid { get; set; }

		int ISyncEntity.PrimaryKey
		{
			get { return ProcedurePendingID; }
			set { ProcedurePendingID = value; }
		}

		public static ProcedurePending CreateWithAmbientSettings()
		{
			// Status is set to Completed, ProcedureDate to DateTime.Today (the local date at
			// midnight) and Qty to 1 before the ambient ids are applied; all other members keep
			// their defaults.
			var procedurePending = new ProcedurePending
			{
				PendingStatus = ProcedurePendingStatus.Completed,
				ProcedureDate = DateTime.Today,
				Qty = 1
			};
			ApplyAmbientSettings(procedurePending);
			return procedurePending;
		}

		/// <summary>
		/// Overwrites Location, PerformedByID, ProviderID and TrainerID with PropertyID,
		/// PractitionerID, BusinessID and CarerID from App.Settings as they are at call time,
		/// replacing any values already set; a null pp throws NullReferenceException on the first
		/// assignment.
		/// </summary>
		public static void ApplyAmbientSettings(ProcedurePending pp)
		{
			pp.Location = App.Settings.PropertyID;
			pp.PerformedByID = App.Settings.PractitionerID;
			pp.ProviderID = App.Settings.BusinessID;
			pp.TrainerID = App.Settings.CarerID;
		}
	}
}
