/*
 * Marks a type that exposes a trainer Person through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
    public interface IHaveTrainer 
    {
        Person Trainer { get; }
    }
}
