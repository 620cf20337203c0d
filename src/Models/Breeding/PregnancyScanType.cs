/*
 * Orders breeding stages from 0 to 3, with None placed one past Scan3, at value 4.
 */
namespace AldeTro.Models.Breeding
{
    public enum PregnancyScanType
    {
        MareServed = 0,
        Scan1 = 1,
        Scan2 = 2,
        Scan3 = 3,
        None = Scan3 + 1,
    }
}
