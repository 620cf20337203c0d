/*
 * Carries one horse's linked procedure for display and selection: the horse, the procedure, the
 * provider, an optional template and its Occurence timing, with Include, Created and IsProvisional
 * flags.
 */
namespace AldeTro.Models.ProcedureLinking
{
    public class LinkedProcedureInstance
    {
        public int HorseID { get; set; }
        public string HorseName { get; set; }
        public string TypeOfHorse { get; set; }
        public int ProcedureID { get; set; }
        public string ProcedureDescription { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Nullable, so an instance can have no template.
        /// </summary>
        public int? TemplateID { get; set; }
        public bool Include { get; set; }
        public bool Created { get; set; }
        public bool IsProvisional { get; set; }
        public Occurence Occurence { get; set; }
        public int ProviderID { get; set; }
        public string ProviderName { get; set; }
    }
}
