/*
 * Marks a type that exposes a managing owner Person as read-only.
 */
namespace AldeTro.UI.HorseList
{
	public interface IHaveManagingOwner
	{
		Person ManagingOwner { get; }
	}
}
