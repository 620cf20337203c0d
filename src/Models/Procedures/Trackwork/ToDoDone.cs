namespace AldeTro.Models.Procedures.Trackwork
{
    public enum ToDoDone
    {
        ToDo, Done, All, 
    }
}
