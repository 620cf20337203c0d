/*
 * Marks a type that exposes a Procedure through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
    public interface IHaveProcedure
    {
        Procedure Procedure { get; }
    }
}
