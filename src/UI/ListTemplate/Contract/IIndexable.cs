/*
 * Gives read-only access by integer index to items of type T.
 */
namespace AldeTro.UI.ListTemplate.Contract
{
    public interface IIndexable<T>
    {
        T this[int index] { get; }
    }
}
