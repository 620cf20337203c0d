namespace AldeTro
{
    /// <summary>
    /// Kind of an uploaded document; the member name is sent as the photo's file type.
    /// </summary>
    public enum CloudDocumentType
    {
        Image
    }
}
