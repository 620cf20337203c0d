/*
 * Pairs a category ID and a client ID with an account manager name, all as settable properties.
 */
namespace AldeTro.Composites
{
    public class AccountManagerClient 
    {
        #region Properties

            public int CategoryID { get; set; }
            public string AccountManager { get; set; }
            public int ClientID { get; set; }
            
        #endregion
    }
}
