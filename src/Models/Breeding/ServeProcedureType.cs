/*
 * Lists four serve procedure kinds, with default values 0 to 3 in declaration order.
 */
namespace AldeTro.Models.Breeding
{
    public enum ServeProcedureType
    {
        ClitSwab, HendraVaccination, NegativeUterineSwab, SwabResult
    }

}
