/*
 * Stores in SQLite a comment fragment for one procedure type, with a CommentSection, a Position
 * and an Expired flag. The primary key is not auto-incremented, so each row's ID must be supplied.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro
{
    [Table ("WorkProfileCommentFragment")]
    public class WorkProfileCommentFragment
    {
        [DataMember(EmitDefaultValue = false)]
        [PrimaryKey]
        public int WorkProfileCommentFragmentID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int ProcedureTypeID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CommentSection { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string CommentFragment { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool Expired { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int Position { get; set; }
    }
}
