/*
 * The possible answers from an error dialogue, OK, Yes or No, valued 0 to 2.
 */
namespace AldeTro.UI.Dialogues
{
    public enum ErrorDialogueResult
    {
        OK, Yes, No
    }
}
