/*
 * Narrows the in-work horse view to horses whose location status is spelling or training, under
 * its own alias and title.
 */
using AldeTro.Data.DataContext;

namespace AldeTro.UI.HorseList.ViewBys
{
    public class HorsesSpellingOrTrainingViewBy : HorsesInWorkViewBy
    {
        #region Descendants

        public override string Alias => "HorsesSpellingOrTraining";
        public override string Title => "Spelling or training";

        /// <inheritdoc />
        public HorsesSpellingOrTrainingViewBy(TalrotoSqlEntityContext context) : base(context)
        {
        }

        /// <inheritdoc />
        protected override bool TestLocationStatus(LocationStatus locationStatus)
        {
            var stringComparison = System.StringComparison.InvariantCultureIgnoreCase;
            // Matching ignores case; a null Property matches neither value and returns false.
            if (string.Equals(locationStatus.Property, "Training", stringComparison) ||
                string.Equals(locationStatus.Property, "Spelling", stringComparison))
                return true;

            return false;
        }

        #endregion
    }
}
