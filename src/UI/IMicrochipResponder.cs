/*
 * Is told of a microchip read, together with its Horse, and returns a Boolean.
 */
namespace AldeTro.UI
{
    public interface IMicrochipResponder
    {
        bool MicrochipRead(Horse horse);
    }
}
