namespace AldeTro
{
    /// <summary>
    /// Hemisphere by which a horse's age is counted (see Horse.GetAgeNumeric).
    /// </summary>
    public enum HorseHemisphere
    {
        North,
        South
    }
}
