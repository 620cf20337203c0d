/*
 * Marks a type that exposes a stallion Horse through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
    public interface IHaveStallionBooking 
    {
        Horse Stallion { get; }
    }
}
