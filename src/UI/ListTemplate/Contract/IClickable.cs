/*
 * Lets an item run its click action through a parameterless DoClick call.
 */
namespace AldeTro.UI.ListTemplate.Contract
{
    public interface IClickable
    {
        void DoClick();
    }
}
