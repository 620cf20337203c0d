namespace AldeTro
{
    /// <summary>
    /// Role descriptions the main menu looks up by member name (nameof), matched against
    /// Role.RoleDescription ignoring case.
    /// </summary>
    public enum OwnerType
    {
        Trainer,
        Owner,
        Property,
        Carer,
        Practitioner
    }
}
