/*
 * Names three video quality levels with the explicit values 50, 75 and 100.
 */
namespace AldeTro.Composites
{
    public enum VideoQuality 
    {
        Low = 50,
        High = 75,
        Original = 100
    }
}
