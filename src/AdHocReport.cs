/*
 * Declares two SQLite-mapped, data-contract records: AdHocReport holds a report definition (title,
 * command text, category, timeout, flags and a CrystalName), and AdHocReportField holds per-column
 * display settings such as caption, format, width, visibility, position, alignment and summary
 * options. A field row belongs to a report through its AdHocReportID value. Every member uses
 * EmitDefaultValue = false, so zeros, false values and nulls are left out when serialised, and a
 * reader must treat a missing member as its default.
 */
using Newtonsoft.Json;
using SQLite;
using System.Runtime.Serialization;

namespace AldeTro
{
    [Table("AdHocReport")]
    [DataContract]
    public class AdHocReport
    {
        /// <summary>
        /// No AutoIncrement is declared, so the caller supplies the ID; inserting a row whose ID
        /// already exists violates the primary key.
        /// </summary>
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int AdHocReportID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Title { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CommandText { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Category { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int Timeout { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool AllowByDefault { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool WebServiceCall { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CrystalName { get; set; }
    }

    [Table("AdHocReportField")]
    [DataContract]
    public class AdHocReportField
    {
        /// <summary>
        /// Keyed separately from the report, so one report can own many field rows, each with its
        /// own ID.
        /// </summary>
        [PrimaryKey]
        [DataMember(EmitDefaultValue = false)]
        public int AdHocReportFieldID { get; set; }

        /// <summary>
        /// Holds the owning report's AdHocReportID; no foreign key is declared, so the link holds
        /// only by matching values.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int AdHocReportID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Key { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Caption { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Format { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Style { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool FreezeButton { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool FilterButton { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool SummaryButton { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SummaryType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SummaryFormat { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int Width { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool Hidden { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int VisiblePosition { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SummaryTextAlign { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CellTextAlign { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool IsPersonID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool IsHorseID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool IsRisaRaceEntryCode { get; set; }
    }
}
