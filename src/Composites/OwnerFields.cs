namespace AldeTro.Composites
{
    /// <summary>
    /// The owners of one horse.
    /// </summary>
    public class OwnerFields
    {
        public Person[] Owners { get; set; }
    }
}
