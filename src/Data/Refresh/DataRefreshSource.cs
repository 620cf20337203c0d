/*
 * Names the two sources a data refresh can use: the web service or local.
 */
namespace AldeTro.Data.Refresh
{
    public enum DataRefreshSource
    {
        WebService,
        Local
    }
}
