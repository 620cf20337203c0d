namespace AldeTro
{
    /// <summary>
    /// The Australian states and territories a user can choose from.
    /// </summary>
    public enum AuState
    {
        ACT,
        NSW,
        NT,
        QLD,
        SA,
        TAS,
        VIC,
        WA
    }
}
