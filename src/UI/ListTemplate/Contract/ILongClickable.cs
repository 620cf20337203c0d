/*
 * Lets an item run its long-click action through a parameterless DoLongClick call.
 */
namespace AldeTro.UI.ListTemplate.Contract
{
    public interface ILongClickable 
    {
        void DoLongClick();
    }
}
