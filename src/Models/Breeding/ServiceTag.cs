/*
 * None is 0, so an unset ServiceTag defaults to None; the colours run from 1 to 5.
 */
namespace AldeTro.Models.Breeding
{
	public enum ServiceTag
	{
		None = 0,
	    Red = 1,
	    Blue = 2,
	    Green = 3,
	    Yellow = 4,
		Gray = 5
	}
}
