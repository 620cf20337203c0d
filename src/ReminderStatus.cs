namespace AldeTro
{
    /// <summary>
    /// Status of a WorkProfileItemsReminder. The value is exchanged as its number; the app names
    /// no member.
    /// </summary>
    public enum ReminderStatus
    {
    }
}
