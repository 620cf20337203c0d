/*
 * Marks a type that exposes a Person through a read-only Property member.
 */
namespace AldeTro.UI.HorseList
{
	public interface IHaveProperty
	{
		Person Property { get; }
	}
}
