using System.Collections.Generic;

namespace AldeTro.UI.Forms.Pages
{
    /// <summary>
    /// A group of value list values under a heading letter
    /// </summary>
    public class PageTypeGroup : List<Composites.AdHocValueListValue>
    {
        /// <summary>
        /// The heading text this group is listed under.
        /// </summary>
        public string Letter { get; set; }

        public PageTypeGroup(string letter)
        {
            Letter = letter;
        }
    }
}
