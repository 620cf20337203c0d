namespace AldeTro
{
    /// <summary>
    /// Push period of a shortlisted horse (Horse.ShortlistPushPeriod). The value is exchanged as
    /// its number; the app names no member.
    /// </summary>
    public enum PushPeriod
    {
    }
}
