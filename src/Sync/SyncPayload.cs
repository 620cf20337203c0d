/*
 * Carries the three entity arrays in both directions of a sync. The explicit ISyncPayload
 * implementations let generic code reach each array by its entity type while reading and writing
 * the same properties. EmitDefaultValue = false leaves null arrays out of the serialized data.
 */
using System.Runtime.Serialization;

namespace AldeTro.Sync
{
	[DataContract]
	public class SyncPayload : ISyncPayload<Lameness>, ISyncPayload<ProcedureHistory>, ISyncPayload<ProcedurePending>
	{
		[DataMember(EmitDefaultValue = false)]
		public ProcedurePending[] ProceduresPending { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Lameness[] Lamenesses { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public ProcedureHistory[] ProcedureHistories { get; set; }

		Lameness[] ISyncPayload<Lameness>.Entities
		{
			get { return Lamenesses; }
			set { Lamenesses = value; }
		}

		ProcedureHistory[] ISyncPayload<ProcedureHistory>.Entities
		{
			get { return ProcedureHistories; }
			set { ProcedureHistories = value; }
		}

		ProcedurePending[] ISyncPayload<ProcedurePending>.Entities
		{
			get { return ProceduresPending; }
			set { ProceduresPending = value; }
		}
	}
}
