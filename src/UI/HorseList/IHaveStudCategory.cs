/*
 * Marks a type that exposes a StudCategory through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
    public interface IHaveStudCategory 
    {
        StudCategory StudCategory { get; }
    }
}
