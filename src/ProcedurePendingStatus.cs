namespace AldeTro
{
    /// <summary>
    /// State of a ProcedurePending row. Pending is the zero member, so it is the value of a new
    /// row and is never emitted when serialized.
    /// </summary>
    public enum ProcedurePendingStatus
    {
        Pending = 0,
        Scheduled = 1,
        Completed = 2,
        Cancelled = 3
    }
}
