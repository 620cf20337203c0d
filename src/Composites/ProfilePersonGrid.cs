/*
 * One person row for a grid: an ID, display, first and last names, an organisation and an integer
 * ClientRank.
 */
namespace AldeTro.Composites
{
    public class ProfilePersonGrid
    {
        #region Properties

        public int PersonID { get; set; }

        public string DisplayName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Organisation { get; set; }

        public int ClientRank { get; set; }

        #endregion
    }
}
