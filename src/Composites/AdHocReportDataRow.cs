/*
 * Carries one row as two strings, ValuesJson and FieldsJson, that are not parsed here.
 */
namespace AldeTro.Composites
{
    public class AdHocReportDataRow
    {
        public string ValuesJson { get; set; }

        public string FieldsJson { get; set; }
    }
}
