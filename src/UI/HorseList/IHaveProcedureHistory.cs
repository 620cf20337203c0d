/*
 * Marks a type that exposes a ProcedureHistory through a read-only property.
 */
namespace AldeTro.UI.HorseList
{
	public interface IHaveProcedureHistory
	{

		ProcedureHistory ProcedureHistory { get; }

	}
}
