/*
 * Marks a type that exposes its LocationStatus through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
    public interface IHaveLocationStatus 
    {
        LocationStatus LocationStatus { get; }
    }

}
