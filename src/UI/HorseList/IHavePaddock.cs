/*
 * Marks a type that exposes its Paddock through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
	public interface IHavePaddock
	{
		Paddock Paddock { get; }
	}
}
