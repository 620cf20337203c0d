/*
 * Three note kinds, Progress, PreRace and PostRace, valued 0 to 2.
 */
namespace AldeTro.UI.Activities
{
    public enum NoteSubType
    {
        Progress, PreRace, PostRace
    }
}
