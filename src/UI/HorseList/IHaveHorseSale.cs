/*
 * Marks a type that exposes a HorseSale through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
    public interface IHaveHorseSale 
    {
        HorseSale HorseSale { get; }
    }
}
