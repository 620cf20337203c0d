/*
 * Button sets for an error dialogue: either a single OK, or Yes and No.
 */
namespace AldeTro.UI.Dialogues
{
    public enum ErrorDialogueButtons
    {
        OK, YesNo
    }
}
