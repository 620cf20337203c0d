/*
 * Plain serve schedule row with no sqlite-net attributes: stallion details and ordering, time
 * strings, and the mare, procedure and booking fields.
 */
using System;

namespace AldeTro.Entities
{
    public class ServeScheduleWeb
    {
        public int StallionID { get; set; }

        public string StallionName { get; set; }

        public int StallionOrder { get; set; }

        /// <summary>
        /// ServingTime, EndTime and PeriodOfDay are strings, not time types, so no time format is
        /// enforced here.
        /// </summary>
        public string ServingTime { get; set; }

        public string EndTime { get; set; }

        public string PeriodOfDay { get; set; }

        /// <summary>
        /// Most IDs and statuses are nullable, so a row may lack a mare or a procedure.
        /// </summary>
        public int? ProcedurePendingID { get; set; }

        public int? HorseID { get; set; }

        public string MareName { get; set; }

        public int? ProcedureId { get; set; }

        /// <summary>
        /// ProcedureDate is not nullable and holds DateTime.MinValue when unset.
        /// </summary>
        public DateTime ProcedureDate { get; set; }

        public string Comments { get; set; }

        public int? ProcedureHistoryID { get; set; }

        public int? PendingStatus { get; set; }

        public bool? RequiresConfirmation { get; set; }

        public bool HasBooking { get; set; }

        public int? BookedToStallionID { get; set; }

        public string BookingStatus { get; set; }

        public string ServiceStatus { get; set; }
    }
}
