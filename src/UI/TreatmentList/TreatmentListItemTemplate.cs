using Talroto;

namespace AldeTro.UI.TreatmentList
{
    /// <summary>
    /// Template for list items that present treatments.
    /// </summary>
    public abstract class TreatmentListItemTemplate : ListItemTemplate<Treatment>
    {
        /// <summary>
        /// The Treatment is passed to the base class, which keeps it as Entity.
        /// </summary>
        public TreatmentListItemTemplate(Treatment treatment) : base(treatment)
        {
            
        }
    }
}
