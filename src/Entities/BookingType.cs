/*
 * Internal class with only an empty public constructor and no state.
 */
namespace AldeTro.Entities
{
    internal class BookingType
    {
        public BookingType()
        {
        }
    }
}
