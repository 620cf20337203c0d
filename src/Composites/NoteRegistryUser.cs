/*
 * Holds a single user name string and no other state.
 */
namespace AldeTro.Composites
{
    public class NoteRegistryUser
    {
        public string UserName { get; set; }
    }
}
