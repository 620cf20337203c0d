/*
 * Declares a Preserve attribute with AllMembers and Conditional flags and applies it to a class
 * whose one method reads the first item of a DataRow's ItemArray.
 */
using System;
using System.Data;

namespace AldeTro.UI
{
    [Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        public void Include(DataRow dataRow)
        {
            DataRow foo = dataRow;
            var bar = foo.ItemArray[0];
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : System.Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }
}
