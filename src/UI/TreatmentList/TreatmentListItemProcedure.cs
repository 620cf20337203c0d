/*
 * Builds a treatment list entry: the treatment name, then clear date, procedure description,
 * procedure type and comments.
 */
using Talroto;

namespace AldeTro.UI.TreatmentList
{
    public class TreatmentListItemProcedure : TreatmentListItemTemplate
    {
        public TreatmentListItemProcedure(Treatment treatment) : base(treatment)
        {
            this.PrimaryText = this.Entity.Name;

			// The clear date appears only when it is set and not DateTime.MinValue, always
			// formatted as dd/MM/yyyy regardless of culture.
			string secondaryText0 = this.Entity.DateClear.HasValue && this.Entity.DateClear.Value != System.DateTime.MinValue ? "Clear Date: " + this.Entity.DateClear.Value.ToString("dd/MM/yyyy") : "" ;
			string secondaryText1 = this.Entity.ProcedureDescription;
			string secondaryText2 = this.Entity.ProcedureTypeName;
			string secondaryText3 = this.Entity.Comments;

			this.SecondaryText = JoinNonEmpty(secondaryText0, secondaryText1, secondaryText2, secondaryText3);
		}
    }
}
